/*
 * Defines planter machines: each instance gets one plant slot per cell of its first inventory,
 * resource operations go to PlanterInstance, and a streamed update turns, scales and animates each
 * slot's plant mesh. Register copies the slot mesh matrix indices from the PlanterVisuals prefab,
 * which the streamed update relies on. Game mode settings can scale crafting efficiency and
 * replace power use. Saves store each slot's recipe id and growth progress, and saves older than
 * format 6 are read as seed ids.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class PlanterDefinition : MachineDefinition<PlanterInstance, PlanterDefinition>
{
    /// <summary>
    /// Base value that InitOverrideSettings copies into runtimeSettings before game mode scaling;
    /// runtimeSettings holds the value in effect.
    /// </summary>
    public float craftingEfficiency = 1.0f;

    [NonSerialized] public PlanterOverrideSettings runtimeSettings;
    
    public override bool ShouldTieIdleAudioWithIsOnState() { return true; }
    
    #region SaveLoad
    /// <summary>
    /// JSON layout kept in stateJson, with one entry per plant slot in slot order.
    /// </summary>
    [Serializable]
    class ExtraPlanterSaveData
    {
        public List<ExtraPlanterPlantSlotSaveData> slotData = new List<ExtraPlanterPlantSlotSaveData>();
    }
    [Serializable]
    class ExtraPlanterPlantSlotSaveData
    {
        /// <summary>
        /// Holds the slot's recipe id, or -1 when the slot is empty; only saves older than format 6
        /// hold a seed input id here.
        /// </summary>
        public int seedType = -1;
        public float growthTime;
    }
    #endregion

    protected override FunctionContainerForMachineInstance<PlanterInstance> CreateResourceContainerImplementation()
    {
        // Starts from the default container, then sends each resource operation set below to
        // PlanterInstance.
        FunctionContainerForMachineInstance<PlanterInstance> theStruct =
            CreateDefaultResourceContainerImplementation(0, 0, -1);

        theStruct.addResources = PlanterInstance.AddResources;
        theStruct.canGiveAnyResource = ((ref PlanterInstance me) => { return me.CanGiveAnyResource(); });
        theStruct.canGiveResources = ((ref PlanterInstance me, int resId, int count) => { return me.CanGiveResources(resId, count); });
        theStruct.getAllResourcesOnDeconstruct = PlanterInstance.GetAllResourcesOnDeconstruct;
        // Peek and take both call TakeAll, with false for the peek and true for the take.
        theStruct.peekResourcesToTake = ((ref PlanterInstance me) => { return me.TakeAll(false); });
        theStruct.refreshInventoryState = ((ref PlanterInstance me) => { me.RefreshInventoryState(); });
        theStruct.validateAddResources = PlanterInstance.ValidateAddResources;
        theStruct.takeAll = ((ref PlanterInstance me) => { return me.TakeAll(true); });
        // The take position is dropped; only the filter type and max count reach the instance.
        theStruct.takeAvailableRes = ((ref PlanterInstance me, out ResourceStack stack, in Vector3Int takePos, int filterType, int maxCount) => { return me.TakeAvailableRes(out stack, filterType, maxCount); });
        return theStruct;
    }

    public override MachineTypeEnum GetInstanceType() { return MachineTypeEnum.Planter; }

    protected override void CacheUpdateDelegates()
    {   
        base.CacheUpdateDelegates();
        updateStates = (ref PlanterInstance inst, Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<PlanterInstance, PlanterDefinition> streamedData, float dt) =>
        {
            UpdateStreamedVisuals(ref inst, dynamicLocalMatrices, ref streamedData, dt);
        };
    }
    
    public static void UpdateStreamedVisuals(ref PlanterInstance inst, Span<Matrix4x4> dynamicLocalMatrices, 
        ref StreamedMachineData<PlanterInstance, PlanterDefinition> streamedData, float dt)
    {
        var planterDef = streamedData.type;
        
        bool isActive = false;

        // Gives each slot's mesh a fixed yaw from the instance id and slot index, so it is the
        // same every frame. E.g. instanceId 7205 gives 7205 % 3600 = 5, so slot 0 turns 5 × 37 ×
        // 0.1 = 18.5 degrees and slot 1 turns 5 × 98 × 0.1 = 49 degrees.
        for (int slotIndex = 0; slotIndex < planterDef.slotDynamicMatrixIndices.Length; slotIndex++)
        {
            ref Matrix4x4 matrix = ref dynamicLocalMatrices[planterDef.slotDynamicMatrixIndices[slotIndex]];

            float rotationValue = ((inst.commonInfo.instanceId % 3600) * (slotIndex * 61 + 37)) * 0.1f;
            Quaternion rotation = Quaternion.Euler(0.0f, rotationValue, 0.0f);
            float scale = 1.0f;
            WELVEREL_Utils.SetRotationAndScaleMatrix(ref matrix, rotation, scale, scale, scale);
        }

        //grow visuals
        for (int slotIndex = 0; slotIndex < inst.plantSlots.Length && slotIndex < planterDef.slotDynamicMatrixIndices.Length; slotIndex++)
        {
            var plantSlot = inst.plantSlots[slotIndex];
            // Empty slots get a near-zero scale, not 0. Other slots scale by growth fraction with
            // the same floor, e.g. progress 30 of 120 gives 0.25.
            float scale = 0.00000001f;

            if (plantSlot.state != PlanterInstance.PlantState.Empty)
            {
                if (plantSlot.state == PlanterInstance.PlantState.Growing)
                {
                    isActive = true;
                }
                
                scale = WELVEREL_Utils.Max(0.00000001f, plantSlot.growthProgress / plantSlot.totalGrowthDuration);
            }
            
            WELVEREL_Utils.SetScaleMatrix(ref dynamicLocalMatrices[planterDef.slotDynamicMatrixIndices[slotIndex]], scale, scale, scale);        
        }

        // For machines on the power system, a growing slot counts as active only if there is some
        // power satisfaction.
        if (isActive && inst.powerInfo.usesPowerSystem)
        {
            isActive = inst.powerInfo.powerSatisfaction > 0;
        }
        
        streamedData.ToggleOnOff(isActive);
        streamedData.RefreshAudioState();
        streamedData.RunAnims(planterDef.rawBuilderPrefab.anims, dt, isActive, dynamicLocalMatrices);

        // Ends as the plant id of the last non-empty slot, or -1 if all slots are empty.
        var seedId = -1;
        for (int slotIndex = 0; slotIndex < inst.plantSlots.Length && slotIndex < planterDef.slotDynamicMatrixIndices.Length; slotIndex++)
        {
            var plantSlot = inst.plantSlots[slotIndex];
            if (plantSlot.state == PlanterInstance.PlantState.Empty)
                continue;
            
            seedId = plantSlot.plantId;
        }

        ResourceInfo resInfo;
        MachineStatus machineStatus;
        // With nothing planted, the overlay shows no resource and reads OutOfPower when the power
        // warning is on, otherwise Working. With a plant, it shows that resource and reads Working
        // or Paused depending on activity.
        if (seedId < 0)
        {
            resInfo = null;
            if (inst.powerInfo.showPowerWarning)
            {
                machineStatus = MachineStatus.OutOfPower;
            }
            else
            {
                machineStatus = MachineStatus.Working;
            }
        }
        else
        {
            resInfo = SaveState.GetResInfoFromId(seedId);
            machineStatus = isActive ? MachineStatus.Working : MachineStatus.Paused;
        }

        streamedData.RefreshOverlayMode(machineStatus, resInfo);
    }

    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        
        // Set value
        runtimeSettings.craftingEfficiency = craftingEfficiency;
        
        // Override values
        Dictionary<EGameModeFieldName, EGameModeSettingType> gameModeOverrides;
        // With no overrides for this machine, the base efficiency stands.
        if (!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out gameModeOverrides))
            return;

        EGameModeSettingType fieldSetting;
        if (gameModeOverrides.TryGetValue(EGameModeFieldName.Planter_SpeedMultiplier, out fieldSetting))
        {
            // Multiplies rather than replaces, so an efficiency of 1 and a percentage value of 1.5
            // give 1.5.
            runtimeSettings.craftingEfficiency *= GameState.instance.gameModeSettings.GetPercentageValue(fieldSetting);
        }
        if (gameModeOverrides.TryGetValue(EGameModeFieldName.Planter_PowerConsumption, out fieldSetting))
        {
            // Replaces consumption outright, and a value of 0 marks the planter as unpowered.
            runtimePowerSettings.kWPowerConsumption = GameState.instance.gameModeSettings.GetIntValue(fieldSetting);
            runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
        }
    }

    public override MachineInstanceList<PlanterInstance, PlanterDefinition> GenerateMachineList()
    {
        var list = new PlanterMachineList();
        list.Init(this);
        return list;
    }

    public override void InitInstance(ref PlanterInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        
        // Output stacks are limited to one item.
        newInstance.GetOutputInventory().SetFixedMaxStackSize(1);

        // One plant slot per inventory cell; e.g. a 2 by 2 inventory gives 4 empty slots.
        int plantCount = inventorySizes[0].x * inventorySizes[0].y;
        newInstance.isRunning = false;
        newInstance.plantSlots = new PlanterInstance.PlantSlot[plantCount];
        for (int i = 0; i < plantCount; i++)
        {
            newInstance.plantSlots[i].MakeEmpty();
        }
    }
    
    /// <summary>
    /// Stays null unless rawBuilderPrefab is a PlanterVisuals. UpdateStreamedVisuals reads its
    /// Length, so a planter needs that prefab type.
    /// </summary>
    [NonSerialized] private int[] slotDynamicMatrixIndices;

    public override void Register(MachineManager machineManager)
    {
        base.Register(machineManager);
        if (rawBuilderPrefab is PlanterVisuals planterVisuals)
        {
            slotDynamicMatrixIndices = planterVisuals.plantMeshDynamicMatrixIndices.ToArray();
        }
    }

    public override void SaveStateData(ref PlanterInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        var newData = new ExtraPlanterSaveData();
        
        for (int slotIndex = 0; slotIndex < inst.plantSlots.Length; slotIndex++)
        {
            var slotData = inst.plantSlots[slotIndex];
            var newSlotData = new ExtraPlanterPlantSlotSaveData();

            // growthTime stores growthProgress, which UpdateGrowth applies again on load.
            newSlotData.seedType = (slotData.state == PlanterInstance.PlantState.Empty) ? -1 : slotData.recipeId;
            newSlotData.growthTime = slotData.growthProgress;
            
            newData.slotData.Add(newSlotData);
        }

        saveData.stateJson = JsonUtility.ToJson(newData);
    }

    public override void LoadStateData(ref PlanterInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, saveData);
        var newData = JsonUtility.FromJson<ExtraPlanterSaveData>(saveData.stateJson);

        if (newData != null)
        {
            var playingCount = 0;
            // Restores only as many slots as both sides have; e.g. 6 saved entries into 4 slots
            // restore the first 4.
            var min = System.Math.Min(newData.slotData.Count, inst.plantSlots.Length);
            
            for (int slotIndex = 0; slotIndex < min; slotIndex++)
            {
                int recipeId = newData.slotData[slotIndex].seedType;
                SchematicsRecipeData recipeData = GameDefines.instance.GetSchematicsRecipeDataById(recipeId);

                // Older saves hold seed input ids, so the recipe is instead looked up as the
                // planter recipe that takes that seed.
                if (SaveState.curSaveFormatVersion < 6)
                {
                    recipeData = GameDefines.instance.GetPlanterRecipeBySeedInputId(newData.slotData[slotIndex].seedType);
                }

                // A missing recipe, or one not crafted by a planter, leaves the slot unchanged.
                if (recipeData != null && recipeData.craftingMethod == CraftingMethod.Planter)
                {
                    inst.plantSlots[slotIndex].InitForRecipe(recipeData);
                    inst.plantSlots[slotIndex].UpdateGrowth(newData.slotData[slotIndex].growthTime);

                    if (inst.plantSlots[slotIndex].state == PlanterInstance.PlantState.Growing)
                    {
                        playingCount++;
                    }
                }
            }

            // Runs only if some restored slot is still Growing after its saved progress was
            // applied.
            inst.isRunning = playingCount > 0;
        }
    }
    
    /// <summary>
    /// Game-mode-adjusted values for this definition, filled by InitOverrideSettings.
    /// </summary>
    public struct PlanterOverrideSettings
    {
        public float craftingEfficiency;
    }
}
