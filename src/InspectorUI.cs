/*
 * Drives the inspector panel that describes whatever the player is looking at: a machine, a voxel,
 * a destructible or scannable prop, or another frobbable. InspectorUI registers its canvas and
 * collects one panel per kind in Start. Each public Set... call then hides every panel, shows the
 * one that matches the target, writes the title and resizes the shared background. The inspecting
 * flag these calls set is read every frame by Update to show or hide the whole canvas. Machine
 * targets are dispatched on their type index, and most branches outline the inspected machine
 * while switching off the outline on the previous one. ThresherInspector and WaterWheelInspector
 * are two of those panels, and they fill resource rows or torque text from a live machine
 * instance.
 */
using System.Collections.Generic;
using PropStreaming;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel for a thresher. It has one input row for the schematic's first ingredient and a fixed set
/// of output rows. Each row shows the resource with its stock, the quantity per craft and a rate
/// per minute.
/// </summary>
public class ThresherInspector : InspectorItem
{

    public ResourceRow input;
    public ResourceRow[] output;

    public MachineStats machineStats;
    /// <summary>
    /// Serialized default width and height for the shared background. A value set in the Unity
    /// inspector replaces this default and is what inspectorSize returns.
    /// </summary>
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250,40);

    public override Vector2 inspectorSize => _inspectorSize;

    /// <summary>
    /// Refreshes every row from the thresher's last schematic. Rows with nothing to show are
    /// blanked rather than left alone, so values from an earlier schematic are not left on screen.
    /// </summary>
    public void Set(ThresherInstance thresher)
    {
        ref var inputInventory = ref thresher.GetInputInventory();
        ref var outputInventory = ref thresher.GetOutputInventory();

        var schematic = thresher.lastSchematic;
        
        // With no schematic there is nothing to describe. The input row and every output row are
        // blanked, and the method returns before any schematic field is read.
        if (schematic == null)
        {
            input.resource.Clear();
            input.count.SetTextIfChanged("");
            input.speed.SetTextIfChanged("");
            
            for (int i = 0; i < output.Length; i++)
            {
                output[i].resource.Clear();
                output[i].count.SetTextIfChanged("");
                output[i].speed.SetTextIfChanged("");
            }
            
            return;
        }

        // Only the schematic's first ingredient is displayed, paired with how much of it the input
        // inventory holds.
        input.resource.Set(schematic.ingTypes[0], inputInventory.GetResourceCount(schematic.ingTypes[0], false));
        // The {0:0} format rounds the quantity to a whole number, so 2.4 shows as [x2].
        input.count.SetLocFormatString("[x{0:0}]", schematic.runtimeIngQuantities[0]);
        // The rate is quantity times the thresher speed multiplier times the definition's crafting
        // efficiency, divided by the duration and then scaled by 60 for the per-minute label. For
        // example, 2 per craft with multiplier 1, efficiency 1.5 and duration 6 gives 2*1*1.5/6*60
        // = 30/min.
        input.speed.SetLocFormatString("{0:0}/min",
            schematic.runtimeIngQuantities[0]*ThresherInstance.thresherSpeedMultiplier * thresher._myDef.runtimeSettings.craftingEfficiency / schematic.duration*60);
        
        for (int i = 0; i < output.Length; i++)
        {
            // A schematic may yield fewer outputs than there are rows. The surplus rows are
            // blanked so counts from a previous schematic are not left behind.
            if (i >= schematic.outputTypes.Length)
            {
                output[i].resource.Clear();
                output[i].count.SetTextIfChanged("");
                output[i].speed.SetTextIfChanged("");
            }
            else
            {
                // Output row i pairs schematic output i with its current stock in the output
                // inventory. Its rate uses the same per-minute formula as the input row.
                output[i].resource.Set(schematic.outputTypes[i], outputInventory.GetResourceCount(schematic.outputTypes[i], false));
                output[i].count.SetLocFormatString("[x{0:0}]", schematic.outputQuantities[i]);
                output[i].speed.SetLocFormatString("{0:0}/min",
                    schematic.outputQuantities[i]*ThresherInstance.thresherSpeedMultiplier * thresher._myDef.runtimeSettings.craftingEfficiency / schematic.duration*60); 
            }
            
        }
    }
}

/// <summary>
/// Panel for a water wheel. Row 0 shows this wheel's own torque output and row 1 shows the
/// production and demand of the axle group it belongs to, so labels and values each need at least
/// two entries.
/// </summary>
public class WaterWheelInspector : InspectorItem
{
    public TextMeshProUGUI[] labels;
    public TextMeshProUGUI[] values;
    
    [SerializeField] private Vector2 _inspectorSize = new Vector2(300,40);
    public override Vector2 inspectorSize => _inspectorSize;

    public void Set(WaterWheelInstance wheel)
    {
        // The connection group supplies the group-wide torque totals used in row 1.
        var group = wheel.axleConnector.connectionGroup;
        
        labels[0].SetTextIfChanged("Torque generated".TranslateString() + ":");
        // Only the format pattern is translated. The torque figure is inserted afterwards, rounded
        // to whole newton-metres with a leading plus sign.
        values[0].SetTextIfChanged(string.Format("+{0:0} Nm".TranslateString(), wheel._myDef.runtimeSettings.torqueProduction));

        string colorStart = "";
        const string colorEnd = "</color>";
        
        // The text is red when the group produces less torque than it needs. Equal production and
        // demand counts as enough and shows green, so 80 against 100 is red and 100 against 100 is
        // green.
        if (group.torqueProduction < group.torqueDemand)
        {
            colorStart = "<color=#D30545>";
        }
        else
        {
            colorStart = "<color=#B9EA45>";
        }
        labels[1].SetTextIfChanged("System Torque".TranslateString() + ":");
        // The colour tags go in as arguments 2 and 3, outside the translated text. The translation
        // key therefore stays "{0:0} Nm / {1:0} Nm" without markup. For example, 120 and 90 render
        // as 120 Nm / 90 Nm inside the green tag.
        values[1].SetTextIfChanged(string.Format( "{2}" + "{0:0} Nm / {1:0} Nm".TranslateString() + "{3}", group.torqueProduction, group.torqueDemand, colorStart, colorEnd));
    }
}

/// <summary>
/// Owns the shared inspector canvas. Per-target methods fill and show one panel at a time, while
/// Update controls whether anything is visible at all.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class InspectorUI : MonoBehaviour
{
    [Header("Canvas")]
    [SerializeField] private Canvas myCanvas;
    [SerializeField] private RectTransform topLevelRect;
    
    /// <summary>
    /// One panel per inspectable kind. A panel is shown by setting its alpha to 1 while the others
    /// sit at alpha 0. scannableInspector reuses the default panel type.
    /// </summary>
    [SerializeField] private DefaultInspectorItem defaultInspector;
    [SerializeField] private ConveyorInspectorItem conveyorInspector;
    [SerializeField] private InserterInspectorItem inserterInspector;
    [SerializeField] private MonorailDepotInspector monorailDepotInspector;
    [SerializeField] private PlanterInspectorItem planterInspector;
    [SerializeField] private ChestInspectorItem chestInspector;
    [SerializeField] private DestructibleInspectorItem destructibleInspector;
    [SerializeField] private DefaultInspectorItem scannableInspector;
    [SerializeField] private DrillInspectorItem drillInspector;
    [SerializeField] private SmelterInspectorItem smelterInspector;
    [SerializeField] private BlastSmelterInspectorItem blastSmelterInspector;
    [SerializeField] private AssemblerInspectorItem assemblerInspector;
    [SerializeField] private GeneratorInspectorItem generatorInspector;
    [SerializeField] private ThresherInspector thresherInspector;
    [SerializeField] private SolarPanelInspector solarPanelInspector;
    [SerializeField] private AccumulatorInspector accumulatorInspector;
    [SerializeField] private ProductionTerminalInspectorItem researchStationInspector;
    [SerializeField] private MemoryTreeInspectorItem memorytreeInspector;
    [SerializeField] private WaterWheelInspector waterWheelInspector;

    [Header("Shared Elements")]
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private RectTransform background;

    [Header("Power and Fuel Info")]
    [SerializeField] private CanvasGroup powerAndFuelCG;
    
    [Space(10)]
    [SerializeField] private CanvasGroup powerCanvasGroup;
    [SerializeField] private TextMeshProUGUI powerStatus;
    [SerializeField] private Image powerFill;
    
    [Space(10)]
    [SerializeField] private CanvasGroup fuelCanvasGroup;
    [SerializeField] private InventoryResourceSlotUI fuelSlot;
    /// <summary>
    /// Out-of-fuel warning, which SetFuelStatus pulses while the machine has no fuel.
    /// </summary>
    [SerializeField] private CanvasGroup fuelOutCanvasGroup;
    
    private const float LOW_POWER_THRESHOLD = .25f;
    
    /// <summary>
    /// True while something is being inspected. Update combines it with menu and builder state to
    /// decide whether the canvas is visible.
    /// </summary>
    private bool inspecting;
    /// <summary>
    /// Cached from Player.instance in Start. SetVoxelInspected and SetFrobbableInspected read the
    /// current hit from it.
    /// </summary>
    private PlayerInspector inspector;
    /// <summary>
    /// Filled in Start with every panel reference. HideAllInspectors walks this list, so a panel
    /// missing from it keeps its alpha when the target changes.
    /// </summary>
    [Space(10)]
    private List<InspectorItem> inspectors = new List<InspectorItem>();
    
    
    /// <summary>
    /// The machine whose outline is currently on, or INVALID_REFERENCE when there is none.
    /// SetOutlineable and ClearOutlineable keep it in step with the outline state.
    /// </summary>
    private GenericMachineInstanceRef _lastOutlinedInstanceRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    public GenericMachineInstanceRef curMachineTarget = GenericMachineInstanceRef.INVALID_REFERENCE;


    /// <summary>
    /// Registers the canvas with UIManager and publishes this object as
    /// UIManager.instance.inspectorUI. It then starts fully transparent and click-through, fills
    /// the panel list and hides every panel. Player.instance must already exist here because its
    /// inspector is cached.
    /// </summary>
    void Start()
    {
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect);
        
        UIManager.instance.inspectorUI = this;

        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0;
        
        //Setup panels
        inspectors.Add(defaultInspector);
        inspectors.Add(conveyorInspector);
        inspectors.Add(inserterInspector);
        inspectors.Add(monorailDepotInspector);
        inspectors.Add(planterInspector);
        inspectors.Add(chestInspector);
        inspectors.Add(destructibleInspector);
        inspectors.Add(scannableInspector);
        inspectors.Add(drillInspector);
        inspectors.Add(blastSmelterInspector);
        inspectors.Add(smelterInspector);
        inspectors.Add(assemblerInspector);
        inspectors.Add(generatorInspector);
        inspectors.Add(thresherInspector);
        inspectors.Add(solarPanelInspector);
        inspectors.Add(accumulatorInspector);
        inspectors.Add(researchStationInspector);
        inspectors.Add(memorytreeInspector);
        inspectors.Add(waterWheelInspector);

        inspector = Player.instance.inspector;
        HideAllInspectors();
    }

    void Update()
    {
        // Without a player there is no inspection context, so the canvas stays hidden.
        if (Player.instance != null)
        {
            // The canvas shows only while something is inspected, no menu is open and the player
            // has no builder active. Otherwise it is transparent, although the panel contents stay
            // set.
            canvasGroup.alpha = (inspecting && !UIManager.instance.anyMenuOpen && !Player.instance.builder.HasBuilder) ? 1f : 0f;
        }
        else
        {
            canvasGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Outlines the inspected machine if it is currently streamed in, and turns off the outline on
    /// the previously outlined machine. If the new machine is not streamed in, any existing outline
    /// is cleared instead.
    /// </summary>
    private void SetOutlineable(in GenericMachineInstanceRef inspected)
    {
        if (inspected.GetStreamedMachineInstance(out var instance))
        {
            // The new outline goes on first. The old one is switched off only when it refers to a
            // different machine, so inspecting the same machine again leaves its outline on.
            instance.SetOutline(true);

            //Turn off old outlines
            if (!_lastOutlinedInstanceRef.Equals(inspected) && _lastOutlinedInstanceRef.IsValid() &&
                _lastOutlinedInstanceRef.GetStreamedMachineInstance(out var lastInstance))
            {
                lastInstance.SetOutline(false);
            }
            _lastOutlinedInstanceRef = inspected;
        }
        else
        {
            ClearOutlineable();
        }
    }
    
    /// <summary>
    /// Turns off the remembered outline if that machine is still streamed in. The reference is
    /// reset either way, so an outline on a machine that is not streamed in is dropped rather than
    /// retried later.
    /// </summary>
    private void ClearOutlineable()
    {
        if (_lastOutlinedInstanceRef.IsValid() && 
            _lastOutlinedInstanceRef.GetStreamedMachineInstance(out var instance))
        {
            instance.SetOutline(false);
        }
        _lastOutlinedInstanceRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    }

    private void HideAllInspectors()
    {
        // Sets every registered panel to alpha 0. The null checks cover an unset list and
        // unassigned panel fields.
        if (inspectors == null) return;
        
        foreach (var inspector in inspectors)
        {
            if (inspector != null) inspector.SetAlpha(0);
        }
    }

    /// <summary>
    /// Generic machine view for types without a dedicated panel. It uses the name from the builder
    /// info, hides the power and fuel area, and shows the default panel at the default size. An
    /// invalid reference clears the inspector instead.
    /// </summary>
    public void SetDefaultMachineInspected(in GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(in machineRef);
        this.inspecting = machineRef.IsValid();
        if (inspecting)
        {
            title.SetLocFormatString(machineRef.MyBuilderInfo.displayName);
            HidePowerStatus();
            HideFuelStatus();

            HideAllInspectors();
            defaultInspector.SetAlpha(1f);
            
            SetInspectorSize(defaultInspector.inspectorSize);
        }
        else
        {
            ClearInspected();
        }
    }
    
    /// <summary>
    /// Marked obsolete, so callers get a compiler warning. It inspects a plain GameObject by the
    /// given name with no outline, and treats a null GameObject as nothing inspected.
    /// </summary>
    [System.Obsolete]
    public void SetDefaultInspected(string name, GameObject inspected = null)
    {
        ClearOutlineable();

        this.inspecting = inspected != null;
        if (inspecting)
        {
            title.SetLocFormatString( name);
            HidePowerStatus();
            HideFuelStatus();
            
            HideAllInspectors();
            defaultInspector.SetAlpha(1f);
            
            SetInspectorSize(defaultInspector.inspectorSize);
        }
        else
        {
            ClearInspected();
        }
    }

    /// <summary>
    /// Shows the voxel material the player inspector currently hits. voxCoord is used only to look
    /// up mining progress on ore.
    /// </summary>
    public void SetVoxelInspected(Vector3Int voxCoord)
    {
        ClearOutlineable();
        
        var vmat = inspector.voxelHit;
        inspecting = vmat != null;
        if (inspecting)
        {
            // Non-ore voxels keep both values at 0, so isBroken is false and the default size is
            // used.
            var maxIntegrity = 0;
            var integrity = 0;
            if (vmat.isOre)
            {
                maxIntegrity = AppliedVoxelChanges.instance.OrePerVoxelIntegrity;
                integrity = PendingVoxelChanges.instance.GetCoordStatus(in voxCoord).integrity;
            }
            
            // Ore counts as broken once its integrity drops below the per-voxel maximum. With a
            // maximum of 10 and integrity 7 the health bar size is used; at 10 it is not.
            var isBroken = integrity < maxIntegrity;
            title.SetLocFormatStringFromHash(vmat.displayNameHash);
            // The health bar values are set before HideAllInspectors runs. That method only
            // changes alpha, so the values are still there when the panel is shown.
            destructibleInspector.SetHealthBar(isBroken,integrity,maxIntegrity);
            SetInspectorSize(isBroken ? destructibleInspector.inspectorSize : defaultInspector.inspectorSize);
            HidePowerStatus();
            
            HideAllInspectors();
            destructibleInspector.SetAlpha(1f);
        }
    }

    /// <summary>
    /// Entry point for machine targets. Power, fuel and all panels are hidden first, so each
    /// per-type method below only has to show its own panel. Types without a case fall back to the
    /// generic machine view.
    /// </summary>
    public void SetInspectingMachine(GenericMachineInstanceRef machineHit)
    {
        if (!machineHit.IsValid())
        {
            ClearInspected();
            return;
        }
        
        inspecting = true;
        HidePowerStatus();
        HideFuelStatus();

        HideAllInspectors();
        switch (machineHit._typeIndex)
        {
            case MachineTypeEnum.Accumulator:
                SetAccumulatorInspected(machineHit);
                break;
            case MachineTypeEnum.Assembler:
                SetAssemblerInspector(machineHit);
                break;
            case MachineTypeEnum.Chest:
                SetChestInspected(machineHit);
                break;
            case MachineTypeEnum.Conveyor:
                SetConveyorInspected(machineHit);
                break;
            case MachineTypeEnum.Drill:
                SetMiningInspected(machineHit);
                break;
            case MachineTypeEnum.Inserter:
                SetInserterInspected(machineHit);
                break;
            case MachineTypeEnum.TransitDepot:
                SetMonorailDepotInspected(machineHit);
                break;
            case MachineTypeEnum.Planter:
                SetPlanterInspector(machineHit);
                break;
            case MachineTypeEnum.PowerGenerator:
                SetGeneratorInspected(machineHit);
                break;
            case MachineTypeEnum.ProductionTerminal:
                SetProductionTerminalInspected(machineHit);
                break;
            case MachineTypeEnum.BlastSmelter:
                SetBlastSmelterInspected(machineHit);
                break;
            case MachineTypeEnum.Smelter:
                SetSmelterInspected(machineHit);
                break;
            case MachineTypeEnum.SolarPanel:
                SetSolarPanelInspected(machineHit);
                break;
            case MachineTypeEnum.Thresher:
                SetThresherInspected(machineHit);
                break;
            case MachineTypeEnum.MemoryTree:
                SetMemoryTreeInspected(machineHit);
                break;
            case MachineTypeEnum.WaterWheel:
                SetWaterWheelInspected(machineHit);
                break;
            case MachineTypeEnum.Nexus:
                SetNexusInspected(machineHit);
                break;
            default:
                SetDefaultMachineInspected(machineHit);
                break;
        }
    }

    /// <summary>
    /// Most per-type methods follow the same order: outline the machine, fetch the typed instance
    /// from the generic reference, set the title, fill the panel, size the background and show the
    /// panel. Get is called with the type that matches the case the dispatcher chose.
    /// </summary>
    private void SetAccumulatorInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        ref var instance = ref machineRef.Get<AccumulatorInstance>();

        title.SetLocFormatString( instance._myDef.displayName);

        accumulatorInspector.machineStats.SetAccumulatorStats(instance);

        SetInspectorSize(accumulatorInspector.inspectorSize);
        accumulatorInspector.SetAlpha(1);
    }

    private void SetConveyorInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        
        ref var instance = ref machineRef.Get<ConveyorInstance>();
        title.SetLocFormatString(instance._myDef.displayName);

        // sortedResIds holds each resource type on the belt once, in first-seen order. resCount
        // holds how many items of that type are on the belt.
        List<int> sortedResIds = new List<int>();
        Dictionary<int, int> resCount = new Dictionary<int, int>();
        for (int i = 0; i < instance.curResCount; i++)
        {
            ResTransportData resInfo = instance.curResPositions[i];
            // Type 0 is skipped and not counted.
            if (resInfo.resType != 0)
            {
                if (resCount.ContainsKey(resInfo.resType))
                {
                    resCount[resInfo.resType]++;
                }
                else
                {
                    resCount[resInfo.resType] = 1;
                    sortedResIds.Add(resInfo.resType);
                }
            }
        }

        // Types are sorted by ascending count, so the least common type fills the first row:
        // counts {7:3, 9:1} give rows 9 then 7. List.Sort is not stable, so types with equal
        // counts may come out in either order.
        sortedResIds.Sort((a, b) => resCount[a].CompareTo(resCount[b]));
        // Rows past the number of distinct types are blanked. Types beyond the number of rows are
        // not shown.
        for (int i = 0; i < conveyorInspector.items.Length; i++)
        {
            if (i >= sortedResIds.Count)
            {
                conveyorInspector.items[i].Clear();
                conveyorInspector.itemNames[i].text = "";
            }
            else
            {
                ResourceInfo resInfo = SaveState.GetResInfoFromId(sortedResIds[i]);
                conveyorInspector.items[i].Set(resInfo, resCount[sortedResIds[i]]);
                conveyorInspector.itemNames[i].text = $"[{resInfo.displayName.TranslateString()}]";
            }
        }
        
        conveyorInspector.machineStats.SetConveyorStats(instance);

        SetInspectorSize(conveyorInspector.inspectorSize);
        conveyorInspector.SetAlpha(1);
    }

    private void SetInserterInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);

        ref var instance = ref machineRef.Get<InserterInstance>();
        title.SetLocFormatString(instance._myDef.displayName);

        int heldType = instance.currentHeldResType;

        int heldCount = instance.currentHeldStackCount;

        // -1 means nothing is held. The inserter's filter type is shown instead, with a count of
        // 0.
        if (heldType == -1)
        {
            heldType = instance.filterType;
            heldCount = 0;
        }

        inserterInspector.transporting.Set(SaveState.GetResInfoFromId(heldType), heldCount);

        inserterInspector.Set(instance);

        SetInspectorSize(inserterInspector.inspectorSize);
        inserterInspector.SetAlpha(1);
    }

    private void SetMonorailDepotInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        
        ref var instance = ref machineRef.Get<TransitDepotInstance>();
        title.SetLocFormatString(instance._myDef.displayName);

        monorailDepotInspector.Set(instance.GetOutputInventory(), instance.GetInputInventory(), instance);

        SetInspectorSize(monorailDepotInspector.inspectorSize);
        monorailDepotInspector.SetAlpha(1);
    }

    private void SetChestInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        
        ref var chestInstance = ref machineRef.Get<ChestInstance>();
        title.SetLocFormatString( chestInstance._myDef.displayName);
        
        // Only inventory 0 of the chest is summarised.
        Inventory inv = chestInstance.GetInventory(0);
        
        // Only the first numSlots slots are filled. Slots past topItems.Count get empty stacks, so
        // two resources in a four-slot panel leave slots 2 and 3 empty.
        var topItems = inv.GetTopResources(chestInspector.numSlots);
        for (int i = 0; i < chestInspector.numSlots; i++)
        {
            if(i < topItems.Count)
                chestInspector.SetSlot(i,topItems[i]);
            else
                chestInspector.SetSlot(i,ResourceStack.CreateEmptyStack());
        }
        
        SetInspectorSize(chestInspector.inspectorSize);
        chestInspector.SetAlpha(1);
    }

    private void SetMiningInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        ref var miningInstance = ref machineRef.Get<DrillInstance>();
        title.SetLocFormatString( miningInstance._myDef.displayName);

        drillInspector.SetInspector(miningInstance);
        drillInspector.machineStats.SetDrillStats(miningInstance);
        
        // The background grows with the drill's optional sections: 10 wider and 35 taller for
        // power, and 25 taller for explosives. A drill with both adds (10, 60) to the panel's base
        // size.
        var size = drillInspector.inspectorSize;
        if (miningInstance.powerInfo.usesPowerSystem)
        {
            size += new Vector2(10, 35f);
        }

        if (miningInstance.myDef.usesExplosives)
        {
            size += new Vector2(0,25);
        }
        
        SetInspectorSize(size);
        drillInspector.SetAlpha(1);
    }

    private void SetSmelterInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        
        ref var instance = ref machineRef.Get<SmelterInstance>();
        title.SetLocFormatString(instance.myDef.displayName);
        smelterInspector.Set(instance);
        SetInspectorSize(smelterInspector.inspectorSize);
        smelterInspector.SetAlpha(1);
    }
    
    private void SetBlastSmelterInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);

        ref var instance = ref machineRef.Get<BlastSmelterInstance>();
        
        title.SetLocFormatString( instance.myDef.displayName);

        blastSmelterInspector.Set(instance);

        SetInspectorSize(blastSmelterInspector.inspectorSize); 

        blastSmelterInspector.SetAlpha(1);
    }

    private void SetAssemblerInspector(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        
        ref var instance = ref machineRef.Get<AssemblerInstance>();
        
        title.SetLocFormatString(instance.myDef.displayName);

        assemblerInspector.Set(instance);
        assemblerInspector.machineStats.SetAssemblerStats(instance);
        assemblerInspector.SetAlpha(1);
        SetInspectorSize(assemblerInspector.inspectorSize);
    }

    private void SetPlanterInspector(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        ref var instance = ref machineRef.Get<PlanterInstance>();

        title.SetLocFormatString(instance._myDef.displayName);

        planterInspector.UpdateSlots(ref instance);
        SetInspectorSize(planterInspector.inspectorSize);
        planterInspector.machineStats.SetPlanterStats(instance);

        planterInspector.SetAlpha(1);
    }

    private void SetGeneratorInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        ref var instance = ref machineRef.Get<PowerGeneratorInstance>();

        title.SetLocFormatString(instance._myDef.displayName);
        generatorInspector.Set(instance);

        SetInspectorSize(generatorInspector.inspectorSize);

        generatorInspector.SetAlpha(1);
    }

    private void SetThresherInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        
        ref var instance = ref machineRef.Get<ThresherInstance>();
        title.SetLocFormatString( instance._myDef.displayName);

        thresherInspector.Set(instance);
        thresherInspector.machineStats.SetThresherStats(instance);

        SetInspectorSize(thresherInspector.inspectorSize);

        thresherInspector.SetAlpha(1);
    }

    /// <summary>
    /// Memory trees and water wheels are not outlined. Any existing outline is cleared instead, and
    /// the instance is read without ref.
    /// </summary>
    private void SetMemoryTreeInspected(GenericMachineInstanceRef machineRef)
    {
        var instance = machineRef.Get<MemoryTreeInstance>();
        ClearOutlineable();
        
        title.SetLocFormatString( instance._myDef.displayName);

        memorytreeInspector.Set(instance);
        memorytreeInspector.machineStats.SetMemoryTreeStats(instance);

        memorytreeInspector.SetAlpha(1);
        SetInspectorSize(memorytreeInspector.inspectorSize);
    }
    
    /// <summary>
    /// Same no-outline pattern as the memory tree. The panel reads torque figures from the wheel
    /// and its axle group.
    /// </summary>
    private void SetWaterWheelInspected(GenericMachineInstanceRef machineRef)
    {
        var instance = machineRef.Get<WaterWheelInstance>();
        ClearOutlineable();
        
        title.SetLocFormatString( instance._myDef.displayName);

        waterWheelInspector.Set(instance);

        waterWheelInspector.SetAlpha(1);
        SetInspectorSize(waterWheelInspector.inspectorSize);
    }
    
    /// <summary>
    /// Nexus targets use the generic machine view.
    /// </summary>
    private void SetNexusInspected(GenericMachineInstanceRef machineRef)
    {
        var instance = machineRef.Get<NexusInstance>();
        SetDefaultMachineInspected(machineRef);
    }

    private void SetSolarPanelInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        
        ref var instance = ref machineRef.Get<SolarPanelInstance>();
        title.SetLocFormatString(instance._myDef.displayName);

        // The first argument tells the panel whether the solar panel has a nearest entity. The
        // power figures are the current and maximum values from its power info.
        solarPanelInspector.Set(instance.nearestEntity != null, 
            instance.powerInfo.curPowerConsumption,
            instance.powerInfo.maxPowerConsumption);
        
        SetInspectorSize(solarPanelInspector.inspectorSize);

        solarPanelInspector.SetAlpha(1);
    }

    private void SetProductionTerminalInspected(GenericMachineInstanceRef machineRef)
    {
        SetOutlineable(machineRef);
        ref var instance = ref machineRef.Get<ProductionTerminalInstance>();

        // The title is a format string, and the terminal config's display name is translated
        // before it is inserted.
        title.SetLocFormatString("Production Terminal {0}", instance.myConfig.displayName.TranslateString());
        researchStationInspector.Set(instance.beenDiscovered, null);
        SetInspectorSize(researchStationInspector.inspectorSize);

        researchStationInspector.SetAlpha(1);
    }


    /// <summary>
    /// Shows health for a destructible prop. Every guard must pass, including getting a state from
    /// PropManager. Otherwise inspecting is switched back off through ClearInspected.
    /// </summary>
    public void SetDestructibleInspected(Frobbable frob)
    {
        ClearOutlineable();
        inspecting = true;
        if (frob != null && 
        frob.streamData != null && 
        frob.streamData.isDestructible && 
        frob.streamData.destructibleData != null && 
        PropStreaming.PropManager.instance.GetPropState(frob.lookup, out var propState))
        {
            // Any difference from the starting health counts as broken. A prop at 40 of 100 gets
            // the health bar size, while one at 100 uses the default size.
            var isBroken = propState.currentHealth != frob.streamData.destructibleData.startHealth;
            title.SetLocFormatString( frob.streamData.displayName);
            destructibleInspector.SetHealthBar(isBroken,propState.currentHealth, 
                frob.streamData.destructibleData.startHealth);
            SetInspectorSize(isBroken ? destructibleInspector.inspectorSize : defaultInspector.inspectorSize);
            HideFuelStatus();
            HidePowerStatus();
            HideAllInspectors();
            destructibleInspector.SetAlpha(1f);
        }
        else
        {
            ClearInspected();
            return;
        }
    }

    /// <summary>
    /// The scannable panel becomes visible only for props not yet scanned. For a prop already
    /// scanned, the title and size still update but the panel stays at alpha 0.
    /// </summary>
    public void SetScannableInspected(Frobbable frob)
    {
        ClearOutlineable();
        inspecting = true;
        if (frob != null &&
            frob.streamData != null &&
            frob.streamData.isScannable &&
            frob.streamData.scannableData != null &&
            PropStreaming.PropManager.instance.GetPropState(frob.lookup, out var propState))
        {
            title.SetLocFormatString( frob.streamData.displayName);
            SetInspectorSize(scannableInspector.inspectorSize);
            HideFuelStatus();
            HidePowerStatus();
            HideAllInspectors();
            var alreadyScanned = frob.streamData.scannableData.IsAlreadyScanned(frob.lookup);
            scannableInspector.SetAlpha(alreadyScanned?0f:1f);
        }
    }

    /// <summary>
    /// Hides only the scannable panel's own group, leaving the title and the other panels as they
    /// are.
    /// </summary>
    public void HideScannableInspector()
    {
        this.scannableInspector.canvasGroup.ToggleAlpha(false);
    }


     /// <summary>
     /// Generic view for whatever frobbable the player inspector hits, titled with its stream data
     /// name. A null hit only turns inspecting off.
     /// </summary>
     public void SetFrobbableInspected()
    {
        var frob = inspector.frobbableHit;
        inspecting = frob != null;

        if (inspecting)
        {
            title.SetLocFormatString( inspector.frobbableHit.streamData.displayName);
            HideFuelStatus();
            HidePowerStatus();
            HideAllInspectors();
            SetInspectorSize(defaultInspector.inspectorSize);
            defaultInspector.SetAlpha(1f);
        }
    }

    /// <summary>
    /// Turning inspecting off makes Update hide the canvas on its next run. Panels are hidden and
    /// the outline removed straight away.
    /// </summary>
    public void ClearInspected()
    {
        inspecting = false;
        HideAllInspectors();
        ClearOutlineable();
    }

    /// <summary>
    /// Only the shared background is resized; the panels themselves are not touched.
    /// </summary>
    void SetInspectorSize(Vector2 size)
    {
        background.sizeDelta = size;
    }

    /// <summary>
    /// Shows the fuel slot in place of the power bar, and an empty stack clears the slot. Without
    /// fuel, the warning alpha follows Mathf.PingPong(Time.time, 1), rising from 0 to 1 and back
    /// every two seconds. The pulse only animates if this method is called each frame.
    /// </summary>
    void SetFuelStatus(bool hasFuel, in ResourceStack fuel)
    {
        if (fuel.isEmpty)
        {
            fuelSlot.Set(null);
        }
        else
        {
            fuelSlot.Set(fuel.info, fuel.count);
        }

        if (hasFuel)
        {
            fuelOutCanvasGroup.ToggleAlpha(false);
        }
        else
        {
            fuelOutCanvasGroup.alpha = Mathf.PingPong(Time.time, 1.0f);
        }

        powerAndFuelCG.ToggleAlpha(true);
        fuelCanvasGroup.ToggleAlpha(true);
        powerCanvasGroup.ToggleAlpha(false);
    }

    /// <summary>
    /// Shows the power bar in place of the fuel area. satisfaction goes straight into fillAmount,
    /// which Unity clamps to 0 to 1, so 0.5 fills half the bar.
    /// </summary>
    void SetPowerStatus(bool hasPower, float satisfaction)
    {
        HideFuelStatus();
        powerFill.fillAmount = satisfaction;
        powerStatus.SetLocFormatString(hasPower ? "Power Status: Connected" : "Power Status: Disconnected");
        
        powerAndFuelCG.ToggleAlpha(true);
        powerCanvasGroup.ToggleAlpha(true);
        fuelCanvasGroup.ToggleAlpha(false);
        fuelOutCanvasGroup.ToggleAlpha(false);
    }

    /// <summary>
    /// Hides only the outer power and fuel group. The inner groups keep their alpha until the next
    /// SetPowerStatus or SetFuelStatus call.
    /// </summary>
    void HidePowerStatus()
    {
        powerAndFuelCG.ToggleAlpha(false);
    }

    /// <summary>
    /// Hides only the fuel group. SetPowerStatus calls it first so the fuel slot does not show next
    /// to the power bar.
    /// </summary>
    void HideFuelStatus()
    {
        fuelCanvasGroup.ToggleAlpha(false);
    }
}
