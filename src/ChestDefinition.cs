/*
 * Chest machine definition: sizes each inventory from a row count, wires chest-specific add and
 * validate callbacks into the function container, and saves the input slot limit as JSON.
 * InitOverrideSettings has to run before InitInstance, because InitInstance multiplies each
 * inventory's width by runtimeSettings.numberOfRows, which is otherwise zero.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using static MACHINE_INSTANCE_HELPER_EXTENSIONS;

[CreateAssetMenu(fileName = "Chest", menuName = "ScriptableObjects/Machines/Chest")]
public class ChestDefinition : MachineDefinition<ChestInstance, ChestDefinition>
{

    public struct ChestOverrideSettings
    {
        public int numberOfRows;
    }

    [NonSerialized]
    public ChestOverrideSettings runtimeSettings;

    [Header("Chest Settings")]
    [Tooltip("Whether the player can set inventory limits for this chest")]
    public bool canLimit = true;
    [Tooltip("This overrides the general machine inventory settings above")]
    public int numberOfSlots = 56;

    public override MachineTypeEnum GetInstanceType() => MachineTypeEnum.Chest;

    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        // Integer division by the first inventory's width: 56 slots at width 8 gives 7 rows, and
        // 60 slots would also give 7 rows, or 56 slots.
        runtimeSettings.numberOfRows = numberOfSlots / inventorySizes[0].x;

        // A game mode setting for container size replaces the row count, using the same division
        // by width.
        if(GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var pair))
        {
            if(pair.TryGetValue(EGameModeFieldName.Container_InventorySize, out EGameModeSettingType gameModeSetting))
            {
                var newNumSlots = GameState.instance.gameModeSettings.GetIntValue(gameModeSetting);
                runtimeSettings.numberOfRows = newNumSlots / inventorySizes[0].x;
            }
        }
    }

    public override void InitInstance(ref ChestInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        ref var commonInfoRef = ref newInstance.GetCommonInfo();
        for (int i = 0; i < inventorySizes.Count; i++)
        {
            ref var inv = ref commonInfoRef.inventories[i];
            // Every inventory gets the same row count, so its slot count is its width times
            // numberOfRows.
            inv.numSlots = inventorySizes[i].x * runtimeSettings.numberOfRows;
            commonInfoRef.inventories[i].InitData();
        }
    }

    protected override FunctionContainerForMachineInstance<ChestInstance> CreateResourceContainerImplementation()
    {
        var container = CreateDefaultResourceContainerImplementation(0, 0, -1);
        container.addResources = ChestInstance.AddResources;
        container.validateAddResources = ChestInstance.ValidateAddResources;
        return container;
    }

    public override void SaveStateData(ref ChestInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        ExtraChestSaveData data = new ExtraChestSaveData
        {
            restrictInputToSlots = inst.restrictInputToSlots,
        };
        // Only restrictInputToSlots is written to stateJson.
        saveData.stateJson = JsonUtility.ToJson(data);
    }

    public override void LoadStateData(ref ChestInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);
        ExtraChestSaveData data = JsonUtility.FromJson<ExtraChestSaveData>(saveData.stateJson);
        // When stateJson yields no object, the instance keeps its current restriction.
        if (data != null)
        {
            inst.restrictInputToSlots = data.restrictInputToSlots;
        }
    }

    [Serializable]
    class ExtraChestSaveData
    {
        public int restrictInputToSlots;
    }
}
