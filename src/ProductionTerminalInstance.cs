/*
 * Holds the runtime state of a production terminal, which gates research tiers behind deliveries
 * of resources and stored power. Several instances can share one ProdTerminalConfig. One is marked
 * primary, and the others point at it through primary and forward discovery, upgrades and resource
 * additions to it. Those with a high-voltage port also add themselves to the primary's hvcModules.
 * The primary's SimUpdate sums accumulated energy over the distinct parent power networks of
 * itself and its modules. ProcessUpgrade pays the tier's resources and energy, unlocks its techs
 * and advances interactionState.
 */
using System.Collections.Generic;

using UnityEngine;
using MessagePack;

using NaughtyAttributes;

[System.Serializable]
public struct ProductionTerminalInstance : IMachineInstance<ProductionTerminalInstance, ProductionTerminalDefinition>
{
    public GridInfo gridInfo;

    public PowerInfo powerInfo;

    public CommonMachineInfo commonInfo;

    public ProductionTerminalDefinition myDef { get => _myDef; set { _myDef = value; } }
    public ProductionTerminalDefinition _myDef;
    
    /// <summary>
    /// The delegates come from the definition's function container, so _myDef must be set before
    /// funcStruct or curEfficiency is read.
    /// </summary>
    public FunctionContainerForMachineInstance<ProductionTerminalInstance> funcStruct { get => _myDef.funcContainer; }
    /// <summary>
    /// These ref accessors ignore this and return a reference into the instance passed in, so
    /// callers can modify fields of an instance stored elsewhere.
    /// </summary>
    public ref CommonMachineInfo GetCommonInfoRef(ref ProductionTerminalInstance inst) { return ref inst.commonInfo; }
    public ref GridInfo GetGridInfoRef(ref ProductionTerminalInstance inst) { return ref inst.gridInfo; }
    public ref PowerInfo GetPowerInfoRef(ref ProductionTerminalInstance inst) { return ref inst.powerInfo; }

    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }

    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }

    /// <summary>
    /// The tier now being worked toward. RefreshResourceRequirements sets it to
    /// myConfig.tiers[interactionState], or to null before discovery and once no tier is left.
    /// </summary>
    public GatedDoorConfiguration _currentConfig;

    public ProdTerminalConfig myConfig;

    /// <summary>
    /// A negative value means not yet discovered (see beenDiscovered). From 0 upward it is the
    /// index of the next tier to unlock, and reaching myConfig.tiers.Count means fully upgraded.
    /// </summary>
    public int interactionState;

    /// <summary>
    /// The highest curEnergyAvailable seen by SimUpdate since the last RefreshResourceRequirements,
    /// which resets both values to zero.
    /// </summary>
    public float mostEnergyAvailable;

    /// <summary>
    /// The sum of accumulated energy across the distinct connected parent power networks,
    /// recomputed each SimUpdate on the primary. CheckForRequiredResources compares it with
    /// targetEnergyRequirement.
    /// </summary>
    public float curEnergyAvailable;

    /// <summary>
    /// The instance that owns the shared state. An instance is primary when this points at its own
    /// instance id.
    /// </summary>
    public MachineInstanceRef<ProductionTerminalInstance> primary;

    /// <summary>
    /// Per-slot requirements of the current tier. Index i lines up with stack i of the input
    /// inventory.
    /// </summary>
    public ProductionTerminalDefinition.ResourceRequirementData[] resourcesRequired;

    public float targetEnergyRequirement;

    /// <summary>
    /// Meaningful on the primary only: the instances with a high-voltage port registered through
    /// RegisterWithPrimary.
    /// </summary>
    public List<MachineInstanceRef<ProductionTerminalInstance>> hvcModules;

    public int numInventories { get => commonInfo.inventories.Length; }

    public float curEfficiency
    {
        get
        {
            return funcStruct.getCurEfficiency(ref this);
            
        }
    }

    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    public bool beenDiscovered { get => interactionState >= 0; }

    /// <summary>
    /// True when there is no config or no tier is left. With three tiers, states 0 to 2 still have
    /// an upgrade and state 3 is the maximum. An undiscovered instance (negative state) is not at
    /// maximum.
    /// </summary>
    public bool atMaxUpgradeLevel
    {
        get
        {
            if (myConfig == null) return true;

            if (interactionState >= myConfig.tiers.Count)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Static, so one set is shared by all instances and refilled by every PopulateUniqueHVNetworks
    /// call. It is allocated only in MarkAsPrimary and stays null until some instance has been
    /// marked primary.
    /// </summary>
    private static HashSet<int> _connectedPowerNetworks;

    /// <summary>
    /// The basic machine info is copied first through CommonMachineInfo.CopyBasicInfoFrom, so
    /// commonInfo.instanceId already holds src's id when the primary check below runs.
    /// </summary>
    public void CopyFrom(in ProductionTerminalInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);

        myConfig = src.myConfig;
        _currentConfig = src._currentConfig;
        interactionState = src.interactionState;
        mostEnergyAvailable = src.mostEnergyAvailable;
        curEnergyAvailable = src.curEnergyAvailable;

        primary = src.primary;
        WELVEREL_Utils.CopySimpleStructArray(ref resourcesRequired, src.resourcesRequired);
        targetEnergyRequirement = src.targetEnergyRequirement;
        
        // primary has already been taken from src, so the module list is copied only when src was
        // its own primary. Otherwise this instance's existing hvcModules is left as it was.
        if (primary._instanceId == commonInfo.instanceId)
        {
            // We are primary
            WELVEREL_Utils.CopySimpleStructArray(ref hvcModules, src.hvcModules);
        }
    }
    #region MachineFunctions
    /// <summary>
    /// The input inventory is slot 0 of commonInfo.inventories. Every requirement check and
    /// resource addition in this struct goes through it.
    /// </summary>
    public ref Inventory GetInputInventory()
    {
        return ref commonInfo.inventories[0];
    }
    /// <summary>
    /// Runs only on the primary, and only while the current tier needs energy. Resources need no
    /// per-tick work.
    /// </summary>
    public void SimUpdate(float dt)
    {
        if (primary._instanceId != commonInfo.instanceId) return;

        if (targetEnergyRequirement > 0.0f)
        {
            PopulateUniqueHVNetworks();

            // Rebuilt from zero each tick by summing _totalAccumEnergy over the deduplicated
            // networks, so a network shared by several modules is counted only once.
            curEnergyAvailable = 0.0f;
            foreach (var netId in _connectedPowerNetworks)
            {
                curEnergyAvailable += PowerNetwork.GetNetwork(netId)._totalAccumEnergy;
            }

            if (curEnergyAvailable > mostEnergyAvailable)
            {
                mostEnergyAvailable = curEnergyAvailable;
            }
        }
    }
    
    /// <summary>
    /// Scans all production terminals in order and returns the instance id of the first whose
    /// myConfig equals config, or 0 when none matches.
    /// </summary>
    public static uint GetProductionTerminalByConfig(ProdTerminalConfig config)
    {
        MachineInstanceList<ProductionTerminalInstance, ProductionTerminalDefinition> machineList =
            MachineManager.instance.GetMachineList<ProductionTerminalInstance, ProductionTerminalDefinition>(MachineTypeEnum.ProductionTerminal);

        for (int i = 0; i < machineList.curCount; i++)
        {
            ProductionTerminalInstance inst = machineList.GetIndex(i);
            
            if(inst.myConfig == config)
            {
                return inst.commonInfo.instanceId;
            }
        }

        return 0;
    }

    /// <summary>
    /// Refills the shared set with the parent power network of each module's high-voltage network
    /// and of this instance's own. A negative id at either step is skipped. For example, two
    /// modules whose HV networks both report parent 5, plus the primary on parent 7, leave {5, 7}.
    /// </summary>
    private void PopulateUniqueHVNetworks()
    {
        _connectedPowerNetworks.Clear();
        for (int i = 0; i < hvcModules.Count; i++)
        {
            int netId = hvcModules[i].GetPowerInfo().hvNetwork;

            if (netId < 0) continue;

            int powerParent = PowerState.instance.GetParentPowerNetworkForHighVoltage(netId);
            if (powerParent >= 0)
            {
                _connectedPowerNetworks.Add(powerParent);
            }
        }

        if(powerInfo.hvNetwork >= 0)
        {
            int powerParent = PowerState.instance.GetParentPowerNetworkForHighVoltage(powerInfo.hvNetwork);
            if (powerParent >= 0)
            {
                _connectedPowerNetworks.Add(powerParent);
            }
        }
    }

    /// <summary>
    /// Returns whichever id the set enumerates first, or -1 when no high-voltage network has a
    /// parent. HashSet order is unspecified, so with several networks any one of them may come
    /// back.
    /// </summary>
    public int GetConnectedPowerNetwork()
    {
        PopulateUniqueHVNetworks();

        foreach (var netId in _connectedPowerNetworks)
        {
            return netId;
        }

        return -1;
    }

    /// <summary>
    /// Assigning the same config again does nothing. Otherwise the new config's tier list is
    /// applied through SetConfigList.
    /// </summary>
    public void SetConfig(ProdTerminalConfig config)
    {
        if (myConfig == config) return;

        myConfig = config;
        SetConfigList(config.tiers);
    }

    /// <summary>
    /// Takes the first tier only when no current tier is set yet, then applies its requirements. A
    /// null or empty list, or an already chosen tier, leaves everything unchanged.
    /// </summary>
    public void SetConfigList(List<GatedDoorConfiguration> configs)
    {
        int numConfigs = configs?.Count ?? 0;

        if (numConfigs > 0 && _currentConfig == null)
        {
            _currentConfig = configs[0];

            RepairableElevatorInstance.SetResourceRequirements(ref resourcesRequired, ref targetEnergyRequirement, ref GetInputInventory(),
                _currentConfig, numConfigs > 0, EGameModeSettingType.General_PTRepairCostMultiplier, EGameModeSettingType.General_PTRepairEnergyCostMultiplier);
        }
    }

    /// <summary>
    /// Records newPrimary. If this instance's definition has at least one high-voltage port, a
    /// reference to this instance is appended to the primary's hvcModules, creating the list if
    /// needed. Each call appends another entry.
    /// </summary>
    public void RegisterWithPrimary(in MachineInstanceRef<ProductionTerminalInstance> newPrimary)
    {
        primary = newPrimary;

        bool hv = false;
        for(int i=0; i<_myDef.ports.Count; i++)
        {
            if (_myDef.ports[i].type == PortType.HighVoltage)
            {
                hv = true;
            }
        }

        if(hv)
        {
            // This is a ref local, so the list is created and appended on the primary's stored
            // instance itself.
            ref var primaryInst = ref primary.Get();
                
            if(primaryInst.hvcModules == null)
            {
                primaryInst.hvcModules = new List<MachineInstanceRef<ProductionTerminalInstance>>();
            }

            primaryInst.hvcModules.Add(this.CreateRef());
        }
    }

    /// <summary>
    /// Makes this instance its own primary and allocates the shared set and module list. It then
    /// walks myConfig.tiers: each tier's repairLevel becomes its index, tiers that unlock research
    /// are tied to the terminal's display name, and each tier's uniqueId maps to this instance in
    /// resourceGateLookupByConfigType. myConfig is dereferenced without a null check.
    /// </summary>
    public void MarkAsPrimary()
    {
        primary = this.CreateRef();

        if (_connectedPowerNetworks == null)
        {
            _connectedPowerNetworks = new HashSet<int>();
        }

        if (hvcModules == null)
        {
            hvcModules = new List<MachineInstanceRef<ProductionTerminalInstance>>();
        }
        
        for (int i=0; i < myConfig.tiers.Count; i++)
        {
            myConfig.tiers[i].repairLevel = i;
            
            if (myConfig.tiers[i].unlockedTier != TechTreeState.ResearchTier.NONE)
            {
                TechTreeState.instance.TieTierToTerminalName(myConfig.tiers[i].unlockedTier, myConfig.displayName);
            }
            GameState.instance.resourceGateLookupByConfigType[myConfig.tiers[i].uniqueId] = this.CreateGenericRef();
        }

        if (myConfig.discoveryGrantedTier != TechTreeState.ResearchTier.NONE)
        {
            TechTreeState.instance.TieTierToTerminalName(myConfig.discoveryGrantedTier, myConfig.displayName);
        }
    }

    /// <summary>
    /// A secondary forwards the call to its primary, logging an error if that reference no longer
    /// verifies. The primary acts only on first discovery. It moves to state 0 and moves every
    /// other active terminal with the same config id out of the undiscovered state. It then grants
    /// the config's discovery research tier and unlocks.
    /// </summary>
    public void MarkAsDiscovered()
    {
        if(primary.instanceId != commonInfo.instanceId)
        {
            if(primary.Verify())
            {   
                primary.Get().MarkAsDiscovered();
            }
            else
            {
                Debug.LogError(string.Format("Couldn't access Production Terminal {0} for activation from {1}",
                    primary, this.CreateRef()));
            }
        }
        else
        {
            if(!beenDiscovered)
            {
                interactionState = 0;

                RefreshResourceRequirements();
                MachineInstanceList<ProductionTerminalInstance, ProductionTerminalDefinition> machineList =
                    MachineManager.instance.GetMachineList<ProductionTerminalInstance, ProductionTerminalDefinition>(MachineTypeEnum.ProductionTerminal);

                // A lambda in a struct cannot capture this, so the config id is copied into a
                // local for the comparison below.
                int refId = myConfig.uniqueId;
                machineList.RunFunctionOnAllActive((ref ProductionTerminalInstance inst) =>
                {
                    // Don't actually activate, as that would impact lazy load scenes!
                    if (inst.myConfig.uniqueId == refId && inst.interactionState < 0)
                    {
                        inst.interactionState = 0;
                        inst.mostEnergyAvailable = 0;
                        inst.curEnergyAvailable = 0;
                    
                        inst.RefreshResourceRequirements();
                    }
                });
                
                if(myConfig.discoveryGrantedTier != TechTreeState.ResearchTier.NONE)
                {
                    TechTreeState.instance.MarkResearchTiersAvailable(myConfig.discoveryGrantedTier);
                }

                // Null entries in the unlock list are skipped without a message.
                foreach (var unlock in myConfig.discoveryGrantedUnlocks)
                {
                    if (unlock != null)
                    {
                        TechTreeState.instance.UnlockTech(unlock.uniqueId, false);
                    }
                }
            }
        }
    }


    // Clear IDs to match requirements
    public void SanitizeInventoryToMatchRequirements()
    {
        // Slot i may only hold the resource of resourcesRequired[i], and slots past the
        // requirements must be empty (expected id -1). This first pass only detects a mismatch, so
        // an inventory that already matches is not touched.
        ref var inventory = ref GetInputInventory();
        ref var inventoryStacks = ref inventory.myStacks;
        bool allMatch = true;
        for(int i=0; i<inventoryStacks.Length && allMatch; i++)
        {
            int resIdOfSlot = i < resourcesRequired.Length ? SaveState.GetIdForResInfo(resourcesRequired[i].resType) : -1;
            if(!inventoryStacks[i].isEmpty && inventoryStacks[i].id != resIdOfSlot)
            {
                allMatch = false;
            }
        }

        // Clear mismatched resources to maintain data integrity
        if(!allMatch)
        {
            // The second pass removes every mismatched stack and totals its count by resource id.
            // For example, 5 copper in slot 0 and 3 in slot 2 give copper → 8.
            Dictionary<int, int> mismatchedAmounts = new Dictionary<int, int>();
        
            for(int i=0; i<inventoryStacks.Length; i++)
            {
                int resIdOfSlot = i < resourcesRequired.Length ? SaveState.GetIdForResInfo(resourcesRequired[i].resType) : -1;
                if(!inventoryStacks[i].isEmpty && inventoryStacks[i].id != resIdOfSlot)
                {
                    int curCount;
                    if(!mismatchedAmounts.TryGetValue(inventoryStacks[i].id, out curCount))
                    {
                        curCount = 0;
                    }

                    mismatchedAmounts[inventoryStacks[i].id] = curCount + inventoryStacks[i].count;
                    inventory.RemoveResourcesFromSlot(i, inventoryStacks[i].count);
                }
            }

            // Each total is put back into the slot that requires that resource. Whatever that slot
            // cannot take, and any resource no slot requires, is logged and dropped.
            foreach(var (resId, numResources) in mismatchedAmounts)
            {
                bool wasCleared = false;
                int slot = -1;
                for(int i=0; i<resourcesRequired.Length; i++)
                {
                    if(resourcesRequired[i].resType != null
                        && resourcesRequired[i].resType.uniqueId == resId)
                    {
                        wasCleared = true;
                        int remainder;
                        inventory.AddResourcesToSlot(resId, i, out remainder, numResources);

                        if (remainder != 0)
                        {
                            Debug.Log($"Discarding {remainder} excess {resourcesRequired[i].resType.displayName} for {_currentConfig} tier {interactionState}");
                            break;
                        }
                    }
                }

                if(!wasCleared)
                {
                    ResourceInfo resInfo = SaveState.GetResInfoFromId(resId);
                    Debug.Log($"Discarding {numResources} mismatched res #{resId} ({(resInfo == null ? "INVALID" : resInfo.displayName)}) for {_currentConfig} tier {interactionState}");
                }
            }
        }
    }

    /// <summary>
    /// Resets energy tracking and selects the tier for the current state. While 0 ≤
    /// interactionState &lt; tiers.Count that tier becomes _currentConfig and repairState is true.
    /// Otherwise _currentConfig is null. Both are passed to the shared requirement helper together
    /// with refs to resourcesRequired, targetEnergyRequirement and the input inventory.
    /// </summary>
    public void RefreshResourceRequirements()
    {
        mostEnergyAvailable = 0f;
        curEnergyAvailable = 0f;

        bool repairState = (interactionState >= 0 && myConfig != null && interactionState < myConfig.tiers.Count);
        _currentConfig = repairState ? myConfig.tiers[interactionState] : null;
        RepairableElevatorInstance.SetResourceRequirements(ref resourcesRequired, ref targetEnergyRequirement, ref GetInputInventory(), _currentConfig,
            repairState, EGameModeSettingType.General_PTRepairCostMultiplier, EGameModeSettingType.General_PTRepairEnergyCostMultiplier);
    }

    /// <summary>
    /// Returns true only when the terminal is not fully upgraded, the inventory has a stack for
    /// every requirement, curEnergyAvailable reaches the energy target, and each stack i holds at
    /// least resourcesRequired[i].quantity. For example, needing 10 iron in slot 0 with 9 stored
    /// returns false.
    /// </summary>
    public bool CheckForRequiredResources()
    {
        if (atMaxUpgradeLevel)
        {
            return false;
        }

        ref ResourceStack[] storedResources = ref GetInputInventory().myStacks;
        if (storedResources.Length < resourcesRequired.Length)
        {
            return false;
        }

        if(curEnergyAvailable < targetEnergyRequirement)
        {
            return false;
        }

        bool resourceRequiredMet = true;
        for (int i = 0; i < resourcesRequired.Length; i++)
        {
            resourceRequiredMet = resourceRequiredMet && !(storedResources[i].count < resourcesRequired[i].quantity);
        }

        return resourceRequiredMet;
    }
    /// <summary>
    /// An index outside resourcesRequired gives resId -1, and any negative resId reports zero for
    /// both counts. A requirement index beyond the inventory's stacks reports 0 stored.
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

            ref ResourceStack[] storedResources = ref GetInputInventory().myStacks;
            curCount = storedResources.Length <= index ? 0 : storedResources[index].count;
        }

    }

    /// <summary>
    /// Upgrades from the current state. Called on a secondary, it logs an error and runs on the
    /// primary instead.
    /// </summary>
    public void ProcessUpgrade(bool consumeResources=true)
    {
        if (primary.instanceId != commonInfo.instanceId)
        {
            Debug.LogError(string.Format("Processing upgrade for {0} instead of {1} for Prod Terminal {2}",
                this.CreateRef(), primary, myConfig), myConfig);
            primary.Get().ProcessUpgrade(consumeResources);
        }
        else
        {
            ProcessUpgrade(interactionState, consumeResources);
        }
    }
    /// <summary>
    /// On the primary, this grants the research tier and techs of tier startingState when that tier
    /// exists. If consumeResources is set, it removes each positive requirement from the input
    /// inventory and drains the energy target. It then sets interactionState to startingState + 1
    /// and refreshes requirements. Passing false unlocks without paying.
    /// </summary>
    public void ProcessUpgrade(int startingState, bool consumeResources = true)
    {
        if (primary.instanceId != commonInfo.instanceId)
        {
            Debug.LogError(string.Format("Processing upgrade for {0} instead of {1} for Prod Terminal {2}",
                this.CreateRef(), primary, myConfig), myConfig);
            primary.Get().ProcessUpgrade(startingState, consumeResources);
        }
        else
        {
            if (startingState < myConfig.tiers.Count && myConfig.tiers[startingState] != null)
            {
                TechTreeState.instance.MarkResearchTiersAvailable(myConfig.tiers[startingState].unlockedTier);

                List<Unlock> technologies = myConfig.tiers[startingState].grantedTechs;
                for (int i = 0; i < technologies.Count; ++i)
                {
                    var tech = technologies[i];
                    if (tech != null)
                    {
                        TechTreeState.instance.UnlockTech(tech.uniqueId, false);
                    }
                    else
                    {
                        Debug.LogError(string.Format("NULL tech assigned to PT {0} at tier {1}!",
                            myConfig.displayName, startingState), myConfig);
                    }
                }
            }

            ref Inventory input = ref GetInputInventory();
            for (int i = 0; consumeResources && i < resourcesRequired.Length; ++i)
            {
                if (resourcesRequired[i].quantity > 0)
                {
                    input.TryRemoveResources(resourcesRequired[i].resType.uniqueId, resourcesRequired[i].quantity);
                }
            }

            if (consumeResources && targetEnergyRequirement > 0)
            {
                // Drains the energy target across networks in set order. With a target of 100 and
                // networks holding 60 then 70, the first is emptied (40 left) and the second gives
                // 40, then the loop stops. If all networks together hold less, each is emptied and
                // the rest is not drained.
                PopulateUniqueHVNetworks();

                float remainingEnergyDrain = targetEnergyRequirement;
                foreach (var netId in _connectedPowerNetworks)
                {
                    float energyAvail = PowerNetwork.GetNetwork(netId)._totalAccumEnergy;
                    if (energyAvail > remainingEnergyDrain)
                    {
                        PowerNetwork.GetNetwork(netId).TryDrainEnergy(remainingEnergyDrain);
                        break;
                    }
                    else
                    {
                        remainingEnergyDrain -= energyAvail;
                        PowerNetwork.GetNetwork(netId).TryDrainEnergy(energyAvail);
                    }
                }
            }

            // Set from startingState rather than incremented, so the new state always follows the
            // tier that was just granted.
            interactionState = startingState + 1;
            RefreshResourceRequirements();
        }
    }
    /// <summary>
    /// Static form taking the instance by ref, the same shape RepairableElevatorDefinition assigns
    /// to validateAddResources in its function container.
    /// </summary>
    public static bool ValidateAddResources(ref ProductionTerminalInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    }
    /// <summary>
    /// A secondary forwards to its primary. Otherwise this accepts only a non-negative id,
    /// inventory index 0 and a terminal not at maximum. It reports the first requirement slot with
    /// a positive quantity for resId. Transfers and inserter compatibility checks accept that slot
    /// even when it is full, while other validation types also need room in the stack. slotNum
    /// stays -1 on failure.
    /// </summary>
    private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        if(primary.instanceId != commonInfo.instanceId)
        {
            return primary.Get().ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
        }

        slotNum = -1;
        
        if(resId < 0) { return false; }

        if(atMaxUpgradeLevel) { return false; }

        if (inventoryIndex != 0) return false;

        var  inputInv = GetInputInventory();

        for (int i=0; i<resourcesRequired.Length; i++)
        {
            if (resourcesRequired[i].quantity > 0 && resourcesRequired[i].resType.uniqueId == resId)
            {
                slotNum = i;

                if (validationType == AddResourceValidationType.InventoryTransfer
                    || validationType == AddResourceValidationType.InserterResTypeCompatibility)
                {
                    return true;
                }
                else
                {
                    return !inputInv.myStacks[i].isFull;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Static by-ref form of AddResources for use as a function-container delegate.
    /// </summary>
    public static bool AddResources(ref ProductionTerminalInstance me, int resId, out int remainder, int count = 1)
    {
        return me.AddResources(resId, out remainder, count);
    }
    /// <summary>
    /// A secondary forwards to its primary. The primary validates as a UI command, so a full slot
    /// is refused, and on refusal the whole count is returned as remainder.
    /// </summary>
    private bool AddResources(int resId, out int remainder, int count)
    {
        if(primary.instanceId != commonInfo.instanceId)
        {
            return primary.Get().AddResources(resId, out remainder, count);
        }

        if(!this.ValidateAddResources(resId, 0, out int slotNum, AddResourceValidationType.UI_Command) || slotNum < 0)
        {
            remainder = count;
            return false;
        }

        ref var inputInv = ref GetInputInventory();
        return inputInv.AddResourcesToSlot(resId, slotNum, out remainder, count);
    }
    #endregion
}
