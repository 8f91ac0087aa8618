/*
 * Configures threshers as machines. It builds their resource container with thresher-specific add,
 * validate and deconstruct functions. It applies game-mode overrides to crafting speed and power,
 * and copies the resulting settings into new instances. It drives streamed visuals (on/off state,
 * audio, animation, status overlay, particles) from crafting, fuel and power state. It also saves
 * and loads fuel, schematic and progress as JSON.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class ThresherDefinition : MachineDefinition<ThresherInstance, ThresherDefinition>
{
	public float craftingEfficiency = 1.0f;
	public float fuelConsumptionRate = 1.0f;
	public bool usesFuel;

	[NonSerialized] public ThresherOverrideSettings runtimeSettings;

	public override bool ShouldTieIdleAudioWithIsOnState()
	{
		return true;
	}

	protected override FunctionContainerForMachineInstance<ThresherInstance> CreateResourceContainerImplementation()
	{
		// The third argument is 2 when fuel is used and -1 otherwise; the default add, validate
		// and deconstruct functions are then replaced with the thresher's own.
		var funcContainer = CreateDefaultResourceContainerImplementation(0, 1, usesFuel ? 2 : -1);

		funcContainer.addResources = ThresherInstance.AddResources;
		funcContainer.validateAddResources = ThresherInstance.ValidateAddResources;
		funcContainer.getAllResourcesOnDeconstruct = ThresherInstance.GetAllResourcesOnDeconstruct;
		
		return funcContainer;
	}

	public override MachineTypeEnum GetInstanceType()
	{
		return MachineTypeEnum.Thresher;
	}

	public override void InitOverrideSettings()
	{
		base.InitOverrideSettings();
		
		// Efficiency is reset to the base value before any multiplier, so repeated calls do not
		// compound. Example: if GetPercentageValue returns 1.5, an efficiency of 1.0 becomes 1.5.
		runtimeSettings.craftingEfficiency = craftingEfficiency;

		var gameModeSettings = GameState.instance.gameModeSettings;
		// With no settings for this uniqueId, the base efficiency and power stay.
		if (!gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var machineSettings))
		{
			return;
		}

		if (machineSettings.TryGetValue(EGameModeFieldName.Thresher_SpeedMultiplier, out var settingType))
		{
			runtimeSettings.craftingEfficiency *= gameModeSettings.GetPercentageValue(settingType);
		}

		if (machineSettings.TryGetValue(EGameModeFieldName.Thresher_PowerConsumption, out settingType))
		{
			// The override replaces the power draw, and a value of 0 or less marks the machine as
			// unpowered.
			runtimePowerSettings.kWPowerConsumption = gameModeSettings.GetIntValue(settingType);
			runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
		}
	}

	public override void InitInstance(ref ThresherInstance newInstance)
	{
		base.InitInstance(ref newInstance);

		newInstance.usesFuel = usesFuel;
		// The instance takes the override-adjusted efficiency, so InitOverrideSettings must have
		// run first; fuel consumption is copied unmodified.
		newInstance.craftingEfficiency = runtimeSettings.craftingEfficiency;
		newInstance.energyConsumption = fuelConsumptionRate;
		newInstance.currentFuelInfo = null;

		newInstance.ClearCrafting();
	}

	protected override void CacheUpdateDelegates()
	{
		base.CacheUpdateDelegates();

		// Installed after the base caches its delegates, so it replaces the base state updater.
		updateStates = UpdateStreamedVisuals;
	}

	public static void UpdateStreamedVisuals(ref ThresherInstance inst, Span<Matrix4x4> dynamicLocalMatrices,
		ref StreamedMachineData<ThresherInstance, ThresherDefinition> streamedData, float dt)
	{
		var myDef = streamedData.type;
		// A fuel machine lacks fuel only when fuelLeft is 0 or less and its fuel inventory is
		// empty. Power is checked only for machines without fuel. Animation, on-state and
		// particles run only while crafting with neither lack.
		var lackFuel = inst.usesFuel && inst.fuelLeft <= 0 && inst.GetFuelInventory().isEmpty;
		var lackPower = !inst.usesFuel && inst.powerInfo.showPowerWarning;
		var shouldPlayAnim = inst.isCrafting && !lackFuel && !lackPower;
		
		streamedData.ToggleOnOff(shouldPlayAnim);
		streamedData.RefreshAudioState();
		streamedData.RunAnims(myDef.rawBuilderPrefab.anims, dt, shouldPlayAnim, dynamicLocalMatrices);
		MachineStatus displayStatus;

		var inputResource = SaveState.GetResInfoFromId(inst.GetInputInventory().GetFirstResourceType());
		// The status is chosen in order. With input, no power warning and fuel if needed, it is
		// Working or Paused by isOn. Otherwise it is OutOfFuel, then OutOfPower, and Working as
		// the last fallback, for example with empty input and nothing else wrong.
		if (inputResource != null && !inst.powerInfo.showPowerWarning && (!inst.myDef.usesFuel || inst.hasFuel))
		{
			displayStatus = inst.isOn ? MachineStatus.Working : MachineStatus.Paused;
		}
		else if (inst.myDef.usesFuel && !inst.hasFuel)
		{
			displayStatus = MachineStatus.OutOfFuel;
		}
		else if (inst.powerInfo.showPowerWarning)
		{
			displayStatus = MachineStatus.OutOfPower;
		}
		else
		{
			displayStatus = MachineStatus.Working;
		}

		streamedData.RefreshOverlayMode(displayStatus, inputResource);
		
		streamedData.commonData.ToggleAllParticles(shouldPlayAnim, myDef.bakedData.particleData.Length,
			ParticleSystemStopBehavior.StopEmitting);
	}

	public override void SaveStateData(ref ThresherInstance inst, ref SaveState.BuildableSaveData saveData)
	{
		base.SaveStateData(ref inst, ref saveData);

		// A missing schematic is stored as -1.
		var extraData = new ExtraThresherSaveData()
		{
			fuelType = SaveState.GetIdForResInfo(inst.currentFuelInfo),
			fuelLeft = inst.fuelLeft,
			curSchematic = inst.curSchematic != null ? inst.curSchematic.uniqueId : -1,
			curPlantProgress = inst.progress,
			isCrafting = inst.isCrafting
		};
		saveData.stateJson = JsonUtility.ToJson(extraData);
	}

	public override void LoadStateData(ref ThresherInstance inst, in SaveState.BuildableSaveData saveData)
	{
		base.LoadStateData(ref inst, saveData);

		var extraData = JsonUtility.FromJson<ExtraThresherSaveData>(saveData.stateJson);

		if (extraData != null)
		{
			inst.currentFuelInfo = SaveState.GetResInfoFromId(extraData.fuelType);
			inst.fuelLeft = extraData.fuelLeft;
			inst.curSchematic = GameDefines.instance.GetSchematicsRecipeDataById(extraData.curSchematic);
			// lastSchematic keeps the schematic loaded by id, even if curPlant replaces
			// curSchematic below.
			inst.lastSchematic = inst.curSchematic;
			
			// SaveStateData never writes curPlant, so this lookup runs only for data that carries
			// a positive curPlant.
			if (extraData.curPlant > 0)
			{
				inst.curSchematic = GameDefines.instance.GetThreshingRecipeForResource(extraData.curPlant);
			}
			
			inst.progress = extraData.curPlantProgress;
			inst.isCrafting = extraData.isCrafting;
		}
	}

	[Serializable]
	private class ExtraThresherSaveData
	{
		/// <summary>
		/// JsonUtility keeps these initial values for keys absent from the JSON, so -1 means none.
		/// </summary>
		public int fuelType = -1;
		public float fuelLeft;

		public int curPlant = -1;
		public float curPlantProgress;
		public int curSchematic = -1;
		public bool isCrafting;
	}
	
	/// <summary>
	/// Runtime result of InitOverrideSettings; the NonSerialized field holding it is not saved with
	/// the asset.
	/// </summary>
	public struct ThresherOverrideSettings
	{
		public float craftingEfficiency;
	}
}
