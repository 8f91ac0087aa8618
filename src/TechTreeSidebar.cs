/*
 * Fills a single tech-tree sidebar panel from one Unlock each time SetUnlock is called, and hides
 * the whole panel when given null. It first works out three flags: hidden, visible and blocked.
 * Those flags, together with the unlock's live state record, decide the scan and active
 * indicators, the icon, the list of unlocked items, the name and description, and the core, power
 * and dependency widgets. The recipes to show are collected into a reused list, and
 * DoesRecipeExists checks each new recipe against the entries already collected, so a repeated
 * recipe is listed once. The collected recipes, then the upgrades, are laid into a fixed pool of
 * sidebar rows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TechTreeSidebar : MonoBehaviour
{
    [Tooltip("Main canvas group for the entire panel to be shown when selecting any Unlock in the tech tree")]
    [SerializeField] CanvasGroup _myCanvasGroup;

    [Header("Unlock Item")]
    [Tooltip("Shows the Unlock's name when reveleaed, otherwise an \"unknown\" label")]
    [SerializeField] private TextMeshProUGUI unlockName;
    [Tooltip("If not blocked, shows the Unlock's required tier")]
    [SerializeField] private TextMeshProUGUI unlockStatus;

    [Space(10)]
    [Tooltip("Shows the Unlock's description when reveleaed, otherwise an \"unknown\" label")]
    [SerializeField] private TextMeshProUGUI unlockDescription;

    [Space(10)]
    [Tooltip(
        "Shows the Unlock's icon when reveleaed, \"Glitched Sprite\" when completely hidden, or \"Normal Sprite\" if the Unlock doesn't have a custom icon"
    )] [SerializeField] private Image unlockImage;
    [Tooltip("Sprite to use when the Unlock is completely hidden")]
    [SerializeField] private Sprite glitchedSprite;
    [Tooltip("Sprite to use when the Unlock is visible but doesn't have a custom icon")]
    [SerializeField] private Sprite normalSprite;

    [Tooltip(
        "A list of all the technologies getting unlocked")] [SerializeField] List<UnlockSidebarInfo> instancedUnlockList = new List<UnlockSidebarInfo>();
    [Header("Requirements")]
    [Tooltip("Show how many cores this unlock needs.\n If it does NOT require any cores, its parent will get deactivated")]
    [SerializeField] CoreNeedCard unlockCoreReq;
    [Tooltip("Show how much power this Unlock requires if applicable.\nIf it does NOT require any power, its parent will get deactivated")]
    [SerializeField] TextMeshProUGUI powerRequired;

    [Tooltip("Show any dependencies for this unlock, or turn the game object off")]
    [SerializeField] TextMeshProUGUI dependenciesText;

    [Header("Active State")]
    [Tooltip("Shown when the Unlock is currently Active")]
    [SerializeField] GameObject showWhenActive;
    [Tooltip("Shown when the Unlock is Inactive")]
    [SerializeField] GameObject showWhenInactive;
    [Tooltip("Shown when the Unlock requires more scans.\nUpdating both its text and toggles the game object on or off.")]
    [SerializeField] TextMeshProUGUI showWhenNeedsScanning;

    [Header("Dependencies")]
    [Tooltip("Will show the Unlocks title unless the Unlock is blocked, in which case will show an empty string")]
    [SerializeField] TextMeshProUGUI unlockTitle;
    [Tooltip("Shown if the Unlock has more dependencies than the number of Instanced Unlock List items below")]
    [SerializeField] TextMeshProUGUI moreUnlocksText;

    private const string LOC_SCANS_STATUS = "[ SCANNED: {0}/{1} ]";
    private const string LOC_UNLOCKS_TITLE = "Unlocks:";
    private const string LOC_UKNOWN_NODE = "[ UNKNOWN ]";
    private const string LOC_DEPENDENCY = "Dependency: {0}";

    public Unlock CurrentUnlock { get; private set; }
    public TextMeshProUGUI ScansNeededLabel => showWhenNeedsScanning;
    /// <summary>
    /// Cleared at the start of every SetUnlock and filled during it; DoesRecipeExists reads this
    /// list while it is still being filled, so a recipe is only compared with the ones added before
    /// it.
    /// </summary>
    private List<SchematicsRecipeData> _reusedListForUnlockedResources = new List<SchematicsRecipeData>();
    public void SetUnlock(Unlock unlock) {
        CurrentUnlock = unlock;
        // A null unlock hides the panel and returns early, so every widget keeps whatever it
        // showed for the previous unlock.
        if (null == unlock) {
            _myCanvasGroup.ToggleEverything(false);
            return;
        }
        _myCanvasGroup.ToggleEverything(true);

        // Hidden and visible are exact opposites, and a core tech always counts as visible even
        // when it has not been discovered.
        bool unlockIsHidden = !unlock.discovered && !unlock.isCoreTech;
        bool unlockIsVisible = unlock.discovered || unlock.isCoreTech;
        // Being blocked suppresses the scan indicator below, even when scans are still
        // outstanding.
        bool unlockIsBlocked = TechTreeState.instance.HasInactiveDependencies(unlock);
        // Taken by reference, so the reads below see the live state record instead of a copy of
        // it.
        ref TechTreeState.UnlockState unlockState = ref unlock.GetUnlockState();
        // A non-visible unlock gets an empty list, so the upgrade count is zero and no upgrade
        // rows are filled.
        List<UpgradeInfo> unlockedUpgradesCopy = unlockIsVisible ? unlock.unlockedUpgrades : new List<UpgradeInfo>();
        _reusedListForUnlockedResources.Clear();
        if (unlockIsVisible) {
            for (int i = 0; i < unlock.unlockedRecipes.Count; i++) {
                // Uncraftable recipes and recipes with no outputs are skipped; the output-length
                // check runs before DoesRecipeExists, which reads outputTypes[0].
                if (unlock.unlockedRecipes[i].craftingMethod != CraftingMethod.Uncraftable && unlock.unlockedRecipes[i].outputTypes.Length > 0 && !DoesRecipeExists(unlockState.unlockedRecipes[i])) {
                    _reusedListForUnlockedResources.Add(unlockState.unlockedRecipes[i]);
                }
            }
            
        }
        int totalRecipesUnlocked = _reusedListForUnlockedResources.Count;
        int totalUpgradesUnlocked = unlockedUpgradesCopy.Count;
        int instancedUnlockListCount = instancedUnlockList.Count;
        bool isActive = unlockState.isActive;
        // Example: not blocked, scansCompleted 1 and scansRequired 3 gives the label "[ SCANNED:
        // 1/3 ]", and both the active and the inactive objects are hidden.
        bool isScanRequired = !unlockIsBlocked && unlockState.scansCompleted < unlockState.scansRequired;

        //"Scans"
        if (isScanRequired) {
            showWhenNeedsScanning.SetLocFormatString(LOC_SCANS_STATUS, unlockState.scansCompleted, unlockState.scansRequired);
        }
        // Exactly one of the three state objects is shown: active, inactive, or needs-scanning.
        showWhenActive.SetActive(isActive && !isScanRequired);
        showWhenInactive.SetActive(!isActive && !isScanRequired);
        showWhenNeedsScanning.gameObject.SetActive(isScanRequired);

        //Unlock Icon
        unlockImage.sprite =
            unlockIsHidden
            ? glitchedSprite
            : unlock.sprite != null
                ? unlock.sprite
                : normalSprite;

        //Unlock Title
        unlockTitle.SetLocFormatString(
            unlockIsVisible
                ? LOC_UNLOCKS_TITLE
                : ""
        );

        //Unlock List
        for (int i = 0; i < instancedUnlockListCount; i++) {
            // Row i shows recipe i while i is below the recipe count, and after that upgrade i
            // minus the recipe count; with 2 recipes, 3 upgrades and 4 rows, rows 2 and 3 show
            // upgrades 0 and 1, and the third upgrade gets no row.
            UnlockSidebarInfo sidebarInfo = instancedUnlockList[i];
            bool sidebarInfoSet = false;

            if (unlockIsVisible) {
                if (i < totalRecipesUnlocked) {
                    sidebarInfo.Set(_reusedListForUnlockedResources[i]);
                    sidebarInfoSet = true;
                }
                else if (i - totalRecipesUnlocked < totalUpgradesUnlocked) {
                    sidebarInfo.Set(unlockedUpgradesCopy[i - totalRecipesUnlocked]);
                    sidebarInfoSet = true;
                }
            }

            if (unlockIsVisible && i < totalRecipesUnlocked) {
                sidebarInfo.Set(_reusedListForUnlockedResources[i]);
                sidebarInfoSet = true;
            }

            // Rows left without an item are switched off, so stale entries from a previous unlock
            // are not shown.
            sidebarInfo.gameObject.ToggleActive(sidebarInfoSet);
        }
        // Only recipes are counted against the row pool here; for example, 7 recipes and 5 rows
        // give " +2 more", while upgrades do not change the number.
        int difference = totalRecipesUnlocked - instancedUnlockListCount;

        if (difference > 0) {
            moreUnlocksText.SetLocFormatString(" +{0} more", difference);
        }
        else {
            moreUnlocksText.text = "";
        }

        // For a hidden unlock the name, status and description are reset, and the core,
        // dependency and power widgets are turned off.
        if (unlockIsHidden) {
            // A hidden unlock gets the unknown label in place of both its name and its
            // description.
            unlockName.SetLocFormatString(LOC_UKNOWN_NODE);
            unlockStatus.SetTextIfChanged("");
            unlockDescription.SetLocFormatString(LOC_UKNOWN_NODE);
            unlockCoreReq.transform.parent.gameObject.SetActive(false);
            dependenciesText.gameObject.SetActive(false);
            powerRequired.transform.parent.gameObject.SetActive(false);

        }
        else {
            // The translated name is prefixed with a rich-text line-indent tag and a ">"
            // character.
            unlockName.SetTextIfChanged("<line-indent=-10>>" + LocsUtility.TranslateStringFromHash(unlock.displayNameHash));
            // The description's format string is filled with the unlock's dynamic value text.
            unlockDescription.SetLocFormatStringFromHash(unlock.descriptionHash, unlock.GetDynamicValueText());
            unlockStatus.SetLocFormatString("{0}", unlock.requiredTier);

            // Only the first entry of the core requirements is shown.
            Unlock.RequiredCores coreRequirement = unlock.coresNeeded.First();

            //Core Requirements
            bool requiresCoreForUnlock = coreRequirement.TotalCost > 0;
            // The card is updated only for a positive cost; otherwise its parent is hidden, so old
            // numbers never show.
            if (requiresCoreForUnlock) {
                unlockCoreReq.SetXAmount(coreRequirement.type, coreRequirement.TotalCost);
            }

            //Core requirement visibility toggle
            unlockCoreReq.transform.parent.gameObject.SetActive(requiresCoreForUnlock);


            // Builds one "Dependency: name" line for each non-null entry in the unlock's
            // dependency list, and Trim drops the trailing newline.
            if (unlockIsBlocked) {
                List<Unlock> blockers = unlock.dependencies;
                string locDependency = LocsUtility.TranslateString(LOC_DEPENDENCY);
                string outputDependencies = "";
                foreach (var dependency in blockers) {
                    if (dependency != null) {
                        outputDependencies += string.Format(locDependency, LocsUtility.TranslateStringFromHash(dependency.displayNameHash)) + '\n';
                    }
                }
                dependenciesText.SetTextIfChanged(outputDependencies.Trim());
            }
            // When the unlock is not blocked, the text keeps its old content but its object is
            // turned off.
            dependenciesText.gameObject.SetActive(unlockIsBlocked);


            //Power Requirements
            int powerCost = unlock.GetActivationEnergy();
            // The "n0" format adds group separators with no decimals, so 12500 becomes "12,500 kJ"
            // in an English culture, with the unit passed through translation.
            if (powerCost > 0) {
                powerRequired.text = string.Format("{0:n0} {1}", powerCost, LocsUtility.TranslateString("kJ"));
            }
            powerRequired.transform.parent.gameObject.SetActive(powerCost > 0);
        }
    }

    /// <summary>
    /// Two recipes count as the same when their first output ids match and their ingredient ids
    /// match one by one in the same order; the same ingredients in a different order count as a
    /// different recipe, and the check returns on the first match.
    /// </summary>
    private bool DoesRecipeExists(SchematicsRecipeData schematicsRecipeData) {
        for (int i = 0; i < _reusedListForUnlockedResources.Count; i++) {
            if (_reusedListForUnlockedResources[i].outputTypes[0].uniqueId == schematicsRecipeData.outputTypes[0].uniqueId &&
                _reusedListForUnlockedResources[i].ingTypes.Length == schematicsRecipeData.ingTypes.Length) {
                bool isTheSame = true;
                for (int j = 0; j < _reusedListForUnlockedResources[i].ingTypes.Length; j++) {
                    if (_reusedListForUnlockedResources[i].ingTypes[j].uniqueId != schematicsRecipeData.ingTypes[j].uniqueId) {
                        isTheSame = false;
                        break;
                    }
                }
                if (isTheSame) {
                    return true;
                }
            }
        }
        return false;
    }
}
