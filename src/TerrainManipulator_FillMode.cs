/*
 * Drives the fill mode of the terrain manipulator: while use is held, it sends one fill action per
 * interval at the snapped point the camera aims at, with no voxel refinement and no highlighted
 * voxels. OnUse restarts its timer after each action, so holding repeats fills every
 * timeBetweenActions divided by the game's terraform speed. Refresh only places the aim beam and
 * targets each frame.
 */
using UnityEngine;
using Mirror;
using FMODUnity;

[System.Serializable] // this flags it as type that can be serialized
public class TerrainManipulator_FillMode : TerrainManipulatorMode
{
    [SerializeField] private GameObject mainObj;
    [SerializeField] private GameObject aimBeam;
    [SerializeField] private GameObject gridAlignedAimTarget;
    [Space(10)]
    [SerializeField] private float timeBetweenActions = 0.6f;

    public override TerrainManipulator.Mode type { get { return TerrainManipulator.Mode.Fill; } } // Mode of the terrain manipulator that this mode corresponds to.
    
    public enum Shape
    {
        Sphere,
        Cube
    }

    /// <summary>
    /// Nothing in this class assigns it, so fills are sent as Cube.
    /// </summary>
    Shape _currentShape = Shape.Cube;
    public Shape currentShape { get { return _currentShape; } }

    /// <summary>
    /// This class only ever resets it to zero, so this mode reports no target voxels.
    /// </summary>
    private int _numTargetVoxels = 0;
    public override int numTargetVoxels { get { return _numTargetVoxels; } }

    private int currentSize { get { return currentDimensions.x; } }


    float startUsingTime = 0;
    protected bool isUsing = false;

    public override void OnStopUsing()
    {
        isUsing = false;
        _numTargetVoxels = 0;
    }

    public override void OnTurnOff()
    {
        // The whole main object is hidden here and shown again in OnTurnOn.
        mainObj.SetActive(false);
        aimTarget.gameObject.SetActive(false);
        gridAlignedAimTarget.gameObject.SetActive(false);

        _numTargetVoxels = 0;

        isUsing = false;
    }

    public override void OnTurnOn()
    {
        mainObj.SetActive(true);

        _numTargetVoxels = 0;
    }

    public override void OnUse(bool notFirstFrame, TerrainManipulator parentObj)
    {
        isUsing = true;
        
        // The first frame adds screen shake as well as rumble and starts the interval timer, so
        // the first fill waits a full interval.
        if (notFirstFrame == false)
        {
            InputHandler.ShakeController(0.4f, 0.4f, 0.25f);
            PerlinScreenShake.instance.AddTrauma(0.35f, true);
            startUsingTime = Time.time;
        }

        float actionProgress = WELVEREL_Utils.TimeElapsed(startUsingTime, timeBetweenActions / GameState.instance.terraformSpeed);
        if (InputHandler.instance.IsShaking() == false)
            InputHandler.ShakeController(actionProgress * 0.2f, actionProgress * 0.2f, 0.1f);

        if (actionProgress >= 1)
        {
            Vector3 centerPt;
            // Aim is recomputed only when an action fires: the raycast hit, or 15 units along the
            // ray on a miss, is used directly without voxel refinement.
            Ray ray = Player.instance.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
            RaycastHit hit;
            bool didHit = Physics.Raycast(ray, out hit, 15f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);

            Vector3 abovePt = ray.origin + ray.direction.normalized * 15f; ;
            if (didHit)
            {
                abovePt = hit.point;
            }

            // Odd sizes snap to a voxel through GetVoxel and FromVoxel, even sizes to the nearest
            // integer point, the same snapping Refresh uses for the grid target.
            if (currentSize % 2 == 1)
            {
                centerPt = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(abovePt));
            }
            else
            {
                centerPt = new Vector3Int(Mathf.RoundToInt(abovePt.x), Mathf.RoundToInt(abovePt.y), Mathf.RoundToInt(abovePt.z));
            }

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
                    centerPt = centerPt,
                    currentSize = currentSize,
                    shape = shape,
                    type = this.type,
                }
            };

            NetworkMessageRelay.instance.SendNetworkAction(newAction);

            // Heat depends on size alone through Sqr, not on how many voxels the fill changes.
            parentObj.UseHeat(WELVEREL_Utils.Sqr(currentSize));

            // Restarting the timer makes a held trigger fire again after another full interval.
            startUsingTime = Time.time;
        }
    }
    

    public override void Refresh(bool isUsing, bool isOn)
    {
        aimBeam.SetActive(isOn);
        aimTarget.gameObject.SetActive(isOn);
        gridAlignedAimTarget.SetActive(isOn);

        if (aimTarget.parent != null)
        {
            aimTarget.parent = null;
        }

        if (gridAlignedAimTarget.transform.parent != null)
        {
            gridAlignedAimTarget.transform.parent = null;
        }

        Ray ray = Player.instance.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit hit;
        bool didHit = Physics.Raycast(ray, out hit, 15f, Player.instance.builder.defaultMask, QueryTriggerInteraction.Ignore);
        
        Vector3 abovePt = ray.origin + ray.direction.normalized * 15f; ;
        if (didHit)
        {
            abovePt = hit.point;
        }
        
        // The raw aim point feeds the beam; the grid target gets the same snapping OnUse applies,
        // so the preview matches where the fill is sent.
        aimTarget.position = abovePt;

        if (currentSize % 2 == 1)
        {
            gridAlignedAimTarget.transform.position = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(abovePt));
        } else
        {
            gridAlignedAimTarget.transform.position = new Vector3Int(Mathf.RoundToInt(abovePt.x), Mathf.RoundToInt(abovePt.y), Mathf.RoundToInt(abovePt.z));
        }
        
        gridAlignedAimTarget.transform.localScale = ((float)(currentSize)) * Vector3.one;
        gridAlignedAimTarget.transform.rotation = Quaternion.identity;


        // Dividing the world distance by the parent's world y scale keeps the stretched beam
        // reaching the aim point under any parent scale.
        aimBeam.transform.localScale = new Vector3(aimBeam.transform.localScale.x, WELVEREL_Utils.Distance(aimBeam.transform.position, aimTarget.transform.position) / aimBeam.transform.parent.lossyScale.y, aimBeam.transform.localScale.z);
        aimBeam.transform.up = (aimTarget.transform.position - aimBeam.transform.position).normalized;
    }
}
