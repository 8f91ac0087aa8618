/*
 * Holds the run-wide game state and the component that owns it. GameLogic builds a GameState when
 * it is constructed, calls Init on it in OnEnable and again in ResetGameState, and exposes it
 * through GameState.instance, which returns null while no GameLogic is registered. GameState keeps
 * upgrade values in a fixed array of slots that named getters read. PrepForStateRefresh copies
 * those slots into shared static multiplier tables for fuel, power and research cores. GameState
 * also tracks spawn points, key items, players and per-menu notification counts. GameLogic owns a
 * rewindable per-frame allocator that is set up in Awake, rewound in each Update and disposed in
 * OnDestroy, and it drives the save icon and autosave in LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GPUInstancer;
using UnityEngine;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using System.Reflection;
using NaughtyAttributes;


[Serializable]
public class GameState
{
	public static GameState instance
	{
		get
		{
			if (GameLogic.instance == null)
				return null;
			return GameLogic.instance.gameState;
		}
	}
	
	public RailRunnerState zipGrinderState;
	public int levelSeed = 123412345;
	public bool isHost = true;
	/// <summary>
	/// The outer index is a tier, compared against a production terminal config's uniqueId in the
	/// spawn lookups. RegisterSpawnLocation grows this list on demand, so a tier with no registered
	/// spawns can still have an empty inner list.
	/// </summary>
	public List<List<PlayerSpawnInfo>> tierToSpawnLocations = new List<List<PlayerSpawnInfo>>();
	/// <summary>
	/// Keys are stored lowercased by RegisterSpawnLocation, and TryGetDebugSpawnInfo lowercases its
	/// query, so lookups ignore case. Spawns stored here are never added to tierToSpawnLocations.
	/// </summary>
	public Dictionary<string, PlayerSpawnInfo> debugSpawnLocations = new Dictionary<string, PlayerSpawnInfo>();
    public SaveState saveState = new SaveState();	
    public GPUI_Manager gpuiManager = new GPUI_Manager();
	/// <summary>
	/// The string key is not the network id: the netId lookups scan the values.
	/// GetSpawnInfoClosestToHost looks for the key "host".
	/// </summary>
	public Dictionary<string, NetworkedPlayer> allPlayers = new Dictionary<string, NetworkedPlayer>();

	//chunkID and its recipe instances
	public Dictionary<int, HashSet<PropStreaming.InstanceLookup>> chunksToRecipeFragsMap = new Dictionary<int, HashSet<PropStreaming.InstanceLookup>>();
	//mapping for configs to resourceGateInstance, used for visualization
	public Dictionary<int, GenericMachineInstanceRef> resourceGateLookupByConfigType = new Dictionary<int, GenericMachineInstanceRef>();
	public List<SolarEntity> solarCrystals = new List<SolarEntity>();


	public HashSet<DatabankEntryData> discoveredDatabankEntries = new HashSet<DatabankEntryData>();
	public HashSet<DatabankEntryData> readDatabankEntries = new HashSet<DatabankEntryData>();

	/// <summary>
	/// Unique ids of held key items. AddKeyItem keeps it free of duplicates, so a linear scan finds
	/// at most one match.
	/// </summary>
	public List<int> curKeyItems = new List<int>();
	public AppliedVoxelChanges voxelChanges = new AppliedVoxelChanges();
	
	public Dictionary<int, ProductionTerminalVisuals> registeredProductionTerminals =
		new Dictionary<int, ProductionTerminalVisuals>();
	public Dictionary<int, PreBuiltMachine> registeredPrebuiltProductionTerminals = 
		new Dictionary<int, PreBuiltMachine>();
	public List<PreBuiltMachine> prebuiltMachines = new List<PreBuiltMachine>();

	#region HoloPedia

	public Dictionary<int, int> unlockedLogEntries = new Dictionary<int, int>();
	public HashSet<int> acknowledgedLogEntries = new() ;
	public HashSet<int> acknowledgedUnlocks = new();
	public HashSet<int> acknowledgedQuestTasks = new();
	public HashSet<int> pinnedQuestTasks = new();
	public HashSet<int> storedQuestTasks = new();
	public HashSet<int> shownQuestTasks = new();
	public HashSet<int> omniseekerDiscoveredFrequencies = new();
	/// <summary>
	/// Indexed by CarouselMenu.CarouselMenuType cast to int, so the length must cover every value of that
	/// enum that gets refreshed.
	/// </summary>
	public int[] newMenuNotificationCount = new int[9];

	#endregion

	public Dictionary<int, int> recipeDefaults = new();
	[Header("Research Cores State")]
	public TechTreeState techTree = new TechTreeState();

	[Header("Upgrades")]
    public UpgradeState[] upgradeStates = new UpgradeState[53];
	public float playerSmeltingSpeed = 1.0f;
	public float pickaxeSpeed = 1.0f;

    public float lowGravityMultiplier = 0.3f;
    public int terraformHeatCapacity = 100;

	[Header("Machine Damage")]
	public DamageManager damageManager = new DamageManager();

	public int prevMachinesPlayingAudioCount;

	public int quickAccessMenuIndex = 0;

	/// <summary>
	/// Starts false, so the first refresh that sees crankConnectEnabled true counts as a change and
	/// flags the generators.
	/// </summary>
	private bool prevCrankConnectState = false;

	public bool lockControls;

	/// <summary>
	/// Indexed by resource uniqueId; Init sizes it to GameDefines.GetMaxResId() entries.
	/// </summary>
	public float[] fuelMultipliers;

	public GameInstanceSettings gameModeSettings;

	/// <summary>
	/// Reused between GetSpawnInfo calls and cleared at the start of each one, so every tier is
	/// scanned at most once per lookup.
	/// </summary>
	private HashSet<int> _cacheCheckedRespawnPTs = new HashSet<int>(3);

    #region Upgrades Getters
    /// <summary>
    /// Base slot count plus the bonus in slot 0. For example, a base of 10 with slot 0 at 2 gives
    /// 12.
    /// </summary>
    public int nonEncumberedSlotsCount => GameDefines.instance.baseEncumbranceSlotCount + upgradeStates[0].intVal;
	public float playerCraftingSpeed => upgradeStates[1].floatVal;
	public float walkSpeed => upgradeStates[4].floatVal;
	public int stackInserterSize => upgradeStates[3].intVal;
    public int numToolbarRows => upgradeStates[14].intVal;
    public int cableLengthUpgrade => upgradeStates[16].intVal;
    public int hvcLength => upgradeStates[17].intVal;
	public float terraformSpeed => upgradeStates[12].floatVal;
    public int terraformTunnelTier => upgradeStates[10].intVal;
    public int terraformSlopedTunnelTier => upgradeStates[11].intVal;
    public int terraformFillTier => upgradeStates[7].intVal;
    public int terraformFlattenTier => upgradeStates[8].intVal;
    public int terraformAddTier => upgradeStates[6].intVal;
    public int terraformSubtractTier => upgradeStates[9].intVal;

    /// <summary>
    /// Slot 37 acts as a flag: only the exact value 1 enables the feature.
    /// </summary>
    public bool crankConnectEnabled => upgradeStates[37].intVal == 1;

    public float crankManualGenerationMultiplier => upgradeStates[52].floatVal;
    public float accumulatorCapacity => upgradeStates[26].floatVal;
    public float jumpHeight => upgradeStates[18].floatVal;


    public float railRunHookSpeedMultiplier => upgradeStates[33].floatVal;

    public int railRunMaxBatchSizeUpgrade => upgradeStates[44].intVal;
    /// <summary>
    /// The upgrade value is subtracted from 1, so slot 42 at 0.3 gives 0.7. The next getter uses
    /// slot 43 the same way.
    /// </summary>
    public float railRunSpikeUsageMultiplier => 1f - upgradeStates[42].floatVal;
    public float railRunOperatingSpeedMultiplier => 1f - upgradeStates[43].floatVal;

    public bool machineOverclockingEnabled => upgradeStates[45].intVal == 1;
    public bool techDeactivationEnabled => upgradeStates[46].intVal == 1;
    public int massCollectSize => upgradeStates[39].intVal;
    public int massEraseSize => upgradeStates[40].intVal;
    public int explosiveTier => upgradeStates[41].intVal;
    public bool voltageStepperPowerConsumptionEnabled => upgradeStates[28].intVal == 1;
    public float coolantEfficiency => upgradeStates[25].floatVal;
    public int blastSmelterMultiples => upgradeStates[48].intVal;
    public int blastDrillMultiples => upgradeStates[49].intVal;
    public int blastSmelterIterations => upgradeStates[50].intVal;
    public int verticalHeightMaxLimit => upgradeStates[51].intVal;

    #endregion

    /// <summary>
    /// Both flags are set only from gameModeSettings in ApplyInitialRuntimeGameplaySettings.
    /// </summary>
    public bool bigHeadModeOn { get; private set; }
	public bool ragdollModeOn { get; private set; }

    public void Init()
	{
        // UnityEngine.Random.Range with ints excludes the upper bound, so the seed can be any int
        // except Int32.MaxValue.
        levelSeed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
		gpuiManager.Init();
		gameModeSettings.InitWithDefaultValues();
		// Ore per voxel is set here from the default settings, and set again in
		// ApplyInitialRuntimeGameplaySettings once the actual settings are known.
		voxelChanges.SetOrePerVoxel(gameModeSettings.GetIntValue(EGameModeSettingType.World_OrePerVoxel));

        // Slots that get no Init call below, such as 24 and 47 that PrepForStateRefresh reads, are
        // left at the value the new array gives them.
        upgradeStates = new UpgradeState[53];

		upgradeStates[1].Init(1.0f);
		upgradeStates[2].Init(1.0f);
		upgradeStates[34].Init(1.0f);
		upgradeStates[35].Init(1.0f);
		upgradeStates[36].Init(1.0f);
		upgradeStates[27].Init(1.0f);

		upgradeStates[4].Init(1.0f);
		upgradeStates[18].Init(1.0f);
		
		upgradeStates[15].Init(150);
		
		upgradeStates[3].Init(3);
		upgradeStates[14].Init(2);

        upgradeStates[16].Init(0);
		upgradeStates[17].Init(0);
		
		upgradeStates[12].Init(1.0f); 
		upgradeStates[6].Init(0);
		upgradeStates[7].Init(0);
		upgradeStates[8].Init(0);
		upgradeStates[9].Init(0);
		upgradeStates[10].Init(0);
		upgradeStates[11].Init(0);
		upgradeStates[22].Init(0.0f);
		upgradeStates[19].Init(0.0f);
		upgradeStates[23].Init(0.0f);
		upgradeStates[20].Init(0.0f);
		upgradeStates[21].Init(0.0f);
		upgradeStates[37].Init(0);
		upgradeStates[52].Init(1f);

		upgradeStates[26].Init(1f);

        upgradeStates[38].Init(0.0f);
		upgradeStates[29].Init(0.0f);
		upgradeStates[30].Init(0.0f);
		upgradeStates[31].Init(0.0f);
		upgradeStates[32].Init(0.0f);
		// Every resource starts at a fuel multiplier of 1. PrepForStateRefresh later overwrites
		// only the entries for upgradeable fuels.
		fuelMultipliers = new float[GameDefines.GetMaxResId()];
		for (int i = 0; i < fuelMultipliers.Length; i++)
		{
			fuelMultipliers[i] = 1f;
		}
		// This is a shared static table indexed by (int)MachineTypeEnum. It is reset to 1 on every
		// Init, so a second GameState also resets it for the first.
		PowerNetwork.powerConsumptionMultipliers = new float[34];
		for (int i = 0; i < PowerNetwork.powerConsumptionMultipliers.Length; i++)
		{
			PowerNetwork.powerConsumptionMultipliers[i] = 1f;
		}

		upgradeStates[0].Init(0);
		upgradeStates[44].Init(0);
		upgradeStates[42].Init(0.0f);
		upgradeStates[43].Init(0.0f);
		upgradeStates[33].Init(1f);
		upgradeStates[46].Init(0);

		upgradeStates[39].Init(0);
		upgradeStates[40].Init(0);
		upgradeStates[45].Init(0);
		upgradeStates[41].Init(0);
		upgradeStates[28].Init(1);
		upgradeStates[25].Init(0.0f);
		upgradeStates[48].Init(0);
		upgradeStates[49].Init(0);
		upgradeStates[50].Init(2);
		upgradeStates[51].Init(20);

		// One entry for each CoreType value, all starting at 1. PrepForStateRefresh later
		// overwrites indices 0 and 2.
		TechTreeState.coreEffiencyMultipliers = new float[Enum.GetValues(typeof(ResearchCoreDefinition.CoreType)).Length];
		for (int i = 0; i < TechTreeState.coreEffiencyMultipliers.Length; i++)
		{
			TechTreeState.coreEffiencyMultipliers[i] = 1.0f;
		}

		newMenuNotificationCount = new int[9];
    }

    /// <summary>
    /// Call this before a state refresh. It resets the tech tree's per-frame state, flags crank
    /// generators if the crank setting changed, then rebuilds the multipliers from the current
    /// upgrade slots. Fuel and core values are 1 plus the upgrade, so slot 38 at 0.25 gives fuel
    /// 1.25. Power values are 1 minus the upgrade, so slot 29 at 0.2 makes drills use 0.8 of their
    /// base power.
    /// </summary>
    public void PrepForStateRefresh(bool isRefresh)
    {
		TechTreeState.instance.ResetAtStartOfFrame();
		RefreshCrankGeneratorConnections();
		GameDefines gameDefs = GameDefines.instance;
		for (int i = 0; i < gameDefs.upgradeableFuel.Count; i++)
		{
			int uniqueId = gameDefs.upgradeableFuel[i].uniqueId;
			// Only entries that pass the fuel check change; every other resource keeps its earlier
			// multiplier.
			if (GameDefines.IsResIdFuel(uniqueId))
			{
				fuelMultipliers[uniqueId] = 1.0f + upgradeStates[38].floatVal;
			}
		}
		TechTreeState.coreEffiencyMultipliers[0] = 1.0f + upgradeStates[47].floatVal;
		TechTreeState.coreEffiencyMultipliers[2] = 1.0f + upgradeStates[24].floatVal;
		// Each electric machine reads its own power-consumption upgrade slot, 29 to 32.
		PowerNetwork.powerConsumptionMultipliers[(int)MachineTypeEnum.Drill] = 1.0f - upgradeStates[29].floatVal;
		PowerNetwork.powerConsumptionMultipliers[(int)MachineTypeEnum.Thresher] = 1.0f - upgradeStates[30].floatVal;
		PowerNetwork.powerConsumptionMultipliers[(int)MachineTypeEnum.Smelter] = 1.0f - upgradeStates[31].floatVal;
		PowerNetwork.powerConsumptionMultipliers[(int)MachineTypeEnum.Assembler] = 1.0f - upgradeStates[32].floatVal;
	}

	//called by PrepForStateRefresh to update all crank gens to consume less energy if toggled on
    private void RefreshCrankGeneratorConnections()
    {
		// This runs only on a change since the last call, so generators are flagged once per
		// toggle and not every refresh. Every active generator's axle connector is then marked to
		// rebuild its connections.
		if (crankConnectEnabled != prevCrankConnectState)
		{
			var machineList = MachineManager.instance.GetMachineList<PowerGeneratorInstance, PowerGeneratorDefinition>(MachineTypeEnum.PowerGenerator);
			if (machineList != null)
			{
				machineList.RunFunctionOnAllActive((ref PowerGeneratorInstance inst) =>
				{
					inst.axleConnector.needRefreshConnections = true;
				});
			}
		}
		// The previous value is updated even when no generator list exists, so that toggle is not
		// replayed later.
		prevCrankConnectState = crankConnectEnabled;
    }
    /// <summary>
    /// Applies the chosen game mode settings to the player, the world and the audio. Cat sounds are
    /// only switched on here, never off.
    /// </summary>
    public void ApplyInitialRuntimeGameplaySettings()
    {
	    Debug.Log("[GameModeSettings] Applying game state settings...");    
	    
		bigHeadModeOn = gameModeSettings.GetBoolValue(EGameModeSettingType.Player_BigHeadMode);
		ragdollModeOn = gameModeSettings.GetBoolValue(EGameModeSettingType.Player_RagdollMode);

		voxelChanges.SetOrePerVoxel(gameModeSettings.GetIntValue(EGameModeSettingType.World_OrePerVoxel));

		if (gameModeSettings.GetBoolValue(EGameModeSettingType.General_CatSounds))
			FlowManager.SetCatSoundsMode(true);
		
		Player.instance.playerFog.SetDarkMode(gameModeSettings.GetBoolValue(EGameModeSettingType.World_DarkMode));

		// Either setting opens the same set of interactions: those flagged for the
		// all-doors-unlocked setting. Animator interactions are toggled with true, and object
		// interactions are toggled.
		if(gameModeSettings.GetBoolValue(EGameModeSettingType.General_AllDoorsUnlocked) ||
		   gameModeSettings.GetBoolValue(EGameModeSettingType.General_NoQuests))
		{
			foreach (var (_, interact) in Interaction.registry)
			{
				if (interact.toggleOnAllDoorsUnlockedCustomSettting)
				{
					if (interact.interactionType == Interaction.InteractionType.ToggleAnimator)
						interact.ToggleAnimation(true);
					else if (interact.interactionType == Interaction.InteractionType.ToggleObject)
						interact.ToggleObject();
				}
			}
		}
	}
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float GetPlayerWalkSpeedMultiplier()
    {
	    // Multiplies the walk speed upgrade (slot 4, starting at 1) by the base speed setting. For
	    // example, 1.2 × 1.5 gives 1.8.
	    return walkSpeed * gameModeSettings.GetPercentageValue(EGameModeSettingType.Player_BaseSpeedMultiplier);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float GetPlayerLowGravityMultiplier()
    {
	    return gameModeSettings.GetBoolValue(EGameModeSettingType.Player_LowGravityMode) ? lowGravityMultiplier : 1.0f;
    }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool CanUseRailRunner()
	{
		return Player.instance.inventory.HasAnyOfResource(GameDefines.instance.zipGrinderResource) ||
		       gameModeSettings.GetBoolValue(EGameModeSettingType.Player_RailrunnerAlwaysAvailable);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool CanUseHoverPack()
	{
		return Player.instance.equipment.hoverPack.hasInInventory ||
		       gameModeSettings.GetBoolValue(EGameModeSettingType.Player_HoverpackAlwaysAvailable);
	}

	public bool TryGetPlayerByNetId(string netId, out NetworkedPlayer networkedPlayer)
	{
		// Text that is not a valid unsigned integer, such as a negative number or letters, makes
		// the lookup fail without scanning any players.
		if (uint.TryParse(netId, out uint parsedNetId))
		{
			return TryGetPlayerByNetId(parsedNetId, out networkedPlayer); 
		}
		networkedPlayer = null;
		return false;
	}
	public bool TryGetPlayerByNetId(uint netId, out NetworkedPlayer networkedPlayer)
	{
		// This is a linear scan over every player, returning the first one whose netId matches.
		foreach (var (_, player) in allPlayers)
		{
			if (player.netId == netId)
			{
				networkedPlayer = player;
				return true;
			}
		}

		networkedPlayer = null;
		return false;
	}
	
	/// <summary>
	/// Null entries and ids already held are ignored, so each key item is stored once.
	/// </summary>
	public void AddKeyItem(KeyItemData entry)
	{
		if (entry == null)
			return;
		
		for (int i = 0; i < curKeyItems.Count; i++)
		{
			if (curKeyItems[i] == entry.uniqueId)
				return;
		}
		curKeyItems.Add(entry.uniqueId);
	}

	public bool CheckForKeyItem(KeyItemData entry)
	{
		if (entry == null)
			return false;
		
		for (int i = 0; i < curKeyItems.Count; i++)
		{
			if (curKeyItems[i] == entry.uniqueId)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Removes the first matching id and stops. If no id matches, it logs an error and changes
	/// nothing.
	/// </summary>
	public void ConsumeKeyItem(KeyItemData entry)
	{
		for (int i = 0; i < curKeyItems.Count; i++)
		{
			if (curKeyItems[i] == entry.uniqueId)
			{
				curKeyItems.RemoveAt(i);
				return;
			}
		}
		Debug.LogError($"Couldn't find key item {entry}!");
	}

	public void RegisterDatabankEntry(DatabankEntryData entry)
	{
		// HashSet.Add returns false for an entry that is already discovered. In that case nothing
		// is logged to the system log and the count is not refreshed.
		if (discoveredDatabankEntries.Add(entry))
		{
			UIManager.instance.systemLog.NewDatabankEntry(entry);
			RefreshNumNewDatabankEntries();
		}
		else
		{
			Debug.LogError("Trying to add previously discovered entry " + entry.name + " to list of discovered entries", entry);
		}
	}

	public void RegisterSpawnLocation(in PlayerSpawnInfo spawnInfo)
	{
		if (!string.IsNullOrEmpty(spawnInfo.debugId))
		{
			if (!debugSpawnLocations.TryAdd(spawnInfo.debugId.ToLower(), spawnInfo))
			{
				Debug.LogError("Trying to add multiple debug spawn points: " + spawnInfo.debugId);
			}
			return;
		}
		
		// Adds empty lists until the tier index exists. For example, with 1 list and tier 3, lists
		// for indices 1, 2 and 3 are added, then the spawn goes into list 3.
		for (int i = tierToSpawnLocations.Count; i < spawnInfo.tier + 1; i++)
		{
			tierToSpawnLocations.Add(new List<PlayerSpawnInfo>());
		}

		tierToSpawnLocations[spawnInfo.tier].Add(spawnInfo);
	}

	public PlayerSpawnInfo GetSpawnInfoClosestToHost()
	{
		// Uses the host's position when a player is stored under the "host" key; otherwise it uses
		// the local player's position.
		if (allPlayers.TryGetValue("host", out var hostPlayer))
		{
			return GetSpawnInfo(hostPlayer.transform.position);
		}
		return GetSpawnInfoClosestToPlayer();
	}
	
	public PlayerSpawnInfo GetSpawnInfoClosestToPlayer()
	{
		return GetSpawnInfo(Player.instance.fpcontroller.transform.position);
	}
	
	public bool TryGetDebugSpawnInfo(string debugId, out PlayerSpawnInfo spawnInfo)
	{
		return debugSpawnLocations.TryGetValue(debugId.ToLower(), out spawnInfo);
	}

	/// <summary>
	/// Scans the active production terminals for one whose config matches, and returns the first
	/// spawn point registered for that config's tier. Unlike GetSpawnInfo, it does not check
	/// whether the terminal has been discovered.
	/// </summary>
	public bool TryGetProductionTerminalSpawnInfo(ProdTerminalConfig prodTerminalConfig, out PlayerSpawnInfo spawnInfo)
	{
		var productionTerminalManager = MachineManager.instance.GetMachineList(MachineTypeEnum.ProductionTerminal)
			as MachineInstanceList<ProductionTerminalInstance, ProductionTerminalDefinition>;
		
		bool didFind = false;
		PlayerSpawnInfo foundSpawnInfo = default;
		
		productionTerminalManager.RunFunctionOnAllActive(
		(ref ProductionTerminalInstance productionTerminalInstance) =>
		{
			// The callback runs for every active terminal, so this flag makes the ones after the
			// first match return at once.
			if (didFind)
			{
				return;
			}
	
			// Grab the config's index in the def manager.
			int prodTermTierIndex = productionTerminalInstance.myConfig.uniqueId;

			// We want to find the first productionTerminal spawn info of the provided config prod term that we know spawn at.
			if (prodTermTierIndex == prodTerminalConfig.uniqueId && 
			    prodTermTierIndex < tierToSpawnLocations.Count &&
			    tierToSpawnLocations[prodTermTierIndex].Count > 0)
			{
				foundSpawnInfo = tierToSpawnLocations[prodTermTierIndex][0];
				didFind = true;
			}
		});

		spawnInfo = foundSpawnInfo;
		return didFind;
	}
	
	// returning the PlayerSpawnInfo with the closest pos, loop through the spawns and check all of their distance from the player.
	private PlayerSpawnInfo GetSpawnInfo(Vector3 playerOrigin)
	{
		// With no spawns registered at all, it returns a default spawn with an identity rotation
		// instead of the all-zero quaternion.
		if (tierToSpawnLocations.Count == 0)
		{
			return new PlayerSpawnInfo()
			{
				rot = Quaternion.identity
			};
		}

		var closestSpawnInfo = default(PlayerSpawnInfo);
		var sqClosestDistance = float.MaxValue;
		var didFindSpawnLocation = false;
		_cacheCheckedRespawnPTs.Clear();
		var prodTermManager =
			MachineManager.instance.GetMachineList(MachineTypeEnum.ProductionTerminal) as
				MachineInstanceList<ProductionTerminalInstance, ProductionTerminalDefinition>;
		
		prodTermManager.RunFunctionOnAllActive(
			(ref ProductionTerminalInstance productionTerminalInstance) =>
		{
			if (!productionTerminalInstance.beenDiscovered)
			{
				return;
			}
			int prodTermTierIndex = productionTerminalInstance.myConfig.uniqueId;
			// Several terminals can share a config, so each tier's spawn list is scanned only
			// once.
			if (_cacheCheckedRespawnPTs.Contains(prodTermTierIndex))
			{
				return;
			}
			
			_cacheCheckedRespawnPTs.Add(prodTermTierIndex);

			if (tierToSpawnLocations.Count <= prodTermTierIndex)
			{
				return;
			}
			
			var spawnLocations = tierToSpawnLocations[prodTermTierIndex];
			for (int i = 0; i < spawnLocations.Count; i++)
			{
				var sqCurrentDistance = (playerOrigin - spawnLocations[i].pos).sqrMagnitude;
				if (sqCurrentDistance < sqClosestDistance)
				{
					didFindSpawnLocation = true;
					sqClosestDistance = sqCurrentDistance;
					closestSpawnInfo = spawnLocations[i];
				}
			}
		});

		// If no discovered terminal's tier produced a spawn, it falls back to the first spawn of
		// tier 0.
		if (!didFindSpawnLocation)
		{
			closestSpawnInfo = tierToSpawnLocations[0][0];
		}

		return closestSpawnInfo;
	}
	
	public bool EntryRead(DatabankEntryData data)
	{
		return data != null && readDatabankEntries.Contains(data);
	}	
	
	/// <summary>
	/// Adding an entry that is already marked read leaves the set unchanged, but the count is still
	/// recomputed.
	/// </summary>
	public void SetEntryRead(DatabankEntryData data)
	{
		readDatabankEntries.Add(data);
		
		RefreshNumNewDatabankEntries();
	}

	/// <summary>
	/// Counts discovered entries that are not yet read and stores the count in the Databank
	/// notification slot. For example, 5 discovered with 2 read gives 3.
	/// </summary>
	public int RefreshNumNewDatabankEntries()
	{
		int count = 0;
		foreach (var entry in discoveredDatabankEntries)
		{
			if (!EntryRead(entry))
			{
				count++;
			}
		}

		newMenuNotificationCount[(int)CarouselMenu.CarouselMenuType.Databank] = count;
		return count;
	}

	public void RefreshNumNewTechs()
	{
		int newTechCount = 0;
		List<Unlock> availableUnlocks = GameDefines.instance.unlocks;
		for (int i = 0; i < availableUnlocks.Count; i++)
		{
			if (availableUnlocks[i].ShouldShowNotification())
				newTechCount++;
		}
		newMenuNotificationCount[(int)CarouselMenu.CarouselMenuType.TechTree] = newTechCount;
	}

	/// <summary>
	/// Counts quests, both active and completed, that have been shown but not acknowledged.
	/// Achievements and quests in the "DEBUG" category are skipped. The total goes into the Journal
	/// slot.
	/// </summary>
	public void RefreshNumNewJournalEntries()
	{
		int acknowledgableQuestCount = 0;
		var questSystem = PlayerQuestSystem.instance;
		foreach (var questUniqueId in questSystem.activeQuestIds)
		{
			// Don't tally up Achievement quest entries
			QuestData quest = questSystem.IdToQuestData(questUniqueId);
			if (!quest.isAchievement && quest.category != "DEBUG")
			{
				var taskId = quest.uniqueId;
				
				if(shownQuestTasks.Contains(taskId) && !acknowledgedQuestTasks.Contains(taskId))
					acknowledgableQuestCount++;
			}
		}
		
		foreach (var questUniqueId in questSystem.completedQuestIds)
		{
			// Don't tally up Achievement quest entries

			QuestData quest = questSystem.IdToQuestData(questUniqueId);
			if (!quest.isAchievement && quest.category != "DEBUG")
			{
				var taskId = quest.uniqueId;
				
				if(shownQuestTasks.Contains(taskId) && !acknowledgedQuestTasks.Contains(taskId))
					acknowledgableQuestCount++;
			}
		}
		newMenuNotificationCount[(int)CarouselMenu.CarouselMenuType.Journal] = acknowledgableQuestCount;
	}

	public void RefreshNumNewLogEntries()
	{
		int unacknowledgedEntryCount = 0;
		// Only the keys of unlockedLogEntries are counted; the values are ignored.
		foreach (var (unlockedId, _) in unlockedLogEntries)
		{
			if (!acknowledgedLogEntries.Contains(unlockedId))
				unacknowledgedEntryCount++;
		}

		newMenuNotificationCount[(int)CarouselMenu.CarouselMenuType.Log] = unacknowledgedEntryCount;
	}

	public void RefreshNumNewCraftingRecipes()
	{
		int newCraftingRecipeCount = 0;
		// Only player-craftable recipes are considered, and each one is judged by its first output
		// type.
		foreach (var r in TechTreeState.instance.knownRecipes)
		{
			if (r.IsPlayerCraftable())
			{
				ResourceInfo res = r.outputTypes[0];
				if (Player.instance.crafting.IsNewRecipe(res))
					newCraftingRecipeCount++;
			}
		}
		newMenuNotificationCount[(int)CarouselMenu.CarouselMenuType.Crafting] = newCraftingRecipeCount;
	}
}

public class GameLogic : MonoBehaviour
{
	public static GameLogic instance;

	public GameState gameState = new GameState();
	public PlayerDigger digger;
	public PlayerQuestSystem questSystem;
	public GridManager gridManager;

	public GPUInstancerPrefabManager gpuiPrefabManager;
	public GPUInstancerPrefabManager gpuiMapPrefabManager;
    public GameDefines gameDefines;

	/// <summary>
	/// Returns a ref to the allocator stored inside the helper, so callers act on that single
	/// allocator and not on a copy of the struct.
	/// </summary>
	public static ref Unity.Collections.RewindableAllocator PerFrameAllocator => ref rwdAllocatorHelper.Allocator;
	
	static Unity.Collections.AllocatorHelper<Unity.Collections.RewindableAllocator> rwdAllocatorHelper;
	private int RewindAllocatorUsedFieldOffset;
   /// <summary>
   /// Creates the per-frame allocator with a first block of 1024 × 1024 × 64 bytes (64 MiB). It
   /// also looks up the byte offset of the allocator's private m_used field by reflection, which
   /// Update uses to write that field directly.
   /// </summary>
   private void Awake()
	{
		rwdAllocatorHelper =
			new Unity.Collections.AllocatorHelper<Unity.Collections.RewindableAllocator>
				(Unity.Collections.Allocator.Persistent);
        PerFrameAllocator.Initialize(1024 * 1024 * 64);
		
		var usedFieldInfo  = typeof(Unity.Collections.RewindableAllocator).GetField("m_used",
			BindingFlags.NonPublic | BindingFlags.Instance);
		RewindAllocatorUsedFieldOffset = UnsafeUtility.GetFieldOffset(usedFieldInfo);
    }
    /// <summary>
    /// Only the first enabled GameLogic becomes the instance, but every GameLogic still initialises
    /// its own game state.
    /// </summary>
    private void OnEnable()
	{
		if (instance == null)
		{
			instance = this;
		}

		gameState.Init();
	}

	private void OnDestroy()
	{
		// The allocator is disposed before the helper that holds it. The native arrays of every
		// GPUI mesh are then released, if a manager exists.
		PerFrameAllocator.Dispose();
        rwdAllocatorHelper.Dispose();

		var gpui = GPUI_Manager.instance;
		if (gpui != null)
		{
			foreach (var meshData in gpui.allMeshDatas)
			{
				meshData.objectMatrices.Dispose();
				meshData.objectVariations.Dispose();
			}
		}
	}

	private unsafe void Update()
	{
		// Writes BlocksAllocated - 1 into the allocator's private m_used field, at the offset
		// found in Awake, then rewinds. Rewind invalidates everything allocated from the
		// allocator, so per-frame memory is only valid until the next Update.
		var rewindIndex = PerFrameAllocator.BlocksAllocated - 1;
		UnsafeUtility.CopyStructureToPtr(ref rewindIndex,
			(void*)((IntPtr)UnsafeUtility.AddressOf(ref PerFrameAllocator) + RewindAllocatorUsedFieldOffset));

		// If it was previously allocated, releasing all scratchpad memory 
		PerFrameAllocator.Rewind();
    }

    private void OnDisable()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Stays true while the save icon is visible, so that Show and Hide are each called once per
	/// save.
	/// </summary>
	private bool showSaveIcon;
	// This method assumes a single update per frame is run on the GameLogic object
	// This method contains a check for autosave, which will trigger if any physics ticks have elapsed since the last autosave
	// See TickManager::SetSimulationState for more comments on load/save state
	private void LateUpdate()
	{
		// saveNotify is cleared when it is taken, so a single save request shows the icon once.
		// The icon is hidden on the first LateUpdate where no save is running.
		if (!showSaveIcon && SaveState.saveNotify)
		{
			showSaveIcon = true;
			SaveState.saveNotify = false;
			UIManager.instance.saveNotification.Show();
		}

		if (showSaveIcon && !SaveState.isSaving)
		{
			showSaveIcon = false;
			UIManager.instance.saveNotification.Hide();
		}

		// Autosave is skipped while time is stopped (deltaTime of zero), in editor debug mode, or
		// while a save is already running.
		if (Time.deltaTime > 0.0f && !FlowManager.isEditorDebugMode && SaveState.instance.NeedsToAutoSave() && !SaveState.isSaving)
		{
			SaveState.AutoSave();
		}
	}

	/// <summary>
	/// Clears the lookups and receivers, replaces the game state with a fresh one that has been
	/// initialised, then clears every power network's state and changed flags.
	/// </summary>
	public void ResetGameState()
	{
		gameDefines.ClearLookups();
		MainReceiver.ClearReceivers();
		gameState = new GameState();
		gameState.Init();

		for (int i = 0; i < PowerState.networkStates.Length; i++)
		{
			PowerState.networkStates[i] = false;
			PowerState.networkChanged[i] = false;
		}
	}
}
