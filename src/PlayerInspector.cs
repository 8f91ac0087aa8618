/*
 * Each LateUpdate casts a ray from the player camera against collisionLayers and classifies what
 * it struck: a voxel point, a tagged frobbable, a research pedestal, a destructible or a
 * constructable machine. The results go into public hit fields that other code reads. It then
 * drives the inspector UI in a fixed priority order: a voxel in range, then the tractor beam's
 * target machine, then the pedestal, then destructible, scannable or frobbable objects within
 * interaction range, and otherwise it clears the UI. Each branch returns, so at most one outcome
 * is applied per frame. Nothing runs during flow transitions, while a menu is open, or while the
 * UI camera is inactive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Voxeland5;

public class PlayerInspector : MonoBehaviour
{
    [SerializeField]
    private Transform playerCamera;

    [SerializeField]
    private LayerMask collisionLayers;
    
    [Space(10)]
    [SerializeField] 
    private float voxelandMaxDistance = 5f;
    
    [SerializeField] 
    private float oreMaxDistance = 20f;

    [SerializeField] 
    private float glowMushroomMaxDistance = 8f;
    
    private InspectorUI ui => UIManager.instance.inspectorUI;
    
    [Space(10)]
    [Header("Scanner Specific")]
    [SerializeField]
    private ScannerInfo scannerInfo;
    
    /// <summary>
    /// The object handed to the UI. It can be redirected to a parent, such as the pedestal or the
    /// root machine, or nulled when the hit is not inspectable.
    /// </summary>
    private GameObject curInspected;

    private VoxelMaterial _voxelHit;
    public VoxelMaterial voxelHit => _voxelHit;

    private GenericMachineInstanceRef _machineHit = GenericMachineInstanceRef.INVALID_REFERENCE;
    public GenericMachineInstanceRef machineHit => _machineHit;
    
    private Vector3Int _voxCoord;
    private DestructibleData _destructibleHit;
    public DestructibleData destructibleHit => _destructibleHit;
    
    private ScannableData _scannableHit;
    public ScannableData scannableHit => _scannableHit; 
    
    private Frobbable frobbable;
    public Frobbable frobbableHit => frobbable;

    protected void LateUpdate()
    {
        // Returning early leaves both the UI and every hit field exactly as they were last frame.
        if (FlowManager.isTransitioning || UIManager.instance == null || UIManager.instance.anyMenuOpen || !Player.instance.uiCamera.gameObject.activeSelf)
            return;
        
        var foundVoxel = false;
        var isInspectingGlowShroom = false;
        var isInspectingPedestal = false;
        var foundDestructible = false;
        var foundFrobbable = false;
        var foundScannable = false;
        
        // Only these three fields are reset each frame. _voxelHit, _voxCoord and _destructibleHit
        // are overwritten only when a new one is found.
        _machineHit = GenericMachineInstanceRef.INVALID_REFERENCE;
        
        _scannableHit = null;
        
        frobbable = null;
        
        // The ray reaches up to 100 units. The shorter per-kind limits are applied later against
        // hit.distance.
        var hasHit = Physics.Raycast(playerCamera.position, playerCamera.forward, out var hit, 100f, collisionLayers);

        if (hasHit)
        {
            curInspected = hit.collider.gameObject;
            
            //Found VoxelPoint
            if (curInspected.layer == 0)
            {
                Voxeland vol = hit.collider.gameObject.GetComponentInParent<Voxeland>();
                
                if (vol != null)
                {
                    UnityEngine.RaycastHit camHit = Player.instance.fpcontroller.camHit;
                    Vector3 pos = Player.instance.cam.transform.position;
                    // The voxel lookup builds its own ray from the main camera toward the
                    // first-person controller's camHit point, rather than reusing the hit above.
                    // It fills _voxCoord as an out parameter.
                    VoxelMaterial vox = VoxelManager.instance.GetStruckVoxelPoint(new Ray(pos, (camHit.point-pos).normalized), out _voxCoord);

                    if (vol.data == null)
                    {
                        Debug.LogError("Hitting null voxeland");
                    }
                    
                    if (vox != null)
                    {
                        // A machine registered at that voxel cell wins: _machineHit is filled and
                        // the voxel is not reported as found.
                        if (!GridManager.instance.TryGetMachine(in _voxCoord, out _machineHit))
                        {
                            _voxelHit = vox;
                            foundVoxel = true;
                        }
                    }
                    
                    else
                    {
                        curInspected = null;
                    }
                }
                
                else if (curInspected.CompareTag("Frobbable"))
                {
                    frobbable = curInspected.GetComponent<Frobbable>();
                }
                
                else if (curInspected.GetComponentInParent<PedestalInteraction>() is PedestalInteraction interaction)
                {
                    isInspectingPedestal = true;
                    curInspected = interaction.gameObject;
                }
                
                //Found voxel but its not a voxel point
                else
                {
                    curInspected = null;
                }
            }
            
            
            else if (curInspected.layer == UsedLayers.PlayerIgnoredDestructible
                     || curInspected.layer == UsedLayers.Destructible)
            {
                // Classification happens in the shared frobbable block below. If there is no
                // Frobbable component, nothing is found for this hit.
                frobbable = curInspected.GetComponent<Frobbable>();                
            }
            
            else if (curInspected.layer == UsedLayers.Constructable)
            {
                //Try to find a machine reference directly
                _machineHit = WELVEREL_Utils.FindMachineRef(curInspected);
                
                if (!_machineHit.IsValid())
                {
                    // Falls back to the rootmost logistics object, and only an initialised one
                    // counts.
                    var machine = WELVEREL_Utils.FindRootmostMachineBasedLogisticsObject(curInspected.transform);
                    
                    if (machine != null && machine.HasInit)
                    {
                        _machineHit = machine.MyGenericInstRef;
                        curInspected = machine.gameObject;
                    }
                    else
                    {
                        curInspected = null;
                    }
                }
            }

            // This block handles frobbables reached either through the layer-0 tag or through the
            // destructible layers.
            if (frobbable != null && frobbable.streamData != null)
            {
                foundFrobbable = true;

                // A scannable needs scannable data, a hit within the equipped scanner's range, and
                // the scanner known in the tech tree. With a range of 10, a hit at 12 is not
                // scannable.
                if (frobbable.streamData.isScannable && frobbable.streamData.scannableData != null &&
                    hit.distance <= Player.instance.equipment.GetEquipment<Scanner>(scannerInfo).range && TechTreeState.instance.knownResources.Contains(scannerInfo))
                {
                    //Add scannable HUD
                    foundScannable = true;
                    _scannableHit = frobbable.streamData.scannableData;
                }
                
                if (frobbable.streamData.isDestructible && frobbable.streamData.destructibleData != null)
                {
                    foundDestructible = true;
                    _destructibleHit = frobbable.streamData.destructibleData;
                }
                
                // foundFrobbable stays true here, so the plain-frobbable UI can still appear even
                // though curInspected is cleared.
                if (!foundScannable && !foundDestructible)
                {
                    curInspected = null;
                }
            }

            
        }

        if (foundVoxel)
        {
            if (voxelHit != null && !voxelHit.hiddenFromInspector)
            {
                // Any one condition is enough: a pickaxe selected and within its maxRange, a
                // distance within voxelandMaxDistance (5 by default), or an ore voxel within
                // oreMaxDistance (20 by default). With no pickaxe, ore at 12 units is shown, while
                // non-ore at 12 units falls through to the checks below.
                if ((Player.instance.toolbar.selectedInfo is PickaxeInfo && hit.distance <= Player.instance.equipment.GetEquipment<Pickaxe>(Player.instance.toolbar.selectedInfo).maxRange) ||
                        hit.distance <= voxelandMaxDistance ||
                        (voxelHit.oreTypeUniqueId != -1 && hit.distance <= oreMaxDistance))
                {
                    ui.SetVoxelInspected(_voxCoord);   
                    return;
                }
            }
        }
        //Look at machine that is targeted by the tractor beam
        if (Player.instance.interaction.TargetMachineRef.IsValid())
        {
            ui.SetInspectingMachine(Player.instance.interaction.TargetMachineRef);
            return;   
        }
        
        if (isInspectingGlowShroom && hit.distance <= glowMushroomMaxDistance)
        {
            ui.SetDefaultInspected("Glow Tree", curInspected);
            return;
        }

        if (isInspectingPedestal && hit.distance <= Player.instance.interaction.interactionRange)
        {
            ui.SetDefaultInspected("Research Pedestal", curInspected);
            return;
        }
        
        // All three kinds share the interaction range gate.
        if ((foundDestructible || foundScannable || foundFrobbable) && hit.distance <= Player.instance.interaction.interactionRange)
        {
            // A destructible takes precedence over the plain frobbable panel. The scannable panel
            // is handled separately and can appear alongside either one.
            if (foundDestructible)
            {
                ui.SetDestructibleInspected(frobbableHit);
            }
            else if (foundFrobbable)
            {
                ui.SetFrobbableInspected();
            }

            if (foundScannable)
            {
                ui.SetScannableInspected(frobbableHit);
                return;
            }

            // Hides the scannable panel whenever the current object is not scannable, so a panel
            // from an earlier frame does not stay on screen.
            ui.HideScannableInspector();
            return;
        }
    
        
        ui.ClearInspected();
    }

    /// <summary>
    /// Because _voxelHit is not cleared each frame, this reports the last voxel found, together
    /// with its coordinate.
    /// </summary>
    public bool GetHitVoxelCoord(out Vector3Int hitVoxCoord)
    {
        hitVoxCoord = _voxCoord;
        return _voxelHit != null;
    }
}
