/*
 * Builds and drives one scrollable page of game-setting rows. AddItem creates a row for each
 * setting under itemsParent and inserts a sub-category header whenever the sub-category differs
 * from the previous row's. It also wires each row's events to this object's own events. Selection
 * state lives on the rows: this class finds the selected row by scanning UIItems, moves it with
 * wrap-around for controller navigation, and in Update scrolls the ScrollRect so that row stays
 * centred. Init must run before AddItem, because every row is handed the stored menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsUIContent : MonoBehaviour
{
	[SerializeField]
	private RectTransform itemsParent;

	[SerializeField]
	private GameObject itemPrefab;

	[SerializeField]
	private GameObject subCategoryPrefab;

	private ScrollRect _scrollRect;

	private bool _didInitLayout;

	private NewGameUI _menu;

	/// <summary>
	/// Each added item's sub-category is compared with this value and a header is created only when
	/// they differ, so items must be added grouped by sub-category or a header will repeat.
	/// </summary>
	private string _lastCategoryAdded = string.Empty;

	public List<GameSettingsUIItem> UIItems { get; private set; } = new List<GameSettingsUIItem>();

	public bool IsVisible => base.gameObject.activeSelf;

	public GameSettingsUIItem SelectedItem { get; private set; }

	public event Action<GameSettingsUIItem> OnItemDeselected;

	public event Action<GameSettingsUIItem> OnItemSelected;

	public event Action<GameSettingsUIItem> OnItemOverridden;

	public void Init(NewGameUI menu, string categoryDisplayName)
	{
		_menu = menu;
		if (Application.isEditor)
		{
			base.gameObject.name = "Settings Tab Content: " + categoryDisplayName;
		}
	}

	public GameSettingsUIItem AddItem(GameModeItem item)
	{
		string uISubCategory = item.GetUISubCategory();
		if (uISubCategory != _lastCategoryAdded)
		{
			WELVEREL_Utils.SetLocFormatString(UnityEngine.Object.Instantiate(subCategoryPrefab, itemsParent).GetComponentInChildren<TextMeshProUGUI>(includeInactive: true), uISubCategory);
			_lastCategoryAdded = uISubCategory;
		}
		GameSettingsUIItem component = UnityEngine.Object.Instantiate(itemPrefab, itemsParent).GetComponent<GameSettingsUIItem>();
		component.SetItem(_menu, item);
		// These subscriptions copy the handlers attached to this object's events right now, so
		// handlers added to OnItemDeselected or OnItemOverridden after AddItem are never reached
		// from this row.
		component.OnDeselected += this.OnItemDeselected;
		// Selection is routed through OnUIItemSelected so that SelectedItem is recorded before
		// OnItemSelected is raised.
		component.OnSelected += OnUIItemSelected;
		component.OnOverridden += this.OnItemOverridden;
		UIItems.Add(component);
		return component;
	}

	public void SetIsVisible(bool isSelected)
	{
		base.gameObject.SetActive(isSelected);
		// In controller mode, showing the page with nothing selected selects the first row, which
		// requires at least one item to have been added.
		if (isSelected && FlowManager.instance.useController && GetSelectedItemIndex() == -1)
		{
			UIItems[0].SetIsSelected(isSelected: true);
		}
	}

	public void ResetAllSettingsToDefault()
	{
		foreach (GameSettingsUIItem uIItem in UIItems)
		{
			uIItem.ResetToDefault();
		}
	}

	public void NavigateSelection(int direction)
	{
		int selectedItemIndex = GetSelectedItemIndex();
		// Adding Count keeps the result non-negative for a step of -1. With 5 rows: selected 4 and
		// +1 gives (4+1+5)%5 = 0, which wraps to the first row. With nothing selected (-1), +1
		// gives 0 and -1 gives 3.
		int index = (selectedItemIndex + direction + UIItems.Count) % UIItems.Count;
		if (selectedItemIndex != -1)
		{
			// The old row is cleared before the new one is set, so only one row is ever marked
			// selected, and its OnDeselected fires first.
			UIItems[selectedItemIndex].SetIsSelected(isSelected: false);
		}
		UIItems[index].SetIsSelected(isSelected: true);
	}

	public void OnMenuOpenOnThisTab()
	{
		if (FlowManager.instance.useController && GetSelectedItemIndex() == -1)
		{
			UIItems[0].SetIsSelected(isSelected: true);
		}
	}

	private void OnEnable()
	{
		// Runs only on the first enable. Later re-enables keep the frozen layout and the cached
		// ScrollRect.
		if (!_didInitLayout)
		{
			_didInitLayout = true;
			_scrollRect = itemsParent.GetComponentInParent<ScrollRect>();
			StartCoroutine(DisableLayoutAfterFrame());
		}
	}

	private void Update()
	{
		// Auto-scrolling runs only in controller mode, and only when the content is taller than
		// the viewport.
		if (FlowManager.instance.useController && SelectedItem != null && _scrollRect != null && _scrollRect.content.rect.height > _scrollRect.viewport.rect.height)
		{
			// The target offset is the row's y plus half the viewport height, clamped to
			// [-(content - viewport), 0]. For example, viewport 400, content 1000 and row y -600
			// give -400, which lies inside [-600, 0]. The content is then moved up 400, placing
			// the row 200 below the viewport top, in the middle.
			float num = Mathf.Clamp((SelectedItem.transform as RectTransform).anchoredPosition.y + _scrollRect.viewport.rect.height * 0.5f, 0f - (_scrollRect.content.rect.height - _scrollRect.viewport.rect.height), 0f);
			Vector2 anchoredPosition = _scrollRect.content.anchoredPosition;
			// Eases a fraction of the remaining distance each frame. Unscaled time keeps it moving
			// while the game's time scale is 0.
			anchoredPosition.y = Mathf.Lerp(anchoredPosition.y, 0f - num, Time.unscaledDeltaTime * 15f);
			_scrollRect.content.anchoredPosition = anchoredPosition;
		}
	}

	private void OnUIItemSelected(GameSettingsUIItem item)
	{
		SelectedItem = item;
		this.OnItemSelected?.Invoke(item);
	}

	/// <summary>
	/// Returns the first selected row's index, or -1 when no row is selected.
	/// </summary>
	private int GetSelectedItemIndex()
	{
		for (int i = 0; i < UIItems.Count; i++)
		{
			if (UIItems[i].IsSelected)
			{
				return i;
			}
		}
		return -1;
	}

	private IEnumerator DisableLayoutAfterFrame()
	{
		// Waiting until the end of the frame lets the layout group and size fitter position the
		// rows once. After that they are disabled so the positions stay fixed, and rows added
		// later are not rearranged by them.
		yield return new WaitForEndOfFrame();
		itemsParent.GetComponentInChildren<ContentSizeFitter>(includeInactive: true).enabled = false;
		itemsParent.GetComponentInChildren<LayoutGroup>(includeInactive: true).enabled = false;
	}
}
