/*
 * Tracks a save's research progress: which tiers are open, the scan, discovery and activation
 * state of each unlock, how many research cores are placed and spent, and which resources and
 * recipes are known. Init must run first, because it sizes unlockStates by unlock uniqueId, links
 * dependencies both ways, groups unlocks into categories and per-tier core techs, and then
 * computes the known sets. Requests go out through TryResearchTech and TryDeactivateTech as
 * network actions. UnlockTech and DeactivateTech apply a change and then call
 * RefreshDataPostTechChange, which rebuilds the known resources and recipes. Each frame,
 * ResetAtStartOfFrame zeroes the placed-core totals, MarkResearchCoresAvailable adds them back,
 * and HandleEndOfFrame turns what is left into free-core bonuses.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using NaughtyAttributes;
using UnityEngine.Serialization;

[System.Serializable]
public class TechTreeState
{
    /// <summary>
    /// Nothing is stored here: each read goes through MachineManager.instance and returns the state
    /// it holds, so the property only works once that manager exists.
    /// </summary>
    public static TechTreeState instance
    {
        get { return MachineManager.instance.techTreeState; }
    }

    /// <summary>
    /// Bitmask of ResearchTier flags the player has opened. HasTier tests it, and the tier methods
    /// below add or clear bits.
    /// </summary>
    public ResearchTier curTier;

    /// <summary>
    /// Extra cores per core type, indexed by (int)CoreType. They are counted as placed in
    /// NumCoresOfTypePlaced, and ResetAtStartOfFrame does not clear them.
    /// </summary>
    public List<int> debugResearchCores = new List<int>();
    /// <summary>
    /// Cores placed per core type. ResetAtStartOfFrame zeroes this and MarkResearchCoresAvailable
    /// adds to it, so it only holds what was reported since the last reset.
    /// </summary>
    public List<int> totalResearchCores = new List<int>();
    /// <summary>
    /// Cores spent by active techs per core type. NumCoresAvailable and MarkResearchCoresUsed grow
    /// it with zeros when needed, and deactivation and refunds lower it, with a floor of 0.
    /// </summary>
    public List<int> usedResearchCores = new List<int>();
    /// <summary>
    /// Static and shared by every instance, indexed by core type int; it is not assigned in this
    /// class. NumCoresAvailable multiplies the placed count by it, so it needs an entry for each
    /// core type that is queried.
    /// </summary>
    public static float[] coreEffiencyMultipliers;

    public HashSet<Unlock> unlockedTechs = new HashSet<Unlock>();

    /// <summary>
    /// One slot per unlock uniqueId. Slots with no matching Unlock keep exists false after Init and
    /// are skipped by most loops.
    /// </summary>
    public UnlockState[] unlockStates = new UnlockState[0];

    /// <summary>
    /// Indexed by resource uniqueId and kept alongside knownResources: RefreshKnownResources sets
    /// entries to true and DeactivateTechWithoutRefresh clears them.
    /// </summary>
    public bool[] knownResourcesArray = new bool[0];
    /// <summary>
    /// Indexed by recipe uniqueId and kept alongside knownRecipes, in the same way as
    /// knownResourcesArray.
    /// </summary>
    public bool[] knownRecipesArray = new bool[0];
    
    /// <summary>
    /// Rebuilt on each RefreshKnownResources call with only the recipes that became known in that
    /// pass.
    /// </summary>
    public List<SchematicsRecipeData> newlyDiscoveredRecipes = new List<SchematicsRecipeData>();
    public List<ResourceInfo> knownResources = new List<ResourceInfo>();
    public List<SchematicsRecipeData> knownRecipes = new List<SchematicsRecipeData>();
    /// <summary>
    /// One set per schematics header entry, indexed by headerType.filterTag.order. A resource's
    /// header is added when that resource first becomes known, and nothing here removes it.
    /// </summary>
    public HashSet<SchematicsSubHeader>[] knownRecipeHeaders = new HashSet<SchematicsSubHeader>[0];

    /// <summary>
    /// Seven lists, indexed by (int)unlock.category, holding the uniqueIds of unlocks that are
    /// neither core nor debug. Init sorts each list by tier and then by treePosition.
    /// </summary>
    public List<List<int>> categoryMapping = new List<List<int>>();
    /// <summary>
    /// Slot i holds the tier whose Extension_TechTree.ToIndex is i. GetMaxDiscoveredTier reads it
    /// from the top down.
    /// </summary>
    public List<ResearchTier> tierList = new List<ResearchTier>();
    /// <summary>
    /// Per tier index, the uniqueId of that tier's core tech, or -1 if the tier has none.
    /// </summary>
    public List<int> coreTechIndices = new List<int>();

    // Research Tier and terminal name dictionary
    private List<string> tierToTerminalNameDict = new List<string>();

    /// <summary>
    /// A struct kept in an array, so the methods take `ref var state` to write into the slot
    /// itself; a plain `var` copy only suits reading, as in WriteSaveState.
    /// </summary>
    [Serializable]
    public struct UnlockState
    {
        public int scansCompleted;
        /// <summary>
        /// Bit n set means variation n has been scanned; IsVariantAvailable tests bit 1 &lt;&lt; n.
        /// </summary>
        public VariationIndex variationScansCompleted;
        public int scansRequired;
        /// <summary>
        /// True only for slots that Init filled from an Unlock. Code reads unlockRef after checking
        /// this flag, because Reset leaves unlockRef null.
        /// </summary>
        public bool exists;
        public bool isDiscovered;
        public bool isActive;
        /// <summary>
        /// Set on first activation. DeactivateTechWithoutRefresh keeps it and
        /// LockTechWithoutRefresh clears it. The analytics event in UnlockTechWithoutRefresh fires
        /// only while it is false.
        /// </summary>
        public bool everActive;
        /// <summary>
        /// uniqueIds of the unlock's non-null, non-core dependencies. Core-tech dependencies are
        /// left out, so they never block HasInactiveDependencies.
        /// </summary>
        public int[] dependencies;
        /// <summary>
        /// The reverse of dependencies: uniqueIds of the unlocks that list this one.
        /// DeactivateTechWithoutRefresh follows it to cascade.
        /// </summary>
        public int[] requirementFor;
        public ResearchTier tier;
        public Unlock unlockRef;
        /// <summary>
        /// Filled in Init from the resources, recipes and upgrades whose unlock points to this
        /// slot.
        /// </summary>
        public List<ResourceInfo> unlockedResources;
        public List<SchematicsRecipeData> unlockedRecipes;
        public List<UpgradeInfo> unlockedUpgrades;
        /// <summary>
        /// Gives every collection a fresh empty instance, because a default struct in a new array
        /// would hold null arrays and lists that the loops here iterate over.
        /// </summary>
        public void Reset()
        {
            isActive = false;
            everActive = false;
            isDiscovered = false;
            scansCompleted = 0;
            variationScansCompleted = VariationIndex.None;
            scansRequired = 0;
            dependencies = new int[0];
            requirementFor = new int[0];
            tier = ResearchTier.NONE;
            exists = false;
            unlockRef = null;
            unlockedResources = new List<ResourceInfo>();
            unlockedRecipes = new List<SchematicsRecipeData>();
            unlockedUpgrades = new List<UpgradeInfo>();
        }
    }
    
    /// <summary>
    /// The reason CanResearchTech reports. Its checks run in the order invalid id, debug,
    /// discovery, tier, dependencies, scans, cores, then power, and only the first failure is
    /// returned.
    /// </summary>
    public enum ETechActivationValidation
    {
        CanActivate,
        InvalidTech,
        DebugTech,
        NotDiscovered,
        MissingScans,
        TierLocked,
        HasInactiveDependencies,
        NotEnoughCores,
        NotEnoughPower
    }
    
    /// <summary>
    /// One bit per tier, 0 to 15, so sets of tiers can be combined. ALL_TIERS has all 16 bits set
    /// (65535). Because HasTier tests (curTier &amp; tier) == tier, NONE always passes and
    /// ALL_TIERS passes only when every bit is held.
    /// </summary>
    [Flags]
    public enum ResearchTier
    {
        NONE        = 0b_0000_0000_0000_0000,
        Tier0       = 0b_0000_0000_0000_0001,
        Tier1       = 0b_0000_0000_0000_0010,
        Tier2       = 0b_0000_0000_0000_0100,
        Tier3       = 0b_0000_0000_0000_1000,
        Tier4       = 0b_0000_0000_0001_0000,
        Tier5       = 0b_0000_0000_0010_0000,
        Tier6       = 0b_0000_0000_0100_0000,
        Tier7       = 0b_0000_0000_1000_0000,
        Tier8       = 0b_0000_0001_0000_0000,
        Tier9       = 0b_0000_0010_0000_0000,
        Tier10      = 0b_0000_0100_0000_0000,
        Tier11      = 0b_0000_1000_0000_0000,
        Tier12      = 0b_0001_0000_0000_0000,
        Tier13      = 0b_0010_0000_0000_0000,
        Tier14      = 0b_0100_0000_0000_0000,
        Tier15      = 0b_1000_0000_0000_0000,

        ALL_TIERS   = 0b_1111_1111_1111_1111,
    }

    /// <summary>
    /// Rebuilds all derived tables from GameDefines and resets every unlock slot, which wipes any
    /// progress. ReadSaveState and the tier methods index the arrays sized here, so Init has to run
    /// before them.
    /// </summary>
    public void Init()
    {
        // Dependencies 
        Dictionary<int, List<int>> dependentsTemp = new Dictionary<int, List<int>>();

        knownResources = new List<ResourceInfo>();
        // Resource uniqueIds must be below GameDefines.GetMaxResId(), because the known checks
        // index this array without a bounds check.
        knownResourcesArray = new bool[GameDefines.GetMaxResId()];
        for (int i = 0; i < knownResourcesArray.Length; i++)
        {
            knownResourcesArray[i] = false;
        }
        
        knownRecipes = new List<SchematicsRecipeData>();
        knownRecipesArray = new bool[GameDefines.GetMaxRecipeId()];
        for (int i = 0; i < knownRecipesArray.Length; i++)
        {
            knownRecipesArray[i] = false;
        }
        
        // One header set per schematics header entry; RefreshKnownResources picks a set by the
        // header's filterTag.order.
        knownRecipeHeaders = new HashSet<SchematicsSubHeader>[GameDefines.instance.schematicsHeaderEntries.Count];
        for (int i = 0; i < knownRecipeHeaders.Length; i++)
        {
            knownRecipeHeaders[i] = new HashSet<SchematicsSubHeader>();
        }
        
        // Reinit tier data
        {
            tierList.Clear();
            coreTechIndices.Clear();
            tierToTerminalNameDict.Clear();
            
            // The three per-tier lists get Extension_TechTree.ToIndex(ALL_TIERS) slots, starting
            // as NONE, -1 and an empty name. A tier whose index falls outside that range is logged
            // by the loop below instead of stored.
            for (int index = 0; index < Extension_TechTree.ToIndex(ResearchTier.ALL_TIERS); index++)
            {
                tierList.Add(ResearchTier.NONE);
                coreTechIndices.Add(-1);
                tierToTerminalNameDict.Add("");
            }
            
            // Enum.GetValues includes NONE and ALL_TIERS, so they are skipped and only the
            // single-bit tiers fill tierList.
            foreach (ResearchTier tier in Enum.GetValues(typeof(ResearchTier)))
            {
                switch (tier)
                {
                    // Skip these cases
                    case ResearchTier.NONE: break;
                    case ResearchTier.ALL_TIERS: break;
                    
                    default:
                        int tierIndex = Extension_TechTree.ToIndex(tier);
                        if (tierIndex >= 0 && tierIndex < tierList.Count)
                        {
                            tierList[Extension_TechTree.ToIndex(tier)] = tier;
                        }
                        else
                        {
                            Debug.LogError($"Invalid index {tierIndex} for {tier}");
                        }
                        break;
                }
            }
        }
        
        // Tech categories
        {
            categoryMapping.Clear();
            // The fixed count of 7 means (int)unlock.category must be below 7, or the Add in the
            // unlock loop throws.
            for (int i = 0; i < 7; i++)
            {
                categoryMapping.Add(new List<int>());
            }
        }
        
        var allUnlocks = GameDefines.instance.unlocks;
        
        // Find highest unique Id to size unlock states
        {
            // The size starts at the unlock count and grows to the highest uniqueId + 1. Example:
            // three unlocks with ids 0, 5 and 2 start at 3, id 5 raises it to 6, and slots 1, 3
            // and 4 stay with exists false.
            int highestUnlockId = allUnlocks.Count;
            for (int i = 0; i < allUnlocks.Count; i++)
            {
                if (highestUnlockId <= allUnlocks[i].uniqueId)
                {
                    highestUnlockId = allUnlocks[i].uniqueId + 1;
                }
            }

            unlockStates = new UnlockState[highestUnlockId];
            for (int i = 0; i < highestUnlockId; i++)
            {
                // Array elements are variables, so calling Reset on unlockStates[i] changes the
                // stored struct rather than a copy.
                unlockStates[i].Reset();
            }
        }
        
        // Dependencies and dependents
        for (int i = 0; i < allUnlocks.Count; i++)
        {
            var unlock = allUnlocks[i];
            // This first pass counts only the dependencies that will be stored, so the
            // dependencies array can be allocated at its exact size before the second pass fills
            // it.
            int countDeps = 0;
            for (int j = 0; j < unlock.dependencies.Count; j++)
            {
                if (unlock.dependencies[j] != null && !unlock.dependencies[j].isCoreTech)
                    countDeps++;
            }

            // Negative ids are rejected here. The unlock is then left out of categories, core
            // techs and dependents, and its slot stays with exists false.
            if (unlock.uniqueId < 0 || unlock.uniqueId >= unlockStates.Length)
            {
                Debug.LogError($"Found {unlock.uniqueId}/{unlockStates.Length} from {unlock} at index {i}/{allUnlocks.Count}", unlock);
                continue;
            }
            
            ref var state = ref unlockStates[unlock.uniqueId];
            state.scansRequired = unlock.numScansNeeded;
            state.tier = unlock.requiredTier;
            state.dependencies = new int[countDeps];
            state.unlockRef = unlock;
            state.exists = true;
            // countDeps is reused as the write position for filling state.dependencies below.
            countDeps = 0;

            // Tech categories
            if (!unlock.isCoreTech && !unlock.isDebugTech)
            {
                // Ordinary techs go into their category list. Non-debug core techs are recorded
                // per tier instead, and debug techs go into neither.
                categoryMapping[(int) unlock.category].Add(unlock.uniqueId);
            }
            else if(unlock.isDebugTech == false)
            {
                int tierIndex = Extension_TechTree.ToIndex(unlock.requiredTier);
                
                if (tierIndex < 0 || tierIndex > coreTechIndices.Count)
                {
                    Debug.LogError($"Can't map core tech {unlock} to valid tier {tierIndex}({unlock.requiredTier})!");
                }
                else
                {
                    // If a second core tech maps to a tier that already has one, it is logged and
                    // ignored; the first one found keeps the slot.
                    if (coreTechIndices[tierIndex] >= 0)
                    {
                        Debug.LogError($"Mapping core tech {unlock} to same tier {unlock.requiredTier} as {unlockStates[coreTechIndices[tierIndex]].unlockRef}!");
                    }
                    else
                    {
                        coreTechIndices[tierIndex] = unlock.uniqueId;
                    }
                }
            }

            for (int j = 0; j < unlock.dependencies.Count; j++)
            {
                var dep = unlock.dependencies[j];
                if (dep == null)
                {
                    Debug.LogWarning($"Found null dependency for {unlock} at index {j}", unlock);
                    continue;
                }

                // 'Reverse' dependency at process time
                if (!dep.isCoreTech)
                {
                    state.dependencies[countDeps++] = dep.uniqueId;

                    // Reverse links are collected per dependency id and turned into requirementFor
                    // arrays once every unlock has been visited.
                    if (!dependentsTemp.TryGetValue(dep.uniqueId, out var dependents))
                    {
                        dependents = new List<int>();
                        dependentsTemp[dep.uniqueId] = dependents;
                    }
                    dependents.Add(unlock.uniqueId);
                }
            }
        }

        // Unlocks
        {
            var gameDefines = GameDefines.instance;
            for (int i = 0; i < gameDefines.resources.Count; i++)
            {
                var resource = gameDefines.resources[i];

                if (resource.unlock != null)
                {
                    var index = resource.unlock.uniqueId;
                    // Only slots that were registered above receive content. A resource whose
                    // unlock was rejected is attached to nothing, so it can never become known
                    // through an unlock.
                    if (unlockStates[index].exists)
                        unlockStates[index].unlockedResources.Add(resource);
                }
            }

            for (int i = 0; i < gameDefines.schematicsRecipeEntries.Count; i++)
            {
                var recipe = gameDefines.schematicsRecipeEntries[i];

                if (recipe.unlock != null)
                {
                    var index = recipe.unlock.uniqueId;
                    if (unlockStates[index].exists)
                        unlockStates[index].unlockedRecipes.Add(recipe);
                }
            }

            for (int i = 0; i < gameDefines.upgrades.Count; i++)
            {
                var upgrade = gameDefines.upgrades[i];

                if (upgrade.unlock != null)
                {
                    var index = upgrade.unlock.uniqueId;
                    if (unlockStates[index].exists)
                        unlockStates[index].unlockedUpgrades.Add(upgrade);
                }
            }
        }
        
        // Setup dependents
        foreach (var dependents in dependentsTemp)
        {
            // Only unlocks that something depends on get a requirementFor here; all others keep
            // the empty array from Reset.
            unlockStates[dependents.Key].requirementFor = dependents.Value.ToArray();
        }
        
        // Sort categories
        for (int i = 0; i < categoryMapping.Count; i++)
        {
            categoryMapping[i].Sort((int a, int b) => {
                // The tier enum compares by its numeric value, so lower tiers come first (Tier1 =
                // 2 before Tier2 = 4), and treePosition breaks ties within a tier.
                var a_cmp = unlockStates[a].tier.CompareTo(unlockStates[b].tier);
                if (a_cmp != 0)
                    return a_cmp;
                return unlockStates[a].unlockRef.treePosition.CompareTo(unlockStates[b].unlockRef.treePosition); });
        }
        
        // Right after Init every slot is inactive, so this marks as known only the resources and
        // recipes that have no unlock.
        RefreshKnownResources();
    }

    /// <summary>
    /// Writes one progress entry per existing slot, using the slot index, which is the uniqueId, as
    /// techIndex. scansRequired is not saved; Init restores it from numScansNeeded.
    /// </summary>
    public void WriteSaveState(SaveState saveState)
    {
        if(saveState.techTree == null)
            saveState.techTree = new SaveState.TechTreeSaveInfo();

        // The list is cleared first, so calling this again on the same SaveState replaces the
        // entries instead of adding duplicates.
        saveState.techTree.researchProgress.Clear();
        for (int i = 0; i < unlockStates.Length; i++)
        {
            var state = unlockStates[i];

            if (!state.exists) continue;

            var progress = new SaveState.TechTreeSaveInfo.TechProgress
            {
                techIndex = i,
                isDiscovered = state.isDiscovered,
                isResearched = state.isActive,
                hasEverResearched = state.everActive,
                scansProcessed = state.scansCompleted,
                variationScansProcessed = (int)state.variationScansCompleted
            };

            saveState.techTree.researchProgress.Add(progress);
        }
    }
    
    /// <summary>
    /// Applies saved progress on top of the slots Init set up. Entries for ids that are out of
    /// range or not registered are logged and skipped. The known-resource refresh runs once at the
    /// end instead of once per tech.
    /// </summary>
    public void ReadSaveState(SaveState saveState)
    {
        if(saveState.techTree == null)
            return;

        var unlocks = GameDefines.instance.unlocks;
        Dictionary<int, Unlock> idToUnlockMap = new Dictionary<int, Unlock>();
        foreach (var unlock in unlocks)
        {
            // An unlock is flagged new unless its id is in GameState's acknowledged list.
            unlock.SetNew(!GameState.instance.acknowledgedUnlocks.Contains(unlock.uniqueId));
            idToUnlockMap[unlock.uniqueId] = unlock;
        }

        idToUnlockMap[-1] = null;
        
        foreach (var progress in saveState.techTree.researchProgress)
        {
            var index = progress.techIndex;

            if (index < 0 || index >= unlockStates.Length)
            {
                Debug.LogError($"Can't handle reading unlock save info for #{index}");
                continue;
            }
            ref var state = ref unlockStates[index];
            if(!state.exists)
            {
                Debug.LogError($"Can't handle reading unlock save info for #{index}");
                continue;
            }

            if (progress.isDiscovered)
            {
                // MarkTechAsDiscovered also discovers the tech's dependencies recursively, so
                // loading can discover more techs than the save entries list.
                MarkTechAsDiscovered(index);
            }

            state.scansCompleted = progress.scansProcessed;
            state.variationScansCompleted = (VariationIndex)progress.variationScansProcessed;

            if (progress.hasEverResearched)
            {
                // everActive is restored before activation, so replaying the unlock below does not
                // send the first-unlock analytics event again.
                state.everActive = true;
            }
            if (progress.isResearched)
                UnlockTechWithoutRefresh(index, false, !GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_AllResourcesNoRecipe));
        }

        // Temporary logic for fixing old save files
        if (SaveState.curSaveFormatVersion < 6)
        {
            // Runs for save format versions below 6. It deactivates any active tech that is
            // undiscovered, in a tier not held, or blocked by an inactive dependency.
            // DeactivateTechWithoutRefresh also deactivates that tech's dependents.
            for (int i = 0; i < unlockStates.Length; i++)
            {
                ref var state = ref unlockStates[i];
                if (!state.exists || !state.isActive) continue;
                if (!state.isDiscovered || !HasTier(state.tier) || HasInactiveDependencies(i))
                {
                    Debug.Log($"Deactivating tech #{i}: {state.unlockRef}, disc: {state.isDiscovered}, hasTier: {HasTier(state.tier)} for {state.tier}, dependencies: {!HasInactiveDependencies(i)}", state.unlockRef);
                    DeactivateTechWithoutRefresh(i);
                }
            }
        }
        
        // The refresh runs once after every slot is set, so the known lists and the UI see the
        // final state.
        this.RefreshDataPostTechChange();
    }

    public bool IsResourceKnown(int resId)
    {
        // No bounds check: resId must be below the array length set in Init.
        return knownResourcesArray[resId];
    }

    public bool IsRecipeKnown(int recipeId)
    {
        return knownRecipesArray[recipeId];
    }
    
    public bool AllResourcesKnown(IList<ResourceInfo> resources)
    {
        foreach (var res in resources)
        {
            if (!IsResourceKnown(res.uniqueId))
                return false;
        }
        return true;
    }

    public bool AllRecipesKnown(IList<SchematicsRecipeData> recipesList)
    {
        foreach (var recipe in recipesList)
        {
            if (!IsRecipeKnown(recipe.uniqueId))
                return false;
        }
        return true;
    }

    public bool IsResourceKnown(ResourceInfo info)
    {
        return IsResourceKnown(info.uniqueId);
    }

    public bool IsRecipeKnown(SchematicsRecipeData info)
    {
        return IsRecipeKnown(info.uniqueId);
    }

    /// <summary>
    /// First a variation can be forced: a redacted variation is never available, and one needing
    /// neither a scan nor an unlock always is. Otherwise both gates must pass. A missing
    /// variationData entry counts as passing both, so builders without variation data are available
    /// at any index.
    /// </summary>
    public bool IsVariantAvailable(BuilderInfo info, int variationIndex)
    {
        // Builders don't define variationData when they don't have variations, which is a bit shit.
        if (info.variationData != null && info.variationData.Length > variationIndex)
        {
            if (info.variationData[variationIndex].isRedacted)
            {
                return false;
            }
            if (!info.variationData[variationIndex].requireScan && info.variationData[variationIndex].requiredUnlock == null)
            {
                return true;
            }
        }

        // Variation n maps to bit 1 << n; for example index 2 gives 4, which is tested against the
        // unlock's scanned mask.
        var varIndex = (VariationIndex)(1 << variationIndex);

        bool hasData = info.variationData != null && info.variationData.Length > variationIndex;
        // The || short-circuits, so the scanned-variant check, which reads info.unlock's slot,
        // runs only when the data exists and requires a scan.
        bool requiredVariantScanned = !hasData || !info.variationData[variationIndex].requireScan || HasVariantBeenScanned(in info.unlock, varIndex);
        bool hasRequiredUnlock = !hasData || info.variationData[variationIndex].requiredUnlock == null || IsUnlockActive(info.variationData[variationIndex].requiredUnlock.uniqueId);
        
        return requiredVariantScanned && hasRequiredUnlock;
    }
    public bool HasVariantBeenScanned(in Unlock unlock, VariationIndex variantIndex)
    {
        // Reads the slot of the builder's unlock, so the unlock must be non-null and registered.
        return unlockStates[unlock.uniqueId].variationScansCompleted.HasFlag(variantIndex);
    }
    /// <summary>
    /// Returns the lowest index that IsVariantAvailable accepts, or -1. Null variationData also
    /// gives -1, even though IsVariantAvailable alone would accept such a builder.
    /// </summary>
    public int GetFirstAvailableVariationIndex(BuilderInfo info)
    {
        if (info.variationData != null)
        {
            for (int id = 0; id < info.variationData.Length; id++)
            {
                if (IsVariantAvailable(info, id)) return id;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Marks as known the resources and recipes that have no unlock or whose unlock is active. It
    /// only ever adds; removal happens in DeactivateTechWithoutRefresh. It walks the lists
    /// backwards, so the first entry of each newly found list is the last matching definition.
    /// </summary>
    public void RefreshKnownResources()
    {
        bool anyDiscovered = false;

        var defines = GameDefines.instance;
        var allResources = defines.resources;

        // The scratch list is cleared at the start of each pass, so it only holds this pass's
        // craftable recipe outputs, which feed the system log below.
        _newlyDiscoveredResources.Clear();
        for (int i = allResources.Count - 1; i >= 0; i--)
        {
            var res = allResources[i];

            if (!knownResourcesArray[res.uniqueId])
            {
                if (res.unlock == null || unlockStates[res.unlock.uniqueId].isActive)
                {
                    anyDiscovered = true;
                    knownResourcesArray[res.uniqueId] = true;
                    // The header set is picked by the header's filterTag.order, which must be
                    // below the number of header entries set up in Init.
                    knownRecipeHeaders[res.headerType.filterTag.order].Add(res.headerType);
                    knownResources.Add(res);
                }
            }
        }
        
        var allRecipes = defines.schematicsRecipeEntries;
        newlyDiscoveredRecipes.Clear();
        for (int i = allRecipes.Count - 1; i >= 0; i--)
        {
            var recipeData = allRecipes[i];

            if (!knownRecipesArray[recipeData.uniqueId])
            {
                if (recipeData.unlock == null || unlockStates[recipeData.unlock.uniqueId].isActive)
                {
                    anyDiscovered = true;
                    knownRecipesArray[recipeData.uniqueId] = true;
                    knownRecipes.Add(recipeData);
                    newlyDiscoveredRecipes.Add(recipeData);
                    if (recipeData.IsPlayerCraftable())
                    {
                        // Only player-craftable recipes add their first output here; those outputs
                        // are preferred over plain recipes when the system log names a discovery.
                        _newlyDiscoveredResources.Add(recipeData.outputTypes[0]);
                    }
                }
            }
        }
        
        // Sorting, the UI flags and the recipe count refresh run only when this pass found
        // something new.
        if (anyDiscovered)
        {
            knownResources.Sort(new ResourceInfo.ResourceInfoSorter());
            knownRecipes.Sort(new SchematicsRecipeData.SchematicsRecipeDataSorter());

            // During loaded game transition, our resource list isn't built yet, and we don't need these pop ups anyway
            if (!FlowManager.isTransitioning && UIManager.instance != null)
            {
                // The inventory recipe page is flagged to rebuild its list because knownRecipes
                // may have changed.
                UIManager.instance.inventoryCraftingMenu.recipePage.needRebuildList = true;
                
                int totalNewResources = _newlyDiscoveredResources.Count + newlyDiscoveredRecipes.Count;
                if (totalNewResources > 0)
                {
                    if (_newlyDiscoveredResources.Count > 0)
                    {
                        // The second argument is true whenever the two new-item counts add up to
                        // more than one.
                        UIManager.instance.systemLog.OnNewResources(_newlyDiscoveredResources[0], totalNewResources > 1);
                    }
                    else if (newlyDiscoveredRecipes.Count > 0)
                    {
                        UIManager.instance.systemLog.OnNewResources(newlyDiscoveredRecipes[0].outputTypes[0], totalNewResources > 1);
                    }
                }
            }
            
            // This runs whenever anything was discovered, even when the UI block above was
            // skipped.
            GameState.instance.RefreshNumNewCraftingRecipes();
        }
    }

    /// <summary>
    /// Returns the name stored by TieTierToTerminalName for the tier's index. Indices outside the
    /// list log an error and return an empty string.
    /// </summary>
    public string TerminalNameOfTier(ResearchTier tier)
    {
        var index = Extension_TechTree.ToIndex(tier);
        if (index >= 0 && index < tierToTerminalNameDict.Count)
        {
            return tierToTerminalNameDict[index];
        }

        Debug.LogError($"Cannot find name for tier {tier}");
        return "";
    }

    public ResearchTier GetMaxDiscoveredTier()
    {
        // Walks from the highest tier index down and returns the first tier that HasTier accepts.
        // NONE is returned if none is accepted.
        for (int i = tierList.Count - 1; i >= 0; i--)
            if (HasTier(tierList[i]))
                return tierList[i];
        return ResearchTier.NONE;
    }
    
    public void UnlockAllTech()
    {
        // Sets every tier bit on the shared instance, then activates every tech whose tier this
        // object holds, without drawing power or cores.
        instance.curTier = ResearchTier.ALL_TIERS;
        
        UnlockAllAvailableTech();
    }

    public void DiscoverAllTech()
    {
        // Each call also discovers that unlock's dependencies and refreshes the new-tech count. No
        // known-resource refresh follows.
        foreach (var unlock in GameDefines.instance.unlocks)
        {
            MarkTechAsDiscovered(unlock.uniqueId);
        }
    }

    /// <summary>
    /// Applies an activation locally. The refresh and the quest notification run only when the tech
    /// actually changed state.
    /// </summary>
    public bool UnlockTech(int unlockId, bool drawPower, bool useCores = true)
    {
        var success = UnlockTechWithoutRefresh(unlockId, drawPower, useCores);

        if (success)
        {
            RefreshDataPostTechChange();
            PlayerQuestSystem.instance.OnUnlockTechThisFrame(unlockId);
        }

        return success;
    }
    
    /// <summary>
    /// Skips missing, already-active and debug techs, so calling it twice is harmless. Core techs
    /// pass, and MarkTechAsActive charges them nothing. The result of MarkTechAsActive is ignored,
    /// so the tech is activated and its cores charged even when too few are available.
    /// </summary>
    bool UnlockTechWithoutRefresh(int unlockId, bool drawPower, bool useCores = true)
    {
        ref var state = ref unlockStates[unlockId];
        if (!state.exists || state.isActive || state.unlockRef.isDebugTech)
            return false;
        
        state.isActive = true;
        // Analytics fire only on the first activation outside loading; everActive is set
        // afterwards so later activations stay silent.
        if (!state.everActive && !SaveState.isLoading)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TechUnlock:" + state.unlockRef.category + ":" + state.unlockRef.name);
        }
        state.everActive = true;

        foreach (var upgrade in state.unlockRef.unlockedUpgrades)
        {
            if (upgrade == null)
            {
                Debug.LogError($"Null upgrade found for {state.unlockRef}", state.unlockRef);
            }
            else
            {
                upgrade.Enable();
            }
        }

        // Cores and power are charged after the flags and upgrades change.
        MarkTechAsActive(state.unlockRef, drawPower, useCores);

        return true;
    }
    
    /// <summary>
    /// Used when a tier is removed. It clears both isActive and everActive and disables the
    /// upgrades, then sends a deactivate action over the network. Known lists and core counts are
    /// not touched here.
    /// </summary>
    bool LockTechWithoutRefresh(int unlockId)
    {
        ref var state = ref unlockStates[unlockId];
        if (!state.exists || !state.isActive || state.unlockRef.isDebugTech)
            return false;
        
        
        state.isActive = false;
        state.everActive = false;

        foreach (var upgrade in state.unlockRef.unlockedUpgrades)
        {
            if (upgrade == null)
            {
                Debug.LogError($"Null upgrade found for {state.unlockRef}", state.unlockRef);
            }
            else
            {
                upgrade.Disable();
            }
        }

        TryDeactivateTech(state.unlockRef.uniqueId);
        
        return true;
    }

    public bool DeactivateTech(int unlockId)
    {
        var success = DeactivateTechWithoutRefresh(unlockId);

        if (success)
        {
            RefreshDataPostTechChange();
        }
        return success;
    }
    
    /// <summary>
    /// Core techs cannot be deactivated this way. The tech's resources and recipes are removed from
    /// the known sets, its cores are refunded, and each dependent is deactivated recursively. The
    /// recursion stops at dependents that are already inactive, because of the isActive check.
    /// everActive is kept.
    /// </summary>
    bool DeactivateTechWithoutRefresh(int unlockId)
    {
        ref var state = ref unlockStates[unlockId];
        if (!state.exists || !state.isActive || state.unlockRef.isCoreTech)
            return false;

        state.isActive = false;
        var unlock = state.unlockRef;
        for (int i = 0; i < state.unlockedResources.Count; i++)
        {
            var res = state.unlockedResources[i];
            knownResources.Remove(res);
            knownResourcesArray[res.uniqueId] = false;
        }

        for (int i = 0; i < state.unlockedRecipes.Count; i++)
        {
            var recipe = state.unlockedRecipes[i];
            knownRecipes.Remove(recipe);
            knownRecipesArray[recipe.uniqueId] = false;
        }

        for (int i = 0; i < unlock.coresNeeded.Count; i++)
        {
            var coreType = (int)unlock.coresNeeded[i].type;
            var numCores = unlock.coresNeeded[i].TotalCost;
            // The refund is clamped at zero: for example, 5 used minus a cost of 3 gives 2, and 2
            // used minus a cost of 3 gives 0.
            usedResearchCores[coreType] = System.Math.Max(0, usedResearchCores[coreType] - numCores);
        }

        for (int i = 0; i < state.requirementFor.Length; i++)
        {
            DeactivateTechWithoutRefresh(state.requirementFor[i]);
        }

        foreach (var upgrade in state.unlockRef.unlockedUpgrades)
        {
            if (upgrade == null)
            {
                Debug.LogError($"Null upgrade found for {state.unlockRef}", state.unlockRef);
            }
            else
            {
                upgrade.Disable();
            }
        }

        return true;
    }

    /// <summary>
    /// Refunds the cost of an unlock's cores without changing its active flag, using the same clamp
    /// at zero as deactivation.
    /// </summary>
    public void RefundCoresForUnlock(int unlockId)
    {
        ref var state = ref unlockStates[unlockId];
        if (!state.exists)
            return;
        
        var unlock = state.unlockRef;
        
        for (int i = 0; i < unlock.coresNeeded.Count; i++)
        {
            var coreType = (int)unlock.coresNeeded[i].type;
            var numCores = unlock.coresNeeded[i].TotalCost;
            usedResearchCores[coreType] = System.Math.Max(0, usedResearchCores[coreType] - numCores);
        }
    }
    
    /// <summary>
    /// Unlike RefreshKnownResources, this reads UIManager.instance without a null check, so it
    /// needs the UI to exist.
    /// </summary>
    void RefreshDataPostTechChange()
    {
        RefreshKnownResources();
        GameState.instance.RefreshNumNewTechs();
        if (UIManager.instance.techTreeMenu.isOpen)
            UIManager.instance.techTreeMenu.HardRefresh();
    }

    public bool HasTier(ResearchTier tier)
    {
        // Every bit of tier must be held. Example with curTier Tier0|Tier1 = 3: HasTier(Tier1)
        // gives 3 & 2 = 2, which is true; HasTier(Tier1|Tier2 = 6) gives 3 & 6 = 2, which is not
        // 6, so false; HasTier(NONE) is always true.
        return (curTier & tier) == tier;
    }

    /// <summary>
    /// Overwrites rather than adds, and grows the list with zeros so any core type index can be
    /// set.
    /// </summary>
    public void SetDebugCoresAmount(ResearchCoreDefinition.CoreType type, int amount)
    {
        int coreTypeInt = (int) type;
        while (debugResearchCores.Count <= coreTypeInt)
        {
            debugResearchCores.Add(0);
        }

        debugResearchCores[coreTypeInt] = amount;
    }
    
    /// <summary>
    /// Adds to the count for this frame. ResetAtStartOfFrame zeroes the totals, so cores have to be
    /// reported again after each reset for NumCoresAvailable to count them.
    /// </summary>
    public void MarkResearchCoresAvailable(ResearchCoreDefinition.CoreType type, int number)
    {
        int coreTypeInt = (int) type;
        while (totalResearchCores.Count <= coreTypeInt)
        {
            totalResearchCores.Add(0);
        }

        totalResearchCores[coreTypeInt] += number;
    }
    
    public void MarkResearchTiersAvailable(ResearchTier tierLevel)
    {
        // ORs in the new bits. Then each existing, undiscovered tech whose tier is now held is
        // discovered directly, without the recursive dependency discovery that
        // MarkTechAsDiscovered does.
        curTier = curTier | tierLevel;

        if (UIManager.instance.techTreeMenu.isOpen)
        {
            UIManager.instance.techTreeMenu.RefreshBlockedTierUI();
        }
        
        for (int i = 0; i < unlockStates.Length; i++)
        {
            ref var state = ref unlockStates[i];
            if (state.exists && !state.isDiscovered && HasTier(state.tier))
            {
                state.isDiscovered = true;
            }
        }
    }

    public void MarkResearchTiersUnavailable(ResearchTier tierLevel)
    {
        // Clears only the given bits: for example, 0b111 without Tier1 (0b010) leaves 0b101. Techs
        // whose tier is no longer held become undiscovered; their active state is not changed
        // here.
        curTier = (ResearchTier)((int)curTier & ~(int)tierLevel);

        if (UIManager.instance.techTreeMenu.isOpen)
        {
            UIManager.instance.techTreeMenu.RefreshBlockedTierUI();
        }
        
        for (int i = 0; i < unlockStates.Length; i++)
        {
            ref var state = ref unlockStates[i];
            if (state.exists && state.isDiscovered && !HasTier(state.tier))
            {
                state.isDiscovered = false;
            }
        }
    }

    /// <summary>
    /// Does nothing if the unlock is in unlockedTechs. Otherwise, if CanResearchTech passes, a
    /// research request is sent; if not, the log names the missing tier when the tier is not held
    /// and names cores when it is.
    /// </summary>
    public void MarkUnlockResearched(Unlock u)
    {
        if (!unlockedTechs.Contains(u))
        {
            if (CanResearchTech(u))
            {
                TryResearchTech(u);
            }
            else
            {
                if(HasTier(u.requiredTier))
                    Debug.LogErrorFormat("unable to unlock research station reward {0}, not enough cores", u);
                else
                    Debug.LogErrorFormat("unable to unlock research station reward {0}, need tier {1}, cur tier is {2}", u, u.requiredTier, curTier);
            }

        }
    }

    // returns true if scan completes
    public bool ProcessScan(int unlockId)
    {
        // Despite the comment, the result is true for each scan up to and including the required
        // count. With scansRequired 3, scans 1 to 3 return true and the 4th returns false. The
        // first scan also discovers the tech and its dependencies.
        ref var state = ref unlockStates[unlockId];
        if (!state.isDiscovered)
        {
            MarkTechAsDiscovered(unlockId);
        }

        state.scansCompleted++;
        return ScanContributesToTechUnlock(state.scansCompleted, state.scansRequired);
    }
    // returns true if scan completes
    public bool ProcessScanWithAllVariations(int unlockId)
    {
        ref var state = ref unlockStates[unlockId];
        if (!state.isDiscovered)
        {
            MarkTechAsDiscovered(unlockId);
        }

        state.scansCompleted++;
        // Sets every variation bit in addition to counting one more scan.
        state.variationScansCompleted = VariationIndex.Everything;
        return ScanContributesToTechUnlock(state.scansCompleted, state.scansRequired);
    }
    
    public bool ProcessScan(int unlockId, VariationIndex varIndex)
    {
        ref var state = ref unlockStates[unlockId];
        if (!state.isDiscovered)
        {
            MarkTechAsDiscovered(unlockId);
        }

        // The mask is cleared when this is the first counted scan, so bits set earlier while
        // scansCompleted was 0 (as UnlockAllFreeUnlockVariants does) are dropped. Example: mask
        // 0b111 with no scans, then scanning variation 0b010, leaves 0b010.
        if (state.scansCompleted == 0)
        {
            state.variationScansCompleted = VariationIndex.None;
        }
        
        state.scansCompleted++;
        state.variationScansCompleted = state.variationScansCompleted | varIndex;
        return ScanContributesToTechUnlock(state.scansCompleted, state.scansRequired);
    }
    
    public static bool ScanContributesToTechUnlock(int scansCompleted, int scansRequired)
    {
        // With scansRequired 0, the very first scan (1) already returns false.
        return scansCompleted <= scansRequired;
    }

    public bool WouldGiveRewards(int unlockId)
    {
        ref var state = ref unlockStates[unlockId];
        // True when one more scan would no longer count, that is, when scansCompleted is already
        // at or above scansRequired. Example: required 2, completed 2, so the next scan is 3 and
        // the result is true.
        return !ScanContributesToTechUnlock(state.scansCompleted + 1, state.scansRequired);
    }

    public bool IsUnlockActive(int unlockId)
    {
        // Negative ids are treated as inactive. There is no upper bound check.
        return unlockId >= 0 && unlockStates[unlockId].isActive;
    }

    public bool IsUnlockDiscovered(int unlockId)
    {
        return unlockId >= 0 && unlockStates[unlockId].isDiscovered;
    }

    public bool IsUnlockActiveOrDiscovered(int unlockId)
    {
        return IsUnlockActive(unlockId) || IsUnlockDiscovered(unlockId);
    }
    
    public bool HasInactiveDependencies(Unlock u)
    {
        // A null unlock is treated as blocked.
        if (u == null)
            return true;

        return HasInactiveDependencies(u.uniqueId);
    }
    
    public bool HasInactiveDependencies(int unlockId)
    {
        ref var state = ref unlockStates[unlockId];
        // An unlock with no stored dependencies never counts as blocked. Any negative or inactive
        // dependency id blocks it.
        for (int i = 0; i < state.dependencies.Length; i++)
        {
            var depId = state.dependencies[i];
            if (depId < 0  || !unlockStates[depId].isActive)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Applies the same discovery, scan, tier, dependency and power checks as CanResearchTech, but
    /// skips the debug-tech and core-count checks.
    /// </summary>
    public bool CanResearchExceptForCores(int unlockId)
    {
        if (unlockId < 0)
            return false;

        ref var state = ref unlockStates[unlockId];
        if (!state.isDiscovered || state.scansCompleted < state.scansRequired)
            return false;
        if (!HasTier(state.tier))
            return false;
        if (HasInactiveDependencies(unlockId))
            return false;
        if (state.unlockRef.GetActivationEnergy() > PowerState.instance.GetCurrentAccumulatorEnergy())
            return false;

        return true;
    }
    
    public bool CanResearchTech(int unlockId)
    {
        ETechActivationValidation unusedResult;
        return CanResearchTech(unlockId, out unusedResult);
    }
    
    public bool CanResearchTech(int unlockId, out ETechActivationValidation result)
    {
        if (unlockId < 0)
        {
            result = ETechActivationValidation.InvalidTech;
            return false;
        }

        // unlockId must name an existing slot, because unlockRef is read before any other check.
        ref var state = ref unlockStates[unlockId];
        if (state.unlockRef.isDebugTech)
        {
            result = ETechActivationValidation.DebugTech;
            return false;
        }
        if (!state.isDiscovered)
        {
            result = ETechActivationValidation.NotDiscovered;
            return false;
        }

        if (!HasTier(state.tier))
        {
            result = ETechActivationValidation.TierLocked;
            return false;
        }

        if (HasInactiveDependencies(unlockId))
        {
            result = ETechActivationValidation.HasInactiveDependencies;
            return false;
        }
        
        if (state.scansCompleted < state.scansRequired)
        {
            result = ETechActivationValidation.MissingScans;
            return false;
        }

        var unlock = state.unlockRef;
        for (int i = 0; i < unlock.coresNeeded.Count; i++)
        {
            // Each entry in coresNeeded is compared on its own against the cores of its type still
            // available.
            var requiredCoresOfType = unlock.coresNeeded[i].TotalCost;
            if (NumCoresAvailable(unlock.coresNeeded[i].type) < requiredCoresOfType)
            {
                result = ETechActivationValidation.NotEnoughCores;
                return false;
            }
        }

        // Power is checked against the energy currently in the accumulator; nothing is drawn here.
        if (unlock.GetActivationEnergy() > PowerState.instance.GetCurrentAccumulatorEnergy())
        {
            result = ETechActivationValidation.NotEnoughPower;
            return false;
        }

        result = ETechActivationValidation.CanActivate;
        return true;
    }

    public bool CanResearchTech(Unlock u)
    {
        if (u == null)
            return false;

        return CanResearchTech(u.uniqueId);
    }

    public bool HasScannedAllFragments(Unlock u)
    {
        if (u == null)
            return false;

        ref var state = ref unlockStates[u.uniqueId];
        // True once scansCompleted reaches scansRequired, so it is also true when no scans are
        // required.
        return state.scansCompleted >= state.scansRequired;
    }

    /// <summary>
    /// Changes nothing locally: after validating, it sends an UnlockTechAction with drawPower true
    /// and returns true once the action is sent.
    /// </summary>
    public bool TryResearchTech(int unlockId)
    {
        if (!CanResearchTech(unlockId))
            return false;
        
        UnlockTechAction a = new UnlockTechAction();
        a.info = new UnlockTechInfo()
        {
            unlockID = unlockId,
            drawPower = true,
        };
        NetworkMessageRelay.instance.SendNetworkAction(a);
        
        return true;
    }

    public bool TryDeactivateTech(int unlockId)
    {
        // No checks: the action is always sent and the result is always true.
        DeactivateTechAction a = new DeactivateTechAction();
        a.info = new DeactivateTechInfo()
        {
            unlockID = unlockId,
        };
        NetworkMessageRelay.instance.SendNetworkAction(a);
        
        return true;
    }

    public bool TryResearchTech(Unlock u)
    {
        // Unlike CanResearchTech(Unlock), there is no null check here, so u must be non-null.
        return TryResearchTech(u.uniqueId);
    }

    /// <summary>
    /// Core techs cost nothing. Otherwise each core type's cost is added to usedResearchCores even
    /// when too few are available; that case only makes the result false and, outside loading with
    /// drawPower set, logs an error. With useCores false the cost is 0.
    /// </summary>
    bool MarkTechAsActive(Unlock u, bool drawPower, bool useCores)
    {
        if (u.isCoreTech)
            return true;

        bool success = true;
        for (int i = 0; i < u.coresNeeded.Count; i++)
        {
            var coreType = u.coresNeeded[i].type;
            var coreTypeIndex = (int) coreType;
            var cost = useCores ? u.coresNeeded[i].TotalCost : 0;
            // Happens when loading a save file
            var available = NumCoresAvailable(coreType);
            if (available < cost)
            {
                success = false;
                if (!SaveState.isLoading & drawPower)
                    Debug.LogError($"Insufficient cores available for tech {u}! {available}/{cost} for {coreType}", u);
            }
            usedResearchCores[coreTypeIndex] += cost;
        }

        var requiredPower = u.GetActivationEnergy();
        // Power is drawn only when asked for and only if the tech needs some, so replays during
        // load pass false.
        if (drawPower && requiredPower > 0) 
            PowerState.instance.DrawAccumulatorPower(requiredPower, false);
        return success;
    }
    
    /// <summary>
    /// Candidates are existing techs that can be researched now or that still lack scans, whatever
    /// their tier or discovery. They are sorted by priority, highest first, then by tier, highest
    /// first. Up to maxReturned are returned: for example, a request for 3 with 2 candidates
    /// returns 2.
    /// </summary>
    public List<Unlock> GetTopNextTechs(int maxReturned)
    {
        List<Unlock> retVal = new List<Unlock>();
        List<Unlock> sortedUnlocks = new List<Unlock>();

        for (int i = 0; i < unlockStates.Length; i++)
        {
            ref var state = ref unlockStates[i];
            if (!state.exists) continue;
            if (CanResearchTech(i) || state.scansCompleted < state.scansRequired)
            {
                sortedUnlocks.Add(state.unlockRef);
            }
        }

        sortedUnlocks.Sort((Unlock a, Unlock b) => {
            if (a.priority == b.priority)
            {
                return b.requiredTier.CompareTo(a.requiredTier);
            }
            return b.priority.CompareTo(a.priority);
        });
        
        for (int i = 0; i < maxReturned; i++)
        {
            if (i < sortedUnlocks.Count)
            {
                retVal.Add(sortedUnlocks[i]);
            }
        }

        return retVal;
    }

    public void DiscoverNextResearchTier(bool discoverAll = false)
    {
        bool didExpand = false;
        // 1 << i stays below 65535 only for i from 0 to 15, so this visits each tier bit once,
        // from lowest to highest.
        for(int i = 0; i < 32 && 1<<i < (int)ResearchTier.ALL_TIERS; i++)
        {
            var checkTier = (ResearchTier)(1 << i);

            // The first tier bit not held is opened, even if a higher tier is already held: with
            // Tier0|Tier2 held, Tier1 is added next. Its core techs are then activated without
            // drawing power.
            if (!HasTier(checkTier))
            {
                didExpand = true;
                Debug.Log($"Discovering Research Tier: {checkTier}");
                MarkResearchTiersAvailable(checkTier);

                var unlocks = GameDefines.instance.unlocks;
                for (int j = 0; j < unlocks.Count; j++)
                {
                    var unlock = unlocks[j];
                    if (unlock.isCoreTech && unlock.requiredTier == checkTier)
                    {
                        UnlockTechWithoutRefresh(unlock.uniqueId, false);
                    }
                }
                // Without discoverAll, only one tier is opened per call.
                if(!discoverAll)
                    break;
            }
        }
        
        if (didExpand)
        {
            RefreshDataPostTechChange();
        }
        else
        {
            // Reached when every tier bit was already held.
            Debug.LogWarning($"Can't expand research tier: {(int)curTier} past {(int)ResearchTier.ALL_TIERS}");
        }
    }

    public void UndiscoverNextResearchTier()
    {
        bool didContract = false;
        // Walks from Tier15 down and removes only the highest tier held. Every unlock whose
        // requiredTier equals that tier is locked, core techs included; debug techs are skipped by
        // LockTechWithoutRefresh.
        for(int i = 15; i >= 0; i--)
        {
            var checkTier = (ResearchTier)(1 << i);

            if (HasTier(checkTier))
            {
                didContract = true;
                MarkResearchTiersUnavailable(checkTier);
                
                var unlocks = GameDefines.instance.unlocks;
                for (int j = 0; j < unlocks.Count; j++)
                {
                    var unlock = unlocks[j];
                    if (unlock.requiredTier == checkTier)
                    {
                        LockTechWithoutRefresh(unlock.uniqueId);
                    }
                }
                break;
            }
        }
        
        if (didContract)
        {
            RefreshDataPostTechChange();
        }
    }

    public void UnlockAllFreeUnlockVariants()
    {
        // For freely unlocked resources that are builders with variations and have an unlock,
        // every variation is marked as scanned.
        var unlocks = GameDefines.instance.resources;
        for (int i = 0; i < unlocks.Count; i++)
        {
            var resource = unlocks[i];
            if (!GameDefines.instance.IsResourceFreelyUnlocked(resource.uniqueId)) continue;
            if (resource.unlock == null) continue;
            
            var builderInfo = resource as BuilderInfo;
            
            if (builderInfo != null && builderInfo.numVariations > 0)
            {
                int variantBitMask = 0;
                for (int j = 0; j < builderInfo.numVariations; j++)
                {
                    // The mask gets the lowest numVariations bits: 3 variations give 0b111. It
                    // replaces any bits already stored.
                    variantBitMask |= (1 << j);
                }
                unlockStates[resource.unlock.uniqueId].variationScansCompleted = (VariationIndex)variantBitMask;
            }
        }
    }

    public void ScanAllTech()
    {
        var allUnlocks = GameDefines.instance.unlocks;

        for (int i = 0; i < allUnlocks.Count; i++)
        {
            var u = allUnlocks[i];
            ref var state = ref unlockStates[u.uniqueId];
            // Setting scansRequired to 0 lets every scan check pass with the current count. No
            // refresh follows, and because scansRequired is not saved, the next Init restores the
            // defined value.
            state.scansRequired = 0;
            state.variationScansCompleted = VariationIndex.Everything;
        }
    }

    // no power cost
    public void MarkTechScanned(int unlockId)
    {
        // Same as ScanAllTech but for one existing slot.
        ref var state = ref unlockStates[unlockId];
        if (!state.exists)
            return;
        
        state.scansRequired = 0;
        state.variationScansCompleted = VariationIndex.Everything;
    }

    public void ScanAllAvailableTech()
    {
        var allUnlocks = GameDefines.instance.unlocks;
        for (int i = 0; i < allUnlocks.Count; i++)
        {
            var u = allUnlocks[i];
            if (HasTier(u.requiredTier))
            {
                var scansNeeded = u.numScansNeeded;
                // Adds numScansNeeded scans on top of any already made, so a tech needing 3 with 1
                // done ends at 4. Each scan also discovers the tech and its dependencies.
                for (int j = 0; j < scansNeeded; j++)
                {
                    ProcessScanWithAllVariations(u.uniqueId);
                }
            }
        }
        
        RefreshDataPostTechChange();
    }

    /// <summary>
    /// Activates every tech whose tier is held, without drawing power or cores, and ignores
    /// discovery, scans and dependencies. Debug techs are still skipped by
    /// UnlockTechWithoutRefresh.
    /// </summary>
    public void UnlockAllAvailableTech()
    {
        var allUnlocks = GameDefines.instance.unlocks;
        for (int i = 0; i < allUnlocks.Count; i++)
        {
            var u = allUnlocks[i];
            if (HasTier(u.requiredTier))
            {
                UnlockTechWithoutRefresh(u.uniqueId, false, false);
            }
        }

        RefreshDataPostTechChange();
    }

    /// <summary>
    /// Discovers the tech, then recurses into each undiscovered dependency; the isDiscovered check
    /// ends the recursion. The new-tech count is refreshed at every level of the recursion.
    /// </summary>
    public void MarkTechAsDiscovered(int unlockId)
    {
        ref var state = ref unlockStates[unlockId];
        state.isDiscovered = true;

        foreach (var dep in state.dependencies)
        {
            if (dep >= 0 && !unlockStates[dep].isDiscovered)
            {
                MarkTechAsDiscovered(dep);
            }
        }

        GameState.instance.RefreshNumNewTechs();
    }

    public int NumCoresAvailable(ResearchCoreDefinition.CoreType type)
    {
        var coreTypeInt = (int) type;

        // Grows the used list with zeros so the type index exists. The result can be negative when
        // more cores are used than the scaled count.
        while (usedResearchCores.Count <= coreTypeInt)
        {
            usedResearchCores.Add(0);
        }
        // Example: 10 cores placed with a multiplier of 1.5 gives 15, and 4 used leaves 11
        // available.
        return WELVEREL_Utils.FloorToInt(NumCoresOfTypePlaced(coreTypeInt) * coreEffiencyMultipliers[coreTypeInt]) - usedResearchCores[coreTypeInt];
    }

    public int NumCoresOfTypePlaced(int typeIndex)
    {
        // Placed and extra counts are added together; a type index beyond either list counts as 0
        // for that list.
        int num = 0;
        if (totalResearchCores.Count > typeIndex)
        {
            num += totalResearchCores[typeIndex];
        }

        if (debugResearchCores.Count > typeIndex)
        {
            num += debugResearchCores[typeIndex];
        }
        
        return num;
    }

    /// <summary>
    /// Checks against the raw placed count, without the efficiency multiplier. When the request
    /// fits, used is increased; otherwise nothing changes. Example: 4 placed, 3 used, request 2
    /// gives 5, which is more than 4, so false.
    /// </summary>
    public bool MarkResearchCoresUsed(ResearchCoreDefinition.CoreType type, int number)
    {
        var coreTypeInt = (int) type;
        while (usedResearchCores.Count <= coreTypeInt)
        {
            usedResearchCores.Add(0);
        }

        var newNumber = usedResearchCores[coreTypeInt] + number;
        var numberOwnedOfCore = NumCoresOfTypePlaced(coreTypeInt);

        if (newNumber > numberOwnedOfCore)
        {
            return false;
        }
        else
        {
            usedResearchCores[coreTypeInt] = newNumber;
            return true;
        }
    }

    /// <summary>
    /// Copies the whole research state into dest, which keeps its own collections: lists, sets and
    /// arrays are refilled, the per-unlock states are copied slot by slot, and the inner lists of
    /// the category mapping and the recipe header sets are copied one by one.
    /// </summary>
    public void CopyTo(ref TechTreeState dest)
    {
        // A null destination is replaced with a new instance. The caller receives it through the
        // ref parameter.
        if (dest == null)
        {
            dest = new TechTreeState();
        }

        dest.curTier = curTier;
        WELVEREL_Utils.CopySimpleStructArray(ref dest.debugResearchCores, in debugResearchCores);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.totalResearchCores, in totalResearchCores);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.usedResearchCores, in usedResearchCores);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.unlockedTechs, in unlockedTechs);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.unlockStates, in unlockStates);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.knownResourcesArray, in knownResourcesArray);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.knownRecipesArray, in knownRecipesArray);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.newlyDiscoveredRecipes, in newlyDiscoveredRecipes);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.knownResources, in knownResources);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.knownRecipes, in knownRecipes);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.tierList, in tierList);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.coreTechIndices, in coreTechIndices);
        WELVEREL_Utils.CopySimpleStructArray(ref dest.tierToTerminalNameDict, in tierToTerminalNameDict);

        // The header array is reallocated only when its length differs; otherwise each existing
        // set is refilled in place.
        if (dest.knownRecipeHeaders == null || dest.knownRecipeHeaders.Length != knownRecipeHeaders.Length)
        {
            dest.knownRecipeHeaders = new HashSet<SchematicsSubHeader>[knownRecipeHeaders.Length];
        }
        for (int i = 0; i < knownRecipeHeaders.Length; i++)
        {
            WELVEREL_Utils.CopySimpleStructArray(ref dest.knownRecipeHeaders[i], in knownRecipeHeaders[i]);
        }

        if (dest.categoryMapping == null)
        {
            dest.categoryMapping = new List<List<int>>(categoryMapping.Count);
        }
        // Extra inner lists in dest are dropped from the end and missing ones are added as null,
        // so both sides end with the same number of categories.
        while (dest.categoryMapping.Count > categoryMapping.Count)
        {
            dest.categoryMapping.RemoveAt(dest.categoryMapping.Count - 1);
        }
        for (int i = 0; i < categoryMapping.Count; i++)
        {
            if (i == dest.categoryMapping.Count)
            {
                dest.categoryMapping.Add(null);
            }
            // A List indexer cannot be passed by ref, so the inner list is copied into a local,
            // filled, and stored back.
            var destMapping = dest.categoryMapping[i];
            WELVEREL_Utils.CopySimpleStructArray(ref destMapping, categoryMapping[i]);
            dest.categoryMapping[i] = destMapping;
        }

        // The free-core bonuses are copied as well. The static efficiency multipliers are shared,
        // and the private scratch list is not copied.
        dest.freeCores = freeCores;
        dest.freeCoresMining = freeCoresMining;
        dest.freeCoresSmelting = freeCoresSmelting;
        dest.freeCoresThreshing = freeCoresThreshing;
        dest.freeCoresPowerOutput = freeCoresPowerOutput;
        dest.freeCoresAssembling = freeCoresAssembling;
    }

    /// <summary>
    /// Each machine speed multiplier becomes its upgrade value plus the free-core bonus that the
    /// last HandleEndOfFrame computed. The placed totals are then zeroed, keeping the list length,
    /// so they can be reported again this frame.
    /// </summary>
    public void ResetAtStartOfFrame()
    {
        var state = GameState.instance;
        DrillInstance.miningSpeedMultiplier = state.upgradeStates[(int)UpgradeType.MiningDrillSpeed].floatVal + freeCoresMining;
        AssemblerInstance.assemblerSpeedMultiplier = state.upgradeStates[(int)UpgradeType.AssemblerSpeed].floatVal + freeCoresAssembling;
        SmelterInstance.smelterSpeedMultiplier = state.upgradeStates[(int)UpgradeType.SmelterSpeed].floatVal + freeCoresSmelting;
        ThresherInstance.thresherSpeedMultiplier = state.upgradeStates[((int)UpgradeType.ThresherSpeed)].floatVal + freeCoresThreshing;
        PowerState.instance.powerOutputMultiplier = state.upgradeStates[((int)UpgradeType.PowerOutput)].floatVal + freeCoresPowerOutput;
        for (int typeInt = 0; typeInt < totalResearchCores.Count; typeInt++)
        {
            totalResearchCores[typeInt] = 0;
        }
    }

    /// <summary>
    /// Computed in HandleEndOfFrame and applied in the next ResetAtStartOfFrame.
    /// </summary>
    public int freeCores = 0;
    public float freeCoresMining = 0;
    public float freeCoresSmelting = 0;
    public float freeCoresThreshing = 0;
    public float freeCoresPowerOutput = 0;
    public float freeCoresAssembling = 0;
    public void HandleEndOfFrame(bool isRefresh)
    {
        freeCores = 0;

        // The loop covers every core type present in either list, and NumCoresAvailable grows the
        // used list to match.
        var a = Math.Max(totalResearchCores.Count , usedResearchCores.Count);
        
        // Clusters!
        var clusterNumberMult = GameState.instance.gameModeSettings.GetPercentageValue(EGameModeSettingType.Machines_ResearchCoresClusterEfficiency);
        for (int typeInt = 0; typeInt < a; typeInt++)
        {
            var cType = (ResearchCoreDefinition.CoreType)typeInt;
            var numCoresType = NumCoresAvailable(cType);
            if (numCoresType > 0)
            {
                ResearchCoreDefinition coreData;
                if (GameDefines.instance.TryGetCoreDefinitionForType(cType, out coreData))
                {
                    // If the cluster size is low enough, we can get extra cores "for free"
                    if (coreData.clusterSize > 0)
                    {
                        // Each type with cores left and a positive cluster size adds
                        // floor(available / clusterSize * multiplier). Example: 10 available,
                        // cluster size 4, multiplier 1 gives floor(2.5) = 2.
                        freeCores += Mathf.FloorToInt(((float)numCoresType / coreData.clusterSize) * clusterNumberMult);
                    }
                }
            }
        }

        var upgrades = GameState.instance.upgradeStates;
        // The upgrade values are treated as percentages: 4 free cores with a 50 upgrade give 4 *
        // 50 * 0.01 = 2.
        freeCoresAssembling = freeCores * upgrades[(int)UpgradeType.FreeCoresUtilizationAssembling].floatVal * 0.01f;
        freeCoresMining = freeCores * upgrades[(int)UpgradeType.FreeCoresUtilizationMining].floatVal  * 0.01f;
        freeCoresPowerOutput = freeCores * upgrades[(int)UpgradeType.FreeCoresUtilizationPowerOutput].floatVal  * 0.01f;
        freeCoresSmelting = freeCores * upgrades[(int)UpgradeType.FreeCoresUtilizationSmelting].floatVal * 0.01f;
        freeCoresThreshing = freeCores * upgrades[(int)UpgradeType.FreeCoresUtilizationThreshing].floatVal  * 0.01f;
    }

    public void TieTierToTerminalName(ResearchTier tier, string name)
    {
        // Names are stored by tier index in the list that Init resets, so ties made before Init
        // are lost.
        int tierInt = Extension_TechTree.ToIndex(tier);
        if (tierInt >= 0 && tierInt < tierToTerminalNameDict.Count)
        {
            tierToTerminalNameDict[tierInt] = name;
        }
        else
        {
            Debug.LogError($"Invalid tier num {tierInt} for tier {tier}");
        }
    }

    /// <summary>
    /// Scratch list reused by each RefreshKnownResources pass. It holds the first outputs of newly
    /// known craftable recipes for the system log message.
    /// </summary>
    private readonly List<ResourceInfo> _newlyDiscoveredResources = new List<ResourceInfo>();
}
