/*
 * Aims, previews and runs a flatten action on voxel terrain. Each frame, Refresh calls
 * GetCenterPoint, which casts rays from the player's camera, keeps the aim within reach and snaps
 * it to the voxel grid. GetVoxelsInRange then scans every column of the footprint for a voxel to
 * remove above, or to add below, a reference layer. OnUse turns the time spent aiming at one grid
 * position into progress. When progress reaches 1 it sends a MOLEAction over the network relay and
 * spends heat. Setup must run first, because it fills the object pools and resolves the FMOD
 * parameter IDs that every other method writes.
 */
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Voxeland5;
using FMODUnity;

/// <summary>
/// Flatten mode of the terrain manipulator. State is shared across frames through the timing
/// fields, the lock plane, the last aimed grid minimum and the playing flags, which make sure
/// particles and audio only start or stop on a change of state.
/// </summary>
[System.Serializable]
public class TerrainManipulator_FlattenMode : TerrainManipulatorMode
{
    /// <summary>
    /// Marker placed at the grid-aligned center and scaled to currentDimensions. OnTurnOn reads its
    /// position to seed the lock plane, so it holds the last aimed point.
    /// </summary>
    [SerializeField] private GameObject gridAlignedAimTarget = null;
    /// <summary>
    /// Visual for the locked plane. Refresh keeps it active only while the mode is on and
    /// lockPlaneConfiguration reports a plane.
    /// </summary>
    [SerializeField] private GameObject gridLockPlane = null;

    [Space(10)]
    [SerializeField] private LineRenderer beamRenderer;
    /// <summary>
    /// OnTurnOn points this curve at bezierReprojectedTarget, and Refresh moves that target every
    /// frame.
    /// </summary>
    [SerializeField] private BezierLine beamBezier;
    /// <summary>
    /// Created lazily once in OnTurnOn as a bare GameObject. It holds the black hole position
    /// carried from the arms camera's viewport into the main camera's world space.
    /// </summary>
    private Transform bezierReprojectedTarget;

    [SerializeField] private ParticleSystem beamLoop;
    [SerializeField] private ParticleSystem blackHoleLoop;
    /// <summary>
    /// Per-axis mask equal to one minus the absolute plane normal. A normal of (0,1,0) gives
    /// (1,0,1), so only x and z pass through. The initial (1,1,0) applies until SetLockPlane runs
    /// with a configured plane.
    /// </summary>
    Vector3 planarMask = new Vector3(1, 1, 0);
    [SerializeField] private Transform pillarEffectXfm = null;
    [SerializeField] RFX1_ParticleGravityBezierLine[] rubbleToTool;
    [SerializeField] private ParticleSystem blackHoleOnDestroy;
    [SerializeField] private ParticleSystem blackHoleBuildUpLoop;
    /// <summary>
    /// The two surface effect prefabs are pooled 25 each in Setup and placed per surface voxel by
    /// RefreshSurfaceEffects.
    /// </summary>
    [SerializeField] private TM_BrokenVoxelInstance surfaceVoxelEffectUp = null;
    [SerializeField] private TM_BrokenVoxelInstance surfaceVoxelEffectDown = null;
    /// <summary>
    /// Both broken voxel prefabs are also pooled 25 each in Setup.
    /// </summary>
    [SerializeField] private TM_BrokenVoxelInstance brokenVoxelUpPrefab = null;
    [SerializeField] private TM_BrokenVoxelInstance brokenVoxelDownPrefab = null;
    /// <summary>
    /// Point the black hole effects follow. Surface effect instances get it as their target when
    /// they are spawned.
    /// </summary>
    [SerializeField] private Transform blackHoleTarget = null;

    /// <summary>
    /// Supplies the plane's normal, its up vector and whether a plane exists at all. The three
    /// properties below read it.
    /// </summary>
    [SerializeField] LockPlaneConfiguration lockPlaneConfiguration;

    [Space(10)]
    [SerializeField] float maxBuildUpBlackHoleSize;
    [SerializeField] AnimationCurve blackHoleSizeBuildUpCurve;
    [SerializeField] float maxBuildUpPillarYSize;
    [SerializeField] float maxBuildUpPillarXZSize;
    [SerializeField] AnimationCurve pillarYSizeBuildUpCurve;
    [SerializeField] AnimationCurve pillarXZSizeBuildUpCurve;
    [Space(10)]
    [SerializeField] float maxBuildUpScreenshake;
    [SerializeField] float onDestroyScreenshake;
    [SerializeField] AnimationCurve screenshakeBuildUpCurve;
    [Header("Audio")]
    // FMOD
    [SerializeField] StudioEventEmitter blackHoleAudio;
    [SerializeField] StudioEventEmitter rockDestroyAudio = null;
    [SerializeField] StudioEventEmitter rockCollectedAudio;


    /// <summary>
    /// Setup resolves both IDs from the names "MOLE Destroy" and "MOLE Status". Until then they
    /// hold default values.
    /// </summary>
    private PARAMETER_ID destroyProgressAudioParamId;
    private PARAMETER_ID statusAudioParamId;

    /// <summary>
    /// Plane stored as a Vector4 from GetPlaneFromNormal. GetCenterPoint drops a vertical ray onto
    /// it to get the aim height.
    /// </summary>
    private Vector4 lockedPlane;
    /// <summary>
    /// Progress is measured from this time. It restarts on the first use frame, when the aim moves,
    /// when there are no voxels, when overheated, and after each completed flatten.
    /// </summary>
    private float startUsingTime;
    private bool isUsing;
    /// <summary>
    /// Set true right after a completed flatten, and false again on turn on, stop, or when the aim
    /// moves to a new grid minimum.
    /// </summary>
    private bool lockOutActionUI;
    private bool playingLaserLoop;
    /// <summary>
    /// The build-up and idle flags make Refresh call Play and Stop only on transitions, never on
    /// every frame.
    /// </summary>
    private bool playingIdleBlackHoleLoop;
    private bool playingBuildUpBlackHoleLoop;
    private bool playingImpactParticles;
    private bool playingSurfaceEffects;
    private bool playingBeamParticles;

    /// <summary>
    /// Written as a float to the "MOLE Status" parameter. Reset paths write 0, which is Idle.
    /// </summary>
    enum FMODMoleStatus
    {
        Idle = 0,
        ActiveButNotDestroying = 1,
        Destroying = 2
    }

    /// <summary>
    /// Cube scans every column of the square footprint. Cylinder limits the columns to a disc in
    /// GetVoxelsInRange.
    /// </summary>
    private TerrainManipulator_FlattenMode.Shape _currentShape = TerrainManipulator_FlattenMode.Shape.Cube;

    /// <summary>
    /// Vertical viewport position of the first aim ray. At 0.25 it points below screen center, and
    /// its hit supplies the height. A second ray through the center supplies x and z.
    /// </summary>
    private float viewportAimPoint = 0.25f;

    /// <summary>
    /// Grid minimum aimed at on the previous use or preview frame. When it changes, OnUse restarts
    /// progress and Refresh replaces the snapshots.
    /// </summary>
    private Vector3Int lastMinInt = Vector3Int.zero;

    /// <summary>
    /// Maps a voxel coordinate and face direction to the pooled effect placed there. Keys are
    /// reassigned so that instances move instead of being spawned again.
    /// </summary>
    private Dictionary<TerrainManipulator.CoordDir, TM_BrokenVoxelInstance> surfaceVoxelUpInstances = new Dictionary<TerrainManipulator.CoordDir, TM_BrokenVoxelInstance>();
    private Dictionary<TerrainManipulator.CoordDir, TM_BrokenVoxelInstance> surfaceVoxelDownInstances = new Dictionary<TerrainManipulator.CoordDir, TM_BrokenVoxelInstance>();

    private HashSet<TM_BrokenVoxelInstance> brokenVoxelInstances = new HashSet<TM_BrokenVoxelInstance>();
    private HashSet<TM_BrokenVoxelInstance> addedVoxelInstances = new HashSet<TM_BrokenVoxelInstance>();

    /// <summary>
    /// When the black hole target is within this distance of the new center it eases toward it;
    /// from farther away it jumps there.
    /// </summary>
    private float minDistanceToAutoMoveImpactParticles = 10;

    /// <summary>
    /// Snapshots of the last computed add and remove sets, replaced by OnUse and by Refresh.
    /// </summary>
    private HashSet<Vector3Int> lastAffectedVoxelsUp = new HashSet<Vector3Int>();
    private HashSet<Vector3Int> lastAffectedVoxelsDown = new HashSet<Vector3Int>();

    /// <summary>
    /// Reported as the mode and copied into each MOLEActionInfo this mode sends.
    /// </summary>
    public override TerrainManipulator.Mode type
    {
        get
        {
            return TerrainManipulator.Mode.Flatten;
        }
    }

    private Vector3 planeNormal => lockPlaneConfiguration.normal;
    private Vector3 planeUp => lockPlaneConfiguration.up;
    private bool hasLockedPlane => lockPlaneConfiguration.exists;

    public TerrainManipulator_FlattenMode.Shape currentShape
    {
        get
        {
            return this._currentShape;
        }
    }

    /// <summary>
    /// Number of voxels OnUse last counted, or the halved frill count when no voxels were found.
    /// </summary>
    private int _numTargetVoxels;
    public override int numTargetVoxels
    {
        get
        {
            return this._numTargetVoxels;
        }
    }

    /// <summary>
    /// Clears progress, counters and both FMOD parameters when the player stops using the mode. The
    /// particles and markers are left for Refresh to stop or hide.
    /// </summary>
    public override void OnStopUsing()
    {
        this.isUsing = false;
        this.ResetCracks();
        this._currentProgress = 0f;
        this._numTargetVoxels = 0;
        this.totalVoxelHardness = (this.totalVoxelIntegrity = 0);
        this.lockOutActionUI = false;
        RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId, 0.0f);
        RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, 0.0f);
    }

    /// <summary>
    /// Hides the markers and beam, clears progress, counters and audio parameters, and releases the
    /// three FMOD event instances. Setup calls it to start in the off state.
    /// </summary>
    public override void OnTurnOff()
    {
        gridAlignedAimTarget.gameObject.SetActive(false);
        gridLockPlane.gameObject.SetActive(false);
        beamRenderer.enabled = false;
        this.isUsing = false;
        // The crack and action UI resets run only when a VoxelManager instance exists.
        if (VoxelManager.instance != null)
        {
            this.ResetCracks();
            this.ResetActionUI();
        }

        this._currentProgress = 0f;
        this._numTargetVoxels = 0;
        this.totalVoxelHardness = (this.totalVoxelIntegrity = 0);
        this.lockOutActionUI = false;
        RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId, 0.0f);
        RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, 0.0f);

        // Each release runs only when its emitter is assigned, using the Unity object truth test.
        if (blackHoleAudio)
        {
            blackHoleAudio.EventInstance.release();
        }

        if (rockDestroyAudio)
        {
            rockDestroyAudio.EventInstance.release();
        }

        if (rockCollectedAudio)
        {
            rockCollectedAudio.EventInstance.release();
        }
    }

    /// <summary>
    /// Re-seeds the lock plane from the marker's last position, clears progress, and wires the beam
    /// curve to its reprojected target.
    /// </summary>
    public override void OnTurnOn()
    {

        SetLockPlane(gridAlignedAimTarget.transform.position);
        this._currentProgress = 0f;
        this._numTargetVoxels = 0;
        this.totalVoxelHardness = (this.totalVoxelIntegrity = 0);
        this.lockOutActionUI = false;

        if (bezierReprojectedTarget == null)
        {
            bezierReprojectedTarget = new GameObject("Bezier Reprojected Target").transform;
        }

        beamBezier.target = bezierReprojectedTarget;
        RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId, 0.0f);
        RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, 0.0f);
    }

    /// <summary>
    /// Does nothing when no plane is configured. Otherwise it stores the plane through
    /// centerPosition, turns the plane visual to face against the normal, and rebuilds planarMask.
    /// </summary>
    private void SetLockPlane(Vector3 centerPosition)
    {
        if (hasLockedPlane)
        {
            this.lockedPlane = WELVEREL_Utils.GetPlaneFromNormal(centerPosition, planeNormal);
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal, planeUp);

            this.planarMask = new Vector3(1f - Mathf.Abs(planeNormal.x), 1f - Mathf.Abs(planeNormal.y), 1f - Mathf.Abs(planeNormal.z));
        }
    }

    /// <summary>
    /// Pools 25 instances of each voxel effect prefab, looks up the two FMOD parameter IDs by name,
    /// then turns the mode off.
    /// </summary>
    public override void Setup()
    {
        ObjectPool.SetupPool(brokenVoxelUpPrefab, 25);
        ObjectPool.SetupPool(surfaceVoxelEffectUp, 25);
        ObjectPool.SetupPool(brokenVoxelDownPrefab, 25);
        ObjectPool.SetupPool(surfaceVoxelEffectDown, 25);

        RuntimeManager.StudioSystem.getParameterDescriptionByName("MOLE Destroy", out var destroyAudioParamDescription);
        destroyProgressAudioParamId = destroyAudioParamDescription.id;
        RuntimeManager.StudioSystem.getParameterDescriptionByName("MOLE Status", out var statusAudioParamDescription);
        statusAudioParamId = statusAudioParamDescription.id;
        // Must come after the ID lookups, because OnTurnOff writes both parameters.
        this.OnTurnOff();
    }

    /// <summary>
    /// Finds the flatten center. The horizontal position comes from the center ray, kept within
    /// reach of the player. The height comes from the locked plane or from the lower ray's hit.
    /// GetMinMax then snaps the result and outputs the integer bounds. With setLockPlane, the plane
    /// is first moved to this aim.
    /// </summary>
    public Vector3 GetCenterPoint(out Vector3Int intMin, out Vector3Int intMax, bool setLockPlane = false)
    {
        // Lower ray, at most 15 units long. Where it ends, called point, supplies the height. It
        // falls back to the ray's end when nothing is hit.
        Ray ray1 = Player.instance.stillCam.ViewportPointToRay(new Vector3(0.5f, viewportAimPoint, 0f));
        bool hit1 = Physics.Raycast(ray1, out RaycastHit hitInfo1, 15f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);
        Vector3 origin1 = ray1.origin;
        Vector3 point = origin1 + ray1.direction.normalized * 15f;
        if (hit1)
        {
            point = hitInfo1.point;
        }

        // Refines point with at most 10 voxel casts. Each hit steps 0.011 past the hit face: into
        // the voxel when the normal's y is 0.5 or less, and above it for upward faces. The next
        // cast aims at that point, and the loop stops once Voxelcast reports no hit.
        for (int index = 0; index < 10; ++index)
        {
            if (!Voxelcast(ray1.origin, point - ray1.origin, out Vector3 origin2, out Vector3 normal))
            {
                break;
            }

            point = normal.y <= 0.5f ? origin2-normal * 0.011f : origin2+ normal * 0.011f;
        }

        // Center ray, refined the same way. Its end, b, supplies x and z.
        Ray ray2 = Player.instance.stillCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        bool hit2 = Physics.Raycast(ray2, out RaycastHit hitInfo2, 15f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);
        Vector3 origin3 = ray2.origin;
        Vector3 direction = ray2.direction;
        Vector3 b = origin3 + direction.normalized * 15f;
        if (hit2)
        {
            b = hitInfo2.point;
        }

        for (int index = 0; index < 10; ++index)
        {
            if (!Voxelcast(ray2.origin, b - ray2.origin, out Vector3 origin4, out Vector3 normal))
            {
                break;
            }

            b = normal.y <= 0.5f ? origin4 - normal * 0.011f : origin4 + normal * 0.011f;
        }

        // Half-width of the box the center may occupy around the player's voxel, leaving room for
        // the footprint. For example, a range of 8 with a width of 5 gives 8 - 2 = 6.
        int a = range - Mathf.FloorToInt(currentDimensions.x / 2f);
        var voxelCenter = WELVEREL_Utils.GetVoxel(Player.instance.transform.position);
        // When b lies outside that box in x or z, the center ray is intersected with the box's
        // four vertical faces. Only hits whose other two coordinates lie inside the face are kept.
        if (Mathf.Abs(voxelCenter.x - b.x) > a || Mathf.Abs(voxelCenter.z - b.z) > a)
        {
            direction = b - ray2.origin;
            Vector3 vector3 = direction.normalized;
            direction = voxelCenter + Vector3.right * a;
            Vector4 planeFromNormal1 = WELVEREL_Utils.GetPlaneFromNormal(direction, Vector3.right);
            direction = voxelCenter + Vector3.left * a;
            Vector4 planeFromNormal2 = WELVEREL_Utils.GetPlaneFromNormal(direction, Vector3.left);
            direction = voxelCenter + Vector3.forward * a;
            Vector4 planeFromNormal3 = WELVEREL_Utils.GetPlaneFromNormal(direction, Vector3.forward);
            direction = voxelCenter + Vector3.back * a;
            Vector4 planeFromNormal4 = WELVEREL_Utils.GetPlaneFromNormal(direction, Vector3.back);
            List<Vector3> vector3List = new List<Vector3>();
            List<Vector3> vector3List2 = new List<Vector3>();
            if (WELVEREL_Utils.GetPlaneIntersect(planeFromNormal1, ray2.origin, vector3, out Vector3 outVector1) && outVector1.y >= voxelCenter.y - a && outVector1.y <= voxelCenter.y + a &&
                outVector1.z >= voxelCenter.z - a && outVector1.z <= voxelCenter.z + a)
            {
                vector3List.Add(outVector1);
                vector3List2.Add(Vector3.right);
            }

            if (WELVEREL_Utils.GetPlaneIntersect(planeFromNormal2, ray2.origin, vector3, out Vector3 outVector2) && outVector2.y >= voxelCenter.y - a && outVector2.y <= voxelCenter.y + a &&
                outVector2.z >= voxelCenter.z - a && outVector2.z <= voxelCenter.z + a)
            {
                vector3List.Add(outVector2);
                vector3List2.Add(Vector3.left);
            }

            if (WELVEREL_Utils.GetPlaneIntersect(planeFromNormal3, ray2.origin, vector3, out Vector3 outVector3) && outVector3.x >= voxelCenter.x - a && outVector3.x <= voxelCenter.x + a &&
                outVector3.y >= voxelCenter.y - a && outVector3.y <= voxelCenter.y + a)
            {
                vector3List.Add(outVector3);
                vector3List2.Add(Vector3.forward);
            }

            if (WELVEREL_Utils.GetPlaneIntersect(planeFromNormal4, ray2.origin, vector3, out Vector3 outVector4) && outVector4.x >= voxelCenter.x - a && outVector4.x <= voxelCenter.x + a &&
                outVector4.y >= voxelCenter.y - a && outVector4.y <= voxelCenter.y + a)
            {
                vector3List.Add(outVector4);
                vector3List2.Add(Vector3.back);
            }

            // Picks the kept intersection nearest the ray origin and pins its x and z to the box
            // bounds. When none qualifies, b stays where it was.
            if (vector3List.Count > 0)
            {
                var vector1 = vector3List[0];
                var distance = WELVEREL_Utils.Distance(vector3List[0], ray2.origin);
                _ = vector3List2[0];
                for (int index = 1; index < vector3List.Count; ++index)
                {
                    var num = WELVEREL_Utils.Distance(vector3List[index], ray2.origin);
                    if (num < distance)
                    {
                        vector1 = vector3List[index];
                        distance = num;
                        _ = vector3List2[index];
                    }
                }

                b = vector1;
                b.x = Mathf.Clamp(b.x, voxelCenter.x - a, voxelCenter.x + a);
                b.z = Mathf.Clamp(b.z, voxelCenter.z - a, voxelCenter.z + a);
            }
        }

        // The plane passes through b's x and z at the snapped height of the lower ray's hit. When
        // that ray missed, it uses the player's snapped height instead.
        if (setLockPlane)
        {
            if (hit1)
            {
                var vector3 = new Vector3(b.x, GetGridAlignedCenter(point).y, b.z);
                this.SetLockPlane(vector3);
            }
            else
            {
                var vector3 = new Vector3(b.x, GetGridAlignedCenter(Player.instance.transform.position).y, b.z);
                this.SetLockPlane(vector3);
            }
        }

        // A ray dropped from y 99999 at b's x and z meets the locked plane. A horizontal plane at
        // y 12 gives (b.x, 12, b.z). Without a plane or an intersection, the height falls back to
        // the lower hit, then to the player's y.
        Vector3 result;
        if (this.hasLockedPlane)
        {
            if (WELVEREL_Utils.GetPlaneIntersect(lockedPlane, new Vector3(b.x, 99999f, b.z), Vector3.down, out Vector3 outVector))
            {
                result = new Vector3(b.x, outVector.y, b.z);
            }
            else if (hit1)
            {
                result = new Vector3(b.x, point.y, b.z);
            }
            else
            {
                result = new Vector3(b.x, Player.instance.transform.position.y, b.z);
            }
        }
        else if (hit1)
        {
            result = new Vector3(b.x, point.y, b.z);
        }
        else
        {
            result = new Vector3(b.x, Player.instance.transform.position.y, b.z);
        }

        this.GetMinMax(result, out intMin, out intMax);
        return result;
    }


    /// <summary>
    /// Keeps one pooled effect per surface coordinate. Coordinates that are already present keep
    /// their instance. New coordinates first take over instances from coordinates no longer
    /// targeted, and only spawn from the pool once none are left. Leftover instances stop emitting
    /// and are recycled once dead. Finally every instance is played, stopped, or stopped and
    /// cleared, based on the flags.
    /// </summary>
    public void RefreshSurfaceEffects(bool playParticles, bool killParticles)
    {
        // The intMin from this call is replaced by the one from GetVoxelsInRange.
        Vector3 centerPoint = GetCenterPoint(out var intMin, out var intMax);

        List<TerrainManipulator.CoordDir> upSurfaceCoords = new List<TerrainManipulator.CoordDir>();
        List<TerrainManipulator.CoordDir> downSurfaceCoords = new List<TerrainManipulator.CoordDir>();

        Vector3 targetPos = centerPoint;
        int diameter = currentDimensions.x;
        GetVoxelsInRange(targetPos, diameter, out intMin, out HashSet<Vector3Int> affectedVoxelsUp, out HashSet<Vector3Int> affectedVoxelsDown, out int totalVoxelHardness, out int totalVoxelIntegrity);

        foreach (var v in affectedVoxelsUp)
        {
            // Effects for voxels to add sit one voxel below them, on the surface they will rest
            // on. Effects for voxels to remove sit at the voxel itself.
            upSurfaceCoords.Add(new TerrainManipulator.CoordDir(v + new Vector3Int(0, -1, 0), TerrainManipulator.CoordDir.Direction.down));
        }

        foreach (var v in affectedVoxelsDown)
        {
            downSurfaceCoords.Add(new TerrainManipulator.CoordDir(v, TerrainManipulator.CoordDir.Direction.down));
        }


        HashSet<TerrainManipulator.CoordDir> existingUpCoords = new HashSet<TerrainManipulator.CoordDir>(surfaceVoxelUpInstances.Keys);
        HashSet<TerrainManipulator.CoordDir> newUpCoords = new HashSet<TerrainManipulator.CoordDir>();

        foreach (var v in upSurfaceCoords)
        {
            if (surfaceVoxelUpInstances.ContainsKey(v))
            {
                existingUpCoords.Remove(v);
            }
            else
            {
                newUpCoords.Add(v);
            }
        }

        HashSet<TerrainManipulator.CoordDir> existingDownCoords = new HashSet<TerrainManipulator.CoordDir>(surfaceVoxelDownInstances.Keys);
        HashSet<TerrainManipulator.CoordDir> newDownCoords = new HashSet<TerrainManipulator.CoordDir>();

        foreach (var v in downSurfaceCoords)
        {
            if (surfaceVoxelDownInstances.ContainsKey(v))
            {
                existingDownCoords.Remove(v);
            }
            else
            {
                newDownCoords.Add(v);
            }
        }

        // New coordinates force the final play or stop pass even when playingSurfaceEffects
        // already matches, so that freshly moved or spawned instances take part.
        bool recentlyAddedNewPos = newUpCoords.Count > 0 || newDownCoords.Count > 0;

        Queue<TerrainManipulator.CoordDir> existingUpPosQueue = new Queue<TerrainManipulator.CoordDir>(existingUpCoords);
        // Reuse takes stale coordinates in queue order. The instance is re-keyed, moved and
        // rotated before a new one would be taken from the pool.
        foreach (var v in newUpCoords)
        {
            if (existingUpPosQueue.Count > 0)
            {
                var oldPos = existingUpPosQueue.Dequeue();
                TM_BrokenVoxelInstance e = surfaceVoxelUpInstances[oldPos];
                surfaceVoxelUpInstances.Remove(oldPos);
                surfaceVoxelUpInstances.Add(v, e);
                e.transform.position = v.GetPosition();
                e.transform.rotation = v.GetRotation();
                if (playParticles && playingSurfaceEffects)
                {
                    e.parentParticleSystem.Play();
                }
            }
            else
            {
                TM_BrokenVoxelInstance surface = WELVEREL_Utils.PoolInstantiateCom(surfaceVoxelEffectUp);
                surfaceVoxelUpInstances.Add(v, surface);
                surface.transform.position = v.GetPosition();
                surface.transform.rotation = v.GetRotation();
                surface.SetTargets(blackHoleTarget.transform);
                if (playParticles && playingSurfaceEffects)
                {
                    surface.parentParticleSystem.Play();
                }
            }
        }

        Queue<TerrainManipulator.CoordDir> existingDownPosQueue = new Queue<TerrainManipulator.CoordDir>(existingDownCoords);
        foreach (var v in newDownCoords)
        {
            if (existingDownPosQueue.Count > 0)
            {
                var oldPos = existingDownPosQueue.Dequeue();
                TM_BrokenVoxelInstance e = surfaceVoxelDownInstances[oldPos];
                surfaceVoxelDownInstances.Remove(oldPos);
                surfaceVoxelDownInstances.Add(v, e);
                e.transform.position = v.GetPosition();
                e.transform.rotation = v.GetRotation();
                if (playParticles && playingSurfaceEffects)
                {
                    e.parentParticleSystem.Play();
                }
            }
            else
            {
                TM_BrokenVoxelInstance surface = WELVEREL_Utils.PoolInstantiateCom(surfaceVoxelEffectDown);
                surfaceVoxelDownInstances.Add(v, surface);
                surface.transform.position = v.GetPosition();
                surface.transform.rotation = v.GetRotation();
                surface.SetTargets(blackHoleTarget.transform);
                if (playParticles && playingSurfaceEffects)
                {
                    surface.parentParticleSystem.Play();
                }
            }
        }

        HashSet<TerrainManipulator.CoordDir> surfacesUpToDelete = new HashSet<TerrainManipulator.CoordDir>();

        // Stale instances that still have live particles, counting children, stay in the
        // dictionary under their old key. They come up as stale again on the next call and are
        // recycled once dead.
        while (existingUpPosQueue.Count > 0)
        {
            var v = existingUpPosQueue.Dequeue();
            surfaceVoxelUpInstances[v].parentParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (surfaceVoxelUpInstances[v].parentParticleSystem.IsAlive(true) == false)
            {
                WELVEREL_Utils.Recycle(surfaceVoxelUpInstances[v]);
                surfaceVoxelUpInstances.Remove(v);
            }
            else
            {
                surfacesUpToDelete.Add(v);
            }
        }

        while (existingDownPosQueue.Count > 0)
        {
            var v = existingDownPosQueue.Dequeue();
            surfaceVoxelDownInstances[v].parentParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (surfaceVoxelDownInstances[v].parentParticleSystem.IsAlive(true) == false)
            {
                WELVEREL_Utils.Recycle(surfaceVoxelDownInstances[v]);
                surfaceVoxelDownInstances.Remove(v);
            }
            else
            {
                surfacesUpToDelete.Add(v);
            }
        }

        // Playing restarts every instance. Killing stops and clears the particles at once.
        // Otherwise emission stops and the existing particles finish.
        if (playParticles)
        {
            if (!playingSurfaceEffects || recentlyAddedNewPos)
            {
                foreach (var v in surfaceVoxelUpInstances)
                {
                    v.Value.parentParticleSystem.Play();
                }
                
                foreach (var v in surfaceVoxelDownInstances)
                {
                    v.Value.parentParticleSystem.Play();
                }

                playingSurfaceEffects = true;
            }
        }
        else if (killParticles && (playingSurfaceEffects || recentlyAddedNewPos))
        {
            foreach (var v in surfaceVoxelUpInstances)
            {
                v.Value.parentParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            foreach (var v in surfaceVoxelDownInstances)
            {
                v.Value.parentParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            playingSurfaceEffects = false;
        }
        else if (playingSurfaceEffects || recentlyAddedNewPos)
        {
            foreach (var v in surfaceVoxelUpInstances)
            {
                v.Value.parentParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            foreach (var v in surfaceVoxelDownInstances)
            {
                v.Value.parentParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            playingSurfaceEffects = false;
        }
    }

    /// <summary>
    /// Called on each frame of use. It locks the plane only on the first frame, counts target
    /// voxels, and turns the time spent on one grid minimum into progress. At progress 1 it sends
    /// the flatten action, spends heat, plays the destroy effects and restarts the timer, so
    /// holding the input starts another cycle.
    /// </summary>
    public override void OnUse(bool notFirstFrame, TerrainManipulator terrainManipulator)
    {
        isUsing = true;
        // Re-locks the plane only on the first frame, so the plane stays fixed while the input is
        // held.
        Vector3 center = GetCenterPoint(out Vector3Int voxelMin, out Vector3Int voxelMax, !notFirstFrame);

        if (!notFirstFrame)
        {
            startUsingTime = Time.time;
        }

        int voxelsInRange = GetVoxelsInRange(center, currentDimensions.x, out Vector3Int rangeMin, out HashSet<Vector3Int> affectedVoxelsUp, out HashSet<Vector3Int> affectedVoxelsDown, out totalVoxelHardness, out totalVoxelIntegrity);
        // With no voxels to add or remove, the frills in the shape's bounds count at half weight,
        // and their hardness and integrity totals replace the voxel totals. For example, 6 frills
        // count as 3.
        if (voxelsInRange == 0)
        {
            PlayerDigger.GetShapeDimensions(center, currentDimensions.x, this.currentShape == TerrainManipulator_FlattenMode.Shape.Cylinder, out rangeMin,  out Vector3Int min, out Vector3Int max);
            voxelsInRange = WELVEREL_Utils.RoundToInt(GridManager.instance.GetFrillsInSpace(min, max, 3, out this.totalVoxelHardness, out this.totalVoxelIntegrity).Count*1/2f);
        }
        // Moving to a new grid minimum restarts the timer and the UI, so progress never carries
        // over between targets.
        if (this.lastMinInt != voxelMin)
        {
            this.startUsingTime = Time.time;
            this.ResetCracks();
            this.ResetActionUI();
            this.lockOutActionUI = false;
        }
        // The duration is currentDigDuration / terraformSpeed. A 2-second dig at speed 2 gives 1.
        this._currentProgress = WELVEREL_Utils.TimeElapsed(this.startUsingTime, this.currentDigDuration / GameState.instance.terraformSpeed);
        // Having nothing in range, or an overheated manipulator, holds progress at 0 and keeps
        // moving the start time forward.
        if (voxelsInRange <= 0 || terrainManipulator.isOverheated)
        {
            this._currentProgress = 0f;
            this.startUsingTime = Time.time;
        }
        this._numTargetVoxels = voxelsInRange;

        // Rumble strength is 0.2 * progress. It is only triggered when the controller is not
        // already shaking.
        if ( InputHandler.instance.IsShaking()==false && voxelsInRange > 0)
        {
            InputHandler.ShakeController((_currentProgress * 0.2f), (_currentProgress * 0.2f), 0.1f);
        }

        RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId, Mathf.Clamp01(_currentProgress));

        if (voxelsInRange > 0)
        {
            PerlinScreenShake.instance.AddTrauma(maxBuildUpScreenshake*screenshakeBuildUpCurve.Evaluate(currentProgress));
        }

        // On completion, the action carries the center, width, shape, mode and integer bounds.
        // UseHeat is charged by the voxel count used for progress.
        if (this._currentProgress >= 1f)
        {
            bool didFlatten = true;

            // The local shape is mapped onto MOLEActionInfo's shape. Invalid remains only for an
            // unmapped value.
            MOLEActionInfo.Shape moleShape = MOLEActionInfo.Shape.Invalid;
            switch (this.currentShape)
            {
                case Shape.Cylinder:
                    moleShape = MOLEActionInfo.Shape.Cylinder;
                    break;
                case Shape.Cube:
                    moleShape = MOLEActionInfo.Shape.Cube;
                    break;
            }

            MOLEAction action = new MOLEAction
            {
                info = new MOLEActionInfo
                {
                    centerPt = center,
                    currentSize = this.currentDimensions.x,
                    shape = moleShape,
                    type = this.type,
                    intMax = voxelMax,
                    intMin = voxelMin
                }
            };
            NetworkMessageRelay.instance.SendNetworkAction(action);
            if (didFlatten)
            {
                PerlinScreenShake.instance.AddTrauma(onDestroyScreenshake);
            }
            terrainManipulator.UseHeat(voxelsInRange);
            this.startUsingTime = Time.time;
            this.ResetCracks();
            this.ResetActionUI();
            // Locks out the action UI after a completed flatten. Only a move to a new grid
            // minimum, a stop or a turn-off clears it.
            this.lockOutActionUI = true;
            PlayBrokenVoxelEffect(affectedVoxelsDown);

            Player.instance.fpcontroller.armsAnimator.SetTrigger("omnitoolRecoil");
            blackHoleOnDestroy.Play();

            rockDestroyAudio?.Play();
        }
        else if (voxelsInRange <= 0)
        {
            this.ResetCracks();
            this.ResetActionUI();
        }

        // Stored after the comparison above, so the next frame can detect whether the aim moved.
        this.lastMinInt = voxelMin;
        this.lastAffectedVoxelsUp = new HashSet<Vector3Int>(affectedVoxelsUp);
        this.lastAffectedVoxelsDown = new HashSet<Vector3Int>(affectedVoxelsDown);
    }

    private void PlayBrokenVoxelEffect(IEnumerable<Vector3Int> affectedVoxels)
    {

    }

    private void RefreshBrokenVoxelEffect(bool killParticles)
    {

    }

    private void ResetCracks()
    {

    }

    /// <summary>
    /// Snaps to the grid. Even widths put x and z on whole numbers, and odd widths on .5, so that
    /// the footprint covers whole voxels. y is rounded. Even width, x 3.5 becomes Round(3.499) = 3.
    /// Odd width, x 3.0 becomes Round(2.499) + 0.5 = 2.5, and x 3.7 becomes 3.5.
    /// </summary>
    private Vector3 GetGridAlignedCenter(Vector3 centerPt)
    {
        var shapeEven = currentDimensions.x % 2 == 0;
        float x = centerPt.x;
        if (shapeEven && centerPt.x % 1.0f != 0f)
        {
            x = Mathf.Round(centerPt.x - 0.001f);
        }
        else if (!shapeEven && centerPt.x % 1.0f != 0.5f)
        {
            x = Mathf.Round(centerPt.x - 0.501f) + 0.5f;
        }
        float z = centerPt.z;
        if (shapeEven && centerPt.z % 1.0f != 0f)
        {
            z = Mathf.Round(centerPt.z - 0.001f);
        }
        else if (!shapeEven && centerPt.z % 1.0f != 0.5f)
        {
            z = Mathf.Round(centerPt.z - 0.501f) + 0.5f;
        }
        var vector3 = new Vector3(x, Mathf.Round(centerPt.y), z);
        return vector3;
    }

    /// <summary>
    /// Grid bounds around the snapped center, inclusive on both ends. Width 4 and height 3 at
    /// (10,5,10) give min (8,5,8) and max (11,7,11). Width 3 at (10.5,5,10.5) gives min (9,5,9) and
    /// max (11,7,11). Callers ignore the returned snapped center.
    /// </summary>
    private Vector3 GetMinMax(Vector3 centerPt, out Vector3Int intMin, out Vector3Int intMax)
    {
        Vector3 gridAlignedCenter = GetGridAlignedCenter(centerPt);
        float radius = currentDimensions.x * 0.5f;
        Vector3 overallMin = gridAlignedCenter - new Vector3(radius, 0f, radius);
        Vector3 overallMax = gridAlignedCenter + new Vector3(radius, currentDimensions.y, radius) - Vector3.one;
        intMin = new Vector3Int(Mathf.RoundToInt(overallMin.x), Mathf.RoundToInt(overallMin.y), Mathf.RoundToInt(overallMin.z));
        intMax = new Vector3Int(Mathf.RoundToInt(overallMax.x), Mathf.RoundToInt(overallMax.y), Mathf.RoundToInt(overallMax.z));
        return gridAlignedCenter;
    }

    private void ResetActionUI()
    {

    }

    /// <summary>
    /// For each column in the footprint, reads the voxel at a reference layer. When it is solid,
    /// the top solid voxel of the column becomes a candidate for removal. When it is air, the air
    /// voxel resting on the first solid voxel below becomes a candidate for addition. Returns the
    /// candidate count and outputs both sets with summed hardness and integrity.
    /// </summary>
    public int GetVoxelsInRange(Vector3 targetPos, int diameter, out Vector3Int overallMin, out HashSet<Vector3Int> voxelsToAdd, out HashSet<Vector3Int> voxelsToRemove, out int totalHardness, out int totalIntegrity, int height = 10)
    {
        int num = 0;
        totalHardness = 0;
        totalIntegrity = 0;
        voxelsToAdd = new HashSet<Vector3Int>();
        voxelsToRemove = new HashSet<Vector3Int>();

        PlayerDigger.GetShapeDimensions(targetPos, diameter, currentShape == TerrainManipulator_FlattenMode.Shape.Cylinder, out Vector3Int voxelMin, out overallMin, out Vector3Int voxelMax,  height);

        // A height under 2 logs an error and returns 0 with empty sets.
        if(height < 2)
        {
            Debug.LogError($"Trying to do a flatten operation with a height of less than 2! {height}");
            return 0;
        }

        List<int> chunksForRegion;
        VoxelManager.instance.GetChunksForRegion(overallMin, voxelMax, out chunksForRegion);

        var biome = FlowManager.instance.curLevel.biome;
        int voxXOffset = 0;
        int voxYOffset = VoxelManager.instance.voxOffset.y;
        int voxZOffset = 0;

        var pendingVoxelChanges = PendingVoxelChanges.instance;

        // Squared radius, diameter² / 4 rounded. Diameter 5 gives 6.25, then 6. Cylinder columns
        // whose squared x,z offset from voxelMin is within it are kept.
        var maxSqrDist = WELVEREL_Utils.RoundToInt(diameter.Sqr() * 0.25f);

        for (int index2 = 0; index2 < chunksForRegion.Count; index2++)
        {
            var cID = chunksForRegion[index2];
            VoxelManager.GetChunkPosFromId(in cID, out int xPos, out int yPos, out int zPos);
            Vector3Int chunkMin = new Vector3Int(xPos, yPos, zPos);
            // A chunk spans 30 voxels on each axis: its min plus 0 to 29.
            Vector3Int chunkMax = chunkMin + 29 * Vector3Int.one;

            Vector3Int xLayer = voxelMin;
            // The reference layer is voxelMin pulled into this chunk. Its y is capped one below
            // the chunk top, so the upward scan has at least one layer to check.
            xLayer.Clamp(chunkMin, chunkMax);

            if(xLayer.y > chunkMax.y - 1)
                xLayer.y = chunkMax.y - 1;

            // Clips the chunk to the region, then shifts y by the manager's vertical offset to
            // match the matrix indices.
            chunkMin.TakeMax(overallMin);
            chunkMax.TakeMin(voxelMax);
            chunkMin.y -= voxYOffset;
            chunkMax.y -= voxYOffset;
            // Taken by reference, so the chunk's cached material data is indexed in place rather
            // than copied.
            ref var matrix = ref VoxelManager.instance.compressedVoxData.GetCachedMatData(cID);
            for (int x = chunkMin.x; x <= chunkMax.x; x++)
            {
                var standardDistX = (x - voxelMin.x).Sqr();
                for (int z = chunkMin.z; z <= chunkMax.z; z++)
                {
                    //is world pos in valid shape
                    if (currentShape == TerrainManipulator_FlattenMode.Shape.Cube || (standardDistX + (z - voxelMin.z).Sqr()) <= maxSqrDist)
                    {
                        var xLayerData = matrix[x - voxXOffset, xLayer.y - voxYOffset, z - voxZOffset];
                        var isNotEmpty = xLayerData != Data.emptyByte;
                        int endLayer = chunkMax.y;
                        // get height of the column
                        if (isNotEmpty)
                        {
                            //find first open index then pad up by one
                            for (int y = xLayer.y + 1; y <= chunkMax.y + voxYOffset; y++)
                            {
                                if (matrix[x - voxXOffset, y - voxYOffset, z - voxZOffset] == Data.emptyByte)   //is air
                                {
                                    endLayer = y - 1;
                                    break;
                                }
                            }

                            // The column's top is the reference layer itself, already flush with
                            // the flattened height, so nothing needs removing.
                            if (endLayer == xLayer.y)
                                continue;

                            // No air was found within the chunk above the reference layer, so the
                            // column has no top to trim here.
                            if (endLayer == chunkMax.y)
                                continue;
                        }
                        else
                        {
                            //find first solid below xLayer and pad endLayer
                            for (int y = xLayer.y - 1; y >= chunkMin.y + voxYOffset; y--)
                            {
                                if (matrix[x - voxXOffset, y - voxYOffset, z - voxZOffset] != Data.emptyByte)
                                {
                                    endLayer = y + 1;
                                    break;
                                }
                            }

                            // No solid voxel was found below within the chunk, so there is nothing
                            // to rest an added voxel on.
                            if (endLayer == chunkMax.y)   //we are out of bounds
                                continue;
                        }

                        // Both branches must agree with the manager's own check at endLayer before
                        // a coordinate is counted.
                        var targetNotEmpty = VoxelManager.instance.CheckVoxel(x, endLayer, z);

                        if(isNotEmpty && targetNotEmpty)
                        {
                            // A removal counts only when the pending-change status at that
                            // coordinate is not empty. Its voxel type supplies the material's
                            // break strength, and its integrity is added to the totals.
                            var moddedStatus = pendingVoxelChanges.GetCoordStatus(x, endLayer, z);
                            if (!moddedStatus.IsEmpty())
                            {
                                VoxelMaterial moddedMaterial = biome.GetMaterialForIndex(moddedStatus.curVoxType);
                                voxelsToRemove.Add(new Vector3Int(x, endLayer, z));
                                totalHardness += moddedMaterial.minBreakStrength;
                                totalIntegrity += moddedStatus.integrity;
                                num++;
                            }
                        }
                        else if(!isNotEmpty && !targetNotEmpty)
                        {
                            // Each added voxel adds 1 to both hardness and integrity.
                            voxelsToAdd.Add(new Vector3Int(x, endLayer, z));

                            totalHardness += 1;
                            totalIntegrity += 1;
                            num++;
                        }
                    }
                }
            }
        }

        return num;
    }

    /// <summary>
    /// Per-frame update with three outcomes. When on, in use and plane-locked, it runs the loops,
    /// audio status, surface effects and marker placement. When on without use or a plane, it only
    /// places the markers. When off, it hides and clears everything.
    /// </summary>
    public override void Refresh(bool isUsing, bool isOn)
    {
        // When on but not in use, the plane is re-locked on every frame and follows the aim until
        // use begins.
        Vector3 center = GetCenterPoint(out Vector3Int voxelMin, out Vector3Int voxelMax, !isUsing && isOn);
        GetVoxelsInRange(center, currentDimensions.x, out voxelMin, out HashSet<Vector3Int> affectedVoxelsUp, out HashSet<Vector3Int> affectedVoxelsDown, out int voxelHardness, out int voxelIntegrity);
        gridAlignedAimTarget.SetActive(isOn);
        gridLockPlane.SetActive(isOn && hasLockedPlane);

        // Detaches these objects once, so they stay in world space instead of following their
        // parent.
        if (blackHoleLoop.transform.parent != null) blackHoleLoop.transform.parent = null;
        if (gridAlignedAimTarget.transform.parent != null) gridAlignedAimTarget.transform.parent = null;
        if (gridLockPlane.transform.parent != null) gridLockPlane.transform.parent = null;

        if (isOn && isUsing && hasLockedPlane)   // Use particles
        {
            if (!playingIdleBlackHoleLoop)
            {
                blackHoleLoop.Play();
                beamLoop.Play();
                playingIdleBlackHoleLoop = true;

                beamRenderer.enabled = true;

                blackHoleAudio?.Play();
                RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, (float)FMODMoleStatus.ActiveButNotDestroying);
            }

            // Moves the status between ActiveButNotDestroying and Destroying as
            // affectingVoxelsInProgress changes, using the build-up loop flag to detect
            // transitions.
            if (affectingVoxelsInProgress)
            {
                if (!playingBuildUpBlackHoleLoop)
                {
                    blackHoleBuildUpLoop.Play();
                    playingBuildUpBlackHoleLoop = true;
                    RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, (float)FMODMoleStatus.Destroying);
                }
            }
            else if (!affectingVoxelsInProgress)
            {
                if (playingBuildUpBlackHoleLoop)
                {
                    blackHoleBuildUpLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    playingBuildUpBlackHoleLoop = false;
                    RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, (float)FMODMoleStatus.ActiveButNotDestroying);
                }
            }

            // Shaders read the current progress as a global intensity.
            Shader.SetGlobalFloat(ShaderIDManager.GlobalTMIntensity, currentProgress);
        }
        else
        {
            if (playingIdleBlackHoleLoop)
            {
                beamLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                blackHoleLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                playingIdleBlackHoleLoop = false;
                beamRenderer.enabled = false;
                blackHoleAudio?.Stop();
            }

            if (playingBuildUpBlackHoleLoop)
            {
                blackHoleBuildUpLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                playingBuildUpBlackHoleLoop = false;
            }
        }

        // Surface effects play only while on with the build-up loop running. Turning off clears
        // them at once; otherwise they just stop emitting.
        RefreshSurfaceEffects(isOn && playingBuildUpBlackHoleLoop && affectingVoxelsInProgress, !isOn);
        
        RefreshBrokenVoxelEffect(!isOn);

        // Update transforms of destroy effects
        if (isOn && isUsing && hasLockedPlane)
        {
            Vector3 gridAlignedCenter = GetGridAlignedCenter(center);
            gridAlignedAimTarget.transform.position = gridAlignedCenter;
            // The plane's offset along the normal comes from the snapped center, and the other
            // axes come from the raw center raised by half the height, plus 0.01 on every axis.
            // With normal (0,1,0), this gives x = center.x + 0.01 and y = snapped y + 0.01.
            gridLockPlane.transform.position = Vector3.Scale(gridAlignedCenter, planeNormal) + Vector3.Scale(center + 0.5f * currentDimensions.y * Vector3.up, planarMask) + 0.01f * Vector3.one;
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal);
            gridLockPlane.transform.localScale = (10 + currentDimensions.x) * Vector3.one;
            gridAlignedAimTarget.transform.localScale = currentDimensions;
            gridAlignedAimTarget.transform.rotation = Quaternion.identity;

            // Within range, the target eases at 8 * deltaTime per frame. The beam end is carried
            // from the arms camera's viewport into main camera world space, so it lines up with
            // the target on screen.
            if (WELVEREL_Utils.Distance(blackHoleTarget.transform.position, gridAlignedCenter) < minDistanceToAutoMoveImpactParticles)
            {
                blackHoleTarget.transform.position = Vector3.Lerp(blackHoleTarget.transform.position, gridAlignedCenter, 8f * Time.deltaTime);
                blackHoleLoop.transform.position = blackHoleTarget.transform.position;
                blackHoleAudio.transform.position = blackHoleTarget.transform.position;
                rockDestroyAudio.transform.position = blackHoleTarget.transform.position;
                Vector3 pos = Player.instance.cam.ViewportToWorldPoint(Player.instance.armsCam.WorldToViewportPoint(blackHoleTarget.transform.position));
                bezierReprojectedTarget.position = pos;
            }
            else
            {
                blackHoleTarget.transform.position = gridAlignedCenter;
                blackHoleLoop.transform.position = gridAlignedCenter;
                blackHoleAudio.transform.position = gridAlignedCenter;
                rockDestroyAudio.transform.position = gridAlignedCenter;
                Vector3 pos = Player.instance.cam.ViewportToWorldPoint(Player.instance.armsCam.WorldToViewportPoint(gridAlignedCenter));
                bezierReprojectedTarget.position = pos;
            }

            // The build-up and destroy effects copy the idle loop's position and rotation, so all
            // three stay together.
            blackHoleBuildUpLoop.transform.position = blackHoleLoop.transform.position;
            blackHoleOnDestroy.transform.position = blackHoleLoop.transform.position;
            blackHoleBuildUpLoop.transform.rotation = blackHoleLoop.transform.rotation;
            blackHoleOnDestroy.transform.rotation = blackHoleLoop.transform.rotation;

            // Effect sizes follow progress through their curves, scaled by their maxima.
            blackHoleBuildUpLoop.transform.localScale = Vector3.one * blackHoleSizeBuildUpCurve.Evaluate(currentProgress) * maxBuildUpBlackHoleSize;
            pillarEffectXfm.transform.localScale =
                (Vector3.up * pillarYSizeBuildUpCurve.Evaluate(currentProgress) * maxBuildUpPillarYSize) +
                ((Vector3.right + Vector3.forward) * pillarXZSizeBuildUpCurve.Evaluate(currentProgress) * maxBuildUpPillarXZSize);

            Shader.SetGlobalVector(ShaderIDManager.GlobalTMLightPosition, gridAlignedCenter);
            return;
        }
        else
        {
            // Preview path. It replaces the snapshots only when the grid minimum changed, and
            // places the markers without running any particles.
            if (isOn && (!isUsing || !hasLockedPlane))   // Don't use particles
            {
                HashSet<Vector3Int> hashSet1 = new HashSet<Vector3Int>(affectedVoxelsUp);
                HashSet<Vector3Int> hashSet2 = new HashSet<Vector3Int>(affectedVoxelsDown);
                if (voxelMin != this.lastMinInt)
                {
                    ResetActionUI();
                    this.lastAffectedVoxelsUp = hashSet1;
                    this.lastAffectedVoxelsDown = hashSet2;
                    this.lastMinInt = voxelMin;
                }

                Vector3 gridAlignedCenter = GetGridAlignedCenter(center);
                gridAlignedAimTarget.transform.position = GetGridAlignedCenter(center);
                gridLockPlane.transform.position = Vector3.Scale(gridAlignedCenter, planeNormal) + Vector3.Scale(center + 0.5f * currentDimensions.y * Vector3.up, planarMask) + 0.01f * Vector3.one;
                gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal);
                gridLockPlane.transform.localScale = (10 + currentDimensions.x) * Vector3.one;
                gridAlignedAimTarget.transform.localScale = currentDimensions;
                gridAlignedAimTarget.transform.rotation = Quaternion.identity;

                return;
            }
        }

        // Reached only when the mode is off. It hides the markers and empties both snapshots.
        gridAlignedAimTarget.SetActive(false);
        gridLockPlane.SetActive(false);
        this.ResetCracks();
        this.ResetActionUI();
        this.lastAffectedVoxelsUp = new HashSet<Vector3Int>();
        this.lastAffectedVoxelsDown = new HashSet<Vector3Int>();
    }

    /// <summary>
    /// Plays the rock-collected emitter if one is assigned.
    /// </summary>
    void RubbleConsumedCallback()
    {
        rockCollectedAudio?.Play();
    }

    /// <summary>
    /// Footprint shape. Cylinder limits the columns to a disc and asks PlayerDigger for cylinder
    /// dimensions. Cube keeps every column.
    /// </summary>
    public enum Shape
    {
        Cylinder,
        Cube
    }
}
