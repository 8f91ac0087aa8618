/*
 * Implements a gate that takes a configured set of resources into its input inventory, one slot
 * per required type, and tracks how far the player has interacted with it. The definition's
 * resource container sends validate and add calls to the instance, while its take-all and peek
 * calls always report an empty list. SetConfig copies the requirements from a
 * GatedDoorConfiguration, caps each slot's stack size at the required quantity, and registers the
 * gate in GameState under the config id. interactionState goes from 0 to 1 in MarkAsDiscovered and
 * to 2 in ProcessUpgrade. Once it is 2, deposits are refused and CheckForRequiredResources returns
 * false. Save and load store the state and config id as JSON, and the config is applied before the
 * base load restores the inventory.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using Rewired;
using UnityEngine;
using UnityEngine.Events;


public class ResourceGateDefinition : MachineDefinition<ResourceGateInstance, ResourceGateDefinition>
{
    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.ResourceGate;
    }

    protected override FunctionContainerForMachineInstance<ResourceGateInstance> CreateResourceContainerImplementation()
    {
        var container = CreateDefaultResourceContainerImplementation(-1, 0, -1);
        container.validateAddResources = ResourceGateInstance.ValidateAddResources;
        container.addResources = ResourceGateInstance.AddResources;
        // A new empty list is returned on each call, so nothing is ever offered for taking from
        // the gate.
        container.takeAll = (ref ResourceGateInstance machine) => new List<ResourceStack>();
        container.peekResourcesToTake = (ref ResourceGateInstance machine) => new List<ResourceStack>();
        return container;
    }

    public override void InitInstance(ref ResourceGateInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        newInstance.interactionState = 0;
        // Stays empty until SetConfig runs, so a gate without a config accepts no resource type.
        newInstance.resourcesRequired = new ProductionTerminalDefinition.ResourceRequirementData[] { };
        // The per-slot override mode lets SetConfig give each slot its own cap. InitData runs
        // again only when the mode actually changes.
        if (newInstance.GetInputInventory().slotSizeMode != Inventory.SlotSizeSettings.PerSlotOverride)
        {
            newInstance.GetInputInventory().slotSizeMode = Inventory.SlotSizeSettings.PerSlotOverride;
            newInstance.GetInputInventory().InitData();
        }
    }

    public override void SaveStateData(ref ResourceGateInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        var extraData = new ExtraResourceGateSaveData
        {
            interactionState = inst.interactionState,
            configId = inst.myConfig != null ? inst.myConfig.uniqueId : -1,
        };
        saveData.stateJson = JsonUtility.ToJson(extraData);
    }

    public override void LoadStateData(ref ResourceGateInstance inst, in SaveState.BuildableSaveData saveData)
    {
        var extraData = JsonUtility.FromJson<ExtraResourceGateSaveData>(saveData.stateJson);
        // When nothing is parsed, the state and config are left as set by InitInstance.
        if (extraData != null)
        {
            inst.interactionState = extraData.interactionState;
            // If no config matches the id, an error is logged and the gate keeps an empty
            // requirement list.
            var config = GameDefines.instance.GetGatedDoorConfigurationById(extraData.configId);
            if (config != null)
                inst.SetConfig(config);
            else
                Debug.LogError($"Couldn't find gate configuration {extraData.configId} for {inst.CreateRef()}");
        }
        // This must run after SetConfig so the per-slot caps exist before the saved resources are
        // put back.
        base.LoadStateData(ref inst, in saveData); //resources will be setup from this
    }

    [System.Serializable]
    private class ExtraResourceGateSaveData
    {
        public int interactionState;
        public int configId = -1;
    }
}

[System.Serializable]
public struct ResourceGateInstance : IMachineInstance<ResourceGateInstance, ResourceGateDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public ResourceGateDefinition _myDef;
    public ProductionTerminalDefinition.ResourceRequirementData[] resourcesRequired;
    public GatedDoorConfiguration myConfig;
    public int interactionState;



    public ResourceGateDefinition myDef
    {
        get { return _myDef; }
        set { _myDef = value; }
    }

    public FunctionContainerForMachineInstance<ResourceGateInstance> funcStruct
    {
        get { return _myDef.funcContainer; }
    }

    public ref CommonMachineInfo GetCommonInfoRef(ref ResourceGateInstance inst)
    {
        return ref inst.commonInfo;
    }

    public ref GridInfo GetGridInfoRef(ref ResourceGateInstance inst)
    {
        return ref inst.gridInfo;
    }

    public ref PowerInfo GetPowerInfoRef(ref ResourceGateInstance inst)
    {
        return ref inst.powerInfo;
    }

    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }

    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }

    public int numInventories
    {
        get { return commonInfo.inventories.Length; }
    }

    public float curEfficiency
    {
        get { return funcStruct.getCurEfficiency(ref this); }
    }

    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    /// <summary>
    /// Value 2 is set by ProcessUpgrade and blocks further deposits.
    /// </summary>
    public bool beenActivated => interactionState > 1;
    /// <summary>
    /// Value 1 or more means MarkAsDiscovered has already run.
    /// </summary>
    public bool beenInteractedWith => interactionState > 0;

    public void SimUpdate(float dt)
    {
    }

    public void CopyFrom(in ResourceGateInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, src._myDef, src.commonInfo, src.gridInfo, src.powerInfo);
        this.interactionState = src.interactionState;
        this.myConfig = src.myConfig;
        WELVEREL_Utils.CopySimpleStructArray(ref this.resourcesRequired, src.resourcesRequired);
    }

    public ref Inventory GetInputInventory()
    {
        return ref commonInfo.inventories[0];
    }

    public void SetConfig(GatedDoorConfiguration config)
    {
        // Calling again with the same config does nothing, so the repair level, the lookup entry
        // and the slot caps are left as they are.
        if (config == myConfig) return;

        // This resets a field on the shared config object, not on the instance.
        config.repairLevel = 0;

        myConfig = config;
        // There is one lookup entry per config uniqueId. A later gate set to the same config
        // overwrites it.
        GameState.instance.resourceGateLookupByConfigType[config.uniqueId] = this.CreateGenericRef();
        // reqTypes and reqQuantities are read as parallel arrays, so reqQuantities must be at
        // least as long as reqTypes.
        resourcesRequired = new ProductionTerminalDefinition.ResourceRequirementData[config.reqTypes.Length];
        ref var input = ref GetInputInventory();
        for (int i = 0; i < config.reqTypes.Length; i++)
        {
            resourcesRequired[i].resType = config.reqTypes[i];
            resourcesRequired[i].quantity = config.reqQuantities[i];
            // Slot i holds requirement i and is capped at its quantity. For example, a quantity of
            // 50 makes that slot full at 50.
            input.SetCustomStackSizeForSlot(i, resourcesRequired[i].quantity);
        }
    }

    public bool CheckForRequiredResources()
    {
        if (beenActivated) return false;

        ref var stacks = ref GetInputInventory().myStacks;
        // An inventory with fewer slots than requirements can never qualify.
        if (stacks.Length < resourcesRequired.Length) return false;

        var result = true;
        for (int i = 0; i < resourcesRequired.Length; i++)
        {
            // Every requirement must be met. For example, with 10 and 5 required and 10 and 4
            // held, the result is false.
            result = result && (stacks[i].count >= resourcesRequired[i].quantity);
        }

        return result;
    }

    public void GetCurCount(int index, out int resId, out int curCount, out int requiredCount)
    {
        // An index outside the requirement list yields resId -1, and both counts are then set to
        // 0.
        if (index < 0 || index >= resourcesRequired.Length)
            resId = -1;
        else
            resId = SaveState.GetIdForResInfo(resourcesRequired[index].resType);

        if (resId < 0)
        {
            curCount = 0;
            requiredCount = 0;
            return;
        }

        requiredCount = resourcesRequired[index].quantity;
        ref var stacks = ref GetInputInventory().myStacks;
        // Returns a count of 0 when the inventory has fewer slots than the index.
        curCount = stacks.Length > index ? stacks[index].count : 0;
    }
    public void MarkAsDiscovered()
    {
        // Only the first discovery can trigger the quest marker. myConfig is dereferenced here, so
        // a config must be set.
        if (beenInteractedWith) return;

        interactionState = 1;
        if (!string.IsNullOrEmpty(myConfig.interactionQuestMarker))
            PlayerQuestSystem.instance.TriggerQuestDrivenInteraction(myConfig.interactionQuestMarker);
    }
    public void ProcessUpgrade()
    {
        ref var inventory = ref GetInputInventory();
        for (int i = 0; i < resourcesRequired.Length; i++)
        {
            // Removes the full required quantity of each type, then marks the gate as activated.
            inventory.TryRemoveResources(resourcesRequired[i].resType.uniqueId, resourcesRequired[i].quantity);
        }

        interactionState = 2;
        if (!string.IsNullOrEmpty(myConfig.completionQuestMarker))
            PlayerQuestSystem.instance.TriggerQuestDrivenInteraction(myConfig.completionQuestMarker);
    }

    public static bool ValidateAddResources(ref ResourceGateInstance me, int resId, int inventoryIndex,
        out int slotNum, AddResourceValidationType validationType)
    {
        return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    }
    private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        slotNum = -1;
        // Refuses negative ids, gates that are already activated, and any inventory other than
        // index 0.
        if (resId < 0 || beenActivated || inventoryIndex != 0) return false;

        for (int i = 0; i < resourcesRequired.Length; i++)
        {
            // The first requirement whose type matches decides the slot.
            if (resourcesRequired[i].resType.uniqueId == resId)
            {
                slotNum = i;

                // These two validation types only check that the type fits, so they pass even when
                // the slot is full. Every other type also needs space left in the slot.
                if (validationType == AddResourceValidationType.InventoryTransfer ||
                    validationType == AddResourceValidationType.InserterResTypeCompatibility)
                {
                    return true;
                }

                return !GetInputInventory().myStacks[i].isFull;
            }
        }

        return false;
    }

    public static bool AddResources(ref ResourceGateInstance me, int resId, out int remainder, int count = 1)
    {
        return me.AddResources(resId, out remainder, count);
    }

    private bool AddResources(int resId, out int remainder, int count)
    {
        // Uses the UI_Command check, so a full slot or an unknown type returns the whole count as
        // remainder.
        if (!ValidateAddResources(resId, 0, out int slotNum,
            AddResourceValidationType.UI_Command) || slotNum < 0)
        {
            remainder = count;
            return false;
        }

        return GetInputInventory().AddResourcesToSlot(resId, slotNum, out remainder, count, true);
    }
}

public class ResourceGateVisuals : MachineVisuals<ResourceGateInstance, ResourceGateDefinition>
{
}
