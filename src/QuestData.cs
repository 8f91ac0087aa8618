/*
 * A quest asset holding display data, rewards, key items, dialogue, cutscenes, databank entries,
 * music and UI highlighting, plus ordered lists of start and end conditions. Only the first
 * condition in each list is evaluated directly, and it receives the whole list so it can consult
 * the others. Display text is looked up from a hash. Repair tags in it are then expanded into
 * resource cost lists, and pattern labels are substituted.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "New Quest Data", menuName = "Quest System/Quest Data")]
public class QuestData : UniqueIdScriptableObject
{
    /// <summary>
    /// Passed through translation before formatting; the rounded power amount fills {0}.
    /// </summary>
    private const string ACCUMULATED_POWER = "{0} MJ Accumulated Power";

    [Header("Data")]
    public string title;
    public string category;
    public Sprite sprite;
    /// <summary>
    /// Not serialized, so it stays empty on a loaded asset; GetDisplayText builds the shown text
    /// from displayTextHash instead.
    /// </summary>
    [NonSerialized]
    [TextArea]
    public string displayText;
    /// <summary>
    /// Localisation key; null or empty makes GetDisplayText return an empty string.
    /// </summary>
    public string displayTextHash;
    [SerializeField]
    private List<Reward> _reward;
    public int partialAchievementInterval;
    public KeyItemData grantKeyItemOnStart;
    public KeyItemData consumeKeyItemOnEnd;
    public QuestTag questTag;

    [Header("Conditions")]
    [SerializeReference]
    [SerializeField]
    private List<ProgressionCondition> _startConditions;
    [SerializeReference]
    [SerializeField]
    private List<ProgressionCondition> _endConditions;

    [Header("Dialogue")]
    [Space(10)]
    public NarrativeEntryData startDialogue;
    public NarrativeEntryData endDialogue;
 
    [Header("Cutscene")]
    public Cutscene startCutscene;
    public Cutscene endCutscene;

    [Header("Databank")]
    public DatabankEntryData startDatabankEntry;
    public DatabankEntryData endDatabankEntry;

    [Header("Music")]
    public EventReference startMusic;
    public EventReference endMusic;

    /// <summary>
    /// An empty id marks the quest as not an achievement, because isAchievement compares it against
    /// the empty string.
    /// </summary>
    public string achievementId = "";
    [Tooltip("Whether the quest progress is shown in the UI - this only applies to quests which actually have progress")]
    public bool showQuestProgressInTheUI = true;

    [Header("UI Highlighting")]
    public QuestUIHighlight uiHighlight = new();

    [Serializable]
    public class QuestUIHighlight
    {
        public EUIHighlightType Type;
        [Tooltip("Which menu to show - top bar as well as carousel menu navigation arrows.\nOnly works if Type = Open Menu")]
        public QuestStatusAction.QuestMenus MenuToOpen = QuestStatusAction.QuestMenus.Journal;
        [Tooltip("Which resource to highlight in the Crafting menu.\nOnly works if Type = Crafting Recipe")]
        public ResourceInfo RecipeToHighlight;
        [Tooltip("Which node to highlight in the Tech Tree.\nOnly works if Type = Tech Tree Item")]
        public Unlock TechTreeToHighlight;
        [Tooltip("Which button prompt to highlight in the HUD (above the toolbar).\nPlease see the prefab \"Button Mappings\" for valid names.\nOnly works if Type = Button Prompt")]
        public string ButtonPrompt = String.Empty;
        [Tooltip("Only show the button prompt if the player is currently building any of these machines.\nIf empty the highlight will always show (as long as the button is visible).\nOnly works if Type = Button Prompt")]
        public List<BuilderInfo> ButtonPromptBuildCondition;
    }

    public enum EUIHighlightType
    {
        None,
        OpenMenu,
        CraftingRecipe,
        TechTreeItem,
        ButtonPrompt,
    }

    public List<Reward> reward => _reward;

    public bool isAchievement => achievementId != "";

    public List<ProgressionCondition> startConditions => _startConditions;


    /// <summary>
    /// The first start condition, or null when the list is empty; start evaluation goes through
    /// this one only.
    /// </summary>
    public ProgressionCondition mainStartCondition
    {
        get
        {
            if (startConditions.Count > 0)
            {
                return startConditions[0];
            }
            return null;
        }
    }

    /// <summary>
    /// Returns true as soon as any end condition is the open-menu condition type paired with the
    /// given menu. An empty list, or a menu with no paired condition type, yields false.
    /// </summary>
    public bool CaresAboutMenu(QuestStatusAction.QuestMenus menu)
    {
        foreach (var condition in endConditions) 
        {
            if (menu == QuestStatusAction.QuestMenus.Crafting && condition is OnOpenInventoryCraftingMenu)
            {
                return true;
            }
            if (menu == QuestStatusAction.QuestMenus.Journal && condition is OnOpenJournalMenu)
            {
                return true;
            }
            if (menu == QuestStatusAction.QuestMenus.Log && condition is OnOpenLogMenu)
            {
                return true;
            }
            if (menu == QuestStatusAction.QuestMenus.Research && condition is OnOpenResearchMenu)
            {
                return true;
            }
            if (menu == QuestStatusAction.QuestMenus.DataBank && condition is OnOpenDataBankMenu)
            {
                return true;
            }
            if (menu == QuestStatusAction.QuestMenus.Map && condition is OnOpenMapMenu)
            {
                return true;
            }
        }

        return false;
    }

    public List<ProgressionCondition> endConditions => _endConditions;

    public ProgressionCondition mainEndCondition
    {
        get
        {
            if (endConditions.Count > 0)
            {
                return endConditions[0];
            }
            return null;
        }
    }

    /// <summary>
    /// Both condition lists must be non-null, since each is enumerated directly.
    /// </summary>
    public void Init()
    {
        foreach (ProgressionCondition c in startConditions)
        {
            c.Init();
        }
        
        foreach (ProgressionCondition c in endConditions)
        {
            c.Init();
        }
    }

    /// <summary>
    /// False when there is no start condition. Otherwise the main condition decides, given the full
    /// list so it can take the others into account.
    /// </summary>
    public bool EvaluateStartCondition()
    {
        return mainStartCondition != null && mainStartCondition.Evaluate(startConditions);
    }

    public bool EvaluateEndCondition()
    {
        return mainEndCondition != null && mainEndCondition.Evaluate(endConditions);
    }

    /// <summary>
    /// The UI toggle overrides everything. Otherwise the main end condition's own setting decides,
    /// and no end condition means no bar.
    /// </summary>
    public bool ShowProgressBar()
    {
        if (!showQuestProgressInTheUI)
        {
            return false;
        }

        return mainEndCondition != null && mainEndCondition.showProgressBar;
    }

    public float EvaluateProgress()
    {
        if (mainEndCondition != null)
        {
            return mainEndCondition.Progress(endConditions);
        }
        return 0;
    }

    /// <summary>
    /// The defaults of 0 and 1 keep an amount-over-target display defined when there is no end
    /// condition; otherwise both values come from the main end condition.
    /// </summary>
    public void EvaluateProgressFraction(out int amount, out int target)
    {
        amount = 0;
        target = 1;

        if (mainEndCondition != null)
        {
            amount = mainEndCondition.ProgressAmount(endConditions);
            target = mainEndCondition.progressMax;
        }
    }

    public override string ToString()
    {
        return base.ToString() + " title: " + title + ", display name: " + displayText + ", uniqueID: " + uniqueId.ToString();
    }

    public string GetDisplayText()
    {
        if (string.IsNullOrEmpty(displayTextHash))
        {
            return "";
        }

        // Get text associated with hash
        string translatedString = LocsUtility.TranslateStringFromHash(displayTextHash);

        // If string has a production terminal upgrade in the text then we need to replace the name with the material requirements to pass the upgrade
		translatedString = ReplaceProductionTerminalUpgradeCosts(translatedString);

        // Injects text label (if present - e. g. [Pattern_1]) with corresponding PatternToken from list in the "GameDefines" asset.
        translatedString = GameDefines.instance.patternsList.Replace(translatedString);

        return translatedString;
    }

	/// <summary>
	/// Matches a tag such as &lt;repair: North Gate&gt;; group 1 captures everything after the
	/// colon and spaces up to the closing bracket, here North Gate.
	/// </summary>
	private static readonly Regex REGEX_PT_COST = new Regex(@"<repair:\s*([^>]+)>");

	const int REGEX_GROUP_NAME = 1;

    /// <summary>
    /// Builds one line per required resource, plus an optional accumulated power line, from the
    /// configuration named by the first matched tag. Replace then substitutes that text for each
    /// match of the pattern.
    /// </summary>
    private static string ReplaceProductionTerminalUpgradeCosts(string translatedString)
    {
		// A plain substring check skips the regex for text without a repair tag.
		if (!translatedString.Contains("<repair"))
			return translatedString;

		Match match = REGEX_PT_COST.Match(translatedString);

		if (!match.Success)
			return translatedString;	// Not found - return original string

		// An unknown name is logged, and the text is returned unchanged with the tag still in it.
		if (!GameDefines.instance.TryGetGatedDoorConfigurationByName(match.Groups[REGEX_GROUP_NAME].Value, out var config))
		{
			Debug.LogError("Couldn't find config file for: " + match.Groups[REGEX_GROUP_NAME].Value);
			return translatedString;
		}

		// SetResourceRequirements fills this buffer of seven entries; the loop below reads the
		// first reqTypes.Length of them.
		var rt = new ProductionTerminalDefinition.ResourceRequirementData[7];
		float storedPowerInMJ = config.energyReqInMJ;
		Inventory inventory = default;

		// When the config opts into the game-setting cost multiplier, the power and resource
		// quantity setting types are passed; otherwise None is passed. The call fills rt and can
		// rewrite storedPowerInMJ through ref.
		RepairableElevatorInstance.SetResourceRequirements(
			ref rt,
			ref storedPowerInMJ,
			ref inventory,
			config,
			true,
			config.useGameSettingCostMultiplier ? EGameModeSettingType.PowerQuantity : EGameModeSettingType.None,
			config.useGameSettingCostMultiplier ? EGameModeSettingType.ResourceQuantity : EGameModeSettingType.None
		);

		string appendString = string.Empty;

        for (int i = 0; i < config.reqTypes.Length; ++i)
        {
            ResourceInfo resource = rt[i].resType;
            int requiredAmount = rt[i].quantity;

            string displayName = LocsUtility.TranslateString(resource.displayName);

            // Each line reads like "5 Copper <sprite="name" index=0>", using the translated
            // display name and the resource's sprite name.
            appendString += $"{requiredAmount} {displayName} <sprite=\"{resource.rawSprite.name}\" index=0>\n";
        }

		if (storedPowerInMJ > 0)
        {
            // Divides by 1000 and rounds: 2600 gives 3.
            float storedPowerAmount = Mathf.Round(storedPowerInMJ / 1000);
			appendString += string.Format(LocsUtility.TranslateString(ACCUMULATED_POWER), storedPowerAmount) + " <rsc: Accumulator>";
        }

		// Removes the newline left after the last resource line when no power line follows.
		appendString = appendString.TrimEnd('\n');

		translatedString = REGEX_PT_COST.Replace(translatedString, appendString);

		return translatedString;
    }
}
