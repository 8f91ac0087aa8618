/*
 * Defines smelters: fuel and speed settings with game-mode overrides, a reset for new instances,
 * per-frame streamed animation and status overlay, and JSON save and load of recipe, fuel and
 * progress. InitOverrideSettings copies the serialized values into runtimeSettings and scales fuel
 * use by the global multiplier. It then applies any per-machine overrides for fuel use, speed and
 * power. UpdateStreamedVisuals treats the smelter as running only when it is crafting, has fuel,
 * and its power satisfaction is above 0.25. That one flag drives the animations, the on/off state
 * and the particles.
 */
using GameAnalyticsSDK;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// converts ore resources into metal resources. can be set to require fuel.
/// </summary>
public class SmelterDefinition : MachineDefinition<SmelterInstance, SmelterDefinition>
{
    public float craftingEfficiency;
    public bool usesFuel;
    public float fuelConsumptionRate;

    [System.NonSerialized]
    public SmelterOverrideSettings runtimeSettings;

    public override bool ShouldTieIdleAudioWithIsOnState()
    {
        return true;
    }

    public struct SmelterOverrideSettings
    {
        public float craftingEfficiency;
        public bool usesFuel;
        public float fuelConsumptionRate;
    }



    protected override FunctionContainerForMachineInstance<SmelterInstance> CreateResourceContainerImplementation()
    {
        // The serialized usesFuel, not the runtime override, decides this argument: it is -1
        // unless usesFuel is set.
        var container = CreateDefaultResourceContainerImplementation(0, 1,
            usesFuel ? 2 : -1);
        container.addResources = SmelterInstance.AddResources;
        container.validateAddResources = SmelterInstance.ValidateAddResources;
        container.getAllResourcesOnDeconstruct = SmelterInstance.GetAllResourcesOnDeconstruct;
        container.refreshInventoryState = SmelterInstance.RefreshInventoryState;
        return container;
    }

    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.Smelter;
    }

    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        var settings = GameState.instance.gameModeSettings;
        //#SETTINGS: handling overrides on smelters!

        runtimeSettings.craftingEfficiency = craftingEfficiency;
        runtimeSettings.usesFuel = usesFuel;
        runtimeSettings.fuelConsumptionRate = fuelConsumptionRate * settings.GetPercentageValue(EGameModeSettingType.General_FuelConsumptionMultiplier);


        // With no override entry for this machine's uniqueId, the base values copied above stay in
        // force.
        if (!settings.machineSettingsLookup.TryGetValue(uniqueId, out var fieldsLookup))
            return;

        if (fieldsLookup.TryGetValue(EGameModeFieldName.Smelter_UsesFuel, out var settingType))
            runtimeSettings.usesFuel = settings.GetBoolValue(settingType);
        if (fieldsLookup.TryGetValue(EGameModeFieldName.Smelter_SpeedMultiplier, out settingType))
            runtimeSettings.craftingEfficiency *= settings.GetPercentageValue(settingType);
        if (fieldsLookup.TryGetValue(EGameModeFieldName.Smelter_PowerConsumption, out settingType))
        {
            runtimePowerSettings.kWPowerConsumption = settings.GetIntValue(settingType);
            // An overridden power draw of 0 marks the smelter as unpowered.
            runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
        }
    }

    public override void InitInstance(ref SmelterInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        //start on default
        newInstance.targetRecipe = null;
        newInstance.currentFuelInfo = null;
        newInstance.progress = 0.0f;
        newInstance.isCrafting = false;
        newInstance.hasFuel = false;
        newInstance.fuelLeft = 0.0f;
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();

        updateStates = UpdateStreamedVisuals;
        // The audio delegate is cleared because UpdateStreamedVisuals refreshes the audio state
        // itself.
        updateAudioStates = null;
    }

    public static void UpdateStreamedVisuals(ref SmelterInstance inst,
        System.Span<Matrix4x4> dynamicLocalMatrices,
        ref StreamedMachineData<SmelterInstance, SmelterDefinition> streamedData, float dt)
    {
        var myDef = streamedData.type;

        const bool showAud = true;

        streamedData.RefreshAudioState();

        var hasPowerGood = inst.powerInfo.powerSatisfaction > 0.25f;
        bool isReallyOnStream = inst.isCrafting && inst.hasFuel && hasPowerGood;
        streamedData.RunAnims(myDef.rawBuilderPrefab.anims, dt, isReallyOnStream, dynamicLocalMatrices);

        if (showAud)
        {
            MachineStatus machineStatus;
            if (inst.targetRecipe != null && !inst.powerInfo.showPowerWarning)
            {
                // Worked case: with a recipe set and no power warning, a fuel-using smelter
                // without fuel shows OutOfFuel. With fuel but not running, it shows Paused. A
                // smelter without fuel use is treated as fueled here.
                machineStatus = (inst.myDef.usesFuel ? inst.hasFuel : true)
                    ? (isReallyOnStream ? MachineStatus.Working : MachineStatus.Paused)
                    : MachineStatus.OutOfFuel;
            }
            else if (inst.powerInfo.showPowerWarning)
                machineStatus = MachineStatus.OutOfPower;
            else if (inst.targetRecipe == null)
                machineStatus = MachineStatus.OutOfIngredients;
            else if (inst.myDef.usesFuel && !inst.hasFuel)
                machineStatus = MachineStatus.OutOfFuel;
            else
                machineStatus = MachineStatus.Working;


            ResourceInfo outputType = null;
            // The overlay shows only the recipe's first output type, or none when there is no
            // recipe or the recipe has no outputs.
            if (inst.targetRecipe != null && inst.targetRecipe.outputTypes.Length > 0)
                outputType = inst.targetRecipe.outputTypes[0];

            streamedData.RefreshOverlayMode(machineStatus, outputType);
        }

        // The on/off state and the particles follow the same running flag as the animations.
        streamedData.ToggleOnOff(isReallyOnStream);
        streamedData.commonData.ToggleAllParticles(isReallyOnStream,
            streamedData.type.bakedData.particleData.Length, ParticleSystemStopBehavior.StopEmitting);
    }

    public override void SaveStateData(ref SmelterInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        var extraData = new ExtraSmelterSaveData
        {
            targetRecipeId = inst.targetRecipe == null ? -1 : inst.targetRecipe.uniqueId,
            fuelType = SaveState.GetIdForResInfo(inst.currentFuelInfo),
            fuelLeft = inst.fuelLeft,
            progress = inst.progress,
            isCrafting = inst.isCrafting,
        };
        saveData.stateJson = JsonUtility.ToJson(extraData);
    }

    public override void LoadStateData(ref SmelterInstance inst, in SaveState.BuildableSaveData saveData)
    {
        // Unlike the gate, the base state is loaded before the smelter fields.
        base.LoadStateData(ref inst, in saveData);
        var extraData = JsonUtility.FromJson<ExtraSmelterSaveData>(saveData.stateJson);
        if (extraData != null)
        {
            // A saved recipe id takes priority. Older saves that carry only targetResType fall
            // back to the default smelting recipe for that resource.
            if (extraData.targetRecipeId >= 0)
                inst.targetRecipe = GameDefines.instance.GetSchematicsRecipeDataById(extraData.targetRecipeId);
            else if (extraData.targetResType >= 0) //for backwards compat
                inst.targetRecipe = GameDefines.instance.GetDefaultSmeltingRecipeForResource(extraData.targetResType);

            inst.currentFuelInfo = SaveState.GetResInfoFromId(extraData.fuelType);
            inst.fuelLeft = extraData.fuelLeft;
            inst.isCrafting = extraData.isCrafting;
            inst.progress = extraData.progress;
        }
    }

    [System.Serializable]
    private class ExtraSmelterSaveData
    {
        public float progress;
        public float fuelLeft;
        public bool isCrafting;
        /// <summary>
        /// SaveStateData never writes this field, so it stays -1 in new saves and is only read on
        /// load.
        /// </summary>
        public int targetResType = -1;
        public int targetRecipeId = -1;
        public int fuelType = -1;
    }
}
