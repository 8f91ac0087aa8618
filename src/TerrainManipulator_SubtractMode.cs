/*
 * Runs the terrain subtract tool. While it is held, OnUse waits out a timed interval, picks a
 * center from the locked plane or the camera hit, and sends a sphere or cube removal action over
 * the network, charging heat for each action. Refresh places the visuals on each call: it raycasts
 * from the camera to place the free aim target, a grid-snapped target and a lock-plane marker, and
 * it stretches the aim beam. Both paths read lockedPlane and planarMask, which SetLockPlane sets
 * when the tool turns on and on the first frame of each use.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Mirror;

[System.Serializable]
public class TerrainManipulator_SubtractMode : TerrainManipulatorMode {

    public enum Shape {
        Sphere,
        Cube
    }

    public override TerrainManipulator.Mode type => TerrainManipulator.Mode.Subtract;

    [SerializeField] GameObject mainObj;
    [SerializeField] GameObject aimBeam;
    [SerializeField] GameObject gridAlignedAimTarget;
    [SerializeField] GameObject gridLockPlane;
    [SerializeField] List<LockPlaneConfiguration> lockPlaneConfigurations;
    /// <summary>
    /// Index into lockPlaneConfigurations; the plane properties below all read the entry it
    /// selects.
    /// </summary>
    int selectedLockPlaneConfigurationIndex;
    Shape _currentShape = Shape.Cube;
    int currentSize = 2;

    LockPlaneConfiguration selectedLockPlaneConfiguration => lockPlaneConfigurations[selectedLockPlaneConfigurationIndex];
    Vector3 planeNormal => selectedLockPlaneConfiguration.normal;
    Vector3 planeUp => selectedLockPlaneConfiguration.up;
    /// <summary>
    /// Keeps the in-plane axes and zeroes the axis along the plane normal. This default suits a
    /// normal along z; SetLockPlane recomputes it.
    /// </summary>
    Vector3 planarMask = new Vector3(1, 1, 0);

    /// <summary>
    /// Only written when the selected configuration exists, so the code reads it only together with
    /// hasLockedPlane.
    /// </summary>
    Vector4 lockedPlane;
    bool hasLockedPlane => selectedLockPlaneConfiguration.exists;

    [Space(10)]
    [SerializeField]
    float timeBetweenActions = 0.6f;
    public Shape currentShape => _currentShape;

    int _numTargetVoxels;
    public override int numTargetVoxels => _numTargetVoxels;
    float startUsingTime;
    bool isUsing = false;

    public override void OnStopUsing() {
        isUsing = false;
        _numTargetVoxels = 0;
    }


    public override void OnTurnOff() {
        mainObj.SetActive(false);
        aimTarget.gameObject.SetActive(false);
        gridAlignedAimTarget.gameObject.SetActive(false);
        gridLockPlane.gameObject.SetActive(false);
        _numTargetVoxels = 0;
        isUsing = false;
    }

    public override void OnTurnOn() {
        mainObj.SetActive(true);
        // Re-anchors the lock plane at the last grid-snapped target, so it starts where the tool
        // last aimed.
        SetLockPlane(gridAlignedAimTarget.transform.position);
        _numTargetVoxels = 0;
    }

    public override bool ProcessSpecialInput() {
        return false;
    }

    void SetLockPlane(Vector3 centerPosition) {
        if (hasLockedPlane) {
            lockedPlane = WELVEREL_Utils.GetPlaneFromNormal(centerPosition, planeNormal); 
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal, planeUp);
            // For an axis-aligned normal this zeroes that axis, e.g. normal (0,1,0) gives mask
            // (1,0,1).
            planarMask = new Vector3(1f - Mathf.Abs(planeNormal.x), 1f - Mathf.Abs(planeNormal.y), 1f - Mathf.Abs(planeNormal.z));
        }
    }

    public override void OnUse(bool notFirstFrame, TerrainManipulator parentObj) {
        isUsing = true;

        // First frame of a press: give feedback, start the interval clock and move the lock plane
        // to the snapped hit point.
        if (!notFirstFrame) {
            InputHandler.ShakeController(0.4f, 0.4f, 0.25f, false);
            PerlinScreenShake.instance.AddTrauma(0.35f, true);
            startUsingTime = Time.time;
            if (Player.instance.fpcontroller.hasCamHit) {
                Vector3 pos;
                // Odd sizes snap through the voxel helpers. Even sizes round each coordinate to a
                // whole number, e.g. (2.6,1.4,-0.7) becomes (3,1,-1).
                if (currentSize % 2 == 1) {
                    pos = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(Player.instance.fpcontroller.camHit.point));
                } else {
                    pos = (Vector3Int)new Vector3Int(Mathf.RoundToInt(Player.instance.fpcontroller.camHit.point.x), Mathf.RoundToInt(Player.instance.fpcontroller.camHit.point.y), Mathf.RoundToInt(Player.instance.fpcontroller.camHit.point.z));
                }
                SetLockPlane(pos);
            }
        }

        // The interval is timeBetweenActions divided by terraformSpeed, e.g. 0.6 / 2 = 0.3. t also
        // scales the rumble below, so the rumble builds toward the next action.
        float t = WELVEREL_Utils.TimeElapsed(startUsingTime, timeBetweenActions / GameState.instance.terraformSpeed);

        if (!InputHandler.instance.IsShaking()) { 
            InputHandler.ShakeController(t * 0.2f, t * 0.2f, 0.1f, false);
        }
        bool foundLockedPlaneHit = WELVEREL_Utils.GetPlaneIntersect(lockedPlane, Player.instance.cam.transform.position, Player.instance.cam.transform.forward, out Vector3 lockedPlaneHitPoint);
        // An action can fire with no terrain hit when a locked plane exists and the camera ray
        // meets it.
        if (Player.instance.fpcontroller.hasCamHit || (hasLockedPlane && foundLockedPlaneHit)) {
            if (t >= 1f) {
                // The locked-plane point wins over the camera hit, so repeated actions stay on one
                // plane.
                Vector3 center = hasLockedPlane && foundLockedPlaneHit ? lockedPlaneHitPoint : Player.instance.fpcontroller.camHit.point;
                
                // Stays Invalid if currentShape ever holds a value the switch does not map.
                MOLEActionInfo.Shape shape = MOLEActionInfo.Shape.Invalid;
                switch (currentShape) {
                    case Shape.Sphere:
                        shape = MOLEActionInfo.Shape.Sphere; break;
                    case Shape.Cube:
                        shape = MOLEActionInfo.Shape.Cube; break;
                }
                MOLEAction currentAction = new MOLEAction() 
                {
                    info = new MOLEActionInfo
                    {
                        centerPt = center,
                        currentSize = currentSize,
                        shape = shape,
                        type = type
                    }
                };
                NetworkMessageRelay.instance.SendNetworkAction(currentAction);

                parentObj.UseHeat(WELVEREL_Utils.Sqr(currentSize));
                // Resetting the clock makes the next action wait a full interval from now.
                startUsingTime = Time.time;
            }
        }
    }

    public override void Refresh(bool isUsing, bool isOn) {
        aimBeam.SetActive(isOn);

        RaycastHit hit;
        // Only hits within 100 units count, only on these four layers, and trigger colliders are
        // skipped.
        bool foundHit = Physics.Raycast(Player.instance.cam.transform.position, Player.instance.cam.transform.forward, out hit, 100f, LayerMask.GetMask("Default", "Constructable", "Destructible", "Player Ignored Destructible"), QueryTriggerInteraction.Ignore);

        aimTarget.gameObject.SetActive(isOn);
        gridAlignedAimTarget.SetActive(isOn);
        gridLockPlane.SetActive(isOn && hasLockedPlane);

        bool foundLockedPlaneHit = WELVEREL_Utils.GetPlaneIntersect(lockedPlane, Player.instance.cam.transform.position, Player.instance.cam.transform.forward, out Vector3 lockedPlaneHitPoint);

        // Detaching the markers each call keeps them in world space, free of any parent's motion.
        if (aimTarget.parent != null) {
            aimTarget.parent = null;
        }
        if (gridAlignedAimTarget.transform.parent != null) {
            gridAlignedAimTarget.transform.parent = null;
        }
        if (gridLockPlane.transform.parent != null) {
            gridLockPlane.transform.parent = null;
        }
        // While in use, the locked-plane intersection overrides the raw raycast hit for aiming.
        if (isUsing && hasLockedPlane && foundLockedPlaneHit) {
            aimTarget.position = lockedPlaneHitPoint;
            if (currentSize % 2 == 1) {
                gridAlignedAimTarget.transform.position = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(lockedPlaneHitPoint));
            } else {
                gridAlignedAimTarget.transform.position = (Vector3Int)new Vector3Int(Mathf.RoundToInt(lockedPlaneHitPoint.x), Mathf.RoundToInt(lockedPlaneHitPoint.y), Mathf.RoundToInt(lockedPlaneHitPoint.z));
            }

            // Takes the coordinate along the normal from the snapped target and the in-plane
            // coordinates from the raw aim point, plus a 0.01 offset. E.g. normal (0,1,0), snapped
            // (3,5,7) and aim (3.2,5.4,6.8) give (3.21,5.01,6.81).
            gridLockPlane.transform.position = Vector3.Scale(gridAlignedAimTarget.transform.position, planeNormal) + Vector3.Scale(aimTarget.transform.position, planarMask) + Vector3.one * 0.01f;
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal);
            // The marker is 10 units wider than the brush, e.g. 12 for size 2.
            gridLockPlane.transform.localScale = (10f + currentSize) * Vector3.one;
            gridAlignedAimTarget.transform.localScale = currentSize * Vector3.one;
            gridAlignedAimTarget.transform.rotation = Quaternion.identity;

            // Dividing by the parent's world y-scale turns the hit distance into local units, so
            // the beam's world length equals the distance.
            aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, hit.distance / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
            aimBeam.transform.up = (hit.point - aimingTransform.position).normalized;
        } else if (foundHit) {
            aimTarget.position = hit.point;
            if (currentSize % 2 == 1) {
                gridAlignedAimTarget.transform.position = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(hit.point));
            } else {
                gridAlignedAimTarget.transform.position = (Vector3Int)new Vector3Int(Mathf.RoundToInt(hit.point.x), Mathf.RoundToInt(hit.point.y), Mathf.RoundToInt(hit.point.z));
            }

            gridLockPlane.transform.position = Vector3.Scale(gridAlignedAimTarget.transform.position, planeNormal)+ Vector3.Scale(aimTarget.transform.position, planarMask) + Vector3.one*0.01f;
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal);
            gridLockPlane.transform.localScale = (10f + currentSize) * Vector3.one;
            gridAlignedAimTarget.transform.localScale = currentSize * Vector3.one;
            gridAlignedAimTarget.transform.rotation = Quaternion.identity;

            aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, hit.distance / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
            aimBeam.transform.up = (hit.point - aimingTransform.position).normalized;
        } else {
            aimTarget.gameObject.SetActive(false);
            gridAlignedAimTarget.SetActive(false);
            gridLockPlane.SetActive(false);
            // With nothing hit, the markers hide and the beam falls back to a fixed world length
            // of 15 units.
            aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, 15f / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
        }
    }
}
