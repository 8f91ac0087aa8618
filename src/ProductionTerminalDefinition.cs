/*
 * Configures production terminals: powered machines whose container never hands resources back.
 * Tier data pairs resource requirements with StationBonuses rewards, and an instance's
 * interactionState tracks progress from -1. Saving writes the state, stored energy and config id
 * as JSON. Loading restores the config and re-marks research tiers already earned, then rebuilds
 * the requirements and trims the inventory to match them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProductionTerminalDefinition : MachineDefinition<ProductionTerminalInstance, ProductionTerminalDefinition> {
	#region CONFIG_STUFF
	[Serializable]
	public struct ResourceRequirementData {
		public ResourceInfo resType;
		public int quantity;
		public override string ToString() {
			return $"'{resType}'x{quantity}";
		}
	}

	[Serializable]
	public struct StationBonuses {
		public List<CoreRewardData> coreRewards;
		public List<Unlock> unlockRewards;
		public TechTreeState.ResearchTier tierUnlock;

		public void CopyFrom(in StationBonuses src) {
			WELVEREL_Utils.CopySimpleStructArray(ref coreRewards, in src.coreRewards);
			WELVEREL_Utils.CopySimpleStructArray(ref unlockRewards, in src.unlockRewards);
			tierUnlock = src.tierUnlock;
		}
		/// <summary>
		/// Returns fresh empty lists, which Combine needs because it appends to them directly.
		/// </summary>
		public static StationBonuses Empty {
			get {
				return new StationBonuses() {
					coreRewards = new List<CoreRewardData>(),
					unlockRewards = new List<Unlock>(),
					tierUnlock = TechTreeState.ResearchTier.NONE
				};
			}
		}
		public void Clear() {
			if (coreRewards == null) { coreRewards = new List<CoreRewardData>(); } else { coreRewards.Clear(); }
			if (unlockRewards == null) { unlockRewards = new List<Unlock>(); } else { unlockRewards.Clear(); }
			tierUnlock = TechTreeState.ResearchTier.NONE;
		}
        /// <summary>
        /// Appends both reward lists and ORs the tier flags. This side's lists must already exist,
        /// as Empty or Clear ensure.
        /// </summary>
        public void Combine(in StationBonuses other) {
            coreRewards.AddRange(other.coreRewards);
            unlockRewards.AddRange(other.unlockRewards);
            tierUnlock |= other.tierUnlock;
        }
	}

	#region UPGRADE_TIERS

	[Serializable]
	public class UpgradeTier {

		public StationBonuses bonuses;
		public ResourceRequirementData[] resourcesRequired = new ResourceRequirementData[0];
    }
	#endregion
	#endregion CONFIG_STUFF

	#region ACTUAL_DEFN

	public StationBonuses discoveryReward;
	public List<UpgradeTier> tierChanges;
	public MachineInstanceRef<ProductionTerminalInstance> primary;

	protected override FunctionContainerForMachineInstance<ProductionTerminalInstance> CreateResourceContainerImplementation() {
		FunctionContainerForMachineInstance<ProductionTerminalInstance> impl = CreateDefaultResourceContainerImplementation(0, 0, -1);
		impl.getCurEfficiency = impl.CreateGetCurEfficiency(runtimePowerSettings.isPowered);
		impl.validateAddResources = ProductionTerminalInstance.ValidateAddResources;
		impl.addResources = ProductionTerminalInstance.AddResources;
		// Take and peek always return empty lists, so nothing can be pulled out of a terminal.
		impl.takeAll = (ref ProductionTerminalInstance machine) => new List<ResourceStack>();
		impl.peekResourcesToTake = (ref ProductionTerminalInstance machine) => new List<ResourceStack>();
		return impl;
	}

	public override MachineTypeEnum GetInstanceType() {
		return MachineTypeEnum.ProductionTerminal;
	}

	public float energyCapacity = 150000;
	public float energyChargeRate = 2500;
	public override void InitInstance(ref ProductionTerminalInstance newInstance) {
		base.InitInstance(ref newInstance);
		// At -1, LoadStateData grants no research for this terminal.
		newInstance.interactionState = -1;
		newInstance.powerInfo.isGenerator = true;
		newInstance.powerInfo.powerSatisfaction = 1;
		newInstance.resourcesRequired = new ResourceRequirementData[7];
		// Switches to per-slot sizes once, reinitialising the inventory so its slots follow the
		// new mode.
		if(newInstance.GetInputInventory().slotSizeMode != Inventory.SlotSizeSettings.PerSlotOverride) {
			newInstance.GetInputInventory().slotSizeMode = Inventory.SlotSizeSettings.PerSlotOverride;
			newInstance.GetInputInventory().InitData();
		}
	}

	// don't serialize any of these types outside of this copy behavior
    [Serializable]
	private class ExtraProductionTerminalSaveData {
		public float energy;
		public int configId;
		public int state = -1;
	}

	public override void SaveStateData(ref ProductionTerminalInstance inst, ref SaveState.BuildableSaveData saveData) {
		base.SaveStateData(ref inst, ref saveData);
		ExtraProductionTerminalSaveData jsonData = new ExtraProductionTerminalSaveData();
		jsonData.state = inst.interactionState;
		jsonData.energy = inst.mostEnergyAvailable;
		// Without a config, configId stays 0.
		if (inst.myConfig != null) { jsonData.configId = inst.myConfig.uniqueId; }
		saveData.stateJson = JsonUtility.ToJson(jsonData);
	}

	/// <summary>
	/// The config and requirements are set before the base load, and the inventory is sanitized
	/// after it, so restored contents are checked against current requirements.
	/// </summary>
	public override void LoadStateData(ref ProductionTerminalInstance inst, in SaveState.BuildableSaveData saveData) {
		ExtraProductionTerminalSaveData jsonData = JsonUtility.FromJson<ExtraProductionTerminalSaveData>(saveData.stateJson);
		if (jsonData != null) {
			inst.interactionState = jsonData.state;
			inst.SetConfig(GameDefines.instance.GetProdTerminalConfigById(jsonData.configId));
			// State 0 grants the discovery tier. State 2 also grants the unlocked tiers of config
			// tiers 0 and 1, capped by the tier count.
			if (inst.interactionState >= 0 && inst.myConfig != null) {
				// load state should already have found what research was unlocked
				TechTreeState.instance.MarkResearchTiersAvailable(inst.myConfig.discoveryGrantedTier);
				for (int i = 0; i < inst.interactionState && i < inst.myConfig.tiers.Count; i++) {
					TechTreeState.instance.MarkResearchTiersAvailable(inst.myConfig.tiers[i].unlockedTier);
				}
			}
			inst.mostEnergyAvailable = jsonData.energy;
		}
		inst.RefreshResourceRequirements();
		base.LoadStateData(ref inst, in saveData);
		inst.SanitizeInventoryToMatchRequirements();
	}
    #endregion
    [Serializable]
	public struct CoreRewardData {
		public ResearchCoreDefinition.CoreType coreType;
		public int quantity;
	}
}
