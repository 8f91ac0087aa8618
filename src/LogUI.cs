/*
 * Builds and drives a scrollable log menu that groups unlocked narrative entries by in-game day.
 * HardRefresh rebuilds everything from GameState: it groups entries into per-day lists, sorts days
 * newest first and entries by descending timestamp, takes cards from two pools, and stacks them
 * downward by accumulating a negative offsetY. SoftRefresh reuses the drawn cards, lays them out
 * again according to category collapse state, and rebuilds orderedCardList, the flat list that
 * controller navigation steps through. Collapse state and unread flags are kept in dictionaries
 * and sets keyed by entry id or day, so they outlive card rebuilds. Controller input goes through
 * ProcessInput, which handles cancel first, then stick navigation with repeat timing, then
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static WELVEREL_Utils;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Debug = System.Diagnostics.Debug;

/// <summary>
/// Carousel page for the log; card objects are pooled and recreated on every HardRefresh, so
/// lasting state is keyed by ids and days rather than by card references.
/// </summary>
public class LogUI : CarouselMenu
{
	/// <summary>
	/// Counts entries flagged unread, meaning not in acknowledgedLogEntries when HardRefresh ran,
	/// minus those removed since by TryRemoveNewFlag.
	/// </summary>
	public int newEntryCount
	{
		get { return newFlagEntries.Count; }
	}

	[SerializeField] private GameObject closeButton;

	[Header("Prefabs")]
	[SerializeField] private LogEntryCard entryCardPrefab;

	[SerializeField] private LogCategoryCard categoryCardPrefab;

	[SerializeField] private RectTransform scrollView;
	[SerializeField] private RectTransform entryContainer;
	/// <summary>
	/// Minimum content height; SoftRefresh only grows the container beyond this.
	/// </summary>
	[SerializeField] private float containerHeight = 700f;
	/// <summary>
	/// Fixed height used for category cards, both for layout steps and for scrolling to a selected
	/// category.
	/// </summary>
	[SerializeField] private float cardHeight = 30f;
	[SerializeField] private float spacing = 8f;

	/// <summary>
	/// Both pools are created in Start with entryContainer as parent, and HardRefresh clears them
	/// before rebuilding.
	/// </summary>
	private CardUIPool<LogEntryCard, LogEntryInfo> logEntryPool;
	private CardUIPool<LogCategoryCard, LogCategoryInfo> logCategoryPool;

	/// <summary>
	/// Running layout position, starting at 0 and decreasing; after a layout pass its absolute
	/// value is the total content height.
	/// </summary>
	private float offsetY;

	private Dictionary<int, List<LogEntryInfo>> allLogEntries = new Dictionary<int, List<LogEntryInfo>>();
	/// <summary>
	/// Entry collapse defaults to true and category collapse to false the first time a key is
	/// queried; neither dictionary is cleared by HardRefresh, so states survive rebuilds.
	/// </summary>
	private Dictionary<int, bool> collapsedLogEntryCards = new Dictionary<int, bool>();
	private Dictionary<int, bool> collapsedCategoryCards = new Dictionary<int, bool>();


	/// <summary>
	/// Maps each drawn category card to its entry cards; SoftRefresh lays cards out in this
	/// dictionary's enumeration order, and HardRefresh refills it newest day first.
	/// </summary>
	public Dictionary<LogCategoryCard, List<LogEntryCard>> currentlyDrawnCards =
		new Dictionary<LogCategoryCard, List<LogEntryCard>>();

	private HashSet<int> newFlagCategories = new HashSet<int>(); // Flag for "unread" entries
	private HashSet<int> newFlagEntries = new HashSet<int>(); // Flag for "unread" entries

	/// <summary>
	/// Visible cards from top to bottom, rebuilt only by SoftRefresh; selectedCardIndex indexes
	/// into it.
	/// </summary>
	private List<ISelectable> orderedCardList = new List<ISelectable>();
	public LogEntryInfo hoveredEntryCard { get; private set; }
	public LogCategoryInfo hoveredCategoryCard { get; private set; }

	public LogEntryInfo selectedEntryCard { get; private set; }
	public LogCategoryInfo selectedCategoryCard { get; private set; }


	/// <summary>
	/// The pools must exist before HardRefresh, because it starts by clearing them.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		logEntryPool = new CardUIPool<LogEntryCard, LogEntryInfo>(entryCardPrefab, entryContainer);
		logCategoryPool = new CardUIPool<LogCategoryCard, LogCategoryInfo>(categoryCardPrefab, entryContainer);
		HardRefresh();
	}

	public override void SoftRefresh()
	{
		offsetY = 0f;
		orderedCardList.Clear();
		foreach (var (categoryCard, entryCards) in currentlyDrawnCards)
		{
			categoryCard.SetOffset(offsetY);
			offsetY -= (cardHeight + spacing);
			// A collapsed category hides its entries and leaves them out of orderedCardList, so
			// navigation skips them.
			var isCollapsed = CardCollapsed(categoryCard.currentInfo);

			orderedCardList.Add(categoryCard);
			categoryCard.Refresh(hardRefresh: false, showNewFlag: newFlagCategories.Contains(categoryCard.currentInfo.day));
			for (var i = 0; i < entryCards.Count; i++)
			{
				var card = entryCards[i];
				if (isCollapsed)
				{
					card.Hide();
				}
				else
				{
					card.Show();
					card.SetOffset(offsetY);
					offsetY -= (card.GetHeight() + spacing);
					orderedCardList.Add(card);
				}
				card.Refresh(hardRefresh: false, showNewFlag: newFlagEntries.Contains(card.currentLogEntryInfo.id));
			}
			categoryCard.SetHeight(isCollapsed ? cardHeight : offsetY);
		}

		// Example: offsetY of -950 gives a 950 high container, while -200 gives the 700 minimum.
		var containerDelta = Mathf.Max(containerHeight, Mathf.Abs(offsetY));
		entryContainer.sizeDelta = new Vector2(
			entryContainer.sizeDelta.x,
			containerDelta);
		if (selectedCard != null)
		{
			// Re-finds the index because layout may have changed; a card now hidden gives -1, and
			// the next Down step then lands on index 0 after clamping.
			selectedCardIndex = orderedCardList.IndexOf(selectedCard);
		}
		else
		{
			// With a controller, the first card is auto-selected so navigation always has a
			// starting point.
			if (FlowManager.instance.useController && selectedCard == null && orderedCardList.Count > 0)
			{
				selectedCard = orderedCardList[0];
				SetCardSelected();
			}
			else if (!FlowManager.instance.useController)
			{
				//No card will be selected by default when not using a controller!
				if (selectedEntryCard != null)
					selectedEntryCard = null;

				if (selectedCategoryCard != null)
					selectedCategoryCard = null;
			}
		}
	}

	public override void HardRefresh()
	{
		base.HardRefresh();
		// Clears cards and layout; the collapse dictionaries and the unread sets are kept.
		allLogEntries.Clear();
		logEntryPool.HardClearCards();
		logCategoryPool.HardClearCards();
		currentlyDrawnCards.Clear();
		offsetY = 0f;


		foreach (var (unlockedId, timestamp) in GameState.instance.unlockedLogEntries)
		{
			var logEntry = new LogEntryInfo(unlockedId, timestamp);
			if (!allLogEntries.ContainsKey(logEntry.dayRecieved))
				allLogEntries.Add(logEntry.dayRecieved, new List<LogEntryInfo>());

			allLogEntries[logEntry.dayRecieved].Add(logEntry);
			// An unread entry flags both its own id and its day, so the category card can show the
			// flag too.
			if (!GameState.instance.acknowledgedLogEntries.Contains(logEntry.id))
			{
				newFlagEntries.Add(logEntry.id);
				newFlagCategories.Add(logEntry.dayRecieved);
			}
		}

		var cachedAllLogEntries = allLogEntries;

		// The old card objects go back to the pools, so the selected card's info is remembered
		// here and matched by day or id to the newly made card below.
		LogCategoryInfo cachedSelectedCategory = null;
		LogEntryInfo cachedSelectedEntry = null;
		if (selectedCard != null)
		{
			if (selectedCard is LogCategoryCard category)
				cachedSelectedCategory = category.currentInfo;
			else if (selectedCard is LogEntryCard card)
				cachedSelectedEntry = card.currentLogEntryInfo;
		}

		var categories = new List<int>();
		foreach (var keys in cachedAllLogEntries.Keys) categories.Add(keys);
		// Descending order puts the newest day on top, for example days 0, 2, 1 become 2, 1, 0.
		categories.Sort((a, b) => b.CompareTo(a));

		for (var j = 0; j < categories.Count; j++)
		{
			var key = categories[j];

			var sortedCategoryLogEntries = cachedAllLogEntries[key];
			// Sorts the stored list in place, newest timestamp first.
			sortedCategoryLogEntries.Sort((a, b) => b.timestamp.CompareTo(a.timestamp));

			var categoryCard = logCategoryPool.MakeNewCard(new LogCategoryInfo(key));
			categoryCard.SetOffset(offsetY);
			offsetY -= (cardHeight + spacing);
			categoryCard.Refresh(hardRefresh: true, showNewFlag: newFlagCategories.Contains(key));

			if (cachedSelectedCategory != null && categoryCard.currentInfo.day == cachedSelectedCategory.day)
				selectedCard = categoryCard;

			currentlyDrawnCards.Add(categoryCard, new List<LogEntryCard>());
			for (var i = 0; i < sortedCategoryLogEntries.Count; i++)
			{
				// Every entry but the last, which is the oldest of the day, is marked shorthand;
				// with three entries, indices 0 and 1 get true and index 2 gets false.
				sortedCategoryLogEntries[i].useShortHand = i != sortedCategoryLogEntries.Count - 1;
				var logEntryCard = logEntryPool.MakeNewCard(sortedCategoryLogEntries[i]);
				logEntryCard.SetOffset(offsetY);
				offsetY -= (logEntryCard.GetHeight() + spacing);

				logEntryCard.Refresh(hardRefresh: true, showNewFlag: newFlagEntries.Contains(sortedCategoryLogEntries[i].id));


				if (cachedSelectedEntry != null && logEntryCard.currentLogEntryInfo.id == cachedSelectedEntry.id)
					selectedCard = logEntryCard;
				currentlyDrawnCards[categoryCard].Add(logEntryCard);
			}
		}
	}

	public override void Open()
	{
		// Rebuilds before enabling interaction so the menu opens with the current unlocked
		// entries.
		HardRefresh();
		WELVEREL_Utils.ToggleInteractable(canvasGroup, true);
		base.Open();
	}

	public override void OnOpen()
	{
		base.OnOpen();
		PlayerQuestSystem.instance.OnOpenMenu(QuestStatusAction.QuestMenus.Log);
		// The close button only appears for mouse use; controller users close with cancel.
		closeButton.SetActive(!FlowManager.instance.useController);
	}

	public override void Close(bool closeCarousel = false)
	{
		// The close sound plays only when the whole carousel closes while this page is open.
		if (isOpen && closeCarousel)
			Player.instance.audio.pauseMenuClose.PlayRandomClip(true);
		WELVEREL_Utils.ToggleInteractable(canvasGroup, false);
		base.Close(closeCarousel);
	}

	public override bool CanPressControllerWestButton()
	{
		// The west button is blocked while an entry is selected.
		return selectedEntryCard == null;
	}

	/// <summary>
	/// Treats the container's y as a downward scroll distance and card y values as negative
	/// offsets. If the card's bottom lies below the viewport, it scrolls so that the bottom meets
	/// the viewport bottom; if its top lies above, it scrolls so that the top meets the viewport
	/// top. Example: viewport 500, scroll 0, card at -480 with height 30 gives a bottom of 510, so
	/// the scroll becomes 10.
	/// </summary>
	private void ScrollToSelected(RectTransform selectedRect, float selectedHeight)
	{
		//We effectively just extend the bottom and calculate when it has gone too far
		var selectedBottomCard = Mathf.Abs(selectedRect.anchoredPosition.y) + selectedHeight;
		var currentViewport = entryContainer.anchoredPosition.y;
		var currentViewportBottom = entryContainer.anchoredPosition.y + scrollView.sizeDelta.y;

		if (selectedBottomCard > currentViewportBottom)
		{
			//We take the offset of our selected card's bottom and push the card on the top!
			var offset = selectedBottomCard - scrollView.sizeDelta.y;
			entryContainer.anchoredPosition = new Vector2(
				entryContainer.anchoredPosition.x,
				offset);
		}
		else if (Mathf.Abs(selectedRect.anchoredPosition.y) < currentViewport)
			//When the card we have goes beyond the currentViewport - let's pull it into view.
			entryContainer.anchoredPosition = new Vector2(
				entryContainer.anchoredPosition.x,
				Mathf.Abs(selectedRect.anchoredPosition.y));
	}

	/// <summary>
	/// Categories scroll using the fixed cardHeight; entries use their own rect height, since it
	/// can vary.
	/// </summary>
	private void SetCardSelected()
	{
		if (selectedCard is LogCategoryCard categoryCard)
		{
			SetCategorySelected(categoryCard.currentInfo);
			ScrollToSelected(categoryCard.rect, cardHeight);
		}
		else if (selectedCard is LogEntryCard entryCard)
		{
			SetEntrySelected(entryCard.currentLogEntryInfo);
			ScrollToSelected(entryCard.rect, entryCard.rect.sizeDelta.y);
		}
	}


	/// <summary>
	/// Selecting an entry clears the category selection. The call passes null, so
	/// SetCategorySelected does not call back here, which keeps the mutual calls from looping.
	/// Entries are matched by reference, while categories are matched by day.
	/// </summary>
	public void SetEntrySelected(LogEntryInfo selectedEntry)
	{
		if (selectedEntry != null)
			SetCategorySelected(null);

		foreach (var (_, entryCardsList) in currentlyDrawnCards)
		{
			for (var i = 0; i < entryCardsList.Count; i++)
			{
				var card = entryCardsList[i];
				if (selectedEntry == null)
					card.Select(false);
				else
					card.Select(card.currentLogEntryInfo == selectedEntry);
			}
		}

		if (selectedEntryCard != selectedEntry)
			selectedEntryCard = selectedEntry;
	}

	public void SetEntryHovered(LogEntryInfo hoveredEntry)
	{
		if (hoveredEntryCard != hoveredEntry)
			hoveredEntryCard = hoveredEntry;
	}

	/// <summary>
	/// Mirrors SetEntrySelected: a non-null category clears any entry selection, and cards are
	/// matched by day because category info objects are recreated each rebuild.
	/// </summary>
	public void SetCategorySelected(LogCategoryInfo selectedCategory)
	{
		if (selectedCategory != null)
			SetEntrySelected(null);

		foreach (var (categoryCardsList, _) in currentlyDrawnCards)
		{
			var card = categoryCardsList;
			if (selectedCategory == null)
				card.Select(false);
			else
				card.Select(card.currentInfo.day == selectedCategory.day);
		}

		if (selectedCategoryCard != selectedCategory)
			selectedCategoryCard = selectedCategory;
	}

	public void SetCategoryHovered(LogCategoryInfo hoveredCategory)
	{
		if (hoveredCategoryCard != hoveredCategory)
			hoveredCategoryCard = hoveredCategory;
	}

	/// <summary>
	/// The day's flag is cleared only if every entry card in that day is in acknowledgedLogEntries,
	/// so the caller must acknowledge the entry in GameState first. Cards are not redrawn here; the
	/// next refresh shows the change.
	/// </summary>
	public void TryRemoveNewFlag(LogEntryInfo logEntry)
	{
		newFlagEntries.Remove(logEntry.id);

		LogCategoryCard logCategoryCard = null;
		// Days are unique dictionary keys, so at most one category card matches.
		foreach (var (categoryCardsList, _) in currentlyDrawnCards)
		{
			if (categoryCardsList.currentInfo.day == logEntry.dayRecieved)
			{
				logCategoryCard = categoryCardsList;
			}
		}

		if (logCategoryCard == null)
		{
			return;
		}

		if (currentlyDrawnCards.TryGetValue(logCategoryCard, out var cardList))
		{
			for (var i = 0; i < cardList.Count; i++)
			{
				if (!GameState.instance.acknowledgedLogEntries.Contains(cardList[i].currentLogEntryInfo.id))
				{
					return;
				}
			}
		}

		newFlagCategories.Remove(logCategoryCard.currentInfo.day);
	}


	/// <summary>
	/// An unseen entry counts as collapsed, so its first toggle expands it; every toggle triggers a
	/// full HardRefresh.
	/// </summary>
	public void ToggleCollapse(LogEntryInfo card)
	{
		var isCollapsed = true;
		if (!collapsedLogEntryCards.TryGetValue(card.id, out isCollapsed))
		{
			isCollapsed = true;
			collapsedLogEntryCards.Add(card.id, isCollapsed);
		}

		collapsedLogEntryCards[card.id] = !isCollapsed;
		HardRefresh();
	}

	/// <summary>
	/// Querying registers the default as a side effect.
	/// </summary>
	public bool CardCollapsed(LogEntryInfo card)
	{
		var isCollapsed = true;
		if (!collapsedLogEntryCards.TryGetValue(card.id, out isCollapsed))
		{
			isCollapsed = true;
			collapsedLogEntryCards.Add(card.id, isCollapsed);
		}

		return isCollapsed;
	}


	/// <summary>
	/// An unseen category counts as expanded, so its first toggle collapses it.
	/// </summary>
	public void ToggleCollapse(LogCategoryInfo card)
	{
		var isCollapsed = false;
		if (!collapsedCategoryCards.TryGetValue(card.day, out isCollapsed))
		{
			isCollapsed = false;
			collapsedCategoryCards.Add(card.day, isCollapsed);
		}

		collapsedCategoryCards[card.day] = !isCollapsed;
		HardRefresh();
	}

	public bool CardCollapsed(LogCategoryInfo card)
	{
		var isCollapsed = false;
		if (!collapsedCategoryCards.TryGetValue(card.day, out isCollapsed))
		{
			isCollapsed = false;
			collapsedCategoryCards.Add(card.day, isCollapsed);
		}

		return isCollapsed;
	}

	/// <summary>
	/// Returns false for null or any other selectable, which makes submit with nothing selected
	/// take the collapse path, where it does nothing.
	/// </summary>
	public bool CardCollapsed(ISelectable card)
	{
		if (card is LogCategoryCard logCategoryCard)
		{
			var culledCategoryInfo = logCategoryCard.currentInfo;
			return CardCollapsed(culledCategoryInfo);
		}
		else if (card is LogEntryCard logEntryCard)
		{
			var culledCardInfo = logEntryCard.currentLogEntryInfo;
			return CardCollapsed(culledCardInfo);
		}
		
		return false;
	}

	/// <summary>
	/// Expands by one step only, and only if the card is collapsed.
	/// </summary>
	private void ExpandSelected()
	{
		if (selectedCard != null)
		{
			if (selectedCard is LogCategoryCard cat)
			{
				var culledCategoryInfo = cat.currentInfo;
				if (CardCollapsed(culledCategoryInfo))
				{
					ToggleCollapse(culledCategoryInfo);
				}
			}
			else if (selectedCard is LogEntryCard card)
			{
				var culledCardInfo = card.currentLogEntryInfo;
				if (CardCollapsed(culledCardInfo))
				{
					ToggleCollapse(culledCardInfo);
				}
			}
		}
	}

	/// <summary>
	/// Collapsing an entry that is already collapsed moves selection up to its parent category and
	/// toggles that category, so repeated Left presses climb and then fold the tree.
	/// </summary>
	private void CollapseSelected()
	{
		if (selectedCard != null)
		{
			if (selectedCard is LogCategoryCard cat)
			{
				var culledCategoryInfo = cat.currentInfo;
				var isCollapsed = CardCollapsed(culledCategoryInfo);
				if (!isCollapsed)
				{
					ToggleCollapse(culledCategoryInfo);
				}
			}
			else if (selectedCard is LogEntryCard card)
			{
				var culledCardInfo = card.currentLogEntryInfo;
				var isCollapsed = CardCollapsed(culledCardInfo);
				if (!isCollapsed)
				{
					ToggleCollapse(culledCardInfo);
				}
				else
				{
					LogCategoryCard parentCategory = null;
					foreach (var (categoryCardList, _) in currentlyDrawnCards)
					{
						if (categoryCardList.currentInfo.day == culledCardInfo.dayRecieved)
						{
							parentCategory = categoryCardList;
						}
					}

					SetCategorySelected(parentCategory.currentInfo);
					selectedCard = parentCategory;
					// After this HardRefresh, selectedCard is pointed at the rebuilt parent card
					// by matching its day.
					ToggleCollapse(parentCategory.currentInfo);
				}
			}
		}
	}


	public override void ProcessInput()
	{
		// Cancel is checked before navigation and returns at once, so a closing frame never moves
		// the selection.
		if (!isOpen || !CanRecieveInput)
			return;

		if (InputHandler.instance.UICancel || InputHandler.instance.ExitJournalMenu)
		{
			Close(true);
			return;
		}

		ProcessJoystick();
		ProcessButtons();
	}


	private float leftJoystickStartTime = 0.0f;
	/// <summary>
	/// Becomes true after the first auto-repeat, switching to the faster repeat interval.
	/// </summary>
	private bool leftJoystickUseShortWait = false;

	private Direction_4Way lastLeftStickDirection = Direction_4Way.None;

	private int selectedCardIndex;
	private ISelectable selectedCard;

	/// <summary>
	/// The first push in a new direction acts at once. Holding it repeats after 0.24 divided by
	/// stick magnitude seconds, then every 0.1 divided by magnitude: at full tilt 0.24 s then 0.1
	/// s, at half tilt 0.48 s then 0.2 s. UnscaledTimeElapsed is compared against 1, treating it as
	/// the fraction of the interval that has passed.
	/// </summary>
	private void ProcessJoystick()
	{
		// Captures the repeat state before this frame changes it, so the tick sound reflects
		// whether this step was a fast repeat.
		var lastSelectedCoupon = leftJoystickUseShortWait;

		if (!hasFocus || !FlowManager.instance.useController)
		{
			leftJoystickUseShortWait = false;
			return;
		}

		var newDirection = Direction_4Way.None;

		if (JoystickHelper.stick1OverThreshold_x || JoystickHelper.stick1OverThreshold_y)
		{
			var shouldProcessNav = false;
			// Vertical input wins when both axes pass the threshold.
			if (JoystickHelper.stick1OverThreshold_y)
				newDirection = InputHandler.instance.UIPrimaryAxes.y > 0 ? Direction_4Way.Up : Direction_4Way.Down;
			else if (JoystickHelper.stick1OverThreshold_x)
				newDirection = InputHandler.instance.UIPrimaryAxes.x > 0 ? Direction_4Way.Right : Direction_4Way.Left;

			if (newDirection != Direction_4Way.None)
			{
				if (newDirection != lastLeftStickDirection)
				{
					shouldProcessNav = true;
					leftJoystickStartTime = Time.unscaledTime;
					leftJoystickUseShortWait = false;
				}
				else if (leftJoystickUseShortWait)
				{
					if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime,
							    0.1f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1.0f)
					{
						// Moves the start time back by the overshoot past the interval, so later
						// repeats keep a steady rhythm instead of drifting with frame timing.
						leftJoystickStartTime = Time.unscaledTime -
						                        (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime,
							                         0.1f / InputHandler.instance.UIPrimaryAxes.magnitude) - 1.0f) *
						                        0.1f / InputHandler.instance.UIPrimaryAxes.magnitude;
						shouldProcessNav = true;
					}
				}
				else if (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime,
					         0.24f / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1.0f)
				{
					leftJoystickStartTime = Time.unscaledTime;
					leftJoystickUseShortWait = true;
					shouldProcessNav = true;
				}
			}
			else
			{
				leftJoystickUseShortWait = false;
			}

			var lastSelectedCard = selectedCard;
			if (shouldProcessNav)
			{
				if (newDirection is Direction_4Way.Up or Direction_4Way.Down)
				{
					switch (newDirection)
					{
						case Direction_4Way.Up:
							selectedCardIndex--;
							break;
						case Direction_4Way.Down:
							selectedCardIndex++;
							break;
					}

					var maxCards = orderedCardList.Count;
					if (maxCards > 0)
					{
						// Clamped rather than wrapped, so the selection stops at the top and
						// bottom of the list.
						selectedCardIndex = Mathf.Clamp(selectedCardIndex, 0, maxCards - 1);
						selectedCard = orderedCardList[selectedCardIndex];
					}
					if (selectedCard != lastSelectedCard)
						SetCardSelected();
					// The tick only plays when the selection actually changed, so there is none at
					// the list ends.
					if (lastSelectedCard != selectedCard)
					{
						if (lastSelectedCoupon)
							Player.instance.audio.cursorTickFast.PlayRandomClip(true);
						else
							Player.instance.audio.cursorTickSlow.PlayRandomClip(true);
					}
				}
				else if (newDirection is Direction_4Way.Left or Direction_4Way.Right)
				{
					// Left collapses and right expands, which makes horizontal input a tree fold
					// control.
					switch (newDirection)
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
		else
		{
			leftJoystickUseShortWait = false;
		}

		// Stored even when None, so letting go of the stick makes the next push count as a new
		// direction.
		lastLeftStickDirection = newDirection;
	}


	private void ProcessButtons()
	{
		if (!hasFocus || !FlowManager.instance.useController)
			return;

		if (InputHandler.instance.UISubmit)
		{
			// Submit toggles the selected card's collapse state.
			var isCollapsed = CardCollapsed(selectedCard);
			if (isCollapsed)
			{
				ExpandSelected();
			}
			else
			{
				CollapseSelected();
			}
		}
		
		if (InputHandler.instance.UISubmitLongPress)
		{
			if (selectedCard is LogCategoryCard)
			{
				// Targets are gathered first because each ToggleCollapse runs HardRefresh, which
				// clears currentlyDrawnCards and would break a live enumeration. Only info values
				// are used afterwards.
				var cardList = new List<LogCategoryCard>();
                
				foreach (var (cardInDrawList, _) in currentlyDrawnCards)
				{
					if (!CardCollapsed(cardInDrawList.currentInfo))
					{
						cardList.Add(cardInDrawList);
					}
				}

				for (var i = 0; i < cardList.Count; i++)
				{
					ToggleCollapse(cardList[i].currentInfo);
				}
			}
			else if (selectedCard is LogEntryCard)
			{
				var cardList = new List<LogEntryCard>();
                
				foreach (var (_, ecardInDrawList) in currentlyDrawnCards)
				{
					for (var i = 0; i < ecardInDrawList.Count; i++)
					{
						var card = ecardInDrawList[i];
						if (!CardCollapsed(card.currentLogEntryInfo))
						{
							cardList.Add(card);
						}
					}
				}

				for (var i = 0; i < cardList.Count; i++)
				{
					ToggleCollapse(cardList[i].currentLogEntryInfo);
				}
			}
		}
		
		// Playback applies only to entry cards.
		if (InputHandler.instance.UIShortcut1Pressed && selectedCard != null && selectedCard is LogEntryCard entryCard)
		{
			entryCard.HandlePlaybackButtonPressed();
		}
	}

	/// <summary>
	/// Holds display data for one unlocked narrative entry; id is -1 when there is no narrative
	/// entry.
	/// </summary>
	public class LogEntryInfo
	{
		public int id
		{
			get
			{
				if (narrativeEntry != null)
				{
					return narrativeEntry.uniqueId;
				}

				return -1;
			}
		}

		public int timestamp;
		public bool useShortHand;
		public int dayRecieved;
		private NarrativeEntryData narrativeEntry;
		private DateTime entryDateTime;
		/// <summary>
		/// The unlocked entry plus each later entry in its next chain flagged
		/// addToLogAfterFirstPlayback; the walk continues past entries that are not flagged.
		/// </summary>
		public List<NarrativeEntryData> entries = new List<NarrativeEntryData>();

		/// <summary>
		/// A fixed origin for the in-game clock; timestamps count seconds from it.
		/// </summary>
		public DateTime GAME_START_TIME 
		{
			get { return new DateTime(1, 6, 23, 22, 15, 45); }
		}

		/// <summary>
		/// The X characters are not format specifiers, so the year always prints as that fixed
		/// text.
		/// </summary>
		public string gameTime
		{
			get
			{
				// Example output: 04:30:20.11/21/20XX
				string output = this.entryDateTime.ToString("HH:mm:ss.MM/dd/20XX", CultureInfo.InvariantCulture);
				return output;
			}
		}
		
		public string gameTimeShortHand
		{
			get
			{
				// Example output: 04:30:20
				string output = this.entryDateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
				return output;
			}
		}

		public LogEntryInfo(int narrativeEntryUniqueID, int timestamp)
		{
			narrativeEntry = SaveState.GetNarrativeEntryFromId(narrativeEntryUniqueID);
			entries.Add(narrativeEntry);
			for (var n = narrativeEntry; n.next != null; n = n.next)
			{
				if (n.next.addToLogAfterFirstPlayback)
				{
					entries.Add(n.next);
				}
			}

			this.timestamp = timestamp;
			// Seconds become ticks at ten million per second. Example: timestamp 90000 is 25
			// hours, so the day is 1.
			this.entryDateTime = GAME_START_TIME + new TimeSpan(timestamp * 10000000L);
			var sub = this.entryDateTime - GAME_START_TIME;
			this.dayRecieved = Mathf.FloorToInt(sub.Days);
		}
	}

	/// <summary>
	/// One per day; a new instance is made on each rebuild, so comparisons use day.
	/// </summary>
	public class LogCategoryInfo
	{
		public int day;

		public LogCategoryInfo(int day)
		{
			this.day = day;
		}
	}

	/// <summary>
	/// Closes the whole carousel, and only if this page is open.
	/// </summary>
	public void TryCloseMenu()
	{
		if (isOpen)
		{
			Close(true);
		}
	}
}
