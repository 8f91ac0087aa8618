/*
 * Builds and drives one tab of the settings menu: a header that shows selected, unselected and
 * hover states, plus a scrolling column of setting rows held in `options`. `Init` must run first;
 * it puts the tab in its hidden, unselected state and wires the header's mouse callbacks.
 * `RefreshLayout` stacks the rows that are enabled for the platform and sizes the content rect.
 * `SetSelectedCarat` and `SetFirstSelected` keep `_optionSelected`, which `RefreshScrolling` then
 * uses to pull the current row into view when a controller is in use. An index one past the last
 * row stands for the tab's exit entry.
 */
using FMODUnity;
using FMOD.Studio;
using NaughtyAttributes;
using TMPro;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.InputSystem.UI;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class SettingsTab : MonoBehaviour
{
    [Header("Data")]
    [SerializeField]
    private string tabTitle;
    [ReadOnly]
    public SettingsMenu.GameSetting[] options;

    [Header("UI Elems")] [SerializeField] private CanvasGroup _mainCG;
    [SerializeField] private TextMeshProUGUI _tabText;
    [SerializeField] private RectTransform _contentXfm;
    
    [Space( 10f )]
    [SerializeField]
    private CanvasGroup selectedCG;
    [SerializeField]
    private CanvasGroup unselectedCG;
    [SerializeField]
    private CanvasGroup hoverCG;

    [Space(10f)]
    [SerializeField]
    private MouseInteraction mouseInteraction;
    [Space(10f)]
    [SerializeField]
    private float settingHeight = 60f;
    [SerializeField]
    private float settingPadding = 20f;

    [Space( 10f )]
    // Scroll View Parts
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Scrollbar scrollbar;
    [SerializeField] private RectTransform scrollViewport;  

    private bool selected;

    public int numOptions { get { return options.Length; } }

    /// <summary>
    /// Row index of the controller caret. A value equal to `options.Length` means the exit entry
    /// rather than a row.
    /// </summary>
    int _optionSelected = 0;
    
    public int optionSelectedInt
    {
        get
        {
            return _optionSelected;
        }
    }

    public SettingsOptions optionSelected
    {
        get
        {
            // Any index at or past the end maps to Exit, so callers can move the caret one step
            // beyond the last row.
            if (_optionSelected >= options.Length) //exit tab
            {
                return SettingsOptions.Exit;
            }
            return options[_optionSelected].setting;
        }
    }
    
    public void Init(System.Action clickCB)
    {
        RefreshText();

        WELVEREL_Utils.ToggleEverything(_mainCG, false);
        WELVEREL_Utils.ToggleAlpha(unselectedCG, true);
        WELVEREL_Utils.ToggleAlpha(selectedCG, false);
        WELVEREL_Utils.ToggleAlpha(hoverCG, false);

        foreach (var setting in options)
        {
            setting.UI.SetSelected(false);
        }

        // The same `clickCB` fills both the click slot and the right-click slot, so either mouse
        // button activates the tab.
        mouseInteraction.SetCallbacks(HoverOn, HoverOff, clickCB, clickCB, null, null);
        // Stays off until `Set(true)`, so a tab that is not shown does not react to controller
        // scroll input.
        scrollRect.enabled = false;
    }    

    public void Set(bool isSelected)
    {
        // The canvas groups are only touched when the state actually changes, but the scroll rect
        // below is reapplied on every call.
        if (isSelected != selected)
        {
            selected = isSelected;
            
            WELVEREL_Utils.ToggleEverything(_mainCG, isSelected);
            WELVEREL_Utils.ToggleAlpha(selectedCG, selected);
            WELVEREL_Utils.ToggleAlpha(unselectedCG, !selected);
        }

        // scroll on controller, when tab selected
        scrollRect.enabled = isSelected;

    }
    
	/// <summary>
	/// Rows are placed top-down from y = 0 with negative offsets. For example, three enabled rows
	/// with height 60 and padding 20 land at 0, -80 and -160, and yPos ends at -220, so the content
	/// becomes 220 tall.
	/// </summary>
	public void RefreshLayout(SettingsMenu.GameSetting[] settings)
	{
		float yPos = 0.0f;

        for (int i = 0; i < settings.Length; ++i)
        {
            SettingsMenu.GameSetting setting = settings[i];

            WELVEREL_Utils.ToggleEverything( setting.UI.canvasGroup, setting.enabledForPlatform );
										
			if ( setting.enabledForPlatform )
			{
				Vector2 v2 = setting.UI.xfm.anchoredPosition;				
				v2.y = yPos;
				setting.UI.xfm.anchoredPosition = v2;				
				// Rows tied to a specific screen are greyed out unless that screen is current;
				// Any means always usable.
				bool greyedOut = setting.targetScreenType != FlowManager.ScreenType.Any && FlowManager.instance.currentScreen != setting.targetScreenType;
				// Padding is skipped only after the final array entry, not after the final enabled
				// row.
				yPos -= settingHeight + ( ( i != settings.Length - 1 ) ? settingPadding : 0 );
				
				setting.UI.SetGreyedOut( greyedOut );
			}
        }
        
        // The content height is the absolute value of the accumulated offset, so the scroll range
        // covers exactly the stacked rows.
        _contentXfm.sizeDelta = new Vector2( _contentXfm.sizeDelta.x, WELVEREL_Utils.Abs( yPos ) );
	}

	#region Controller Navigation
	
	public void RefreshScrolling()
    {
        if (FlowManager.instance.useController)
        {
			int optionIndex = _optionSelected;
			
	        // The exit entry has no row of its own, so the view scrolls to the last row instead.
	        if ( _optionSelected >= options.Length ) //hover on exit
	        {
		        optionIndex = options.Length - 1;
	        }

	        UpdateScrollViewPosition(options[optionIndex].UI.xfm);
        }
    }
    public void RefreshText()
    {
        // Tab Title
        WELVEREL_Utils.SetLocFormatString( _tabText, tabTitle );
        
        // Individual options
        foreach ( var option in options )
        {
	        option.UI.RefreshText();
        }
    }

    /// <summary>
    /// Skips rows not enabled for the platform. If none are enabled, the index ends at
    /// `options.Length`, which `optionSelected` reports as Exit.
    /// </summary>
    public void SetFirstSelected() 
    {
	    int setIndex = 0;

        setIndex = 0;
        while ( setIndex < options.Length && !options[ setIndex ].enabledForPlatform )
        {
	        setIndex++;
        }
        
        SetSelectedCarat( setIndex );
    }

    public void SetSelectedCarat(int index)
    {
		_optionSelected = index;
		
        for (int i = 0; i < numOptions; ++i)
        {
	        // The caret highlight is drawn only in controller mode; with mouse and keyboard every
	        // row is cleared.
	        options[i].UI.SetSelected(FlowManager.instance.useController && _optionSelected == i);
        }
    }

    /// <summary>
    /// Moves the scrollbar toward a value that brings the given row inside the viewport. It adjusts
    /// at most one edge per call and eases only part of the way each frame, so it must be called
    /// repeatedly to settle.
    /// </summary>
    public void UpdateScrollViewPosition( RectTransform selectedRect ) 
    {
        if ( selectedRect == null || scrollbar == null || scrollViewport == null || _contentXfm == null )
        {
	        Debug.LogWarning( "SettingsTab:UpdateScrollViewPosition: Assigned? selectedRect: " + (selectedRect ? "yes" : "no" ) +
	                                                   ",  scrollbar: " + (scrollbar ? "yes" : "no" ) +
	                                                   ",scrollViewport: " + (scrollViewport ? "yes" : "no" ) +
	                                                   ",  _contentXfm: " + (_contentXfm ? "yes" : "no" ) +  ",");
	        return;
        }

        RectTransform selectedTransform = selectedRect;

        // Both edges of the row are converted into viewport-local space so they can be compared
        // with the viewport rect. `vpTopY` holds the row's lower edge (rect.yMin) and `vpBotY` its
        // upper edge.
        float vpTopY = scrollViewport.InverseTransformPoint(selectedTransform.TransformPoint(Vector2.up * selectedTransform.rect.yMin)).y;
        float vpBotY = scrollViewport.InverseTransformPoint(selectedTransform.TransformPoint(Vector2.up * selectedTransform.rect.yMax)).y;

        // The row's lower edge is below the viewport's bottom, so the view has to scroll down.
        if (scrollViewport.rect.yMin > vpTopY)
        {
            // A 0.01 tolerance stops tiny float differences from nudging the scrollbar forever.
            if (WELVEREL_Utils.Abs(vpTopY - scrollViewport.rect.yMin) > 0.01f)
            {
                // The scrollable range is clamped to at least 0.001, which keeps the division
                // below finite when the content fits inside the viewport.
                float range = Mathf.Clamp(_contentXfm.rect.height - scrollViewport.rect.height, 0.001f, float.MaxValue);

                
                // Example: content 1000, viewport 400, range 600, row bottom at content y -700.
                // Then y = 700 - 400 = 300, and the target is (600 - 300) / 600 = 0.5.
                float y =  Mathf.Abs(_contentXfm.InverseTransformPoint(selectedTransform.TransformPoint(Vector2.up * selectedTransform.rect.yMin)).y) - scrollViewport.rect.height;
                // The lerp uses unscaled time, so the scrolling still moves when the game's time
                // scale is zero.
                scrollbar.value = Mathf.Lerp(scrollbar.value, (range-y)/range, 10f * Time.unscaledDeltaTime);
                return;
            }
        } 
        // The row's upper edge is above the viewport's top. For example, with a range of 600 and
        // the row top at content y -120, the target is (600 - 120) / 600 = 0.8.
        if( scrollViewport.rect.yMax < vpBotY)
        {
            if (WELVEREL_Utils.Abs(vpBotY - scrollViewport.rect.yMax) > 0.01f)
            {
                float range = _contentXfm.rect.height - scrollViewport.rect.height;

                float y = Mathf.Abs(_contentXfm.InverseTransformPoint(selectedTransform.TransformPoint(Vector2.up * selectedTransform.rect.yMax)).y);

                scrollbar.value = Mathf.Lerp(scrollbar.value, (range - y) / range, 10f * Time.unscaledDeltaTime);
            }
        }
    }

    /// <summary>
    /// Nudges the value by 0.01 so the scrollbar applies a changed value and the view updates. If
    /// the value is already at its upper limit, it may not change.
    /// </summary>
    public void ForceLayoutUpdateFromScrollbar() 
    {
        scrollbar.value += 0.01f;
    }

    #endregion

    #region Buttons Interactions etc

    private void HoverOn()
    {
        WELVEREL_Utils.ToggleAlpha(hoverCG, true);
    }

    private void HoverOff()
    {
        WELVEREL_Utils.ToggleAlpha(hoverCG, false);
    }

    #endregion

    internal void OnMenuClose()
    {
        scrollRect.enabled = false;
    }
}
