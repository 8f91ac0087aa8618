/*
 * Defines repairable elevator machines: their type, their resource-container functions, how new
 * instances start, and the extra state they save. Resources are validated and added through the
 * instance's own methods, while takeAll and peekResourcesToTake return empty lists, so nothing is
 * offered for taking out. New instances start undiscovered with seven requirement slots and a
 * per-slot-sized input inventory. Save and load carry the interaction state, peak energy and gate
 * configuration ids as JSON.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class RepairableElevatorDefinition : MachineDefinition<RepairableElevatorInstance, RepairableElevatorDefinition>
{
    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.RepairableElevator;
    }

    protected override FunctionContainerForMachineInstance<RepairableElevatorInstance> CreateResourceContainerImplementation()
    {
        FunctionContainerForMachineInstance<RepairableElevatorInstance> returnVal =
            CreateDefaultResourceContainerImplementation(-1, 0, -1);

        returnVal.validateAddResources = RepairableElevatorInstance.ValidateAddResources;
        returnVal.addResources = RepairableElevatorInstance.AddResources;
        returnVal.takeAll = (ref RepairableElevatorInstance machine) => { return new List<ResourceStack>(); };
        returnVal.peekResourcesToTake = (ref RepairableElevatorInstance machine) => { return new List<ResourceStack>(); };
        
        return returnVal;
    }

    public override void InitInstance(ref RepairableElevatorInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        // -1 marks the instance as undiscovered, and seven requirement entries are allocated up
        // front.
        newInstance.interactionState = -1;
        newInstance.mostEnergyAvailable = 0;
        newInstance.curEnergyAvailable = 0;
        newInstance.resourcesRequired = new ProductionTerminalDefinition.ResourceRequirementData[7];

        // InitData rebuilds the inventory under the new sizing mode. It runs only when the mode
        // actually changes.
        if(newInstance.GetInputInventory().slotSizeMode != Inventory.SlotSizeSettings.PerSlotOverride)
        {
            newInstance.GetInputInventory().slotSizeMode = Inventory.SlotSizeSettings.PerSlotOverride;
            newInstance.GetInputInventory().InitData();
        }

        // Runs after the inventory setup because requirements are set against the input inventory.
        newInstance.RefreshResourceRequirements();
    }

    [Serializable]
    private class ExtraRepairableElevatorSaveData
    {
        public int interactionState;
        public float mostEnergyAvailable;

        public int[] configIds;
    }

    /// <summary>
    /// Current energy is not saved, and loading resets it to zero, so only the peak value survives
    /// a reload.
    /// </summary>
    public override void SaveStateData(ref RepairableElevatorInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        ExtraRepairableElevatorSaveData extraData = new ExtraRepairableElevatorSaveData();
        extraData.interactionState = inst.interactionState;
        extraData.mostEnergyAvailable = inst.mostEnergyAvailable;
        extraData.configIds = new int[inst.myConfigs.Length];
        for(int i=0; i<inst.myConfigs.Length; i++)
        {
            extraData.configIds[i] = inst.myConfigs[i].uniqueId;
        }

        saveData.stateJson = JsonUtility.ToJson(extraData);
    }

    public override void LoadStateData(ref RepairableElevatorInstance inst, in SaveState.BuildableSaveData saveData)
    {
        // If the JSON yields null, only the base data is loaded.
        ExtraRepairableElevatorSaveData extraData = JsonUtility.FromJson<ExtraRepairableElevatorSaveData>(saveData.stateJson);
        if(extraData != null)
        {
            inst.interactionState = extraData.interactionState;
            inst.mostEnergyAvailable = extraData.mostEnergyAvailable;
            inst.curEnergyAvailable = 0.0f;

            if(extraData.configIds == null)
            {
                // Handle an issue in data save-versioning, where a null was being assigned that breaks serialization
                extraData.configIds = new int[0];
            }

            List<GatedDoorConfiguration> loadedConfigs = new List<GatedDoorConfiguration>();

            // Ids with no matching configuration are logged and skipped, so the instance keeps
            // only the configs that still resolve.
            for(int i=0; i<extraData.configIds.Length; i++)
            {
                int configId = extraData.configIds[i];
                GatedDoorConfiguration config = GameDefines.instance.GetGatedDoorConfigurationById(configId);
                if (config == null)
                {
                    Debug.LogError(string.Format("Couldn't find gate configuration {0} for {1}", configId, inst.CreateRef()));
                    continue;
                }

                loadedConfigs.Add(config);
            }

            inst.SetConfigList(loadedConfigs.ToArray());
        }

        base.LoadStateData(ref inst, in saveData);
    }
}
