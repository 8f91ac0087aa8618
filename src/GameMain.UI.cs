/// <summary>
/// Builds translated system-message text for scan progress, tech changes, quests, new recipes and
/// discovered frequencies, and drives three UI panels: a frequency-select view, a row of machine
/// icons for a recipe, and a scrolling list of overridden game-mode settings. Each message subclass
/// reports a type and an ID, and its ToString rebuilds the inherited message field from the wrapped
/// object's current state before calling the base ToString. OmniseekerUI needs SetMinMax before
/// SetTargetFreq, because the visible window wraps around using maxFreqValue and freqStep, and it
/// fills the window with pooled OtherKnownResourceCard instances. OverriddenGameModeSettingsUI
/// builds its rows once FlowManager finishes transitioning, and keeps a controller scroll prompt in
/// step with the list height and the active controller.
/// </summary>
public class ScannedItemSystemMessage : SystemMessageInfo
{
    public override SystemMessageInfo.MessageType type
    {
        get
        {
            return SystemMessageInfo.MessageType.Scanned;
        }
    }

    /// <summary>
    /// Taken from the wrapped unlock, so messages about the same unlock report the same ID.
    /// </summary>
    public override int ID
    {
        get
        {
            return this.unlock.uniqueId;
        }
    }

    public ScannedItemSystemMessage(Unlock unlock, string senderDisplayName = "")
    {
        this.unlock = unlock;
        this.senderDisplayName = senderDisplayName;
    }

    /// <summary>
    /// Chooses one of three wordings: a fully scanned unlock gets the completion text even when a
    /// sender is set; otherwise the fragment count is shown with or without the sender's name. With
    /// curScanCount 2 and numScansNeeded 5 the count reads "2/5". The counts are read at call time,
    /// so calling again after another scan gives the new numbers.
    /// </summary>
    public override string ToString()
    {
        if(this.unlock.IsFullyScanned())
        {
            this.message = string.Format(LocsUtility.TranslateString("Scans Complete! <color={0}>{1}</color> {2} Tech now available in the Tech Tree.", null), this.GetTextHighlightColor(), LocsUtility.TranslateStringFromHash(this.unlock.displayNameHash, null, null), WELVEREL_Utils.Inline(this.unlock.sprite));
        } else if(string.IsNullOrEmpty(this.senderDisplayName))
        {
            this.message = string.Format(LocsUtility.TranslateString("Scanned <color={0}>{1}/{2} {3}</color> {4} Fragments", null), this.GetTextHighlightColor(), this.unlock.curScanCount, this.unlock.numScansNeeded, LocsUtility.TranslateStringFromHash(this.unlock.displayNameHash, null, null), WELVEREL_Utils.Inline(this.unlock.sprite));
        } else
        {
            this.message = string.Format(LocsUtility.TranslateString("{0} scanned <color={1}>{2}/{3} {4}</color> {5} Fragments", null), this.senderDisplayName, this.GetTextHighlightColor(), this.unlock.curScanCount, this.unlock.numScansNeeded, LocsUtility.TranslateStringFromHash(this.unlock.displayNameHash, null, null), WELVEREL_Utils.Inline(this.unlock.sprite));
        }

        // Runs only after message has been assigned, so the base implementation sees the text
        // built above.
        return base.ToString();
    }

    /// <summary>
    /// Read by ID and by each ToString call, so it has to be set before either is used.
    /// </summary>
    public Unlock unlock;
}

public class TechActivatedSystemMessage : SystemMessageInfo
{
    public override SystemMessageInfo.MessageType type
    {
        get
        {
            return SystemMessageInfo.MessageType.TechActivated;
        }
    }

    public override int ID
    {
        get
        {
            return this.unlock.uniqueId;
        }
    }

    public TechActivatedSystemMessage(Unlock unlock, string senderDisplayName = "")
    {
        this.unlock = unlock;
        this.senderDisplayName = senderDisplayName;
    }

    /// <summary>
    /// The wording comes from unlock.isActive at call time. The sender variant puts the name at
    /// {0}, which moves every other placeholder up by one index.
    /// </summary>
    public override string ToString()
    {
        string loc;

        if(!string.IsNullOrEmpty(this.senderDisplayName))
        {
            loc = "{0} activated tech: <color={1}>{2}</color> {3}";

            if(!this.unlock.isActive)
            {
                loc = "{0} deactivated tech: <color={1}>{2}</color> {3}";
            }

            // If the translated string asks for more placeholders than are supplied, string.Format
            // throws; the catch logs the exception, the key and its translation, and leaves
            // message as it was.
            try
            {
                this.message = string.Format(LocsUtility.TranslateString(loc, null), this.senderDisplayName, this.GetTextHighlightColor(), LocsUtility.TranslateStringFromHash(this.unlock.displayNameHash, null, null), WELVEREL_Utils.Inline(this.unlock.sprite));
            } catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex, null);
                UnityEngine.Debug.LogError("Error processing format string: '" + loc + "'=>'" + LocsUtility.TranslateString(loc, null) + "'", null);
            }
        } else
        {
            loc = "Activated tech: <color={0}>{1}</color> {2}";

            if(!this.unlock.isActive)
            {
                loc = "Deactivated tech: <color={0}>{1}</color> {2}";
            }

            // Same recovery as the sender branch: on a format failure message keeps its earlier
            // value.
            try
            {
                this.message = string.Format(LocsUtility.TranslateString(loc, null), this.GetTextHighlightColor(), LocsUtility.TranslateStringFromHash(this.unlock.displayNameHash, null, null), WELVEREL_Utils.Inline(this.unlock.sprite));
            } catch(System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex, null);
                UnityEngine.Debug.LogError("Error processing format string: '" + loc + "'=>'" + LocsUtility.TranslateString(loc, null) + "'", null);
            }
        }

        return base.ToString();
    }

    public Unlock unlock;
}

public class QuestSystemMessage : SystemMessageInfo
{
    public override SystemMessageInfo.MessageType type
    {
        get
        {
            return SystemMessageInfo.MessageType.Quest;
        }
    }

    public override int ID
    {
        get
        {
            return this.quest.uniqueId;
        }
    }

    public QuestSystemMessage(QuestData quest, string senderDisplayName = "", bool startingQuest = false)
    {
        this.quest = quest;
        this.senderDisplayName = senderDisplayName;
        this.startingQuest = startingQuest;
    }

    /// <summary>
    /// With a sender the title always uses the highlight colour; without one, quests whose tag has
    /// priority set use the urgent colour. The title goes through TranslateString directly rather
    /// than a hash lookup.
    /// </summary>
    public override string ToString()
    {
        if(!string.IsNullOrEmpty(this.senderDisplayName))
        {
            string str1 = "{0} started: <color={1}>{2}</color>";

            if(!this.startingQuest)
            {
                str1 = "{0} completed: <color={1}>{2}</color>";
            }

            this.message = string.Format(LocsUtility.TranslateString(str1, null), this.senderDisplayName, this.GetTextHighlightColor(), LocsUtility.TranslateString(this.quest.title, null));
        } else
        {
            string str1 = "New task: <color={0}>{1}</color>";

            if(!this.startingQuest)
            {
                str1 = "Task complete: <color={0}>{1}</color>";
            }

            this.message = string.Format(LocsUtility.TranslateString(str1, null), (!this.quest.questTag.priority ? this.GetTextHighlightColor() : this.GetTextUrgentColor()), LocsUtility.TranslateString(this.quest.title, null));
        }

        return base.ToString();
    }

    public QuestData quest;

    /// <summary>
    /// False selects the completed wording, true the started wording.
    /// </summary>
    public bool startingQuest;
}

/// <summary>
/// Announces a new recipe; Update turns the single-resource wording into the "and others" wording.
/// </summary>
public class ResourcesAvaibleSystemMessage : SystemMessageInfo
{
    public override SystemMessageInfo.MessageType type
    {
        get
        {
            return SystemMessageInfo.MessageType.ResourceAvailable;
        }
    }

    public override int ID
    {
        get
        {
            // Every instance returns this same constant, unlike the other messages, which take
            // their ID from the wrapped object.
            return 999;
        }
    }

    public ResourcesAvaibleSystemMessage (ResourceInfo mainResource, bool othersPresent)
    {
        this.mainResource = mainResource;
        this.othersPresent = othersPresent;
    }

    public override string ToString()
    {
        string str = "New recipe for <color={0}>[{1}]</color> {2} and others now available in the Schematics Menu";

        if(!this.othersPresent)
        {
            str = "New recipe for <color={0}>[{1}]</color> {2} now available in the Schematics Menu";
        }

        str = LocsUtility.TranslateString(str, null);
        this.message = string.Format(str, this.GetTextHighlightColor(), LocsUtility.TranslateString(this.mainResource.displayName, null), WELVEREL_Utils.Inline(this.mainResource.sprite));

        return base.ToString();
    }

    /// <summary>
    /// Ignores the other message and only sets othersPresent; once set it is never cleared, so
    /// later ToString calls use the "and others" text.
    /// </summary>
    public override void Update(SystemMessageInfo other)
    {
        if(!this.othersPresent)
        {
            this.othersPresent = true;
        }
    }

    public ResourceInfo mainResource;

    public bool othersPresent;
}

public class FrequencyDiscoveredSystemMessage : SystemMessageInfo
{
    public override SystemMessageInfo.MessageType type
    {
        get
        {
            return SystemMessageInfo.MessageType.FrequencyDiscovered;
        }
    }

    public override int ID
    {
        get
        {
            // The discovered frequency doubles as the ID.
            return this.seekInfo.frequency;
        }
    }

    public FrequencyDiscoveredSystemMessage(PlayerOmniseeker.SeekInfo seekInfo)
    {
        this.seekInfo = seekInfo;
    }

    /// <summary>
    /// A non-negative associatedResId names a resource, whose sprite and display name are used; a
    /// negative one falls back to the seek entry's own sprite and the label "Fragments". A
    /// frequency of 300 shows as "300 MHz" followed by that label.
    /// </summary>
    public override string ToString()
    {
        UnityEngine.Sprite sprite = (UnityEngine.Sprite) null;
        string str2 = "";

        if (this.seekInfo.associatedResId >= 0)
        {
            ResourceInfo resInfoFromId = SaveState.GetResInfoFromId(this.seekInfo.associatedResId);
            sprite = resInfoFromId.sprite;
            str2 = resInfoFromId.displayName;
        } else
        {
            sprite = this.seekInfo.sprite;
            str2 = "Fragments";
        }

        this.message = string.Format(LocsUtility.TranslateString("New frequency discovered: <color={0}>{1} MHz {2}</color> {3}", null), this.GetTextHighlightColor(), this.seekInfo.frequency, LocsUtility.TranslateString(str2, null), WELVEREL_Utils.Inline(sprite));

        return base.ToString();
    }

    public PlayerOmniseeker.SeekInfo seekInfo;
}

/// <summary>
/// Shows a window of frequencies centred on the target, numberOfSubdivisions steps wide on each
/// side, with the target's icon and cards for other discovered frequencies inside the window.
/// </summary>
public class OmniseekerUI : UnityEngine.MonoBehaviour
{
    private void Start()
    {
        UIManager.instance.RegisterNonMenuCanvas(this.myCanvas, this.topLevelRect, false);
        UIManager.instance.omniseekerUI = this;
        // The pool is created here, so RefreshResourceIndicators, and the SetTargetFreq and
        // SetFrequenceSelectMode(true) calls that reach it, must not run before Start.
        this.otherKnownResourcesPool = new CardUIPool<OtherKnownResourceCard, PlayerOmniseeker.SeekInfo>(this.otherKnownResourcePrefab, this.otherKnownResourcesContainer);
    }

    /// <summary>
    /// Guarded by isOpen so a repeated Open or Close does not toggle the canvas group again.
    /// </summary>
    public void Open()
    {
        if(!this.isOpen)
        {
            WELVEREL_Utils.ToggleAlpha(this.menu, true);
            this.isOpen = true;
        }
    }

    public void Close()
    {
        if(this.isOpen)
        {
            WELVEREL_Utils.ToggleAlpha(this.menu, false);
            this.isOpen = false;
        }
    }

    /// <summary>
    /// Only acts when the mode changes. Each switch swaps the select and signal-strength groups and
    /// resets the shown strength to 0, and the indicators are rebuilt only when entering select
    /// mode.
    /// </summary>
    public void SetFrequenceSelectMode(bool isEnabled)
    {
        if(this._frequencySelectMode != isEnabled)
        {
            this._frequencySelectMode = isEnabled;
            WELVEREL_Utils.ToggleAlpha(this.frequencySelectCG, isEnabled);
            WELVEREL_Utils.ToggleAlpha(this.signalStrenthCG, !isEnabled);
            this.SetSignalStrength(0);

            if(isEnabled)
            {
                this.RefreshResourceIndicators();
            }
        }
    }

    /// <summary>
    /// Clears all cards, then walks the discovered frequencies. Any entry whose frequency differs
    /// from the target gets a card if it lies inside the window. Whether the target is known
    /// decides which of the unknown and target groups is shown.
    /// </summary>
    private void RefreshResourceIndicators()
    {
        // Records the first match only, so a later entry for the same target frequency does not
        // replace the sprite.
        bool flag = false;
        GameDefines instance = GameDefines.instance;

        this.otherKnownResourcesPool.HardClearCards();

        foreach(int frequency in GameState.instance.omniseekerDiscoveredFrequencies)
        {
            PlayerOmniseeker.SeekInfo seekInfo;

            // Frequencies with no entry in GameDefines are skipped entirely.
            if(instance.GetFrequencyInfo(frequency, out seekInfo))
            {
                int num = seekInfo.associatedResId;

                if (num == -1)
                {
                    // An entry with no resource is matched on its own frequency, while a resource
                    // entry is matched on the resource's frequency.
                    if (seekInfo.frequency == this.targetFrequency && !flag)
                    {
                        flag = true;
                        this.targetResource.sprite = seekInfo.sprite;
                    }
                } else
                {
                    ResourceInfo resInfoFromId = SaveState.GetResInfoFromId(num);

                    if (resInfoFromId.frequency == this.targetFrequency && !flag)
                    {
                        flag = true;
                        this.targetResource.sprite = resInfoFromId.sprite;
                    }
                }

                if (seekInfo.frequency != this.targetFrequency)
                {
                    this.PlaceOtherKnownResource(seekInfo);
                }
            }
        }

        WELVEREL_Utils.ToggleAlpha(this.unknownResourceCG, !flag);
        WELVEREL_Utils.ToggleAlpha(this.targetResourceCG, flag);
    }

    /// <summary>
    /// Puts x on the same number line as the window before placing the card. When the window wraps
    /// (lower above upper), the lower bound and any frequency at or above it are moved down by one
    /// period. With min 0, max 990 and step 10 the period is 1000: a window 950..10 becomes
    /// -50..10, and 970 becomes -30, inside it.
    /// </summary>
    private void PlaceOtherKnownResource(PlayerOmniseeker.SeekInfo seekInfo)
    {
        int x1 = this.currentLowerBound;
        int x2 = this.currentUpperBound;
        int x = seekInfo.frequency;

        if(this.currentLowerBound > this.currentUpperBound)
        {
            x1 -= this.maxFreqValue + this.freqStep;

            if(x >= this.currentLowerBound)
            {
                x -= this.maxFreqValue + this.freqStep;
            }
        } else if(this.currentUpperBound < this.currentLowerBound)
        {
            x2 += this.maxFreqValue + this.freqStep;

            if(x < this.currentUpperBound)
            {
                x += this.maxFreqValue;
            }
        }

        // Frequencies outside the window get no card; inside ones are placed by Remap across 0 to
        // the container width.
        if(x >= x1 && x <= x2)
        {
            OtherKnownResourceCard card = this.otherKnownResourcesPool.MakeNewCard(seekInfo, null);

            card.SetPosition(WELVEREL_Utils.Remap(x, x1, x2, 0.0f, this.otherKnownResourcesContainer.rect.width));
        }
    }

    /// <summary>
    /// Must run before SetTargetFreq, which wraps with these values; until then they are 0.
    /// </summary>
    public void SetMinMax(int minFreq, int maxFreq, int step)
    {
        this.minFreqValue = minFreq;
        this.maxFreqValue = maxFreq;
        this.freqStep = step;
    }

    /// <summary>
    /// The window extends numberOfSubdivisions * freqStep on each side of the target, and each end
    /// wraps by one period (maxFreqValue + freqStep) when it leaves the range. Indicators are
    /// rebuilt even when select mode is off.
    /// </summary>
    public void SetTargetFreq(int targetFrequency)
    {
        WELVEREL_Utils.SetLocFormatString(this.targetFreq, "{0} MHz", targetFrequency);
        this.targetFrequency = targetFrequency;
        // With target 20, three subdivisions, step 10, min 0 and max 990: 20 - 30 = -10 is below
        // 0, so it becomes -10 + 1000 = 990.
        int x1 = targetFrequency - this.numberOfSubdivisions * this.freqStep;

        if(x1 < this.minFreqValue)
        {
            x1 += this.maxFreqValue + this.freqStep;
        }

        int x2 = targetFrequency + this.numberOfSubdivisions * this.freqStep;

        // With target 980 under the same settings, 980 + 30 = 1010 exceeds 990, so it becomes 1010
        // - 1000 = 10.
        if(x2 > this.maxFreqValue)
        {
            x2 -= this.maxFreqValue + this.freqStep;
        }

        this.currentLowerBound = x1;
        this.currentUpperBound = x2;
        WELVEREL_Utils.SetLocFormatString(this.lowerBound, "{0} MHz", this.currentLowerBound);
        WELVEREL_Utils.SetLocFormatString(this.upperBound, "{0} MHz", this.currentUpperBound);
        this.RefreshResourceIndicators();
    }

    internal void SetSignalStrength(int strength)
    {
        WELVEREL_Utils.SetLocFormatString(this.signalStrength, "{0}", strength);
    }

    public bool frequencySelectMode
    {
        get
        {
            return this._frequencySelectMode;
        }
    }

    [UnityEngine.SerializeField]
    private UnityEngine.Canvas myCanvas;

    [UnityEngine.SerializeField]
    private UnityEngine.RectTransform topLevelRect;

    [UnityEngine.SerializeField]
    private UnityEngine.CanvasGroup menu;

    [UnityEngine.SerializeField]
    private UnityEngine.CanvasGroup frequencySelectCG;

    [UnityEngine.SerializeField]
    private UnityEngine.CanvasGroup signalStrenthCG;

    [UnityEngine.Space(10f)]
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI lowerBound;

    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI targetFreq;

    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI upperBound;

    [UnityEngine.Space(10f)]
    [UnityEngine.SerializeField]
    private UnityEngine.CanvasGroup unknownResourceCG;

    [UnityEngine.SerializeField]
    private UnityEngine.CanvasGroup targetResourceCG;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image targetResource;

    [UnityEngine.Space(10f)]
    [UnityEngine.SerializeField]
    private OtherKnownResourceCard otherKnownResourcePrefab;

    [UnityEngine.SerializeField]
    private UnityEngine.RectTransform otherKnownResourcesContainer;

    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI signalStrength;

    private bool isOpen;

    /// <summary>
    /// Steps shown on each side of the target; it sets both the window width and the bound labels.
    /// </summary>
    [UnityEngine.SerializeField]
    private int numberOfSubdivisions = 3;

    private bool _frequencySelectMode;

    private int targetFrequency;

    private int minFreqValue;

    private int maxFreqValue;

    private int freqStep;

    private int currentLowerBound;

    private int currentUpperBound;

    private CardUIPool<OtherKnownResourceCard, PlayerOmniseeker.SeekInfo> otherKnownResourcesPool;
}

/// <summary>
/// Uses the resource's rawSprite when the id resolves to a resource, otherwise the seek entry's
/// sprite. If neither exists the icon keeps whatever sprite it had before.
/// </summary>
public class OtherKnownResourceCard : CardUI<PlayerOmniseeker.SeekInfo>
{
    public override void Set(PlayerOmniseeker.SeekInfo info)
    {
        ResourceInfo resInfoFromId = SaveState.GetResInfoFromId(info.associatedResId);

        if(resInfoFromId != null)
        {
            this.SetSprite(resInfoFromId.rawSprite);
        } else
        {
            if(info.sprite != null)
            {
                this.SetSprite(info.sprite);
            }
        }
    }

    /// <summary>
    /// Changes only the horizontal anchored position; the vertical one is kept.
    /// </summary>
    public void SetPosition(float offsetX)
    {
        this.xfm.anchoredPosition = new UnityEngine.Vector2(offsetX, this.xfm.anchoredPosition.y);
    }

    public void SetSprite(UnityEngine.Sprite rawSprite)
    {
        this.icon.sprite = rawSprite;
    }

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image icon;

    [UnityEngine.SerializeField]
    private UnityEngine.RectTransform xfm;
}

/// <summary>
/// Shows up to validMachines.Count icons of machines able to craft the current output at the
/// required tier, and hides the group when there is no output.
/// </summary>
public class OnlyCraftableInUI : UnityEngine.MonoBehaviour
{
    public void SetTargetResource(ResourceInfo newResOutput, SchematicsRecipeData recipe, bool showing)
    {
        // Nothing happens unless the output or the recipe changed, so a call with the same pair
        // but a different showing flag leaves the visibility as it was.
        if(newResOutput != this.curResOutput || this.curRecipe != recipe)
        {
            this.curRecipe = recipe;
            this.curResOutput = newResOutput;

            if(this.curResOutput != null)
            {
                // Without a recipe, the Assembler method and the resource's own tier requirement
                // are used.
                CraftingMethod craftingMethod = CraftingMethod.Assembler;
                int num1 = this.curResOutput.craftTierRequired;

                if(this.curRecipe != null)
                {
                    craftingMethod = this.curRecipe.craftingMethod;
                    num1 = this.curRecipe.craftTierRequired;
                }

                System.Collections.Generic.List<BuilderInfo> machinesForCraftingType = GameDefines.instance.GetMachinesForCraftingType(craftingMethod);
                int num2 = ((machinesForCraftingType != null) ? machinesForCraftingType.Count : 0);
                // A single cursor shared by all slots, so the machine list is walked once. Each
                // slot takes the next machine whose tier meets the requirement. With machine tiers
                // 1, 2, 3, a required tier of 2 and three slots, the first slot gets tier 2, the
                // second tier 3, and the third is cleared.
                int i = 0;

                for(int j = 0; j < this.validMachines.Count; j++)
                {
                    UnityEngine.UI.Image image = this.validMachines[j];

                    for(;  i < num2 && machinesForCraftingType[i].machineTier < num1; i++)
                    {
                    }

                    if(i < num2)
                    {
                        image.sprite = machinesForCraftingType[i++].sprite;
                        image.color = UnityEngine.Color.white;
                    } else
                    {
                        // A clear colour hides an unused slot without removing it from the layout.
                        image.color = UnityEngine.Color.clear;
                    }
                }

                WELVEREL_Utils.ToggleAlpha(this.canvasGroup, showing);
            } else
            {
                WELVEREL_Utils.ToggleAlpha(this.canvasGroup, false);
            }
        }
    }

    public void SetRecipe(SchematicsRecipeData recipe, bool showing = false)
    {
        // Uses only the first output type; a null recipe or an empty output list passes a null
        // resource, which hides the panel.
        this.SetTargetResource((recipe != null && recipe.outputTypes.Length != 0) ? recipe.outputTypes[0] : null, recipe, showing);
    }

    [UnityEngine.SerializeField]
    private System.Collections.Generic.List<UnityEngine.UI.Image> validMachines = new System.Collections.Generic.List<UnityEngine.UI.Image>();

    [UnityEngine.SerializeField]
    private UnityEngine.CanvasGroup canvasGroup;

    private ResourceInfo curResOutput;

    private SchematicsRecipeData curRecipe;
}

/// <summary>
/// Lists the saved custom game-mode settings with the preset and map names, sizes its scroll view
/// to the content up to a maximum height, and shows a scroll prompt only for controller users when
/// the list overflows.
/// </summary>
public class OverriddenGameModeSettingsUI : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.ScrollRect SettingsScrollRect
    {
        get
        {
            return this.m_scrollRect;
        }
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so an inactive panel returns early.
    /// </summary>
    public void Refresh()
    {
        if(!base.gameObject.activeInHierarchy)
        {
            return;
        }

        base.StartCoroutine(this.RefreshScrollbar());
    }

    /// <summary>
    /// Hides the panel when there are no custom settings. Otherwise it destroys the old rows and
    /// creates one row per setting except World_Map, adding up their heights to size the scroll
    /// view.
    /// </summary>
    public void RebuildList()
    {
        if(!SaveState.instance.HasCustomGameSettings)
        {
            base.gameObject.SetActive(false);

            return;
        }

        FlowManager instance = FlowManager.instance;
        WELVEREL_Utils.SetLocFormatString(this.m_presetNameLabel, instance.CurrentPreset.DisplayName, System.Array.Empty<object>());
        WELVEREL_Utils.SetLocFormatString(this.m_mapNameLabel, FlowManager.instance.curLevel.DisplayName, System.Array.Empty<object>());
        WELVEREL_Utils.DestroyAllChildren(this.m_itemsParent);
        float num = 0f;

        foreach(SaveState.GameModeSettingSaveInfo gameModeSettingSaveInfo in SaveState.instance.gameModeSettings)
        {
            EGameModeSettingType settingType = (EGameModeSettingType) gameModeSettingSaveInfo.settingType;

            if (settingType != EGameModeSettingType.World_Map)
            {
                float settingValue = gameModeSettingSaveInfo.settingValue;
                GameModeItem gameModeSettingByType = GameDefines.instance.GetGameModeSettingByType(settingType);
                UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.m_itemPrefab, this.m_itemsParent);
                // The row prefab needs at least two text components, inactive ones included: the
                // first receives the setting name and the second its formatted value.
                TMPro.TextMeshProUGUI[] componentsInChildren = gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
                WELVEREL_Utils.SetLocFormatString(componentsInChildren[0], gameModeSettingByType.DisplayName, System.Array.Empty<object>());
                componentsInChildren[1].text = gameModeSettingByType.GetFormattedValue(settingValue);
                // Rows at odd sibling indices show their background image, which gives alternating
                // stripes.
                gameObject.GetComponent<UnityEngine.UI.Image>().enabled = (gameObject.transform.GetSiblingIndex() % 2 == 1);
                // The instantiated row's scale is set to one explicitly.
                gameObject.transform.localScale = UnityEngine.Vector3.one;
                gameObject.SetActive(true);
                num += ((UnityEngine.RectTransform) gameObject.transform).rect.height;
            }
        }

        base.gameObject.SetActive(true);
        float num2 = num;

        // With a 550 maximum, twelve rows of 50 (600) are clamped to 550 and enable scrolling,
        // while ten rows (500) fit without scrolling.
        if(num2 > this.m_scrollViewMaxHeight)
        {
            this._hasScroll = true;
            num2 = this.m_scrollViewMaxHeight;
        } else
        {
            this._hasScroll = false;
        }

        ((UnityEngine.RectTransform) this.m_scrollRect.transform).SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, num2);
        this.ToggleControllerScrollPrompt();
    }

    /// <summary>
    /// A template that sits under a parent is deactivated and moved under this object; copies made
    /// from it are activated explicitly when each row is built.
    /// </summary>
    private void Awake()
    {
        if(this.m_itemPrefab.transform.parent != null)
        {
            this.m_itemPrefab.SetActive(false);
            this.m_itemPrefab.transform.SetParent(base.transform);
        }
    }

    /// <summary>
    /// Waits until FlowManager is no longer transitioning before building the list and subscribing
    /// to controller changes; OnDestroy removes the same handler.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        yield return new UnityEngine.WaitWhile(delegate
        {
            return FlowManager.isTransitioning;
        });

        this.RebuildList();
        InputHandler instance = InputHandler.instance;
        instance.ActiveControllerChanged = (UnityEngine.Events.UnityAction) System.Delegate.Combine(instance.ActiveControllerChanged, new UnityEngine.Events.UnityAction(this.ToggleControllerScrollPrompt));
    }

    private void OnDestroy()
    {
        if(InputHandler.instance != null)
        {
            InputHandler instance = InputHandler.instance;
            // A new delegate for the same method on the same target compares equal, so this
            // removes the handler added in Start.
            instance.ActiveControllerChanged = (UnityEngine.Events.UnityAction) System.Delegate.Remove(instance.ActiveControllerChanged, new UnityEngine.Events.UnityAction(this.ToggleControllerScrollPrompt));
        }
    }

    private void ToggleControllerScrollPrompt()
    {
        // The prompt appears only when the list overflowed in the last rebuild and a controller is
        // in use.
        bool flag = this._hasScroll && FlowManager.instance.useController;
        this.m_controllerScrollPrompt.SetActive(flag);
    }

    /// <summary>
    /// Moves the scrollbar to 0.5 for one frame and then restores the saved value, so the user's
    /// scroll position is kept.
    /// </summary>
    private System.Collections.IEnumerator RefreshScrollbar()
    {
        float scrollPosition = this.m_scrollRect.verticalScrollbar.value;
        this.m_scrollRect.verticalScrollbar.value = 0.5f;
        yield return null;
        this.m_scrollRect.verticalScrollbar.value = scrollPosition;
    }

    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI m_presetNameLabel;

    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI m_mapNameLabel;

    [UnityEngine.SerializeField]
    private UnityEngine.Transform m_itemsParent;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_itemPrefab;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.ScrollRect m_scrollRect;

    [UnityEngine.SerializeField]
    private float m_scrollViewMaxHeight = 550f;

    [UnityEngine.Tooltip("Will only be shown if player is using a controller AND there are enough items to require scrolling")]
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_controllerScrollPrompt;

    private bool _hasScroll;
}
