/*
 * Drives a tunnel-digging mode of a terrain tool. Each frame it casts the camera's aim into the
 * voxel world and snaps it to a grid-aligned box of currentDimensions voxels, shown with a marker,
 * a lock plane and per-face cursor quads. Refresh runs every frame and drives the visuals,
 * particles and FMOD audio. OnUse runs while the tool is used: it times how long the same box
 * stays targeted, draws cracks as progress rises and, when progress reaches 1, sends a MOLEAction
 * over the network and spends heat. GetCenterPoint is shared by both and reads the lock state
 * OnUse writes, while lastMinInt and lastAffectedVoxels carry the previous box between frames so
 * that moving the box restarts the timer and restores cracks. Setup must run first to fill the
 * object pools and the FMOD parameter IDs that the other calls use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

/// <summary>
/// Serializable so that its inspector fields are stored with whichever Unity object holds this
/// mode.
/// </summary>
[System.Serializable]
public class TerrainManipulator_TunnelMode : TerrainManipulatorMode
{
    /// <summary>
    /// Values are cast to int and written to the FMOD "MOLE Status" parameter in Refresh. Idle
    /// matches the 0 that OnStopUsing, OnTurnOff and OnTurnOn write.
    /// </summary>
    private enum FMODMoleStatus
    {
        Idle = 0,
        ActiveButNotDestroying = 1,
        Destroying = 2
    }

    /// <summary>
    /// Selected shape of the dig volume. OnUse maps it onto MOLEActionInfo.Shape, and a value
    /// outside these two cases leaves the action's shape as Invalid.
    /// </summary>
    public enum Shape
    {
        Sphere = 0,
        Cube = 1
    }

    /// <summary>
    /// Per-axis mask that keeps the components lying in the lock plane and zeroes the one along its
    /// normal. SetLockPlane rebuilds it, and Refresh uses it to place gridLockPlane.
    /// </summary>
    Vector3 planarMask = new Vector3(1,1,0);
    public override TerrainManipulator.Mode type { get { return TerrainManipulator.Mode.Tunnel; } }

    [SerializeField]
    GameObject gridAlignedAimTarget;
    [SerializeField]
    GameObject gridLockPlane;

    [Space(10)]
    [SerializeField]
    LineRenderer beamRenderer;
    [SerializeField]
    BezierLine beamBezier;

    [SerializeField]
    ParticleSystem beamLoop;

    [SerializeField]
    ParticleSystem blackHoleLoop;

    [SerializeField]
    ParticleSystem blackHoleOnDestroy;

    [SerializeField]
    RFX1_ParticleGravityBezierLine[] rubbleToTool;

    [SerializeField]
    ParticleSystem blackHoleBuildUpLoop;
    [SerializeField]
    ParticleSystem blackHoleBuildUpLoopInWorldPrefab;
    /// <summary>
    /// Runtime copy of blackHoleBuildUpLoopInWorldPrefab. OnTurnOn creates it once and later
    /// turn-ons reuse it; Refresh moves it to the box centre and scales it.
    /// </summary>
    ParticleSystem blackHoleBuildUpLoopInWorld;

    [SerializeField]
    GameObject moltenTerrainEffect;
    [SerializeField]
    RFX1_ParticleGravityPoint moltenRockPrefab;
    [SerializeField]
    TM_BrokenVoxelInstance brokenVoxelPrefab;

    [SerializeField]
    GameObject MOLECursorQuadFacePrefab;

    [SerializeField]
    Transform blackHoleTarget;

    [SerializeField]
    LockPlaneConfiguration lockPlaneConfiguration;

    Shape _currentShape = Shape.Cube;
    public Shape currentShape { get { return _currentShape; } }

    /// <summary>
    /// Vertical viewport coordinate of the lower aim ray in horizontal aiming. At 0.25 the ray
    /// passes a quarter of the way up the screen, below the crosshair at 0.5.
    /// </summary>
    float viewportAimPoint = 0.25f;
    
    /// <summary>
    /// Minimum corner of the box from the previous frame. When it changes, OnUse restarts the dig
    /// timer and Refresh replaces lastAffectedVoxels.
    /// </summary>
    Vector3Int lastMinInt = Vector3Int.zero;
    /// <summary>
    /// One molten-rock effect per exposed face of the current box, keyed by voxel and face
    /// direction. RefreshSurfaceEffects moves existing entries to new faces before it takes any new
    /// ones from the pool.
    /// </summary>
    Dictionary<TerrainManipulator.CoordDir, RFX1_ParticleGravityPoint> surfaceVoxelEffectInstances = new Dictionary<TerrainManipulator.CoordDir, RFX1_ParticleGravityPoint>();

    /// <summary>
    /// Broken-voxel effects spawned by completed digs. RefreshBrokenVoxelEffect returns each one to
    /// the pool once its particles have died.
    /// </summary>
    HashSet<TM_BrokenVoxelInstance> brokenVoxelInstances = new HashSet<TM_BrokenVoxelInstance>();

    [Space(10)]
    [SerializeField]
    float maxBuildUpBlackHoleSize;
    [SerializeField]
    AnimationCurve blackHoleSizeBuildUpCurve;
    [Space(10)]

    [SerializeField]
    float maxBuildUpScreenshake;
    [SerializeField]
    float onDestroyScreenshake;
    [SerializeField]
    AnimationCurve screenshakeBuildUpCurve;

    [Header("Audio")]
    [SerializeField]
    StudioEventEmitter blackHoleAudio;
    [SerializeField]
    StudioEventEmitter
    rockDestroyAudio;
    [SerializeField]
    StudioEventEmitter
    rockCollectedAudio;
    /// <summary>
    /// Setup fills both IDs by looking up FMOD parameter names; until then they hold default struct
    /// values.
    /// </summary>
    PARAMETER_ID destroyProgressAudioParamId;
    PARAMETER_ID statusAudioParamId;


    /// <summary>
    /// Box and centre captured when OnUse locks the aim. While lockAimPosition is true,
    /// GetCenterPoint returns these instead of the live aim.
    /// </summary>
    Vector3Int lockedMin = Vector3Int.zero;
    Vector3Int lockedMax = Vector3Int.zero;
    Vector3 lockedPt = Vector3.zero;

    /// <summary>
    /// Plane stored as a Vector4 from GetPlaneFromNormal through a point with planeNormal. The
    /// centre search drops a vertical ray onto it to choose the box height.
    /// </summary>
    Vector4 lockedPlane;

    /// <summary>
    /// Camera forward at the moment of locking. OnUse relocks once the aim turns more than 30
    /// degrees away from it.
    /// </summary>
    Vector3 lastAimDirectionWhenLocked = Vector3.zero;
    
    /// <summary>
    /// Voxel count OnUse last computed, halved when only frills were found. It is reset to 0 on
    /// stop, turn-off and turn-on.
    /// </summary>
    int _numTargetVoxels = 0;
    public override int numTargetVoxels { get { return _numTargetVoxels; } }

    /// <summary>
    /// Restarts on the first frame of use, every second after that, and whenever the box moves. It
    /// drives the once-per-second quest report in OnUse.
    /// </summary>
    float useTimeIgnoringSuccess = 0;
    /// <summary>
    /// Start of the current dig timer. Progress is measured from here, so setting it to Time.time
    /// sets progress back to zero.
    /// </summary>
    float startUsingTime = 0;
    bool isUsing = false;

    /// <summary>
    /// Voxels that cracks and cursor faces were last applied to. OnUse adds to it every frame and
    /// Refresh replaces it when the box moves while not in full use. ResetCracks restores the crack
    /// display on every voxel in it.
    /// </summary>
    HashSet<Vector3Int> lastAffectedVoxels = new HashSet<Vector3Int>();
    /// <summary>
    /// Pooled cursor quads currently shown. ResetActionUI returns all of them to the pool and
    /// empties the list.
    /// </summary>
    List<GameObject> currentMoleActionFaces = new List<GameObject>();
    
    /// <summary>
    /// Rotations computed once for the six cursor-quad faces. Each points its forward axis along
    /// the outward direction of the box side it marks.
    /// </summary>
    Quaternion _lookRotationLeftUp = Quaternion.LookRotation(Vector3.left, Vector3.up);
    Quaternion _lookRotationRightUp = Quaternion.LookRotation(Vector3.right, Vector3.up);

    Quaternion _lookRotationDownForward = Quaternion.LookRotation(Vector3.down, Vector3.forward);
    Quaternion _lookRotationUpForward = Quaternion.LookRotation(Vector3.up, Vector3.forward);

    Quaternion _lookRotationBackUp = Quaternion.LookRotation(Vector3.back, Vector3.up);
    Quaternion _lookRotationForwardUp = Quaternion.LookRotation(Vector3.forward, Vector3.up);

    /// <summary>
    /// Set after a completed dig, and cleared when the box moves, use stops or the tool is switched
    /// on or off.
    /// </summary>
    bool lockOutActionUI = false;

    /// <summary>
    /// Within this distance the black-hole target glides toward the box centre in Refresh; at a
    /// greater distance it jumps straight there.
    /// </summary>
    float minDistanceToAutoMoveImpactParticles = 10f;

    // Vars used clientside only
    bool playingLaserLoop = false;
    /// <summary>
    /// These flags record which loops are running, so Refresh starts or stops each one only when
    /// its state changes.
    /// </summary>
    bool playingIdleBlackHoleLoop = false;
    bool playingBuildUpBlackHoleLoop = false;
    bool playingMoltenRockParticles = false;

    // used for server to set validated values
    bool lockAimPosition = false;
    

    /// <summary>
    /// Ends a dig without hiding the tool. It restores the crack display, zeroes progress and the
    /// voxel totals, and drops the aim lock. It also sets both FMOD parameters back to 0, so
    /// progress audio and status (Idle) reset together.
    /// </summary>
    public override void OnStopUsing()
    {
        isUsing = false;

        ResetCracks();

        _currentProgress = 0;
        _numTargetVoxels = 0;
        totalVoxelHardness = 0;
        totalVoxelIntegrity = 0;

        lockOutActionUI = false;
        lockAimPosition = false;

        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId, 0);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, 0);
        
    }
    /// <summary>
    /// Hides the markers and beam, clears the crack display and cursor quads, and resets the same
    /// progress state as OnStopUsing. It then releases the three FMOD event instances.
    /// </summary>
    public override void OnTurnOff()
    {
        gridAlignedAimTarget.gameObject.SetActive(false);
        gridLockPlane.gameObject.SetActive(false);
        beamRenderer.enabled = false;
        isUsing = false;
        
            
        // Crack reset reads VoxelManager.instance, so both resets are skipped when there is none.
        if (VoxelManager.instance != null)
        {
            ResetCracks();
            ResetActionUI();
        }
        
        
            
        _currentProgress = 0;
        _numTargetVoxels = 0;
        totalVoxelHardness = 0;
        totalVoxelIntegrity = 0;

        lockOutActionUI = false;
        lockAimPosition = false;

        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId, 0);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, 0);

        // The Unity object checks skip emitters that are not assigned in the inspector.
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
    /// Sets the lock plane through the marker's current position and clears progress before the
    /// first Refresh. It also points the beam curve at the black-hole loop.
    /// </summary>
    public override void OnTurnOn()
    {
        SetLockPlane(gridAlignedAimTarget.transform.position);
        _currentProgress = 0;
        _numTargetVoxels = 0;
        totalVoxelHardness = 0;
        totalVoxelIntegrity = 0;

        lockOutActionUI = false;
        lockAimPosition = false;

        beamBezier.target = blackHoleLoop.transform;

        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId, 0);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, 0);

        // Created only on the first turn-on, so repeated turn-ons do not spawn duplicates.
        if(blackHoleBuildUpLoopInWorld == null)
        {
            blackHoleBuildUpLoopInWorld = GameObject.Instantiate(blackHoleBuildUpLoopInWorldPrefab);
        }
    }

    /// <summary>
    /// The lock-plane shape comes from lockPlaneConfiguration. When the configuration does not
    /// exist, SetLockPlane does nothing and the centre search falls back to raycast heights.
    /// </summary>
    Vector3 planeNormal { get { return lockPlaneConfiguration.normal; } }
    Vector3 planeUp { get { return lockPlaneConfiguration.up; } }
    bool hasLockedPlane { get { return lockPlaneConfiguration.exists; } }


    /// <summary>
    /// Only when a configuration exists, this rebuilds lockedPlane through centerPosition, turns
    /// the visible plane to face along -planeNormal and recomputes planarMask. Example: normal
    /// (0,1,0) gives mask (1-0, 1-1, 1-0) = (1,0,1).
    /// </summary>
    void SetLockPlane(Vector3 centerPosition)
    {
        if (hasLockedPlane)
        {
            lockedPlane = WELVEREL_Utils.GetPlaneFromNormal(centerPosition, planeNormal);
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal, planeUp); ;

            planarMask = new Vector3(1 - Mathf.Abs(planeNormal.x), 1 - Mathf.Abs(planeNormal.y), 1 - Mathf.Abs(planeNormal.z));
        }
    }

    /// <summary>
    /// Must run before the other calls. It fills pools for molten rock (50), broken voxels (225)
    /// and cursor quads (225), and resolves the two FMOD parameter IDs that every other method
    /// writes to.
    /// </summary>
    public override void Setup()
    {
        ObjectPool.SetupPool(moltenRockPrefab, 50);
        ObjectPool.SetupPool(brokenVoxelPrefab, 225);
        ObjectPool.SetupPool(MOLECursorQuadFacePrefab, 225);

        RuntimeManager.StudioSystem.getParameterDescriptionByName("MOLE Destroy", out FMOD.Studio.PARAMETER_DESCRIPTION paramDescription);
        destroyProgressAudioParamId = paramDescription.id;
        
        RuntimeManager.StudioSystem.getParameterDescriptionByName("MOLE Status", out paramDescription);
        statusAudioParamId = paramDescription.id;

    }

    /// <summary>
    /// Picks the aim routine by camera pitch: |dot(forward, up)| below 0.55 uses horizontal aiming,
    /// otherwise vertical. Example: looking 30 degrees down gives y = -0.5, and 0.5 &lt; 0.55, so
    /// horizontal aiming is used. The routine runs even while the aim is locked, so its lock-plane
    /// side effect still happens.
    /// </summary>
    public Vector3 GetCenterPoint(out Vector3Int intMin, out Vector3Int intMax, bool setLockPlane = false)
    {
        Ray playerAimGatherSpaceRay = Player.instance.stillCam.ViewportPointToRay(new Vector3(0.5f,0.5f,0));

        Vector3 pt;
        if (WELVEREL_Utils.Abs(WELVEREL_Utils.Dot(playerAimGatherSpaceRay.direction, Vector3.up)) < 0.55f)
        {
            pt = GetCenterPoint_HorizontalAim(out intMin, out intMax, setLockPlane);
        }
        else
        {
            pt = GetCenterPoint_VerticalAim(out intMin, out intMax, setLockPlane);
        }

        // Checked after the routine, so a locked aim keeps returning the same box and point
        // wherever the camera now points.
        if (lockAimPosition)
        {
            intMin = lockedMin;
            intMax = lockedMax;
            return lockedPt;
        }

        return pt;
    }

    /// <summary>
    /// Finds the box centre with two rays. The centre-screen ray gives the x and z, and the lower
    /// ray (viewportAimPoint) gives the height when it hits. Each ray's point is refined by voxel
    /// casts, x and z are pulled back into the reach cube around the player, and a lock plane, if
    /// one exists, overrides the height. Ends by computing the grounded voxel box.
    /// </summary>
    Vector3 GetCenterPoint_HorizontalAim(out Vector3Int intMin, out Vector3Int intMax, bool setLockPlane = false)
    {
        Ray estabishLockAtPointRay = Player.instance.stillCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)); //Ray that goes through the middle of the screen toward a horizontal surface (the looking down one), which establishes the lock plane and point (when the player first acquires the ability to lock a surface)
        Ray playerAimGatherSpaceRay = Player.instance.stillCam.ViewportPointToRay(new Vector3(0.5f, viewportAimPoint, 0)); // Ray that allows the player to aim at vertical terrain

        // Physics hits are limited to 15 units. With no hit, the point is taken 15 units along the
        // ray so the later steps still have a target.
        bool hitPlayerAimGatherSpace = Physics.Raycast(playerAimGatherSpaceRay, out RaycastHit aimHit, 15, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);

        Vector3 playerAimIntersectionPoint = playerAimGatherSpaceRay.origin + playerAimGatherSpaceRay.direction.normalized * 15f; 
        if (hitPlayerAimGatherSpace)
        {
            playerAimIntersectionPoint = aimHit.point;
        }

        // Up to 10 voxel casts run from the ray origin to the current point. Each hit moves the
        // point 0.011 units off the surface: above it when the hit normal points up (y > 0.5),
        // into the voxel otherwise. The loop stops at the first cast that finds nothing.
        for (int i = 0; i < 10; i++)
        {
            if (Voxelcast(playerAimGatherSpaceRay.origin, playerAimIntersectionPoint - playerAimGatherSpaceRay.origin, out Vector3 pt, out Vector3 nm))
            {
                if (nm.y > 0.5f)
                    playerAimIntersectionPoint = pt + (nm * 0.011f);
                else
                    playerAimIntersectionPoint = pt - (nm * 0.011f);
            }
            else
            {
                break;
            }
        }

        // Same hit-or-15-units rule and the same refinement loop, applied to the centre-screen
        // ray.
        bool hitEstabishLockPlane = Physics.Raycast(estabishLockAtPointRay, out RaycastHit estabishLockPointAimHit, 15, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);
        
        Vector3 estabishLockPlaneIntersectionPoint = estabishLockAtPointRay.origin + estabishLockAtPointRay.direction.normalized * 15f;
        if (hitEstabishLockPlane)
        {
            estabishLockPlaneIntersectionPoint = estabishLockPointAimHit.point;
        }

        for (int i = 0; i < 10; i++)
        {
            if (Voxelcast(estabishLockAtPointRay.origin, estabishLockPlaneIntersectionPoint - estabishLockAtPointRay.origin, out Vector3 pt, out Vector3 nm))
            {
                if (nm.y > 0.5f)
                    estabishLockPlaneIntersectionPoint = pt + (nm * 0.011f);
                else
                    estabishLockPlaneIntersectionPoint = pt - (nm * 0.011f);
            }
            else
            {
                break;
            }
        }

        // Half-width of the reach cube the box centre may occupy, reduced by half the box width.
        // Example: range 10 and width 3 give 10 - 1 = 9.
        int xyz_range = range - Mathf.FloorToInt(currentDimensions.x / 2f);
        Vector3Int playerVPos = WELVEREL_Utils.GetVoxel(Player.instance.transform.position);

        if (WELVEREL_Utils.Abs(playerVPos.x - estabishLockPlaneIntersectionPoint.x) > xyz_range || WELVEREL_Utils.Abs(playerVPos.z - estabishLockPlaneIntersectionPoint.z) > xyz_range) //checks to see if the position of the intersected terrain is outside the viewing cube
        {
            Vector3 dirPtOrigin = (estabishLockPlaneIntersectionPoint - estabishLockAtPointRay.origin).normalized; //gets a normalized directional vector from the origin of the estabish lock at point ray to the point, which is used above, where there is no terrain potentially
            // The four vertical side planes of the reach cube, each with an outward normal. Top
            // and bottom are not tested, so only x and z are limited.
            Vector4 rightPlane = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.right * xyz_range), Vector3.right);
            Vector4 leftPlane = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.left * xyz_range), Vector3.left);
            Vector4 forwardPlane = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.forward * xyz_range), Vector3.forward);
            Vector4 backPlane = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.back * xyz_range), Vector3.back);


            Vector3Int min = playerVPos - (Vector3Int.one * xyz_range); //gets a reference to the minimum position of the entire viewing cube
            Vector3Int max = playerVPos + (Vector3Int.one * xyz_range); //gets a reference to the maximum position of the entire viewing cube

            // Parallel lists: each kept intersection sits at the same index as its plane's normal.
            List<Vector3> intersections = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();

            //Determines where, if it exists, a line fired straight from the center of the player's estabish lock at point goes through the viewing cube
            if (WELVEREL_Utils.GetPlaneIntersect(rightPlane, estabishLockAtPointRay.origin, dirPtOrigin, out Vector3 intersection))
            {
                if (intersection.y >= min.y && intersection.y <= max.y && intersection.z >= min.z && intersection.z <= max.z) //The intersection must fit within the Y and Z coords of the min and max reference
                {
                    intersections.Add(intersection);
                    normals.Add(Vector3.right);
                }
            }

            //[See above Determines where]
            if (WELVEREL_Utils.GetPlaneIntersect(leftPlane, estabishLockAtPointRay.origin, dirPtOrigin, out Vector3 intersection2))
            {
                if (intersection2.y >= min.y && intersection2.y <= max.y && intersection2.z >= min.z && intersection2.z <= max.z) //The intersection must fit within the Y and Z coords of the min and max reference
                {
                    intersections.Add(intersection2);  
                    normals.Add(Vector3.left);
                }
            }

            //[See above Determines where]
            if (WELVEREL_Utils.GetPlaneIntersect(forwardPlane, estabishLockAtPointRay.origin, dirPtOrigin, out Vector3 intersection3))
            {
                if (intersection3.x >= min.x && intersection3.x <= max.x && intersection3.y >= min.y && intersection3.y <= max.y) //The intersection must fit within the X and Y coords of the min and max reference
                {
                    intersections.Add(intersection3);
                    normals.Add(Vector3.forward);
                }
            }

            //[See above Determines where]
            if (WELVEREL_Utils.GetPlaneIntersect(backPlane, estabishLockAtPointRay.origin, dirPtOrigin, out Vector3 intersection4))
            {
                if (intersection4.x >= min.x && intersection4.x <= max.x && intersection4.y >= min.y && intersection4.y <= max.y) //The intersection must fit within the X and Y coords of the min and max reference
                {
                    intersections.Add(intersection4);
                    normals.Add(Vector3.back);
                }
            }

            //If one of the four intersection planes happens to be in the direction of the player's estabish lock at point ray and in the viewing cube...
            if (intersections.Count > 0)
            {
                // Keeps the intersection closest to the ray origin, which is where the ray first
                // leaves the reach cube. Example: hits at distances 7 and 12 keep the 7.
                Vector3 firstIntersectionPoint = intersections[0];
                float dist = WELVEREL_Utils.Distance(intersections[0], estabishLockAtPointRay.origin); //get the distance between the player's estblish lock at point ray origin and the point where the plane was intersected earlier

                Vector3 normal = normals[0];

                for (int i = 1; i < intersections.Count; i++)
                {
                    float dist2 = WELVEREL_Utils.Distance(intersections[i], estabishLockAtPointRay.origin);
                    if (dist2 < dist)
                    {
                        firstIntersectionPoint = intersections[i];
                        dist = dist2;
                        normal = normals[i];
                    }
                }

                //We calculated how we should use our y-value earlier, so we only lock onto the x and z coords of where our line intersected the plane of our viewing cube.  We calculate where the estabish lock point should actually be later
                estabishLockPlaneIntersectionPoint = firstIntersectionPoint; 
                estabishLockPlaneIntersectionPoint.x = Mathf.Clamp(estabishLockPlaneIntersectionPoint.x, playerVPos.x - xyz_range, playerVPos.x + xyz_range); //clamping x within the voxel boundaries of the viewing cube
                estabishLockPlaneIntersectionPoint.z = Mathf.Clamp(estabishLockPlaneIntersectionPoint.z, playerVPos.z - xyz_range, playerVPos.z + xyz_range); //clamping z within the voxel boundaries of the viewing cube
            }
        }

        // Runs only on request. The plane passes through the clamped x and z at the rounded height
        // of the lower ray's hit, or of the player's position when that ray missed.
        if (setLockPlane)
        {
            if (hitPlayerAimGatherSpace)
            {
                Vector3 estabishLockPoint = new Vector3(estabishLockPlaneIntersectionPoint.x, GetGridAlignedCenter(playerAimIntersectionPoint).y, estabishLockPlaneIntersectionPoint.z);
                SetLockPlane(estabishLockPoint);
            }
            else
            {
                Vector3 estabishLockPoint = new Vector3(estabishLockPlaneIntersectionPoint.x, GetGridAlignedCenter(Player.instance.transform.position).y, estabishLockPlaneIntersectionPoint.z);
                SetLockPlane(estabishLockPoint);
            }
        }

        Vector3 centerPt;

        // With a lock plane, a ray dropped from y = 99999 at the point's x and z meets the plane
        // and sets the height. If it misses, the height falls back to the lower ray's hit, then to
        // the player's position.
        if (hasLockedPlane)
        {
            Vector3 finalPoint;
            if (WELVEREL_Utils.GetPlaneIntersect(lockedPlane, new Vector3(estabishLockPlaneIntersectionPoint.x, 99999, estabishLockPlaneIntersectionPoint.z), Vector3.down, out finalPoint))
            {
                centerPt = new Vector3(estabishLockPlaneIntersectionPoint.x, finalPoint.y, estabishLockPlaneIntersectionPoint.z);
            }
            else if (hitPlayerAimGatherSpace)
            {
                centerPt = new Vector3(estabishLockPlaneIntersectionPoint.x, playerAimIntersectionPoint.y, estabishLockPlaneIntersectionPoint.z);
            }
            else
            {
                centerPt = new Vector3(estabishLockPlaneIntersectionPoint.x, Player.instance.transform.position.y, estabishLockPlaneIntersectionPoint.z);
            }
        }
        else
        {
            if (hitPlayerAimGatherSpace)
            {
                centerPt = new Vector3(estabishLockPlaneIntersectionPoint.x, playerAimIntersectionPoint.y, estabishLockPlaneIntersectionPoint.z);
            }
            else
            {
                centerPt = new Vector3(estabishLockPlaneIntersectionPoint.x, Player.instance.transform.position.y, estabishLockPlaneIntersectionPoint.z);
            }
        }
        
        // The box is built upward from centerPt, so centerPt gives the box's base height.
        GetGroundedMinMax(centerPt, out intMin, out intMax);

        return centerPt;
    }

    /// <summary>
    /// Used when looking steeply up or down. It casts one centre-screen ray and applies the same
    /// refinement and reach clamp as horizontal aiming. It then shifts the point downward by an
    /// amount that grows as the camera looks more steeply down, before the lock plane and box are
    /// applied.
    /// </summary>
    Vector3 GetCenterPoint_VerticalAim(out Vector3Int intMin, out Vector3Int intMax, bool setLockPlane)
    {
        Ray newRay = Player.instance.stillCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

        bool hit = Physics.Raycast(newRay, out RaycastHit aimHit, 15, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);
        Vector3 pt = newRay.origin + newRay.direction.normalized * 15f;
        if (hit)
        {
            pt = aimHit.point;
        }

        for (int i = 0; i < 10; i++)
        {
            if (Voxelcast(newRay.origin, pt - newRay.origin, out Vector3 _pt, out Vector3 _nm))
            {
                if (_nm.y > 0.5f)
                    pt = _pt + (_nm * 0.011f);
                else
                    pt = _pt - (_nm * 0.011f);
            }
            else
            {
                break;
            }
        }

        int xyz_range = range - Mathf.FloorToInt(currentDimensions.x / 2f);
        Vector3Int playerVPos = WELVEREL_Utils.GetVoxel(Player.instance.transform.position);

        if (WELVEREL_Utils.Abs(playerVPos.x - pt.x) > xyz_range || WELVEREL_Utils.Abs(playerVPos.z - pt.z) > xyz_range)
        {
            Vector3 dirPtOrigin = (pt - newRay.origin).normalized;

            Vector4 px = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.right * xyz_range), Vector3.right);
            Vector4 nx = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.left * xyz_range), Vector3.left);
            Vector4 fz = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.forward * xyz_range), Vector3.forward);
            Vector4 bz = WELVEREL_Utils.GetPlaneFromNormal((Vector3)playerVPos + (Vector3.back * xyz_range), Vector3.back);


            Vector3Int min = playerVPos - (Vector3Int.one * xyz_range);
            Vector3Int max = playerVPos + (Vector3Int.one * xyz_range);

            List<Vector3> intersections = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();

            if (WELVEREL_Utils.GetPlaneIntersect(px, newRay.origin, dirPtOrigin, out Vector3 intersection))
            {
                if (intersection.y >= min.y && intersection.y <= max.y && intersection.z >= min.z && intersection.z <= max.z)
                {
                    intersections.Add(intersection);
                    normals.Add(Vector3.right);
                }
            }

            if (WELVEREL_Utils.GetPlaneIntersect(nx, newRay.origin, dirPtOrigin, out Vector3 intersection2))
            {
                if (intersection2.y >= min.y && intersection2.y <= max.y && intersection2.z >= min.z && intersection2.z <= max.z)
                {
                    intersections.Add(intersection2);
                    normals.Add(Vector3.left);
                }
            }

            if (WELVEREL_Utils.GetPlaneIntersect(fz, newRay.origin, dirPtOrigin, out Vector3 intersection3))
            {
                if (intersection3.x >= min.x && intersection3.x <= max.x && intersection3.y >= min.y && intersection3.y <= max.y)
                {
                    intersections.Add(intersection3);
                    normals.Add(Vector3.forward);
                }
            }

            if (WELVEREL_Utils.GetPlaneIntersect(bz, newRay.origin, dirPtOrigin, out Vector3 intersection4))
            {
                if (intersection4.x >= min.x && intersection4.x <= max.x && intersection4.y >= min.y && intersection4.y <= max.y)
                {
                    intersections.Add(intersection4);
                    normals.Add(Vector3.back);
                }
            }

            if (intersections.Count > 0)
            {
                Vector3 firstInt = intersections[0];
                float dist = WELVEREL_Utils.Distance(intersections[0], newRay.origin);

                Vector3 normal = normals[0];

                for (int i = 1; i < intersections.Count; i++)
                {
                    float dist2 = WELVEREL_Utils.Distance(intersections[i], newRay.origin);
                    if (dist2 < dist)
                    {
                        firstInt = intersections[i];
                        dist = dist2;
                        normal = normals[i];
                    }
                }

                pt = firstInt;
                pt.x = Mathf.Clamp(pt.x, playerVPos.x - xyz_range, playerVPos.x + xyz_range);
                pt.z = Mathf.Clamp(pt.z, playerVPos.z - xyz_range, playerVPos.z + xyz_range);
            }
        }

        // Two thresholds on downward steepness. Both rise as the point lies further below the
        // player, reaching their upper values at 5 units. Example: 2.5 units below gives t = 0.5,
        // old = 0.75 and new = 0.94.
        float old_max_min_dist = Mathf.Lerp(0.6f, 0.9f, Mathf.Clamp01((Player.instance.transform.position.y - pt.y) / 5));
        float new_max_min_dist = Mathf.Lerp(0.9f, 0.98f, Mathf.Clamp01((Player.instance.transform.position.y - pt.y) / 5));

        // The shift is zero until the look-down component passes the lower threshold. Past it, the
        // shift is at least 1 and ramps up to 0.51 of the box height at the upper threshold.
        // Example with the values above, height 3 and -dir.y 0.85: interp = 0.10/0.19 ≈ 0.53 and
        // 1.53 × 0.53 ≈ 0.80, which is raised to the floor of 1. At -dir.y 0.7 the shift is 0.
        float min_marker = (-newRay.direction.y > old_max_min_dist) ? 1 : 0;
        float overlapInterp = Mathf.Clamp01(Mathf.Clamp01(Mathf.Clamp01(-newRay.direction.y) - old_max_min_dist) / (new_max_min_dist - old_max_min_dist));
        Vector3 gridAlignedPt = pt - (Vector3.up * Mathf.Clamp((currentDimensions.y * 0.51f) * overlapInterp, min_marker, (currentDimensions.y * 0.51f))); ;

        // The plane is set through the shifted point, so its height includes the drop.
        if (setLockPlane)
        {
            SetLockPlane(gridAlignedPt);
        }

        // As in horizontal aiming, the lock plane sets the height when a drop from y = 99999 meets
        // it; otherwise the shifted height stays.
        if (hasLockedPlane)
        {
            if (WELVEREL_Utils.GetPlaneIntersect(lockedPlane, new Vector3(pt.x, 99999, pt.z), Vector3.down, out Vector3 finalPoint))
            {
                gridAlignedPt = new Vector3(pt.x, finalPoint.y, pt.z);
            }
            else
            {
                gridAlignedPt = new Vector3(pt.x, gridAlignedPt.y, pt.z);
            }
        }

        GetGroundedMinMax(gridAlignedPt, out intMin, out intMax);

        return gridAlignedPt;

    }

    /// <summary>
    /// Keeps one molten-rock effect on each exposed face of the current box and sets their play
    /// state. playParticles starts them, killParticles stops and clears them, and with neither they
    /// stop emitting and fade out. playingMoltenRockParticles keeps them from being replayed every
    /// frame.
    /// </summary>
    public void RefreshSurfaceEffects(bool playParticles, bool killParticles)
    {
        GetCenterPoint(out Vector3Int minInt, out Vector3Int maxInt, false);

        VoxelManager voxelManager = VoxelManager.instance;


        // Two sets from GetVoxelsInSpace with different flags. A face is recorded for a voxel of
        // the first set whose neighbour belongs to the second set.
        HashSet<Vector3Int> voxelsInSpace = voxelManager.GetVoxelsInSpace(minInt, maxInt, true, false);
        HashSet<Vector3Int> airVoxelsInSpace = voxelManager.GetVoxelsInSpace(minInt, maxInt, false, false);


        List<TerrainManipulator.CoordDir> validSurfaceVoxels = new List<TerrainManipulator.CoordDir>();

        // One coordinate reused for all set lookups and changed per neighbour, so no new one is
        // made for each check.
        Vector3Int checkVoxelCoord = new Vector3Int();


        foreach (Vector3Int voxelCoord in voxelsInSpace)
        {
            int x = voxelCoord.x;
            int y = voxelCoord.y;
            int z = voxelCoord.z;

            checkVoxelCoord.x = x;
            checkVoxelCoord.y = y;
            checkVoxelCoord.z = z;

            //Critical checks allow us to instantiate less molten rock particles by ensuring that the pieces are valid surfaces by
            //checking for the below plane and the voxels that surround that plane to make sure that they are not air
            checkVoxelCoord.y = y + 1;
            // A face counts only when the neighbour is in the second set and both the neighbour
            // and its four neighbours in that layer pass CheckVoxel. The neighbour above tags the
            // face Direction.down and the one below Direction.up; the side and depth checks that
            // follow use the same opposite naming.
            if (airVoxelsInSpace.Contains(checkVoxelCoord) && voxelManager.CheckVoxel(x, y + 1, z) && voxelManager.CheckVoxel(x + 1, y + 1, z) && voxelManager.CheckVoxel(x - 1, y + 1, z) && voxelManager.CheckVoxel(x, y + 1, z + 1) && voxelManager.CheckVoxel(x, y + 1, z - 1))
            {
                validSurfaceVoxels.Add(new TerrainManipulator.CoordDir(voxelCoord, TerrainManipulator.CoordDir.Direction.down));

            }
            checkVoxelCoord.y = y - 1;
            if (airVoxelsInSpace.Contains(checkVoxelCoord) && voxelManager.CheckVoxel(x, y - 1, z) && voxelManager.CheckVoxel(x + 1, y - 1, z) && voxelManager.CheckVoxel(x - 1, y - 1, z) && voxelManager.CheckVoxel(x, y - 1, z + 1) && voxelManager.CheckVoxel(x, y - 1, z - 1))
            {
                validSurfaceVoxels.Add(new TerrainManipulator.CoordDir(voxelCoord, TerrainManipulator.CoordDir.Direction.up));

            }





            //Critical checks allow us to instantiate less molten rock particles by ensuring that the pieces are valid surfaces by
            //checking for the right plane and the voxels that surround that plane to make sure that they are not air
            checkVoxelCoord.y = y;
            // y must be restored first, because the previous check left it at y - 1.
            checkVoxelCoord.x = x - 1;
            if (airVoxelsInSpace.Contains(checkVoxelCoord) && voxelManager.CheckVoxel(x - 1, y, z) && voxelManager.CheckVoxel(x - 1, y + 1, z) && voxelManager.CheckVoxel(x - 1, y - 1, z) && voxelManager.CheckVoxel(x - 1, y, z + 1) && voxelManager.CheckVoxel(x - 1, y, z - 1))
            {
                validSurfaceVoxels.Add(new TerrainManipulator.CoordDir(voxelCoord, TerrainManipulator.CoordDir.Direction.right));

            }
            checkVoxelCoord.x = x + 1;
            if (airVoxelsInSpace.Contains(checkVoxelCoord) && voxelManager.CheckVoxel(x + 1, y, z) && voxelManager.CheckVoxel(x + 1, y + 1, z) && voxelManager.CheckVoxel(x + 1, y - 1, z) && voxelManager.CheckVoxel(x + 1, y, z + 1) && voxelManager.CheckVoxel(x + 1, y, z - 1))
            {
                validSurfaceVoxels.Add(new TerrainManipulator.CoordDir(voxelCoord, TerrainManipulator.CoordDir.Direction.left));

            }


            //Critical checks allow us to instantiate less molten rock particles by ensuring that the pieces are valid surfaces by
            //checking for the forward plane and the voxels that surround that plane to make sure that they are not air
            checkVoxelCoord.x = x;
            // x must be restored, because the previous check left it at x + 1.
            checkVoxelCoord.z = z + 1;

            if (airVoxelsInSpace.Contains(checkVoxelCoord) && voxelManager.CheckVoxel(x, y, z + 1) && voxelManager.CheckVoxel(x + 1, y, z + 1) && voxelManager.CheckVoxel(x - 1, y, z + 1) && voxelManager.CheckVoxel(x, y + 1, z + 1) && voxelManager.CheckVoxel(x, y - 1, z + 1))
            {
                validSurfaceVoxels.Add(new TerrainManipulator.CoordDir(voxelCoord, TerrainManipulator.CoordDir.Direction.back));

            }
            checkVoxelCoord.z = z - 1;
            if (airVoxelsInSpace.Contains(checkVoxelCoord) && voxelManager.CheckVoxel(x, y, z - 1) && voxelManager.CheckVoxel(x + 1, y, z - 1) && voxelManager.CheckVoxel(x - 1, y, z - 1) && voxelManager.CheckVoxel(x, y + 1, z - 1) && voxelManager.CheckVoxel(x, y - 1, z - 1))
            {
                validSurfaceVoxels.Add(new TerrainManipulator.CoordDir(voxelCoord, TerrainManipulator.CoordDir.Direction.front));

            }
        
        }


        // Every existing effect starts out as stale. Surfaces that are still valid are removed
        // from this set, and the rest become donors for new surfaces.
        HashSet<TerrainManipulator.CoordDir> toRecycleOnly = new HashSet<TerrainManipulator.CoordDir>(surfaceVoxelEffectInstances.Keys);
        HashSet<TerrainManipulator.CoordDir> toAdd = new HashSet<TerrainManipulator.CoordDir>();

        bool newParticlesSinceLastCheck = false;

        foreach (TerrainManipulator.CoordDir validSurface in validSurfaceVoxels)
        {
            if (surfaceVoxelEffectInstances.ContainsKey(validSurface))
            {
                toRecycleOnly.Remove(validSurface);
                continue;
            }

            toAdd.Add(validSurface);
        }

        Queue<TerrainManipulator.CoordDir> recycyableEffects = new Queue<TerrainManipulator.CoordDir>(toRecycleOnly);
        // Each new surface takes a stale effect while any remain, moving it and rekeying the
        // dictionary; otherwise it takes a pooled one aimed at blackHoleTarget. Example: 4 stale
        // and 6 new surfaces reuse all 4 and pool 2.
        foreach (TerrainManipulator.CoordDir toGet in toAdd)
        {
            if (recycyableEffects.Count > 0)
            {
                TerrainManipulator.CoordDir recyclableCoordDir = recycyableEffects.Dequeue();
                RFX1_ParticleGravityPoint ps = surfaceVoxelEffectInstances[recyclableCoordDir];

                surfaceVoxelEffectInstances.Remove(recyclableCoordDir);

                surfaceVoxelEffectInstances.Add(toGet, ps);

                ps.transform.position = toGet.GetPosition();
                ps.transform.rotation = toGet.GetRotation();

                // Played here only when the group is already running; otherwise the final block
                // starts all of them together.
                if (playParticles && playingMoltenRockParticles)
                {
                    ps.ps.Play();
                }
            }
            else
            {
                RFX1_ParticleGravityPoint ps = WELVEREL_Utils.PoolInstantiateCom(moltenRockPrefab, new Vector3(), new Quaternion(), true);
                surfaceVoxelEffectInstances.Add(toGet, ps);

                ps.transform.position = toGet.GetPosition();
                ps.transform.rotation = toGet.GetRotation();

                ps.target = blackHoleTarget;

                if (playParticles && playingMoltenRockParticles)
                {
                    ps.ps.Play();
                }
            }
            newParticlesSinceLastCheck = true;
        }

        // Stale effects that no new surface took stop emitting, and return to the pool once their
        // particles die. Live ones stay under their old key, so a later call can reuse or recycle
        // them.
        HashSet<TerrainManipulator.CoordDir> toKeep = new HashSet<TerrainManipulator.CoordDir>();
        while (recycyableEffects.Count > 0)
        {
            TerrainManipulator.CoordDir recyclableCoordDir = recycyableEffects.Dequeue();
            surfaceVoxelEffectInstances[recyclableCoordDir].ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (!surfaceVoxelEffectInstances[recyclableCoordDir].ps.IsAlive(true))
            {
                WELVEREL_Utils.Recycle(surfaceVoxelEffectInstances[recyclableCoordDir]);
                surfaceVoxelEffectInstances.Remove(recyclableCoordDir);
            }
            else
            {
                toKeep.Add(recyclableCoordDir);
            }

        }


        // newParticlesSinceLastCheck forces another play or stop pass even when the flag already
        // matches, so newly placed effects follow the group state.
        if (playParticles)
        {
            if (!playingMoltenRockParticles || newParticlesSinceLastCheck)
            {
                foreach (KeyValuePair<TerrainManipulator.CoordDir, RFX1_ParticleGravityPoint> kvp in surfaceVoxelEffectInstances)
                {
                    kvp.Value.ps.Play();
                }
                playingMoltenRockParticles = true;
            }
            return;
        }
        if (killParticles && (playingMoltenRockParticles || newParticlesSinceLastCheck))
        {
            foreach (KeyValuePair<TerrainManipulator.CoordDir, RFX1_ParticleGravityPoint> kvp in surfaceVoxelEffectInstances)
            {
                kvp.Value.ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            playingMoltenRockParticles = false;

            return;
        }
        if (playingMoltenRockParticles || newParticlesSinceLastCheck)
        {
            foreach (KeyValuePair<TerrainManipulator.CoordDir, RFX1_ParticleGravityPoint> kvp in surfaceVoxelEffectInstances)
            {
                kvp.Value.ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            playingMoltenRockParticles = false;
        }
    }

    /// <summary>
    /// Runs each frame the tool is used. notFirstFrame is false on the first frame, which sets the
    /// lock plane and starts the timers. It gathers the box's voxels, handles aim locking, and
    /// advances progress. On completion it sends the network action and plays effects; before that
    /// it draws cracks on the box.
    /// </summary>
    public override void OnUse(bool notFirstFrame, TerrainManipulator terrainManipulator)
    {
        isUsing = true;

        Vector3 pt = GetCenterPoint(out Vector3Int minInt, out Vector3Int maxInt, !notFirstFrame);
        
        

        if (notFirstFrame == false)
        {
            startUsingTime = Time.time;
            useTimeIgnoringSuccess = Time.time;
        }


        HashSet<VoxelMaterial> vms = new HashSet<VoxelMaterial>();

        List<Vector3Int> vxlsInSpace = VoxelManager.instance.GetVoxelsInSpace(minInt, maxInt, 3, out totalVoxelHardness, out totalVoxelIntegrity, vms); //gets all the voxels found within the actual Mole space
        float damageMult = 1f; // damage multiplier that is changed if the voxels that were found within the mole space are not actual terrain, but inner rock
        // checks if the mole space contains any voxels at all. if not, it means the mole ray intersected with the side of the terrain instead
        // of the top
        if (vxlsInSpace.Count == 0)
        {
            vxlsInSpace = GridManager.instance.GetFrillsInSpace(minInt, maxInt, 3, out totalVoxelHardness, out totalVoxelIntegrity); //grab instead any instances of inner voxels (since no terrain is getting hit by the ray)
            damageMult = 0.5f; // set the damage multiplier to half because we are not affecting actual terrain
        }
        

        // Example: a box with no terrain but 6 frills gives 6 × 0.5 = 3. That count also sets the
        // heat cost and the shown target count.
        int vxlsInSpaceCount = WELVEREL_Utils.RoundToInt(vxlsInSpace.Count * damageMult); //set the number of voxels that are getting hit by the MOLE


        if(vxlsInSpaceCount > 0)
        {
            Ray playerAimGatherSpaceRay = Player.instance.stillCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

            // Locks the aim on the first frame voxels are found, and relocks after a swing of more
            // than 30 degrees. Between those, the box stays fixed.
            if (lockAimPosition == false || Vector3.Angle(playerAimGatherSpaceRay.direction, lastAimDirectionWhenLocked) > 30) //so long as you are not in the locked mode already (the pie that follows your crosshair in the original cube style) or if you've exceeded the angle between your aim vector and the old aim vector
            {
                lockAimPosition = false; //Resets the server side dectection of whether or not we found voxels in the space

                // The flag must be cleared before this call, because GetCenterPoint would
                // otherwise return the old lockedPt.
                lockedPt = GetCenterPoint(out lockedMin, out lockedMax, !notFirstFrame); // recasts mole to get a new point/center value
                lockAimPosition = true;

                lastAimDirectionWhenLocked = playerAimGatherSpaceRay.direction; //sets the last aim direction when the player isn't in the "locked mode"
            }
        }
        else
        {
            lockAimPosition = false; //Resets the server side dectection of whether or not we found voxels in the space
        }


        if (lastMinInt != minInt) //so long as the last min of the MOLE as per the last frame isn't the same as the one we are updating
        {
            // Moving to a new box restarts the dig timer and the quest timer, and restores the
            // cracks and cursor faces of the old box.
            startUsingTime = Time.time;
            useTimeIgnoringSuccess = Time.time;

            ResetCracks();
            ResetActionUI();
            lockOutActionUI = false;
        }

        // Progress is compared against 1 below; reaching 1 triggers the dig.
        _currentProgress = WELVEREL_Utils.TimeElapsed(startUsingTime, currentDigDuration); //Update the progress for the relevant terrain manipulator mesh (MOLE, Miner Ray, Erosion)

        // With nothing to dig or an overheated tool, restarting the timer every frame holds
        // progress at zero, and the lock is dropped.
        if (vxlsInSpaceCount <= 0 || terrainManipulator.isOverheated)
        {
            _currentProgress = 0;
            startUsingTime = Time.time;
            lockAimPosition = false; //Resets the server side dectection of whether or not we found voxels in the space
        }

        // After each second of use without the box moving, every material gathered into vms is
        // reported to the quest system, and the one-second window restarts.
        if(WELVEREL_Utils.TimeElapsed(useTimeIgnoringSuccess,1f) >= 1f) // if the MOLE timer progress in looked up space has exceeded one second of a locked in state (the pie following your crosshair)
        {
            useTimeIgnoringSuccess = Time.time;

            foreach (VoxelMaterial mat in vms) //invokes that a failed attempt has been made to mine this terrain material
            {
                PlayerQuestSystem.instance.OnFailToMineMaterialWithMOLE(mat);
            }
        }

        _numTargetVoxels = vxlsInSpaceCount;

        // Controller rumble scales with progress, up to 0.2 at full, and starts only when no shake
        // is already running.
        if (!InputHandler.instance.IsShaking() && vxlsInSpaceCount > 0)
        {
            InputHandler.ShakeController(_currentProgress * 0.2f, _currentProgress * 0.2f, 0.1f);
        }
        

        // The clamp keeps the FMOD progress parameter within 0..1 even if progress goes past 1 on
        // the completing frame.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(destroyProgressAudioParamId,Mathf.Clamp01(_currentProgress));

        if (vxlsInSpaceCount > 0)
        {
            // Trauma added each frame follows the build-up curve at the current progress.
            PerlinScreenShake.instance.AddTrauma(maxBuildUpScreenshake * screenshakeBuildUpCurve.Evaluate(currentProgress));
        }

        if (_currentProgress >= 1) //checks to see if the progress effect after hitting a voxel space has filled to 100%...meaning the mesh should be fired and deal damage to said voxel space
        {
            bool actionSuccess = true; //patch for the old MOLE, which had a chance of missing

            MOLEActionInfo.Shape shapeType = MOLEActionInfo.Shape.Invalid; //this is just creating a shape type variable to use
            switch (currentShape) //acquires the shape type
            {
                case Shape.Sphere:
                    shapeType = MOLEActionInfo.Shape.Sphere;
                    break;
                case Shape.Cube:
                    shapeType = MOLEActionInfo.Shape.Cube;
                    break;
            }

            // The centre sent is half the box height above the base point from GetCenterPoint,
            // which is the middle of the box. The min and max sent are this frame's box.
            NetworkAction action = new MOLEAction()
            { // sets the MOLE action...since this is a networking game, the action is being sent to the server first before being validated on the client side
                info = new MOLEActionInfo()
                { //gets some relative dimensional info of the mesh to figure out how much of the terrain to affect as well as target the center (aiming the mesh at where you are looking, pretty much)
                    centerPt = pt + (currentDimensions.y * 0.5f * Vector3.up),
                    currentSize = currentDimensions.x,
                    shape = shapeType,
                    type = type,
                    intMax = maxInt,
                    intMin = minInt
                }
            };

            NetworkMessageRelay.instance.SendNetworkAction(action); //sends the action

            if (actionSuccess)
            {
                PerlinScreenShake.instance.AddTrauma(onDestroyScreenshake);
            }

            // Heat spent equals the counted voxels, so a dig that hits only frills costs half as
            // much.
            terrainManipulator.UseHeat(vxlsInSpaceCount);

            // Restarting the timer and dropping the lock make the next dig re-aim and start from
            // zero.
            startUsingTime = Time.time;
            ResetCracks();
            ResetActionUI();

            lockOutActionUI = true;
            lockAimPosition = false;
            PlayBrokenVoxelEffect(vxlsInSpace);
            Player.instance.fpcontroller.armsAnimator.SetTrigger("omnitoolRecoil");
            blackHoleOnDestroy.Play();

            rockDestroyAudio?.Play();
        }
        else
        {
            if (vxlsInSpaceCount > 0)
            {
                // Ore voxels and cells that CheckVoxel rejects get no cracks. Crack strength
                // equals the current progress.
                foreach (Vector3Int vxlCoord in vxlsInSpace)
                {
                    if (VoxelManager.instance.CheckVoxel(vxlCoord) && VoxelManager.instance.GetVoxelType(vxlCoord).isOre == false)
                        VoxelManager.instance.cracksManager.SetCracks(vxlCoord, _currentProgress);
                }
            }
            else
            {
                ResetCracks();
                ResetActionUI();
            }
        }

        // Stored last, so the next frame can detect a moved box.
        lastMinInt = minInt;
        lastAffectedVoxels.UnionWith(vxlsInSpace); //adds voxel coords that have one point or more inside the affected terrain mesh
    }

    /// <summary>
    /// Each dug voxel independently spawns a pooled broken-voxel effect with probability
    /// MoleVXFBrokenVoxelPercent, and its gravity particles are pulled toward blackHoleTarget.
    /// Example: 0.2 over 27 voxels gives about 5 effects on average.
    /// </summary>
    void PlayBrokenVoxelEffect(List<Vector3Int> affectedVoxels)
    {
        float percentPieces = GameDefines.instance.MoleVXFBrokenVoxelPercent;
        foreach (Vector3Int vxlCoord in affectedVoxels)
        {
            if (Random.value < percentPieces)
            {
                Vector3 position = WELVEREL_Utils.FromVoxel(vxlCoord);
                TM_BrokenVoxelInstance vxlToUse = WELVEREL_Utils.PoolInstantiateCom(brokenVoxelPrefab, position);
                vxlToUse.parentParticleSystem.Play();

                foreach (RFX1_ParticleGravityPoint gravityPoint in vxlToUse.gravityParticles)
                {
                    gravityPoint.target = blackHoleTarget;
                }

                brokenVoxelInstances.Add(vxlToUse);
            }
        }
    }
    /// <summary>
    /// Optionally stops and clears every effect, then recycles each one whose particles are no
    /// longer alive. Removal happens in a second pass, because a HashSet cannot change while it is
    /// being enumerated.
    /// </summary>
    void RefreshBrokenVoxelEffect(bool killParticles)
    {
        if (killParticles)
        {
            foreach (TM_BrokenVoxelInstance brokenVoxelParticles in brokenVoxelInstances)
            {
                brokenVoxelParticles.parentParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        HashSet<TM_BrokenVoxelInstance> toDestroy = new HashSet<TM_BrokenVoxelInstance>();
        foreach (TM_BrokenVoxelInstance brokenVoxelParticles in brokenVoxelInstances)
        {
            if (!brokenVoxelParticles.parentParticleSystem.IsAlive(true))
            {
                toDestroy.Add(brokenVoxelParticles);
            }
        }

        foreach (TM_BrokenVoxelInstance brokenVoxelParticles in toDestroy)
        {
            WELVEREL_Utils.Recycle(brokenVoxelParticles);
            brokenVoxelInstances.Remove(brokenVoxelParticles);
        }
    }

    /// <summary>
    /// Sets each voxel in lastAffectedVoxels back to the crack level of its stored integrity from
    /// PendingVoxelChanges, which removes the progress cracks. Missing types (Unity object check),
    /// ore and unbreakable types are skipped.
    /// </summary>
    void ResetCracks()
    {

        foreach (Vector3Int vxlCoord in lastAffectedVoxels)
        {
            VoxelMaterial type = VoxelManager.instance.GetVoxelType(vxlCoord);
            if (type && !type.isOre && !type.IsUnbreakable())
            {
                ref ModifiedCoordData active_data = ref PendingVoxelChanges.instance.GetCoordStatus(vxlCoord);
                VoxelManager.instance.cracksManager.SetCracks(vxlCoord, active_data.integrity, type);
            }
        }
    }

    /// <summary>
    /// Snaps x and z so that a box of width currentDimensions.x lines up with voxel cells, and
    /// rounds y. Odd widths keep whole numbers and otherwise snap to .5: x = 4.3 gives Round(3.799)
    /// + 0.5 = 4.5. Even widths keep values ending in .5 and otherwise round to a whole number: x =
    /// 4.3 gives Round(4.299) = 4.
    /// </summary>
    Vector3 GetGridAlignedCenter(Vector3 centerPt)
    {
        bool usesZeroPoint = ((currentDimensions.x % 2) == 0);

        float px = centerPt.x;
        if (usesZeroPoint)
        {
            if ((centerPt.x % 1f) != 0.5f)
            {
                px = Mathf.Round(centerPt.x - 0.001f); //guarantees that the position will be divisible by 0.5f X and Z
            }

        }
        else
        {
            if ((centerPt.x % 1f) != 0)
            {
                px = Mathf.Round(centerPt.x - 0.501f) + 0.5f; //guarantees that the position will be divisible by a whole number X and Z
            }
        }

        float pz = centerPt.z;
        if (usesZeroPoint)
        {

            if ((centerPt.z % 1f) != 0.5f)
            {
                pz = Mathf.Round(centerPt.z - 0.001f);

            }
        }
        else
        {
            if ((centerPt.z % 1f) != 0)
            {
                pz = Mathf.Round(centerPt.z - 0.501f) + 0.5f;
            }

        }

        return new Vector3(px, Mathf.Round(centerPt.y), pz);
    }

    /// <summary>
    /// Builds an inclusive voxel box, centred on the snapped point in x and z, starting at its
    /// height and extending upward; the x width is used for z too. Example: width 3, height 3 and
    /// snapped point (4.5, 2, 7.5) give min (3, 2, 6) and max (4.5+1.5-1, 2+3-1, 7.5+1.5-1) = (5,
    /// 4, 8), three cells per axis.
    /// </summary>
    Vector3 GetGroundedMinMax(Vector3 centerPt, out Vector3Int intMin, out Vector3Int intMax)
    {
        Vector3 gridAlignedPt = GetGridAlignedCenter(centerPt);
        float halfSize = currentDimensions.x * 0.5f;

        Vector3 min = gridAlignedPt - new Vector3(halfSize, 0, halfSize); //takes the lower left most corner of the 3x3x3 structure
        Vector3 max = gridAlignedPt + new Vector3(halfSize, currentDimensions.y, halfSize) - Vector3.one; //takes the upper right most corner of the 3x3x3 structure

        intMin = new Vector3Int(Mathf.RoundToInt(min.x), Mathf.RoundToInt(min.y), Mathf.RoundToInt(min.z)); //rounds to an int for the min value reference
        intMax = new Vector3Int(Mathf.RoundToInt(max.x), Mathf.RoundToInt(max.y), Mathf.RoundToInt(max.z)); //rounds to an int for the max value reference

        return gridAlignedPt; //returns the point with all the possible values found (gives a reference to the voxel that we are likely hitting with our gun)
    }
    /// <summary>
    /// Same as GetGroundedMinMax, but centred on all three axes and using the x width for every
    /// axis.
    /// </summary>
    Vector3 GetCenteredMinMax(Vector3 centerPtFromCrosshair, out Vector3Int intMin, out Vector3Int intMax)
    {
        Vector3 gridAlignedPt = GetGridAlignedCenter(centerPtFromCrosshair);
        float halfSize = currentDimensions.x * 0.5f;

        Vector3 min = gridAlignedPt - halfSize * Vector3.one;
        Vector3 max = gridAlignedPt + halfSize * Vector3.one - Vector3.one;

        intMin = new Vector3Int(Mathf.RoundToInt(min.x), Mathf.RoundToInt(min.y), Mathf.RoundToInt(min.z));
        intMax = new Vector3Int(Mathf.RoundToInt(max.x), Mathf.RoundToInt(max.y), Mathf.RoundToInt(max.z));

        return gridAlignedPt;
    }


    /// <summary>
    /// Rebuilds the cursor quads. For each cell of the box at minInt that is in lastAffectedVoxels,
    /// a quad goes on each of its faces that lies on the box boundary. Example: a full 3×3×3 box
    /// gets 9 quads per side, 54 in all, with each corner cell carrying three.
    /// </summary>
    void RefreshActionUI(Vector3Int minInt)
    {
        ResetActionUI();

        Vector3Int min = minInt;

        Vector3Int coordToCheck = new Vector3Int();

        int minX = (min.x);
        int minY = (min.y);
        int minZ = (min.z);

        // Half-voxel offsets move a quad from a cell's centre out to its face.
        Vector3 LEFT_OFFSET = Vector3.left * 0.5f;
        Vector3 RIGHT_OFFSET = Vector3.right * 0.5f;

        Vector3 BOTTOM_OFFSET = Vector3.down * 0.5f;
        Vector3 TOP_OFFSET = Vector3.up * 0.5f;

        Vector3 BACK_OFFSET = Vector3.back * 0.5f;
        Vector3 FORWARD_OFFSET = Vector3.forward * 0.5f;

        for (int x = 0; x < currentDimensions.x; x++)
        {
            for (int y = 0; y < currentDimensions.y; y++)
            {
                for (int z = 0; z < currentDimensions.z; z++)
                {
                    coordToCheck.x = (x + minX);
                    coordToCheck.y = (y + minY);
                    coordToCheck.z = (z + minZ);
                    if (lastAffectedVoxels.Contains(coordToCheck))
                    {
                        if (x == 0)
                        {
                            GameObject newThing = WELVEREL_Utils.PoolInstantiate(MOLECursorQuadFacePrefab, WELVEREL_Utils.FromVoxel(coordToCheck) + LEFT_OFFSET, _lookRotationLeftUp);
                            currentMoleActionFaces.Add(newThing);
                        }
                        else if (x == currentDimensions.x - 1)
                        {
                            GameObject newThing = WELVEREL_Utils.PoolInstantiate(MOLECursorQuadFacePrefab, WELVEREL_Utils.FromVoxel(coordToCheck) + RIGHT_OFFSET, _lookRotationRightUp);
                            currentMoleActionFaces.Add(newThing);
                        }
                        if (y == 0)
                        {
                            GameObject newThing = WELVEREL_Utils.PoolInstantiate(MOLECursorQuadFacePrefab, WELVEREL_Utils.FromVoxel(coordToCheck) + BOTTOM_OFFSET, _lookRotationDownForward);
                            currentMoleActionFaces.Add(newThing);
                        }
                        else if (y == currentDimensions.y - 1)
                        {
                            GameObject newThing = WELVEREL_Utils.PoolInstantiate(MOLECursorQuadFacePrefab, WELVEREL_Utils.FromVoxel(coordToCheck) + TOP_OFFSET, _lookRotationUpForward);
                            currentMoleActionFaces.Add(newThing);
                        }
                        if (z == 0)
                        {
                            GameObject newThing = WELVEREL_Utils.PoolInstantiate(MOLECursorQuadFacePrefab, WELVEREL_Utils.FromVoxel(coordToCheck) + BACK_OFFSET, _lookRotationBackUp);
                            currentMoleActionFaces.Add(newThing);
                        }
                        else if (z == currentDimensions.z - 1)
                        {
                            GameObject newThing = WELVEREL_Utils.PoolInstantiate(MOLECursorQuadFacePrefab, WELVEREL_Utils.FromVoxel(coordToCheck) + FORWARD_OFFSET, _lookRotationForwardUp);
                            currentMoleActionFaces.Add(newThing);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Returns every cursor quad to the pool and empties the list, so the next RefreshActionUI
    /// starts from nothing.
    /// </summary>
    void ResetActionUI()
    {
        for(int i = 0; i < currentMoleActionFaces.Count; i++)
        {
            WELVEREL_Utils.Recycle(currentMoleActionFaces[i]);
        }
        currentMoleActionFaces.Clear();
    }

    /// <summary>
    /// Runs every frame, whether the tool is on or off. It recomputes the box and lets the lock
    /// plane follow the aim only while on and not using, so the plane freezes once use begins. On
    /// and using with a lock plane shows the full effect; on in any other state only moves the
    /// markers; off hides and clears everything.
    /// </summary>
    public override void Refresh(bool isUsing, bool isOn)
    {
        Vector3 pt = GetCenterPoint(out Vector3Int minInt, out Vector3Int maxInt, !isUsing && isOn);

        if (!isUsing || !isOn)
        {
            lockAimPosition = false;
        }
        

        gridAlignedAimTarget.SetActive(isOn);
        gridLockPlane.SetActive(isOn && hasLockedPlane);

        // Detached so that the effects and markers keep world positions instead of following their
        // parent.
        if(blackHoleLoop.transform.parent != null)
            blackHoleLoop.transform.parent = null;

        if (gridAlignedAimTarget.transform.parent != null)
            gridAlignedAimTarget.transform.parent = null;

        if (gridLockPlane.transform.parent != null)
            gridLockPlane.transform.parent = null;

        if (isOn && isUsing && hasLockedPlane)
        {
            // Each play or stop happens once per state change instead of restarting the systems
            // every frame.
            if (playingIdleBlackHoleLoop == false)
            {
                blackHoleLoop.Play();
                beamLoop.Play();
                playingIdleBlackHoleLoop = true;
                beamRenderer.enabled = true;
                blackHoleAudio?.Play();
                FMODUnity.RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId,(int)FMODMoleStatus.ActiveButNotDestroying);
            }

            if(affectingVoxelsInProgress && playingBuildUpBlackHoleLoop == false)
            {
                blackHoleBuildUpLoop.Play();
                blackHoleBuildUpLoopInWorld.Play();
                playingBuildUpBlackHoleLoop = true;
                FMODUnity.RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, (int)FMODMoleStatus.Destroying);
            }
            else if(!affectingVoxelsInProgress && playingBuildUpBlackHoleLoop == true)
            {
                blackHoleBuildUpLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                blackHoleBuildUpLoopInWorld.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                playingBuildUpBlackHoleLoop = false;
                FMODUnity.RuntimeManager.StudioSystem.setParameterByID(statusAudioParamId, (int)FMODMoleStatus.ActiveButNotDestroying);

            }


            Shader.SetGlobalFloat(ShaderIDManager.GlobalTMIntensity, currentProgress);

        }
        else
        {
            if (playingIdleBlackHoleLoop == true)
            {
                beamLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                blackHoleLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                playingIdleBlackHoleLoop = false;
                beamRenderer.enabled = false;
                blackHoleAudio?.Stop();
            }

            if (playingBuildUpBlackHoleLoop == true)
            {
                blackHoleBuildUpLoop.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                blackHoleBuildUpLoopInWorld.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                Debug.Log("Should Stop");
                playingBuildUpBlackHoleLoop = false;

            }

        }

        // Surface rock plays only during the build-up while voxels are being affected, and is
        // cleared outright when the tool is off.
        RefreshSurfaceEffects(isOn && playingBuildUpBlackHoleLoop && affectingVoxelsInProgress, !isOn);
        RefreshBrokenVoxelEffect(!isOn);

        RefreshActionUI(minInt);

        if (isOn && isUsing && hasLockedPlane)
        {
            // Box centre in x and z and its midpoint in y, taken from minInt. Example: width 3,
            // height 3 and minInt (3,2,6) give (4.5, 3.5, 7.5).
            Vector3 offsetPosition = (Vector3)minInt + (0.5f * Vector3.right * currentDimensions.x) + (0.5f * Vector3.forward * currentDimensions.z);
            Vector3 offsetPositionHeight = offsetPosition + (Vector3.up * currentDimensions.y * 0.5f);

            gridAlignedAimTarget.transform.position = offsetPositionHeight;
            // The component along planeNormal comes from the box and the others from pt. With
            // normal (0,1,0), the plane sits at minInt.y with pt's x and z, offset by 0.01 on
            // every axis.
            gridLockPlane.transform.position = Vector3.Scale(offsetPosition, planeNormal) + Vector3.Scale(pt + (Vector3.up * currentDimensions.y * 0.5f), planarMask) + (Vector3.one * 0.01f);
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal); ;
            gridLockPlane.transform.localScale = (10 + currentDimensions.x) * Vector3.one;

            gridAlignedAimTarget.transform.localScale = (Vector3)currentDimensions;

            gridAlignedAimTarget.transform.rotation = Quaternion.identity;

            // A target closer than the threshold glides at 8 × deltaTime per frame so small moves
            // look smooth; a jump of 10 units or more snaps it into place.
            if(WELVEREL_Utils.Distance(blackHoleTarget.transform.position, offsetPositionHeight) < minDistanceToAutoMoveImpactParticles)
            {
                blackHoleTarget.transform.position = Vector3.Lerp(blackHoleTarget.transform.position, offsetPositionHeight, 8 * Time.deltaTime);
                moltenTerrainEffect.transform.position = blackHoleTarget.transform.position;

                // Maps the target's screen position from the main camera into the arms camera, so
                // the black hole is drawn by the arms camera over the same screen spot.
                Vector3 blackHolePosition = Player.instance.armsCam.ViewportToWorldPoint(Player.instance.cam.WorldToViewportPoint(blackHoleTarget.transform.position));
                blackHoleLoop.transform.position = blackHolePosition;
                blackHoleAudio.transform.position = blackHolePosition;
                rockDestroyAudio.transform.position = blackHolePosition;
            }
            else
            {
                moltenTerrainEffect.transform.position = offsetPositionHeight;
                blackHoleTarget.transform.position = offsetPositionHeight;

                Vector3 blackHolePosition = Player.instance.armsCam.ViewportToWorldPoint(Player.instance.cam.WorldToViewportPoint(offsetPositionHeight));
                blackHoleLoop.transform.position = blackHolePosition;
                blackHoleAudio.transform.position = blackHolePosition;
                rockDestroyAudio.transform.position = blackHolePosition;
            }


           

            blackHoleBuildUpLoop.transform.position = blackHoleLoop.transform.position;

            blackHoleBuildUpLoopInWorld.transform.position = offsetPositionHeight;

            blackHoleOnDestroy.transform.position = blackHoleLoop.transform.position;

            blackHoleLoop.transform.rotation = Quaternion.LookRotation(Player.instance.cam.transform.forward, Vector3.up);
            blackHoleBuildUpLoop.transform.rotation = blackHoleLoop.transform.rotation;
            blackHoleBuildUpLoopInWorld.transform.rotation = Quaternion.identity;

            blackHoleOnDestroy.transform.rotation = blackHoleLoop.transform.rotation;

            // The hand-held build-up follows the curve directly. The NaN guard skips the update
            // when the result is NaN.
            float scale = blackHoleSizeBuildUpCurve.Evaluate(currentProgress) * maxBuildUpBlackHoleSize;

            if (!float.IsNaN(scale))
            {
                blackHoleBuildUpLoop.transform.localScale = Vector3.one * scale;
            }

            // The in-world copy grows at once but shrinks smoothly. Example: at 0.8 of max size
            // with the curve at 0.2 and deltaTime 0.016, Lerp(0.8, 0.2, 0.024) ≈ 0.786, so it
            // loses about 0.014 this frame.
            float interpScale = blackHoleBuildUpLoopInWorld.transform.localScale.x / maxBuildUpBlackHoleSize;
            float finalInterpScale = 0;
            if (interpScale > blackHoleSizeBuildUpCurve.Evaluate(currentProgress))
            {
                finalInterpScale = Mathf.Lerp(interpScale, blackHoleSizeBuildUpCurve.Evaluate(currentProgress), Time.deltaTime * 1.5f) * maxBuildUpBlackHoleSize;
            }
            else
            {
                finalInterpScale = blackHoleSizeBuildUpCurve.Evaluate(currentProgress) * maxBuildUpBlackHoleSize;
            }
            

            if (!float.IsNaN(finalInterpScale))
            {
                blackHoleBuildUpLoopInWorld.transform.localScale = Vector3.one * finalInterpScale;
            }
            Shader.SetGlobalVector(ShaderIDManager.GlobalTMLightPosition, offsetPositionHeight);



        }
        else if (isOn)
        {
            if (lastMinInt != minInt || isUsing == false || !hasLockedPlane)
            {
                HashSet<Vector3Int> gridAlignAffectedSpace = VoxelManager.instance.GetVoxelsInSpace(minInt, maxInt, false, false);
                // Only on a move is lastAffectedVoxels replaced by the new box's set, which drops
                // the voxels gathered during use, and the old quads are cleared.
                if (lastMinInt != minInt)
                {

                    ResetActionUI();

                    lastAffectedVoxels = gridAlignAffectedSpace;
                    lastMinInt = minInt;
                }

                Vector3 offsetPosition = (Vector3)minInt + (0.5f * Vector3.right * currentDimensions.x) + (0.5f * Vector3.forward * currentDimensions.z);
                Vector3 offsetPositionHeight = offsetPosition + (Vector3.up * currentDimensions.y * 0.5f);

                gridAlignedAimTarget.transform.position = offsetPositionHeight;
                gridLockPlane.transform.position = Vector3.Scale(offsetPosition,planeNormal) + Vector3.Scale(pt + (Vector3.up * currentDimensions.y * 0.5f), planarMask) + (Vector3.one * 0.01f);
                gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal); ;
                gridLockPlane.transform.localScale = (10 + currentDimensions.x) * Vector3.one;


                gridAlignedAimTarget.transform.localScale = (Vector3)currentDimensions;
                gridAlignedAimTarget.transform.rotation = Quaternion.identity;
            }
        }
        else
        {
            // Off: hide the markers, restore cracks, drop the quads and forget the affected
            // voxels, so nothing carries over into the next turn-on.
            gridAlignedAimTarget.SetActive(false);
            gridLockPlane.SetActive(false);
            ResetCracks();
            ResetActionUI();
            lastAffectedVoxels.Clear();
        }
    }
    /// <summary>
    /// Plays the rubble-collected sound if the emitter is assigned.
    /// </summary>
    void RubbleConsumedCallback()
    {
        rockCollectedAudio?.Play();
    }
}
