/*
 * Holds the game's configuration as one ScriptableObject asset: sub-define references, lists of
 * resources, recipes, narrative and other entries filled by the CSV import, balance numbers,
 * prefabs and UI settings. It also turns that data into runtime lookup tables. InitRuntimeData
 * runs first: it numbers resources and buildables, fills a recipe-by-id array and finds the single
 * research core, laser gun and nexus definitions. It then calls InitRecipeData, which builds
 * per-resource arrays for smelting, assembling, threshing, planting and schematics display. That
 * in turn calls PostLoadRuntimeInit, which applies the game-mode cost multipliers and free-unlock
 * or free-crafting flags. Other lookups (smelter ingredients, machines per crafting method,
 * speakers, frequencies, game-mode items) are built on first query and cached.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using GPUInstancer;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// At runtime the game reads this asset through the static instance property below, which returns
/// the copy held by GameLogic.
/// </summary>
[CreateAssetMenu(fileName = "GameDefines", menuName = "Defines/Game Defines", order = 1)]
public class GameDefines : ScriptableObject
{
    public const string ASSET_PATH = "Assets/Prefabs/GameDefines.asset";

    private static GameDefines _instance = null;

    #region Sub Defines

    [Header("Sub Defines")] public BuildSystemDefines buildSystem;

    public BuildVersionSetting versionSetting;
    public SourceControlVersionData sourceControlData;
    public GameModeSetting gameModeSettings;
    public List<MultiplayerGameData> multiplayerGames;

    #endregion

    #region CSV-driven data

    [Tooltip(
        "All the tech tree unlocks in the game. This is automatically populated with all Unlock objects in the Resources folder whenever CSV's are imported.")]
    public List<Unlock> unlocks = new List<Unlock>();

    [Tooltip(
        "All the global upgrades in the game. This is automatically populated with all UpgradeInfo objects in the Resources folder whenever CSV's are imported.")]
    public List<UpgradeInfo> upgrades = new List<UpgradeInfo>();

    [Header("CSV-driven data")]
    [Tooltip(
        "All the possible resource types that can be encountered in the game. This is automatically populated with all ResourceInfo objects in the Resources folder whenever CSV's are imported.")]
    public List<ResourceInfo> resources;

    public List<BuilderInfo> buildableResources;

    public VoxelMaterial transitionVoxelMaterial;
    public KeyItemData paladinKeyItem;

    [Tooltip(
        "All the narrative database entries in the game. This is automatically populated with all NarrativeEntryData objects in the CSVs folder whenever CSV's are imported.")]
    public List<NarrativeEntryData> narrativeEntries = new List<NarrativeEntryData>();

    [Tooltip(
        "All the databank entries in the game. This is automatically populated with all DatabankEntryData objects in the CSVs folder whenever CSV's are imported.")]
    public List<DatabankEntryData> databankEntries = new List<DatabankEntryData>();

    [Tooltip(
        "All the databank categories in the game. This is automatically populated with all DatabankCategoryData objects in the CSVs folder whenever CSV's are imported.")]
    public List<DatabankCategoryData> databankCategories = new List<DatabankCategoryData>();

    [Tooltip(
        "All the knowledge panel entries in the game. This is automatically populated with all KnowledgePanelEntryData objects in the CSVs folder whenever CSV's are imported.")]
    public List<KnowledgePanelEntryData> knowledgePanelEntries = new List<KnowledgePanelEntryData>();

    [Tooltip(
        "All the key item data entries in the game. This is automatically populated with all KeyItemData objects in the CSVs folder whenever CSV's are imported.")]
    public List<KeyItemData> keyItemEntries = new List<KeyItemData>();

    [Tooltip(
        "All the schematics header type entries in the game. This is automatically populated with all SchematicsHeader objects in the CSVs folder whenever CSV's are imported.")]
    public List<SchematicsHeader> schematicsHeaderEntries = new List<SchematicsHeader>();

    [Tooltip(
        "All the schematics sub-header type entries in the game. This is automatically populated with all SchematicsSubHeader objects in the CSVs folder whenever CSV's are imported.")]
    public List<SchematicsSubHeader> schematicsSubHeaderEntries = new List<SchematicsSubHeader>();

    [Tooltip(
        "All the schematics recipe data entries in the game. This is automatically populated with all SchematicsRecipeData objects in the CSVs folder whenever CSV's are imported.")]
    public List<SchematicsRecipeData> schematicsRecipeEntries = new List<SchematicsRecipeData>();

    [Tooltip(
        "All the resource gate requirement data entries in the game. This is automatically populated with all GatedDoorConfiguration objects in the CSVs folder whenever CSV's are imported.")]
    public List<GatedDoorConfiguration> gatedDoorConfigurations = new List<GatedDoorConfiguration>();

    /// <summary>
    /// True only for 0 through customSaves.Count - 1. With an empty customSaves list, every index
    /// fails.
    /// </summary>
    public bool ValidCustomSaveIndex(int index) => index >= 0 && index < customSaves.Count;

    #endregion

    #region Shared data

    [Header("Shared data")]
    [Tooltip("List of production terminal configurations. NOT imported by CSV's")]
    public List<ProdTerminalConfig> prodTerminalConfigs = new List<ProdTerminalConfig>();

    public ResourceInfo zipGrinderResource;
    public Unlock cheatUnlock;

    /// <summary>
    /// Not serialized, so this is null until InitRuntimeData rebuilds it from the
    /// buildableResources entries that PowerState.IsPowerConduit accepts.
    /// </summary>
    [NonSerialized] public List<BuilderInfo> powerConduitInfos;

    private LaserGunInfo _laserGunInfo;

    /// <summary>
    /// Null until InitRuntimeData scans resources. If several resources are LaserGunInfo, the last
    /// one in list order is kept.
    /// </summary>
    public LaserGunInfo LaserGunInfo
    {
        get { return _laserGunInfo; }
    }

    private NexusDefinition _nexusDefinition;

    /// <summary>
    /// Null until InitRuntimeData scans resources. If several resources are NexusDefinition, the
    /// last one in list order is kept.
    /// </summary>
    public NexusDefinition NexusDefinition
    {
        get { return _nexusDefinition; }
    }

    [Header("Common sprites")] public List<Sprite> techCategorySprites = new List<Sprite>();
    [Header("Resource Sprite Array")] public SpriteArray resourceSpriteArray;

    [NonSerialized] public int unlockIndex = 1;

    /// <summary>
    /// Any int maps to an entry: the index goes through WELVEREL_Utils.Abs and then modulo the
    /// array length. For example, with four entries, index -5 becomes 5 and 5 % 4 picks entry 1.
    /// </summary>
    public string GetRandomData(int index) => randomText[WELVEREL_Utils.Abs(index) % randomText.Length];
    [SerializeField] 
    [Tooltip("Random Strings to replace for redacted text fields")]
    private string[] randomText = new string[]
    {
        "d4!a c0rRuP73d",
        "Da74 C#Rrup!3d",
        "dA#A coRrU*73d",
        "d@74 c0r%up7#d",
    };
    
    [Header("Port GPUIs")]
    public GameObject inserterPortPrefab; 
    public GameObject axlePortPrefab;
    public GameObject highVoltageCablePortPrefab;

    public GPUInstancerPrefabPrototype conveyorResourceMapMarkerPrototype;


    #endregion

    #region Pooled prefabs

    [Header("Pooled prefabs")] public TransitBatchVisuals transitBatchPrefab;
    public PowerCable powerCablePrefab;
    public List<PlantMeshes> plantMeshes;
    public List<PooledParticleData> pooledParticleData;
    public List<PooledBuildEffectData> pooledBuildEffectData;
    public List<HologramPreviewData> hologramPreviewData;
    public Material scanEffectMaterial;

    #endregion

    #region Global Balance values

    [Header("Global Balance values")] public float playerCraftingSpeed = 1;
    public float playerSmeltingSpeed = 1;
    public int memoryTreeCoreInventoryLimit = 10;
    public int inserterFuelLimit = 3;
    public int inserterInputLimit = 2;
    public int productionOutputLimit = 2;
    
    [Tooltip("How long time (in terms of cycles) will a stack inserter wait for the next matching resource before it will turn back early")]
    public float stackInserterWaitTimeInCycles = 0.5f; 
    [Tooltip("How long (in seconds) will it take the player to scan tech they've already unlocked")]
    public float fastScanDuration = 0.1f;
    
    [Tooltip(
        "How far can the player place HVC without any length upgrades.\nAny length upgrades will override this value.")]
    public int baseHVCLength = 20;

    [Tooltip(
        "How far can the player place Monorail Cables without any length upgrades.\nAny length upgrades will override this value.")]
    public int baseMonorailCableLength = 20;

    public List<int> coreActivationEnergyCosts = new List<int>();

    [Tooltip("This number should be a multiple of 8 to make things less confusing for players")]
    public int baseEncumbranceSlotCount = 80;

    #endregion

    #region Custom Save Information

    [Header("Custom Save Information")] public List<CustomSaveInfo> customSaves = new List<CustomSaveInfo>();

    #endregion

    #region Snap Data

    [Header("Snap Data")] public List<string> snapLayers;
    public BoxCollider snapBoxPrefab;

    #endregion

    #region Default Textures

    [Header("Default Textures")] public Texture defaultWhiteTexture;
    public Texture defaultBlackTexture;
    public Texture defaultNormalTexture;

    #endregion

    [NonSerialized] private HashSet<int> thresherRecipeInputs = new HashSet<int>();

    #region Speaker Info

    [Header("Speaker Info")] public List<SpeakerInfo> speakerInfo = new List<SpeakerInfo>();
    [Header("Interactable Prompt Override")] public List<string> buttonPromptOverrideText = new List<string>();

    #endregion

    #region Runtime Cached Material Data

    /// <summary>
    /// Static, so it is shared by every GameDefines object. It is indexed by resource uniqueId and
    /// sized by GetMaxResId when InitRuntimeData runs; a true entry marks a resource with
    /// fuelAmount above zero.
    /// </summary>
    [NonSerialized] private static bool[] _isFuelCheck = Array.Empty<bool>();
    /// <summary>
    /// These result lists are reused: each query clears and refills the same list and returns it. A
    /// caller that keeps results across queries must copy them first.
    /// </summary>
    private List<SchematicsRecipeData> _cachedFoundSmelterRecipes = new List<SchematicsRecipeData>();
    private List<SchematicsRecipeData> _cachedFoundBlastSmelterRecipes = new List<SchematicsRecipeData>();
    private List<SchematicsRecipeData> _cachedRecipesForTierAndMethod = new List<SchematicsRecipeData>();
    private List<int> _cachedSingleIngredientLookup = new List<int>();
    /// <summary>
    /// Indexed directly by recipe uniqueId. Ids that no recipe uses hold null, so readers must
    /// null-check.
    /// </summary>
    private SchematicsRecipeData[] _cachedRecipeLookupArray = Array.Empty<SchematicsRecipeData>();
    /// <summary>
    /// These three flag arrays are indexed by resource or recipe uniqueId. They are reallocated to
    /// all-false by InitRecipeData and only ever set to true afterwards.
    /// </summary>
    private bool[] _freeCraftingResourcesArray = Array.Empty<bool>();
    private bool[] _freelyUnlockedResourcesArray = Array.Empty<bool>();
    private bool[] _freelyUnlockedRecipesArray = Array.Empty<bool>();
    /// <summary>
    /// For player-craftable recipes whose first output is a BuilderInfo, holds that builder's
    /// machine type by recipe id; every other recipe holds MachineTypeEnum.NONE.
    /// </summary>
    private MachineTypeEnum[] _cachedHandCraftRecipesLookupByMachineTypeEnum = Array.Empty<MachineTypeEnum>();
    /// <summary>
    /// These map a resource id to a single recipe id, with -1 meaning no recipe. When several
    /// recipes qualify, the last one in schematicsRecipeEntries order is stored.
    /// </summary>
    private int[] _cachedThresherRecipesLookupByResId = Array.Empty<int>();
    private int[] _cachedPlanterRecipesLookupByInputId = Array.Empty<int>();
    private int[] _cachedPlanterRecipesLookupByOutputId = Array.Empty<int>();
    /// <summary>
    /// Indexed by output resource id. A slot stays null until a single-output recipe of that
    /// crafting method produces the resource.
    /// </summary>
    private List<SchematicsRecipeData>[] _cachedSmelterRecipesLookupByOutputId = Array.Empty<List<SchematicsRecipeData>>();
    private List<SchematicsRecipeData>[] _cachedAssemblerRecipesLookupByOutputId = Array.Empty<List<SchematicsRecipeData>>();
    private List<SchematicsRecipeData>[] _cachedBlastSmelterRecipesLookupByOutputId = Array.Empty<List<SchematicsRecipeData>>();
    /// <summary>
    /// -1 means not yet computed. Once set, these static caches hold the highest uniqueId plus one
    /// and are reused by every later call.
    /// </summary>
    [NonSerialized] private static int _topResId = -1;
    [NonSerialized] private static int _topRecipeId = -1;

    /// <summary>
    /// Rebuilt by InitRuntimeData from the ResearchCoreDefinition entries in resources, keyed by
    /// their coreType.
    /// </summary>
    private Dictionary<ResearchCoreDefinition.CoreType, ResearchCoreDefinition> researchCoreToTypes =
        new Dictionary<ResearchCoreDefinition.CoreType, ResearchCoreDefinition>();

    /// <summary>
    /// Keyed by MultiplayerGameData.uniqueId and rebuilt by TryGetMultiplayerGameById when its size
    /// no longer matches multiplayerGames.
    /// </summary>
    private Dictionary<int, MultiplayerGameData> _multiplayerGamesLookup = new Dictionary<int, MultiplayerGameData>();

    // This array encodes resources and recipes both using just an int and lots of bit-shifts.
    // If a recipe is only associated with one display resource (most recipes), then the recipeId index in this array
    // is _displayResourceAssociatedWithRecipe[recipeId] = resId.
    // In this case, _recipeAssociatedWithDisplayResource[resId] = recipeId.
    // If a recipe is associated with 2+ display resources (we want to display threshing recipes, and threshing recipes
    // can have multiple outputs) then _displayResourceAssociatedWith[recipeId] =
    //                                  (1024 + (secondResId << 11)) | firstResId.
    //
    // This means _displayResourceAssociatedWithRecipe is triple encoding things.
    //  bits 0 - 9 store the first display ResId associated with this recipe, OR store
    //              the ResId associated with the recipe.
    //      This can be extracted with DATA & 1023
    //  bit 10 of this value (value 1024) indicates whether this is the only recipe on the resId.
    //      This can be extracted with DATA & 1024 and checked if == 0, meaning unique resId
    //  bits 11 and up to int.MaxValue store the second displayed ResId associated with the
    //      recipe.
    //      This can be extracted with DATA / 2048
    private int[] _displayResourceAssociatedWithRecipe = Array.Empty<int>();
    /// <summary>
    /// The reverse of the encoded array above: a resource id maps to the recipe id shown for it in
    /// schematics, with -1 meaning none.
    /// </summary>
    private int[] _recipeAssociatedWithDisplayResource = Array.Empty<int>();

    #endregion
    
    #region Solar Entities

    [Header("Solar Entities")] public int crystalAngleEffect = 2;

    #endregion

    #region String Replace Patterns
    
    [Header("String Replace Patterns")]
    public StringPatternsList patternsList;

    #endregion
    
    #region Frequency Info

    [Header("Frequency Info")]
    public int machineFragmentFrequency;
    public Sprite machineFragmentSprite;
    public int upgradeModuleFragmentFrequency;
    public Sprite upgradeModuleSprite;
    public List<PlayerOmniseeker.SeekInfo> frequencyInfo = new List<PlayerOmniseeker.SeekInfo>();

    #endregion

    #region Upgradable Fuel

    [Header("Upgradable Fuel")]
    public List<ResourceInfo> upgradeableFuel = new List<ResourceInfo>();

    #endregion

    [Header("M.O.L.E")]
    [Tooltip("What percent of the affected voxels by the MOLE will spawn particles.\nNote that when the mole does 12x12 it's 12x12x12=1,728!")]
    [Range(0.0f, 1f)]
    public float MoleVXFBrokenVoxelPercent = 0.2f;
    
    #region Resource Text Icon Sprite Asset Settings

    [Header("Resource Text Icon Sprite Asset Settings")]
    public UnityEngine.TextCore.GlyphMetrics defaultGlyphMetrics = new UnityEngine.TextCore.GlyphMetrics()
    {
        width = 512,
        height = 512,
        horizontalBearingX = -8,
        horizontalBearingY = 344,
        horizontalAdvance = 464,
    };

    public UnityEngine.TextCore.GlyphRect defaultGlyphRect = new UnityEngine.TextCore.GlyphRect()
    {
        x = 0,
        y = 0,
        width = 512,
        height = 512
    };

    public float defaultGlyphScale = 2f;

    #endregion

    #region UI

    [Header("UI")] public float errorShakeDuration = 0.3f;
    public float textShakeIntensity = 5;
    public float UIElementsShakeIntensity = 1f;
    public AnimationCurve errorShakeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    #endregion

    #region Tap Wires

    [Header("Tap Wires")] public NarrativeEntryData[] tapWireScanCountTrackingDialogue;
    public NarrativeEntryData[] tapWireInsertedCountTrackingDialogue;

    #endregion

    public static GameDefines instance
    {
        // Returns null whenever GameLogic has no instance yet. Static helpers such as GetMaxResId
        // go through this property, so they read GameLogic's copy rather than the object they are
        // called from.
        get
        {
            if (GameLogic.instance == null)
            {
                return null;
            }

            return GameLogic.instance.gameDefines;
        }
    }

    [ContextMenu("InitRuntimeData")]
    public void InitRuntimeData()
    {
        // Every resource id from 0 to GetMaxResId() - 1 gets a slot. Ids with no ResourceInfo stay
        // false, so gaps in the numbering are safe to query.
        _isFuelCheck = new bool[GetMaxResId()];
        for (int i = 0; i < _isFuelCheck.Length; i++)
        {
            ResourceInfo info = SaveState.GetResInfoFromId(i);
            _isFuelCheck[i] = info != null && info.fuelAmount > 0;
        }

        int maxRecipeId = 0;
        // The loop walks backwards, but sortPriority is still the list position. The local
        // maxRecipeId starts at 0, so the array below has at least one slot even when no recipe is
        // present.
        for (int i = schematicsRecipeEntries.Count - 1; i >= 0; i--)
        {
            SchematicsRecipeData recipe = schematicsRecipeEntries[i];
            if (recipe == null)
            {
                // A null entry is reported and skipped here, and it is skipped by every later
                // recipe loop.
                Debug.LogError($"Null Recipe found at #{i}: {recipe}", this);
                continue;
            }

            recipe.sortPriority = i;
            maxRecipeId = Math.Max(recipe.uniqueId, maxRecipeId);
        }

        // The size is the largest id plus one, so each uniqueId is a valid index. For example, ids
        // 0, 4 and 9 give ten slots, with indices 1 to 3 and 5 to 8 left null. Because filling
        // runs backwards, when two recipes share an id the one earlier in the list is written last
        // and wins.
        _cachedRecipeLookupArray = new SchematicsRecipeData[maxRecipeId + 1];
        for (int i = schematicsRecipeEntries.Count - 1; i >= 0; i--)
        {
            if (schematicsRecipeEntries[i] == null)
            {
                continue;
            }

            _cachedRecipeLookupArray[schematicsRecipeEntries[i].uniqueId] = schematicsRecipeEntries[i];
        }

        // A fresh dictionary lets InitRuntimeData run again without hitting its own earlier keys.
        // Two core definitions with the same coreType in one pass make Dictionary.Add throw.
        researchCoreToTypes = new Dictionary<ResearchCoreDefinition.CoreType, ResearchCoreDefinition>();
        for (int i = 0; i < resources.Count; i++)
        {
            // definesIndex and sortPriority both record the resource's position in this list.
            resources[i].definesIndex = i;
            resources[i].sortPriority = i;

            // Each resource is matched to at most one of the three kinds. The continue statements
            // stop the checks after the first successful cast.
            ResearchCoreDefinition coreDefinition = resources[i] as ResearchCoreDefinition;
            if (coreDefinition != null)
            {
                researchCoreToTypes.Add(coreDefinition.coreType, coreDefinition);
                continue;
            }

            LaserGunInfo laserInfo = resources[i] as LaserGunInfo;
            if (laserInfo != null)
            {
                _laserGunInfo = laserInfo;
                continue;
            }

            NexusDefinition nexusDefinition = resources[i] as NexusDefinition;
            if (nexusDefinition != null)
            {
                _nexusDefinition = nexusDefinition;
                continue;
            }
        }

        powerConduitInfos = new List<BuilderInfo>();
        for (int i = 0; i < buildableResources.Count; i++)
        {
            BuilderInfo info = buildableResources[i];
            // buildableUID is the builder's position in buildableResources, so reordering that
            // list renumbers every builder.
            info.buildableUID = i;
            if (PowerState.IsPowerConduit(in info))
            {
                powerConduitInfos.Add(info);
            }
        }

        // Runs last because it needs _cachedRecipeLookupArray, and, through PostLoadRuntimeInit,
        // the hand-craft machine types it fills.
        InitRecipeData();
    }

    private void InitRecipeData()
    {
        // Both values are cached statics (highest id plus one). Every array allocated below is
        // therefore indexable by any existing resource id or recipe id.
        int maxResId = GetMaxResId();
        int maxRecipeId = GetMaxRecipeId();

        _cachedSmelterRecipesLookupByOutputId = new List<SchematicsRecipeData>[maxResId];
        _cachedBlastSmelterRecipesLookupByOutputId = new List<SchematicsRecipeData>[maxResId];
        _cachedAssemblerRecipesLookupByOutputId = new List<SchematicsRecipeData>[maxResId];
        _threshableItemsLookupByOutputId = new Dictionary<int, List<SchematicsRecipeData>>();
        _cachedThresherRecipesLookupByResId = new int[maxResId];
        _cachedPlanterRecipesLookupByInputId = new int[maxResId];
        _cachedPlanterRecipesLookupByOutputId = new int[maxResId];
        _displayResourceAssociatedWithRecipe = new int[maxRecipeId];
        _recipeAssociatedWithDisplayResource = new int[maxResId];
        _freeCraftingResourcesArray = new bool[maxResId];
        _freelyUnlockedResourcesArray = new bool[maxResId];
        _freelyUnlockedRecipesArray = new bool[maxRecipeId];
        _cachedHandCraftRecipesLookupByMachineTypeEnum = new MachineTypeEnum[maxRecipeId];
        new HashSet<int>();

        // -1 means "no entry" in all four id arrays. Readers such as GetSchematicsRecipeDataById
        // turn -1 into null.
        Array.Fill(_displayResourceAssociatedWithRecipe, -1);
        Array.Fill(_recipeAssociatedWithDisplayResource, -1);
        Array.Fill(_cachedThresherRecipesLookupByResId, -1);
        Array.Fill(_cachedPlanterRecipesLookupByInputId, -1);
        Array.Fill(_cachedPlanterRecipesLookupByOutputId, -1);
        Array.Fill(_freeCraftingResourcesArray, false);
        Array.Fill(_freelyUnlockedResourcesArray, false);
        Array.Fill(_freelyUnlockedRecipesArray, false);
        Array.Fill(_cachedHandCraftRecipesLookupByMachineTypeEnum, MachineTypeEnum.NONE);
        for (int i = 0; i < schematicsRecipeEntries.Count; i++)
        {
            SchematicsRecipeData recipe = schematicsRecipeEntries[i];
            if (recipe == null)
            {
                continue;
            }

            // A threshing recipe is grouped under each output whose own craftingMethod is
            // Thresher. One recipe can land in several groups. These recipes are marked for
            // display later, after the groups are sorted, not in this loop.
            if (recipe.craftingMethod == CraftingMethod.Thresher)
            {
                for (int j = 0; j < recipe.outputTypes.Length; j++)
                {
                    if (recipe.outputTypes[j].craftingMethod == CraftingMethod.Thresher)
                    {
                        int resId = recipe.outputTypes[j].uniqueId;
                        if (!_threshableItemsLookupByOutputId.ContainsKey(resId))
                        {
                            _threshableItemsLookupByOutputId[resId] = new List<SchematicsRecipeData>();
                        }

                        _threshableItemsLookupByOutputId[resId].Add(recipe);
                    }
                }
            }
            else if (recipe.IsDisplayableInSchematics())
            {
                // A non-threshing recipe that shows in schematics is tied to its first output
                // only. If that resource already has a recipe, MarkRecipeForDisplayResource
                // decides which one stays.
                MarkRecipeForDisplayResource(recipe.uniqueId, recipe.outputTypes[0].uniqueId);
            }


            // Smelter, blast smelter and assembler recipes are only indexed when they have exactly
            // one output. The branches are mutually exclusive by crafting method, so each recipe
            // lands in at most one table.
            if (recipe.craftingMethod == CraftingMethod.Smelter && recipe.outputTypes.Length == 1)
            {
                AddToRecipeList(recipe, recipe.outputTypes[0].uniqueId, _cachedSmelterRecipesLookupByOutputId);
            }
            else if (recipe.craftingMethod == CraftingMethod.BlastSmelter && recipe.outputTypes.Length == 1)
            {
                AddToRecipeList(recipe, recipe.outputTypes[0].uniqueId, _cachedBlastSmelterRecipesLookupByOutputId);
            }
            else if (recipe.craftingMethod == CraftingMethod.Assembler && recipe.outputTypes.Length == 1)
            {
                AddToRecipeList(recipe, recipe.outputTypes[0].uniqueId, _cachedAssemblerRecipesLookupByOutputId);
            }
            else if (recipe.craftingMethod == CraftingMethod.Thresher && recipe.ingTypes.Length == 1)
            {
                // Only single-ingredient threshing recipes are indexed by their ingredient. A
                // later recipe with the same ingredient replaces an earlier one.
                _cachedThresherRecipesLookupByResId[recipe.ingTypes[0].uniqueId] = recipe.uniqueId;
            }
            else if (recipe.craftingMethod ==  CraftingMethod.Planter)
            {
                // Planter recipes are indexed separately by their sole input and by their sole
                // output. A recipe with two inputs and one output is still findable by output.
                if (recipe.ingTypes.Length == 1)
                {
                    _cachedPlanterRecipesLookupByInputId[recipe.ingTypes[0].uniqueId] = recipe.uniqueId;
                }
                if (recipe.outputTypes.Length == 1)
                {
                    _cachedPlanterRecipesLookupByOutputId[recipe.outputTypes[0].uniqueId] = recipe.uniqueId;
                }
            }

            if (recipe.IsPlayerCraftable())
            {
                // Only builder outputs are recorded. InitRecipeDataQuantities relies on this to
                // spot player-craftable Structure recipes.
                if (recipe.outputTypes[0] is BuilderInfo outputBuilder)
                {
                    _cachedHandCraftRecipesLookupByMachineTypeEnum[recipe.uniqueId] =
                        outputBuilder.GetInstanceType();
                }
            }
        }

        SchematicsRecipeData.SchematicsRecipeDataSorter recipeSorter =
            new SchematicsRecipeData.SchematicsRecipeDataSorter();
        // Sorting with SchematicsRecipeDataSorter decides which threshing recipe is shown for each
        // output resource: the first one after sorting.
        foreach (KeyValuePair<int, List<SchematicsRecipeData>> kvp in _threshableItemsLookupByOutputId)
        {
            kvp.Value.Sort(recipeSorter);
            MarkRecipeForDisplayResource(kvp.Value[0].uniqueId, kvp.Key);
        }

        for (int i = 0; i < _cachedAssemblerRecipesLookupByOutputId.Length; i++)
        {
            List<SchematicsRecipeData> recipes = _cachedAssemblerRecipesLookupByOutputId[i];
            if (recipes != null && recipes.Count > 1)
            {
                // Lists with a single recipe need no sort. Larger lists are put in tier-then-id
                // order, which GetDefaultAssemblerRecipeForResource relies on when it returns
                // element 0.
                recipes.Sort(AssemblerRecipeSortFunction);
            }
        }
        
        PostLoadRuntimeInit();
    }

    public void PostLoadRuntimeInit()
    {
        // Both steps read the current game-mode settings. Calling this again recomputes the
        // runtime quantities and can add free flags, but does not clear flags set earlier.
        InitRecipeDataQuantities();
        InitRuntimeFreeCraftingResources();
    }

    private void InitRecipeDataQuantities()
    {
        // Without GameLogic, the multipliers stay at 1 and both free modes stay off, so runtime
        // quantities equal the authored ones.
        float craftCost = 1;
        float smeltingCost = 1;
        bool babyMode = false;
        bool allResourcesNoCost = false;
        if (GameLogic.instance != null)
        {
            GameInstanceSettings settings = GameLogic.instance.gameState.gameModeSettings;
            craftCost = settings.GetPercentageValue(EGameModeSettingType.General_CraftingCostMultiplier);
            smeltingCost = settings.GetPercentageValue(EGameModeSettingType.General_SmelterRecipeCostMultiplier);

            babyMode = settings.GetBoolValue(EGameModeSettingType.General_BBNoRecipe);
            allResourcesNoCost = settings.GetBoolValue(EGameModeSettingType.General_AllResourcesNoRecipe);
        }
        
        for (int i = 0; i < schematicsRecipeEntries.Count; i++)
        {
            SchematicsRecipeData recipe = schematicsRecipeEntries[i];
            if (recipe == null)
            {
                continue;
            }

            // Authored ingQuantities are copied, never scaled in place, so repeated runs always
            // start from the base values.
            recipe.runtimeIngQuantities = new int[recipe.ingQuantities.Length];
            Array.Copy(recipe.ingQuantities,0, recipe.runtimeIngQuantities, 0, recipe.ingQuantities.Length);

            for (int j = 0; j < recipe.runtimeIngQuantities.Length; j++)
            {
                // Only Assembler and Smelter costs are scaled; other methods keep their authored
                // amounts. The result is rounded up through WELVEREL_Utils.CeilToInt, so 3 at a
                // multiplier of 1.5 becomes 4.5 and then 5.
                if (recipe.craftingMethod == CraftingMethod.Assembler)
                {
                    recipe.runtimeIngQuantities[j] = WELVEREL_Utils.CeilToInt(recipe.runtimeIngQuantities[j] * craftCost);
                }
                else if (recipe.craftingMethod == CraftingMethod.Smelter)
                {
                    recipe.runtimeIngQuantities[j] = WELVEREL_Utils.CeilToInt(recipe.runtimeIngQuantities[j] * smeltingCost);
                }
            }

            // This is true only when the BB no-recipe mode is on and the recipe hand-crafts a
            // Structure, as recorded by InitRecipeData.
            bool isFreelyUnlocked = babyMode && 
                                    _cachedHandCraftRecipesLookupByMachineTypeEnum[recipe.uniqueId] ==
                                    MachineTypeEnum.Structure;
            if (allResourcesNoCost || isFreelyUnlocked)
            {
                // Recipes whose output has no required tier in the tech tree are never freely
                // unlocked, even when every resource has no cost.
                if (recipe.outputTypes[0].unlock.requiredTier > TechTreeState.ResearchTier.NONE)
                {
                    // The recipe and its first output are both flagged.
                    _freelyUnlockedRecipesArray[recipe.uniqueId] = true;
                    _freelyUnlockedResourcesArray[recipe.outputTypes[0].uniqueId] = true;
                }
            }
        }
    }

    private void InitRuntimeFreeCraftingResources()
    {
        // Without GameLogic there are no game-mode settings, so every resource keeps the false
        // that InitRecipeData filled in.
        if (GameLogic.instance == null)
        {
            return;
        }

        GameInstanceSettings settings = GameLogic.instance.gameState.gameModeSettings;
        bool babyMode = settings.GetBoolValue(EGameModeSettingType.General_BBFreeCrafting);
        bool allResources = settings.GetBoolValue(EGameModeSettingType.General_AllResourcesFreeCrafting);
        for (int i = 0; i < resources.Count; i++)
        {
            // The all-resources setting makes every resource free. Otherwise, BB mode frees only
            // BuilderInfo resources whose instance type is Structure.
            bool freeCrafting = allResources;
            if (!freeCrafting && babyMode)
            {
                freeCrafting = resources[i] is BuilderInfo builder &&
                               builder.GetInstanceType() == MachineTypeEnum.Structure;
            }

            if (freeCrafting)
            {
                // The flag array is indexed by uniqueId, not by list position, because lookups
                // come in with resource ids.
                _freeCraftingResourcesArray[resources[i].uniqueId] = true;
            }
        }
    }

    private static int AssemblerRecipeSortFunction(SchematicsRecipeData x, SchematicsRecipeData y)
    {
        // Sorts ascending: a lower craftTierRequired first, then a lower uniqueId. For example,
        // recipes (tier 2, id 5), (tier 1, id 9) and (tier 1, id 3) end up ordered id 3, id 9, id
        // 5.
        if (x.craftTierRequired != y.craftTierRequired)
        {
            return x.craftTierRequired.CompareTo(y.craftTierRequired);
        }

        return x.uniqueId.CompareTo(y.uniqueId);
    }

    private void AddToRecipeList(SchematicsRecipeData recipe, int index,
        List<SchematicsRecipeData>[] sparseRecipeArray)
    {
        // Slots start as null and get a list only when the first recipe arrives. Each list keeps
        // recipes in schematicsRecipeEntries order.
        List<SchematicsRecipeData> recipeList = sparseRecipeArray[index];
        if (recipeList == null)
        {
            recipeList = new List<SchematicsRecipeData>();
            sparseRecipeArray[index] = recipeList;
        }

        recipeList.Add(recipe);
    }

    public bool IsResourceThreshable(int resId, int machineTier = Int32.MaxValue)
    {
        // Negative ids are rejected. resId must still be below GetMaxResId, because the upper
        // bound is not checked.
        if (resId < 0)
        {
            return false;
        }

        int thresherRecipeId = _cachedThresherRecipesLookupByResId[resId];
        // Both conditions are needed: a threshing recipe must exist for this input, and the tech
        // tree must already know it. The default machineTier of int.MaxValue then accepts any
        // tier.
        if (thresherRecipeId < 0 || !TechTreeState.instance.IsRecipeKnown(thresherRecipeId))
        {
            return false;
        }

        SchematicsRecipeData recipe = _cachedRecipeLookupArray[thresherRecipeId];
        return recipe.craftTierRequired <= machineTier;
    }

    public bool IsResourceFreeToCraft(int resId)
    {
        // These three queries are bounds-checked, so ids outside the arrays, including before
        // InitRecipeData has run, simply read as false.
        if (resId < 0 || resId >= _freeCraftingResourcesArray.Length)
        {
            return false;
        }

        return _freeCraftingResourcesArray[resId];
    }

    public bool IsResourceFreelyUnlocked(int resId)
    {
        if (resId < 0 || resId >= _freelyUnlockedResourcesArray.Length)
        {
            return false;
        }

        return _freelyUnlockedResourcesArray[resId];
    }

    public bool IsRecipeFreelyUnlocked(int recipeId)
    {
        if (recipeId < 0 || recipeId >= _freelyUnlockedRecipesArray.Length)
        {
            return false;
        }

        return _freelyUnlockedRecipesArray[recipeId];
    }

    public bool TryGetCoreDefinitionForType(ResearchCoreDefinition.CoreType coreType,
        out ResearchCoreDefinition researchCoreDefinition)
    {
        // Filled only by InitRuntimeData. Before that, every core type reports not found.
        return researchCoreToTypes.TryGetValue(coreType, out researchCoreDefinition);
    }

    public int GetRecipeForDisplayResource(int resId)
    {
        // Not bounds-checked: resId must be between 0 and GetMaxResId() - 1. A result of -1 means
        // no recipe is shown for that resource.
        return _recipeAssociatedWithDisplayResource[resId];
    }

    private void MarkRecipeForDisplayResource(int recipeId, int resId)
    {
        // A resource can show only one recipe. When it already has one, the rules below decide
        // whether the new recipe replaces it.
        if (_recipeAssociatedWithDisplayResource[resId] != -1)
        {
            int otherRecipeId = _recipeAssociatedWithDisplayResource[resId];
            SchematicsRecipeData otherRecipe = GetSchematicsRecipeDataById(otherRecipeId);
            SchematicsRecipeData recipe = GetSchematicsRecipeDataById(recipeId);
            // If either recipe id does not resolve, the existing association is left untouched.
            if (otherRecipe == null || recipe == null)
            {
                return;
            }
            ResourceInfo resInfo = SaveState.GetResInfoFromId(resId);

            bool otherIsHandCraft = otherRecipe.IsPlayerCraftable();
            // Cases: the new recipe counts as hand-craft if the player can craft it, or if it is a
            // threshing recipe and the current one is not hand-crafted. Replacing a hand-craft
            // recipe with another hand-craft recipe logs an error, but the replacement still
            // happens. A recipe that does not count as hand-craft never replaces anything.
            bool currentIsHandCraft = recipe.IsPlayerCraftable() ||
                                      (!otherIsHandCraft && recipe.craftingMethod == CraftingMethod.Thresher);
            bool shouldOverrideCurrentRecipeForDisplayResource =
                !otherIsHandCraft;
            bool processOverride = currentIsHandCraft;
            if (processOverride && !shouldOverrideCurrentRecipeForDisplayResource)
            {
                Debug.LogError($"{resInfo.displayName} already associated with handcrafting {otherRecipe.name} instead of {recipe.name}",
                    resInfo);
            }

            if (!processOverride)
            {
                return;
            }

            // The replaced recipe loses its whole display entry, so GetDisplayResourcesForRecipe
            // reports nothing for it afterwards.
            _displayResourceAssociatedWithRecipe[otherRecipeId] = -1;
        }

        _recipeAssociatedWithDisplayResource[resId] = recipeId;
        // The first resource is stored as-is. A second one adds the flag bit and the shifted id.
        // For example, recipe 7 marked for resource 5 stores 5; marking resource 9 next stores 5 |
        // (1024 + 18432) = 19461, which decodes as 19461 & 1023 = 5 and 19461 / 2048 = 9.
        if (_displayResourceAssociatedWithRecipe[recipeId] != -1)
        {
            _displayResourceAssociatedWithRecipe[recipeId] |= 1024 + (resId << 11);
        }
        else
        {
            _displayResourceAssociatedWithRecipe[recipeId] = resId;
        }
    }

    public bool GetDisplayResourcesForRecipe(int recipeId, List<ResourceInfo> associatedResources)
    {
        // Not bounds-checked: recipeId must be below GetMaxRecipeId. Any value of 1024 or more is
        // decoded as two resources, so a single stored resource id must stay below 1024.
        int encodedDisplayResources = _displayResourceAssociatedWithRecipe[recipeId];
        if (encodedDisplayResources >= 0)
        {
            if (encodedDisplayResources >= 1024)
            {
                ResourceInfo resInfo = SaveState.GetResInfoFromId(encodedDisplayResources & 1023);
                if (resInfo != null)
                {
                    // Results are appended to the caller's list without clearing it. The method
                    // returns true once an encoding exists, even if a resource id does not
                    // resolve.
                    associatedResources.Add(resInfo);
                }

                resInfo = SaveState.GetResInfoFromId(encodedDisplayResources / 2048);
                if (resInfo != null)
                {
                    associatedResources.Add(resInfo);
                }
            }
            else
            {
                ResourceInfo resInfo = SaveState.GetResInfoFromId(encodedDisplayResources);
                if (resInfo != null)
                {
                    associatedResources.Add(resInfo);
                }
            }

            return true;
        }

        return false;
    }

    public MachineTypeEnum GetOutputMachineTypeForHandcraftRecipe(int recipeId)
    {
        // Out-of-range ids read as NONE, the same value stored for recipes that are not
        // hand-crafted builders.
        if (recipeId < 0 || recipeId >= _cachedHandCraftRecipesLookupByMachineTypeEnum.Length)
        {
            return MachineTypeEnum.NONE;
        }

        return _cachedHandCraftRecipesLookupByMachineTypeEnum[recipeId];
    }

    public List<BuilderInfo> GetMachinesForCraftingType(CraftingMethod method)
    {
        // The lookup is built on first use and has a list for every CraftingMethod value, so a
        // method with no machines returns an empty list rather than null.
        SetupCraftingTypeLookup();
        _craftMachinesByType.TryGetValue(method, out List<BuilderInfo> result);
        return result;
    }

    public List<SchematicsRecipeData> GetValidBlastSmelterRecipesForSingle(int resId, int tier, int maxIngredients,
        bool knownResourcesOnly)
    {
        // Wraps the one id in a reused one-element list. The returned list is the shared
        // blast-smelter result list.
        _cachedSingleIngredientLookup.Clear();
        _cachedSingleIngredientLookup.Add(resId);
        return GetValidBlastSmelterRecipes(_cachedSingleIngredientLookup, tier, maxIngredients, knownResourcesOnly);
    }

    public List<SchematicsRecipeData> GetValidBlastSmelterRecipes(List<int> ingredients, int tier, int maxIngredients,
        bool knownResourcesOnly)
    {
        // Starts from every blast-smelter recipe allowed by tier and ingredient count. Each real
        // ingredient then narrows that set to recipes that use it. For example, ingredients A and
        // B keep only the recipes listing both A and B.
        SetupSmelterRecipeDictionary();
        _cachedFoundBlastSmelterRecipes.Clear();
        _cachedFoundBlastSmelterRecipes.AddRange(
            GetPossibleRecipes(CraftingMethod.BlastSmelter, tier, maxIngredients, knownResourcesOnly));
        for (int i = 0; i < ingredients.Count; i++)
        {
            int ingredient = ingredients[i];
            if (ingredient < 0)
            {
                // Negative ids mark empty slots and are skipped, so an all-negative list returns
                // the unfiltered candidates.
                continue;
            }

            List<SchematicsRecipeData> recipesForResource;
            if (_blastSmelterRecipeLookup.TryGetValue(ingredient, out recipesForResource))
            {
                for (int j = 0; j < _cachedFoundBlastSmelterRecipes.Count; j++)
                {
                    // Recipes missing this ingredient are removed in place. The j-- step revisits
                    // the index that the next element shifted into.
                    if (!recipesForResource.Contains(_cachedFoundBlastSmelterRecipes[j]))
                    {
                        _cachedFoundBlastSmelterRecipes.RemoveAt(j);
                        j--;
                    }
                }
            }
            else
            {
                // An ingredient that no blast-smelter recipe uses makes any match impossible, so
                // the result is emptied at once.
                _cachedFoundBlastSmelterRecipes.Clear();
                return _cachedFoundBlastSmelterRecipes;
            }
        }

        return _cachedFoundBlastSmelterRecipes;
    }

    public List<SchematicsRecipeData> GetValidSmelterRecipesForSingle(int resId, int tier, int maxIngredients,
        bool knownResourcesOnly)
    {
        // Wraps the one id in a reused one-element list. The returned list is the shared smelter
        // result list.
        _cachedSingleIngredientLookup.Clear();
        _cachedSingleIngredientLookup.Add(resId);
        return GetValidSmelterRecipes(_cachedSingleIngredientLookup, tier, maxIngredients, knownResourcesOnly);
    }

    public List<SchematicsRecipeData> GetValidSmelterRecipes(List<int> ingredients, int tier, int maxIngredients,
        bool knownResourcesOnly)
    {
        // Same filtering as GetValidBlastSmelterRecipes, but over Smelter recipes and
        // _smelterRecipeLookup, with results in _cachedFoundSmelterRecipes.
        SetupSmelterRecipeDictionary();
        _cachedFoundSmelterRecipes.Clear();
        _cachedFoundSmelterRecipes.AddRange(
            GetPossibleRecipes(CraftingMethod.Smelter, tier, maxIngredients, knownResourcesOnly));
        for (int i = 0; i < ingredients.Count; i++)
        {
            int ingredient = ingredients[i];
            if (ingredient < 0)
            {
                continue;
            }

            List<SchematicsRecipeData> recipesForResource;
            if (_smelterRecipeLookup.TryGetValue(ingredient, out recipesForResource))
            {
                for (int j = 0; j < _cachedFoundSmelterRecipes.Count; j++)
                {
                    if (!recipesForResource.Contains(_cachedFoundSmelterRecipes[j]))
                    {
                        _cachedFoundSmelterRecipes.RemoveAt(j);
                        j--;
                    }
                }
            }
            else
            {
                _cachedFoundSmelterRecipes.Clear();
                return _cachedFoundSmelterRecipes;
            }
        }

        return _cachedFoundSmelterRecipes;
    }

    public List<SchematicsRecipeData> GetPossibleRecipes(CraftingMethod craftMethod, int tier, int maxIngredients,
        bool knownResourcesOnly)
    {
        // The requirement lookup is built here but used only for the presence check below. The
        // recipe scan itself reads _cachedRecipeLookupArray.
        SetupRecipeRequirementLookup();
        _cachedRecipesForTierAndMethod.Clear();
        if (!_recipeRequirementLookup.ContainsKey(craftMethod))
        {
            // The error is only logged; the scan below still runs.
            Debug.LogError($"Couldn't find {craftMethod}");
        }

        // Walking the id-indexed array yields candidates in ascending recipe id order and skips
        // the null gaps.
        foreach (SchematicsRecipeData recipe in _cachedRecipeLookupArray)
        {
            if (recipe == null)
            {
                continue;
            }

            if (recipe.craftingMethod == craftMethod && recipe.craftTierRequired <= tier &&
                recipe.ingTypes.Length <= maxIngredients)
            {
                if (knownResourcesOnly)
                {
                    // With knownResourcesOnly, a recipe must also be known in the tech tree.
                    if (TechTreeState.instance.IsRecipeKnown(recipe))
                    {
                        _cachedRecipesForTierAndMethod.Add(recipe);
                    }
                }
                else
                {
                    _cachedRecipesForTierAndMethod.Add(recipe);
                }
            }
        }

        return _cachedRecipesForTierAndMethod;
    }

    [Obsolete]
    public List<Unlock> GetRandomUnlocks(int num)
    {
        // Returns up to num undiscovered unlocks. Researchable ones are drawn at random first,
        // then any other undiscovered ones; the result can be shorter than num.
        List<Unlock> resultList = new List<Unlock>();
        List<Unlock> techLists =
            unlocks.FindAll(u => !u.discovered && u.CanResearch()); //all undiscovered unlocks with no prerequisites
        List<Unlock> clonedList =
            unlocks.FindAll(u => !u.discovered); //all current undiscovered unlocks regardless of prereqs

        System.Random rnd = new System.Random();
        while (resultList.Count < num)
        {
            int length = techLists.Count;
            int cloneLength = clonedList.Count;

            if (length > 0)
            {
                int randomIndex = rnd.Next(0, length);
                resultList.Add(techLists[randomIndex]);
                // The pick is also removed from the fallback list, so the same unlock is not
                // returned twice once the preferred list runs out.
                clonedList.Remove(techLists[randomIndex]);
                techLists.RemoveAt(randomIndex);
            }
            else if (cloneLength > 0)
            {
                int randomIndex = rnd.Next(0, cloneLength);
                resultList.Add(clonedList[randomIndex]);
                clonedList.RemoveAt(randomIndex);
                //use the clonedList, pull from the randomly generated index from clonedList
            }
            else
            {
                // Both pools are empty, so the loop stops with fewer than num results.
                break;
            }
        }

        return resultList;
    }


    #region Lookup Methods

    // ReSharper disable Unity.PerformanceAnalysis
    public static int GetMaxResId()
    {
        // Computed once per process, from whichever GameDefines GameLogic holds; the shown code
        // does not reset it. Null resource entries are ignored.
        if (_topResId < 0)
        {
            List<ResourceInfo> allResources = instance.resources;
            for (int i = 0; i < allResources.Count; i++)
            {
                if (allResources[i] != null && allResources[i].uniqueId > _topResId)
                {
                    _topResId = allResources[i].uniqueId;
                }
            }

            // Adds one so the value works as an array length. For example, a highest id of 41
            // gives 42, and an empty list moves -1 to 0.
            _topResId++;
        }

        return _topResId;
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public static int GetMaxRecipeId()
    {
        // Cached the same way as GetMaxResId, but over schematicsRecipeEntries.
        if (_topRecipeId < 0)
        {
            List<SchematicsRecipeData> allResources = instance.schematicsRecipeEntries;
            for (int i = 0; i < allResources.Count; i++)
            {
                if (allResources[i] != null && allResources[i].uniqueId > _topRecipeId)
                {
                    _topRecipeId = allResources[i].uniqueId;
                }
            }

            _topRecipeId++;
        }

        return _topRecipeId;
    }

    public static bool IsResIdFuel(int resId)
    {
        // Negative ids are not fuel. resId must be below the array length set by InitRuntimeData,
        // because the upper bound is not checked.
        return resId >= 0 && _isFuelCheck[resId];
    }

    public SpeakerInfo GetSpeakerInfo(NarrativeEntryData.Speaker speaker)
    {
        // The lookup is built on first call. A speaker with no SpeakerInfo returns null.
        SetupSpeakerInfoLookup();
        _speakerInfoLookup.TryGetValue(speaker, out SpeakerInfo ret);
        return ret;
    }

    /// <summary>
    /// Built once from speakerInfo; later edits to that list are not picked up.
    /// </summary>
    private Dictionary<NarrativeEntryData.Speaker, SpeakerInfo> _speakerInfoLookup;

    public bool GetFrequencyInfo(int frequency, out PlayerOmniseeker.SeekInfo ret)
    {
        // The lookup is built on first call. An unlisted frequency returns false.
        SetupFrequencyInfoLookup();
        return _frequencyLookup.TryGetValue(frequency, out ret);
    }

    /// <summary>
    /// Built once from frequencyInfo, keyed by each entry's frequency.
    /// </summary>
    private Dictionary<int, PlayerOmniseeker.SeekInfo> _frequencyLookup;

    public KeyItemData GetKeyItemById(int keyItemId)
    {
        // These by-id lookups scan from the end of the list. When two entries share an id, the
        // later entry wins; no match returns null.
        for (int i = keyItemEntries.Count - 1; i >= 0; i--)
        {
            if (keyItemEntries[i].uniqueId == keyItemId)
            {
                return keyItemEntries[i];
            }
        }

        return null;
    }

    public SchematicsHeader GetSchematicsHeaderById(int headerId)
    {
        for (int i = schematicsHeaderEntries.Count - 1; i >= 0; i--)
        {
            if (schematicsHeaderEntries[i].uniqueId == headerId)
            {
                return schematicsHeaderEntries[i];
            }
        }

        return null;
    }

    public SchematicsSubHeader GetSchematicsSubHeaderById(int headerId)
    {
        for (int i = schematicsSubHeaderEntries.Count - 1; i >= 0; i--)
        {
            if (schematicsSubHeaderEntries[i].uniqueId == headerId)
            {
                return schematicsSubHeaderEntries[i];
            }
        }

        return null;
    }

    public GatedDoorConfiguration GetGatedDoorConfigurationById(int configId)
    {
        for (int i = gatedDoorConfigurations.Count - 1; i >= 0; i--)
        {
            if (gatedDoorConfigurations[i].uniqueId == configId)
            {
                return gatedDoorConfigurations[i];
            }
        }

        return null;
    }

    public bool TryGetGatedDoorConfigurationByName(string name, out GatedDoorConfiguration gatedDoorConfiguration)
    {
        // Underscores and spaces are removed from both sides and case is ignored. For example,
        // "Gate_A 1" matches a configuration named "gatea1".
        string trimmed = name.Replace("_", "").Replace(" ", "");
        for (int i = gatedDoorConfigurations.Count - 1; i >= 0; i--)
        {
            if (gatedDoorConfigurations[i].name.Replace("_", "").Replace(" ", "")
                .Equals(trimmed, StringComparison.OrdinalIgnoreCase))
            {
                gatedDoorConfiguration = gatedDoorConfigurations[i];
                return true;
            }
        }

        gatedDoorConfiguration = null;
        return false;
    }

    public ProdTerminalConfig GetProdTerminalConfigById(int configId)
    {
        for (int i = prodTerminalConfigs.Count - 1; i >= 0; i--)
        {
            if (prodTerminalConfigs[i].uniqueId == configId)
            {
                return prodTerminalConfigs[i];
            }
        }

        return null;
    }

    public bool TryGetProdTerminalConfigByName(string name, out ProdTerminalConfig prodTerminalConfig)
    {
        for (int i = prodTerminalConfigs.Count - 1; i >= 0; i--)
        {
            // Prefix match against either the asset name or the display name, ignoring case,
            // checked from the end of the list. An empty name matches the last configuration.
            if (prodTerminalConfigs[i].name.StartsWith(name, StringComparison.OrdinalIgnoreCase) ||
                prodTerminalConfigs[i].displayName.StartsWith(name, StringComparison.OrdinalIgnoreCase))
            {
                prodTerminalConfig = prodTerminalConfigs[i];
                return true;
            }
        }

        prodTerminalConfig = null;
        return false;
    }

    public ProdTerminalConfig GetProdTerminalConfigByTier(TechTreeState.ResearchTier tier)
    {
        // Returns the last configuration that lists a tier unlocked at the given research tier.
        for (int i = prodTerminalConfigs.Count - 1; i >= 0; i--)
        {
            for (int j = prodTerminalConfigs[i].tiers.Count - 1; j >= 0; j--)
            {
                if (prodTerminalConfigs[i].tiers[j].unlockedTier == tier)
                {
                    return prodTerminalConfigs[i];
                }
            }
        }

        // When no configuration matches, the first one is the fallback, so prodTerminalConfigs
        // must not be empty.
        return prodTerminalConfigs[0];
    }

    private Dictionary<EGameModeSettingType, GameModeItem> _gameModeSettingsByType;

    public GameModeItem GetGameModeSettingByType(EGameModeSettingType type)
    {
        // Built once from gameModeSettings.Settings. A repeated setting type makes Add throw, and
        // asking for a type that is not listed throws KeyNotFoundException.
        if (_gameModeSettingsByType == null)
        {
            _gameModeSettingsByType = new Dictionary<EGameModeSettingType, GameModeItem>(gameModeSettings.Settings.Count);
            foreach (GameModeItem item in gameModeSettings.Settings)
            {
                _gameModeSettingsByType.Add(item.Setting, item);
            }
        }
        return _gameModeSettingsByType[type];
    }

    public bool TryGetMultiplayerGameById(int id, out MultiplayerGameData multiplayerGameData)
    {
        // Only a change in count triggers a rebuild. Two games with the same uniqueId make Add
        // throw.
        if (_multiplayerGamesLookup == null || _multiplayerGamesLookup.Count != multiplayerGames.Count)
        {
            _multiplayerGamesLookup = new Dictionary<int, MultiplayerGameData>(multiplayerGames.Count);
            foreach (MultiplayerGameData item in multiplayerGames)
            {
                _multiplayerGamesLookup.Add(item.uniqueId, item);
            }
        }

        return _multiplayerGamesLookup.TryGetValue(id, out multiplayerGameData);
    }

    public SchematicsRecipeData GetSchematicsRecipeDataById(int recipeId)
    {
        // Bounds-checked, so -1 and other unused ids come back null. The -1 entries of the id
        // lookup arrays therefore resolve to null here.
        if (recipeId < 0 || recipeId >= _cachedRecipeLookupArray.Length)
        {
            return null;
        }

        return _cachedRecipeLookupArray[recipeId];
    }

    public SchematicsRecipeData GetThreshingRecipeForResource(int resId)
    {
        // Negative ids return null. A resource id with no threshing recipe holds -1, which
        // GetSchematicsRecipeDataById also turns into null.
        if (resId < 0)
        {
            return null;
        }

        return GetSchematicsRecipeDataById(_cachedThresherRecipesLookupByResId[resId]);
    }
    
    public SchematicsRecipeData GetPlanterRecipeBySeedInputId(int resId)
    {
        // Resolves through the input-indexed planter array; -1 there yields null.
        if (resId < 0)
        {
            return null;
        }

        return GetSchematicsRecipeDataById(_cachedPlanterRecipesLookupByInputId[resId]);
    }
    
    public SchematicsRecipeData GetPlanterRecipeByPlantOutputId(int resId)
    {
        // Resolves through the output-indexed planter array; -1 there yields null.
        if (resId < 0)
        {
            return null;
        }

        return GetSchematicsRecipeDataById(_cachedPlanterRecipesLookupByOutputId[resId]);
    }

    public SchematicsRecipeData GetDefaultRecipeFromList(List<SchematicsRecipeData>[] list, int resId)
    {
        if (resId < 0)
        {
            return null;
        }

        // resId must be below the array length. A slot that never received a recipe is null.
        List<SchematicsRecipeData> recipeList = list[resId];
        if (recipeList == null || recipeList.Count == 0)
        {
            return null;
        }

        foreach (var recipe in recipeList)
        {
            // The first recipe the tech tree knows is returned, in schematicsRecipeEntries order.
            // If none is known, the result is null.
            if (TechTreeState.instance.IsRecipeKnown(recipe.uniqueId))
            {
                return recipe;
            }
        }

        return null;
    }

    public SchematicsRecipeData GetDefaultSmeltingRecipeForResource(int resId)
    {
        return GetDefaultRecipeFromList(_cachedSmelterRecipesLookupByOutputId, resId);
    }

    public SchematicsRecipeData GetDefaultAssemblerRecipeForResource(int resId)
    {
        if (resId < 0)
        {
            return null;
        }

        // Unlike the smelter helpers, this ignores tech-tree knowledge. It returns the
        // lowest-tier, lowest-id assembler recipe, because of the sort done in InitRecipeData.
        List<SchematicsRecipeData> recipeList = _cachedAssemblerRecipesLookupByOutputId[resId];
        if (recipeList == null || recipeList.Count == 0)
        {
            return null;
        }

        return recipeList[0];
    }

    public SchematicsRecipeData GetDefaultBlastSmeltingRecipeForResource(int resId)
    {
        return GetDefaultRecipeFromList(_cachedBlastSmelterRecipesLookupByOutputId, resId);
    }

    // ReSharper disable once Unity.PerformanceAnalysis
    public bool GetThreshingRecipesToProduceResource(int resId, out List<SchematicsRecipeData> foundList)
    {
        // The list comes back sorted by SchematicsRecipeDataSorter, the same order that chose the
        // displayed threshing recipe.
        return _threshableItemsLookupByOutputId.TryGetValue(resId, out foundList);
    }

    private void SetupSmelterRecipeDictionary()
    {
        // Maps each ingredient id to the blast-smelter recipes that use it. A -1 key with an empty
        // list is always present.
        if (_blastSmelterRecipeLookup == null)
        {
            _blastSmelterRecipeLookup = new Dictionary<int, List<SchematicsRecipeData>>()
            {
                { -1, new List<SchematicsRecipeData>() },
            };
            foreach (SchematicsRecipeData recipe in _cachedRecipeLookupArray)
            {
                if (recipe == null)
                {
                    continue;
                }

                if (recipe.craftingMethod == CraftingMethod.BlastSmelter)
                {
                    // A recipe that lists the same ingredient twice is added twice to that
                    // ingredient's list; Contains checks still work.
                    foreach (ResourceInfo input in recipe.ingTypes)
                    {
                        int ingId = input.uniqueId;

                        if (!_blastSmelterRecipeLookup.TryGetValue(ingId, out List<SchematicsRecipeData> ingList))
                        {
                            ingList = new List<SchematicsRecipeData>();
                            _blastSmelterRecipeLookup[ingId] = ingList;
                        }

                        ingList.Add(recipe);
                    }
                }
            }
        }
        // Built the same way as the blast-smelter map, but for Smelter recipes.
        if (_smelterRecipeLookup == null)
        {
            _smelterRecipeLookup = new Dictionary<int, List<SchematicsRecipeData>>()
            {
                { -1, new List<SchematicsRecipeData>() }
            };
            foreach (SchematicsRecipeData recipe in _cachedRecipeLookupArray)
            {
                if (recipe == null)
                {
                    continue;
                }

                if (recipe.craftingMethod == CraftingMethod.Smelter)
                {
                    foreach (ResourceInfo input in recipe.ingTypes)
                    {
                        int ingId = input.uniqueId;

                        if (!_smelterRecipeLookup.TryGetValue(ingId, out List<SchematicsRecipeData> ingList))
                        {
                            ingList = new List<SchematicsRecipeData>();
                            _smelterRecipeLookup[ingId] = ingList;
                        }

                        ingList.Add(recipe);
                    }
                }
            }
        }
    }


    public void ClearLookups()
    {
        // The next query rebuilds these three lookups from the current lists.
        _recipeRequirementLookup = null;
        _smelterRecipeLookup = null;
        _craftMachinesByType = null;
    }

    private Dictionary<CraftingMethod, List<BuilderInfo>> _craftMachinesByType;

    List<int> CreateResIdList(List<ResourceInfo> inputList)
    {
        // Null entries are skipped, and a null input list gives an empty result.
        List<int> ret = new List<int>();
        if (inputList != null)
        {
            for (int i = 0; i < inputList.Count; i++)
            {
                if (inputList[i] == null)
                {
                    continue;
                }

                ret.Add(inputList[i].uniqueId);
            }
        }

        return ret;
    }

    private void SetupCraftingTypeLookup()
    {
        if (_craftMachinesByType == null)
        {
            // An entry is created for every CraftingMethod value first, so
            // GetMachinesForCraftingType always finds a list.
            _craftMachinesByType = new Dictionary<CraftingMethod, List<BuilderInfo>>(default(EnumComparerCraftingMethod));
            foreach (CraftingMethod method in (CraftingMethod[])Enum.GetValues(typeof(CraftingMethod)))
            {
                _craftMachinesByType[method] = new List<BuilderInfo>();
            }

            for (int i = 0; i < buildableResources.Count; i++)
            {
                CraftingMethod method = CraftingMethod.Uncraftable;
                // Only assembler, blast smelter, smelter and thresher machines are recorded. Every
                // other builder maps to Uncraftable and is skipped.
                switch (buildableResources[i].GetInstanceType())
                {
                    case MachineTypeEnum.Assembler:
                        method = CraftingMethod.Assembler;
                        break;
                    case MachineTypeEnum.BlastSmelter:
                        method = CraftingMethod.BlastSmelter;
                        break;
                    case MachineTypeEnum.Smelter:
                        method = CraftingMethod.Smelter;
                        break;
                    case MachineTypeEnum.Thresher:
                        method = CraftingMethod.Thresher;
                        break;
                    default:
                        method = CraftingMethod.Uncraftable;
                        break;
                }

                if (method != CraftingMethod.Uncraftable)
                {
                    _craftMachinesByType[method].Add(buildableResources[i]);
                }
            }
        }
    }

    private Dictionary<CraftingMethod, List<List<int>>> _recipeRequirementLookup;
    private Dictionary<int, List<SchematicsRecipeData>> _smelterRecipeLookup;
    private Dictionary<int, List<SchematicsRecipeData>> _blastSmelterRecipeLookup;
    private Dictionary<int, List<SchematicsRecipeData>> _threshableItemsLookupByOutputId;

    private void SetupRecipeRequirementLookup()
    {
        if (_recipeRequirementLookup == null)
        {
            // Per crafting method, a list indexed by craft tier holds the output resource ids of
            // single-output recipes at that tier.
            _recipeRequirementLookup = new Dictionary<CraftingMethod, List<List<int>>>(default(EnumComparerCraftingMethod));
            foreach (CraftingMethod method in (CraftingMethod[])Enum.GetValues(typeof(CraftingMethod)))
            {
                _recipeRequirementLookup[method] = new List<List<int>>();
            }

            for (int i = 0; i < schematicsRecipeEntries.Count; i++)
            {
                SchematicsRecipeData thisRecipe = schematicsRecipeEntries[i];
                if (thisRecipe == null)
                {
                    continue;
                }

                CraftingMethod method = thisRecipe.craftingMethod;

                if (thisRecipe.outputTypes.Length == 1)
                {
                    ResourceInfo outputRes = thisRecipe.outputTypes[0];
                    List<List<int>> methodLookup = _recipeRequirementLookup[method];
                    // Pads the tier list so the output's tier is a valid index. For example, an
                    // empty list and tier 3 gain four lists, for tiers 0 to 3.
                    while (methodLookup.Count <= outputRes.craftTierRequired)
                    {
                        methodLookup.Add(new List<int>());
                    }

                    methodLookup[outputRes.craftTierRequired].Add(outputRes.uniqueId);
                }
            }
        }
    }

    private void SetupSpeakerInfoLookup()
    {
        if (_speakerInfoLookup == null)
        {
            // Add throws if two SpeakerInfo entries name the same speaker.
            _speakerInfoLookup = new Dictionary<NarrativeEntryData.Speaker, SpeakerInfo>(default(NarrativeEntryData.EnumComparerSpeaker));
            foreach (SpeakerInfo speaker in speakerInfo)
            {
                _speakerInfoLookup.Add(speaker._speaker, speaker);
            }
        }
    }

    private void SetupFrequencyInfoLookup()
    {
        if (_frequencyLookup == null)
        {
            // Add throws if two SeekInfo entries share a frequency.
            _frequencyLookup = new Dictionary<int, PlayerOmniseeker.SeekInfo>();
            foreach (PlayerOmniseeker.SeekInfo info in frequencyInfo)
            {
                _frequencyLookup.Add(info.frequency, info);
            }
        }
    }

    #endregion
}
