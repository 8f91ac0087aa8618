/*
 * Drives the research tree menu, built on CarouselMenu. Init runs once, lazily, from OnOpen or
 * FocusOnTech. It builds the quick-scroll buttons, one production terminal group per config
 * stacked upward by tier height, the tier rows, the grid and the category buttons, then sets
 * _hasInit. Each OnOpen ends in HardRefresh, which runs SoftRefresh (tier rows, grid, power and
 * cores) and then updates blocked tiers, controller prompts and category buttons and runs the
 * cores-shortage check. ProcessInput handles exit for all input modes but forwards navigation and
 * purchase input to gridUI only when a controller is in use.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TechTreeUI : CarouselMenu {
    [Header("Bottom Bar Info")]
    [SerializeField] private List<ResearchCoreDefinition.CoreType> coreTypesToDisplay = new List<ResearchCoreDefinition.CoreType>();
    HashSet<ResearchCoreDefinition.CoreType> createdCoreCards = new HashSet<ResearchCoreDefinition.CoreType>();

    /// <summary>
    /// Filled with Insert(0, ...) in Init, so the first row created ends up last. Indexed in
    /// parallel with TechTreeState.instance.tierList.
    /// </summary>
    List<TechTreeTierUI> tierUiList = new List<TechTreeTierUI>();
    List<TechTreeCategoryButton> cachedButtons = new List<TechTreeCategoryButton>();
    /// <summary>
    /// Order after Init: locked placeholders first, then configs from last to first. Next and
    /// previous selection walk this order.
    /// </summary>
    List<TechTreeQuickScrollButton> cachedQuickScrollButtons = new List<TechTreeQuickScrollButton>();
    List<GameObject> cachedPTGroups = new List<GameObject>();

    /// <summary>
    /// Maps each config's discoveryGrantedTier to the y offset at which that config's group starts.
    /// </summary>
    Dictionary<TechTreeState.ResearchTier, float> cachedResearchTiersAndHeight = new Dictionary<TechTreeState.ResearchTier, float>();

    [Space(10f)]
    [SerializeField ]
    TechTreeSidebar sidebarUI;

    [SerializeField]
    TechTreeGrid gridUI;
    [Header("Tiers")]
    [SerializeField ]
    RectTransform tierContainer;
    [SerializeField]
    TechTreeTierUI tierUIPrefab;
    [SerializeField]
    RectTransform bottomBar;
    [Header("Category Buttons")]
    [SerializeField]
    TechTreeCategoryButton categoryButtonPrefab;
    [SerializeField]
    RectTransform categoryButtonParent;
    [Header("Quick Scroll Buttons")]
    [SerializeField]
    TechTreeQuickScrollButton quickScrollButtonPrefab;
    [SerializeField]
    RectTransform quickScrollButtonParent;
    [Header("Production Terminal Groups")]
    [SerializeField]
    GameObject productionTerminalGroupPrefab;
    [SerializeField]
    RectTransform productionTerinalGroupParent;

    [Header("Dependency Lines")]
    [SerializeField]
    Color dependencyColorDefault = Color.grey;
    [SerializeField]
    Color dependencyColorHighlight = Color.yellow;

	[SerializeField] CoreNeedCard corePrefab;
    [SerializeField] RectTransform coreParent;

    List<CoreNeedCard> activeCoreCards = new List<CoreNeedCard>();

    [Space(10f)]
    [SerializeField]
    RectTransform powerParent;
    [SerializeField]
    TextMeshProUGUI storedPowerText;
    [SerializeField]
    TextMeshProUGUI productionPowerText;
    [SerializeField]
    Image powerUseFill;

    [Header("Controller Button Prompts")]
    [SerializeField]
    private ButtonPromptUI prevControllerPrompt;
    [SerializeField]
    private ButtonPromptUI nextControllerPrompt;
    [SerializeField]
    private ButtonPromptUI activateTechPrompt;

    [SerializeField]
    private ButtonPromptUI exitMenuControllerPrompt;

    [Header("Tutorial Hero Tech")]
    [SerializeField]
    private Unlock tutorialHeroUnlock;

    /// <summary>
    /// Keyed by ProdTerminalConfig.uniqueId. ScrollToProductionTerminal reads a group's position
    /// from here, so it only works after Init.
    /// </summary>
    private Dictionary<int, TechTreePTGroup> _ptsToUIGroup = new Dictionary<int, TechTreePTGroup>();

    private bool _hasInit;

    /// <summary>
    /// Total number of quick-scroll slots. The slots not filled by configs become placeholders;
    /// with 4 configs, 2 placeholders are made.
    /// </summary>
    const int TOTAL_PTS_TO_SHOW = 6;

    /// <summary>
    /// How much height the bottom bar consumes. This is used in the TechTreeGrid so that it knows where to write the progress label to screen space.
    /// </summary>
    public float bottomBarHeight => bottomBar != null ? bottomBar.sizeDelta.y : 0;

    public Color DependencyColorDefault => dependencyColorDefault;
    public Color DependencyColorHighlight => dependencyColorHighlight;

    public Unlock.TechCategory SelectedCategory => gridUI.curCategory;
    public TechTreeGrid GridUI => gridUI;

    public ButtonPromptUI ControllerPrevPrompt => prevControllerPrompt;
    public ButtonPromptUI ControllerNextPrompt => nextControllerPrompt;

    public TechTreeSidebar Sidebar => sidebarUI;
    public RectTransform CoresParent => coreParent;
    public RectTransform PowerParent => powerParent;
    public Dictionary<int, TechTreePTGroup> PTsToUIGroup => _ptsToUIGroup;

    /// <summary>
    /// Builds all generated UI once. Cores, old PT groups and category buttons are destroyed or
    /// cleared first, so a rerun does not duplicate them.
    /// </summary>
    void Init() {
        foreach(Transform t in coreParent) {
            Destroy(t.gameObject);
        }

        RefreshCores();
        List<ProdTerminalConfig> configs = GameDefines.instance.prodTerminalConfigs;

        // Generate quick scroll buttons.
        cachedQuickScrollButtons.Clear();

        // Add placeholders for the locked tiers
        int lockedTiers = TOTAL_PTS_TO_SHOW - configs.Count;
        for (int i = 0; i < lockedTiers; i++) {
            TechTreeQuickScrollButton newButton = Instantiate(
                quickScrollButtonPrefab, quickScrollButtonParent);
            newButton.name = "Mystery PT Button";
            newButton.InitButton(null, this, false);
            cachedQuickScrollButtons.Add(newButton);
        }

        // Add buttons in reverse order so that the greatest tier is first indexed
        for (int i = configs.Count - 1; i >= 0; i--) {
            TechTreeQuickScrollButton newButton = Instantiate(
                quickScrollButtonPrefab, quickScrollButtonParent);
            newButton.name = configs[i].displayName + " PT Button";
            // Only the first config, which is created last here, gets true as the third argument.
            newButton.InitButton(configs[i], this, i == 0);
            cachedQuickScrollButtons.Add(newButton);
        }


        // Generate Production Terminal groups
        foreach (GameObject groupObj in cachedPTGroups) {
            Destroy(groupObj);
        }
        tierUiList.Clear();
        _ptsToUIGroup.Clear();
        cachedPTGroups.Clear();
        cachedResearchTiersAndHeight.Clear();

        // Stacking example with tierHeight 100: config 0 with 2 tiers is placed at y 0 with height
        // 300 (one extra tier row), and config 1 with 3 tiers is placed at y 300 with height 300.
        float nextHeight = 0;
        for (int i = 0; i < configs.Count; i++) {
            GameObject gameObject = Instantiate(productionTerminalGroupPrefab, productionTerinalGroupParent);
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            TechTreePTGroup group = gameObject.GetComponent<TechTreePTGroup>();

            int tiersInGroup = configs[i].tiers.Count;

            _ptsToUIGroup[configs[i].uniqueId] = group;

            // The first PT needs to be shifted up one tier because it also houses the "ALL_TIERS" category.
            if (i == 0) {
                tiersInGroup++;
            }

            float ptHeight = tiersInGroup * gridUI.tierHeight;
            rectTransform.anchoredPosition = new Vector2(
                rectTransform.anchoredPosition.x, nextHeight);
            rectTransform.sizeDelta = new Vector2(
                rectTransform.sizeDelta.x, ptHeight); ;

            // Records where this config's group starts before nextHeight moves past it.
            cachedResearchTiersAndHeight[configs[i].discoveryGrantedTier] = nextHeight;

            nextHeight += ptHeight;

            group.Setup(configs[i]);

            // Each new group becomes the first sibling, so the last config ends up first and is
            // drawn behind the earlier groups.
            gameObject.transform.SetSiblingIndex(0);
        }

        // Make all of the tier UI
        for (int i = 0; i < Extension_TechTree.ToIndex(TechTreeState.ResearchTier.ALL_TIERS); i++) {
            tierUiList.Insert(0, Instantiate(tierUIPrefab, tierContainer));
        }

        // Set the tier UI based on the ProductionModules
        for (int i = 0; i < TechTreeState.instance.tierList.Count; i++) {
            var tier = TechTreeState.instance.tierList[i];
            tierUiList[i].InitTierUI(tier, gridUI.tierHeight, TechTreeState.instance.TerminalNameOfTier(tier));
        }

        if (bottomBar != null) {
            // Moved to the end of its sibling list so it draws over the content created before it.
            bottomBar.SetAsLastSibling();
        }
        // The sidebar is cleared before the grid is initialised.
        SetSidebarInfo(null);

        if (gridUI != null) {
            gridUI.Init(this, tierUiList);
            // After Init, the grid always starts on the Terraforming category.
            gridUI.InitForCategory(Unlock.TechCategory.Terraforming);
        }

        // generate category buttons
        foreach (Transform t in categoryButtonParent) {
            Destroy(t.gameObject);
        }
        cachedButtons.Clear();
        // Buttons are created for the enum values 0 through 6 by integer cast, in that order.
        int numCategories = 7;
        for (int i = 0; i < numCategories; i++) {
            var button = Instantiate(categoryButtonPrefab, categoryButtonParent);
            button.name = $"{(Unlock.TechCategory)i} Button";
            button.InitButton(gridUI, (Unlock.TechCategory)i, gridUI.HasUnlockedCategory((Unlock.TechCategory)i));
            cachedButtons.Add(button);
        }

        // Set only after everything is built, so if Init throws partway, the next OnOpen or
        // FocusOnTech runs it again.
        _hasInit = true;
    }

    /// <summary>
    /// Scans every existing, inactive unlock. If any unlock can be researched now, the quest hook
    /// is skipped. Otherwise it fires if at least one unlock is blocked only by cores, as reported
    /// by CanResearchExceptForCores.
    /// </summary>
    public void DetectNotEnoughCores() {
        TechTreeState.UnlockState[] unlockStates = TechTreeState.instance.unlockStates;
        bool couldntResearchCoresInstalled = false;
        bool couldntResearchCoreFromBelt = false;
        for (int i = 0; i < unlockStates.Length; i++) {
            TechTreeState.UnlockState unlockState = unlockStates[i];
            if (!unlockState.isActive && unlockState.exists) {
                if (TechTreeState.instance.CanResearchTech(i)) {
                    couldntResearchCoreFromBelt = true;
                } else if (TechTreeState.instance.CanResearchExceptForCores(i)) {
                    couldntResearchCoresInstalled = true;
                }
            }
        }

        if (couldntResearchCoresInstalled && !couldntResearchCoreFromBelt) {
            PlayerQuestSystem.instance.OnNeedsMoreCores();
        }
    }

    public void SelectHeroTech(Unlock unlock) {
        gridUI.HandleCursorChange(unlock.uniqueId, TechTreeGrid.ENodeType.HeroTech);
        gridUI.HandleSelectionChange(unlock.uniqueId);
        gridUI.HandleConfirmSelection(false);
        SetSidebarInfo(unlock);
    }

    #region - TechUI Winow Methods -
    public override void OnOpen() {
        // Init must come before base.OnOpen and HardRefresh, which use the built lists.
        if (!_hasInit) {
            Init();
        }
        // The sound plays only on a real open, not when OnOpen runs again while the menu is
        // already open.
        if (!isOpen) {
            Player.instance.audio.pauseMenuOpen.PlayRandomClip(true);
        }

        base.OnOpen();

        // If the tutorial hero tech is set, select it upon window open.
        if (tutorialHeroUnlock != null && !TechTreeState.instance.unlockStates[tutorialHeroUnlock.uniqueId].isActive) {
            FocusOnTech(tutorialHeroUnlock);
        }

        PlayerQuestSystem.instance.OnOpenMenu(QuestStatusAction.QuestMenus.Research);

        HardRefresh();
    }

    public override void OnClose(bool closeCarouselUI = true) {
        base.OnClose(closeCarouselUI);
    }

    /// <summary>
    /// Override for Row specific Input.
    /// </summary>
    public override void ProcessInput() {
        if (!isOpen || !CanRecieveInput) {
            return;
        }

        // Exit is checked before the controller gate, so it works with mouse input too.
        if (InputHandler.instance.ExitTechTree) {
            Close(true);
            return;
        }

        if (!FlowManager.instance.useController) { // keep mouse ui behavior separate from controller button handling
            return;
        }

        gridUI.HandleJoystickInput();
        // The secondary page buttons cycle the grid category backward or forward.
        if (InputHandler.instance.UIPageLeftSecondary) {
            gridUI.HandleCategoryChange(false);
        } else if (InputHandler.instance.UIPageRightSecondary) {
            gridUI.HandleCategoryChange(true);
        }
        // A press starts a purchase and the release event cancels it. Because of the else-if, only
        // the press is handled in a frame where both report true.
        if (InputHandler.instance.UISubmit) {
            gridUI.StartPurchase();
        } else if (InputHandler.instance.UISubmitUp) {
            gridUI.CancelPurchase();
        }
    }

    /// <summary>
    /// Refresh state that is easily updated without keeping track of many events.
    /// </summary>
    public override void SoftRefresh() {
        RefreshTiers();
        // The grid refresh is keyed to whatever unlock the sidebar currently shows.
        gridUI.RefreshState(sidebarUI.CurrentUnlock);
        SetCoresAndPower();
    }

    /// <summary>
    /// Refresh state that is harder to keep track of and should be updated less frequently.
    /// </summary>
    public override void HardRefresh() {
        base.HardRefresh();
        // Base refresh runs first, then the cheap refresh, then the costlier steps below.
        SoftRefresh();   // update all ui that changes the most

        RefreshBlockedTierUI();

        prevControllerPrompt.UpdatePrompt();
        nextControllerPrompt.UpdatePrompt();
        activateTechPrompt.UpdatePrompt();
        exitMenuControllerPrompt.UpdatePrompt();

        RefreshCategoryButtons();
        DetectNotEnoughCores();
    }

    public void ScrollToProductionTerminal(ProdTerminalConfig terminalConfig) {
        // The group's y position equals the start height recorded in Init. The dictionary indexer
        // throws if the config has no group.
        float productionTerminalHeight = ((RectTransform)_ptsToUIGroup[terminalConfig.uniqueId].transform).anchoredPosition.y;
        
        // Als the grid scroll to the bottom given the current height.
        gridUI.AutoScrollToProductionTerminal(terminalConfig, productionTerminalHeight);
    }

    public override void Open() {
        // Label following is switched on before the base open and off again in Close.
        SetPTGroupsLabelFollowEnabled(true);
        base.Open();
    }

    public override void Close(bool closeCarousel = false) {
        // NOTE - Temporarily play this SFX here instead of `OnClose()` because research tree is currently
        // the only window using both `Close()` and `OnClose()`, which causes a double SFX bug.
        if (isOpen & closeCarousel) {
            Player.instance.audio.pauseMenuClose.PlayRandomClip(true);
        }
        SetPTGroupsLabelFollowEnabled(false);
        base.Close(closeCarousel);
    }

    public override bool ShouldGrayOut() {
        // The menu stays grayed out until Tier1 is held.
        return !TechTreeState.instance.HasTier(TechTreeState.ResearchTier.Tier1);
    }

    void SetPTGroupsLabelFollowEnabled(bool enabled) {
        // Deconstructs each key/value pair and enables or disables the group component itself.
        foreach(var (_, value) in _ptsToUIGroup) {
            value.enabled = enabled;
        }
    }
    #endregion - TechUI Winow Methods -

    void RefreshTiers() {
        // Refreshes only as many rows as tierList has entries.
        for (int i = 0; i < TechTreeState.instance.tierList.Count; i++) {
            tierUiList[i].Refresh();
        }
    }

    void RefreshCores() {
        // The card pool only grows. Cards beyond coreTypesToDisplay are deactivated below rather
        // than destroyed; with 3 types and 5 cards, cards 3 and 4 are hidden.
        while (activeCoreCards.Count < coreTypesToDisplay.Count) {
            activeCoreCards.Add(Instantiate(corePrefab, coreParent));
        }

        for (int i = 0; i < activeCoreCards.Count; i++) {
            CoreNeedCard currentCard = activeCoreCards[i];
            if (i < coreTypesToDisplay.Count) {
                // The placed-count query takes the core type's integer value, while the
                // available-count query below takes the enum itself.
                int coreTypeCap = (int)coreTypesToDisplay[i];
                if (!currentCard.gameObject.activeSelf) {
                    currentCard.gameObject.SetActive(true);
                }
                int numCoresPlaced = TechTreeState.instance.NumCoresOfTypePlaced(coreTypeCap);
                int numCoresAvailable = TechTreeState.instance.NumCoresAvailable(coreTypesToDisplay[i]);
                currentCard.SetAvailableOutOfTotal(coreTypesToDisplay[i], numCoresAvailable, numCoresPlaced, true);
            } else if (currentCard.gameObject.activeSelf) {
                currentCard.gameObject.SetActive(false);
            }
        }
    }

    public void RefreshCategoryButtons() {
        foreach (TechTreeCategoryButton categoryButton in cachedButtons) {
            var category = categoryButton.myCategory;
            // Re-runs InitButton on every cached button so each one reflects the grid's current
            // category unlock state.
            categoryButton.InitButton(gridUI, category, !gridUI.HasUnlockedCategory(category));
        }
    }

    public TechTreeCategoryButton GetCategoryButton(Unlock.TechCategory category) {
        // Linear search; returns null when no button has that category.
        for (int i = 0, count = cachedButtons.Count; i < count; i++) {
            if (cachedButtons[i].myCategory == category) {
                return cachedButtons[i];
            }
        }
        return null;
    }

    public void SelectQuickScrollButtonByTier(TechTreeState.ResearchTier tier) {
        foreach (TechTreeQuickScrollButton button in cachedQuickScrollButtons) {
            // Only the first button that covers the tier is selected.
            if (button.DoesIncludeResearchTier(tier)) {
                button.SelectButton(false);
                break;
            }
        }
    }

    public bool SelectNextQuickScrollButton() {
        // Next moves to the lower index, toward the later configs and the placeholders. Index 0
        // has no next. Returns false when nothing is selected, at the edge, or when the neighbour
        // cannot be selected.
        for (int i = 1; i < cachedQuickScrollButtons.Count; i++) {
            if (cachedQuickScrollButtons[i].IsSelected && cachedQuickScrollButtons[i - 1].CanSelect()) {
                cachedQuickScrollButtons[i - 1].SelectButton(true);
                return true;
            }
        }
        return false;
    }

    public bool SelectPreviousQuickScrollButton() {
        // Mirrors the next method by moving to the higher index, toward config 0; the last index
        // has no previous.
        for (int i = 0; i < cachedQuickScrollButtons.Count - 1; i++) {
            if (cachedQuickScrollButtons[i].IsSelected && cachedQuickScrollButtons[i + 1].CanSelect()) {
                cachedQuickScrollButtons[i + 1].SelectButton(true);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// refreshes the info being displayed by the unlock sidebar if it is the one associated with the passed Id
    /// </summary>
    /// <param name="unlockId"></param>
    public void RefreshSidebarInfo(int unlockId) {
        // Re-setting the same unlock redraws the sidebar with fresh data, but only when the menu
        // is open and showing that id.
        if (isOpen && sidebarUI.CurrentUnlock != null && sidebarUI.CurrentUnlock.uniqueId == unlockId) {
            sidebarUI.SetUnlock(sidebarUI.CurrentUnlock);
        }
    }

    public void SetSidebarInfo(Unlock unlock) {
        sidebarUI.SetUnlock(unlock);
    }

    public void FocusOnTech(Unlock unlock) {
        if (!_hasInit) {
            Init();
        }

        // Core techs are addressed as hero nodes by their tier index. Other techs switch the grid
        // to their category first and are then addressed by uniqueId.
        if (unlock.isCoreTech) {
            gridUI.HandleCursorChange(unlock.requiredTier.ToIndex(), TechTreeGrid.ENodeType.HeroTech);
        } else {
            gridUI.InitForCategory(unlock.category);
            gridUI.HandleCursorChange(unlock.uniqueId, TechTreeGrid.ENodeType.Tech);
        }
        gridUI.HandleConfirmSelection(false);
    }

    public void RefreshBlockedTierUI() {
        // Shows the blocker on every tier row whose tier is not yet held.
        for (int i = 0; i < tierUiList.Count; i++) {
            var tier = TechTreeState.instance.tierList[i];
            tierUiList[i].SetBlockerAbled(!TechTreeState.instance.HasTier(tier));
        }
    }

    void SetCoresAndPower() {
        float storedPower = PowerState.instance.GetCurrentAccumulatorEnergy();
        float maximumPower = PowerState.instance.GetMaxAccumulatorCapacity();
        // Example: 2500 stored out of a 10000 maximum gives a fill of 0.25.
        powerUseFill.fillAmount = Mathf.Clamp01(storedPower / maximumPower);

        // The stored value is divided by 1000 for display, so 2500 shows as "2.5 MJ".
        storedPowerText.SetLocFormatString("{0:0.0} MJ", storedPower / 1000f);
        // The gain is rounded to a whole number, so 12.6 shows as " +13 kJ/sec".
        productionPowerText.SetLocFormatString(" +{0} kJ/sec", Mathf.RoundToInt(PowerState.instance.GetAccumulatorGainPerSecond()));

        RefreshCores();
    }

    public void UpdateGrid() {
        // Skipped while closed; HardRefresh on the next open refreshes the grid instead.
        if (isOpen) {
            gridUI.RefreshActivateDeactivateButtons();
        }
    }
}
