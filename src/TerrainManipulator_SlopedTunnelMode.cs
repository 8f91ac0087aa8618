/*
 * Drives a terrain tool mode that digs a 45-degree staircase tunnel. Refresh runs every frame and
 * places the aim beam, the target box, the lock plane and the step preview. OnUse runs while the
 * input is held; it turns the aimed point into a voxel box and removes that box once a timed
 * progress reaches 1. On the first frame of use, SetLockPlane fixes a reference voxel and a sloped
 * plane from the camera direction, and on later frames the box height moves one voxel for every
 * voxel of horizontal travel away from that reference. Both paths share the same aim ray,
 * voxel-cast nudging and grid snapping, and they keep lastMinInt, lastAffectedVoxels and the last
 * orientation so cracks and removal markers can be redrawn or cleared when the box moves.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finished digs are not applied here; they are sent as a network action carrying the box bounds.
/// </summary>
[System.Serializable()]
public class TerrainManipulator_SlopedTunnelMode : TerrainManipulatorMode
{
    /// <summary>
    /// Shape reported in the network action; _currentShape starts as Cube and nothing in this class
    /// assigns it again.
    /// </summary>
    public enum Shape {
        Sphere,
        Cube
    }
    /// <summary>
    /// Root object that OnTurnOn shows and OnTurnOff hides; Refresh toggles the other visuals every
    /// frame.
    /// </summary>
    [SerializeField]
    private GameObject mainObj = null;
    [SerializeField]
    [Space(10.0f)]
    private GameObject aimBeam = null;
    [SerializeField]
    private GameObject gridAlignedAimTarget = null;
    [SerializeField]
    private GameObject gridLockPlane = null;
    [SerializeField]
    private GameObject stepsObj = null;

    /// <summary>
    /// Supplies the plane normal, up and existence flag; while exists is false, SetLockPlane does
    /// nothing and Refresh stays in its preview branch.
    /// </summary>
    [SerializeField]
    private LockPlaneConfiguration lockPlaneConfiguration = null;
    private Vector3 planeNormal { get { return lockPlaneConfiguration.normal; } }
    private Vector3 planeUp { get { return lockPlaneConfiguration.up; } }
    private bool hasLockedPlane { get { return lockPlaneConfiguration.exists; } }
    /// <summary>
    /// Sloped plane through the reference voxel, set by SetLockPlane; Refresh projects the aim
    /// point onto it while digging.
    /// </summary>
    private Vector4 lockedPlane;

    private int _numTargetVoxels;
    private float startUsingTime;
    private bool isUsing;
    private bool globalUp;
    /// <summary>
    /// localUp is true when the camera looks above pointUpThreshold; globalUp turns that into a
    /// climbing direction along the world axis, so looking up while facing -X gives globalUp false.
    /// </summary>
    private bool localUp;
    /// <summary>
    /// True when the horizontal part of the view lies closer to X than to Z; it chooses the axis
    /// the tunnel runs along.
    /// </summary>
    private bool useXAxis;
    /// <summary>
    /// Orientation of the last drawn markers; Refresh's preview branch compares against these
    /// values to decide whether to redraw.
    /// </summary>
    private bool lastLocalUp;
    private bool lastUseXAxis;
    /// <summary>
    /// Set after a completed dig so removal markers are not redrawn over the same box; it is
    /// cleared when the box moves, when use stops, or when the mode turns on or off.
    /// </summary>
    private bool lockOutActionUI;
    /// <summary>
    /// Copied from Refresh's isUsing argument so that viewportAimPoint keeps the locked localUp
    /// while digging.
    /// </summary>
    private bool activelyUsing;

    public override TerrainManipulator.Mode type { get { return TerrainManipulator.Mode.SlopedTunnel; } }

    /// <summary>
    /// SetLockPlane recomputes this as one minus the absolute normal, per component; for a normal
    /// of (0.707,-0.707,0) it becomes about (0.29,0.29,1).
    /// </summary>
    private Vector3 planarMask = new Vector3(1.0f, 1.0f, 0.0f);
    private Shape _currentShape = Shape.Cube;
    public Shape currentShape {get{return _currentShape;}}

    public override int numTargetVoxels { get { return _numTargetVoxels; } }

    /// <summary>
    /// Slope normal chosen by SetLockPlane; Refresh reuses it to orient the lock plane while
    /// digging.
    /// </summary>
    private Vector3 currentPlaneNormal = Vector3.up;
    private Vector4 currentAxialPlane = Vector4.zero;
    private Vector3 currentAxialPlanarMask = Vector3.zero;
    private Vector3 currentAxialNormal = Vector3.zero;

    /// <summary>
    /// Anchor voxel of the slope; OnUse and Refresh measure horizontal offsets from it to place the
    /// box.
    /// </summary>
    private Vector3Int referenceCoordinate = Vector3Int.zero;
    /// <summary>
    /// A camera forward.y above this value counts as looking up, so a slight downward pitch still
    /// digs upward; at or below it the tunnel goes down.
    /// </summary>
    private float pointUpThreshold = -0.32f;

    /// <summary>
    /// Min corner of the last box, compared every frame to detect that the dig target has moved.
    /// </summary>
    private Vector3Int lastMinInt = Vector3Int.zero;
    /// <summary>
    /// Voxels whose cracks and markers were last drawn, so that ResetCracks knows which voxels to
    /// restore.
    /// </summary>
    private HashSet<Vector3Int> lastAffectedVoxels = new HashSet<Vector3Int>();

    /// <summary>
    /// Restores cracks and drops progress so that the next press starts timing from zero; the
    /// markers are left for Refresh to manage.
    /// </summary>
    public override void OnStopUsing()
    {
        isUsing = false;
        ResetCracks();
        _currentProgress = 0.0f;
        _numTargetVoxels = 0;
        lockOutActionUI = false;
    }

    public override void OnTurnOff()
    {
        mainObj.SetActive(false);
        aimTarget.gameObject.SetActive(false);
        gridAlignedAimTarget.gameObject.SetActive(false);
        gridLockPlane.gameObject.SetActive(false);
        stepsObj.SetActive(false);
        isUsing = false;
        // The check comes first because ResetCracks and ResetActionUI both go through
        // VoxelManager.instance.
        if (VoxelManager.instance != null)
        {
            ResetCracks();
            ResetActionUI();
        }
        _currentProgress = 0.0f;
        _numTargetVoxels = 0;
        lockOutActionUI = false;
    }

    /// <summary>
    /// Locks the plane at the position where the aim box was last placed, so digging starts from
    /// the last preview.
    /// </summary>
    public override void OnTurnOn()
    {
        mainObj.SetActive(true);
        SetLockPlane(gridAlignedAimTarget.transform.position);
        _currentProgress = 0.0f;
        _numTargetVoxels = 0;
        lockOutActionUI = false;
    }

    /// <summary>
    /// Fixes the orientation and the anchor from the camera; it does nothing unless the
    /// configuration reports a plane.
    /// </summary>
    private void SetLockPlane(Vector3 centerPosition) {
        if (hasLockedPlane) {
            Vector3 viewVec = Player.instance.cam.transform.forward;
            localUp = viewVec.y > pointUpThreshold;
            Vector3 viewVec2d = new Vector3(viewVec.x, 0.0f, viewVec.z).normalized;
            useXAxis = Mathf.Abs(viewVec2d.x) > Mathf.Abs(viewVec2d.z);
            float xAxisSign = Mathf.Sign(viewVec2d.x);
            float yAxisSign = Mathf.Sign(viewVec2d.z);
            
            // The normal has a ±1 horizontal part on the chosen axis and a vertical part of -1
            // when looking up (+1 otherwise), normalized to a 45-degree plane. Example: looking up
            // while facing +Z gives useXAxis false, a normal of (0,-1,1)/√2 and globalUp true.
            currentPlaneNormal = new Vector3(useXAxis ? xAxisSign : 0.0f, localUp ? -1.0f : 1.0f, useXAxis ? 0.0f : yAxisSign).normalized;
            if (useXAxis) {
                globalUp = xAxisSign > 0.0f ? localUp : !localUp;
            } else {
                globalUp = yAxisSign > 0.0f ? localUp : !localUp;
            }

            // useXAxis was just updated, so the snap swaps the width axes to match the new
            // direction.
            referenceCoordinate = WELVEREL_Utils.GetVoxel(GetGridAlignedCenter(centerPosition, useXAxis));
            Vector3 fixedPos = WELVEREL_Utils.FromVoxel(referenceCoordinate);
            // Flooring the height makes the plane pass through a whole voxel level.
            fixedPos = new Vector3(fixedPos.x, Mathf.Floor(fixedPos.y), fixedPos.z);
            lockedPlane = WELVEREL_Utils.GetPlaneFromNormal(fixedPos, currentPlaneNormal);
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-currentPlaneNormal, Vector3.up);
            planarMask = new Vector3(1.0f - Mathf.Abs(currentPlaneNormal.x), 1.0f - Mathf.Abs(currentPlaneNormal.y), 1.0f - Mathf.Abs(currentPlaneNormal.z));
            
            currentAxialNormal = useXAxis ? Vector3.right : Vector3.forward;
            currentAxialPlane = WELVEREL_Utils.GetPlaneFromNormal(centerPosition, currentAxialNormal);
            currentAxialPlanarMask = new Vector3(1.0f - Mathf.Abs(currentAxialNormal.x), 1.0f - Mathf.Abs(currentAxialNormal.y), 1.0f - Mathf.Abs(currentAxialNormal.z));
        }
    }

    /// <summary>
    /// Viewport height of the aim ray: 0.25 (below screen centre) when digging upward and 0.45 when
    /// digging down. While in use it follows the locked localUp, so the ray does not jump if the
    /// camera pitches across the threshold.
    /// </summary>
    private float viewportAimPoint {
        get {
            if (activelyUsing) {
                return localUp ? 0.25f : 0.45f;
            } else {
                return Player.instance.cam.transform.forward.y > pointUpThreshold ? 0.25f : 0.45f;
            }
        }
    }

    /// <summary>
    /// Finds the aim point and maps it onto the slope from referenceCoordinate. It then gathers the
    /// voxels in that box and advances a timer whose length grows with the logarithm of the voxel
    /// count. At progress 1 it sends the dig, adds shake and heat, and restarts the timer for the
    /// next box.
    /// </summary>
    public override void OnUse(bool notFirstFrame, TerrainManipulator parentObj)
    {
        isUsing = true;

        Ray cameraRay = Player.instance.cam.ViewportPointToRay(new Vector3(0.5f, viewportAimPoint, 0.0f));
        RaycastHit hit;
        // The ray reaches 15 units; on a miss, the point 15 units along the ray is used instead.
        bool validAim = Physics.Raycast(cameraRay, out hit, 15.0f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);
        Vector3 centerPoint = cameraRay.origin + cameraRay.direction.normalized * 15.0f;
        if (validAim) {
            centerPoint = hit.point;
        }

        // Up to ten passes. Each voxel-cast hit moves the point 0.011 off the face, above it for a
        // floor (normal.y > 0.5) and into the wall otherwise, so the snapping below lands on the
        // intended side. A miss ends the loop early.
        for (int i = 0; i < 10; i++) {
            if (Voxelcast(cameraRay.origin, centerPoint - cameraRay.origin, out Vector3 hitPoint, out Vector3 hitNormal)) {
                if (hitNormal.y > 0.5f) {
                    centerPoint = hitPoint + hitNormal * 0.011f;
                } else {
                    centerPoint = hitPoint - hitNormal * 0.011f;
                }
            } else {
                break;
            }
        }

        // First frame only: restarts the timing and, if the ray really hit, locks the slope at the
        // hit point with y rounded to a whole voxel height.
        if (!notFirstFrame){
            startUsingTime = Time.time;
            if (validAim) {
                Vector3 fixedPos = new Vector3(centerPoint.x, Mathf.RoundToInt(centerPoint.y), centerPoint.z);
                SetLockPlane(fixedPos);
            }
        }

        Vector3 alignedCenter = GetGridAlignedCenter(centerPoint, useXAxis);
        // x and z are floored because odd widths snap to .5 centres; y is already whole, so
        // localAlignedOffset keeps only the 0 or 0.5 horizontal fraction.
        Vector3Int alignedCoordinate = new Vector3Int(Mathf.FloorToInt(alignedCenter.x), Mathf.RoundToInt(alignedCenter.y), Mathf.FloorToInt(alignedCenter.z));
        Vector3 localAlignedOffset = alignedCenter - alignedCoordinate;

        // The y of this offset is ignored below, so the box height follows the slope, not the
        // height where the ray hit.
        Vector3Int refToAlignedCoordNorm = alignedCoordinate - referenceCoordinate;


        Vector3Int targetCoord = Vector3Int.zero;
        // The height change equals the horizontal travel along the run axis, with the sign set by
        // globalUp. Example: reference (10,5,3), aligned (13,7,3), X axis and globalUp true give
        // an offset of (3,2,0), a target of (3,3,0) and a centre of (13,8,3) plus the fractional
        // offset; with globalUp false, y would be 2.
        if (useXAxis) {
            if (globalUp)
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, refToAlignedCoordNorm.x, refToAlignedCoordNorm.z);
            else
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, -refToAlignedCoordNorm.x, refToAlignedCoordNorm.z);
        } else {
            if (globalUp)
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, refToAlignedCoordNorm.z, refToAlignedCoordNorm.z);
            else
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, -refToAlignedCoordNorm.z, refToAlignedCoordNorm.z);
        }

        Vector3 tunnelMathCenterPoint = (Vector3)(referenceCoordinate + targetCoord) + localAlignedOffset;
        Vector3Int intMin, intMax;

        GetMinMax(tunnelMathCenterPoint, out intMin, out intMax, useXAxis);


        HashSet<Vector3Int> voxelsInSpace = VoxelManager.instance.GetVoxelsInSpace(intMin, intMax, false, false);
        int numVoxels = voxelsInSpace.Count;

        _numTargetVoxels = numVoxels;

        // Moving the box restarts the timer and clears the old cracks and markers, so progress
        // never carries over to a different box.
        if (lastMinInt != intMin) {
            startUsingTime = Time.time;
            ResetCracks();
            ResetActionUI();
            lockOutActionUI = false;
        }

        // The duration passed to TimeElapsed is the log, base logarithmicReductionBase, of 1 +
        // perVoxelActionDuration × voxel count. Larger boxes take longer, but the growth
        // diminishes.
        _currentProgress = WELVEREL_Utils.TimeElapsed(startUsingTime, Mathf.Log (1.0f + perVoxelActionDuration * numVoxels, logarithmicReductionBase));
        // An empty box never progresses, which also keeps the completion branch from firing.
        if (numVoxels <= 0) {
            _currentProgress = 0.0f;
        }

        // Rumble scales with progress, up to 0.2 near completion, and is not restarted while a
        // shake is still running.
        if (!InputHandler.instance.IsShaking() && numVoxels > 0)
        {
            InputHandler.ShakeController(_currentProgress * 0.2f, _currentProgress * 0.2f, 0.1f, false);
        }

        if (_currentProgress >= 1.0f)
        {
            bool use3DshakeFormula = true;

            // Stays Invalid if currentShape ever holds a value outside the two cases.
            MOLEActionInfo.Shape targetMoleShape = MOLEActionInfo.Shape.Invalid;
            switch(currentShape) {
                case Shape.Sphere:
                    targetMoleShape = MOLEActionInfo.Shape.Sphere;
                    break;
                case Shape.Cube:
                    targetMoleShape = MOLEActionInfo.Shape.Cube;
                    break;
            }

            // Sends the centre, the inclusive bounds and the x dimension as size.
            NetworkMessageRelay.instance.SendNetworkAction(new MOLEAction
            {
                info = new MOLEActionInfo
                {
                    centerPt = tunnelMathCenterPoint,
                    currentSize = currentDimensions.x,
                    shape = targetMoleShape,
                    type = type,
                    intMax = intMax,
                    intMin = intMin
                }
            });

            if (use3DshakeFormula)
            {
                PerlinScreenShake.instance.AddTrauma(0.35f, true);
            }

            // The heat cost equals the voxel count of the box just sent.
            parentObj.UseHeat(numVoxels);

            // Restarts timing for the same box; lockOutActionUI keeps markers from reappearing
            // until the box moves or use stops.
            startUsingTime = Time.time;
            ResetCracks();
            ResetActionUI();
            lockOutActionUI = true;
        }
        else
        {
            if (numVoxels > 0)
            {
                foreach (Vector3Int location in voxelsInSpace)
                {
                    // Cracks are drawn only on existing non-ore voxels, while markers go on every
                    // voxel in the set.
                    if (VoxelManager.instance.CheckVoxel(location) && !VoxelManager.instance.GetVoxelType(location).isOre)
                    {
                        VoxelManager.instance.cracksManager.SetCracks(location, _currentProgress);
                    }
                    if (!lockOutActionUI) {
                        VoxelManager.instance.actionUIManager.SetAction(location, VoxelActionUIManager.VoxelAction.Remove);
                    }
                }
            } else {
                // With nothing to dig, clears what the previous box drew.
                ResetCracks();
                ResetActionUI();
            }
        }

        lastMinInt = intMin;
        // Copied into a new set so that ResetCracks later works from this frame's list.
        lastAffectedVoxels = new HashSet<Vector3Int>(voxelsInSpace);
        lastLocalUp = localUp;
        lastUseXAxis = useXAxis;
    }

    /// <summary>
    /// Returns each previously marked voxel's cracks to its pending integrity instead of the dig
    /// progress, skipping null, ore and unbreakable types.
    /// </summary>
    private void ResetCracks() {
        foreach (Vector3Int location in lastAffectedVoxels)
        {
            VoxelMaterial type = VoxelManager.instance.GetVoxelType(location);
            if (type != null && !type.isOre && !type.IsUnbreakable())
            {
                int voxelIntegrity = PendingVoxelChanges.instance.GetCoordStatus(location).integrity;
                VoxelManager.instance.cracksManager.SetCracks(location, voxelIntegrity, type);
            }
        }
    }

    private void ResetActionUI() {
        VoxelManager.instance.actionUIManager.ClearAllActions();
    }

    /// <summary>
    /// Snaps a point so that a box of the current width lines up with voxel cells: even widths get
    /// a whole-number centre, odd widths a .5 centre, and y is rounded. swapHorizontalAxes uses z
    /// as the X width and x as the Z width. Examples: with an odd width, x=3.2 becomes
    /// Round(2.699)+0.5=3.5 and x=3.9 also becomes 3.5; values already on the target grid are kept.
    /// </summary>
    private Vector3 GetGridAlignedCenter(Vector3 centerPt, bool swapHorizontalAxes = false) {
        bool xEven = (swapHorizontalAxes ? currentDimensions.z : currentDimensions.x) % 2 == 0;
        bool yEven = (swapHorizontalAxes ? currentDimensions.x : currentDimensions.z) % 2 == 0;

        float snappedX = centerPt.x;
        // The small subtraction biases exact halves downward: with an even width, x=3.5 gives
        // Round(3.499)=3, while x=3.7 gives 4.
        if (xEven && centerPt.x % 1.0f != 0.0f) snappedX = Mathf.Round(centerPt.x-0.001f);
        else if (!xEven && centerPt.x % 1.0f != 0.5f) snappedX = Mathf.Round(centerPt.x-0.501f) + 0.5f;

        float snappedZ = centerPt.z;
        if (yEven && centerPt.z % 1.0f != 0.0f) snappedZ = Mathf.Round(centerPt.z-0.001f);
        else if (!yEven && centerPt.z % 1.0f != 0.5f) snappedZ = Mathf.Round(centerPt.z-0.501f) + 0.5f;

        return new Vector3(snappedX, Mathf.Round(centerPt.y), snappedZ);
    }

    /// <summary>
    /// Builds inclusive voxel bounds from the snapped centre. x and z span half the width each way,
    /// while y starts at the centre height and rises by the full height. Example: size (3,2,4), no
    /// swap and centre (5.5,2,7) give min (4,2,5) and max (6,3,8), which is 3×2×4 voxels.
    /// </summary>
    private Vector3 GetMinMax(Vector3 centerPt, out Vector3Int intMin, out Vector3Int intMax, bool swapHorizontalAxes = false)
    {
        Vector3 snapChoice = GetGridAlignedCenter(centerPt, swapHorizontalAxes);
        Vector3 half = new Vector3(swapHorizontalAxes ? currentDimensions.z : currentDimensions.x, currentDimensions.y, swapHorizontalAxes ? currentDimensions.x : currentDimensions.z) * 0.5f;
        Vector3 min = snapChoice - new Vector3(half.x, 0, half.z);
        Vector3 max = snapChoice + new Vector3(half.x, currentDimensions.y, half.z) - Vector3.one;
        
        intMin = new Vector3Int(Mathf.RoundToInt(min.x),Mathf.RoundToInt(min.y),Mathf.RoundToInt(min.z));
        intMax = new Vector3Int(Mathf.RoundToInt(max.x),Mathf.RoundToInt(max.y),Mathf.RoundToInt(max.z));

        return snapChoice;
    }

    /// <summary>
    /// Recomputes the aim the same way OnUse does. It then follows the locked slope while digging,
    /// shows a view-based preview with markers, or hides everything.
    /// </summary>
    public override void Refresh(bool isUsing, bool isOn)
    {
        activelyUsing = isUsing;
        
        aimBeam.SetActive(isOn);
        aimTarget.gameObject.SetActive(isOn);
        gridAlignedAimTarget.SetActive(isOn);
        stepsObj.SetActive(isOn);
        gridLockPlane.SetActive(isOn && hasLockedPlane);

        Ray cameraRay = Player.instance.cam.ViewportPointToRay(new Vector3(0.5f, viewportAimPoint, 0.0f));
        RaycastHit hit;
        bool validAim = Physics.Raycast(cameraRay, out hit, 15.0f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);
        Vector3 centerPoint = cameraRay.origin + cameraRay.direction.normalized * 15.0f;
        if (validAim) {
            centerPoint = hit.point;
        }

        for (int i = 0; i < 10; i++) {
            if (Voxelcast(cameraRay.origin, centerPoint - cameraRay.origin, out Vector3 hitPoint, out Vector3 hitNormal)) {
                if (hitNormal.y > 0.5f) {
                    centerPoint = hitPoint + hitNormal * 0.011f;
                } else {
                    centerPoint = hitPoint - hitNormal * 0.011f;
                }
            } else {
                break;
            }
        }

        Vector3 alignedCenter = GetGridAlignedCenter(centerPoint, useXAxis);
        Vector3Int alignedCoordinate = new Vector3Int(Mathf.FloorToInt(alignedCenter.x), Mathf.RoundToInt(alignedCenter.y), Mathf.FloorToInt(alignedCenter.z));
        Vector3 localAlignedOffset = alignedCenter - alignedCoordinate;

        Vector3Int refToAlignedCoordNorm = alignedCoordinate - referenceCoordinate;

        Vector3Int targetCoord = Vector3Int.zero;
        if (useXAxis) {
            if (globalUp)
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, refToAlignedCoordNorm.x, refToAlignedCoordNorm.z);
            else
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, -refToAlignedCoordNorm.x, refToAlignedCoordNorm.z);
        } else {
            if (globalUp)
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, refToAlignedCoordNorm.z, refToAlignedCoordNorm.z);
            else
                targetCoord = new Vector3Int(refToAlignedCoordNorm.x, -refToAlignedCoordNorm.z, refToAlignedCoordNorm.z);
        }

        Vector3 tunnelMathCenterPoint = (Vector3)(referenceCoordinate + targetCoord) + localAlignedOffset;

        // Visuals are detached from their parents so that the world positions set below are not
        // moved with the parent.
        if (aimTarget.parent != null)
        {
            aimTarget.parent = null;
        }
        if (gridAlignedAimTarget.transform.parent != null)
        {
            gridAlignedAimTarget.transform.parent = null;
        }
        if (gridLockPlane.transform.parent != null)
        {
            gridLockPlane.transform.parent = null;
        }
        if (stepsObj.transform.parent != null)
        {
            stepsObj.transform.parent = null;
        }
        
        // The aim target drops straight down onto the locked plane, or else up; if neither
        // direction meets the plane, the tunnel centre is used.
        if (isOn && isUsing && hasLockedPlane)
        {
            bool foundPoint = WELVEREL_Utils.GetPlaneIntersect(lockedPlane, centerPoint, Vector3.down, out Vector3 posOnPlane);
            if (!foundPoint)
                foundPoint = WELVEREL_Utils.GetPlaneIntersect(lockedPlane, centerPoint, Vector3.up, out posOnPlane);
            if (!foundPoint)
                posOnPlane = tunnelMathCenterPoint;

            aimTarget.position = posOnPlane;
            tunnelMathCenterPoint = GetGridAlignedCenter(tunnelMathCenterPoint, useXAxis);
            // Raised by half the height because the box bounds start at the snapped y and extend
            // upward.
            gridAlignedAimTarget.transform.position = tunnelMathCenterPoint + Vector3.up * currentDimensions.y * 0.5f; 
            gridLockPlane.transform.position = posOnPlane;
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-currentPlaneNormal);
            // The lock plane is (8 + width) across, narrowed by 5 on local x; a width of 3 gives a
            // scale of (6,11,11).
            gridLockPlane.transform.localScale = (8.0f + currentDimensions.x) * Vector3.one - Vector3.right * 5.0f;
            gridAlignedAimTarget.transform.localScale = currentDimensions;
            // Beam length is divided by the parent's world y scale so that the stretched beam
            // reaches the target.
            aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, WELVEREL_Utils.Distance(aimTarget.position, aimBeam.transform.position) / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
            aimBeam.transform.up = (aimTarget.position - aimBeam.transform.position).normalized;

        } else if (isOn && !isUsing || !hasLockedPlane) {
            Vector3 viewVec = Player.instance.cam.transform.forward;
            bool view_localUp = viewVec.y > pointUpThreshold;
            Vector3 viewVec2d = new Vector3(viewVec.x, 0.0f, viewVec.z).normalized;

            bool view_useXAxis = Mathf.Abs(viewVec2d.x) > Mathf.Abs(viewVec2d.z);
            float xAxisSign = Mathf.Sign(viewVec2d.x);
            float yAxisSign = Mathf.Sign(viewVec2d.z);

            Vector3 view_currentPlaneNormal = new Vector3(view_useXAxis ? xAxisSign : 0.0f, view_localUp ? -1.0f : 1.0f, view_useXAxis ? 0.0f : yAxisSign).normalized;
            if (view_useXAxis) {
                globalUp = xAxisSign > 0.0f ? view_localUp : !view_localUp;
            } else {
                globalUp = yAxisSign > 0.0f ? view_localUp : !view_localUp;
            }

            Vector3 fixedPos = new Vector3(centerPoint.x, Mathf.RoundToInt(centerPoint.y), centerPoint.z);
            Vector3Int referenceCoord = WELVEREL_Utils.GetVoxel(GetGridAlignedCenter(fixedPos, view_useXAxis));
            Vector3 referencePt = referenceCoord;
            Vector4 plane = WELVEREL_Utils.GetPlaneFromNormal(referencePt, view_currentPlaneNormal);

            bool foundPoint = WELVEREL_Utils.GetPlaneIntersect(plane, centerPoint, Vector3.down, out Vector3 posOnPlane);
            if (!foundPoint)
                foundPoint = WELVEREL_Utils.GetPlaneIntersect(plane, centerPoint, Vector3.up, out posOnPlane);
            if (!foundPoint)
                posOnPlane = tunnelMathCenterPoint;

            // The previewed box is built at the reference voxel derived from the current aim.
            GetMinMax(referencePt, out Vector3Int new_intMin, out Vector3Int new_intMax, view_useXAxis);
            HashSet<Vector3Int> affectedVoxels = VoxelManager.instance.GetVoxelsInSpace(new_intMin, new_intMax, false, false);

            // Markers are redrawn only when the box or the orientation changes, not on every
            // frame.
            if (new_intMin != lastMinInt || lastLocalUp != view_localUp || lastUseXAxis != view_useXAxis)
            {
                ResetActionUI();
                foreach (Vector3Int location in affectedVoxels)
                {
                    VoxelManager.instance.actionUIManager.SetAction(location, VoxelActionUIManager.VoxelAction.Remove);
                }
                lastAffectedVoxels = affectedVoxels;
                lastMinInt = new_intMin;
                lastLocalUp = view_localUp;
                lastUseXAxis = view_useXAxis;
            }

            aimTarget.position = centerPoint;
            // When looking up, the step preview shifts one voxel along the run axis: forward when
            // globalUp matches view_localUp (positive direction), backward otherwise. Looking down
            // adds no shift.
            Vector3Int upModifier = (view_localUp ? (view_useXAxis ? Vector3Int.right : Vector3Int.forward) * (globalUp == view_localUp ? 1 : -1) : Vector3Int.zero);
            tunnelMathCenterPoint = GetGridAlignedCenter(centerPoint, view_useXAxis);
            gridAlignedAimTarget.transform.position = tunnelMathCenterPoint + Vector3.up * currentDimensions.y * 0.5f; 
            stepsObj.transform.position = tunnelMathCenterPoint + upModifier; 
            // Yaw is 90 for +X, 270 for -X, 0 for +Z and 180 for -Z; a roll of 180 flips the steps
            // when digging upward.
            stepsObj.transform.rotation = Quaternion.Euler(Vector3.up * ((view_useXAxis ? 0.0f : -90.0f) + (globalUp == view_localUp ? 0.0f : 180) + 90.0f) + Vector3.forward * (view_localUp ? 180.0f : 0.0f));
            stepsObj.transform.localScale = new Vector3(currentDimensions.x, 1.0f, 1.0f);    
            gridLockPlane.transform.position = posOnPlane;
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-view_currentPlaneNormal);
            gridLockPlane.transform.localScale = (8.0f + currentDimensions.x) * Vector3.one - Vector3.right * 5.0f;
            gridAlignedAimTarget.transform.localScale = currentDimensions;
            gridAlignedAimTarget.transform.rotation = Quaternion.Euler(Vector3.up * ((view_useXAxis ? 0.0f : -90.0f) + (globalUp == view_localUp ? 0.0f : 180) + 90.0f) + Vector3.forward * (view_localUp ? 180.0f : 0.0f));
            aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, WELVEREL_Utils.Distance(aimTarget.position, aimBeam.transform.position) / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
            aimBeam.transform.up = (aimTarget.position - aimBeam.transform.position).normalized;
        } else {
            // Reached only when the mode is off while a plane is locked: hides the visuals, sets
            // the beam to the 15-unit ray range and clears cracks, markers and the affected-voxel
            // record.
            aimTarget.gameObject.SetActive(false);
            gridAlignedAimTarget.SetActive(false);
            gridLockPlane.SetActive(false);
            stepsObj.SetActive(false);
            aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, 15.0f / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
            ResetCracks();
            ResetActionUI();
            lastAffectedVoxels = new HashSet<Vector3Int>();
        }
    }
}
