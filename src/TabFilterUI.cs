/*
 * Runs the row of filter tabs on a recipe page. Each `FilterUnit` wraps one tab's masks, hover
 * highlight and mouse input, and `Init` wires hover to the highlight and clicks to
 * `recipePageUI.SetTabIndex`. `Set` marks the chosen tab, gives the others left or right
 * unselected masks, and reorders siblings so tabs nearer the selection draw above those farther
 * away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TabFilterUI
{
	[System.Serializable]
	private class FilterUnit
	{
		[SerializeField]
		private string _tag;
		public SchematicsHeader filterType;
		[SerializeField]
		private CanvasGroup selectedMask;
		[SerializeField]
		private CanvasGroup leftUnselectedMask;
		[SerializeField]
		private CanvasGroup rightUnselectedMask;
		[SerializeField]
		private Transform _mainXfm;

		[SerializeField] private MouseInteraction _mouseInteraction;
		[SerializeField] private CanvasGroup _highlight;

		public string tag
		{
			get { return _tag; }
		}

		public Transform mainXfm
		{
			get { return _mainXfm; }
		}

		public MouseInteraction mouseInteraction
		{
			get { return _mouseInteraction; }
		}

		/// <summary>
		/// Unselected tabs show the left mask when they sit before the selected one and the right
		/// mask otherwise; the selected tab hides both.
		/// </summary>
		public void Select( bool selected, bool isLeft )
        {
			selectedMask.alpha = selected ? 1 : 0;
			
            if ( !selected )
            {
				leftUnselectedMask.alpha = isLeft ? 1 : 0;
	            rightUnselectedMask.alpha = isLeft ? 0 : 1;
            }
            else
            {
	            leftUnselectedMask.alpha = 0;
				rightUnselectedMask.alpha = 0;
            }
        }

		public void ToggleHighlight( bool isOn )
		{
			if ( _highlight != null )
			{
				WELVEREL_Utils.ToggleAlpha( _highlight, isOn );
			}
		}
	}
	
	[SerializeField]
	private List<FilterUnit> filterUnits = new List<FilterUnit>();

	/// <summary>
	/// Starts at -1, but `selectedIndex` clamps reads, so before any `Set` it reads as 0.
	/// </summary>
	private int _selectedIndex = -1;

	public int numFilters
	{
		get { return filterUnits.Count; }
	}

	public bool hasFilterSet
	{
		// `selectedIndex` can equal `filterUnits.Count` after clamping, which is the case this
		// reports as no filter set.
		get { return (selectedIndex >= 0 && selectedIndex < filterUnits.Count); }
	}
	public SchematicsHeader currentTag
	{
		get { return filterUnits[selectedIndex].filterType; }
	}
	public int selectedIndex
	{
		get{ return Mathf.Clamp(_selectedIndex, 0, numFilters); }
		// The upper bound is `numFilters`, not `numFilters - 1`, so one past the last tab is a
		// storable value.
		private set{ _selectedIndex = Mathf.Clamp( value, 0, numFilters ); }
	}

	public void Init(RecipePageUI recipePageUI)
	{
		FilterUnit filterUnit; 
		for (int i = 0; i < filterUnits.Count; ++i)
		{
			filterUnit = filterUnits[ i ];
			filterUnit.ToggleHighlight( false );

			// A per-iteration copy is needed because lambdas capture the shared `for` variable,
			// which would otherwise hold `filterUnits.Count` by the time any callback runs.
			int index = i;
			filterUnit.mouseInteraction.SetCallbacks( 
				() => { filterUnits[index].ToggleHighlight( true ); },
				() => { filterUnits[index].ToggleHighlight( false ); },
				() => { recipePageUI.SetTabIndex( index ); },
				null, null, null
			);
		}
	}

	public void Set(int index)
	{
		selectedIndex = index;
		
		List<SortableFilterUnit> layoutList = new List<SortableFilterUnit>();
		
		for (int i = 0; i < filterUnits.Count; ++i)
		{
			filterUnits[ i ].Select( i == selectedIndex, i < selectedIndex );
			layoutList.Add( new SortableFilterUnit( filterUnits[ i ], Mathf.Abs( selectedIndex - i ) ) );
		}
		
		// Example: four tabs with index 1 selected give distances 1, 0, 1, 2. After sorting and
		// moving each to first sibling in turn, the farthest tab is first, and the selected tab
		// ends up last, drawn on top. The order of tabs with equal distance is not fixed by
		// `List.Sort`.
		layoutList.Sort( new FilterUnitSorter() );
		
		foreach (var filterUnit in layoutList)
		{
			filterUnit.filterUnit.mainXfm.SetAsFirstSibling();
		}
	}

	public Transform GetTabHeader( int index )
	{
		return filterUnits[ index ].mainXfm;
	}

	public int GetIndexForFilter(SchematicsHeader filter)
	{
		// Returns the header's own `order` value without looking at `filterUnits`.
		return filter.order;
	}

	private class SortableFilterUnit
	{
		public FilterUnit filterUnit;
		public int distanceFromSelected;
		public SortableFilterUnit(FilterUnit fu, int dist)
		{
			filterUnit = fu; distanceFromSelected = dist;
		}
	}

	private class FilterUnitSorter : IComparer<SortableFilterUnit>
	{
		public int Compare( SortableFilterUnit x, SortableFilterUnit y )
		{
			return x.distanceFromSelected.CompareTo( y.distanceFromSelected );
		}
	}
}
