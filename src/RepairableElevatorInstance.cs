/*
 * Holds the saved state of an elevator that is repaired in stages, one door configuration per
 * stage, each asking for resources in the input inventory and energy from the high-voltage
 * accumulators. interactionState runs from negative (undiscovered), through each configuration
 * index, up to the configuration count, which means fully activated. MarkAsDiscovered opens stage
 * 0, SimUpdate samples accumulator energy, CheckForRequiredResources tests the pending stage, and
 * ProcessUpgrade pays its cost and advances. Every state change ends in
 * RefreshResourceRequirements, which rebuilds the requirement entries and the input slot sizes.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

//Class key: This is the actual machine instance that gets saved. Contains all data needed to simulate / create this machine. DOES NOT contain any references to Unity scene objects.
[Serializable]
public struct RepairableElevatorInstance : IMachineInstance<RepairableElevatorInstance, RepairableElevatorDefinition>, IMachineInstance<RepairableElevatorInstance>, IUntypedMachineInstance
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    
    //CommonMachineInstanceInfo FIELDS
    public RepairableElevatorDefinition _myDef;
    //OTHER FIELDS
    //When upgrading from other machines to this one, please do not remove the old fields, instead OBSOLETE them below.

    public GatedDoorConfiguration[] myConfigs;
    /// <summary>
    /// First entry of myConfigs, set only by SetConfigList; its quest markers are the ones fired on
    /// discovery and on every stage completion.
    /// </summary>
    public GatedDoorConfiguration myConfig;
    /// <summary>
    /// Stage index. Negative before discovery; 0 to myConfigs.Length-1 while a stage is pending;
    /// myConfigs.Length once all stages are done. With three configurations, states 0–2 are pending
    /// and 3 means activated.
    /// </summary>
    public int interactionState;
    /// <summary>
    /// Peak accumulator energy seen by SimUpdate since the last refresh, which resets it to zero.
    /// </summary>
    public float mostEnergyAvailable;
    /// <summary>
    /// Count of requirement entries written on every refresh, so resourcesRequired must hold at
    /// least this many.
    /// </summary>
    public const int MAX_RES_TYPES = 7;
    /// <summary>
    /// Energy cost of the pending stage, zero when no stage is pending; SimUpdate polls only while
    /// this is positive.
    /// </summary>
    public float targetEnergyRequirement;
    public ProductionTerminalDefinition.ResourceRequirementData[] resourcesRequired;
    /// <summary>
    /// Last accumulator reading; it must reach targetEnergyRequirement before
    /// CheckForRequiredResources passes.
    /// </summary>
    public float curEnergyAvailable;
    //VTABLE Getters: These functions are required to make looking up the function for different machines fast.

    public RepairableElevatorDefinition myDef
    {
        get => _myDef;
        set => _myDef = value;
    }
    /// <summary>
    /// Resolved through the definition, so _myDef must be set before curEfficiency or any other
    /// function-container call.
    /// </summary>
    public FunctionContainerForMachineInstance<RepairableElevatorInstance> funcStruct => _myDef.funcContainer;

    //INTERFACE FUNCTIONS
    
    public ref CommonMachineInfo GetCommonInfoRef(ref RepairableElevatorInstance inst) => ref inst.commonInfo;
    public ref GridInfo GetGridInfoRef(ref RepairableElevatorInstance inst) => ref inst.gridInfo;
    public ref PowerInfo GetPowerInfoRef(ref RepairableElevatorInstance inst) => ref inst.powerInfo;
    
    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }

    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }
    
    public int numInventories => commonInfo.inventories.Length;
    public float curEfficiency{get => funcStruct.getCurEfficiency(ref this);}

    //FUNCTIONS
    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    public bool beenActivated => interactionState >= myConfigs.Length;
    public bool beenInteractedWith => interactionState >= 0;

    /// <summary>
    /// Each tick while the stage needs energy, reads the accumulator energy of this machine's
    /// high-voltage network, keeping the latest value and the peak.
    /// </summary>
    public void SimUpdate(float dt)
    {
        if(targetEnergyRequirement > 0.0f)
        {
            curEnergyAvailable = PowerState.instance.GetAccumulatorEnergyAvailableForHighVoltageNetwork(powerInfo.hvNetwork);
            if(curEnergyAvailable > mostEnergyAvailable)
                mostEnergyAvailable = curEnergyAvailable;
        }
    }
    
    /// <summary>
    /// Copies the shared basics and stage fields, then rebuilds configs through SetConfigList. That
    /// call ends in RefreshResourceRequirements, so the copied energy readings are reset to zero
    /// and the requirements are recomputed.
    /// </summary>
    public void CopyFrom(in RepairableElevatorInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);
        
        myConfig = src.myConfig;
        interactionState = src.interactionState;
        mostEnergyAvailable = src.mostEnergyAvailable;
        targetEnergyRequirement = src.targetEnergyRequirement;
        WELVEREL_Utils.CopySimpleStructArray(ref resourcesRequired, src.resourcesRequired);
        curEnergyAvailable = src.curEnergyAvailable;
        
        SetConfigList(src.myConfigs);
    }

    /// <summary>
    /// Input is always inventories[0], so at least one inventory must exist; its slot i pairs with
    /// requirement entry i.
    /// </summary>
    public ref Inventory GetInputInventory() => ref commonInfo.inventories[0];
    
    /// <summary>
    /// Reallocates myConfigs only when the count changes. From the first differing entry onward,
    /// the flag stays set, so that entry and every later one is copied, given its index as
    /// repairLevel, and registered in the gate lookup under its uniqueId as a reference to this
    /// machine.
    /// </summary>
    public void SetConfigList(GatedDoorConfiguration[] configs)
    {
        bool refreshIsRequired = (myConfigs == null || configs.Length != myConfigs.Length);
        if (refreshIsRequired)
            myConfigs = new GatedDoorConfiguration[configs.Length];
        for (int a = 0; a < configs.Length; a++)
        {
            refreshIsRequired = refreshIsRequired || configs[a] != myConfigs[a];
            if (refreshIsRequired)
            {
                // Writes into the caller's entry, so the passed configuration itself carries its
                // stage index.
                configs[a].repairLevel = a;
                myConfigs[a] = configs[a];
                GameState.instance.resourceGateLookupByConfigType[configs[a].uniqueId] = this.CreateGenericRef();
                if (a == 0)
                    myConfig = myConfigs[0];
            }
        }

        //Since this is called whenever something changes is should be safe to just do this here.
        RefreshResourceRequirements();
    }

    /// <summary>
    /// Outside 0..myConfigs.Length-1 (undiscovered or finished), no config is passed, which clears
    /// every requirement and slot size. Both energy readings are zeroed so a reading taken for the
    /// previous stage does not carry over.
    /// </summary>
    public void RefreshResourceRequirements()
    {
        mostEnergyAvailable = 0.0f;
        curEnergyAvailable = 0.0f;
        bool isValid = interactionState >=0 && myConfigs != null && interactionState < myConfigs.Length;
        GatedDoorConfiguration config = isValid ? myConfigs[interactionState] : null;
        SetResourceRequirements(ref resourcesRequired, ref targetEnergyRequirement, ref GetInputInventory(), config, isValid);
    }

    /// <summary>
    /// Works only from its parameters; optional game-mode settings scale the energy and the
    /// quantities.
    /// </summary>
    public static void SetResourceRequirements(ref ProductionTerminalDefinition.ResourceRequirementData[] resourcesRequired, ref float targetEnergyRequirement, ref Inventory inv,  GatedDoorConfiguration config, bool isValid, EGameModeSettingType resourceQuantityMultiplierSetting = EGameModeSettingType.None, EGameModeSettingType energyMultiplierSetting = EGameModeSettingType.None)
    {
        // Config energy is multiplied by 1000 (2.5 becomes 2500), then optionally by the energy
        // setting's percentage value.
        targetEnergyRequirement = isValid ? config.energyReqInMJ * 1000.0f : 0.0f;
        if(energyMultiplierSetting != EGameModeSettingType.None)
            targetEnergyRequirement *= GameState.instance.gameModeSettings.GetPercentageValue(energyMultiplierSetting);
        
        float resourceQuantFactor = 1.0f;
        if (resourceQuantityMultiplierSetting != EGameModeSettingType.None)
            resourceQuantFactor *= GameState.instance.gameModeSettings.GetPercentageValue(resourceQuantityMultiplierSetting);
        
        // All seven entries are rewritten: those within the config's type list get its type and
        // quantity, the rest are cleared.
        for (int a = 0; a < MAX_RES_TYPES; a++)
        {
            if (isValid && a < config.reqTypes.Length)
            {
                try
                {
                    resourcesRequired[a].resType = config.reqTypes[a];
                    // Rounds up after scaling, e.g. 5 at factor 1.5 gives 7.5 and becomes 8, so
                    // any positive product still needs at least one.
                    resourcesRequired[a].quantity = WELVEREL_Utils.CeilToInt(config.reqQuantities[a] * resourceQuantFactor);
                    
                    // The slot's custom stack size follows its requirement; indices beyond the
                    // inventory's slot count are skipped.
                    if(inv.numSlots > a)
                        inv.SetCustomStackSizeForSlot(a, resourcesRequired[a].quantity);
                }
                catch (Exception e)
                {
                    // A failing entry, such as reqQuantities being shorter than reqTypes, is
                    // logged with the config as context, and the loop goes on.
                    Debug.LogException(e);
                    Debug.LogError($"Error with index {a} of {config} with {resourcesRequired.Length}", config);
                }
            }
            else
            {
                // Cleared entries have a null type and zero quantity; the other methods
                // dereference resType only when quantity is positive.
                resourcesRequired[a].resType = null;
                resourcesRequired[a].quantity = 0;
                
                if(inv.numSlots > a)
                    inv.SetCustomStackSizeForSlot(a, 0);
            }
        }
    }

    /// <summary>
    /// Passes only if a stage is pending, there is a stack for every requirement entry, the last
    /// energy reading covers the target, and each positive requirement is met in its matching slot.
    /// </summary>
    public bool CheckForRequiredResources()
    {
        if (beenActivated)
        {
            return false;
        }
        
        ref Inventory inv = ref GetInputInventory();
        ref ResourceStack[] stacks = ref inv.myStacks;
        if (stacks.Length < resourcesRequired.Length)
        {
            return false;
        }

        // The negated comparison also fails on a NaN reading.
        if (!(curEnergyAvailable >= targetEnergyRequirement))
        {
            return false;
        }
        
        bool hasResources = true;
        for (int a = 0; a < resourcesRequired.Length; a++)
        {
            // Zero-quantity entries are skipped, so unused slots never block activation.
            if (resourcesRequired[a].quantity > 0)
                hasResources = hasResources && stacks[a].count >= resourcesRequired[a].quantity;
        }

        return hasResources;
    }

    /// <summary>
    /// An out-of-range index, or any negative id, gives both counts as zero; a missing stack counts
    /// as zero.
    /// </summary>
    public void GetCurCount(int index, out int resId, out int curCount, out int requiredCount)
    {
        if (index < 0 || index >= resourcesRequired.Length)
        {
            resId = -1;
        }
        else
        {
            resId = SaveState.GetIdForResInfo(resourcesRequired[index].resType);
        }

        if (resId < 0)
        {
            curCount = 0;
            requiredCount = 0;
        }
        else
        {
            requiredCount = resourcesRequired[index].quantity;

            ref ResourceStack[] stacks = ref GetInputInventory().myStacks;
            curCount = stacks.Length > index ? stacks[index].count : 0;
        }
    }
    
    /// <summary>
    /// Acts once: it moves an undiscovered elevator to stage 0, loads its requirements, and fires
    /// the first configuration's interaction marker if one is set.
    /// </summary>
    public void MarkAsDiscovered()
    {
        if (!beenInteractedWith)
        {
            interactionState = 0;
            mostEnergyAvailable = 0.0f;
            curEnergyAvailable = 0.0f;
            RefreshResourceRequirements();
            if (!string.IsNullOrEmpty(myConfig.interactionQuestMarker))
                PlayerQuestSystem.instance.TriggerQuestDrivenInteraction(myConfig.interactionQuestMarker);
        }
    }

    /// <summary>
    /// The next state is startingState+1, whatever interactionState currently holds. With
    /// consumeResources false, nothing is taken from the inventory or the network.
    /// </summary>
    public void ProcessUpgrade(int startingState, bool consumeResources = true)
    {
        ref Inventory inv = ref GetInputInventory();
        for (int i = 0; consumeResources && i < resourcesRequired.Length; i++)
        {
            if (resourcesRequired[i].quantity > 0)
            {
                inv.TryRemoveResources(resourcesRequired[i].resType.uniqueId, resourcesRequired[i].quantity);
            }
        }

        if (consumeResources && targetEnergyRequirement > 0.0f)
            PowerState.instance.DrawAccumulatorPowerForHighVoltageNetwork(powerInfo.hvNetwork, targetEnergyRequirement);

        // Stepping past the last index makes beenActivated true, and the refresh then clears all
        // requirements.
        interactionState = startingState + 1;
        mostEnergyAvailable = 0.0f;
        curEnergyAvailable = 0.0f;
        RefreshResourceRequirements();

        // The marker comes from myConfig, the first configuration, whichever stage finished.
        if (!string.IsNullOrEmpty(myConfig.completionQuestMarker))
            PlayerQuestSystem.instance.TriggerQuestDrivenInteraction(myConfig.completionQuestMarker);
    }

    /// <summary>
    /// Static wrapper that takes the instance by ref and forwards to the private check.
    /// </summary>
    public static bool ValidateAddResources(ref RepairableElevatorInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    }
    
    private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        slotNum = -1;
        // Refuses when no stage is pending, the id is negative, or the inventory is not 0.
        if (interactionState < 0 || interactionState >= myConfigs.Length)
        {
            return false;
        }

        if (resId < 0 ||
            beenActivated ||
            inventoryIndex != 0)
        {
            return false;
        }
        
        for(int a = 0; a < resourcesRequired.Length; a++)
        {
            // Matches the first entry with a positive quantity of this resource; the quantity test
            // also keeps cleared entries from being dereferenced.
            if (resourcesRequired[a].quantity > 0 && resourcesRequired[a].resType.uniqueId == resId)
            {
                slotNum = a;
                // Transfers and inserter compatibility checks accept a matching slot even when it
                // is full; other types need room.
                if (validationType == AddResourceValidationType.InventoryTransfer || 
                    validationType == AddResourceValidationType.InserterResTypeCompatibility)
                    return true;
                return !GetInputInventory().myStacks[a].isFull;
            }
        }
        return false;
    }
    
    public static bool AddResources(ref RepairableElevatorInstance me, int resId, out int remainder, int count = 1)
    {
        return me.AddResources(resId, out remainder, count);
    }
    
    /// <summary>
    /// Validates as a UI command, so a full slot rejects the add and the whole count is returned as
    /// remainder.
    /// </summary>
    private bool AddResources(int resId, out int remainder, int count)
    {
        bool validResource = ValidateAddResources(resId, 0, out var foundSlot, AddResourceValidationType.UI_Command);
        if (!validResource || foundSlot < 0)
        {
            remainder = count;
            return false;
        }

        return GetInputInventory().AddResourcesToSlot(resId, foundSlot, out remainder, count, true);
    }
    
    /// <summary>
    /// Explicit interface form that forwards to the public CopyFrom.
    /// </summary>
    void IMachineInstance<RepairableElevatorInstance>.CopyFrom(in RepairableElevatorInstance src)
    {
        CopyFrom(src);
    }
}
