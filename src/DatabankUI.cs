/*
 * Runs the databank menu, which has a sidebar of nested category cards and a panel listing the
 * entries of the selected category. HardRefresh is the central rebuild. It files newly discovered
 * entries from GameState into a per-category map, returns every card to its pool, redraws the
 * sidebar in tree order through DrawAll, and refills the entry panel. Category and entry cards are
 * reused through stack pools. The left stick moves the category selection, and the right stick
 * scrolls or steps through entries. SoftRefresh keeps the scroll positions and the highlighted
 * entry in line with that selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FMODUnity;

public class DatabankUI : CarouselMenu
{
    [SerializeField] KnowledgePanelUI myKnowledgePanel;
    [SerializeField] DatabankLogsList myLogsPanel;
    [Header("Prefabs")]
    [SerializeField] DatabankEntryCard entryCardPrefab;
    [SerializeField] DatabankCategoryCard categoryCardPrefab;
    [Space(10)]
    [SerializeField] float categoryHeight = 32.5f;
    /// <summary>
    /// Indent per nesting level. A card at depth d is shifted by (d - 1) * xOffset, so top-level
    /// cards sit at 0 and their children at 15.
    /// </summary>
    [SerializeField] float xOffset = 15;
    [Header("Category Sidebar")]
    [SerializeField] RectTransform categoryContainer;
    [SerializeField] RectTransform categoryViewport;
    [SerializeField] Scrollbar categoryScrollbar;
    /// <summary>
    /// Scrollbar units per second for right-stick scrolling, before the scaling by content size in
    /// ProcessJoystick.
    /// </summary>
    [SerializeField] float joystickScrollbarSpeed = 0.3f;
    [Header("Info Panel")]
    [SerializeField] CanvasGroup infoPanelMask;
    [SerializeField] TextMeshProUGUI categoryTitle;
    [SerializeField] RectTransform entryContainer;
    [SerializeField] RectTransform entryViewport;
    [SerializeField] Scrollbar entryScrollbar;

    Stack<DatabankEntryCard> inactiveCards = new Stack<DatabankEntryCard>();
    List<DatabankEntryCard> activeCards = new List<DatabankEntryCard>();
    /// <summary>
    /// Entries already filed into discoveredEntries, so repeated HardRefresh calls never add an
    /// entry to a list twice.
    /// </summary>
    HashSet<DatabankEntryData> createdCards = new HashSet<DatabankEntryData>();
    /// <summary>
    /// Maps each category to the entries filed directly under it. AddNewCategory also gives
    /// ancestor categories a key, with an empty list, so lookups on them succeed.
    /// </summary>
    Dictionary<DatabankCategoryData, List<DatabankEntryData>> discoveredEntries = new Dictionary<DatabankCategoryData, List<DatabankEntryData>>();
    List<DatabankEntryData> sortedDiscoveredEntries = new List<DatabankEntryData>();

    Stack<DatabankCategoryCard> inactiveCategories = new Stack<DatabankCategoryCard>();
    List<DatabankCategoryCard> activeCategories = new List<DatabankCategoryCard>();

    /// <summary>
    /// Categories that have at least one unread entry. HardRefresh rebuilds this set, and it drives
    /// the new marker on category cards.
    /// </summary>
    HashSet<DatabankCategoryData> hasNewFlagCats = new HashSet<DatabankCategoryData>();
    /// <summary>
    /// Categories in the order they were drawn in the sidebar. _selectedCatIndex indexes into this
    /// list for controller navigation.
    /// </summary>
    List<DatabankCategoryData> orderedCatList = new List<DatabankCategoryData>();
    List<float> scrollbarThresholds = new List<float>();
    /// <summary>
    /// Collapse state per category. A missing key counts as expanded.
    /// </summary>
    Dictionary<DatabankCategoryData, bool> collapsedCategories = new Dictionary<DatabankCategoryData, bool>();

    /// <summary>
    /// The entry list counts as scrollable only when its scrollbar size is below this. At 0.95 or
    /// more, the right stick steps entries instead of scrolling.
    /// </summary>
    const float SCROLLBAR_USAGE_THRESHOLD = 0.95f;

    float leftJoystickStartTime;
    float rightJoystickStartTime;
    bool leftJoystickUseShortWait;
    /// <summary>
    /// The last directions are overwritten every frame, so releasing a stick makes the next push
    /// count as a fresh press.
    /// </summary>
    Direction_4Way lastLeftStickDirection;
    Direction_4Way lastRightStickDirection;

    /// <summary>
    /// Index into orderedCatList of the controller-selected category. It is clamped on each stick
    /// step.
    /// </summary>
    int _selectedCatIndex;

    DatabankCategoryData _selectedCategory;

    /// <summary>
    /// Index of the highlighted entry within the selected category's list. It is reset to 0
    /// whenever the left stick changes category.
    /// </summary>
    int selectedEntry;

    public DatabankCategoryData selectedCategory { get { return _selectedCategory; } }
    public DatabankCategoryData hoveredCategory { get; private set; }

    bool validCatSelected { get { return selectedCategory != null; } }
    float offsetY;

    protected override void Start()
    {
        base.Start();
        HardRefresh();
    }

    public override void ProcessInput()
    {
        if (!isOpen || !CanRecieveInput)
            return;
        // Cancel or exit closes the whole carousel and skips stick handling for this frame.
        if (InputHandler.instance.UICancel || InputHandler.instance.ExitDatabank)
        {
            Close(true);
            return;
        }

        ProcessJoystick();
        ProcessButtons();
    }

    public override void SoftRefresh()
    {
        if (!hasFocus)
            return;
        foreach (DatabankCategoryCard card in activeCategories)
            card.Refresh(false, hasNewFlagCats.Contains(card.myCategory));

        if (FlowManager.instance.useController)
        {
            // Scrolls the sidebar so the selected category sits at the middle of the viewport. For
            // example, index 10 at 32.5 gives 325, and subtracting half of a 200 viewport gives
            // 225. With a 600 container, maxY is 400, so the value is 1 - 225/400 = 0.4375,
            // clamped to 0..1.
            float maxY = categoryContainer.rect.height - categoryViewport.rect.height;
            float curY = Mathf.Abs(_selectedCatIndex * categoryHeight);
            //center raycatcher to scrollbar
            curY = curY - categoryViewport.rect.height / 2;
            categoryScrollbar.value = Mathf.Clamp01(1 - curY / maxY);

            // Only when the entry list really scrolls does its scroll position choose the
            // highlighted entry.
            if (entryScrollbar.gameObject.activeInHierarchy && entryScrollbar.size < SCROLLBAR_USAGE_THRESHOLD)
            {
                float maxScrollOffset = entryContainer.rect.height - entryViewport.rect.height;
                scrollbarThresholds.Clear();
                for (int i = 0; i < activeCards.Count; i++)
                {
                    DatabankEntryCard card = activeCards[i];
                    // A card with a larger vertical offset gets a lower threshold.
                    float threshold = Mathf.Clamp01(((maxScrollOffset - Mathf.Abs(card.rect.anchoredPosition.y)) + (750 - entryContainer.rect.height * 0.5f)) / maxScrollOffset);
                    if (i > 0)
                        scrollbarThresholds[i - 1] = threshold + (scrollbarThresholds[i - 1] - threshold) * 0.5f;
                    scrollbarThresholds.Add(threshold);
                }
                // The first card whose threshold lies below the scrollbar value is highlighted. If
                // none does, the selection stays as it was.
                for (int i = 0; i < scrollbarThresholds.Count; i++)
                {
                    if (entryScrollbar.value > scrollbarThresholds[i])
                    {
                        selectedEntry = i;
                        SetEntry(selectedEntry);
                        break;
                    }
                }
            }
        }
    }
    public override void HardRefresh()
    {
        base.HardRefresh();
        // Sorting a copy leaves the order of GameState's own list untouched.
        sortedDiscoveredEntries.Clear();
        sortedDiscoveredEntries.AddRange(GameState.instance.discoveredDatabankEntries);
        sortedDiscoveredEntries.Sort(CompareTo);
        hasNewFlagCats.Clear();
        foreach (DatabankEntryData data in sortedDiscoveredEntries)
        {
            if (data != null)
            {
                DatabankCategoryData cat = data.category;
                // Only entries not yet filed and with a category are handled. The category and its
                // ancestors are registered first so that discoveredEntries[cat] exists before the
                // Add.
                if (!createdCards.Contains(data) && cat != null)
                {
                    AddNewCategory(cat);

                    createdCards.Add(data);
                    discoveredEntries[cat].Add(data);
                }
                else if (cat == null) Debug.LogError($"discovered data {data} has null category.");
                // The unread check runs for every entry, including ones filed earlier, because
                // hasNewFlagCats was cleared above.
                if (!GameState.instance.EntryRead(data))
                    hasNewFlagCats.Add(cat);
            }
        }
        // Every category card goes back to the pool before DrawAll redraws the sidebar from
        // scratch.
        HardClearCategories();
        DrawAll(sortedDiscoveredEntries);
        foreach (DatabankCategoryCard card in activeCategories)
            card.Refresh(true, hasNewFlagCats.Contains(card.myCategory));

        // In controller mode, the category at the stored index is picked when none is selected.
        // SetCategory runs a nested HardRefresh, which sees a selected category and so does not
        // come back here.
        if (FlowManager.instance.useController && selectedCategory == null && _selectedCatIndex >= 0 && _selectedCatIndex < orderedCatList.Count)
            SetCategory(orderedCatList[_selectedCatIndex]);
        
        if (validCatSelected)
        {
            WELVEREL_Utils.ToggleEverything(infoPanelMask, true);
            WELVEREL_Utils.SetLocFormatStringFromHash(categoryTitle, selectedCategory.titleHash);
            HardClearEntries();
            List<DatabankEntryData> entries = discoveredEntries[selectedCategory];
            foreach (DatabankEntryData entry in entries)
            {
                DatabankEntryCard card = MakeNewDatabankEntry(entry);
                // Keeps the cards in list order among the container's children.
                card.transform.SetAsLastSibling();
            }
            if (entries.Count > 0)
            {
                SetEntry(selectedEntry);
                // The clamp lets an out-of-range index still choose a panel. For example,
                // selectedEntry 5 with 3 entries uses index 2.
                myKnowledgePanel.Set(entries[Mathf.Clamp(selectedEntry, 0, entries.Count - 1)].knowledgePanel);
            }
            else
            {
                // A category with no direct entries, such as an ancestor registered by
                // AddNewCategory, hides the info panel.
                WELVEREL_Utils.ToggleEverything(infoPanelMask, false);
            }
        }
        else
        {
            WELVEREL_Utils.ToggleEverything(infoPanelMask, false);
            categoryTitle.text = "";
        }
    }
    public override void OnOpen()
    {
        base.OnOpen();
        PlayerQuestSystem.instance.OnOpenMenu(QuestStatusAction.QuestMenus.DataBank);
        HardRefresh();
    }
    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
    }
    public override void Close(bool closeCarousel = false)
    {
        // The close sound plays only when the menu is open and the whole carousel is closing. It
        // runs before base.Close changes that state.
        if (isOpen && closeCarousel)
            Player.instance.audio.pauseMenuClose.PlayRandomClip();
        base.Close(closeCarousel);
    }
    /// <summary>
    /// Entry order puts nulls first, sorts entries of the same category by translated title, and
    /// otherwise follows category order. The result therefore depends on the current language.
    /// </summary>
    public static int CompareTo(DatabankEntryData me, DatabankEntryData entry)
    {
        if (me == null || entry == null)
        {
            if (me != null)
                return 1;
            if (entry != null)
                return -1;
            return 0;
        }
        if (entry.category == me.category)
            return LocsUtility.TranslateStringFromHash(me.titleHash).CompareTo(LocsUtility.TranslateStringFromHash(entry.titleHash));
        return CompareTo(me.category, entry.category);
    }
    /// <summary>
    /// Category order is a depth-first walk of the tree, with siblings sorted by translated title
    /// and each parent ahead of its descendants. Two top-level categories share a null parent and
    /// compare by title.
    /// </summary>
    public static int CompareTo(DatabankCategoryData me, DatabankCategoryData entry)
    {
        if (me == null || entry == null)
        {
            if (me != null)
                return 1;
            if (entry != null)
                return -1;
            return 0;
        }
        if (entry.parent == me.parent)
            return LocsUtility.TranslateStringFromHash(me.titleHash).CompareTo(LocsUtility.TranslateStringFromHash(entry.titleHash));
        DatabankCategoryData commonParent = GetCommonCategoryParent(me, entry);
        if (commonParent == null)
            return CompareTo(GetTopMostCategory(me), GetTopMostCategory(entry));
        // A category sorts before any of its descendants.
        if (commonParent == me)
            return -1;
        if (commonParent == entry)
            return 1;
        // Climbs each side to its ancestor just below the common parent and compares those titles.
        // For example, with A > A1 and A > A2 > X, comparing A1 and X compares A1 against A2.
        DatabankCategoryData testCatA = me;
        while (testCatA.parent != commonParent)
            testCatA = testCatA.parent;
        DatabankCategoryData testCatB = entry;
        while (testCatB.parent != commonParent)
            testCatB = testCatB.parent;

        return LocsUtility.TranslateStringFromHash(testCatA.titleHash).CompareTo(LocsUtility.TranslateStringFromHash(testCatB.titleHash));
    }
    public void DrawAll(List<DatabankEntryData> entries)
    {
        // Sorting keeps each category's entries together and puts ancestors first, so the sidebar
        // can be drawn top-down in one pass.
        entries.Sort(CompareTo);
        DatabankCategoryData prevCat = null;
        // Starts 7 below the top, and each drawn card lowers offsetY by categoryHeight. Three
        // cards end at -104.5, so the container becomes 104.5 tall.
        offsetY = -7.0f;
        float offsetX = 0.0f;
        orderedCatList.Clear();
        for (int i = 0; i < entries.Count; i++)
        {
            DatabankEntryData currentEntry = entries[i];
            // Work happens only at category boundaries, because each category's entries are
            // contiguous after sorting.
            if (currentEntry.category != prevCat)
            {
                HandleCategoryChange(prevCat, currentEntry.category, ref offsetX, ref offsetY, ref orderedCatList);
                prevCat = currentEntry.category;
            }
        }
        categoryContainer.sizeDelta = new Vector2(categoryContainer.sizeDelta.x, Mathf.Abs(offsetY));
    }
    public static int GetCategoryDepth(DatabankCategoryData cat)
    {
        // Null counts as depth 1, the same as a top-level category.
        if (cat == null)
            return 1;
        int depth = 0;
        while (cat != null)
        {
            depth++;
            cat = cat.parent;
        }
        return depth;
    }
    public static DatabankCategoryData GetTopMostCategory(DatabankCategoryData cat)
    {
        if (cat == null)
            return null;

        DatabankCategoryData testCat = cat;
        while (testCat.parent != null)
            testCat = testCat.parent;
        return testCat;
    }
    /// <summary>
    /// Returns the deepest category that both share, counting a category as its own ancestor. For
    /// example, A and A &gt; B give A, and two categories under different roots give null.
    /// </summary>
    public static DatabankCategoryData GetCommonCategoryParent(DatabankCategoryData cat1, DatabankCategoryData cat2)
    {
        if (cat1 == null || cat2 == null)
            return null;

        int cat1Depth = GetCategoryDepth(cat1);
        int cat2Depth = GetCategoryDepth(cat2);
        // Lifts the deeper category until both depths match, then climbs both in step until they
        // meet.
        while (cat1Depth > cat2Depth)
        {
            cat1Depth--;
            cat1 = cat1.parent;
        }
        while (cat1Depth < cat2Depth)
        {
            cat2Depth--;
            cat2 = cat2.parent;
        }
        while (cat1 != null && cat2 != null)
        {
            if (cat1 == cat2)
                return cat1;
            cat1 = cat1.parent;
            cat2 = cat2.parent;
        }
        return null;
    }
    /// <summary>
    /// Draws the categories between the previous group and the new one. On the first call prevCat
    /// is null, so the shared parent is null and the whole path from the root is drawn.
    /// </summary>
    public void HandleCategoryChange(DatabankCategoryData prevCat, DatabankCategoryData newCat, ref float offsetX, ref float offsetY, ref List<DatabankCategoryData> orderedCatList)
    {
        DatabankCategoryData sharedParentCat = GetCommonCategoryParent(prevCat, newCat);
        List<DatabankCategoryData> categoryChain = new List<DatabankCategoryData>();
        DatabankCategoryData testCat = newCat;
        while (testCat != null && testCat != sharedParentCat)
        {
            // Inserting at 0 orders the chain from top to bottom, so parents are drawn above their
            // children.
            categoryChain.Insert(0, testCat);
            testCat = testCat.parent;
        }
        for (int i = 0; i < categoryChain.Count; i++)
        {
            testCat = categoryChain[i];
            bool isParent = testCat.parent == null;
            // Top-level categories are always drawn, and others only when no ancestor is
            // collapsed. DrawAll passes its own orderedCatList field as the ref argument, so the
            // additions land in that field.
            if (isParent || !ShouldCollapseCategory(testCat.parent))
            {
                orderedCatList.Add(testCat);
                DrawCategory(testCat, isParent, GetCategoryDepth(testCat), ref offsetY);
            }
        }
    }
    public void ToggleCollapse(DatabankCategoryData cat)
    {
        // A missing key reads as expanded, so the first toggle collapses the category. The full
        // rebuild then redraws the sidebar.
        if (!collapsedCategories.TryGetValue(cat, out bool value))
        {
            value = false;
            collapsedCategories.Add(cat, value);
        }
        collapsedCategories[cat] = !value;
        HardRefresh();
    }
    /// <summary>
    /// Walks up the ancestor chain recursively. It returns true if the category itself or any
    /// ancestor is collapsed.
    /// </summary>
    bool ShouldCollapseCategory(DatabankCategoryData testCat)
    {
        if (testCat == null)
            return false;
        if (collapsedCategories.TryGetValue(testCat, out bool isCollapsed) && isCollapsed)
            return true;
        return ShouldCollapseCategory(testCat.parent);
    }
    public void DrawCategory(DatabankCategoryData data, bool isParent, int catDepth, ref float offsetY)
    {
        DatabankCategoryCard card = MakeNewDatabankCategory(data);
        card.transform.SetParent(categoryContainer);
        // Indents by depth and places the card at the current running height.
        card.SetOffsets((catDepth - 1) * xOffset, offsetY);
        card.transform.SetAsLastSibling();
        offsetY -= categoryHeight;
    }
    public bool CategoryCollapseToggled(DatabankCategoryData cat)
    {
        // Reading an unknown category also stores false for it.
        if (!collapsedCategories.TryGetValue(cat, out bool isCollapsed))
        {
            isCollapsed = false;
            collapsedCategories.Add(cat, isCollapsed);
        }
        return isCollapsed;
    }
    void AddNewCategory(DatabankCategoryData newCat)
    {
        // Stops at null or at a category already registered, so each category gets exactly one
        // list.
        if (newCat == null || discoveredEntries.ContainsKey(newCat)) return;
        // Registers ancestors before the category itself, climbing until a category marked
        // topCategory.
        if (!newCat.topCategory)
            AddNewCategory(newCat.parent);
        discoveredEntries.Add(newCat, new List<DatabankEntryData>());
    }
    DatabankEntryCard MakeNewDatabankEntry(DatabankEntryData entry)
    {
        // Reuses a pooled card when one is available. Otherwise it creates one inactive card,
        // pushes it, and recurses, so all setup runs through the reuse path.
        if (inactiveCards.Count > 0)
        {
            DatabankEntryCard card = inactiveCards.Pop();
            card.transform.SetParent(entryContainer);
            card.Set(entry);
            card.gameObject.SetActive(true);
            activeCards.Add(card);
            return card;
        }
        else
        {
            DatabankEntryCard card = Instantiate(entryCardPrefab, entryContainer);
            card.gameObject.SetActive(false);
            inactiveCards.Push(card);
            return MakeNewDatabankEntry(entry);
        }
    }
    DatabankCategoryCard MakeNewDatabankCategory(DatabankCategoryData category)
    {
        if (inactiveCategories.Count > 0)
        {
            DatabankCategoryCard card = inactiveCategories.Pop();
            // Top-level categories are attached directly. For others, a card for the parent is
            // found among the active cards, and one is made recursively if none exists.
            if (category.topCategory)
            {
                card.transform.SetParent(categoryContainer);
                card.Set(category);
            }
            else
            {
                DatabankCategoryCard parentCategoryCard = null;
                foreach (DatabankCategoryCard testCard in activeCategories)
                    if (testCard.myCategory == category.parent)
                    {
                        parentCategoryCard = testCard;
                        break;
                    }
                if (parentCategoryCard == null)
                    parentCategoryCard = MakeNewDatabankCategory(category.parent);
                card.Set(category);
            }
            card.gameObject.SetActive(true);
            activeCategories.Add(card);
            // Every card is parented to the container and moved last, so sibling order follows
            // creation order.
            card.transform.SetParent(categoryContainer);
            card.transform.SetAsLastSibling();
            return card;
        }
        else
        {
            DatabankCategoryCard card = Instantiate(categoryCardPrefab, categoryContainer);
            card.gameObject.SetActive(false);
            inactiveCategories.Push(card);
            return MakeNewDatabankCategory(category);
        }
    }

    void HardClearEntries()
    {
        // Hides each card and pushes it onto the stack, so the most recently cleared card is
        // reused first.
        foreach (DatabankEntryCard card in activeCards)
        {
            card.gameObject.SetActive(false);
            inactiveCards.Push(card);
        }
        activeCards.Clear();
    }
    void HardClearCategories()
    {
        foreach (DatabankCategoryCard card in activeCategories)
        {
            card.gameObject.SetActive(false);
            inactiveCategories.Push(card);
        }
        activeCategories.Clear();
    }

    public void SetHoveredCategory(DatabankCategoryData cat)
    {
        hoveredCategory = cat;
    }

    void ProcessJoystick()
    {
        // Last frame's fast-repeat state picks the tick sound, so the step that begins fast repeat
        // still plays the slow tick.
        bool wasShort = leftJoystickUseShortWait;
        if (!hasFocus || !FlowManager.instance.useController)
        {
            leftJoystickUseShortWait = false;
            return;
        }
        Direction_4Way currentLeftDirection = Direction_4Way.None;
        if (JoystickHelper.stick1OverThreshold_y)
        {
            bool shouldRefresh = false;
            currentLeftDirection = InputHandler.instance.UIPrimaryAxes.y > 0 ? Direction_4Way.Up : Direction_4Way.Down;
            if (currentLeftDirection != Direction_4Way.None)
            {
                // A new direction steps at once and restarts the repeat timer.
                if (currentLeftDirection != lastLeftStickDirection)
                {
                    shouldRefresh = true;
                    leftJoystickStartTime = Time.unscaledTime;
                    leftJoystickUseShortWait = false;
                }
                else if (leftJoystickUseShortWait)
                {
                    // In fast repeat, one step happens each 0.1 / magnitude seconds. The part of
                    // the elapsed value past 1, scaled by that period, is kept as a head start for
                    // the next step. At half deflection the period is 0.2 s.
                    if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.1f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1)
                    {
                        leftJoystickStartTime = Time.unscaledTime - (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.1f / InputHandler.instance.UIPrimaryAxes.magnitude) - 1) * 0.1f / InputHandler.instance.UIPrimaryAxes.magnitude;
                        shouldRefresh = true;
                    }
                }
                else if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.24f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1)
                {
                    leftJoystickStartTime = Time.unscaledTime;
                    leftJoystickUseShortWait = true;
                    shouldRefresh = true;
                }
            }
            else leftJoystickUseShortWait = false;

            DatabankCategoryData prevCat = selectedCategory;

            if (shouldRefresh && (currentLeftDirection == Direction_4Way.Up || currentLeftDirection == Direction_4Way.Down) && orderedCatList.Count > 0)
            {
                switch (currentLeftDirection)
                {
                    case Direction_4Way.Up:
                        _selectedCatIndex--;
                        break;
                    case Direction_4Way.Down:
                        _selectedCatIndex++;
                        break;
                }
                int listSize = orderedCatList.Count;
                // Clamping at either end leaves the category unchanged, so SetCategory does
                // nothing and no tick plays.
                _selectedCatIndex = Mathf.Clamp(_selectedCatIndex, 0, listSize - 1);
                selectedEntry = 0;
                SetCategory(orderedCatList[_selectedCatIndex]);

                if (prevCat != selectedCategory)
                {
                    if (wasShort)
                        Player.instance.audio.cursorTickFast.PlayRandomClip();
                    else Player.instance.audio.cursorTickSlow.PlayRandomClip();
                }
            }
        }
        else
            leftJoystickUseShortWait = false;
        Direction_4Way currentRightDirection = Direction_4Way.None;
        if (JoystickHelper.stick2OverThreshold_y)
        {
            // Scroll mode moves the scrollbar continuously. SoftRefresh then derives the
            // highlighted entry from its value.
            if (entryScrollbar.gameObject.activeInHierarchy && entryScrollbar.size < SCROLLBAR_USAGE_THRESHOLD)
            {
                int signs = InputHandler.instance.UISecondaryAxes.y > 0 ? 1 : -1;
                // Dividing by (1 - size) speeds up short lists. At size 0.5 and speed 0.3, one
                // 0.016 s frame moves the value by 0.0096.
                entryScrollbar.value = Mathf.Clamp01(entryScrollbar.value + signs * joystickScrollbarSpeed * Time.deltaTime * (1 / (1 - entryScrollbar.size)));
            }
            else if (selectedCategory != null)
            {
                bool shouldRefresh = false;
                currentRightDirection = InputHandler.instance.UISecondaryAxes.y > 0 ? Direction_4Way.Up : Direction_4Way.Down;
                if (currentRightDirection != Direction_4Way.None)
                {
                    if (currentRightDirection != lastRightStickDirection)
                    {
                        shouldRefresh = true;
                        rightJoystickStartTime = Time.unscaledTime;
                    }
                    else if (WELVEREL_Utils.UnscaledTimeElapsed(rightJoystickStartTime, 0.24f / InputHandler.instance.UISecondaryAxes.magnitude) >= 1)
                    {
                        rightJoystickStartTime = Time.unscaledTime;
                        shouldRefresh = true;
                    }
                }
                if (shouldRefresh)
                {
                    if (currentRightDirection == Direction_4Way.Up || currentRightDirection == Direction_4Way.Down)
                    {
                        switch (currentRightDirection)
                        {
                            case Direction_4Way.Up:
                                selectedEntry--;
                                break;
                            case Direction_4Way.Down:
                                selectedEntry++;
                                break;
                        }
                        // Keeps the index inside the category's list, then rebuilds so the panel
                        // shows the new entry.
                        selectedEntry = Mathf.Clamp(selectedEntry, 0, discoveredEntries[selectedCategory].Count - 1);
                        HardRefresh();
                    }
                }
            }
        }
        // Scroll mode leaves the right direction as None, so switching to step mode counts as a
        // fresh press.
        lastLeftStickDirection = currentLeftDirection;
        lastRightStickDirection = currentRightDirection;
    }
    void ProcessButtons()
    {

    }
    public void SetCategory(DatabankCategoryData newCat)
    {
        // The change check stops HardRefresh, which itself can call SetCategory, from rebuilding
        // again and again.
        if (newCat != _selectedCategory)
        {
            _selectedCategory = newCat;
            TryRemoveNewFlag(newCat);
            HardRefresh();
        }
    }
    void SetEntry(int entryIndex)
    {
        if (validCatSelected)
        {
            // An index outside the list passes null, which clears the highlight on every card.
            SetEntry(entryIndex >= 0 && entryIndex < discoveredEntries[selectedCategory].Count ? discoveredEntries[selectedCategory][entryIndex] : null);
        }
    }
    public void SetEntry(DatabankEntryData newEntry)
    {
        // Highlights the card showing newEntry and clears the rest. Selecting a card marks its
        // entry read.
        foreach (DatabankEntryCard card in activeCards)
            card.Select(card.targetEntry == newEntry);
    }
    public void TryRemoveNewFlag(DatabankCategoryData cat)
    {
        if (cat == null)
            return;
        // Returns early if any entry is still unread. A category with no list loses its flag.
        if (discoveredEntries.TryGetValue(cat, out List<DatabankEntryData> entries))
            foreach (DatabankEntryData entry in entries)
                if (!GameState.instance.EntryRead(entry))
                    return;
        hasNewFlagCats.Remove(cat);
    }
    public void TryCloseMenu()
    {
        // Passes true so the whole carousel closes and the close sound plays.
        if (isOpen)
            Close(true);
    }
}
