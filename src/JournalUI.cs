/*
 * Builds and drives a quest journal menu. Quests from the player's active and completed lists are
 * grouped into category lists, drawn as pooled category and entry cards stacked top to bottom, and
 * navigated with the mouse or a controller. HardRefresh rebuilds everything from the quest system
 * and GameState, creating fresh info objects and cards and restoring the previous selection by
 * label or id. SoftRefresh only updates pin, store and completion flags on the existing models,
 * then relays out the cards already drawn, hides entries of collapsed categories and rebuilds the
 * navigation list. Player actions such as pinning, storing and collapsing write to GameState or
 * the collapse map, and storing and collapsing then call HardRefresh. Controller input moves a
 * cursor through the navigation list with auto-repeat, and selection and hover keep card
 * highlights and the detail panel in step.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A carousel page listing quest tasks by category; every card position is a vertical offset that
/// grows more negative down the list, and the container height is stretched to fit the cards.
/// </summary>
public class JournalUI : CarouselMenu
{
    #region Fields

    [SerializeField]
    private GameObject closeButton;

    [Header("Prefabs")]
    [SerializeField] private JournalTaskEntryCard entryCardPrefab;
    [SerializeField] private JournalCategoryCard categoryCardPrefab;

    [SerializeField] private RectTransform scrollView;
    /// <summary>
    /// Parent of every pooled card; its anchored y position is the scroll amount used by
    /// ScrollToSelected, and SoftRefresh sets its height from the laid-out offsets.
    /// </summary>
    [SerializeField] private RectTransform entryContainer;

    [Space(10)]
    [SerializeField] private JournalTaskDetailPanel detailPanel;

    /// <summary>
    /// Both pools share entryContainer as parent and are created in Start, so they must exist
    /// before the first HardRefresh draws through them.
    /// </summary>
    private CardUIPool<JournalTaskEntryCard, TaskEntryInfo> entryPool;
    private CardUIPool<JournalCategoryCard, TaskCategoryInfo> categoryPool;

    // Collapsible Containers.
    private Dictionary<string, List<TaskEntryInfo>> allTasks = new Dictionary<string, List<TaskEntryInfo>>();
    /// <summary>
    /// Minimum content height: the container is never made shorter than this, even when only a few
    /// cards are drawn.
    /// </summary>
    [SerializeField] private float containerHeight = 700f;
    /// <summary>
    /// Each placed card moves the layout cursor down by cardHeight plus spacing, so with the
    /// defaults every card sits 38 units below the previous one.
    /// </summary>
    [SerializeField] private float cardHeight = 30f;
    [SerializeField] private float spacing = 8f;
    /// <summary>
    /// Running layout cursor: it starts at 0 for the top card and decreases as cards are placed, so
    /// its absolute value ends up as the total content height.
    /// </summary>
    private float offsetY;

    private Dictionary<int, bool> collapsedEntryCards = new Dictionary<int, bool>();
    /// <summary>
    /// Collapse state is keyed by category label rather than by card, so it survives HardRefresh,
    /// which recreates every card; a label that is missing counts as expanded.
    /// </summary>
    private Dictionary<string, bool> collapsedCategoryCards = new Dictionary<string, bool>();

    /// <summary>
    /// Maps each drawn category card to its entry cards in sorted draw order; rebuilt by
    /// HardRefresh and read by SoftRefresh, the selection methods and the collapse code.
    /// </summary>
    public Dictionary<JournalCategoryCard, List<JournalTaskEntryCard>> currentlyDrawnCards = new Dictionary<JournalCategoryCard, List<JournalTaskEntryCard>>();

    /// <summary>
    /// An entry is flagged as new when its id is not in GameState.acknowledgedQuestTasks; the
    /// category flag uses the quest's own category, even when the entry is filed under STORED.
    /// </summary>
    private HashSet<string> newFlagCategories = new HashSet<string>();
    private HashSet<int> newFlagEntries = new HashSet<int>();

    // Controller Navigation Variables.
    private float leftJoystickStartTime;
    private bool leftJoystickUseShortWait;
    private Direction_4Way lastLeftStickDirection;

    /// <summary>
    /// Cards the controller can reach, in display order: each category followed by its visible
    /// entries. SoftRefresh rebuilds it, and selectedCardIndex indexes into it.
    /// </summary>
    private List<ISelectable> orderedCardList = new List<ISelectable>();
    private int selectedCardIndex;
    /// <summary>
    /// Current controller cursor target, which is either a category card or an entry card.
    /// </summary>
    private ISelectable selectedCard;

    /// <summary>
    /// Counts flagged entries only, not flagged categories.
    /// </summary>
    public int newEntryCount { get { return newFlagEntries.Count; } }

    /// <summary>
    /// Pseudo-category that collects stored and completed entries and is always drawn last.
    /// </summary>
    public const string STORED_CATEGORY = "STORED";
    /// <summary>
    /// Quests in this category are never listed.
    /// </summary>
    public const string DEBUG_CATEGORY = "DEBUG";

    #endregion
    #region Properties

    public TaskEntryInfo hoveredEntryCard { get; private set; } = null;
    public TaskCategoryInfo hoveredCategoryCard { get; private set; } = null;
    public TaskEntryInfo selectedEntryCard { get; private set; } = null;
    public TaskCategoryInfo selectedCategoryCard { get; private set; } = null;

    #endregion
    #region Class Definitions

    /// <summary>
    /// View model for one quest. HardRefresh creates new instances every time, so a reference held
    /// from before a refresh never equals the new ones, and matching across refreshes must go by
    /// id.
    /// </summary>
    public class TaskEntryInfo
    {
        private DateTime questStartDateTime;
        public int timestamp;

        /// <summary>
        /// Falls back to -1 when no quest data is attached.
        /// </summary>
        public int id { get { if (questData != null) return questData.uniqueId; else return -1; } }
        public string category { get { return questData.category; } }

        // Quest Data.
        public QuestData questData;
        public bool completed;

        // Player Data.
        public bool pinned;
        public bool stored;

        /// <summary>
        /// Fixed base point to which each quest's start offset, in seconds, is added.
        /// </summary>
        public DateTime GAME_START_TIME { get { return new DateTime(1, 6, 23, 22, 15, 45); } }

        /// <summary>
        /// Formats only the time of day of base plus offset, so the base's own time of day is
        /// included and the hours wrap every 24 hours.
        /// </summary>
        public string startTime { get { return questStartDateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture); } }

        public TaskEntryInfo(QuestData data)
        {
            this.questData = data;
            // The start time is multiplied by TicksPerSecond, so it is taken as whole seconds: a
            // value of 3725 adds one hour, two minutes and five seconds to the base.
            timestamp = PlayerQuestSystem.instance.GetQuestStartTime(this.questData);
            questStartDateTime = GAME_START_TIME + new TimeSpan(timestamp * TimeSpan.TicksPerSecond);
        }
    }

    /// <summary>
    /// Category card model that keeps only the label; category matching throughout the menu
    /// compares labels, not instances.
    /// </summary>
    public class TaskCategoryInfo
    {
        public string label;

        public TaskCategoryInfo(string category)
        {
            label = category;
        }
    }

    #endregion

    /// <summary>
    /// The pools are built before HardRefresh because the refresh draws every card through them.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        entryPool = new CardUIPool<JournalTaskEntryCard, TaskEntryInfo>(entryCardPrefab, entryContainer);
        categoryPool = new CardUIPool<JournalCategoryCard, TaskCategoryInfo>(categoryCardPrefab, entryContainer);

        HardRefresh();
    }

    #region Refresh


    /// <summary>
    /// Light update that keeps the existing cards: it copies flags from GameState, handles quests
    /// completed since the last check, then relays out the drawn cards and rebuilds the navigation
    /// list.
    /// </summary>
    public override void SoftRefresh()
    {
        // Update loaded task entries.
        foreach (KeyValuePair<string, List<TaskEntryInfo>> categoryPair in allTasks)
        {
            for (int i = 0; i < categoryPair.Value.Count; i++)
            {
                // Pin and store flags are copied from GameState; an entry whose stored flag
                // changes here keeps its place in its current category list until the next
                // HardRefresh regroups it.
                TaskEntryInfo info = categoryPair.Value[i];

                // Update pinned status.
                info.pinned = GameState.instance.pinnedQuestTasks.Contains(info.id);
                info.stored = GameState.instance.storedQuestTasks.Contains(info.id);

                // Check for newly completed tasks.
                if (info.completed == false)
                {
                    // Set to complete if just completed.
                    bool isCompleted = PlayerQuestSystem.instance.IsQuestCompleted(info.questData);
                    // Only entries not yet marked complete are checked, so each completion is
                    // handled once per info object.
                    info.completed = isCompleted;

                    // If newly completed, remove from pinned.
                    if (isCompleted)
                    {
                        info.pinned = false;
                        // A just-completed quest is unpinned both locally and in GameState, and it
                        // is dropped from the on-screen quest log.
                        GameState.instance.pinnedQuestTasks.Remove(info.id);
                        // Remove from quest log as well.
                        UIManager.instance.questUI.FinishQuestShown(info.questData);
                    }
                }
            }
        }

        // Refresh display offsets.
        offsetY = 0f;
        // The navigation list is rebuilt in layout order, so stick movement follows what is on
        // screen.
        orderedCardList.Clear();
        foreach (KeyValuePair<JournalCategoryCard, List<JournalTaskEntryCard>> categoryPair in currentlyDrawnCards)
        {
            JournalCategoryCard categoryCard = categoryPair.Key;
            categoryCard.SetOffset(offsetY);
            offsetY -= cardHeight + spacing;

            // CardCollapsed also registers any unseen label as expanded.
            bool collapsed = CardCollapsed(categoryCard.currentInfo);
            orderedCardList.Add(categoryCard);
            categoryCard.Refresh(false, newFlagCategories.Contains(categoryCard.currentInfo.label));

            for (int i = 0; i < categoryPair.Value.Count; i++)
            {
                JournalTaskEntryCard entryCard = categoryPair.Value[i];

                // Entries of a collapsed category are hidden, take no layout space and are left
                // out of navigation, but they still get their new-flag refresh below.
                if (collapsed) entryCard.Hide();
                else
                {
                    entryCard.Show();
                    entryCard.SetOffset(offsetY);
                    offsetY -= cardHeight + spacing;
                    orderedCardList.Add(entryCard);
                }
                entryCard.Refresh(false, newFlagEntries.Contains(entryCard.currentInfo.id));
            }

            categoryCard.SetHeight(collapsed ?
                cardHeight :
                offsetY);
        }
        // Content height is the larger of the minimum and the space used: with ten visible cards
        // and the default sizes, offsetY ends at -380, so the container stays at 700.
        float targetHeight = Mathf.Max(containerHeight, Mathf.Abs(offsetY));
        entryContainer.sizeDelta = new Vector2(entryContainer.sizeDelta.x, targetHeight);

        // An existing selection only has its index looked up again; when a controller is in use
        // and nothing is selected, the first card becomes the target.
        if (selectedCard != null) selectedCardIndex = orderedCardList.IndexOf(selectedCard);
        else if (FlowManager.instance.useController && selectedCard == null)
        {
            if (orderedCardList.Count > 0)
            {
                selectedCard = orderedCardList[0];
                SetCardSelected();
            }
        }
    }

    /// <summary>
    /// Full rebuild: discards all info objects and cards, regroups quests from the quest system,
    /// sets new flags, sorts categories and entries, and draws fresh cards, carrying the previous
    /// selection over by label or id.
    /// </summary>
    public override void HardRefresh()
    {
        base.HardRefresh();

        // Clear card pools.
        allTasks.Clear();
        entryPool.HardClearCards();
        categoryPool.HardClearCards();
        currentlyDrawnCards.Clear();
        offsetY = 0f;

        // Initialize Stored Category.
        allTasks.Add(STORED_CATEGORY, new List<TaskEntryInfo>());

        PlayerQuestSystem questSystem = PlayerQuestSystem.instance;

        // Populate dictionaries.
        // Active Quests.
        foreach (int id in questSystem.activeQuestIds)
        {
            QuestData quest = questSystem.IdToQuestData(id);
            bool debugQuest = quest.category == DEBUG_CATEGORY;
            // Achievements, debug quests and quests not yet in GameState.shownQuestTasks are
            // skipped.
            if (quest.isAchievement) continue;
            if (debugQuest) continue;
            if (!GameState.instance.shownQuestTasks.Contains(quest.uniqueId)) continue;

            TaskEntryInfo entryInfo = new TaskEntryInfo(quest);

            entryInfo.pinned = GameState.instance.pinnedQuestTasks.Contains(entryInfo.id);
            entryInfo.stored = GameState.instance.storedQuestTasks.Contains(entryInfo.id);

            // Add to category.
            string key = entryInfo.category;
            // Stored entries are grouped under STORED instead of their own category, and the first
            // entry of a category creates its list.
            if (entryInfo.stored) key = STORED_CATEGORY;
            if (!allTasks.ContainsKey(key))
                allTasks.Add(key, new List<TaskEntryInfo>());

            allTasks[key].Add(entryInfo);
        }
        // Completed Quests.
        foreach (int id in questSystem.completedQuestIds)
        {
            QuestData quest = questSystem.IdToQuestData(id);
            bool debugQuest = quest.category == DEBUG_CATEGORY;
            if (quest.isAchievement) continue;
            if (debugQuest) continue;
            if (!GameState.instance.shownQuestTasks.Contains(quest.uniqueId)) continue;

            TaskEntryInfo entryInfo = new TaskEntryInfo(quest);
            // Every listed completed quest is marked complete and stored, and its id is written to
            // GameState.storedQuestTasks, so it always appears under STORED.
            entryInfo.completed = true;
            // Auto-store completed quests.
            entryInfo.stored = true;
            GameState.instance.storedQuestTasks.Add(entryInfo.id);

            // Add to category.
            string key = entryInfo.category;
            if (entryInfo.stored) key = STORED_CATEGORY;
            if (!allTasks.ContainsKey(key))
                allTasks.Add(key, new List<TaskEntryInfo>());
            allTasks[key].Add(entryInfo);
        }

        // Set initial new flag values.
        foreach (KeyValuePair<string, List<TaskEntryInfo>> categoryPair in allTasks)
        {
            for (int i = 0; i < categoryPair.Value.Count; i++)
            {
                TaskEntryInfo info = categoryPair.Value[i];

                // Flags are only added here, never cleared, so a flag stays until TryRemoveNewFlag
                // removes it.
                if (!GameState.instance.acknowledgedQuestTasks.Contains(info.id))
                {
                    newFlagEntries.Add(info.id);
                    newFlagCategories.Add(info.category);
                }
            }
        }

        #region Log Display
        Dictionary<string, List<TaskEntryInfo>> loadedTasks = allTasks;
        TaskCategoryInfo previousSelectedCategory = null;
        TaskEntryInfo previousSelectedEntry = null;
        // The previous selection is reduced to its info object so it can be matched against the
        // newly drawn cards by category label or entry id.
        if (selectedCard != null)
        {
            if (selectedCard is JournalCategoryCard)
                previousSelectedCategory = (selectedCard as JournalCategoryCard).currentInfo;
            else if (selectedCard is JournalTaskEntryCard)
                previousSelectedEntry = (selectedCard as JournalTaskEntryCard).currentInfo;
        }

        // Sorted categories so current quests are loaded above completed quests.
        List<string> sortedCategories = new List<string>();
        foreach (string category in loadedTasks.Keys) sortedCategories.Add(category);
        // Labels sort in descending order, and then STORED, which is added empty at the start of
        // every rebuild, is moved to the end. For labels A, B and STORED, the descending pass
        // gives STORED, B, A, and the final order is B, A, STORED.
        sortedCategories.Sort((a, b) => { return b.CompareTo(a); });
        // Offset stored category so it's on the bottom.
        sortedCategories.Remove(STORED_CATEGORY);
        sortedCategories.Add(STORED_CATEGORY);

        // Draw Card UI.
        for (int i = 0; i < sortedCategories.Count; i++)
        {
            string categoryLabel = sortedCategories[i];
            List<TaskEntryInfo> taskEntryList = loadedTasks[categoryLabel];

            // Sort cards within category. Prioritized cards and then newest on top.
            taskEntryList.Sort((a, b) => {
                // Priority quests come first and two priority quests compare as equal; all other
                // entries go newest first, so timestamps 50 and 120 end up ordered 120 then 50.
                if (a.questData.questTag.priority && b.questData.questTag.priority) return 0;
                else if (a.questData.questTag.priority) return -1;
                else if (b.questData.questTag.priority) return 1;
                else return b.timestamp.CompareTo(a.timestamp);
            });

            #region Category

            // Create category card.
            JournalCategoryCard categoryCard = categoryPool.MakeNewCard(new TaskCategoryInfo(categoryLabel));
            categoryCard.SetOffset(offsetY);
            // HardRefresh gives every entry a slot regardless of collapse state; SoftRefresh is
            // what hides collapsed entries and closes the gaps.
            offsetY -= cardHeight + spacing;
            categoryCard.Refresh(true, newFlagCategories.Contains(categoryLabel));

            // Set selected.
            if (previousSelectedCategory != null)
            {
                // Categories are matched by label, because the info objects are new.
                if (categoryCard.currentInfo.label == previousSelectedCategory.label)
                    selectedCard = categoryCard;
            }

            #endregion

            #region Entries
            // The entry list is registered first, so the entry cards are appended in sorted order.
            currentlyDrawnCards.Add(categoryCard, new List<JournalTaskEntryCard>());
            for (int j = 0; j < taskEntryList.Count; j++)
            {
                // Create entry card.
                JournalTaskEntryCard taskCard = entryPool.MakeNewCard(taskEntryList[j]);
                taskCard.SetOffset(offsetY);
                offsetY -= cardHeight + spacing;
                taskCard.Refresh(true, newFlagEntries.Contains(taskEntryList[j].id));

                // Set selected.
                if (previousSelectedEntry != null && taskCard.currentInfo.id == previousSelectedEntry.id)
                {
                    // Entries are matched by quest id, since the new info objects never equal the
                    // old ones.
                    selectedCard = taskCard;
                }

                // Record value.
                currentlyDrawnCards[categoryCard].Add(taskCard);
            }
            #endregion
        }
        #endregion
    }

    #endregion
    #region Behaviour

    public override void Open()
    {
        // Rebuilding on every open picks up any change to the quest lists, and it happens before
        // the canvas group is made interactive.
        HardRefresh();
        WELVEREL_Utils.ToggleInteractable(canvasGroup, true);

        base.Open();
    }

    public override void OnOpen()
    {
        base.OnOpen();
        PlayerQuestSystem.instance.OnOpenMenu(QuestStatusAction.QuestMenus.Journal);

        // The close button is shown only without a controller; controller players close the menu
        // through the cancel or journal-exit input.
        closeButton.SetActive(!FlowManager.instance.useController);
    }

    public override void Close(bool closeCarousel = false)
    {
        // The close sound plays only when an open journal closes the whole carousel, not on a
        // plain page close.
        if (isOpen && closeCarousel)
        {
            Player.instance.audio.pauseMenuClose.PlayRandomClip();
        }

        WELVEREL_Utils.ToggleInteractable(canvasGroup, false);

        base.Close(closeCarousel);
    }

    #endregion

    /// <summary>
    /// True only while no card is selected.
    /// </summary>
    public override bool CanPressControllerWestButton()
    {
        return selectedCard == null;
    }

    /// <summary>
    /// Scrolls the container just enough to show the selected card. Card y positions are negative
    /// offsets, and the container's anchored y is how far the content has been scrolled up. With a
    /// 400-high view, a card at -500 that is 30 high has its bottom at 530; if the container is at
    /// 0, it moves to 130, lining the card's bottom up with the view's bottom edge. A card above
    /// the view is brought to the top edge instead.
    /// </summary>
    private void ScrollToSelected(RectTransform selectedRect, float selectedHeight)
    {
        // Check to see if we are at the bottom of the visible scroll view
        float selectedBottom = Mathf.Abs(selectedRect.anchoredPosition.y) + selectedHeight;
        float topVisible = entryContainer.anchoredPosition.y;
        float bottomVisible = entryContainer.anchoredPosition.y + scrollView.sizeDelta.y;
        if (selectedBottom > bottomVisible)
        {
            float scrollShift = selectedBottom - scrollView.sizeDelta.y;
            entryContainer.anchoredPosition =
                new Vector2(entryContainer.anchoredPosition.x, scrollShift);
        }
        // Scroll to the top of selected card if we are above the visible scroll view.
        else if (Mathf.Abs(selectedRect.anchoredPosition.y) < topVisible)
        {
            entryContainer.anchoredPosition = new Vector2(
                entryContainer.anchoredPosition.x, Mathf.Abs(selectedRect.anchoredPosition.y));
        }
    }
    /// <summary>
    /// Routes the controller cursor into the mouse selection methods, so highlights and the detail
    /// panel match, and then scrolls; category cards use the fixed card height, entry cards their
    /// rect's own height.
    /// </summary>
    private void SetCardSelected()
    {
        if (selectedCard is JournalCategoryCard)
        {
            JournalCategoryCard card = (JournalCategoryCard)selectedCard;
            SetCategorySelected(card.currentInfo);
            ScrollToSelected(card.rect, cardHeight);
        }
        else if (selectedCard is JournalTaskEntryCard)
        {
            JournalTaskEntryCard card = (JournalTaskEntryCard)selectedCard;
            SetEntrySelected(card.currentInfo);
            ScrollToSelected(card.rect, card.rect.sizeDelta.y);
        }
    }

    #region Selection/Hover

    /// <summary>
    /// Selecting an entry clears any category selection and shows its details; passing null hides
    /// the panel and deselects every entry. Cards are matched by reference, so the info must come
    /// from the currently drawn cards.
    /// </summary>
    public void SetEntrySelected(TaskEntryInfo selectedEntry)
    {
        if (selectedEntry != null)
        {
            // The null argument keeps SetCategorySelected from calling back into this method.
            SetCategorySelected(null);
            detailPanel.Set(selectedEntry);
            detailPanel.Show();
        }
        else detailPanel.Hide();

        foreach(KeyValuePair<JournalCategoryCard, List<JournalTaskEntryCard>> categoryPair in currentlyDrawnCards)
        {
            for (int i = 0; i < categoryPair.Value.Count; i++)
            {
                JournalTaskEntryCard card = categoryPair.Value[i];
                if (selectedEntry == null) card.Select(false);
                else
                    card.Select(card.currentInfo == selectedEntry);
            }
        }

        if (selectedEntryCard != selectedEntry)
        {
            selectedEntryCard = selectedEntry;
        }
    }
    /// <summary>
    /// Hover drives the detail panel directly, so moving off a card hides the panel even while an
    /// entry is selected.
    /// </summary>
    public void SetEntryHovered(TaskEntryInfo hoveredEntry)
    {
        if (hoveredEntryCard != hoveredEntry)
        {
            this.hoveredEntryCard = hoveredEntry;
        }

        if (hoveredEntry != null)
        {
            detailPanel.Set(hoveredEntryCard);
            detailPanel.Show();
        }
        else
        {
            detailPanel.Hide();
        }
    }

    /// <summary>
    /// Selecting a category clears the entry selection, which also hides the detail panel; category
    /// cards are highlighted by label match.
    /// </summary>
    public void SetCategorySelected(TaskCategoryInfo selectedCategory)
    {
        if (selectedCategory != null)
        {
            SetEntrySelected(null);
        }

        foreach (KeyValuePair<JournalCategoryCard, List<JournalTaskEntryCard>> categoryPair in currentlyDrawnCards)
        {
            JournalCategoryCard card = categoryPair.Key;
            if (selectedCategory == null) card.Select(false);
            else
                card.Select(card.currentInfo.label == selectedCategory.label);
        }

        if (selectedCategoryCard != selectedCategory)
        {
            selectedCategoryCard = selectedCategory;
        }
    }
    public void SetCategoryHovered(TaskCategoryInfo hoveredCategory)
    {
        if (hoveredCategoryCard != hoveredCategory)
        {
            this.hoveredCategoryCard = hoveredCategory;
        }
    }

    /// <summary>
    /// Clears the entry's flag, then finds the drawn category card whose label equals the quest's
    /// category. If no such card exists, the method stops there. Otherwise the category flag is
    /// cleared only when every entry drawn under that card is in GameState.acknowledgedQuestTasks.
    /// </summary>
    public void TryRemoveNewFlag(TaskEntryInfo entry)
    {
        newFlagEntries.Remove(entry.id);

        // Try to remove category flag too.
        JournalCategoryCard categoryCard = null;
        foreach (KeyValuePair<JournalCategoryCard, List<JournalTaskEntryCard>> categoryPair in currentlyDrawnCards)
        {
            if (categoryPair.Key.currentInfo.label == entry.questData.category)
                categoryCard = categoryPair.Key;
        }
        if (categoryCard == null) return;

        List<JournalTaskEntryCard> entryList;
        if (currentlyDrawnCards.TryGetValue(categoryCard, out entryList))
        {
            for (int i = 0; i < entryList.Count; i++)
            {
                // Non-empty, found new entries. Keep flag.
                if (!GameState.instance.acknowledgedQuestTasks.Contains(entryList[i].currentInfo.id))
                    return;
            }
        }
        // No new entries, remove flag.
        newFlagCategories.Remove(categoryCard.currentInfo.label);
    }

    // Actions

    public void TogglePinnedTask(TaskEntryInfo info)
    {
        // Update GameState.
        if (info.pinned) 
        {
            GameState.instance.pinnedQuestTasks.Remove(info.id);
            // Also remove from quest log.
            UIManager.instance.questUI.FinishQuestShown(info.questData);
        }
        else
        {
            GameState.instance.pinnedQuestTasks.Add(info.id);
            // Also add to quest log.
            UIManager.instance.questUI.AddQuestShown(info.questData);
        }

        // Both branches above act on the flag's value before the toggle; the local flag is flipped
        // only after GameState and the quest log have been updated.
        info.pinned = !info.pinned;
    }

    /// <summary>
    /// Priority quests cannot be stored and completed quests cannot be unstored. Otherwise
    /// GameState is updated and a HardRefresh moves the entry into or out of STORED.
    /// </summary>
    public void ToggleStoredTask(TaskEntryInfo info)
    {
        if (!info.stored)
        {
            // Can't store priority quests.
            if (info.questData.questTag.priority) return;
        }
        else
        {
            // Can't unstore complete quests.
            if (info.completed) return;
        }

        // Store/Unstore quests.
        if (info.stored) GameState.instance.storedQuestTasks.Remove(info.id);
        else GameState.instance.storedQuestTasks.Add(info.id);

        // Update categories.
        info.stored = !info.stored;

        // Refresh categories.
        HardRefresh();
    }

    /// <summary>
    /// Flips the category's collapse state. An unseen label is first registered as expanded, so its
    /// first toggle collapses it, and the whole list is then rebuilt.
    /// </summary>
    public void ToggleCollapse(TaskCategoryInfo card)
    {
        bool value;
        if (!collapsedCategoryCards.TryGetValue(card.label, out value))
        {
            value = false;
            collapsedCategoryCards.Add(card.label, value);
        }
        collapsedCategoryCards[card.label] = !value;

        HardRefresh();
    }
    #endregion

    #region Helper Functions

    /// <summary>
    /// Reading an unseen label also stores it as expanded, so even this query can add to
    /// collapsedCategoryCards.
    /// </summary>
    public bool CardCollapsed(TaskCategoryInfo card)
    {
        bool value;
        if (!collapsedCategoryCards.TryGetValue(card.label, out value))
        {
            value = false;
            collapsedCategoryCards.Add(card.label, value);
        }
        return value;
    }
    /// <summary>
    /// Entry cards never count as collapsed.
    /// </summary>
    public bool CardCollapsed(ISelectable card)
    {
        if (card is JournalCategoryCard)
        {
            TaskCategoryInfo info = (card as JournalCategoryCard).currentInfo;
            return CardCollapsed(info);
        }
        else return false;
    }

    #endregion

    /// <summary>
    /// Expands the selected category if it is collapsed; does nothing when an entry or nothing is
    /// selected.
    /// </summary>
    private void ExpandSelected()
    {
        if (selectedCard != null)
        {
            if (selectedCard is JournalCategoryCard)
            {
                TaskCategoryInfo cardInfo = (selectedCard as JournalCategoryCard).currentInfo;
                if (CardCollapsed(cardInfo))
                    ToggleCollapse(cardInfo);
            }
        }
    }
    /// <summary>
    /// Collapses the selected category. When an entry is selected, the selection moves up to the
    /// category that holds it and that category is toggled; it is expanded, because its entry was
    /// visible.
    /// </summary>
    private void CollapseSelected()
    {
        if (selectedCard != null)
        {
            if (selectedCard is JournalCategoryCard)
            {
                TaskCategoryInfo cardInfo = (selectedCard as JournalCategoryCard).currentInfo;
                if (!CardCollapsed(cardInfo))
                    ToggleCollapse(cardInfo);
            }
            // Collapse categories instead of tasks.
            else if (selectedCard is JournalTaskEntryCard)
            {
                JournalCategoryCard categoryCard = null;
                foreach (KeyValuePair<JournalCategoryCard, List<JournalTaskEntryCard>> categoryPair in currentlyDrawnCards)
                {
                    if (categoryPair.Value.Contains((JournalTaskEntryCard)selectedCard))
                        categoryCard = categoryPair.Key;
                }

                SetCategorySelected(categoryCard.currentInfo);
                selectedCard = categoryCard;
                ToggleCollapse(categoryCard.currentInfo);
            }
        }
    }

    /// <summary>
    /// Cancel or journal exit closes the whole carousel and skips stick and button handling for
    /// this call.
    /// </summary>
    public override void ProcessInput()
    {
        if (isOpen && CanRecieveInput)
        {
            if (InputHandler.instance.UICancel || InputHandler.instance.ExitJournalMenu)
            {
                Close(true);
                return;
            }

            ProcessJoystick();
            ProcessButtons();
        }
    }

    /// <summary>
    /// Turns the left stick into cursor steps with key-repeat timing. A new direction steps at
    /// once; holding it waits 0.24 divided by the stick magnitude before the next step, then
    /// repeats every 0.1 divided by the magnitude. At full tilt that is 0.24 s and then 0.1 s, and
    /// at half tilt 0.48 s and then 0.2 s. Up and down move through orderedCardList, left collapses
    /// and right expands.
    /// </summary>
    private void ProcessJoystick()
    {
        bool previousShortWait = leftJoystickUseShortWait;

        // Without focus or controller use, the repeat state is reset, so the next push starts with
        // the long wait.
        if (!hasFocus || !FlowManager.instance.useController) { leftJoystickUseShortWait = false; return; }

        Direction_4Way lastDirection = Direction_4Way.None;
        // When both axes are over the threshold, the vertical axis wins.
        if (JoystickHelper.stick1OverThreshold_x || JoystickHelper.stick1OverThreshold_y)
        {
            bool increment = false;

            // Find Direction.
            if (JoystickHelper.stick1OverThreshold_y)
                lastDirection = InputHandler.instance.UIPrimaryAxes.y > 0f ? Direction_4Way.Up : Direction_4Way.Down;
            else if (JoystickHelper.stick1OverThreshold_x)
                lastDirection = InputHandler.instance.UIPrimaryAxes.x > 0f ? Direction_4Way.Right : Direction_4Way.Left;

            // Check to see if we should increment the inventory position.
            if (lastDirection != Direction_4Way.None)
            {
                // Any change of direction, including a new push after release, steps immediately
                // and restarts the long wait.
                if (lastDirection != lastLeftStickDirection)
                {
                    increment = true;
                    leftJoystickStartTime = Time.unscaledTime;
                    leftJoystickUseShortWait = false;
                }
                else
                {
                    if (leftJoystickUseShortWait)
                    {
                        if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.1f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1f)
                        {
                            // Maintain time offset.
                            leftJoystickStartTime = Time.unscaledTime -
                                (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.1f / InputHandler.instance.UIPrimaryAxes.magnitude) - 1f) * 0.1f / InputHandler.instance.UIPrimaryAxes.magnitude;
                            // The start time is pushed back by the overshoot past one wait, so
                            // repeats keep a steady rhythm instead of drifting later with each
                            // step.
                            increment = true;
                        }
                    }
                    else
                    {
                        if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, 0.24f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1f)
                        {
                            leftJoystickStartTime = Time.unscaledTime;
                            leftJoystickUseShortWait = true;
                            increment = true;
                        }
                    }
                }
            }
            else
            {
                leftJoystickUseShortWait = false;
            }

            // Apply Direction
            ISelectable previousCard = selectedCard;
            if (increment)
            {
                if (lastDirection == Direction_4Way.Up || lastDirection == Direction_4Way.Down)
                {
                    switch (lastDirection)
                    {
                        case Direction_4Way.Up:
                            selectedCardIndex--;
                            break;
                        case Direction_4Way.Down:
                            selectedCardIndex++;
                            break;
                    }
                    int totalCount = orderedCardList.Count;
                    // The index is clamped, so holding up or down stops at the first or last card
                    // instead of wrapping.
                    selectedCardIndex = Mathf.Clamp(selectedCardIndex, 0, totalCount - 1);

                    // Get next card.
                    selectedCard = orderedCardList[selectedCardIndex];
                    if (selectedCard != previousCard)
                        SetCardSelected();

                    // Audio
                    if (previousCard != selectedCard)
                    {
                        // The fast tick plays when the repeat was already in its short-wait phase
                        // at the start of this call.
                        if (previousShortWait) Player.instance.audio.cursorTickFast.PlayRandomClip();
                        else Player.instance.audio.cursorTickSlow.PlayRandomClip();
                    }
                }
                else if (lastDirection == Direction_4Way.Left || lastDirection == Direction_4Way.Right)
                {
                    switch (lastDirection)
                    {
                        case Direction_4Way.Left:
                            CollapseSelected();
                            break;
                        case Direction_4Way.Right:
                            ExpandSelected();
                            break;
                    }
                }
            }
        }
        else leftJoystickUseShortWait = false;
        // Stored on every call, so releasing the stick records None and the next push counts as a
        // new direction.
        lastLeftStickDirection = lastDirection;
    }
    /// <summary>
    /// Controller-only buttons. Submit toggles a category's collapse or an entry's pin, a long
    /// submit on a category expands or collapses all categories, and the first shortcut stores or
    /// unstores the selected entry.
    /// </summary>
    private void ProcessButtons()
    {
        if (!hasFocus || !FlowManager.instance.useController) { return; }

        // Expand/Collapse Selected Panel.
        if (InputHandler.instance.UISubmit && selectedCard != null)
        {
            if (selectedCard is JournalCategoryCard)
            {
                if (CardCollapsed(selectedCard)) ExpandSelected();
                else CollapseSelected();
            }
            else if (selectedCard is JournalTaskEntryCard)
            {
                JournalTaskEntryCard card = (JournalTaskEntryCard)selectedCard;

                TogglePinnedTask(card.currentInfo);
            }
        }

        // Long press Expand/Collapse all.
        if (InputHandler.instance.UISubmitLongPress && selectedCard is JournalCategoryCard)
        {
            // Determine if any panels are expanded.
            List<JournalCategoryCard> selectedList = new List<JournalCategoryCard>();
            foreach (KeyValuePair<JournalCategoryCard, List<JournalTaskEntryCard>> categoryPair in currentlyDrawnCards)
            {
                if (!CardCollapsed(categoryPair.Key.currentInfo))
                    selectedList.Add(categoryPair.Key);
            }
            // At most one expanded, expand all.
            if (selectedList.Count <= 1)
            {
                // With at most one category expanded, the action becomes expand-all and the list
                // is replaced with the collapsed categories; otherwise the expanded ones are
                // collapsed. With one of four expanded, the other three are opened.
                selectedList.Clear();
                foreach (KeyValuePair<JournalCategoryCard, List<JournalTaskEntryCard>> categoryPair in currentlyDrawnCards)
                {
                    if (CardCollapsed(categoryPair.Key.currentInfo))
                        selectedList.Add(categoryPair.Key);
                }
            }
            // Collapse/Expand all.
            foreach (JournalCategoryCard categoryCard in selectedList)
            {
                // Each toggle rebuilds the whole list, so toggling n categories runs HardRefresh n
                // times.
                ToggleCollapse(categoryCard.currentInfo);
            }
        }

        // Store Quest.
        if (InputHandler.instance.UIShortcut1Pressed)
        {
            if (selectedCard != null)
            {
                if (selectedCard is JournalTaskEntryCard)
                {
                    JournalTaskEntryCard card = (JournalTaskEntryCard)selectedCard;

                    ToggleStoredTask(card.currentInfo);
                }
            }
        }
    }

    /// <summary>
    /// Closes the whole carousel, and only while the journal is open.
    /// </summary>
    public void TryCloseMenu()
    {
        if (isOpen) Close(true);
    }
}
