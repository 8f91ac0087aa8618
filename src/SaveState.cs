/*
 * Holds the whole persisted game state as one MessagePack-serialized object, and manages save
 * files, world slots, autosave rotation and multiplayer action logs around it. PrepSave copies
 * live state from GameState, MachineManager and other singletons into the fields.
 * ConvertSaveToString then produces a JSON metadata line followed by a base64 LZ4 MessagePack
 * body, which SaveToFile (on a worker thread) or BlockingSave writes to disk or to
 * Platform.cloudSaves. Loading runs the other way: ReadFromString restores the body and metadata,
 * ValidateSaveData fills in missing sections, and OnLoad pushes the data back into the running
 * game while isLoading is set. Static caches are shared by every instance and by the save thread;
 * these are the slot maps, autosave names, id lookup dictionaries and serializer options.
 */
using System.Text;
using System.IO;
using MessagePack;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Debug = UnityEngine.Debug;
using Threading = System.Threading;

/// <summary>
/// Serialized with string keys taken from field names. Renaming a serialized field means values
/// written by older saves are no longer read into it. Fields marked IgnoreMember, including
/// metadata, stay out of the MessagePack body.
/// </summary>
[Serializable]
[MessagePackObject(true)]
public class SaveState
{
    /// <summary>
    /// GetPresetNameFromSaveMeta translates this and appends it in brackets to a preset's display
    /// name when the save's preset was modified.
    /// </summary>
    public const string PRESET_MODIFIED_INDICATOR = "modified";
    /// <summary>
    /// The format PrepSave writes. CheckVersion refuses any save whose saveFmt is higher, and
    /// OnLoad runs the log entry migration when the loaded format is below 5.
    /// </summary>
    public const int TARGET_SAVE_FORMAT = 6;

    /// <summary>
    /// Written as the JSON first line of every save, so save lists can be built by reading one line
    /// per file. Its keys are the field names, which lets UnityEngine.JsonUtility parse that line
    /// in LoadSaveMetadataFromStream.
    /// </summary>
    [Serializable]
    [MessagePackObject(true)]
    public class SaveMetadata
    {
        public string build;
        public string version;
        public int saveFmt;
        /// <summary>
        /// Timestamp in the GetTimestamp format. Save lists sort on it as a string, newest first.
        /// </summary>
        public string time = "";
        /// <summary>
        /// Whole seconds of play at save time. OnLoad rebuilds timeLevelStarted from it so the play
        /// clock continues from there.
        /// </summary>
        public int playTime;
        /// <summary>
        /// World slot. 0 means not yet assigned; GetAllSaves resolves that and rewrites the value
        /// into the file.
        /// </summary>
        public int slot;
        public int preset;
        public bool presetModified;
        /// <summary>
        /// Holds "/mp" plus the session GUID plus "_". FlushMPActions appends this to the world
        /// folder to name the action log files.
        /// </summary>
        public string mpActionsFile = "";
        /// <summary>
        /// Filled by ValidateMetadata from the path the save was read from, never from the file
        /// contents.
        /// </summary>
        [NonSerialized, IgnoreMember] public string fileName;
        [NonSerialized, IgnoreMember] public string absolutePath;
        /// <summary>
        /// Set by GetAllSaves when the full save could not be read, after which CheckVersion
        /// refuses the save.
        /// </summary>
        [NonSerialized, IgnoreMember] public bool invalid;
        /// <summary>
        /// Folder name under the save root. ValidateWorldName falls back to the level seed as text
        /// when this is empty.
        /// </summary>
        public string worldName = string.Empty;

        /// <summary>
        /// This decides whether the running build may load this save. Invalid saves and saves from
        /// a newer format are always refused. A Development build, or an exact version match, always
        /// accepts. Developmental versions are refused otherwise. Experimental saves load only on
        /// an Experimental build within the range from minSupportedVersion to the current version.
        /// An Experimental build accepts any production save.
        /// </summary>
        public bool CheckVersion()
        {
            if(invalid)
                return false;
            if(saveFmt > TARGET_SAVE_FORMAT)
                return false;
            // Requires a live FlowManager.instance. Because GetAllSaves calls CheckVersion,
            // listing saves requires it too.
            BuildVersionSetting bvs = FlowManager.instance.versionSetting;
            if(bvs.version.Equals(version) || bvs.buildType == BuildVersionSetting.BuildType.Development)
                return true;
            
            // Developmental saves can pass only through the exact-match or Development-build check
            // above.
            if(BuildVersionSetting.IsVersionDevelopmental(version))
                return false;

            if (BuildVersionSetting.IsVersionExperimental(version))
            {
                if (bvs.buildType != BuildVersionSetting.BuildType.Experimental)
                    return false;
                else
                {
                    // Both bounds are inclusive: a save version equal to minSupportedVersion or to
                    // the build version passes.
                    return bvs.version.CompareTo(version) >= 0 && bvs.minSupportedVersion.CompareTo(version) <= 0;
                }
            }
            else
            {
                if(bvs.buildType == BuildVersionSetting.BuildType.Experimental)
                {
                    if(BuildVersionSetting.IsVersionProduction(version))
                        return true;
                    else
                        return false;
                }
                else
                {
                    // Same inclusive range test as the experimental branch, applied when a
                    // non-experimental build loads a non-experimental save.
                    return bvs.version.CompareTo(version) >= 0 && bvs.minSupportedVersion.CompareTo(version) <= 0;
                }
            }
        }


        /// <summary>
        /// Counts as custom when the preset was edited or is any preset other than the standard
        /// one. Unlike HasCustomGameSettings, it ignores ShowOnMainScreen.
        /// </summary>
        public bool IsCustomGame()
        {
            return presetModified || preset != GameModePreset.ID_STANDARD;
        }
    }

    /// <summary>
    /// Per-world record of terrain and prop changes: voxel chunk edits, destroyed props,
    /// interaction states, scanned and detected props, and claimed findable recipes.
    /// </summary>
    [Serializable]
    [MessagePackObject(true)]
    public class VoxelandSaveInfo
    {
        /// <summary>
        /// Uses integer keys, so each number fixes a field's position in saved data. Changing or
        /// reusing a number changes how existing saves are read.
        /// </summary>
        [Serializable]
        [MessagePackObject]
        public class ChunkData
        {
            [Key(0)] public int chunkId;
            [Key(1)] public List<uint> clearRanges = new List<uint>();
            [Key(4)] public List<byte> modBytes = new List<byte>();
        }
        
        public List<ChunkData> chunkData = new List<ChunkData>();
        /// <summary>
        /// MarkPropDestroyed appends to this, possibly more than once for the same prop. On load,
        /// UnregisterPropsOnLoad unregisters each entry.
        /// </summary>
        public List<PropStreaming.InstanceLookup> destroyedProps = new List<PropStreaming.InstanceLookup>();
        /// <summary>
        /// Keyed by Interaction.registeredID. MarkInteractionRemoved and MarkInteractionToggled
        /// update it, and ProcessInteractionsOnLoad replays it.
        /// </summary>
        public Dictionary<string, InteractionState> interactedObjects = new Dictionary<string, InteractionState>();
        /// <summary>
        /// UpdateScannableStatesOnLoad consumes this list and then sets it to null. MarkItemScanned
        /// recreates it on the next scan.
        /// </summary>
        public List<PropStreaming.InstanceLookup> scannedItems = new List<PropStreaming.InstanceLookup>();
        /// <summary>
        /// Per-prop detection state, written by MarkRecipeFragmentDetected and MarkItemScanned and
        /// applied by UpdateDetectionStatesOnLoad.
        /// </summary>
        public Dictionary<PropStreaming.InstanceLookup, DetectionState> detectedItems = new Dictionary<PropStreaming.InstanceLookup, DetectionState>();
        /// <summary>
        /// The registeredIDs of claimed pedestals, applied by ToggleFindableRecipesOnLoad.
        /// </summary>
        public List<string> foundRecipes = new List<string>();
    }

    /// <summary>
    /// Integer-keyed: assignments at key 0 and assignmentsVariations at key 1 fix the wire layout.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class ToolbarSaveInfo
    {
        [Key(0)] public List<int> assignments = new List<int>();
        [Key(1)] public List<int> assignmentsVariations = new List<int>();
    }

    /// <summary>
    /// Toolbar selection and lock state for one player. OnLoad passes it to
    /// player.toolbar.LoadToolbarData unless it is missing.
    /// </summary>
    [Serializable]
    [MessagePackObject(true)]
    public class ToolbarSettingsData
    {
        public int selectedToolbar = 0;
        public int secondaryToolbar = 1;
        public int selectedToolbarSlot = 0;
        public bool primaryToolbarSelected = true;
        public bool stowedItem = false;
        public bool primaryToolbarLocked = false;
        public bool secondaryToolbarLocked = false;
        public List<ToolbarSaveInfo> toolbars = new List<ToolbarSaveInfo>();
    }

    /// <summary>
    /// One player's state, matched to a player by id: "host" for the host, and the network ID for
    /// clients, as PrepSave and OnLoad look it up.
    /// </summary>
    [Serializable]
    [MessagePackObject(true)]
    public class PlayerSaveInfo
    {
        /// <summary>
        /// The default matches the id that PrepSave and OnLoad use for the host player.
        /// </summary>
        public string id = "host";
        public SerializableVector3 playerPos = Vector3.zero;
        public SerializableVector3 playerCamEuler = Vector3.zero;
        public List<int> autoEquippedResources = new List<int>();
        public InventorySaveInfo inventory = new InventorySaveInfo();
        public CraftingSaveData crafting = new CraftingSaveData();
        public ToolbarSettingsData toolbar = new ToolbarSettingsData();
        /// <summary>
        /// The registeredIDs of interactables this player removed. OnLoad passes them to
        /// ProcessInteractionsOnLoad, which hides them on every machine and destroys them only on
        /// clients.
        /// </summary>
        public List<string> interactablesRemoved = new List<string>();
    }

    /// <summary>
    /// Quest progress and tutorial counters. PlayerQuestSystem.SaveQuestState writes them in
    /// PrepSave, and LoadQuestState reads them near the end of OnLoad.
    /// </summary>
    [Serializable]
    [MessagePackObject(true)]
    public class QuestTrackingSaveInfo
    {
        public List<int> inProgressQuests = new List<int>();
        public List<int> finishedQuests = new List<int>();
        public List<string> enteredTriggerZoneTags = new List<string>();
        public List<string> exitedTriggerZoneTags = new List<string>();
        public List<int> inspectedMachineInfos = new List<int>();
        public List<int> usedTools = new List<int>();
        public List<int> builtMachines = new List<int>();
        /// <summary>
        /// The meaning of the x, y and z parts in these vector lists is set by PlayerQuestSystem,
        /// which writes and reads them.
        /// </summary>
        public List<SerializableVector3Int> questStartTimeStamps = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> drillSuccesses = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> veinsDepletedPerResource = new List<SerializableVector3Int>();

        public bool hasLookedAround;
        public bool hasWalked;
        public bool hasSprinted;
        public bool hasJumped;
        public bool hasTriggeredAlternateDialogue;
        public bool hasNavigatedToolbarHorizontal;
        public bool hasNavigatedToolbarVertical;
        public bool hasInteractedWithResearchPedestal;
        public bool hasRotatedBelt;
        public bool hasUsedVerticalBelt;
        public bool hasMinedOreWithPickaxe;
        public float skyhookDistancetravelled;
        public float waterWheelGeneratedPower;
        public List<SerializableVector3Int> assemblerCrafted = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> recipesCrafted = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> threshedPlants = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> grownPlants = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> resourcesDepositedInMachines = new List<SerializableVector3Int>();
        public int chargesDetonated = 0;
        public int tapWiresScanned = 0;
        public List<SerializableVector3Int> resourcesCraftInitiated = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> resourcesCraftedFromRaw = new List<SerializableVector3Int>();
        public List<SerializableVector3Int> lifetimeMachinesBuilt = new List<SerializableVector3Int>();
        public List<string> questMarkers = new List<string>();
        public List<int> dialogueEntriesPlayed = new List<int>();
        public List<int> tapWiresInserted = new List<int>();
    }

    /// <summary>
    /// Serialized network actions waiting for FlushMPActions to append them to the action log.
    /// OnLoad replaces this with a fresh list.
    /// </summary>
    [NonSerialized, IgnoreMember] public List<string> networkActions = new List<string>();
    /// <summary>
    /// Kept out of the MessagePack body. ConvertSaveToString writes it separately as the file's
    /// first line, and ReadFromString restores it from there.
    /// </summary>
    [NonSerialized, IgnoreMember] public SaveMetadata metadata = new SaveMetadata();
    public VoxelandSaveInfo voxeland = new VoxelandSaveInfo();
    public List<PlayerSaveInfo> playerSaves = new List<PlayerSaveInfo>();
    public QuestTrackingSaveInfo questTracking = new QuestTrackingSaveInfo();

    /// <summary>
    /// Stored as databank ids via GetIdForDatabankEntry and turned back into entries with
    /// GetDatabankEntryFromId in OnLoad.
    /// </summary>
    public List<int> discoveredDatabankEntries = new List<int>();
    public List<int> readDatabankEntries = new List<int>();
    /// <summary>
    /// Each entry packs a log entry id in x and its value in y, with z written as 0, mirroring
    /// GameState.unlockedLogEntries.
    /// </summary>
    public List<SerializableVector3Int> logEntryTimeStamps = new List<SerializableVector3Int>();
    /// <summary>
    /// The dialogue popup fills this in PrepSave, and OnLoad hands it back to the popup.
    /// </summary>
    public List<int> queuedDialogue = new List<int>();
    public List<int> acknowledgedLogEntries = new List<int>();
    public List<int> acknowledgedUnlocks = new List<int>();
    public List<int> acknowledgedQuestTasks = new List<int>();
    public List<int> pinnedQuestTasks = new List<int>();
    public List<int> storedQuestTasks = new List<int>();
    public List<int> shownQuestTasks = new List<int>();
    public List<int> keyItems = new List<int>();

    /// <summary>
    /// Copied from GameState. OnLoad keeps only the frequencies GameDefines still defines.
    /// </summary>
    public List<int> omniseekerDiscoveredFrequencies = new List<int>();
    /// <summary>
    /// Narrative entry ids of MainReceiver's queue, in queue order.
    /// </summary>
    public List<int> mainReceiverQueuedMessages = new List<int>();
    /// <summary>
    /// Key and value pairs in x and y mirroring GameState.recipeDefaults, with z written as 0.
    /// </summary>
    public List<SerializableVector3Int> recipeDefaults = new List<SerializableVector3Int>();
    /// <summary>
    /// Play time, in seconds, of the last FlushMPActions. CheckForMPExport uses it to space flushes
    /// more than 30 seconds apart.
    /// </summary>
    [NonSerialized, IgnoreMember] private int lastMPSaveTime = 0;
    /// <summary>
    /// Largest playTime among the autosaves that HardUpdateCachedSaveData found in the current
    /// slot. It is only ever raised, never lowered.
    /// </summary>
    static int maxAutosavePlaytimeInSlot = 0;
    /// <summary>
    /// Set by OnLoad when the loaded save is behind maxAutosavePlaytimeInSlot. It is added to later
    /// play times so that autosaves made after loading an older save still order after the existing
    /// ones.
    /// </summary>
    static int autosavePlaytimeDifference = 0;

    /// <summary>
    /// Replay streams filled by LoadMPHistory. They hold only entries at or after startTick.
    /// </summary>
    [NonSerialized, IgnoreMember] public List<SerializedHostAction> mpHostCommands;
    [NonSerialized, IgnoreMember] public List<SerializedClientInfo> mpClientCommands;
    /// <summary>
    /// Player id that LoadMPHistory derives from the replay file name. In replay mode, OnLoad uses
    /// it to pick the PlayerSaveInfo.
    /// </summary>
    [NonSerialized, IgnoreMember] string replaySaveName;

    /// <summary>
    /// World seed. It is also the default world folder name through ValidateWorldName.
    /// </summary>
    public int levelSeed;
    /// <summary>
    /// Written and read by TechTreeState during PrepSave and OnLoad.
    /// </summary>
    public TechTreeSaveInfo techTree = new TechTreeSaveInfo();

    /// <summary>
    /// Cleared and rebuilt by PrepSave, with TransitCable and HighVoltageCable records placed after
    /// every other machine type.
    /// </summary>
    public List<BuildableSaveData> buildings = new List<BuildableSaveData>();
    /// <summary>
    /// Last full save text produced by SaveAsString or threadsafeSave, including the metadata line.
    /// </summary>
    [NonSerialized, IgnoreMember] public string lastSerializedValue;
    /// <summary>
    /// UTC time in milliseconds, wrapped modulo uint.MaxValue, at which threadsafeSave finished. It
    /// is volatile because the save thread writes it.
    /// </summary>
    [NonSerialized, IgnoreMember] public volatile uint lastSerializedTs;
    /// <summary>
    /// Next machine id to hand out. OnLoad restores MachineManager.nextIdToUse from it, never going
    /// below 1.
    /// </summary>
    public uint machineIndexNum;
    /// <summary>
    /// The Time.time value at which play time would have been zero. Both currentPlayTime and
    /// metadata.playTime subtract it from Time.time.
    /// </summary>
    [NonSerialized, IgnoreMember] public float timeLevelStarted;
    /// <summary>
    /// The MachineManager tick at PrepSave. LoadMPHistory drops replay entries from earlier ticks.
    /// </summary>
    public int startTick;
    /// <summary>
    /// Custom game mode values. OnLoad applies them only when the list is non-empty.
    /// </summary>
    public List<GameModeSettingSaveInfo> gameModeSettings = new List<GameModeSettingSaveInfo>();
    public int quickAccessIndex;

    /// <summary>
    /// The slot the running game saves into. PrepSave copies it into metadata.slot, and
    /// HardUpdateCachedSaveData reads autosaves from it.
    /// </summary>
    public static int currentSlot;
    /// <summary>
    /// One past the highest slot GetAllSaves has seen, handed out by NextSaveSlotNumber.
    /// </summary>
    public static int nextSlotNumber = 0;
    /// <summary>
    /// Amount of life cycle time in seconds between autosaves.
    /// </summary>
    const int AUTOSAVE_TIME = 60;
    /// <summary>
    /// Used instead of AUTOSAVE_TIME when the local player's fastAutoSave cheat is on.
    /// </summary>
    const int FAST_AUTOSAVE_TIME = 3;
    /// <summary>
    /// Requires a live instance. Example: OnLoad with playTime 500 at Time.time 20 sets
    /// timeLevelStarted to -480, so at Time.time 80.4 this returns 560.
    /// </summary>
    public static int currentPlayTime => Mathf.RoundToInt(Time.time - instance.timeLevelStarted);

    /// <summary>
    /// Autosave bookkeeping entry. playTime is the raw saved play time; aggregatedPlayTime is the
    /// value used to order and age autosaves across reloads.
    /// </summary>
    private class CachedSaveData
    {
        public string fileName;
        public int playTime;
        public int aggregatedPlayTime;
    }
    /// <summary>
    /// Autosaves of the current slot that may be recycled. GetOldestRecyclableSaveFileName removes
    /// the entry it picks, and AutoSave appends the new one.
    /// </summary>
    private static List<CachedSaveData> cachedSaveFileData = new List<CachedSaveData>();
    /// <summary>
    /// Autosave names from autosave1 to autosave30 not yet used in the current slot, in ascending
    /// order and without the ".dat" extension.
    /// </summary>
    private static List <string> unusedSaveFileNames = new List<string>();
    /// <summary>
    /// True only while OnLoad runs. The Mark methods that check it record nothing during that time.
    /// </summary>
    public static bool isLoading = false;
    /// <summary>
    /// Set on the main thread before the save thread starts and cleared when it ends. SaveToFile
    /// refuses to start a second save while it is set.
    /// </summary>
    public static volatile bool isSaving = false;
    public static bool saveNotify = false;
    public static bool isSuspending = false;
    /// <summary>
    /// Format of the save being loaded, visible while OnLoad runs. OnLoad resets it to
    /// TARGET_SAVE_FORMAT at the end.
    /// </summary>
    public static int curSaveFormatVersion = TARGET_SAVE_FORMAT;
    
    /// <summary>
    /// Null while GameLogic.instance is null; otherwise the SaveState held by GameState.
    /// </summary>
    public static SaveState instance => GameLogic.instance != null ? GameState.instance.saveState : null;
    /// <summary>
    /// Cached result of GetBuildVersionInfo, computed once per process.
    /// </summary>
    static string BUILD_VERSION_INFO = null;
    private static Dictionary<int, ResourceInfo> resDictionary = null;
    /// <summary>
    /// Transit batch records gathered while GenerateBuildingsOnLoad rebuilds buildings, then
    /// resolved and cleared by GenerateTransitBatchesOnLoad.
    /// </summary>
    public static List<TransitDepotDefinition.BatchSaveData> pendingTransitBatches = new List<TransitDepotDefinition.BatchSaveData>();

    /// <summary>
    /// Both option sets are created together by RegisterSerializer the first time either property
    /// below is read.
    /// </summary>
    static MessagePackSerializerOptions _normalOptions = null;
    static MessagePackSerializerOptions _lz4Options = null;
    static MessagePackSerializerOptions normalOptions { get { if(_normalOptions == null) RegisterSerializer(); return _normalOptions; } }
    static MessagePackSerializerOptions lz4Options { get { if(_lz4Options == null) RegisterSerializer(); return _lz4Options; } }
    
    /// <summary>
    /// GeneratedResolver is asked first, and StandardResolver covers the types it does not handle.
    /// The LZ4 options share that resolver and add Lz4BlockArray compression, which the save body
    /// uses.
    /// </summary>
    static void RegisterSerializer()
    {
        MessagePack.Resolvers.StaticCompositeResolver resolver = MessagePack.Resolvers.StaticCompositeResolver.Instance;
        resolver.Register(MessagePack.Resolvers.GeneratedResolver.Instance, MessagePack.Resolvers.StandardResolver.Instance);
        _normalOptions = MessagePackSerializerOptions.Standard.WithResolver(resolver);
        _lz4Options = _normalOptions.WithCompression(MessagePackCompression.Lz4BlockArray);
    }

    /// <summary>
    /// Returns -1 for null, the same sentinel GetResInfoFromId maps back to null.
    /// </summary>
    public static int GetIdForResInfo(UniqueIdScriptableObject info)
    {
        if(info == null)
            return -1;
        return info.uniqueId;
    }

    public static int GetIdForVoxMat(VoxelMaterial info)
    {
        if(info == null)
            return -1;
        return info.uniqueId;
    }
    
    /// <summary>
    /// Builds the id map from GameDefines.resources on the first call and keeps it for the process,
    /// so resources added later are not found. If uniqueIds are duplicated, the later resource
    /// wins. Negative and unknown ids give null.
    /// </summary>
    public static ResourceInfo GetResInfoFromId(int resourceIndex)
    {
        if (resDictionary == null)
        {
            resDictionary = new Dictionary<int, ResourceInfo>();
            foreach (ResourceInfo resource in GameDefines.instance.resources)
                resDictionary[resource.uniqueId] = resource;
            // -1 maps explicitly to null, although negative ids already return before the lookup.
            resDictionary[-1] = null;
        }
        
        if (resourceIndex < 0)
            return null;

        resDictionary.TryGetValue(resourceIndex, out ResourceInfo info);
        return info; 
    }

    private static Dictionary<int, QuestData> questDataDict = null;

    /// <summary>
    /// Uses the same lazy map scheme as GetResInfoFromId over TutorialDefines.questData. Unknown
    /// non-negative ids also log a warning before returning null.
    /// </summary>
    public static QuestData GetQuestFromId(int questID)
    {
        if (questDataDict == null)
        {
            questDataDict = new Dictionary<int, QuestData>();
            foreach (QuestData quest in TutorialDefines.instance.questData)
                questDataDict[quest.uniqueId] = quest;
            questDataDict[-1] = null;
        }

        if (questID < 0) { return null; }

        if (!questDataDict.TryGetValue(questID, out QuestData questData))
            Debug.LogWarning($"Failed to find quest by id: {questID}. If this quest is no longer available you can ignore this message.");

        return questData;
    }

    /// <summary>
    /// Returns -1 for null, which GetDatabankEntryFromId maps back to null.
    /// </summary>
    public static int GetIdForDatabankEntry(DatabankEntryData narrativeEntry)
    {
        if(narrativeEntry == null)
            return -1;
        return narrativeEntry.uniqueId;
    }

    static Dictionary<int, DatabankEntryData> databankEntryDict = null;
    /// <summary>
    /// Built once. Null entries in GameDefines.databankEntries are logged and skipped rather than
    /// stopping the build. Negative or unknown ids give null.
    /// </summary>
    public static DatabankEntryData GetDatabankEntryFromId(int entryIndex)
    {
        if (databankEntryDict == null)
        {
            databankEntryDict = new Dictionary<int, DatabankEntryData>();
            for (int i = 0; i < GameDefines.instance.databankEntries.Count; i++)
            {
                DatabankEntryData d = GameDefines.instance.databankEntries[i];
                if (d == null)
                {
                    Debug.LogError($"Null databank entry found at index {i}", GameDefines.instance);
                    continue;
                }
                databankEntryDict[d.uniqueId] = d;
            }
            databankEntryDict[-1] = null;
        }

        if (entryIndex < 0)
            return null;

        databankEntryDict.TryGetValue(entryIndex, out DatabankEntryData entry);
        return entry;
    }

    static Dictionary<int, NarrativeEntryData> narrativeEntryDict = null;
    /// <summary>
    /// Same caching and null handling as GetDatabankEntryFromId, over GameDefines.narrativeEntries.
    /// </summary>
    public static NarrativeEntryData GetNarrativeEntryFromId(int entryIndex)
    {
        if (narrativeEntryDict == null)
        {
            narrativeEntryDict = new Dictionary<int, NarrativeEntryData>();
            for (int i = 0; i < GameDefines.instance.narrativeEntries.Count; i++)
            {
                NarrativeEntryData d = GameDefines.instance.narrativeEntries[i];
                if (d == null)
                {
                    Debug.LogError($"Null narrative entry found at index {i}", GameDefines.instance);
                    continue;
                }
                narrativeEntryDict[d.uniqueId] = d;
            }
            narrativeEntryDict[-1] = null;
        }

        if (entryIndex < 0)
            return null;

        narrativeEntryDict.TryGetValue(entryIndex, out NarrativeEntryData entry);
        return entry;
    }

    /// <summary>
    /// Local time with fixed-width, zero-padded fields, so comparing two of these strings orders
    /// them by time. The sorts in PopulateMetaData and GetSlotList rely on that, and
    /// GetSaveFileDateTime parses this exact format.
    /// </summary>
    public static string GetTimestamp()
    {
        return DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
    }

    /// <summary>
    /// Production builds use the configured version. Other builds read version.txt from
    /// StreamingAssets; if it is missing, they fall back to the open save's time, or a new
    /// timestamp, followed by "_UNKNOWN". Whatever is chosen first is kept for the rest of the
    /// process.
    /// </summary>
    public static string GetBuildVersionInfo()
    {
        if(BUILD_VERSION_INFO != null)
            return BUILD_VERSION_INFO;

        if(FlowManager.instance.versionSetting.buildType == BuildVersionSetting.BuildType.Production)
        {
            BUILD_VERSION_INFO = FlowManager.instance.versionSetting.version;
            return BUILD_VERSION_INFO;
        }
        else
        {
            string versionFilePath = Path.Combine(Application.streamingAssetsPath, "version.txt");
            if(File.Exists(versionFilePath))
            {
                BUILD_VERSION_INFO = File.ReadAllText(versionFilePath);
                Debug.Log("Load version info from \'" + versionFilePath + "\' as \'" + BUILD_VERSION_INFO + "\'");
                if(BUILD_VERSION_INFO != null)
                    return BUILD_VERSION_INFO;
            }
            else
            {
                Debug.LogError("Couldn't load file at \'" + versionFilePath + "\'");
            }

            if(instance != null)
                BUILD_VERSION_INFO = instance.metadata.time;
            else
                BUILD_VERSION_INFO = GetTimestamp();
            BUILD_VERSION_INFO += "_UNKNOWN";
            return BUILD_VERSION_INFO;
        }
        
    }

    /// <summary>
    /// Scans every folder under persistentDataPath for .json action logs whose names start with
    /// root. Client logs are collected in scan order, and the last non-client match found is put
    /// first, so callers get the host log followed by the client logs.
    /// </summary>
    public static List<string> GetMatchingReplays(string root)
    {
        DirectoryInfo info = new DirectoryInfo(Application.persistentDataPath);
        var fileInfo = info.GetFiles("*", SearchOption.AllDirectories);
        List<string> matches = new List<string>();
        string hostFile = "";
        foreach(var v in fileInfo)
        {
            if(v.Extension.ToLowerInvariant() != ".json")
                continue;
            if(!v.Name.StartsWith(root))
                continue;
            if(v.Name.Contains("client"))
                matches.Add(v.Name);
            else
                hostFile = v.Name;
        }
        if(hostFile != "")
            matches.Insert(0, hostFile);
        return matches;
    }

    /// <summary>
    /// A client replay is checked first. A host replay counts only when it holds at least one
    /// action.
    /// </summary>
    public bool HasValidReplayData()
    {
        if(HasValidClientReplay())
            return true;

        if(mpHostCommands != null && mpHostCommands.Count > 0)
        {
            Debug.Log("Host replay found! First action: " + mpHostCommands[0].ToString());
            return true;
        }

        return false;
    }

    public bool HasValidClientReplay()
    {
        if(mpClientCommands != null && mpClientCommands.Count > 0)
        {
            Debug.Log("Client replay found! First info: " + mpClientCommands[0].ToString());
            return true;
        }
        return false;
    }

    public GameModePreset GetPreset() => GameDefines.instance.gameModeSettings.GetPresetById(metadata.preset);

    /// <summary>
    /// Differs from IsCustomGame: any preset hidden from the main screen counts as custom here,
    /// whatever its id.
    /// </summary>
    [IgnoreMember]
    public bool HasCustomGameSettings => metadata.presetModified || !GetPreset().ShowOnMainScreen;

    /// <summary>
    /// Each subfolder of persistentDataPath is treated as a world. With cloud saves the list is
    /// always empty.
    /// </summary>
    public static List<string> GetAllWorlds()
    {
        List<string> saveFileList = new List<string>();
        if (Platform.cloudSaves == null)
        {
            foreach (var d in new DirectoryInfo(Application.persistentDataPath).GetDirectories())
                saveFileList.Add(d.FullName);
        }
        return saveFileList;
    }

    /// <summary>
    /// Orders slots by the time of their first save, newest first. GetAllSaves fills each slot's
    /// list newest first, so element 0 is that slot's newest save.
    /// </summary>
    public static List<int> GetSlotList()
    {
        List<int> allSlots = new List<int>(savesInSlot.Keys);
        allSlots.Sort((int a, int b) => savesInSlot[b][0].time.CompareTo(savesInSlot[a][0].time));
        return allSlots;
    }
    /// <summary>
    /// A missing slot yields a new empty list that is not stored in savesInSlot.
    /// </summary>
    public static List<SaveMetadata> GetSavesInSlot(int slot) => savesInSlot.ContainsKey(slot) ? savesInSlot[slot] : new List<SaveMetadata>();
    /// <summary>
    /// Maps world name to slot. It is rebuilt on each GetAllSaves and updated whenever SaveToFile
    /// runs.
    /// </summary>
    public static Dictionary<string, int> worldToSlot = new Dictionary<string, int>();
    public static Dictionary<int, List<SaveMetadata>> savesInSlot = new Dictionary<int, List<SaveMetadata>>();
    /// <summary>
    /// Returns every readable save, newest first. As side effects it resets worldToSlot,
    /// nextSlotNumber and savesInSlot. Saves still in slot 0 are fully loaded, given the slot their
    /// world already uses or a fresh one, and rewritten in place with BlockingSave, so this call
    /// can write files. Saves that cannot be loaded are marked invalid.
    /// </summary>
    public static List<SaveMetadata> GetAllSaves(string world = null)
    {
        List<string> saveFileList = new List<string>();
        worldToSlot.Clear();
        if (Platform.cloudSaves == null)
        {
            string loc = Application.persistentDataPath;
            FileInfo[] fileInfos;
            // Without a world name, every .dat under the save root is included, whichever world
            // folder it sits in.
            if (world != null)
                fileInfos = new DirectoryInfo(loc + "/" + world).GetFiles();
            else
                fileInfos = new DirectoryInfo(loc).GetFiles("*", SearchOption.AllDirectories);
            foreach (FileInfo saveFile in fileInfos)
            {
                if (saveFile.Extension.ToLowerInvariant() != ".dat")
                    continue;
                saveFileList.Add(saveFile.FullName);
            }
        }
        else
        {
            saveFileList.AddRange(Platform.cloudSaves.ListCloudSaves());
        }
        List<SaveMetadata> metaDataList = PopulateMetaData(saveFileList);

        // Render obsolete all saves and assign world slots to each if there aren't any that already exist.
        int highestSlotYet = 0;
        foreach (var saveMeta in metaDataList)
        {
            if(saveMeta.slot > highestSlotYet)
                highestSlotYet = saveMeta.slot;
        }
        // Example: existing slots 2 and 5 give nextSlotNumber 6. Two slot-0 saves of one new world
        // both get 6 through worldToSlot, and the next new world gets 7.
        nextSlotNumber = highestSlotYet + 1;
        foreach (var saveMeta in metaDataList)
        {
            if(saveMeta.slot != 0)
                continue;
            // The whole file is needed because the world name comes from the loaded state's own
            // metadata.
            SaveState tempSaveState = LoadFileData(saveMeta);
            if (tempSaveState == null)
            {
                Debug.Log("Couldn't update save at " + saveMeta.absolutePath + "; marked as invalid");
                saveMeta.invalid = true;
            }
            else if (saveMeta.CheckVersion())
            {
                // Reached only for saves passing CheckVersion. The rest keep slot 0 and are not
                // rewritten.
                string worldNameOfFile = tempSaveState.metadata.worldName;
                if (worldToSlot.ContainsKey(worldNameOfFile))
                    saveMeta.slot = worldToSlot[worldNameOfFile];
                else
                {
                    saveMeta.slot = NextSaveSlotNumber();
                    worldToSlot[worldNameOfFile] = saveMeta.slot;
                }
                // Both copies get the slot: the list entry for the caller, and the loaded state
                // for the rewrite.
                tempSaveState.metadata.slot = saveMeta.slot;
                // Writes synchronously on the calling thread, bypassing SaveToFile's thread and
                // its isSaving guard.
                BlockingSave(saveMeta.absolutePath, tempSaveState);
            }
        }
        savesInSlot.Clear();
        // Populate saves per slot information.
        foreach (var saveMeta in metaDataList)
        {
            // Only slotted saves that pass CheckVersion are grouped by slot. The returned list
            // still holds all of them.
            if(saveMeta.slot <= 0 || !saveMeta.CheckVersion())
                continue;
            if(!savesInSlot.ContainsKey(saveMeta.slot))
                savesInSlot[saveMeta.slot] = new List<SaveMetadata>();
            savesInSlot[saveMeta.slot].Add(saveMeta);
        }
        return metaDataList;
    }

    /// <summary>
    /// Returns the current value, then increments it.
    /// </summary>
    public static int NextSaveSlotNumber()
    {
        return nextSlotNumber++;
    }

    /// <summary>
    /// Produces the same text as threadsafeSave, but synchronously. With cloud saves, the metadata
    /// line and the full text are stored separately under "metadata" and "fulldata", the keys that
    /// PopulateMetaData and LoadCloudSave read back.
    /// </summary>
    public static void BlockingSave(string path, SaveState saveState)
    {
        string metadata;
        string fullData = saveState.ConvertSaveToString(out metadata);
        if(Platform.cloudSaves == null)
        {
            File.WriteAllText(path, fullData);
            return;
        }

        Dictionary<string, byte[]> payload = new Dictionary<string, byte[]>();
        payload.Add("metadata", Encoding.UTF8.GetBytes(metadata));
        payload.Add("fulldata", Encoding.UTF8.GetBytes(fullData));
        Platform.cloudSaves.WriteCloudSave(path, payload);
    }

    /// <summary>
    /// Reads only each file's metadata line, or the cloud metadata cache, and records
    /// already-slotted worlds in worldToSlot. Files whose metadata cannot be read are logged and
    /// dropped. The result is sorted newest first by the time string.
    /// </summary>
    private static List<SaveMetadata> PopulateMetaData(List<string> saveFileList)
    {
        List<SaveMetadata> metaDataList = new List<SaveMetadata>();
        foreach (string saveFile in saveFileList)
        {
            SaveMetadata metadata = null;
            if(Platform.cloudSaves == null)
            {
                metadata = LoadSaveMetadataFromAbsolutePath(saveFile);
            }
            else
            {
                var data = Platform.cloudSaves.LoadCachedMetadata(saveFile);
                if(data != null)
                    metadata = LoadSaveMetadataFromStream(new MemoryStream(data));
            }
                
            if (metadata != null)
            {
                ValidateMetadata(saveFile, ref metadata);
                if(metadata.slot > 0)
                    worldToSlot[metadata.worldName] = metadata.slot;
                metaDataList.Add(metadata);
            }
            else
            {
                Debug.LogError("Null save metadata for " + saveFile);
            }
        }
        // Sort the list.
        metaDataList.Sort((SaveMetadata a, SaveMetadata b) => b.time.CompareTo(a.time));
        return metaDataList;
    }

    /// <summary>
    /// True when any listed save of the slot is a custom game. An unknown slot gives false.
    /// </summary>
    public static bool IsSaveSlotForCustomMode(int slot)
    {
        var allSavesInSlot = GetSavesInSlot(slot);
        for (int i = 0; i < allSavesInSlot.Count; i++)
        {
            if (allSavesInSlot[i].IsCustomGame())
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Names starting with "autosave" or "save_", the prefixes AutoSave and QuickSave write, get
    /// translated generic labels. Other names are shown without ".dat". Example: an autosave in
    /// slot 3 with the prefix gives "[Save slot 3 \ Auto Save]" before translation.
    /// </summary>
    public static string GetSaveFileDisplayName(SaveMetadata saveMetadata, bool withSlotPrefix)
    {
        string zoneAwareSavename;
        if (saveMetadata.fileName.StartsWith("autosave"))
        {
            zoneAwareSavename = "Auto Save".TranslateString();
        }
        else if (saveMetadata.fileName.StartsWith("save_"))
        {
            zoneAwareSavename = "Manual Save".TranslateString();
        }
        else
        {
            zoneAwareSavename = saveMetadata.fileName.Replace(".dat", "");
        }

        if (withSlotPrefix)
            zoneAwareSavename = $"{"Save slot".TranslateString()} {saveMetadata.slot}" + " \\ " + zoneAwareSavename;
            
        return $"[{zoneAwareSavename}]";
    }

    /// Parses the save file metadata time string into the date and time that translates best for the current locale.
    public static void GetSaveFileDateTime(SaveMetadata saveMetadata, out string date, out string time)
    {
        // If the time string is bad, including the "(UNKNOWN)" placeholder from ValidateMetadata,
        // the current date is shown instead and the failure is logged.
        if (!System.DateTime.TryParseExact(saveMetadata.time, "yyyy_MM_dd_HH_mm_ss", null, System.Globalization.DateTimeStyles.None, out DateTime dateTime))
        {
            dateTime = DateTime.Now;
            Debug.LogError($"Failed to parse save time string: {saveMetadata.time}");
        }

        // The date pattern itself goes through translation, so locales can reorder day, month and
        // year.
        date = string.Format("{1}/{0}/{2}".TranslateString(), dateTime.Day, dateTime.Month, dateTime.Year);
        // time holds played time, not clock time. Example: playTime 3725 gives 3725/3600 = 1,
        // (3725/60)%60 = 2 and 3725%60 = 5, shown as 01:02:05. Past 99 hours the hour field simply
        // grows wider.
        time = string.Format("{0:00}:{1:00}:{2:00}", (saveMetadata.playTime / 3600), (saveMetadata.playTime / 60) % 60, saveMetadata.playTime % 60);
    }

    public static string GetPresetNameFromSaveMeta(SaveMetadata saveMetaData)
    {
        // Unknown preset ids fall back to the first preset in the list.
        if(!FlowManager.instance.gameModeSettings.TryGetPresetById(saveMetaData.preset, out var preset))
        {
            preset = FlowManager.instance.gameModeSettings.Presets[0];
        }
        string presetName = preset.DisplayName.TranslateString();
        if(saveMetaData.presetModified)
        {
            presetName = $"{presetName} [{PRESET_MODIFIED_INDICATOR.TranslateString()}]";
        }
        return presetName;
    }
    
    public void MarkPropDestroyed(PropStreaming.InstanceLookup lookup)
    {
        voxeland.destroyedProps.Add(lookup);
    }

    /// <summary>
    /// Removed overrides any earlier state for this id.
    /// </summary>
    public void MarkInteractionRemoved(Interaction interaction)
    {
        if (isLoading) return;
        voxeland.interactedObjects[interaction.registeredID] = InteractionState.Removed;
    }

    /// <summary>
    /// Perma-toggle interactions only move from Undetected to Toggled and stay there. Other
    /// interactions flip between Undetected and Toggled on each call. An entry already marked
    /// Removed is left as it is.
    /// </summary>
    public void MarkInteractionToggled(Interaction interaction)
    {
        if (isLoading) return;
        if (!voxeland.interactedObjects.ContainsKey(interaction.registeredID)) voxeland.interactedObjects.Add(interaction.registeredID, InteractionState.Undetected);
        if (interaction.usePermaToggle)
        {
            if (voxeland.interactedObjects[interaction.registeredID] == InteractionState.Undetected)  voxeland.interactedObjects[interaction.registeredID] = InteractionState.Toggled;
        }
        else
        {
            if (voxeland.interactedObjects[interaction.registeredID] == InteractionState.Undetected) voxeland.interactedObjects[interaction.registeredID] = InteractionState.Toggled;
            else if (voxeland.interactedObjects[interaction.registeredID] == InteractionState.Toggled) voxeland.interactedObjects[interaction.registeredID] = InteractionState.Undetected;
        }
    }

    /// <summary>
    /// Remove the item entirely if it's a recipe fragment<br/>
    /// Mark it as a scanned item if it's a raw resource<br/>
    /// </summary>
    public void MarkItemScanned(in PropStreaming.InstanceLookup lookup, in bool isRecipeFragment)
    {
        if (isLoading) return;
        // Fragments are also recorded as Removed in detectedItems. Every scan, fragment or not, is
        // still appended to scannedItems.
        if (isRecipeFragment) voxeland.detectedItems[lookup] = DetectionState.Removed;
        // Loading sets scannedItems to null, so the list is recreated here on the first scan
        // afterward.
        if (voxeland.scannedItems == null) voxeland.scannedItems = new List<PropStreaming.InstanceLookup>();
        voxeland.scannedItems.Add(lookup);
    }

    public void MarkRecipeFragmentDetected(in PropStreaming.InstanceLookup lookup)
    {
        if (isLoading) return;
        voxeland.detectedItems[lookup] = DetectionState.Detected;
    }

    public void MarkFindableRecipeClaimed(PedestalInteraction findableRecipeInteractable)
    {
        voxeland.foundRecipes.Add(findableRecipeInteractable.registeredID);
    }

    public void AddFillAction(Vector3Int fillAction, int voxMatId)
    {
    }

    public void AddDigAction(Vector3Int digAction)
    {
    }

    /// <summary>
    /// MessagePack stores enum values as their integers by default, so reordering or inserting
    /// members changes what saved states mean.
    /// </summary>
    public enum DetectionState
    {
        Undetected,
        Detected,
        Removed,
    }
    
    /// <summary>
    /// Saved by integer value like DetectionState, so member order is part of the save format.
    /// </summary>
    public enum InteractionState
    {
        Undetected,
        Removed,
        Toggled,
    }

    /// <summary>
    /// Rebuilds the autosave cache for the current slot from savesInSlot, so GetAllSaves must have
    /// run first. Names are parsed as autosave&lt;number&gt;.dat, and numbers from 1 to 30 that are
    /// not found become the unused names. Example: with autosave1.dat and autosave3.dat present,
    /// the unused names are autosave2 and autosave4 to autosave30.
    /// </summary>
    public static void HardUpdateCachedSaveData()
    {
        SortedSet<int> autosaveNumbers = new SortedSet<int>();
        for(int i = 1; i <= 30; i++){
            autosaveNumbers.Add(i);
        }
        cachedSaveFileData.Clear();
        foreach (var item in GetSavesInSlot(SaveState.currentSlot))
        {
            // Lower-cased only for matching. The cache keeps the original fileName, which includes
            // ".dat".
            string loweredItem = item.fileName.ToLowerInvariant();
            if (loweredItem.StartsWith("autosave"))
            {
                //Add to optimized cache info
                cachedSaveFileData.Add(new CachedSaveData{ fileName = item.fileName, playTime = item.playTime, aggregatedPlayTime = item.playTime });
                //Remove from set of available saves
                if (int.TryParse(loweredItem.Replace("autosave", "").Replace(".dat", ""), out int saveNumber))
                    autosaveNumbers.Remove(saveNumber);
                // Determine the longest an autosave has been playing.
                if (maxAutosavePlaytimeInSlot < item.playTime)
                    maxAutosavePlaytimeInSlot = item.playTime;
            }
        }

        unusedSaveFileNames.Clear();
        // The remaining save numbers in the filter set
        foreach (var freesaveNumber in autosaveNumbers)
        {
            unusedSaveFileNames.Add("autosave" + freesaveNumber.ToString());
        }
    }

    /// <summary>
    /// AutoSave calls this after writing. The aggregated time is shifted by
    /// autosavePlaytimeDifference only when the raw time is below the slot maximum, the same rule
    /// GetOldestRecyclableSaveFileName uses. Example: with a maximum of 3000 and a difference of
    /// 1800, a raw time of 1300 gives 3100.
    /// </summary>
    public static void AddNewAutoSaveData(SaveMetadata metadata)
    {
        int aggregatedTime = metadata.playTime;
        if (aggregatedTime < maxAutosavePlaytimeInSlot)
            aggregatedTime += autosavePlaytimeDifference;
        cachedSaveFileData.Add(new CachedSaveData
        {
            fileName = metadata.fileName,
            playTime = metadata.playTime,
            aggregatedPlayTime = aggregatedTime
        });
    }

    /// <summary>
    /// Hands out free autosave names first, and recycles an existing autosave only once all 30 are
    /// in use.
    /// </summary>
    public static string GetNewSaveFileName()
    {
        if (unusedSaveFileNames.Count > 0)
        {
            return GetUnusedSaveFileName();
        }
        return GetOldestRecyclableSaveFileName();
    }

    /// <summary>
    /// Takes the lowest free name, which has no ".dat" extension.
    /// </summary>
    private static string GetUnusedSaveFileName()
    {
        if (unusedSaveFileNames.Count == 0) return null;
        string result = unusedSaveFileNames[0];
        unusedSaveFileNames.RemoveAt(0);
        return result;
    }

    /// <summary>
    /// Walks the cache comparing each entry with the one after it, so the last entry has no
    /// successor and is never picked in that loop. An entry may be reused once its age, measured in
    /// aggregated time, passes a threshold that grows with the gap to the next entry. If none
    /// qualifies, the entry with the smallest aggregated time is taken. The chosen entry is
    /// removed, and AutoSave re-adds it with new times.
    /// </summary>
    private static string GetOldestRecyclableSaveFileName()
    {
        float aggregatedTime = SaveState.currentPlayTime;
        //If there have been saves with more accumulated time in this slot than is currently being saved, count the time from before the load/reload as a discontinous timecode.
        if (aggregatedTime < maxAutosavePlaytimeInSlot)
            aggregatedTime += autosavePlaytimeDifference;

        for(int i = 0; i < cachedSaveFileData.Count - 1; i++)
        {
            // Example: with 8000 s aggregated now, an entry at 6000 and the next at 6200, the age
            // 2000 is at least 1200 and the gap 200 is under 600, so the entry is reused. Any
            // entry more than 36000 s old is reused whatever the gap.
            float aggregatedTimeSinceSave = aggregatedTime - cachedSaveFileData[i].aggregatedPlayTime;
            float aggregatedTimeBetweenSaves = cachedSaveFileData[i + 1].aggregatedPlayTime - cachedSaveFileData[i].aggregatedPlayTime;
            bool shouldOverwriteSave = (
                (aggregatedTimeSinceSave > 10 * 60 * 60) || //If a save has been taken over 10 hours ago, allow it to be overwritten
                (aggregatedTimeSinceSave >= 5 * 60 * 60 && aggregatedTimeBetweenSaves < 2 * 60 * 60) || //If a save has been taken over 5 hours ago and it will be in 2 hours, allow it to be overwritten
                (aggregatedTimeSinceSave >= 2 * 60 * 60 && aggregatedTimeBetweenSaves < 1 * 60 * 60) || //If a save has been taken over 2 hours ago and it will be in 1 hours, allow it to be overwritten
                (aggregatedTimeSinceSave >= 1 * 60 * 60 && aggregatedTimeBetweenSaves < 30 * 60) || //If a save has been taken over 1 hour ago and it will be in 30 minutes, allow it to be overwritten
                (aggregatedTimeSinceSave >= 20 * 60 && aggregatedTimeBetweenSaves < 10 * 60) || //If a save has been taken over 20 minutes ago and it will be in 10 minutes, allow it to be overwritten
                (aggregatedTimeSinceSave >= 10 * 60 && aggregatedTimeBetweenSaves < 5 * 60) //If a save has been taken over 10 minutes ago and it will be in 5 minutes, allow it to be overwritten
            );
            if (shouldOverwriteSave)
            {
                var o = cachedSaveFileData[i];
                cachedSaveFileData.RemoveAt(i);
                return o.fileName;
            }
        }

        // If we get to here, we need to prefer whichever save has not been filled with more time and
        // insert it into the timeline as the most recent entry.
        CachedSaveData oldest = null;
        foreach (var save in cachedSaveFileData)
        {
            if (oldest == null || save.aggregatedPlayTime < oldest.aggregatedPlayTime)
                oldest = save;
        }
        // Move the save to the end
        cachedSaveFileData.Remove(oldest);
        return oldest.fileName;
    }

    /// <summary>
    /// Does nothing in replay mode. A recycled name carries ".dat", which is stripped here because
    /// QuickSave adds it back.
    /// </summary>
    public static void AutoSave()
    {
        if (FlowManager.isReplayMode) return;
        string newSaveFileName = GetNewSaveFileName().Replace(".dat", "");
        Debug.Log($"Autosaving to {newSaveFileName} at time {SaveState.currentPlayTime}");
        var metaData = QuickSave(newSaveFileName);
        //To prevent timestamp desync, the save is recorded using a alternative timestamp.
        metaData.fileName = newSaveFileName;
        AddNewAutoSaveData(metaData);

        UIManager.instance.systemLog.FlashMessage("Autosave Complete.".TranslateString());
    }
    /// <summary>
    /// Only the host, with autosave enabled, ever autosaves. Every PrepSave refreshes
    /// metadata.playTime, so any save resets the timer. Example: last save at 300 s and now 361 s
    /// gives 61 &gt; 60, which returns true; at exactly 360 it does not.
    /// </summary>
    public bool NeedsToAutoSave()
    {
        if (SettingsMenu.autoSaveEnabled && NetworkConnector.IsHost)
        {
            int autosaveInterval = Player.instance != null && Player.instance.cheats.fastAutoSave ? FAST_AUTOSAVE_TIME : AUTOSAVE_TIME;
            if (currentPlayTime - metadata.playTime > autosaveInterval) 
                return true;
        }
        return false;
    }

    /// <summary>
    /// Requires a networked local player. It flushes once more than 30 s of play time have passed
    /// since the last flush.
    /// </summary>
    public void CheckForMPExport()
    {
        if(Player.instance == null || Player.instance.networkedPlayer == null) return;
        if (SaveState.currentPlayTime - lastMPSaveTime > 30)
        { // 30 seconds of playtime have passed
            FlushMPActions();
        }
    }

    /// <summary>
    /// Appends the pending actions, one line each, to &lt;save
    /// root&gt;/&lt;world&gt;&lt;mpActionsFile&gt; followed by "host.json", or
    /// "client_&lt;NetworkID&gt;.json" on clients, then clears the buffer. Nothing is written in
    /// replay mode or when the buffer is empty. The file name keeps the session GUID from the first
    /// time mpActionsFile was set.
    /// </summary>
    public void FlushMPActions()
    {
        if(networkActions.Count == 0 || FlowManager.isReplayMode) return;
        if(metadata.mpActionsFile == null || metadata.mpActionsFile.Length == 0)
            metadata.mpActionsFile = "/mp" + FlowManager.sessionGUID + "_";
        ValidateWorldName();
        string fileLoc = Application.persistentDataPath;
        fileLoc += "/" + metadata.worldName + metadata.mpActionsFile + (NetworkConnector.IsClient ? "client_" + Player.instance.networkedPlayer.NetworkID : "host") + ".json";
        Debug.Log($"Saving {networkActions.Count} MP actions to file {fileLoc}");
        File.AppendAllLines(fileLoc, networkActions);
        networkActions.Clear();
        lastMPSaveTime = SaveState.currentPlayTime;
    }

    /// <summary>
    /// Takes the seed from GameState while it is still 0, names the world after the seed when no
    /// name exists, and makes sure the world folder exists. Saving and flushing both write into
    /// that folder.
    /// </summary>
    void ValidateWorldName()
    {
        if(levelSeed == 0)
            levelSeed = GameState.instance.levelSeed;
        if(string.IsNullOrEmpty(metadata.worldName))
            metadata.worldName = levelSeed.ToString();
        string fullPath = "";
        fullPath = Application.persistentDataPath + "/" + metadata.worldName;
        // If the directory doesn't exist, create it
        if (!string.IsNullOrEmpty(fullPath) && !Directory.Exists(fullPath))
        {
            // Create the directory
            Directory.CreateDirectory(fullPath);
        }
    }

    /// <summary>
    /// Copies live state from the running game into this object and stamps the metadata; nothing is
    /// written to disk here. Returns early when there is no local player. Each list is cleared and
    /// refilled so repeated saves do not accumulate entries, and lists that older saves left null
    /// are created first.
    /// </summary>
    public void PrepSave()
    {
        Player player = Player.instance;
        if(player == null)
            return;
        //startTick should be initialized when they got added to the initial keyframe, but this is to protect against a conflict since we don't 
        //guarantee the initial keyframe is updated as soon as a client is ready or if the server changes a setting before players join
        startTick = MachineManager.instance.curTick;
        metadata.mpActionsFile = "/mp" + FlowManager.sessionGUID + "_";
        levelName = FlowManager.instance.curLevel.name;
        AppliedVoxelChanges.instance.SaveDigState(this);
        TechTreeState.instance.WriteSaveState(this);
        
        // Capacity is raised with 100 spare slots so the SaveAll calls below rarely need to grow
        // the list.
        int machineCount = MachineManager.instance.GetTotalMachineCount();
        buildings.Clear();
        if(buildings.Capacity < machineCount)
            buildings.Capacity = machineCount+100;

        List<MachineTypeEnum> allMachines = new List<MachineTypeEnum>();
        // Machine type values 1 to 33 are saved, and each type's machine list receives this state
        // through SaveAll.
        for (int typeNum = 1; typeNum < 34; typeNum++)
        {
            allMachines.Add((MachineTypeEnum) typeNum);
        }
        // The belts and HV cables save data needs to be the last to be written to make it faster to look up their batch data, 
        // because they save the pending batches that connect machines, and have to be able to look up the machine ref
        allMachines.Remove(MachineTypeEnum.TransitCable);
        allMachines.Add(MachineTypeEnum.TransitCable);
        allMachines.Remove(MachineTypeEnum.HighVoltageCable);
        allMachines.Add(MachineTypeEnum.HighVoltageCable);
        for (int i = 0; i < allMachines.Count; i++)
        {
            MachineTypeEnum type = allMachines[i];
            MachineManager.instance.GetMachineList(type).SaveAll(this);
        }

        // Write player state to save
        foreach ((string key, NetworkedPlayer networkedPlayer) in GameState.instance.allPlayers)
        {
            // A player without an entry gets a new one holding just its id, before its
            // NetworkedPlayer writes into it.
            if (!this.GetPlayerSaveInfo(key, out var info))
            {
                Debug.Log("Failed to find save file when prepping save for player " + key);
                info = new PlayerSaveInfo { id = key };
                this.playerSaves.Add(info);
            }
            networkedPlayer.WriteToSaveFile(ref info);
        }

        // The host's position and camera come from the local first-person controller, after the
        // NetworkedPlayer loop.
        if(!GetPlayerSaveInfo("host", out PlayerSaveInfo mySave))
        {
            Debug.Log("Failed to find save file when prepping save for host ");
            mySave = new PlayerSaveInfo { id = "host" };
            this.playerSaves.Add(mySave);
        }
        mySave.playerPos = player.fpcontroller.transform.position;
        mySave.playerCamEuler = player.fpcontroller.camController.camEulerRotation;

        PlayerQuestSystem.instance.SaveQuestState(questTracking);
        levelSeed = GameState.instance.levelSeed;
        quickAccessIndex = GameState.instance.quickAccessMenuIndex;

        if(discoveredDatabankEntries == null)
            discoveredDatabankEntries = new List<int>();
        discoveredDatabankEntries.Clear();
        foreach (DatabankEntryData databankEntry in GameState.instance.discoveredDatabankEntries)
            discoveredDatabankEntries.Add(GetIdForDatabankEntry(databankEntry));
        if (readDatabankEntries == null)
            readDatabankEntries = new List<int>();
        readDatabankEntries.Clear();
        foreach (DatabankEntryData data in GameState.instance.readDatabankEntries)
            readDatabankEntries.Add(GetIdForDatabankEntry(data));
        if (logEntryTimeStamps == null)
            logEntryTimeStamps = new List<SerializableVector3Int>();
        // The dialogue popup writes its pending queue straight into queuedDialogue, unlike the
        // lists copied from GameState here.
        UIManager.instance.dialoguePopup.SavePendingQueue(queuedDialogue);
        logEntryTimeStamps.Clear();
        foreach (KeyValuePair<int, int> logEntry in GameState.instance.unlockedLogEntries)
            logEntryTimeStamps.Add(new SerializableVector3Int(logEntry.Key, logEntry.Value,0));
        if (acknowledgedLogEntries == null)
            acknowledgedLogEntries = new List<int>();
        acknowledgedLogEntries.Clear();
        foreach (int acknowledgedLogEntry in GameState.instance.acknowledgedLogEntries)
            acknowledgedLogEntries.Add(acknowledgedLogEntry);
        if (acknowledgedUnlocks == null)
            acknowledgedUnlocks = new List<int>();
        acknowledgedUnlocks.Clear();
        foreach (int acknowledgedUnlock in GameState.instance.acknowledgedUnlocks)
            acknowledgedUnlocks.Add(acknowledgedUnlock);

        if (acknowledgedQuestTasks == null)
            acknowledgedQuestTasks = new List<int>();
        acknowledgedQuestTasks.Clear();
        foreach (int acknowledgedQuestTask in GameState.instance.acknowledgedQuestTasks)
            acknowledgedQuestTasks.Add(acknowledgedQuestTask);

        if (pinnedQuestTasks == null)
            pinnedQuestTasks = new List<int>();
        pinnedQuestTasks.Clear();
        foreach (int pinnedQuestTask in GameState.instance.pinnedQuestTasks)
            pinnedQuestTasks.Add(pinnedQuestTask);
        if (storedQuestTasks == null)
            storedQuestTasks = new List<int>();
        storedQuestTasks.Clear();
        foreach (int storedQuestTask in GameState.instance.storedQuestTasks)
            storedQuestTasks.Add(storedQuestTask);

        if (shownQuestTasks == null)
            shownQuestTasks = new List<int>();
        shownQuestTasks.Clear();
        foreach (int shownQuestTask in GameState.instance.shownQuestTasks)
            shownQuestTasks.Add(shownQuestTask);

        // keyItems is not null-checked here. ValidateSaveData guarantees it for loaded saves.
        keyItems.Clear();
        keyItems.AddRange(GameState.instance.curKeyItems);
        
        if(omniseekerDiscoveredFrequencies == null)
            omniseekerDiscoveredFrequencies = new List<int>();
        omniseekerDiscoveredFrequencies.Clear();
        foreach (int freq in GameState.instance.omniseekerDiscoveredFrequencies)
            omniseekerDiscoveredFrequencies.Add(freq);
        
        if (mainReceiverQueuedMessages == null)
            mainReceiverQueuedMessages = new List<int>();
        mainReceiverQueuedMessages.Clear();
        foreach (NarrativeEntryData message in MainReceiver.queuedEntries)
            mainReceiverQueuedMessages.Add(message.uniqueId);

        if(recipeDefaults == null)
            recipeDefaults = new List<SerializableVector3Int>();
        recipeDefaults.Clear();
        foreach (KeyValuePair<int, int> kvp in GameState.instance.recipeDefaults)
            recipeDefaults.Add(new SerializableVector3Int(kvp.Key, kvp.Value, 0));

        machineIndexNum = MachineManager.instance.nextIdToUse;
        metadata.version = FlowManager.instance.versionSetting.version;
        metadata.saveFmt = TARGET_SAVE_FORMAT;
        // Same formula as currentPlayTime. It is stored so that NeedsToAutoSave and autosave
        // ordering measure from this save.
        metadata.playTime = Mathf.RoundToInt(Time.time - timeLevelStarted);
        // The timestamp also names manual saves, because QuickSave builds "/save_<time>.dat" from
        // it after PrepSave.
        metadata.time = GetTimestamp();
        metadata.build = GetBuildVersionInfo();
        metadata.slot = SaveState.currentSlot;
    }

    public void SetPresetId(int presetId, bool isModified)
    {
        metadata.preset = presetId;
        metadata.presetModified = isModified;
    }

    /// <summary>
    /// Returns the first entry whose id matches.
    /// </summary>
    public bool GetPlayerSaveInfo(string networkId, out PlayerSaveInfo mySave)
    {
        foreach (PlayerSaveInfo info in playerSaves)
        {
            if(info.id == networkId)
            {
                mySave = info;
                return true;
            }
        }

        mySave = null;
        return false;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if two entries share an id.
    /// </summary>
    public Dictionary<string, InventorySaveInfo> GetAllPlayerInventories()
    {
        Dictionary<string, InventorySaveInfo> ret = new Dictionary<string, InventorySaveInfo>();
        foreach (PlayerSaveInfo info in playerSaves)
        {
            ret.Add(info.id, info.inventory);
        }
        return ret;
    }

    /// <summary>
    /// Find the resource stack from an arbitrary inventory and take it out of their inventory in the save data, if it's there.
    /// Return a valid stack object if it's not empty.
    /// </summary>
    /// <param name="id">Player's network id</param>
    /// <param name="index">index into inventory</param>
    /// <returns></returns>
    public InventorySaveInfo.ResourceStackSaveInfo TakeFromInventory(string id, int index)
    {
        // Returned unchanged, with resourceID -1 and count 0, when no entry matches id.
        InventorySaveInfo.ResourceStackSaveInfo retStack = new InventorySaveInfo.ResourceStackSaveInfo();
        foreach (PlayerSaveInfo info in playerSaves)
        {
            if(info.id == id)
            {
                // Copies before clearing, so the returned stack keeps the values while the saved
                // slot becomes empty.
                retStack = new InventorySaveInfo.ResourceStackSaveInfo(info.inventory.stacks[index]);
                info.inventory.stacks[index].resourceID = -1;
                info.inventory.stacks[index].count = 0;
            }
        }
        return retStack;
    }

    [Serializable]
    [MessagePackObject(true)]
    public class CraftingSaveData
    {
        public List<QueuedCraftable> craftData = new List<QueuedCraftable>();
        public List<int> expectedReturns = new List<int>();
        public List<int> onCancel = new List<int>();
        public List<int> craftedUniques = new List<int>();
        public List<int> discoveredRecipes = new List<int>();
    }

    /// <summary>
    /// Integer-keyed: stacks sits at key 0, and each stack stores resourceID at key 0 and count at
    /// key 1.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public class InventorySaveInfo
    {
        [Serializable]
        [MessagePackObject(false)]
        public class ResourceStackSaveInfo
        {
            [Key(0)]public int resourceID;
            [Key(1)]public int count;
            /// <summary>
            /// An empty stack is resourceID -1 with count 0, the same values TakeFromInventory
            /// writes.
            /// </summary>
            public ResourceStackSaveInfo()
            {
                this.resourceID = -1;
                this.count = 0;
            }

            public ResourceStackSaveInfo(NetworkInventorySlot slotInfo)
            {
                this.count = slotInfo.quantity;
                this.resourceID = slotInfo.resID;
            }

            public ResourceStackSaveInfo(ResourceStackSaveInfo info)
            {
                this.count = info.count;
                this.resourceID = info.resourceID;
            }

            public override string ToString()
            {
                return "count: " + this.count + ", resourceID: " + this.resourceID;
            }
        }
        [Key(0)]
        public List<ResourceStackSaveInfo> stacks = new List<ResourceStackSaveInfo>();
    }


    [Serializable]
    [MessagePackObject(false)]
    public class TechTreeSaveInfo
    {
        [Serializable]
        [MessagePackObject(false)]
        public class TechProgress
        {
            [Key(0)]public int techIndex = -1;
            [Key(1)]public bool isResearched;
            [Key(2)]public bool isDiscovered = true;
            [Key(3)]public bool hasEverResearched;
            [Key(4)]public int scansProcessed;
            [Key(5)]public int variationScansProcessed;
        }
        [Key(0)]
        public List<TechProgress> researchProgress = new List<TechProgress>();
    }

    /// <summary>
    /// A struct, so reading buildings[i] yields a copy, and changes made to that copy do not reach
    /// the list unless written back.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public struct BuildableSaveData
    {
        [Key(0)] public int buildType;
        [Key(1)] public SerializableVector3Int gridMin;
        [Key(2)] public SerializableVector3Int gridDim;
        [Key(3)] public uint uid;
        /// <summary>
        /// Rotation in quarter turns. Use gridYaw for degrees.
        /// </summary>
        [Key(4)] public int _gridYaw;
        [Key(5)] public List<InventorySaveInfo> inventories;
        [Key(6)] public string stateJson;
        [Key(7)] public bool damaged;
        //Unsaved data below
        [NonSerialized, IgnoreMember]
        public GenericMachineInstanceRef machineRef;

        /// <summary>
        /// Converts to and from degrees. Example: _gridYaw 3 reads as 270, and setting 270 stores
        /// 3. Setting 135 stores 1, because integer division truncates.
        /// </summary>
        [IgnoreMember]
        public int gridYaw
        {
            get => _gridYaw * 90;
            set => _gridYaw = value / 90;
        }
        /// <summary>
        /// uid 0 marks an empty or reset record.
        /// </summary>
        public bool IsValid()
        {
            return uid != 0;
        }
        public void Reset()
        {
            uid = 0;
            inventories.Clear();
            machineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
        }
        /// <summary>
        /// Replaces the stored inventories with one entry per live inventory, in array order.
        /// </summary>
        public void SaveInventories(in Inventory[] list)
        {
            inventories.Clear();
            for (int i = 0; i < list.Length; i++)
                inventories.Add(list[i].WriteToSave());
        }

        /// <summary>
        /// Matches inventories by position and fills only as many as both sides have, so extra
        /// saved or live inventories are left untouched.
        /// </summary>
        public void LoadInventories(ref Inventory[] list)
        {
            if(inventories != null)
            {
                for (int i = 0; i < Mathf.Min(list.Length, inventories.Count); i++)
                {
                    ref Inventory targetInventory = ref list[i];
                    var sourceInventory = inventories[i];
                    targetInventory.ReadFromSave(in sourceInventory);
                }
            }
        }
    }

    /// <summary>
    /// Set from the current level's name in PrepSave.
    /// </summary>
    public string levelName = "";


    // Reconstruct the information
    [Serializable]
    public class SerializedHostAction
    { 
        /// <summary>
        /// One line of a host action log, parsed by JsonUtility in LoadMPHistory. actionStr is
        /// parsed again into the NetworkAction subtype that NetworkAttrHelper.GetActionType gives
        /// for type.
        /// </summary>
        public NetworkAction.NetworkActionType type;
        public string actionStr;
        [NonSerialized]
        public NetworkAction action;

        public string networkID = "";
        public override string ToString()
        {
            return type.ToString() + ": " + actionStr;
        }
    }

    /// <summary>
    /// One line of a client log. infoStr is parsed into the subtype that
    /// NetworkAttrHelper.GetInfoType gives for type, and the result is kept in info.
    /// </summary>
    [Serializable]
    public class SerializedClientInfo
    {
        public NetworkAction.NetworkActionType type;
        public string infoStr;
        public long tickReceived;
        [NonSerialized]
        public NetworkActionInfo info;

        public override string ToString()
        {
            return type.ToString() + ": " + infoStr;
        }
    }

    [Serializable]
    [MessagePackObject(false)]
    public class GameModeSettingSaveInfo
    {
        [Key(0)]
        public int settingType;

        [Key(1)]
        public float settingValue;
    }

    /// <summary>
    /// Switches to the alternate level at index when one is configured. It then loads
    /// quickLoad_&lt;index&gt;.dat from StreamingAssets if present, or otherwise starts a new game
    /// on the switched level. Returns false only when neither happens.
    /// </summary>
    public static bool QuickLoadFixedSlot(int index)
    {
        bool curLvlChanged = false;
        if(FlowManager.instance.altLevels.Count > index && FlowManager.instance.altLevels[index] != null)
        {
            Debug.Log("Changing level from " + FlowManager.instance.curLevel + " to " + FlowManager.instance.altLevels[index]);
            FlowManager.instance.SetCurrentLevel(FlowManager.instance.altLevels[index]);
            curLvlChanged = true;
        }
        string fileToLoad = string.Format("{0}/quickLoad_{1}.dat", Application.streamingAssetsPath, index);
        if(File.Exists(fileToLoad))
        {
            Debug.Log("Loading quickload at \'" + fileToLoad + "\'");
            SaveState data = LoadFileDataFromAbsolutePath(fileToLoad);
            FlowManager.LoadSaveGame(data);
            return true;
        }
        else if(curLvlChanged)
        {
            FlowManager.StartNewGame();
            return true;
        }
        else
        {
            Debug.Log("Nothing to quickload at \'" + fileToLoad + "\'");
            return false;
        }
    }

    /// <summary>
    /// Goes through GetAllSaves, which can rewrite slot-0 saves, then loads the newest save across
    /// all slots.
    /// </summary>
    public static void QuickLoadMostRecent()
    {
        SaveMetadata metaData = GetMostRecentSave();
        if(metaData != null)
        {
            SaveState data = LoadFileData(metaData);
            if(data != null)
            {
                FlowManager.LoadSaveGame(data);
            }
            else
            {
                Debug.LogError("Couldn't load save: '" + metaData.fileName + "'");
            }
        }
    }

    public static SaveMetadata GetMostRecentSave()
    {
        List<SaveMetadata> saveList = GetAllSaves();
        if(saveList.Count == 0)
            return null;
        return saveList.First();
    }

    /// <summary>
    /// Runs PrepSave, starts the threaded write and returns the live metadata object rather than a
    /// copy, so callers such as AutoSave edit the current state's metadata. Returns null when there
    /// is no instance.
    /// </summary>
    public static SaveMetadata QuickSave(string targetSaveFile = null)
    {
        if(instance == null)
            return null;

        instance.PrepSave();
        // Default name is "/save_<time>.dat". A target name gets "/" and ".dat" added around it.
        string nameToUse = "/save_" + instance.metadata.time + ".dat";
        if(!string.IsNullOrEmpty(targetSaveFile))
        {
            nameToUse = "/" + targetSaveFile + ".dat";
        }
        Debug.Log("Quick saving. Target: " + targetSaveFile);
        instance.SaveToFile(nameToUse);
        return instance.metadata;
    }

    // Executes in threaded context if not called from main thread
    public void SaveToFile(string saveLocation = "/quickSaveData.dat", bool saveToPersistent = true)
    {
        // Only one save may run at a time. A call while the thread is busy is dropped with a
        // warning, not queued.
        if(isSaving)
        {
            Debug.LogWarning("Save initiated while saving already in progress.");
            return;
        }
        
        ValidateWorldName();
        // Registers the world's slot, so slot lookups see this world without a new GetAllSaves.
        worldToSlot[metadata.worldName] = metadata.slot;
        string fullPath = saveLocation;
        string mirrorRoot = "";
        // Local saves, and any save to StreamingAssets, get a full path
        // <root>/<world><saveLocation>, creating the folder if needed. Cloud saves use
        // "/<world><saveLocation>" as their key.
        if(Platform.cloudSaves == null || !saveToPersistent)
        {
            fullPath = saveToPersistent ? Application.persistentDataPath : Application.streamingAssetsPath;
            fullPath += "/" + metadata.worldName;
            if(!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
            fullPath += saveLocation;
        }
        else
        {
            mirrorRoot = Application.persistentDataPath;
            fullPath = "/" + metadata.worldName + saveLocation;
        }
        // Set before the thread starts, so a call arriving before it runs is already refused.
        isSaving = true;
        saveNotify = true;

        // The finally clears isSaving even if the write throws, so a failed save does not block
        // later saves.
        Threading.Thread saveThread = new Threading.Thread(() => {
            // A static reference to instance (to use as this) is safe because we do not allow autosaving
            // for MP host, and client should only ever save with invocations of QuickSave().
            try { instance.threadsafeSave(fullPath, mirrorRoot); }
            finally { isSaving = false; }
        });
        saveThread.Start();
    }

    /// <summary>
    /// Serializes and writes on whichever thread calls it. With cloud saves, a failed write leads
    /// to one retry after deleting the cloud save with the lowest playTime, but only if more than
    /// one exists. With ties, the later one in the list is deleted because the comparison uses
    /// &lt;=.
    /// </summary>
    public void threadsafeSave(string path, string mirrorRoot)
    {
        WELVEREL_Utils.SafeDebugLog("Saving data to " + path);
        string meta;
        lastSerializedValue = ConvertSaveToString(out meta);
        if(Platform.cloudSaves == null)
        {
            File.WriteAllText(path, lastSerializedValue);
        }
        else
        {
            Dictionary<string, byte[]> payload = new Dictionary<string, byte[]>();
            payload.Add("metadata", Encoding.UTF8.GetBytes(meta));
            payload.Add("fulldata", Encoding.UTF8.GetBytes(lastSerializedValue));
            if(Platform.cloudSaves.WriteCloudSave(path, payload) != 0)
            {
                var list = Platform.cloudSaves.ListCloudSaves();
                // Starts above any int play time so the first save always becomes the candidate.
                float oldestTime = 1e13f;
                string oldestSave = "";
                for(int i = 0, e = list.Length; i < e; ++i)
                {
                    var saveMetadata = SaveState.LoadSaveMetadataFromStream(new MemoryStream(Platform.cloudSaves.LoadCachedMetadata(list[i])));
                    if(saveMetadata.playTime <= oldestTime)
                    {
                        oldestTime = saveMetadata.playTime;
                        oldestSave = list[i];
                    }
                }

                if(list.Length > 1 && !string.IsNullOrEmpty(oldestSave))
                {
                    Platform.cloudSaves.DeleteCloudSave(oldestSave);
                }

                if(Platform.cloudSaves.WriteCloudSave(path, payload) != 0)
                {
                    Debug.LogError("Error writing cloud save " + path);
                }
            }
        }
        // No need for thread-safety since the actual buffer isn't shared, and the string-ref assignment is atomic.
        long ticks = System.DateTime.UtcNow.Ticks / 10000;
        // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. The modulo keeps the
        // value within uint range.
        lastSerializedTs = (uint) (ticks % uint.MaxValue);
        WELVEREL_Utils.SafeDebugLog("Save complete at " + lastSerializedTs.ToString() + " ticks");
        // The barrier keeps the writes to lastSerializedValue and lastSerializedTs from moving
        // past the isSaving store that other threads poll.
        Threading.Thread.MemoryBarrier();
        isSaving = false;
    }

    /// <summary>
    /// Diagnostic only. Logs the length of the metadata JSON and of each section serialized
    /// separately with LZ4, then splits buildings into one list per field to show which field costs
    /// most. The parts do not add up to the whole because each is compressed on its own.
    /// </summary>
    public void DetermineSizeOfSaveInPieces()
    {
        byte[] sizeTestOptimized = MessagePackSerializer.Serialize(metadata, normalOptions);
        string sizeTestOptimizedJson = MessagePackSerializer.ConvertToJson(sizeTestOptimized);
        StringBuilder filestring = new StringBuilder();
        filestring.AppendLine(sizeTestOptimizedJson);
        sizeTestOptimized = MessagePackSerializer.Serialize(this, lz4Options);
        Debug.Log("Size of metadata: " + sizeTestOptimizedJson.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(voxeland.chunkData, lz4Options);
        Debug.Log("Size of voxeland chunk data: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(voxeland.destroyedProps, lz4Options);
        Debug.Log("Size of destroyedProps: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(playerSaves, lz4Options);
        Debug.Log("Size of playerSaves: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(questTracking, lz4Options);
        Debug.Log("Size of questTracking: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(discoveredDatabankEntries, lz4Options);
        Debug.Log("Size of discoveredDatabankEntries: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(readDatabankEntries, lz4Options);
        Debug.Log("Size of readDatabankEntries: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(logEntryTimeStamps, lz4Options);
        Debug.Log("Size of logEntryTimeStamps: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(acknowledgedLogEntries, lz4Options);
        Debug.Log("Size of acknowledgedLogEntries: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(acknowledgedQuestTasks, lz4Options);
        Debug.Log("Size of acknowledgedQuestTasks: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(pinnedQuestTasks, lz4Options);
        Debug.Log("Size of pinnedQuestTasks: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(storedQuestTasks, lz4Options);
        Debug.Log("Size of storedQuestTasks: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(shownQuestTasks, lz4Options);
        Debug.Log("Size of shownQuestTasks: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(keyItems, lz4Options);
        Debug.Log("Size of keyItems: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(omniseekerDiscoveredFrequencies, lz4Options);
        Debug.Log("Size of omniseekerDiscoveredFrequencies: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(mainReceiverQueuedMessages, lz4Options);
        Debug.Log("Size of mainReceiverQueuedMessages: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(techTree, lz4Options);
        Debug.Log("Size of techTree: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(buildings, lz4Options);
        Debug.Log("Size of buildings: " + sizeTestOptimized.Length + " Number of buildings: " + this.buildings.Count);

        List<string> gridStates = new List<string>();
        List<List<InventorySaveInfo>> gridInventory = new List<List<InventorySaveInfo>>();
        List<int> gridBuildingTypes = new List<int>();
        List<SerializableVector3Int> gridMins = new List<SerializableVector3Int>();
        List<SerializableVector3Int> gridDims = new List<SerializableVector3Int>();
        List<uint> gridIds = new List<uint>();
        List<int> gridYaws = new List<int>();
        List<bool> gridDamageStates = new List<bool>();
        foreach (var grid in this.buildings)
        {
            gridBuildingTypes.Add(grid.buildType);
            gridStates.Add(grid.stateJson);
            gridDims.Add(grid.gridDim);
            gridMins.Add(grid.gridMin);
            gridInventory.Add(grid.inventories);
            gridIds.Add(grid.uid);
            gridYaws.Add(grid._gridYaw);
            gridDamageStates.Add(grid.damaged);
        }
        sizeTestOptimized = MessagePackSerializer.Serialize(gridStates, lz4Options);
        Debug.Log("Size of buildings' state JSONs: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(gridInventory, lz4Options);
        Debug.Log("Size of buildings' inventories: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(gridBuildingTypes, lz4Options);
        Debug.Log("Size of buildings' buildTypes: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(gridMins, lz4Options);
        Debug.Log("Size of buildings' gridMins: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(gridDims, lz4Options);
        Debug.Log("Size of buildings' gridDims: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(gridIds, lz4Options);
        Debug.Log("Size of buildings' uids: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(gridYaws, lz4Options);
        Debug.Log("Size of buildings' gridYaws: " + sizeTestOptimized.Length);

        sizeTestOptimized = MessagePackSerializer.Serialize(gridDamageStates, lz4Options);
        Debug.Log("Size of buildings' damaged: " + sizeTestOptimized.Length);
    }

    
    
    /// <summary>
    /// Unlike QuickSave, this runs PrepSave and serializes on the calling thread and returns the
    /// text instead of writing it. The result is also kept in lastSerializedValue.
    /// </summary>
    public string SaveAsString()
    {
        PrepSave();
        string meta;
        lastSerializedValue = ConvertSaveToString(out meta);
        return lastSerializedValue;
    }

    /// <summary>
    /// Output is the metadata as one line of JSON, a line break from AppendLine, and then base64 of
    /// the whole state as LZ4-compressed MessagePack. The body serializer ignores metadata, so the
    /// first line is its only copy, and metaOnlyString returns that line for cloud saves.
    /// </summary>
    private string ConvertSaveToString(out string metaOnlyString)
    {
        byte[] sizeTestOptimized = MessagePackSerializer.Serialize(metadata, normalOptions);
        string sizeTestOptimizedJson = MessagePackSerializer.ConvertToJson(sizeTestOptimized);
        metaOnlyString = sizeTestOptimizedJson;
        StringBuilder filestring = new StringBuilder();
        filestring.AppendLine(sizeTestOptimizedJson);

        // The base64 text passes through a WELVEREL_Utils helper here, and ReadFromString applies
        // the same helper before decoding.
        string stringToDebug = WELVEREL_Utils.FixBugWithBase64Strings(Convert.ToBase64String(MessagePackSerializer.Serialize(this, lz4Options)));
        filestring.Append(stringToDebug);
        return filestring.ToString();
    }
    /// <summary>
    /// Splits at the first '\n'. The metadata line is converted from JSON to MessagePack and
    /// deserialized, and a failure there is only logged. The rest is base64-decoded into the state.
    /// When the first '\n' is missing or at index 0, the whole string is decoded as the body with
    /// no metadata line. Errors decoding the body propagate to the caller.
    /// </summary>
    public static SaveState ReadFromString(string saveString)
    {
        SaveMetadata localMetaData = null;
        
        int firstNewLine = saveString.IndexOf('\n');
        string saveData;
        if(firstNewLine > 0)
        {
            // ConvertSaveToString writes with AppendLine: "\r\n" on Windows, "\n" elsewhere.
            string firstLine = saveString.Substring(0, firstNewLine).TrimEnd('\r');
            try{
            localMetaData = MessagePackSerializer.Deserialize<SaveMetadata>(
                MessagePackSerializer.ConvertFromJson(firstLine, lz4Options), lz4Options);
            }
            catch(Exception argException) 
            {
                Debug.LogException(argException);
            };

            // A '\r' from a Windows line ending sits before the break, so the body starts cleanly
            // after it.
            saveData = WELVEREL_Utils.FixBugWithBase64Strings(saveString.Substring(firstNewLine+1));
        }
        else
        {
            saveData = saveString;
        }
        
        SaveState saveResult = MessagePackSerializer.Deserialize<SaveState>(Convert.FromBase64String(saveData), lz4Options);
        if(localMetaData != null)
            saveResult.metadata = localMetaData;
        // Sets the metadata file name and path to "network". LoadFileDataFromAbsolutePath
        // validates again afterward with the real path.
        saveResult.ValidateSaveData("network");
        return saveResult;
    }

    /// <summary>
    /// Picks the file or cloud backend, then loads a replay log only when replayLocation is given
    /// and the save was read.
    /// </summary>
    public static SaveState LoadFileData(SaveMetadata saveMetadata, string replayLocation = null)
    {
        Debug.Log("Trying to load '" + saveMetadata.fileName + "' with replay: '" + replayLocation + "'");

        SaveState retData;
        if(Platform.cloudSaves == null)
        {
            retData = LoadFileDataFromAbsolutePath(saveMetadata.absolutePath);
        }
        else
        {
            retData = LoadCloudSave(saveMetadata.absolutePath);
        }

        if(retData != null && replayLocation != null)
            retData.LoadMPHistory(replayLocation);
        return retData;
    }

    /// <summary>
    /// The default location is relative to the save root itself, not to a world folder.
    /// </summary>
    public static SaveState LoadFileData(string saveLocation = "/quickSaveData.dat")
    {
        if(Platform.cloudSaves == null)
        {
            return LoadFileDataFromAbsolutePath(Application.persistentDataPath + saveLocation);
        }
        else
        {
            return LoadCloudSave(saveLocation);
        }
        
    }
    /// <summary>
    /// Reads only the first line. Returns null unless that line starts with '{' and JsonUtility can
    /// parse it. Disposing the reader also closes the stream passed in.
    /// </summary>
    public static SaveMetadata LoadSaveMetadataFromStream(Stream stream)
    {
        SaveMetadata saveMetadata = null;

        using (StreamReader sr = new StreamReader(stream))
        {
            string firstLine = sr.ReadLine();
            if(firstLine != null && firstLine.Length > 0 && firstLine[0] == '{')
            {
                try {
                    // NonSerialized fields such as fileName are not filled here; ValidateMetadata
                    // sets them later.
                    saveMetadata = (SaveMetadata)UnityEngine.JsonUtility.FromJson(firstLine, typeof(SaveMetadata));
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        return saveMetadata;
    }

    /// <summary>
    /// Missing files and read errors both give null after logging.
    /// </summary>
    public static SaveMetadata LoadSaveMetadataFromAbsolutePath(string path)
    {
        SaveMetadata saveMetadata = null;
        
        if (File.Exists(path))
        {
            try
            {
                using (FileStream fileStream = File.Open(path, FileMode.Open))
                {
                    saveMetadata = LoadSaveMetadataFromStream(fileStream);
                    fileStream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.Log("Couldn't load save data from " + path);
                Debug.LogException(e);
            }
        }
        else
        {
            Debug.Log("Couldn't load save data from " + path);
        }

        return saveMetadata;
    }

    /// <summary>
    /// A nonzero return from LoadCloudSave, or a parse error, gives null. Only the "fulldata" entry
    /// is read, since it holds the metadata line as well.
    /// </summary>
    public static SaveState LoadCloudSave(string path)
    {
        SaveState loadData = null;
        List<byte> cloudData = new List<byte>();
        if(Platform.cloudSaves.LoadCloudSave(path, "fulldata", cloudData) == 0)
        {
            try
            {
                loadData = ReadFromString(System.Text.Encoding.UTF8.GetString(cloudData.ToArray()));
            }
            catch(Exception e)
            {
                Debug.Log("Couldn't load save data from " + path);
                Debug.LogException(e);
                loadData = null;
            }
        }
        else
        {
            Debug.Log("Couldn't load cloud save from " + path);
        }
        return loadData;
    }

    /// <summary>
    /// A missing file, or any read or parse exception, gives null. A successful read is validated
    /// with the real path, so fileName and absolutePath point to this file.
    /// </summary>
    public static SaveState LoadFileDataFromAbsolutePath(string path)
    {
        SaveState loadData = null;

        if (File.Exists(path))
        {
            try
            {
                using (FileStream fileStream = File.Open(path, FileMode.Open))
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    loadData = ReadFromString(reader.ReadToEnd());
                    reader.Close();
                    fileStream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.Log("Couldn't load save data from " + path);
                Debug.LogException(e);
                loadData = null;
            }
        }
        else
        {
            Debug.Log("Couldn't load save data from " + path);
            loadData = null;
        }

        if (loadData != null)
            loadData.ValidateSaveData(path);
        return loadData;
    }

    /// <summary>
    /// Removes the file or cloud entry at absolutePath. Cached slot lists are not refreshed here.
    /// </summary>
    public static void DeleteSave(SaveState.SaveMetadata saveMetaData)
    {
        if(Platform.cloudSaves == null)
        {
            File.Delete(saveMetaData.absolutePath);
        }
        else
        {
            Platform.cloudSaves.DeleteCloudSave(saveMetaData.absolutePath);
        }
    }

    /// <summary>
    /// Derives replaySaveName from the text after the first '_'. Example: "mpabc_client_7.json"
    /// gives "7", and "mpabc_host.json" gives "host". Each line is parsed on its own; bad lines are
    /// logged and skipped, and entries from before startTick are dropped.
    /// </summary>
    public void LoadMPHistory(string fileName)
    {
        if(fileName == null)
            return;
        int separatorIndex = fileName.IndexOf('_');
        if(separatorIndex == -1)
            return;
        replaySaveName = fileName.Substring(separatorIndex + 1).Replace("client_", "").Replace(".json", "");

        bool isClientReplay = false;
        // A name containing "client" is read as a client log. Only the matching list is created;
        // the other is left as it was.
        if(fileName.Contains("client"))
        {
            isClientReplay = true;
            mpClientCommands = new List<SerializedClientInfo>();
        }
        else
        {
            mpHostCommands = new List<SerializedHostAction>();
        }

        string replayPath = Application.persistentDataPath;
        // The world folder is preferred when the file exists there. Otherwise the name is taken
        // relative to the save root.
        if(!string.IsNullOrEmpty(metadata.worldName) && File.Exists(Application.persistentDataPath + "/" + metadata.worldName + "/" + fileName))
            replayPath += "/" + metadata.worldName;
        replayPath += "/" + fileName;
        Debug.Log("Loading mp replay from full path " + replayPath);
        // A missing log leaves the command list created above empty.
        if(!File.Exists(replayPath))
            return;

        try
        {
            using (FileStream fileStream = File.Open(replayPath, FileMode.Open))
            using (StreamReader reader = new StreamReader(fileStream))
            {
                string line;
                while((line = reader.ReadLine()) != null)
                {
                    if(isClientReplay)
                    {
                        try
                        {
                            SerializedClientInfo clientInfo = (SerializedClientInfo)JsonUtility.FromJson(line, typeof(SerializedClientInfo));
                            try
                            {
                                NetworkActionInfo info = (NetworkActionInfo)JsonUtility.FromJson(clientInfo.infoStr, NetworkAttrHelper.GetInfoType(clientInfo.type));
                                if(info.tick >= startTick)
                                {
                                    clientInfo.info = info;
                                    mpClientCommands.Add(clientInfo);
                                }
                            }
                            catch(ArgumentException infoException)
                            {
                                Debug.LogError($"Failed to parse replay data {clientInfo.infoStr} into child class {NetworkAttrHelper.GetInfoType(clientInfo.type)}");
                                Debug.LogException(infoException);
                            }
                        }
                        catch(ArgumentException lineException)
                        {
                            Debug.LogError("Failed to parse replay data " + line + " into EmptyNetworkInfo");
                            Debug.LogException(lineException);
                        }
                        // Client lines never fall through to the host parsing below.
                        continue;
                    }

                    try
                    {
                        SerializedHostAction hostAction = (SerializedHostAction)JsonUtility.FromJson(line, typeof(SerializedHostAction));
                        try
                        {
                            NetworkAction action = (NetworkAction)JsonUtility.FromJson(hostAction.actionStr, NetworkAttrHelper.GetActionType(hostAction.type));
                            if(action.GetInfo().tick >= startTick)
                            {
                                hostAction.action = action;
                                mpHostCommands.Add(hostAction);
                            }
                        }
                        catch(ArgumentException actionException)
                        {
                            Debug.LogError($"Failed to parse replay data {hostAction.actionStr} into child class {NetworkAttrHelper.GetActionType(hostAction.type)}");
                            Debug.LogException(actionException);
                        }
                    }
                    catch(ArgumentException lineException)
                    {
                        Debug.LogError("Failed to parse replay data " + line + " into SerializedHostAction");
                        Debug.LogException(lineException);
                    }
                }
            }
        }
        catch(Exception e)
        {
            Debug.Log("Couldn't load replay data from " + replayPath);
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Fills a missing time and build with "(UNKNOWN)", and sets fileName to the part after the
    /// last '/' or '\'. Example: ".../world/save_x.dat" gives "save_x.dat". A path with no
    /// separator is used whole, since LastIndexOfAny returns -1.
    /// </summary>
    static void ValidateMetadata(string filePath, ref SaveMetadata metadata)
    {
        if (metadata == null)
        {
            metadata = new SaveMetadata();
        }

        if (metadata.time == null)
        {
            metadata.time = "(UNKNOWN)";
        }

        if (metadata.build == null)
        {
            metadata.build = "(UNKNOWN)";
        }
        char[] pathChar = new char[] { '\\', '/' };
        int lastSlash = filePath.LastIndexOfAny(pathChar);
        metadata.fileName = filePath.Substring(lastSlash + 1);
        metadata.absolutePath = filePath;
    }

    /// <summary>
    /// Prepares a freshly read save for OnLoad by replacing missing sections with empty ones. A
    /// missing player list gets a single default "host" entry.
    /// </summary>
    void ValidateSaveData(string filePath)
    {
        ValidateMetadata(filePath, ref metadata);

        if (voxeland == null)
        {
            voxeland = new VoxelandSaveInfo();
        }

        if(keyItems == null)
            keyItems = new List<int>();

        if (playerSaves == null)
        {
            PlayerSaveInfo defaultPlayerSave = new PlayerSaveInfo();
            playerSaves = new List<PlayerSaveInfo>();
            defaultPlayerSave.id = "host";
            playerSaves.Add(defaultPlayerSave);
        }

        if(techTree == null)
        {
            techTree = new TechTreeSaveInfo();
        }

        if(questTracking == null)
        {
            questTracking = new QuestTrackingSaveInfo();
        }

        if(buildings == null)
        {
            buildings = new List<BuildableSaveData>();
        }
    }

    /// <summary>
    /// Unregisters every recorded destroyed prop. Props the PropManager no longer recognizes are
    /// only logged. isLoading, which is true here, is passed through to UnregisterProp.
    /// </summary>
    private void UnregisterPropsOnLoad()
    {
        if (voxeland.destroyedProps == null)
        {
            voxeland.destroyedProps = new List<PropStreaming.InstanceLookup>();
        }
        
        foreach (PropStreaming.InstanceLookup i in voxeland.destroyedProps)
        {
            // Force mark the prop as destroyed so that initial props streaming doesn't hitch to spawn, then despawn it.
            if (PropStreaming.PropManager.instance.ValidateProp(in i))
                PropStreaming.PropManager.instance.UnregisterProp(in i, in isLoading);
            else
                Debug.LogWarningFormat("Prop ({0}) not found!",i);
        }
    }

    /// <summary>
    /// Applies world-wide interaction states first, then this player's own removed interactables.
    /// Registry entries whose object is gone are dropped from Interaction.registry. Removed objects
    /// are deactivated and destroyed. Toggled ones toggle their object or animator, depending on
    /// their type, and other types are left alone.
    /// </summary>
    private void ProcessInteractionsOnLoad(List<string> interactablesToRemove)
    {
        if (voxeland.interactedObjects == null)
        {
            voxeland.interactedObjects = new Dictionary<string, InteractionState>();
        }

        foreach (var pair in voxeland.interactedObjects)
        {
            if (pair.Value == InteractionState.Undetected)
                continue;
            
            string key = pair.Key;
            if (Interaction.registry.TryGetValue(key, out var interaction))
            {
                if (interaction == null || interaction.gameObject == null)
                {
                    Debug.LogWarning($"'{key}' gave a null object! {interaction}");
                    Interaction.registry.Remove(key);
                    continue;
                }

                switch (pair.Value)
                {
                    case InteractionState.Removed:
                        Debug.Log("Destroying " + key + " from scene");
                        interaction.gameObject.SetActive(false);
                        // This could be bad for the replay system, but it's
                        // because of beam efficiency being tied to it.
                        // Can just fix the beams at that point
                        UnityEngine.Object.Destroy(interaction.gameObject);
                        break;
                    case InteractionState.Toggled:
                        if (interaction.interactionType == Interaction.InteractionType.ToggleObject)
                            interaction.ToggleObject();
                        else if (interaction.interactionType == Interaction.InteractionType.ToggleAnimator)
                            interaction.ToggleAnimation(false);
                        break;
                }
            }
            else
            {
                Debug.LogWarning($"Couldn't find '{key}' in Interactions registry!");
            }
        }

        if (interactablesToRemove != null)
        {
            foreach (var key in interactablesToRemove) {
                if (Interaction.registry.TryGetValue(key, out var interaction))
                {
                    if (interaction == null || interaction.gameObject == null)
                    {
                        Debug.Log($"'{key}' gave a null object! {interaction}");
                        Interaction.registry.Remove(key);
                        continue;
                    }

                    Debug.Log($"Destroying interactable {key} for this player.");
                    interaction.gameObject.SetActive(false);
                    // Hosts only deactivate this player's removed interactables. Clients also
                    // destroy them.
                    if (NetworkConnector.IsClient)
                        UnityEngine.Object.Destroy(interaction.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Each scanned prop whose type has scannable data gets full progress, and types that destroy
    /// on scan are unregistered. The list is then set to null, so these entries are applied once.
    /// </summary>
    private void UpdateScannableStatesOnLoad()
    {
        if (voxeland.scannedItems != null)
        {
            foreach (PropStreaming.InstanceLookup scannedItem in voxeland.scannedItems)
            {
                //Mark it as fully detected and then if its scan behaviour indicates it should be removed, deregister it first.
                PropStreaming.InstanceLookup lookupToUse = scannedItem;
                if (PropStreaming.PropManager.instance.GetScannableData(in lookupToUse.typeID, out var scannableData))
                {
                    PropStreaming.PropManager.instance.UpdatePropScanProgress(in lookupToUse, 1.0f);
                    if (scannableData.destroyOnScan)
                    {
                        PropStreaming.PropManager.instance.UnregisterProp(in lookupToUse, true);
                    }
                }
            }
            voxeland.scannedItems = null;
        }
    }

    /// <summary>
    /// Detected entries are marked through their scannable data. Removed entries are deregistered
    /// there and unregistered from PropManager. Types without scannable data are only logged.
    /// </summary>
    private void UpdateDetectionStatesOnLoad()
    {
        if (voxeland.detectedItems == null)
            voxeland.detectedItems = new Dictionary<PropStreaming.InstanceLookup, DetectionState>();

        // Copy over deprecated voxeland.scannedItems into voxeland.detectedItems as removed.
        if (voxeland.scannedItems != null)
        {
            foreach (var scannedItem in voxeland.scannedItems)
                voxeland.detectedItems[scannedItem] = DetectionState.Removed;

            voxeland.scannedItems = null;
        }

        // Update the detected items list from saved data
        foreach (var pair in voxeland.detectedItems)
        {
            if (pair.Value == DetectionState.Undetected)
                continue;

            var lookup = pair.Key;
            if (PropStreaming.PropManager.instance.GetScannableData(in lookup.typeID, out var data))
            {
                switch (pair.Value)
                {
                    case DetectionState.Detected:
                        data.MarkAsDetected(in lookup);
                        break;
                    case DetectionState.Removed:
                        data.Deregister(in lookup);
                        PropStreaming.PropManager.instance.UnregisterProp(in lookup, true);
                        break;
                }
            }
            else
                Debug.Log($"Couldn't find '{lookup}' in recipe fragment registry!");
        }
    }

    /// <summary>
    /// Rebuilds every building from its record, skipping records whose buildType does not resolve
    /// to a BuilderInfo. A stored quarter-turn value of 4, meaning 360 degrees, is logged and
    /// treated as 0. Transit batch links are resolved afterward, once all depots exist.
    /// </summary>
    private void GenerateBuildingsOnLoad()
    {
        // Reset first so batches from a previous load are not linked again.
        pendingTransitBatches = new List<TransitDepotDefinition.BatchSaveData>();
        
        if(buildings == null)
        {
            buildings = new List<BuildableSaveData>();
        }
        
        for (int i = 0; i < buildings.Count; i++)
        {
            BuildableSaveData buildingSaveData = buildings[i];
            // In case the building data is somehow corrupted, the game state can recover by skipping those entries.
            if ((GetResInfoFromId(buildingSaveData.buildType) as BuilderInfo) is BuilderInfo builderInfo)
            {
                if(buildingSaveData._gridYaw == 4)
                {
                    Debug.LogError($"Invalid save rotation {buildingSaveData.gridYaw} for #{buildingSaveData.uid}");
                    buildingSaveData.gridYaw = 0;
                }
                buildingSaveData.machineRef = builderInfo.BuildGenericInstanceFromSave(in buildingSaveData);
                buildingSaveData.uid = buildingSaveData.machineRef._instanceId;
            }
        }
        GenerateTransitBatchesOnLoad();
    }
    /// <summary>
    /// For each pending batch, swaps the stored depot reference for the live one with the same
    /// instance id and lets that depot load the batch. Batches whose depot cannot be resolved are
    /// logged and skipped. The pending list is then cleared, and each active depot runs
    /// FixErrorsAfterLoad.
    /// </summary>
    private void GenerateTransitBatchesOnLoad()
    {
        // Now link all the depots together with the belts.
        for(int i = 0; i < pendingTransitBatches.Count; i ++)
        {
            var batchInfo = pendingTransitBatches[i];
            MachineManager.instance.GetRefFromId(batchInfo.sourceDepot.instanceId, out batchInfo.sourceDepot);
            if(!batchInfo.sourceDepot.Verify())
            {
                Debug.LogError($"Couldn't find matching depot for {batchInfo.sourceDepot}=>{batchInfo.targetDepot} and {batchInfo.currentCable} with batch #{batchInfo.newIndex}");
                continue;
            }
            // Depots must handle their state because lazy optional voxmods may cause disjointedness between the machine manager value's and the state
            batchInfo.sourceDepot.Get().LoadBatchSaveData(in batchInfo);
        }
        pendingTransitBatches.Clear();

        var allTransits = MachineManager.instance.GetMachineList<TransitDepotInstance, TransitDepotDefinition>(MachineTypeEnum.TransitDepot);
        for (int i = 0; i < allTransits.curCount; i++) {
            ref TransitDepotInstance depot = ref allTransits.GetIndex(i);
            // Only active slots of the depot list are fixed; inactive ones are skipped.
            if(allTransits.IsActive[i])
                depot.FixErrorsAfterLoad();
        }
    }

    /// <summary>
    /// Marks each claimed pedestal as interacted and removes it from PedestalInteraction.registry,
    /// so each key is handled once. Keys absent from the registry are logged.
    /// </summary>
    private void ToggleFindableRecipesOnLoad()
    {
        if (voxeland.foundRecipes == null)
        {
            voxeland.foundRecipes = new List<string>();
        }

        foreach (string key in voxeland.foundRecipes)
        {
            if (PedestalInteraction.registry.ContainsKey(key))
            {
                var item = PedestalInteraction.registry[key];
                if (item != null && item.gameObject != null)
                {
                    item.MarkAsInteracted();
                }
                else
                {
                    Debug.Log($"`{key}` gave a null object! {item}");
                }
                PedestalInteraction.registry.Remove(key);
            }
            else
            {
                Debug.Log($"Couldn't find `{key}` in registry!");
            }
        }
    }

    /// <summary>
    /// Pushes this save into the running game. It requires GameState, MachineManager,
    /// PlayerQuestSystem and a local Player to exist. isLoading stays true throughout, so the Mark
    /// methods that check it record nothing. The order is: game mode settings first, so machine
    /// settings are initialized; then global lists; then the player save chosen by replayTarget;
    /// then props, interactions, scans, recipes, buildings, voxels and the tech tree; and the
    /// player last.
    /// </summary>
    public void OnLoad()
    {
        isLoading = true;
        curSaveFormatVersion = metadata.saveFmt;
        networkActions = new List<string>();
        // Example: if autosaves in the slot reach 3000 s and this save has 1200 s, the difference
        // is 1800, and later autosaves order after the 3000 s one.
        if (metadata.playTime < maxAutosavePlaytimeInSlot)
            autosavePlaytimeDifference = maxAutosavePlaytimeInSlot - metadata.playTime;
        // Load custom game settings if present
        if(gameModeSettings != null && gameModeSettings.Count > 0)
        {
            GameState.instance.gameModeSettings.LoadModifiedSettings(gameModeSettings);
            MachineManager.instance.InitializeMachineRuntimeSettings();
            GameLogic.instance.gameDefines.PostLoadRuntimeInit();
        }
        // In replay mode, the player is the one named by the replay file. Otherwise it is "host"
        // on the host, or the client's network ID.
        string replayTarget = FlowManager.isReplayMode ? replaySaveName : GameState.instance.isHost ? "host" : Player.instance.networkedPlayer.NetworkID;
        Debug.Log("Looking for player save for '" + replayTarget + "'");
        GameState.instance.levelSeed = levelSeed;
        GameState.instance.quickAccessMenuIndex = quickAccessIndex;
        if (discoveredDatabankEntries != null)
        {
            foreach (int entryIndex in discoveredDatabankEntries)
                GameState.instance.discoveredDatabankEntries.Add(GetDatabankEntryFromId(entryIndex));
        }
        if (readDatabankEntries != null)
        {
            foreach (int entryIndex in readDatabankEntries)
                GameState.instance.SetEntryRead(GetDatabankEntryFromId(entryIndex));
        }

        if (logEntryTimeStamps != null)
        {
            foreach (var logEntry in logEntryTimeStamps)
            {
                // Duplicate ids are logged, and the first value is kept.
                if (!GameState.instance.unlockedLogEntries.ContainsKey(logEntry.x))
                    GameState.instance.unlockedLogEntries.Add(logEntry.x, logEntry.y);
                else
                    Debug.LogWarning($"OnLoad:Duplicate log entry attempted to be loaded with ID {logEntry.x}");
            }
        }

        if (acknowledgedLogEntries != null)
        {
            foreach (int acknowledgedLogEntry in acknowledgedLogEntries)
                GameState.instance.acknowledgedLogEntries.Add(acknowledgedLogEntry);
        }

        if (acknowledgedUnlocks != null)
        {
            foreach (int acknowledgedUnlock in acknowledgedUnlocks)
                GameState.instance.acknowledgedUnlocks.Add(acknowledgedUnlock);
        }

        if (acknowledgedQuestTasks != null)
        {
            foreach (int acknowledgedQuestTask in acknowledgedQuestTasks)
                GameState.instance.acknowledgedQuestTasks.Add(acknowledgedQuestTask);
        }

        if (pinnedQuestTasks != null)
        {
            foreach (int pinnedQuestTask in pinnedQuestTasks)
                GameState.instance.pinnedQuestTasks.Add(pinnedQuestTask);
        }
        if (storedQuestTasks != null)
        {
            foreach (int storedQuestTask in storedQuestTasks)
                GameState.instance.storedQuestTasks.Add(storedQuestTask);
        }

        if (shownQuestTasks != null)
        {
            foreach (int shownQuestTask in shownQuestTasks)
                GameState.instance.shownQuestTasks.Add(shownQuestTask);
        }

        if(keyItems != null)
        {
            // Key items replace the current list, whereas the other lists here are added to
            // GameState's existing collections.
            GameState.instance.curKeyItems.Clear();
            GameState.instance.curKeyItems.AddRange(keyItems);
        }
        
        if (omniseekerDiscoveredFrequencies != null)
        {
            foreach (int freq in omniseekerDiscoveredFrequencies)
            {
                // Frequencies that GameDefines no longer knows are dropped.
                if (GameDefines.instance.GetFrequencyInfo(freq, out PlayerOmniseeker.SeekInfo info))
                {
                    GameState.instance.omniseekerDiscoveredFrequencies.Add(freq);
                }
            }
        }
        if (mainReceiverQueuedMessages != null)
        {
            foreach (int messageEntryId in mainReceiverQueuedMessages)
                MainReceiver.queuedEntries.Enqueue(GetNarrativeEntryFromId(messageEntryId));
        }
        if (recipeDefaults != null)
        {
            foreach (var defaultsMapping in recipeDefaults)
            {
                if (!GameState.instance.recipeDefaults.ContainsKey(defaultsMapping.x))
                    GameState.instance.recipeDefaults.Add(defaultsMapping.x, defaultsMapping.y);
                else
                    Debug.LogWarning($"OnLoad:Duplicate log entry attempted to be loaded with ID {defaultsMapping.x}");
            }
        }
        // Never below 1, so a stored 0 still makes 1 the next id.
        MachineManager.instance.nextIdToUse = System.Math.Max(1u, machineIndexNum);
        Player player = Player.instance;
        // A player with no entry gets one at the spawn point closest to the host, with the level's
        // starting resources.
        if(!GetPlayerSaveInfo(replayTarget, out var mySave))
        {
            Debug.Log("Failed to find save on load. Creating default save with default inventory.");
            mySave = CreateNewPlayerSave(replayTarget);
        }

        Debug.Log("Loading save data from \'" + metadata.time + "\' and build '" + metadata.build + "'");
        // Installed as the current save before the per-system loads below, which are handed this
        // object.
        GameState.instance.saveState = this;
        UnregisterPropsOnLoad();
        ProcessInteractionsOnLoad(mySave.interactablesRemoved);
        UpdateScannableStatesOnLoad();
        UpdateDetectionStatesOnLoad();
        ToggleFindableRecipesOnLoad();
        GenerateBuildingsOnLoad();
        // this loads the vox changes and rebuild the grid.
        AppliedVoxelChanges.instance.LoadVoxelStateFromSave(this);
        TechTreeState.instance.ReadSaveState(this);
        
        // Auto equipped resources are no longer used.
        if(mySave.autoEquippedResources == null) {mySave.autoEquippedResources = new List<int>();}

        player.inventory.ReadFromSave(mySave);
        player.crafting.ReadSaveState(mySave);
        // A missing toolbar gets defaults and leaves the live toolbar as it is.
        if(mySave.toolbar == null)
            mySave.toolbar = new ToolbarSettingsData();
        else
            player.toolbar.LoadToolbarData(mySave.toolbar);
        
        if(queuedDialogue == null)
            queuedDialogue = new List<int>();

        // Saves older than format 5 run an extra migration for log entries and queued dialogue.
        if (curSaveFormatVersion < 5)
        {
            PlayerQuestSystem.instance.HandleMissingLogEntriesFromOldSaveData(logEntryTimeStamps, queuedDialogue);
        }

        // Without the UI scene, the queued dialogue is not restored; the problem is only logged.
        if (UIManager.instance != null && UIManager.instance.dialoguePopup != null)
            UIManager.instance.dialoguePopup.LoadPendingQueue(queuedDialogue);
        else
            Debug.LogError("UI scene not loaded yet!");

        PlayerQuestSystem.instance.LoadQuestState(questTracking);
        player.fpcontroller.transform.position = mySave.playerPos;
        player.fpcontroller.camController.SlamToEulerRotation(mySave.playerCamEuler);
        // Velocities are zeroed so the move to the saved position carries no leftover motion.
        player.fpcontroller.m_Rigidbody.velocity = Vector3.zero;
        player.fpcontroller.m_Rigidbody.angularVelocity = Vector3.zero;
        // Makes currentPlayTime continue from the saved play time instead of from zero.
        timeLevelStarted = Time.time - metadata.playTime;
        isLoading = false;
        curSaveFormatVersion = TARGET_SAVE_FORMAT;
    }

    /// <summary>
    /// Places the new player at the spawn closest to the host with the current level's starting
    /// resources. The entry is added to playerSaves, so later saves include it.
    /// </summary>
    public PlayerSaveInfo CreateNewPlayerSave(string netId)
    {
        PlayerSaveInfo info = new PlayerSaveInfo { id = netId };
        PlayerSpawnInfo spawnInfo = GameState.instance.GetSpawnInfoClosestToHost();
        info.playerPos = spawnInfo.pos;
        info.playerCamEuler = spawnInfo.rot.eulerAngles;
        
        FlowManager.instance.curLevel.startingResources.WriteStartingResourcesToSave(info);
        playerSaves.Add(info);
        return info;
    }
}
