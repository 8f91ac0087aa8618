/*
 * Tech tree entry asset. It holds authored data such as localized name and description keys, core
 * costs, dependencies, scan count, tier and category. Runtime state lives in
 * TechTreeState.instance.unlockStates at uniqueId, and most properties read it through
 * GetUnlockState. RequiredCores.TotalCost and GetActivationEnergy scale costs by game mode
 * settings, and GetDynamicValueText builds a number for description text from an unlocked upgrade
 * or a setting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unlock : UniqueIdScriptableObject
{
	public enum TechCategory
	{
		Terraforming,
		Synthesis,
		Logistics,
		Transportation,
		Energy,
		Science,
		Construction,
		/// <summary>
		/// NUM_CATEGORIES equals 7, the number of entries above it, and CoreTech comes after it
		/// with value 8.
		/// </summary>
		NUM_CATEGORIES,
		CoreTech
	}

	public enum DynamicValueReplacementType
	{
		None,
		CoreBoost_Mining,
		CoreBoost_Threshing,
		CoreBoost_Smelting,
		CoreBoost_Power,
		CoreBoost_Assembly,
		StackSize_Base
	}

	[Serializable]
	public struct RequiredCores
	{
		public ResearchCoreDefinition.CoreType type;

		public int number;

		[Tooltip("True means the amount will not affected by the CoreCostMultiplier Game Mode Setting")]
		public bool amountLocked;

		/// <summary>
		/// A locked amount ignores all settings. Otherwise the no-recipe setting makes it free;
		/// failing that, number is multiplied by the multiplier and rounded up, so 5 cores at a
		/// multiplier of 1.5 cost 8.
		/// </summary>
		public int TotalCost
		{
			get
			{
				if (amountLocked)
				{
					return number;
				}
				if (GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_AllResourcesNoRecipe))
				{
					return 0;
				}
				return WELVEREL_Utils.CeilToInt(GameState.instance.gameModeSettings.GetPercentageValue(EGameModeSettingType.General_CoreCostMultiplier) * (float)number);
			}
		}
	}

	/// <summary>
	/// Not serialized; only displayNameHash is stored with the asset, and the same holds for
	/// description.
	/// </summary>
	[NonSerialized]
	public string displayName;

	public string displayNameHash;

	[TextArea]
	[NonSerialized]
	public string description;

	public string descriptionHash;

	public List<RequiredCores> coresNeeded = new List<RequiredCores>();

	public List<Unlock> dependencies = new List<Unlock>();

	public Unlock dependency1;

	public Unlock dependency2;

	public Sprite sprite;

	public Sprite categorySprite
	{
		get
		{
			List<Sprite> techCategorySprites = GameDefines.instance.techCategorySprites;
			// Modulo keeps the index in range, so CoreTech (8) with 7 sprites wraps to index 1.
			return techCategorySprites[(int)category % techCategorySprites.Count];
		}
	}

	public int numScansNeeded;

	public float treePosition;

	public TechCategory category;

	public float scanDuration;

	public TechTreeState.ResearchTier requiredTier;

	public bool isCoreTech;

	public int priority;

	public bool isDebugTech;

	public bool isNew => _isNew;

	/// <summary>
	/// Not serialized, so it starts true again on every load.
	/// </summary>
	[NonSerialized]
	private bool _isNew = true;

	public bool discovered => GetUnlockState().isDiscovered;

	public List<SchematicsRecipeData> unlockedRecipes => GetUnlockState().unlockedRecipes;

	public List<UpgradeInfo> unlockedUpgrades => GetUnlockState().unlockedUpgrades;

	public bool isActive => GetUnlockState().isActive;

	/// <summary>
	/// True exactly when IsFullyScanned is false.
	/// </summary>
	public bool blockedByScans => GetUnlockState().scansCompleted < numScansNeeded;

	public int curScanCount => GetUnlockState().scansCompleted;

	public DynamicValueReplacementType dynamicValueReplacementType;

	/// <summary>
	/// Returns by reference, so callers can change the stored state in place. uniqueId is used
	/// directly as the array index.
	/// </summary>
	public ref TechTreeState.UnlockState GetUnlockState()
	{
		return ref TechTreeState.instance.unlockStates[uniqueId];
	}

	public bool CanResearch()
	{
		return TechTreeState.instance.CanResearchTech(uniqueId);
	}

	public bool IsFullyScanned()
	{
		return GetUnlockState().scansCompleted >= numScansNeeded;
	}

	public void ClearIsNew()
	{
		_isNew = false;
		// Unlike SetNew, this records the id as acknowledged and recounts the new techs.
		GameState.instance.acknowledgedUnlocks.Add(uniqueId);
		GameState.instance.RefreshNumNewTechs();
	}

	public void SetNew(bool newState)
	{
		_isNew = newState;
	}

	public bool ShouldShowNotification()
	{
		// Notifies only for a normal tech that is new, discovered, and within a tier the tree
		// already has.
		return !isDebugTech && !isCoreTech && isNew && discovered && TechTreeState.instance.HasTier(requiredTier);
	}

	public int GetActivationEnergy()
	{
		int num = 0;
		List<int> coreActivationEnergyCosts = GameDefines.instance.coreActivationEnergyCosts;
		float percentageValue = GameState.instance.gameModeSettings.GetPercentageValue(EGameModeSettingType.General_CoreEnergyCostMultiplier);
		for (int i = 0; i < coresNeeded.Count; i++)
		{
			int num2 = (int)coresNeeded[i].type;
			// Types beyond the end of the cost list use its last entry. For example, 3 cores at
			// cost 10 with a multiplier of 1.25 give 37.5, which rounds up to 38.
			int num3 = WELVEREL_Utils.CeilToInt(coresNeeded[i].TotalCost * coreActivationEnergyCosts[Math.Min(num2, coreActivationEnergyCosts.Count - 1)] * percentageValue);
			num += num3;
		}
		return num;
	}

	public string GetDynamicValueText()
	{
		// None gives null, while a core boost with no upgrades, or an unhandled type, gives an
		// empty string.
		if (dynamicValueReplacementType == DynamicValueReplacementType.None)
		{
			return null;
		}
		switch (dynamicValueReplacementType)
		{
		case DynamicValueReplacementType.CoreBoost_Mining:
		case DynamicValueReplacementType.CoreBoost_Smelting:
		case DynamicValueReplacementType.CoreBoost_Assembly:
		case DynamicValueReplacementType.CoreBoost_Power:
		case DynamicValueReplacementType.CoreBoost_Threshing:
		{
			if (unlockedUpgrades.Count == 0)
			{
				return "";
			}
			// Only the first unlocked upgrade counts. An efficiency of 1.0 and an upgrade value of
			// 25 give 0.25, shown as "0.25".
			float num2 = GameState.instance.gameModeSettings.GetPercentageValue(EGameModeSettingType.Machines_ResearchCoresClusterEfficiency) * (float)unlockedUpgrades[0].value * 0.01f;
			return $"{num2:0.00}";
		}
		case DynamicValueReplacementType.StackSize_Base:
		{
			int num = GameState.instance.gameModeSettings.GetIntValue(EGameModeSettingType.Machines_InsertersBaseStackSize);
			return $"{num}";
		}
		default:
			return "";
		}
	}
}
