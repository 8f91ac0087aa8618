/*
 * Holds a rider's attachment to a transit cable network and the equipment that moves the rider
 * along it. RailRunnerState connects by sampling the cable for the nearest point and side, then
 * stores a depot, an index into that depot's cable list and a distance along that cable.
 * MoveAlongCables advances the distance and steps down the list toward index 0, where it stops.
 * RailRunner.TryConnect connects the shared state in GameState and resets speed, and
 * MoveAlongRailRun then applies slope and start-up acceleration before moving a state each frame.
 */
using System;
using UnityEngine;

// keep track of where attached to cables and what transit system
[Serializable]
public struct RailRunnerState
{
    public Vector3 curAttachPos;
    public Quaternion curAttachOrientation;
    public float rideTime;
    public bool isConnected;

    /// <summary>
    /// Depot whose cable list _index points into; set to INVALID_REFERENCE on disconnect.
    /// </summary>
    private MachineInstanceRef<TransitDepotInstance> _depotRef;
    private int _index; // which cable index ( from the depots list of Cables)
    /// <summary>
    /// Distance travelled along the current cable; passing that cable's length moves on to the next
    /// lower index.
    /// </summary>
    private float _distance;
    /// <summary>
    /// Side of the cable that was nearest at connect time, used for every later position lookup.
    /// </summary>
    private bool _isOnLeft; 

    /// <summary>
    /// A stale depot, a negative index or an index past the depot's cable list disconnects the
    /// rider instead of moving it.
    /// </summary>
    public void MoveAlongCables(float distThisFrame)
    {
        if (!_depotRef.Verify() || _index < 0)
        {
            Disconnect();
            return;
        }

        ref var transitSystem = ref _depotRef.Get();

        if (transitSystem.cables.Length <= _index)
        {
            Disconnect();
            return;
        }

        var distanceForCurSegment = transitSystem.cables[_index].distance;
        _distance += distThisFrame;
        // Overflow carries into lower-indexed cables; for example, at distance 9 on a 10 unit
        // cable, moving 3 leaves 2 on the next lower cable. Running past index 0 pins the rider at
        // that cable's end and clears isConnected, though the position is still updated below.
        while(_distance > distanceForCurSegment)
        {
            _index--;
            if (_index < 0)
            {
                // Stop at the index 0 cable (the last)
                _index = 0;
                _distance = distanceForCurSegment;
                // Continue but disconnect so we stop at the endit point
                isConnected = false;
                break;
            }
            _distance -= distanceForCurSegment;
            distanceForCurSegment = transitSystem.cables[_index].distance;
        }
        
        var cableResult = transitSystem.cables[_index].cableRef.Get().GetNonDirectionalPosAlongCable(in _distance, _isOnLeft, transitSystem.isPrimaryDepot, out curAttachOrientation);
        curAttachPos = cableResult;
    }
    
    public void Disconnect()
    {
        isConnected = false;
        _depotRef = MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
    }

    /// <summary>
    /// Disconnects first, so every failed return leaves the state disconnected.
    /// </summary>
    public bool TryConnectRailRun(Vector3 attachPoint, Vector3 attachDirection, MachineInstanceRef<TransitCableInstance> cableRef)
    {
        Disconnect();
        if (!cableRef.IsValid())
        {
            return false;
        }
        ref var cableSegment = ref cableRef.Get();

        if (!cableSegment.primaryDepot.IsValid() || !cableSegment.secondaryDepot.IsValid())
            return false;

        // Move towards closer depot, so we can move towards index 0
        bool isMovingTowardsPrimaryDepot = (cableSegment.attachPointB - cableSegment.attachPointA).Dot(attachDirection) <= 0;

        // Find the closet point along cable
        int iterations = Math.Max(1, (cableSegment.distance / 0.5f).RoundToInt());
        // Samples both sides at evenly spaced points about 0.5 units apart. For example, a 10 unit
        // cable gives 20 iterations, a 0.5 step and 42 samples. The nearest sample fixes the
        // distance, side and direction, replacing the initial direction guess.
        float floatStep = cableSegment.distance / iterations;
        float dist = 0.5f;
        float currentDist = float.MaxValue;
        for (int distIndex = 0; distIndex <= iterations; distIndex++)
        for (int isLeftIndex = 0; isLeftIndex < 2; isLeftIndex++)
        {
            var isLeft = isLeftIndex == 0;
            var pos = cableSegment.GetNonDirectionalPosAlongCable(distIndex * floatStep, isLeft, true, out var orientation);
            var newDist = WELVEREL_Utils.SqrDistance(attachPoint, pos);
            if (newDist < currentDist)
            {
                dist = distIndex * floatStep;
                currentDist = newDist;
                _isOnLeft = isLeft;
                // We're going the opposite direction if the movmement direction and attach up dot product is negative
                isMovingTowardsPrimaryDepot = (orientation * Vector3.forward).Dot(attachDirection) <= 0;
            }
        }

        // When heading to the secondary depot the measured distance is mirrored; for example, 3
        // units along a 10 unit cable becomes 7.
        if (!isMovingTowardsPrimaryDepot)
            dist = cableSegment.distance - dist;

        var primaryDepot = isMovingTowardsPrimaryDepot ? cableSegment.primaryDepot : cableSegment.secondaryDepot; // We want to be 0 when we arrive
        ref var transitSystem = ref primaryDepot.Get();

        // Ref to our cable in the depot list
        int indexInDepotList = -1;
        // The cable must appear in the chosen depot's list; otherwise the connect fails and the
        // state stays disconnected.
        for (int i = 0; i < transitSystem.cables.Length; i++)
        {
            if (transitSystem.cables[i].cableRef.Equals(cableRef))
            {
                indexInDepotList = i;
                break;
            }
        }
        // If we didn't find ourseult then we're not connected
        if (indexInDepotList < 0)
            return false;

        _index = indexInDepotList;
        _depotRef = primaryDepot;
        _distance = dist;

        // The starting position uses the chosen depot's isPrimaryDepot flag, matching the later
        // lookups in MoveAlongCables.
        curAttachPos = cableSegment.GetNonDirectionalPosAlongCable(in _distance, _isOnLeft, transitSystem.isPrimaryDepot, out curAttachOrientation);

        isConnected = true;
        this.rideTime = 0;

        return true;
    }
}

public class RailRunner : Equipment
{
    [SerializeField] private float _hookRadius = 1.0f;
    [SerializeField] private float _hookRange = 5.0f;
    [SerializeField] private float _hookSpeed = 2.0f;
    [SerializeField] private float _slowCheatHookSpeed = 0.5f;
    [SerializeField] private float _attachVelocity = 5.0f;

    /// <summary>
    /// Start speed as a fraction of hookSpeed, and the extra acceleration per second applied until
    /// full hookSpeed is first reached.
    /// </summary>
    [SerializeField] private float startSpeedPercent = 0.25f;
    [SerializeField] private float accelerationFromStart = 1.0f;
    [SerializeField] private float accelerationSlopeRate = 1.5f;

    /// <summary>
    /// Speed bounds as fractions of hookSpeed once start-up is over; with these defaults and
    /// hookSpeed 2, speed stays between 1.6 and 2.4.
    /// </summary>
    [SerializeField] private float minSpeedPercent = 0.8f;
    [SerializeField] private float maxSpeedPercent = 1.2f;

    public float hookRadius => _hookRadius;
    public float hookRange => _hookRange;
    /// <summary>
    /// The slow-railrunner cheat swaps in a lower speed, and every speed limit scales with it.
    /// </summary>
    public float hookSpeed
    {
        get
        {
            if (Player.instance != null && Player.instance.cheats.slowRailrunner)
            {
                return _slowCheatHookSpeed;
            }
            return _hookSpeed;
        }
    }
    public float attachVelocity => _attachVelocity;
    public bool hasInInventory => Player.instance.inventory.HasAnyOfResource(info);

    protected override void OnUpdate() { }


    /// <summary>
    /// Per-ride speed and start-up flag, reset by TryConnect and advanced by MoveAlongRailRun.
    /// </summary>
    private float curSpeed;
    private bool reachedMinSpeed;

    /// <summary>
    /// Connects the shared state in GameState and, only on success, restarts at startSpeedPercent
    /// of hookSpeed.
    /// </summary>
    public bool TryConnect(Vector3 attachPoint, Vector3 attachDirection, MachineInstanceRef<TransitCableInstance> cableRef)
    {
        var success = GameState.instance.zipGrinderState.TryConnectRailRun(attachPoint, attachDirection, cableRef);

        if (!success)
        {
            return false;
        }

        curSpeed = startSpeedPercent * hookSpeed;
        reachedMinSpeed = false;
        return true;
    }

    /// <summary>
    /// A disconnected state only reports its last position plus offset.
    /// </summary>
    public void MoveAlongRailRun(ref RailRunnerState state, float dt, out Vector3 position, out Quaternion orientation, Vector3 offset)
    {
        if (state.isConnected)
        {
            var accel = 0.0f;
            {
                Vector3 curAttachDir = state.curAttachOrientation * Vector3.forward;
                var slopeY = curAttachDir.normalized.y;
                // The slope term is positive when the attach direction points upward and negative
                // when it points downward.
                accel = dt * accelerationSlopeRate * slopeY;
            }

            float minSpeed = minSpeedPercent * hookSpeed;
            // During start-up the speed never drops below the start speed and never decreases: a
            // downhill term is offset by double the start acceleration and clamped between 0 and
            // that amount. Start-up ends once the speed would reach full hookSpeed.
            if (!reachedMinSpeed)
            {
                minSpeed = startSpeedPercent * hookSpeed;
                float startAccel = accelerationFromStart * dt;
                if (accel >= 0.0f)
                {
                    accel += startAccel;
                }
                else
                {
                    accel += startAccel * 2.0f;
                    accel = Mathf.Clamp(accel, 0.0f, startAccel * 2.0f);
                }

                if (curSpeed + accel >= hookSpeed)
                    reachedMinSpeed = true;
            }

            // For example, with hookSpeed 2 and start-up over, a speed of 2.3 plus 0.2 is clamped
            // to 2.4.
            curSpeed = Mathf.Clamp(curSpeed + accel, minSpeed, hookSpeed * maxSpeedPercent);

            // The distance scales with a global multiplier and is reported to quests even if the
            // state disconnects during this move.
            var dist = dt * curSpeed  * GameState.instance.railRunHookSpeedMultiplier;

            state.MoveAlongCables(dist);
            PlayerQuestSystem.instance.OnSkyHookDistanceTravelled(dist);
        }

        position = state.curAttachPos + offset;
        orientation = state.curAttachOrientation;
    }
}
