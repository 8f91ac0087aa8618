/*
 * Drives the add mode of the terrain manipulator. Each frame, Refresh casts from the screen
 * centre, backs the aim point out of solid voxels, snaps it to the voxel grid and highlights the
 * box of voxels it would fill. OnUse repeats that aim and fills a progress value whose duration
 * grows logarithmically with the voxel count. When progress reaches 1, an add action is sent
 * through the network relay, heat is charged per targeted voxel, and highlights are locked out
 * until the aimed box moves. lastMinInt is shared by both paths to detect that movement, and
 * OnTurnOn, OnTurnOff and OnStopUsing reset the timer, count and lockout.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable] // this flags it as type that can be serialized
public class TerrainManipulator_AddMode : TerrainManipulatorMode
{
    [SerializeField] private GameObject mainObj;
    [Space(10)]
    [SerializeField] private GameObject aimBeam;
    [SerializeField] private GameObject gridAlignedAimTarget;
    [SerializeField] private GameObject gridLockPlane;
    /// <summary>
    /// Indexed by selectedLockPlaneConfigurationIndex, which starts at 0 and is never changed in
    /// this class, so the list needs at least one entry or the properties below throw when
    /// SetLockPlane reads them.
    /// </summary>
    [SerializeField] private List<LockPlaneConfiguration> lockPlaneConfigurations;
    private int selectedLockPlaneConfigurationIndex = 0;

    private LockPlaneConfiguration selectedLockPlaneConfiguration { get { return lockPlaneConfigurations[selectedLockPlaneConfigurationIndex]; } }
    private Vector3 planeNormal { get { return selectedLockPlaneConfiguration.normal; } }
    private Vector3 planeUp { get { return selectedLockPlaneConfiguration.up; } }
    private bool hasLockedPlane { get { return selectedLockPlaneConfiguration.exists; } }


    /// <summary>
    /// Per-axis mask with a 0 on the locked plane's normal axis; SetLockPlane recomputes it, e.g.
    /// normal (0,1,0) gives (1,0,1).
    /// </summary>
    private Vector3 planarMask = new Vector3(1, 1, 0);

    public override TerrainManipulator.Mode type { get { return TerrainManipulator.Mode.Add; } } // Mode of the terrain manipulator that this mode corresponds to.
    public enum Shape
    {
        Sphere,
        Cube
    }

    /// <summary>
    /// Nothing in this class assigns it, so every action built in OnUse is sent with the Cube
    /// shape.
    /// </summary>
    Shape _currentShape = Shape.Cube;
    public Shape currentShape { get { return _currentShape; } }



    private Vector4 lockedPlane;

    /// <summary>
    /// Count of voxels inside the aimed box, set on each OnUse frame and zeroed when use stops or
    /// the mode turns on or off.
    /// </summary>
    private int _numTargetVoxels = 0;
    public override int numTargetVoxels { get { return _numTargetVoxels; } }

    /// <summary>
    /// Sizes are cubic: only the x component of currentDimensions is used, both for snapping and
    /// for the box extent.
    /// </summary>
    private int currentSize { get { return currentDimensions.x; } }


    /// <summary>
    /// Start of the current charge; restarted on the first use frame, whenever the aimed box moves,
    /// and after each completed action.
    /// </summary>
    float startUsingTime = 0;
    protected bool isUsing = false;
    /// <summary>
    /// Set after an action fires so OnUse stops repainting Add markers on the same box; cleared
    /// when the box moves, use stops or the mode toggles.
    /// </summary>
    private bool lockOutActionUI = false;

    /// <summary>
    /// Min corner of the box from the previous aim; comparing against it is how both OnUse and
    /// Refresh detect that the box moved.
    /// </summary>
    Vector3Int lastMinInt = Vector3Int.zero;
    HashSet<Vector3Int> lastAffectedVoxels = new HashSet<Vector3Int>();

    /// <summary>
    /// Only the charge, count and lockout are reset; existing markers stay in place, and the next
    /// OnUse starts unlocked.
    /// </summary>
    public override void OnStopUsing()
    {
        isUsing = false;
        _currentProgress = 0;
        _numTargetVoxels = 0;


        lockOutActionUI = false;
    }

    public override void OnTurnOff()
    {
        gridAlignedAimTarget.gameObject.SetActive(false);
        gridLockPlane.gameObject.SetActive(false);

        isUsing = false;

        // Clearing markers needs the VoxelManager singleton, so that step is skipped when no
        // instance exists.
        if (VoxelManager.instance != null)
        {
            ResetActionUI();
        }
        _currentProgress = 0;
        _numTargetVoxels = 0;

        lockOutActionUI = false;
    }

    public override void OnTurnOn()
    {
        // Anchors the lock plane at the grid target's last position; nothing changes unless the
        // selected configuration has exists set.
        SetLockPlane(gridAlignedAimTarget.transform.position);

        _currentProgress = 0;
        _numTargetVoxels = 0;
        lockOutActionUI = false;
    }

    private void SetLockPlane(Vector3 centerPosition)
    {
        if (this.hasLockedPlane == true)
        {
            lockedPlane = WELVEREL_Utils.GetPlaneFromNormal(centerPosition, planeNormal);
            // LookRotation with the negated normal turns the plane's forward axis against the
            // normal, using planeUp as its up.
            gridLockPlane.transform.rotation = Quaternion.LookRotation(-planeNormal, planeUp);

            // Keeps 1 on the axes lying in the plane and drops the normal's axis; for a diagonal
            // normal, the components fall between 0 and 1.
            planarMask = new Vector3(1.0f - Mathf.Abs(planeNormal.x), 1.0f - Mathf.Abs(planeNormal.y), 1.0f - Mathf.Abs(planeNormal.z));
        }
    }

    public override void OnUse(bool notFirstFrame, TerrainManipulator parentObj)
    {
        isUsing = true;

        // On the first frame only, a stronger controller pulse fires and the charge timer starts.
        if (notFirstFrame == false)
        {
            InputHandler.ShakeController(0.4f, 0.4f, 0.25f);
            startUsingTime = Time.time;
        }

        Vector3 centerIterative;
        {
        // Aims from the viewport centre up to 15 units on the builder's mask; a miss falls back to
        // the point 15 units along the ray.
        Ray ray = Player.instance.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit hit;
        bool didHit = Physics.Raycast(ray, out hit, 15f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);

        Vector3 abovePt = ray.origin + ray.direction.normalized * 15f; ;
        if (didHit)
        {
            abovePt = hit.point;
        }

        centerIterative = abovePt;
        Vector3 hitPos;
        Vector3 normal;
        // Refines the point against voxels: each hit moves it to the hit point pushed 0.011 along
        // the face normal, so it sits just in front of the face, and the next cast aims at that
        // point; the loop stops at the first miss or after 10 casts.
        for (int i = 0; i < 10; i++)
        {
            bool didHitMole = Voxelcast(ray.origin, centerIterative - ray.origin, out hitPos, out normal);

            if (didHitMole)
            {
                centerIterative = hitPos + normal * 0.011f;
            } else {
                break;
            }
        }
        }

        Vector3Int intMin;
        Vector3Int intMax;

        // Odd sizes snap to a voxel through GetVoxel and FromVoxel, even sizes to the nearest
        // integer point, so the box can centre on a cell or between cells.
        if (currentSize % 2 == 1)
        {
            centerIterative = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(centerIterative));
        }
        else
        {
            centerIterative = new Vector3Int(Mathf.RoundToInt(centerIterative.x), Mathf.RoundToInt(centerIterative.y), Mathf.RoundToInt(centerIterative.z));
        }

        GetMinMax(centerIterative, out intMin, out intMax);
        HashSet<Vector3Int> targetSet = VoxelManager.instance.GetVoxelsInSpace(intMin, intMax, true);

        int counter = targetSet.Count;
        _numTargetVoxels = counter;
        
        // Moving the box restarts the charge and clears markers, so progress never carries over to
        // a different set of voxels.
        if (lastMinInt != intMin)
        {
            startUsingTime = Time.time;
            ResetActionUI();

            lockOutActionUI = false;
        }

        // The charge duration is the log, base logarithmicReductionBase, of 1 +
        // perVoxelActionDuration * count, so it grows with the voxel count but ever more slowly;
        // with no voxels it is Log(1) = 0.
        _currentProgress = WELVEREL_Utils.TimeElapsed(startUsingTime, Mathf.Log(1 + perVoxelActionDuration * ((float)(counter)), logarithmicReductionBase));

        
        // Rumble rises with progress, up to 0.2 at completion, and is only started when no other
        // shake is running.
        if (InputHandler.instance.IsShaking() == false)
            InputHandler.ShakeController(_currentProgress * 0.2f, _currentProgress * 0.2f, 0.1f);

        if (_currentProgress >= 1.0f)
        {
            bool shouldPlaySound = true;

            // Invalid is kept only if the shape matches neither switch case.
            MOLEActionInfo.Shape shape = MOLEActionInfo.Shape.Invalid;
            switch (currentShape)
            {
                case Shape.Sphere:
                    shape = MOLEActionInfo.Shape.Sphere;
                    break;
                case Shape.Cube:
                    shape = MOLEActionInfo.Shape.Cube;
                    break;
                default:
                    break;
            }

            MOLEAction newAction = new MOLEAction()
            {
                info = new MOLEActionInfo()
                {
                    centerPt = centerIterative,
                    currentSize = currentSize,
                    shape = shape,
                    type = this.type,
                }
            };

            // The action carries only centre, size, shape and mode type; the voxels themselves are
            // not changed in this method.
            NetworkMessageRelay.instance.SendNetworkAction(newAction);

            if (shouldPlaySound == true)
            {
                PerlinScreenShake.instance.AddTrauma(0.35f, true);
            }

            // Heat is charged per voxel in the targeted set, counted before the action is applied.
            parentObj.UseHeat(counter);

            // Restarting the timer while the trigger is held lets another action charge on the
            // same spot, and the lockout keeps its markers hidden until the box moves.
            startUsingTime = Time.time;

            ResetActionUI();
            lockOutActionUI = true;
        }
        else if (counter >= 0)
        {
            // Markers are painted on every frame while charging, unless they were locked out after
            // a fired action.
            if (!lockOutActionUI)
            {
                foreach (Vector3Int pos in targetSet)
                {
                    VoxelManager.instance.actionUIManager.SetAction(pos, VoxelActionUIManager.VoxelAction.Add);
                }
            }
        }
        else
        {
            ResetActionUI();
        }


        // Saved for the next frame's move check in OnUse and Refresh.
        lastMinInt = intMin;
        lastAffectedVoxels = new HashSet<Vector3Int>(targetSet);
    }

    void ResetActionUI()
    {
        VoxelManager.instance.actionUIManager.ClearAllActions();
    }

    Vector3 GetGridAlignedCenter(Vector3 centerPt)
    {
        // Snaps each axis on its own, using the 0.001 and 0.501 offsets to pick the cell. With an
        // odd size, x = 2.3 becomes Round(1.799) + 0.5 = 2.5; with an even size, x = 2.7 becomes
        // Round(2.699) = 3.
        bool isSizeEven = (currentDimensions.x % 2 == 0);

        float newX = centerPt.x;
        float newY = centerPt.y;
        float newZ = centerPt.z;


        if (isSizeEven && centerPt.x % 1 != 0.5f)
        {
            newX = Mathf.Round(centerPt.x - 0.001f);
        }
        else if (!isSizeEven && centerPt.x % 1 != 0)
        {
            newX = Mathf.Round(centerPt.x - 0.501f) + 0.5f;
        }


        if (isSizeEven && centerPt.y % 1 != 0.5f)
        {
            newY = Mathf.Round(centerPt.y - 0.001f);
        }
        else if (!isSizeEven && centerPt.y % 1 != 0)
        {
            newY = Mathf.Round(centerPt.y - 0.501f) + 0.5f;
        }


        if (isSizeEven && centerPt.z % 1 != 0.5f)
        {
            newZ = Mathf.Round(centerPt.z - 0.001f);
        }
        else if (!isSizeEven && centerPt.z % 1 != 0)
        {
            newZ = Mathf.Round(centerPt.z - 0.501f) + 0.5f;
        }

        return new Vector3(newX, newY, newZ);
    }

    Vector3 GetMinMax(Vector3 centerPt, out Vector3Int intMin, out Vector3Int intMax)
    {
        Vector3 centerAligned = GetGridAlignedCenter(centerPt);
        // The box spans size cells inclusive: min is the centre minus size/2 and max is the centre
        // plus size/2 - 1. For example, size 3 at centre 0.5 gives -1..1, and size 2 at centre 1
        // gives 0..1.
        float currentRadius = ((float)currentDimensions.x) * 0.5f;
        Vector3 minPos = centerAligned - currentRadius * Vector3.one;
        Vector3 maxPos = centerAligned + (currentRadius - 1) * Vector3.one;

        intMin = new Vector3Int(Mathf.RoundToInt(minPos.x), Mathf.RoundToInt(minPos.y), Mathf.RoundToInt(minPos.z));
        intMax = new Vector3Int(Mathf.RoundToInt(maxPos.x), Mathf.RoundToInt(maxPos.y), Mathf.RoundToInt(maxPos.z));

        return centerAligned;
    }

    public override void Refresh(bool isUsing, bool isOn)
    {
        aimBeam.SetActive(isOn);
        aimTarget.gameObject.SetActive(isOn);
        gridAlignedAimTarget.SetActive(isOn);

        // Detaching the targets keeps them at the world positions set below instead of following
        // their parents.
        if (aimTarget.parent != null)
        {
            aimTarget.parent = null;
        }

        if (gridAlignedAimTarget.transform.parent != null)
        {
            gridAlignedAimTarget.transform.parent = null;
        }

        Vector3 centerPt;

        Ray ray = Player.instance.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit hit;
        bool didHit = Physics.Raycast(ray, out hit, 15f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);

        Vector3 abovePt = ray.origin + ray.direction.normalized * 15f; ;
        if (didHit)
        {
            abovePt = hit.point;
        }

        Vector3 centerIterative = abovePt;
        Vector3 hitPos;
        Vector3 normal;
        for (int i = 0; i < 10; i++)
        {
            bool didHitMole = Voxelcast(ray.origin, centerIterative - ray.origin, out hitPos, out normal);

            if (didHitMole)
            {
                centerIterative = hitPos + normal * 0.011f;
            } else {
                break;
            }
        }

        centerPt = centerIterative;
        if (currentSize % 2 == 1)
        {
            centerPt = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(centerPt));
        }
        else
        {
            centerPt = new Vector3Int(Mathf.RoundToInt(centerPt.x), Mathf.RoundToInt(centerPt.y), Mathf.RoundToInt(centerPt.z));
        }

        Vector3Int intMin;
        Vector3Int intMax;

        // While the mode is on and idle, markers are redrawn only when the box moves; during use,
        // OnUse paints them instead.
        if (isOn && !isUsing)
        {
            GetMinMax(centerPt, out intMin, out intMax);
            HashSet<Vector3Int> targetSet = VoxelManager.instance.GetVoxelsInSpace(intMin, intMax, true);

            if (intMin != lastMinInt)
            {
                ResetActionUI();

                foreach (Vector3Int pos in targetSet)
                {
                    VoxelManager.instance.actionUIManager.SetAction(pos, VoxelActionUIManager.VoxelAction.Add);
                }

                lastAffectedVoxels = new HashSet<Vector3Int>(targetSet);
                lastMinInt = intMin;
            }
        }
        else if (isOn == false)
        {
            // While off, markers and the remembered set are cleared on every refresh.
            ResetActionUI();
            lastAffectedVoxels.Clear();
        }


        // The free target marks the unsnapped refined point; the grid target marks the snapped
        // centre, scaled to the box size and kept axis-aligned.
        aimTarget.position = centerIterative;

        gridAlignedAimTarget.transform.position = centerPt;
        gridAlignedAimTarget.transform.localScale = ((float)(currentSize)) * Vector3.one;
        gridAlignedAimTarget.transform.rotation = Quaternion.identity;




        // Dividing by the parent's world y scale turns the world distance into local units, so the
        // beam's length tracks the aim point; the beam is then turned so its up axis points at the
        // target.
        aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, WELVEREL_Utils.Distance(aimBeam.transform.position, aimTarget.transform.position) / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
        aimBeam.transform.up = (aimTarget.transform.position - aimBeam.transform.position).normalized;
    }
}
