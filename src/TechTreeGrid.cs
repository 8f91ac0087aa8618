/*
 * Lays out and drives a category-based tech tree grid. Init builds one container per category and
 * sizes the scroll content. InitForCategory then creates nodes for the current category and its
 * two nearest unlocked neighbours, and records where each tier starts and ends in the current
 * category's mapping. Joystick and mouse input move a cursor (_lastCursor) through that mapping,
 * hero techs or the quick-scroll bar. Cursor changes feed selection, sidebar info, purchase
 * buttons and an eased auto-scroll coroutine. Init must run before any other call, since it
 * allocates the node, tier and container arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TechTreeGrid : MonoBehaviour
{

    public enum ENodeType
    {
        None,
        Tech,
        HeroTech
    }

    public TechTreeNode elementPrefab;
    public TechTreeCategoryContainer categoryPrefab;

    /// <summary>
    /// Indexed by the integer value of Unlock.TechCategory; seven entries are created in Init.
    /// </summary>
    private TechTreeCategoryContainer[] categoryContainers;
    /// <summary>
    /// Indexed by unlock id. Entries stay null until some category that contains that id has been
    /// initialised.
    /// </summary>
    private TechTreeNode[] techTreeNodes;

    [UnityEngine.SerializeField]
    private float joyMoveSpeed = 3f;

    [Space(10)]
    [SerializeField]
    private float _tierHeight = 150f;
    [SerializeField]
    private float _tierPadding = 15f;
    [SerializeField]
    private float _categoryWidth = 1000f;

    public float tierHeight { get { return _tierHeight; } }
    public float tierPadding { get { return _tierPadding; } }
    public float categoryWidth { get { return _categoryWidth; } }


    [Header("Scroll View")]
    [SerializeField]
    private RectTransform viewport;
    [SerializeField]
    private RectTransform scrollContent;
    public RectTransform scrollXfm;
    [SerializeField]
    private Scrollbar scrollbarVert;
    /// <summary>
    /// Per tier index: x is the first and y is the last position in _categoryMapping for that tier
    /// in the current category. (-1,-1) means the tier has no entries.
    /// </summary>
    private Vector2Int[] tierIndices;

    [Space(10)]
    [SerializeField]
    private RectTransform _purchaseButtonXfm;
    public RectTransform purchaseButtonXfm { get { return _purchaseButtonXfm; } }
    [Space(10)]
    [SerializeField]
    private CanvasGroup _purchaseButtonCG;
    public CanvasGroup purchaseButtonCG { get { return _purchaseButtonCG; } }
    [SerializeField]
    private CanvasGroup _deactivateButtonCG;
    public CanvasGroup deactivateButtonCG { get { return _deactivateButtonCG; } }


    private float _tierOffsetHeight;
    private float _categorySpacing;

    //used for calculating the Y position of each tier
    public float tierOffsetHeight { get { return _tierOffsetHeight; } }
    public float categorySpacing { get { return _categorySpacing; } }

    /// <summary>
    /// -1 is also the starting value, so this reads true until some cursor with a valid tier has
    /// been set.
    /// </summary>
    public bool isSelectingTierHeader { get { return _lastSelectedTier < 0; } }
    /// <summary>
    /// A negative cursor means no tech node is under the cursor.
    /// </summary>
    public bool isCursorOverTierHeader { get { return _lastCursor < 0; } }

    int numTiers = 0;

    /// <summary>
    /// Category ints whose containers get refreshed: previous, current and next, which may repeat
    /// when fewer categories are unlocked.
    /// </summary>
    List<int> _visibleCategories = new List<int>();
    /// <summary>
    /// Mapping of the current category: unlock ids ordered so that each tier forms a run. The
    /// indices in tierIndices point into it.
    /// </summary>
    List<int> _categoryMapping;

    /// <summary>
    /// Unlock id under the cursor, or negative when none is.
    /// </summary>
    int _lastCursor = -1;
    int _cursorToReturnToFromQuickBar = -1;
    /// <summary>
    /// Tier index of the last cursor that had a valid tier. It is kept when the cursor goes
    /// negative and when categories change, so it is used to pick the starting node.
    /// </summary>
    int _lastSelectedTier = -1;
    /// <summary>
    /// Unlock id whose node is shown in the sidebar, or negative.
    /// </summary>
    int _lastSelection = -1;

    TechTreeUI _parentUi;
    List<TechTreeTierUI> tierUiList;

    /// <summary>
    /// True while the cursor has moved past the right end of a tier onto the quick-scroll buttons.
    /// Horizontal and vertical input are then routed to that bar.
    /// </summary>
    private bool _isNavigatingQuickBar = false;

    private const float AUTO_SCROLL_TIME = 0.35f;

    /// <summary>
    /// Shared by every AutoScrollToTarget coroutine so that a newer request retargets the running
    /// scroll instead of starting a second one.
    /// </summary>
    bool autoScrolling = false;
    float scrollStartTime = 0;
    float actualScrollTarget = 0;
    float currentScrollOffset = 0;

    int _maxDisplayedTier = 0;
    public int maxDisplayedTier { get { return _maxDisplayedTier; } }

    Unlock.TechCategory _curCategory;
    public Unlock.TechCategory curCategory { get { return _curCategory; } }

    Unlock.TechCategory _prevCategory;
    public Unlock.TechCategory prevCategory { get { return _prevCategory; } }

    Unlock.TechCategory _nextCategory;
    public Unlock.TechCategory nextCategory { get { return _nextCategory; } }


    /// <summary>
    /// Tier index to a scroll y taken from the first node of that tier, offset by 35.
    /// </summary>
    Dictionary<int, float> _tierScrollPositions = new Dictionary<int, float>();
    float _lastJoystickInputTick = 0f;

    public void Init(TechTreeUI parent, List<TechTreeTierUI> parentTierUiList)
    {
        // Content height example: 5 tiers, height 150, padding 15 and a bottom bar of 100 gives
        // 750 + 60 + 100 = 910.
        numTiers = parentTierUiList.Count;
        _parentUi = parent;
        tierUiList = parentTierUiList;

        _tierOffsetHeight = tierHeight + tierPadding;
        _categorySpacing = _categoryWidth;

        scrollContent.sizeDelta = new Vector2(scrollContent.sizeDelta.x, (numTiers * tierHeight) + ((numTiers - 1) * tierPadding) + parent.bottomBarHeight);

        int numNodes = TechTreeState.instance.unlockStates.Length;

        techTreeNodes = new TechTreeNode[numNodes];
        // One slot per research tier index, filled per category by InitForCategoryHelper.
        tierIndices = new Vector2Int[Extension_TechTree.ToIndex(TechTreeState.ResearchTier.ALL_TIERS)];

        categoryContainers = new TechTreeCategoryContainer[7];

        // Each container gets its category from its loop index, so container i always belongs to
        // category i.
        for(int i = 0; i < categoryContainers.Length; ++i)
        {
            categoryContainers[i] = Instantiate<TechTreeCategoryContainer>(categoryPrefab, scrollXfm);
            categoryContainers[i].Init((Unlock.TechCategory)i, this);
        }

        deactivateButtonCG.alpha = 0;
        purchaseButtonCG.alpha = 0;
        purchaseButtonXfm.anchoredPosition = Vector2.zero;

        ResetScrollView();
    }

    /// <summary>
    /// Walks outward from the category to the nearest unlocked category on each side, wrapping at
    /// the ends. For category 0, prev starts at -1, fails HasUnlockedCategory and becomes
    /// Construction. If the backward walk returns to the category itself, both neighbours become
    /// that category and the method returns early.
    /// </summary>
    public void GetNeighboringCategories(Unlock.TechCategory category, out Unlock.TechCategory prev, out Unlock.TechCategory next)
    {
        prev = category - 1;
        next = category + 1;

        while (!HasUnlockedCategory(prev))
        {
            if((int)prev < 0)
            {
                prev = Unlock.TechCategory.Construction;
            }
            else
            {
                --prev;
            }
            
            if(prev == category)
            {
                next = category;
                return;
            }
        }

        while (!HasUnlockedCategory(next))
        {
            // Past the last category the search wraps to Terraforming. The break stops an endless
            // loop when no other category qualifies.
            if ((int)next >= 7)
            {
                next = Unlock.TechCategory.Terraforming;
            }
            else
            {
                ++next;
            }
            if (next == category) break;
        }
    }

    /// <summary>
    /// Out-of-range values count as locked. Higher categories count as unlocked once any unlock in
    /// their mapping is discovered.
    /// </summary>
    public bool HasUnlockedCategory(Unlock.TechCategory category)
    {
        if ((int)category < 0 || (int)category >= 7)
        {
            return false;
        }

        //always show terraforming, the first category, even if there isn't anything unlocked
        if (category <= Unlock.TechCategory.Terraforming)
        {
            return true;
        }

        var mapping = categoryContainers[(int)category].categoryMapping;
        for (int i = 0; i < mapping.Count; ++i)
        {
            if (TechTreeState.instance.unlockStates[mapping[i]].isDiscovered)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Creates any missing nodes for the category and refreshes them. When isPrimary is set, it
    /// also rebuilds tierIndices from the mapping. A tier's range is closed when the next tier
    /// begins. Example with mapping tiers [0,0,1,1,1,3]: tier 0 becomes (0,1), tier 1 (2,4), tier 3
    /// (5,5), and tier 2 stays (-1,-1). A tier split into two runs keeps only the later run.
    /// </summary>
    private void InitForCategoryHelper(Unlock.TechCategory category, bool isPrimary)
    {
        int curCategoryInt = (int)category;
        var mapping = categoryContainers[curCategoryInt].categoryMapping;
        var categoryNodesXfm = categoryContainers[curCategoryInt].nodesXfm;

        //We'll initialize the tierIndices array again and store our current tier here
        int curTier;
        int prevTier = -99;


        if (isPrimary)
        {
            for (int i = 0; i < tierIndices.Length; ++i)
            {
                tierIndices[i] = new Vector2Int(-1, -1);
            }
        }

        Vector2Int curTierIndex = new Vector2Int(-1, -1);
        bool tierWasSet = false;
        bool shouldInitDependencyLines = false;

        // Also runs for neighbour categories, so tier 0 always scrolls to the top.
        _tierScrollPositions[0] = 0;

        //iterate through all techs in our category map
        for (int i = 0; i < mapping.Count; ++i)
        {
            int id = mapping[i];

            if (techTreeNodes[id] == null)
            {
                //create a new node
                techTreeNodes[id] = Instantiate<TechTreeNode>(elementPrefab, categoryNodesXfm);
                techTreeNodes[id].Init(this, id);

                //we want to initialize the dependency lines here
                shouldInitDependencyLines = true;
            }

            //initialize tierIndices
            if (isPrimary)
            {
                curTier = Extension_TechTree.ToIndex(techTreeNodes[id].myUnlock.requiredTier);
                if (curTier != prevTier)
                {
                    // This uses the position of the node that opens the tier, so it reads the
                    // node's transform after Init has placed it.
                    _tierScrollPositions[curTier] = techTreeNodes[id].xfm.anchoredPosition.y - 35.0f; //match position in xfm

                    if (tierWasSet)
                    {
                        curTierIndex.y = i - 1; //last index that we encountered
                        tierIndices[prevTier] = curTierIndex;
                    }

                    prevTier = curTier;
                    curTierIndex.x = i;
                    tierWasSet = true;
                }
            }

            techTreeNodes[id].RefreshState();
        }

        // The final tier never sees a change of tier inside the loop, so its range is closed here.
        // An empty mapping leaves prevTier at -99 and skips this.
        if (prevTier >= 0 && prevTier < tierIndices.Length)
        {
            curTierIndex.y = mapping.Count - 1;
            tierIndices[prevTier] = curTierIndex;
        }

        // Dependency lines are only built the first time any node of this category is created.
        // Later calls reuse them.
        if (shouldInitDependencyLines)
        {
            categoryContainers[curCategoryInt].InitDependencyLines(in techTreeNodes, in mapping);
        }
    }

    /// <summary>
    /// The order matters. The primary helper must rebuild tierIndices before selection uses them.
    /// _curCategory and _categoryMapping must be set before RefreshState and
    /// SelectNodeInCategoryTier read them. The neighbours must be known before their nodes are
    /// built.
    /// </summary>
    public void InitForCategory(Unlock.TechCategory category)
    {
        //Deactivate nodes that weren't in the previous category
        for (int i = 0; i < techTreeNodes.Length; ++i)
        {
            if (techTreeNodes[i] != null)
            {
                techTreeNodes[i].Hide();
            }
        }

        _visibleCategories.Clear();
        _tierScrollPositions.Clear();

        //First, init the node positions and mappings and everything
        int curCategoryInt = (int)category;

        InitForCategoryHelper(category, true);

        //Then, figure out our neighboring categories
        GetNeighboringCategories(category, out _prevCategory, out _nextCategory);
        
        // Neighbour nodes are created and refreshed but not indexed, and their containers are
        // hidden below.
        InitForCategoryHelper(_prevCategory, false);
        InitForCategoryHelper(_nextCategory, false);

        _visibleCategories.Add((int)_prevCategory);
        _visibleCategories.Add((int)category);
        _visibleCategories.Add((int)_nextCategory);

        _categoryMapping = categoryContainers[curCategoryInt].categoryMapping;

        //Enable the right category container and deactivate the others
        for (int i = 0; i < categoryContainers.Length; ++i)
        {
            if (i == curCategoryInt)
            {
                categoryContainers[i].SetActive();
            }
            else
            {
                categoryContainers[i].Hide();
            }
        }

        scrollXfm.anchoredPosition = new Vector2(0, 0);
        _curCategory = category;
        RefreshState();

        //try to set the initial selection
        bool selectResult = false;
        // For a non-empty category, the cursor lands on the first node of the last selected tier.
        // An empty category clears the cursor, which in turn clears the sidebar in
        // HandleConfirmSelection.
        if (_categoryMapping.Count > 0)
        {
            selectResult = SelectNodeInCategoryTier(_lastSelectedTier, true);
        }
        else
        {
            HandleCursorChange(-1, ENodeType.Tech);
            selectResult = true;
        }
        
        if (selectResult)
        {
            HandleConfirmSelection();
        }
    }

    /// <summary>
    /// Picks a node in the current category for a tier: the first entry by default, otherwise the
    /// first or last entry of the tier (isFirst). If that tier is empty, the search moves outward
    /// from _lastSelectedTier, down first and then up. The node is selected only when its required
    /// tier is already available. Otherwise nothing changes and false is returned. The category
    /// mapping must not be empty.
    /// </summary>
    private bool SelectNodeInCategoryTier(int tier, bool onlyUnlocked = false, bool isFirst = true, bool autoScroll = true)
    {
        int unlockId = WELVEREL_Utils.First(_categoryMapping);
        if (tier >= 0)
        {
            int curTierIndex = isFirst ? tierIndices[tier].x : tierIndices[tier].y;
            if (curTierIndex < 0) //current tier has no entries!
            {
                //Try up then down
                if (TryGetNextTierWithEntries(false, out var tierBounds) || TryGetNextTierWithEntries(true, out tierBounds))
                {
                    curTierIndex = isFirst ? tierBounds.x : tierBounds.y;
                }
            }

            if (curTierIndex >= 0 && curTierIndex < _categoryMapping.Count)
            {
                unlockId = _categoryMapping[curTierIndex];
            }
        }

        if (TechTreeState.instance.HasTier(techTreeNodes[unlockId].myUnlock.requiredTier))
        {
            HandleCursorChange(unlockId, ENodeType.Tech);
            if (autoScroll)
            {
                HandleAutoScroll(unlockId);
            }
            return true;
        }
        return false;
    }

    public void RefreshState(Unlock selectedUnlock = null)
    {
        // _maxDisplayedTier limits vertical navigation and header indices.
        TechTreeState.ResearchTier maxTier = TechTreeState.instance.GetMaxDiscoveredTier();
        // The lowest displayed tier is Tier1, so early tiers stay visible even before anything is
        // discovered. Discovered techs in the current category can raise the maximum further.
        _maxDisplayedTier = (maxTier == TechTreeState.ResearchTier.NONE ? 0 : maxTier.ToIndex());
        if (_maxDisplayedTier < (int)TechTreeState.ResearchTier.Tier1)
        {
            _maxDisplayedTier = (int)TechTreeState.ResearchTier.Tier1;
        }

        // Only discovered techs in the current category can raise the limit. Techs in neighbour
        // categories are ignored.
        var mapping = categoryContainers[(int)_curCategory].categoryMapping;
        for (int i = 0; i < mapping.Count; ++i)
        {
            Unlock curUnlock = techTreeNodes[mapping[i]].myUnlock;

            if (!curUnlock.discovered) continue;

            int curTier = Extension_TechTree.ToIndex(curUnlock.requiredTier);
            if (_maxDisplayedTier < curTier)
            {
                _maxDisplayedTier = curTier;
            }
        }


        for (int i = 0; i < techTreeNodes.Length; ++i)
        {
            if (techTreeNodes[i] != null)
            {
                techTreeNodes[i].RefreshState();
            }
        }

        // Only the previous, current and next containers are refreshed. The others stay hidden.
        for (int i = 0; i < _visibleCategories.Count; ++i)
        {
            categoryContainers[_visibleCategories[i]].RefreshState(selectedUnlock);
        }

        RefreshActivateDeactivateButtons();
    }

    public void DeselectCursor()
    {
        HandleCursorChange(-1, ENodeType.Tech);
        HandleConfirmSelection();
    }

    /// <summary>
    /// Moves the cursor to an unlock id, or to nothing when the id is negative. Any pending
    /// purchase is cancelled while _lastCursor still points at the old node, because CancelPurchase
    /// reads it. A negative cursor returns before _lastSelectedTier is touched. For hero techs, the
    /// view scrolls to the tier's row and the tier header is highlighted.
    /// </summary>
    public void HandleCursorChange(int newCursor, ENodeType nodeType)
    {
        if (_lastSelectedTier >=0 && (_lastSelectedTier < tierUiList.Count) && tierUiList[_lastSelectedTier] != null)
        {
            tierUiList[_lastSelectedTier].SetCursorHighlight(false);
        }

        if(_lastCursor != newCursor)
        {
            CancelPurchase();
        }

        _lastCursor = newCursor;

        if(_lastCursor < 0)
        {
            return;
        }

        TechTreeState.ResearchTier tier;

        // Hero techs outside the built categories may have no node, so their tier is read from the
        // state array instead.
        if (techTreeNodes[newCursor] != null)
        {
            tier = techTreeNodes[newCursor].myUnlock.requiredTier;
        }
        else
        {
            tier = TechTreeState.instance.unlockStates[newCursor].unlockRef.requiredTier;
        }

        if (tier != TechTreeState.ResearchTier.NONE)
        {
            _lastSelectedTier = Extension_TechTree.ToIndex(tier);
            _parentUi.SelectQuickScrollButtonByTier(tier);

            if(nodeType == ENodeType.HeroTech)
            {
                AutoScrollToPosition(tierUiList[_lastSelectedTier].ScrollToPosition);
                tierUiList[_lastSelectedTier].SetCursorHighlight(true);
            }
        }
        else
        {
            Debug.LogWarning($"There was a problem getting the tier for the provided unlock! newCursor={newCursor}");
        }
    }

    /// <summary>
    /// Clears the sidebar mark and hides both purchase buttons for the old selection before the new
    /// one is stored.
    /// </summary>
    public void HandleSelectionChange(int newSelection)
    {
        if (_lastSelection >= 0)
        {
            if (techTreeNodes[_lastSelection] != null)
            {
                techTreeNodes[_lastSelection].RemoveAsSidebarSelection();
            }

            purchaseButtonCG.alpha = 0.0f;
            deactivateButtonCG.alpha = 0.0f;
            purchaseButtonXfm.anchoredPosition = Vector2.zero;
        }

        _lastSelection = newSelection;
    }

    /// <summary>
    /// Uses the neighbours computed in the last InitForCategory call.
    /// </summary>
    public void HandleCategoryChange(bool goRight)
    {
        InitForCategory(goRight ? _nextCategory : _prevCategory);
    }

    /// <summary>
    /// Moves left or right within the run of the current tier in the mapping. Stepping past the
    /// left edge selects the hero tech of this tier, or of the nearest tier above that has one.
    /// Stepping past the right edge opens the quick-scroll bar for the node's tier. Returns whether
    /// anything moved, which decides whether the tick sound plays.
    /// </summary>
    private bool NavigateCursorHorizontal(bool moveRight)
    {
        //Handle a selected header tab!
        if (_isNavigatingQuickBar)
        {
            if (!moveRight)
            {
                _isNavigatingQuickBar = false;
                // Returning from the quick bar lands on the last node of the tier (isFirst false),
                // which is the one nearest the bar.
                bool wasSelected = SelectNodeInCategoryTier(_lastSelectedTier, true, false);
                if (wasSelected)
                {
                    HandleConfirmSelection(true);
                    return wasSelected;
                }
                else
                {
                    //If select failed, go back to a hero tech
                    int coreTechIndex = TechTreeState.instance.coreTechIndices[_lastSelectedTier];
                    if (coreTechIndex >= 0)
                    {
                        UIManager.instance.techTreeMenu.SelectHeroTech(TechTreeState.instance.unlockStates[coreTechIndex].unlockRef);
                    }
                }
                return wasSelected;
            }
            else
            {
                return false;
            }
        }
        else if (GetSelectedNodeType() == ENodeType.HeroTech)
        {
            if (moveRight)
            {
                // Moving right from a hero tech enters its tier at the first node.
                bool wasSelected = SelectNodeInCategoryTier(GetSelectedUnlock().requiredTier.ToIndex(), true);
                if (wasSelected)
                {
                    HandleConfirmSelection(true);
                }
                return wasSelected;
            }
            return false;
        }

        if (_lastSelectedTier < 0)
        {
            return false;
        }
        Vector2Int bounds = tierIndices[_lastSelectedTier];
        if (bounds.x < 0)
        {
            return false;
        }

        // IndexOf returns -1 for a negative cursor, so moving right from no cursor targets mapping
        // index 0.
        int lastCursorIndexInMapping = _categoryMapping.IndexOf(_lastCursor);
        if (lastCursorIndexInMapping < 0 && _lastCursor >= 0)
        {
            Debug.LogError($"Couldn't find {_lastCursor} in mapping for {_curCategory} at tier {_lastSelectedTier}");
            return false;
        }

        int targetCursorIndexInMapping = lastCursorIndexInMapping + (moveRight ? 1 : -1);
        if (targetCursorIndexInMapping < bounds.x)
        {
            _parentUi.SelectHeroTech(GetBestHeroTechToNavigateTo(true, 1));
            return true;
        }
        else if (targetCursorIndexInMapping > bounds.y)
        {
            //Look for quick scroll button!, go right
            ref var curState = ref TechTreeState.instance.unlockStates[_categoryMapping[lastCursorIndexInMapping]];
            _isNavigatingQuickBar = true;
            _cursorToReturnToFromQuickBar = _lastCursor;
            // The cursor is cleared so that no tech node stays highlighted while the quick bar has
            // focus.
            DeselectCursor();
            _parentUi.SelectQuickScrollButtonByTier(curState.tier);
            return true;
        }
        else
        {
            _isNavigatingQuickBar = false;
            HandleCursorChange(targetCursorIndexInMapping < 0? targetCursorIndexInMapping : _categoryMapping[targetCursorIndexInMapping], ENodeType.Tech);
            HandleConfirmSelection();
            return true;
        }
    }

    /// <summary>
    /// Steps one tier at a time from _lastSelectedTier, not from a caller's tier, until it finds a
    /// tier with entries. It fails at index 0 or past _maxDisplayedTier. On failure the last bounds
    /// read, or (-1,-1), are left in tierBounds.
    /// </summary>
    private bool TryGetNextTierWithEntries(bool moveUp, out Vector2Int tierBounds)
    {
        int nextTier = _lastSelectedTier;
        tierBounds = new Vector2Int(-1, -1);
        do
        {
            nextTier += moveUp ? 1 : -1;
            if(nextTier < 0 || nextTier > _maxDisplayedTier)
            {
                return false;
            }

            tierBounds = tierIndices[nextTier];
        } while (tierBounds.x < 0);

        return true;
    }

    /// <summary>
    /// Scans tiers from the selected one (or the next one) in steps of direction and returns the
    /// first tier UI that has a hero tech. Returns null when the list edge is reached first.
    /// </summary>
    private Unlock GetBestHeroTechToNavigateTo(bool startFromCurrent, int direction)
    {
        for(int i = startFromCurrent ? 0 : 1; i < tierUiList.Count; ++i)
        {
            int targetIndex = _lastSelectedTier + (i * direction);
            if (targetIndex < 0 || targetIndex >= tierUiList.Count)
            {
                break;
            }

            if(tierUiList[targetIndex].TierHeroTech != null)
            {
                return tierUiList[targetIndex].TierHeroTech;
            }
        }
        return null;
    }

    /// <summary>
    /// Moving up or down either cycles quick-scroll buttons, moves between hero techs, or jumps to
    /// the node in the nearest non-empty tier whose treePosition is closest to the current one.
    /// Example: current position 3 and candidates at 1, 4 and 6 give differences of 2, 1 and 3, so
    /// the node at 4 wins. Ties keep the earlier node.
    /// </summary>
    private bool NavigateCursorVertical(bool moveUp)
    {
        if (_isNavigatingQuickBar)
        {
            bool navigateResult;
            if (moveUp)
            {
                navigateResult = _parentUi.SelectNextQuickScrollButton();
            }
            else
            {
                navigateResult = _parentUi.SelectPreviousQuickScrollButton();
            }

            if (navigateResult)
            {
                // The selected tier follows the quick-scroll button so that leaving the bar lands
                // in the matching tier.
                var tier = TechTreeQuickScrollButton.SelectedButton.ProdTerminalConfig.tiers[0].unlockedTier;
                _lastSelectedTier = tier.ToIndex();
            }
            return navigateResult;
        }

        Unlock selectedUnlock = GetSelectedUnlock();
        if (selectedUnlock != null && selectedUnlock.isCoreTech)
        {
            Unlock newHeroTech = GetBestHeroTechToNavigateTo(false, moveUp ? 1 : -1);
            if (newHeroTech != null)
            {
                _parentUi.SelectHeroTech(newHeroTech);
                return true;
            }
            else
            {
                return false;
            }
        }

        int nextIndex = -1;

        Vector2Int nextTierBounds = new Vector2Int(-1, -1);
        if(_lastCursor >= 0)
        {
            TryGetNextTierWithEntries(moveUp, out nextTierBounds);
        }

        //Next mapping index 
        if(_lastCursor < 0 || nextTierBounds.x < 0)
        {
            int nextTier = _lastSelectedTier + (moveUp ? 1 : -1);
            if(nextTier < 0 || nextTier > _maxDisplayedTier)
            {
                return false;
            }

            // Encodes a tier header as a negative index: tier 0 becomes -1, tier 2 becomes -3. The
            // value is clamped to the range -1 - _maxDisplayedTier to -1. Any negative result is
            // then turned away by the check below, which leaves the cursor unchanged.
            int newIndex = -1 - nextTier;
            if(newIndex >= 0)
            {
                newIndex = -1;
            }
            else if(newIndex < (-1 - _maxDisplayedTier))
            {
                newIndex = -1 - _maxDisplayedTier;
            }

            nextIndex = newIndex;
        }
        else
        {
            float oldPos = _lastCursor < 0? 0f : techTreeNodes[_lastCursor].myUnlock.treePosition;
            float closestXDif = float.MaxValue;
            int newIndex = nextTierBounds.x;

            for (int i = nextTierBounds.x; i <= nextTierBounds.y; ++i)
            {
                int areaIndex = _categoryMapping[i];

                Unlock newUnlock = techTreeNodes[areaIndex].myUnlock;

                float xDif = WELVEREL_Utils.Abs(oldPos - newUnlock.treePosition);
                if (xDif < closestXDif)
                {
                    closestXDif = xDif;
                    newIndex = areaIndex;
                }
            }

            nextIndex = newIndex;
        }

        if(nextIndex < 0)
        {
            return false;
        }

        if(nextIndex == _lastCursor)
        {
            return false;
        }

        // The scroll starts before the cursor moves. HandleAutoScroll reads the target node
        // directly, so the order does not change the target.
        HandleAutoScroll(nextIndex);

        //Regardless of whether we find anything, we'll want to move
        HandleCursorChange(nextIndex, ENodeType.Tech);
        HandleConfirmSelection();

        return true;
    }

    public void HandleJoystickInput()
    {
        if (InputHandler.instance.GetRepeatingUINavigationInput(out var uiDirectional))
        {

            // With a diagonal input both moves run, and only the vertical result decides whether
            // the tick plays.
            bool direction = false;

            //Go left/right and center the scroll view on that node
            if (uiDirectional.x != 0)
            {
                direction = NavigateCursorHorizontal(uiDirectional.x>0);
            }

            if (uiDirectional.y != 0)
            {
                direction = NavigateCursorVertical(uiDirectional.y>0);
            }

            if (direction)
            {
                Player.instance.audio.cursorTickSlow.PlayRandomClip(true);
            }

        }
    }

    /// <summary>
    /// A negative cursor clears the selection and the sidebar. Otherwise the node under the cursor
    /// is confirmed for the sidebar and the buttons are refreshed for it.
    /// </summary>
    public void HandleConfirmSelection(bool playSound = false)
    {
        if (_lastCursor < 0)
        {
            HandleSelectionChange(_lastCursor);
            UIManager.instance.techTreeMenu.SetSidebarInfo(null);
            return;
        }

        if (playSound)
        {
            Player.instance.audio.pauseMenuConfirm.PlayRandomClip(true);
        }

        TechTreeNode selectedNode = techTreeNodes[_lastCursor];
        if (selectedNode != null)
        {
            selectedNode.ConfirmSelectionForSidebar();
        }

        RefreshActivateDeactivateButtons();
    }

    /// <summary>
    /// Acts on _lastSelection, not on the cursor. An active tech is deactivated, except when it
    /// needs no cores, which plays a build error instead. An inactive tech is researched only if
    /// CanResearchTech allows it. After each success, the sidebar is reloaded so that it shows the
    /// new state.
    /// </summary>
    public void HandlePurchaseAction()
    {
        if(_lastSelection < 0)
        {
            Debug.LogError($"Attempting to purchase research selection when selecting a tier header {_lastSelection}!");
            Player.instance.audio.error.PlayRandomClip(true);
        }
        else if (TechTreeState.instance.unlockStates[_lastSelection].isActive)
        {
            if (TechTreeState.instance.unlockStates[_lastSelection].unlockRef.coresNeeded.Count == 0)
            {
                Player.instance.audio.buildError.PlayRandomClip(true);
                return;
            }

            Player.instance.audio.techTreeDeactivated.PlayRandomClip(true);
            TechTreeState.instance.TryDeactivateTech(_lastSelection);
            UIManager.instance.techTreeMenu.SetSidebarInfo(TechTreeState.instance.unlockStates[_lastSelection].unlockRef);
        }
        else if (!TechTreeState.instance.CanResearchTech(_lastSelection))
        {
            Debug.LogError($"Not able to activate unlock at {TechTreeState.instance.unlockStates[_lastSelection].unlockRef}!");
            Player.instance.audio.error.PlayRandomClip(true);
        }
        else
        {
            Debug.Log($"Activating unlock {TechTreeState.instance.unlockStates[_lastSelection].unlockRef}!", TechTreeState.instance.unlockStates[_lastSelection].unlockRef);
            Player.instance.audio.techTreeActivated.PlayRandomClip(true);
            TechTreeState.instance.TryResearchTech(_lastSelection);
            UIManager.instance.techTreeMenu.SetSidebarInfo(TechTreeState.instance.unlockStates[_lastSelection].unlockRef);
        }
    }

    private ENodeType GetSelectedNodeType()
    {
        Unlock selectedUnlock = GetSelectedUnlock();
        if (selectedUnlock == null)
        {
            return ENodeType.None;
        }

        if (selectedUnlock.isCoreTech)
        {
            return ENodeType.HeroTech;
        }

        return ENodeType.Tech;
    }

    /// <summary>
    /// Controller-only: with mouse input the view is not moved for the user.
    /// </summary>
    public void AutoScrollToPosition(float scrollTarget)
    {  
        if (FlowManager.instance.useController)
        {
            StartCoroutine(AutoScrollToTarget(scrollTarget, true));
        }
    }

    public void AutoScrollToProductionTerminal(ProdTerminalConfig prodTerminalConfig, float scrollTarget)
    {
        // Unlike node scrolling, this runs for mouse input too and places the target at the top
        // rather than the centre. The node is then selected without a second scroll.
        StartCoroutine(AutoScrollToTarget(scrollTarget, false));

        TechTreeState.ResearchTier tier = prodTerminalConfig.tiers[0].unlockedTier;
        if(SelectNodeInCategoryTier(tier.ToIndex(), false, true, false))
        {
            HandleConfirmSelection();
        }
    }

    private void HandleAutoScroll(int newIndex)
    {
        if (FlowManager.instance.useController)
        {
            if (newIndex < techTreeNodes.Length)
            {
                StartCoroutine(AutoScrollToTarget(techTreeNodes[newIndex].xfm.anchoredPosition.y, true));
            }
        }
    }

    /// <summary>
    /// Converts a content y into a scroll offset, optionally centred, then eases to it over
    /// AUTO_SCROLL_TIME. Example: target 900, viewport 800 and content 2000 give -900 + 400 = -500,
    /// inside the clamp range of -1200 to 0. Easing is 1 - (1 - t)^4, so halfway through time the
    /// scroll has covered 93.75% of the distance.
    /// </summary>
    private System.Collections.IEnumerator AutoScrollToTarget(float scrollTarget, bool center)
    {
        actualScrollTarget = -scrollTarget;
        if(center)
        {
            actualScrollTarget += (viewport.rect.height / 2.0f);
        }

        //clamp target position to the scrollable range
        actualScrollTarget = Mathf.Clamp(actualScrollTarget, -(scrollContent.rect.height - viewport.rect.height), 0);

        // A second request only updates the shared target and restarts the timer from the current
        // offset. The running coroutine picks these up on its next frame.
        if (autoScrolling)
        {
            currentScrollOffset = scrollContent.anchoredPosition.y;
            scrollStartTime = Time.time;
            yield break;
        }
        
        autoScrolling = true;
        scrollStartTime = Time.time;
        currentScrollOffset = scrollContent.anchoredPosition.y;
        while (scrollStartTime + AUTO_SCROLL_TIME > Time.time)
        {
            // ResetScrollView clears autoScrolling, which stops this loop from moving content and
            // skips the final snap.
            if (autoScrolling)
            {
                float timeInAutoscroll = (Time.time - scrollStartTime) / AUTO_SCROLL_TIME;
                timeInAutoscroll = 1f - Mathf.Pow(1 - timeInAutoscroll, 4);

                Vector2 scrollVec = scrollContent.anchoredPosition;
                scrollVec.y = Mathf.Lerp(currentScrollOffset, actualScrollTarget, timeInAutoscroll);
                scrollContent.anchoredPosition = scrollVec;
            }

            yield return null;
        }
        
        // Snaps exactly onto the target, because the last eased frame may fall short of it.
        if(autoScrolling)
        {
            Vector2 scrollVec = scrollContent.anchoredPosition;
            scrollVec.y = actualScrollTarget;
            scrollContent.anchoredPosition = scrollVec;
        }

        autoScrolling = false;
    }

    public void ResetScrollView()
    {
        autoScrolling = false;
        // Puts both the scrollbar and the content back at 0, so the view returns to the scroll
        // origin.
        scrollbarVert.value = 0;
        Vector2 scrollVec = scrollContent.anchoredPosition;
        scrollVec.y = 0;
        scrollContent.anchoredPosition = scrollVec;
    }

    /// <summary>
    /// Shows at most one of the purchase and deactivate buttons, because canActivate requires an
    /// inactive tech and canDeactivate an active one. Both share purchaseButtonXfm, placed half the
    /// node size plus 25 units right of the node. Example: a node at (100,-200) with size (80,60)
    /// puts the button at (165,-170).
    /// </summary>
    public void RefreshActivateDeactivateButtons()
    {
        TechTreeNode selectedUnlock = null;
        if (_lastCursor >= 0 && _lastCursor < techTreeNodes.Length)
        {
            selectedUnlock = techTreeNodes[_lastCursor];
        }

        if (selectedUnlock == null)
        {
            purchaseButtonCG.alpha = 0.0f;
            deactivateButtonCG.alpha = 0.0f;
            return;
        }

        var state = TechTreeState.instance;
        ref var curState = ref state.unlockStates[selectedUnlock.unlockId];
        Vector2 size = selectedUnlock.xfm.sizeDelta;

        bool canActivate = state.HasTier(curState.tier) && !curState.isActive && state.CanResearchTech(selectedUnlock.unlockId);
        if (canActivate)
        {
            deactivateButtonCG.alpha = 0.0f;
            purchaseButtonCG.alpha = 1.0f;
            purchaseButtonXfm.anchoredPosition = selectedUnlock.xfm.anchoredPosition + 0.5f * size + (25.0f * Vector2.right);
        }

        bool canDeactivate = curState.isActive && GameState.instance.techDeactivationEnabled;
        if (canDeactivate)
        {
            purchaseButtonCG.alpha = 0.0f;
            deactivateButtonCG.alpha = 1.0f;
            purchaseButtonXfm.anchoredPosition = selectedUnlock.xfm.anchoredPosition + 0.5f * size + (25.0f * Vector2.right);
        }

        if (!canDeactivate && !canActivate)
        {
            purchaseButtonCG.alpha = 0.0f;
            deactivateButtonCG.alpha = 0.0f;
        }
    }

    /// <summary>
    /// Does nothing when the cursor is negative, out of range, or on an id whose node has not been
    /// created.
    /// </summary>
    public void StartPurchase()
    {
        TechTreeNode selectedUnlock = null;
        if (_lastCursor >= 0 && _lastCursor < techTreeNodes.Length)
        {
            selectedUnlock = techTreeNodes[_lastCursor];
        }

        if (selectedUnlock != null)
        {
            selectedUnlock.TryStartActivateDeactivate();
        }
    }

    public void CancelPurchase()
    {
        TechTreeNode selectedUnlock = null;
        if (_lastCursor >= 0 && _lastCursor < techTreeNodes.Length)
        {
            selectedUnlock = techTreeNodes[_lastCursor];
        }

        if (selectedUnlock != null)
        {
            selectedUnlock.CancelActivateDeactivate();
        }
    }

    public Unlock GetSelectedUnlock()
    {
        if (_lastCursor < 0 || _lastCursor >= TechTreeState.instance.unlockStates.Length)
        {
            return null;
        }

        return TechTreeState.instance.unlockStates[_lastCursor].unlockRef;
    }

    /// <summary>
    /// Returns null for an id whose node has not been created by any category initialisation.
    /// </summary>
    public TechTreeNode GetNodeByUnlock(int unlockId)
    {
        return techTreeNodes[unlockId];
    }

    public TechTreeNode GetNodeByUnlock(Unlock unlock)
    {
        return techTreeNodes[unlock.uniqueId];
    }
}
