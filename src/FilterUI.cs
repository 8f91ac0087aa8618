/*
 * Tracks which one of a list of tagged filter units is selected. Set highlights only the unit at
 * the given index, stores that index and shows its tag. Any index outside the list, such as the
 * starting -1, clears every highlight and reads as "No Filter".
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[Serializable]
public class FilterUI
{
	[Serializable]
	protected class FilterUnit
	{
		[SerializeField]
		private string _tag;

		[SerializeField]
		private CanvasGroup selectedImageCanvasGroup;

		public string tag => _tag;

		public void Select(bool selected)
		{
			selectedImageCanvasGroup.alpha = (selected ? 1f : 0f);
		}
	}

	[SerializeField]
	protected List<FilterUnit> filterUnits = new List<FilterUnit>();

	[SerializeField]
	protected TextMeshProUGUI selectedFilterText;

	private int _selectedIndex = -1;

	public int numFilters => filterUnits.Count;

	public bool hasFilterSet
	{
		get
		{
			if (selectedIndex >= 0)
			{
				return selectedIndex < filterUnits.Count;
			}
			return false;
		}
	}

	public string currentTag
	{
		get
		{
			if (selectedIndex < 0 || selectedIndex >= filterUnits.Count)
			{
				return "No Filter";
			}
			return filterUnits[selectedIndex].tag;
		}
	}

	private int selectedIndex
	{
		get
		{
			return _selectedIndex;
		}
		set
		{
			_selectedIndex = value;
		}
	}

	public void Set(int index)
	{
		for (int i = 0; i < filterUnits.Count; i++)
		{
			filterUnits[i].Select(i == index);
		}
		selectedIndex = index;
		selectedFilterText.text = currentTag;
	}
}
