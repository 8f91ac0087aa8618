/*
 * Builds and drives a custom dropdown. InitList creates or reuses one DropdownOptionUI per string
 * and wires hover and click handlers that track curSelection, the highlighted index. ToggleList
 * opens or closes the list; opening lifts it under orderingTransformParent so it draws on top and
 * puts an invisible click blocker behind it, and closing reparents it back and may commit the
 * highlight. SelectOption is the commit step shared by clicks, Set and ToggleList, and
 * StepSelection moves the highlight for controller input. The static OpenDropdown points at
 * whichever dropdown ToggleList last opened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FHG_Utils = RFLib.Utilities;

public class DropdownUI : MonoBehaviour
{
    #region Instance Vars
    [Header( "Dropdown Offsets" )]
    [SerializeField] private float offsetEntry = 60f;
    [SerializeField] private float scrollSpeed = 5f;

    [Header( "Transform to Parent To while Showing" )]
    [SerializeField] private RectTransform orderingTransformParent;

    [Header("Component Connections")]
    [SerializeField] private RectTransform     listParent;
    [SerializeField] private CanvasGroup       listCanvasGroup;
    [SerializeField] private Scrollbar         scrollbar;
    [SerializeField] private RectTransform     viewportBounds;
    [SerializeField] private ScrollRect        scrollRect;
    [SerializeField] private Button            openButton;

    [Header( "Option Button Prefab" )]
    [SerializeField] private DropdownOptionUI  listOptionPrefab;

    [Header( "UI Settings" )]
    [SerializeField] private TextMeshProUGUI   selectedValueLabel;
    [SerializeField] private bool              playAudio;
    [SerializeField] private bool              enableLocalization = true;

    public System.Action<int, string> OnSelection;
    public System.Action<int>         OnHighlightChanged;
    public System.Action              OnClose;
    /// <summary>
    /// Index last committed by SelectOption; it stays -1 until something is selected, and
    /// SetWithoutNotify does not change it.
    /// </summary>
    public int                        SelectedOption { get; private set; } = -1;

    private bool   showingOptions_;
    /// <summary>
    /// Highlighted index, -1 when none; SelectOption reads it, so it must be a valid entry index
    /// whenever a commit happens.
    /// </summary>
    private int    curSelection = -1;

    IList<string>                  listEntries = new List<string>();
    List<DropdownOptionUI>         options = new List<DropdownOptionUI>();

    RectTransform   rectTransform;
    RectTransform   originalTransformParent;
    Vector3         orderingOffset;

    // calculated globally
    public static DropdownUI OpenDropdown { get; private set; }
    public bool ShowingOptions => showingOptions_;
    #endregion

    #region Public Functions
    public void InitList( IList<string> list, string namePrefix )
    {
        if( listParent == null || listOptionPrefab == null )
        {
            Debug.LogError( "List requires valid listParent and listOptionPrefab" );
            return;
        }

        rectTransform = GetComponent<RectTransform>();
        // The parent at init time is where the dropdown returns after being lifted out to
        // orderingTransformParent.
        originalTransformParent = GetComponent<RectTransform>().parent.GetComponent<RectTransform>();
        
        if( orderingTransformParent != null )
        {
            // Remembered so the anchored position can be restored each time the dropdown is
            // reparented back.
            orderingOffset = rectTransform.anchoredPosition;
            // Ignoring layout keeps a parent layout group from moving the dropdown when it is
            // reparented.
            gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        }
        
        if( openButton != null )
        {
            // Removing before adding keeps repeated InitList calls from stacking duplicate
            // listeners.
            openButton.onClick.RemoveListener( OnPressOpenListButton );
            openButton.onClick.AddListener( OnPressOpenListButton );
        }

        listEntries.Clear();
        // Clear empties the previous internal copy; the caller's list is copied, so later changes
        // to it do not affect Set and labels.
        listEntries = new List<string>( list );
        int entryCount = listEntries.Count;
        // Existing option objects are reused; only those beyond the new entry count are destroyed,
        // last first.
        while( options.Count > entryCount)
        {
            // remove any stragglers
            Destroy( options[ options.Count - 1 ].gameObject );
            options.RemoveAt( options.Count - 1 );
        }

        // Content height is entry count times the spacing, e.g. 5 entries at 60 give 300.
        listParent.sizeDelta = new Vector2( listParent.sizeDelta.x, ( entryCount ) * FHG_Utils.Abs( offsetEntry ) );

        for( int listEntryIndex = 0; listEntryIndex < entryCount; listEntryIndex++ )
        {
            DropdownOptionUI newEntry;
            // Copied per iteration so each closure keeps its own index instead of the loop
            // variable's final value.
            int capturedIndex = listEntryIndex;
            var entryString = listEntries[ listEntryIndex ];

            if( options.Count <= listEntryIndex )
            {
                newEntry = Instantiate( listOptionPrefab, listParent );
                options.Add( newEntry );
            }
            else
            {
                newEntry = options[ listEntryIndex ];
            }

            // Entries stack downward from the top: with spacing 60, indices 0, 1 and 2 sit at y 0,
            // -60 and -120.
            newEntry.rXfm.anchoredPosition = new Vector3( 0f, -offsetEntry * listEntryIndex );
            newEntry.Init( entryString, namePrefix, 
                () => {
                    newEntry.SetHighlightState(true);
                    curSelection = capturedIndex;

                    OnHighlightChanged?.Invoke( curSelection );
                },
                () => {
                    newEntry.SetHighlightState(false);
                    // Leaving an entry clears the highlight, so closing the list afterwards
                    // through ToggleList commits nothing.
                    curSelection = -1;

                    OnHighlightChanged?.Invoke( curSelection );
                },
                () => {
                    // when the option is clicked
                    // select option performs its own highlighting via Setting the curSelection
                    SelectOption();

                    // The list is closed inline here rather than through ToggleList: parent and
                    // offset are restored, the blocker hidden and OnClose raised, with no close
                    // sound.
                    showingOptions_ = false;
                    FHG_Utils.ToggleEverything( listCanvasGroup, showingOptions_ );
                    rectTransform.SetParent( originalTransformParent, true );
                    rectTransform.anchoredPosition = orderingOffset;
                    HideClickBlocker();
                    OnClose?.Invoke();
                } );
        }
    }

    public void ToggleList(bool setOnClose = true)
    {
        // The open state is saved across HideAllDropdownLists and restored, so the flip below
        // works from this dropdown's state before that call.
        bool showingBeforeClose = showingOptions_;
        SettingsMenu.HideAllDropdownLists();
        showingOptions_ = showingBeforeClose;

        showingOptions_ = !showingOptions_;
        scrollRect.enabled = showingOptions_;
        if( playAudio == true )
        {
            if( showingOptions_ )
            {
                AudioManager.TryPlayOneShot( AudioManager.instance.audioDefines.ui_dropdownOpen );
            }
            else
            {
                AudioManager.TryPlayOneShot( AudioManager.instance.audioDefines.ui_dropdownClose );
            }
        }

        if( showingOptions_ == true )
        {
            OpenDropdown = this;

            // Recentering only applies with controller input and an existing highlight, since it
            // indexes options by curSelection.
            if( FlowManager.instance.useController == true && curSelection >= 0 )
            {
                RecenterScrollView( options[ curSelection ].rXfm, viewportBounds, listParent, scrollbar, offsetEntry, scrollSpeed );
            }

            if( orderingTransformParent != null )
            {
                rectTransform.SetParent( orderingTransformParent, true );
                // A large sibling index places the dropdown last under the new parent so it draws
                // above its siblings.
                rectTransform.SetSiblingIndex( 9999 );
            }
            ShowClickBlocker();
        }
        else if( curSelection >= 0 && setOnClose )
        {
            // Closing commits the highlighted entry unless setOnClose is false, as when the click
            // blocker closes the list.
            SelectOption();
        }

        if( showingOptions_ == false && originalTransformParent != null )
        {
            rectTransform.SetParent( originalTransformParent, true );
            rectTransform.anchoredPosition = orderingOffset;
        }

        if( showingOptions_ == false )
        {
            HideClickBlocker();
            OnClose?.Invoke();

            if( OpenDropdown == this )
            {
                OpenDropdown = null;
            }
        }

        FHG_Utils.ToggleEverything( listCanvasGroup, showingOptions_ );

        // Only the current highlight stays bold and highlighted; every other row is reset.
        for (int optionIndex = 0; optionIndex < options.Count; optionIndex++)
        {
            options[optionIndex].SetHighlightState(optionIndex == curSelection);
        }
    }

    public void Set(string value)
    {
        // First exact match wins; a value not in the list leaves the selection unchanged and
        // raises nothing.
        for( int i = 0; i < listEntries.Count; i++ )
        {
            if( string.Equals( listEntries[ i ], value ) == true )
            {
                Set( i );
                return;
            }
        }
    }

    public void Set(int index)
    {
        // No range check here: index must address listEntries before SelectOption reads it.
        curSelection = index;
        SelectOption();
    }

    public void SetWithoutNotify( string value )
    {
        int index = listEntries.IndexOf( value );
        if( index != -1 )
        {
            SetWithoutNotify( index );
        }
    }

    public void SetWithoutNotify( int index )
    {
        // Updates only the highlight and the label; SelectedOption and OnSelection stay as they
        // were.
        curSelection = index;

        if( selectedValueLabel != null )
        {
            selectedValueLabel.text = listEntries[ curSelection ];
        }
    }

    public void Hide()
    {
        // Unlike ToggleList, hiding raises no OnClose, plays no audio and leaves OpenDropdown as
        // is.
        if( showingOptions_ == true )
        {
            showingOptions_ = false;
            FHG_Utils.ToggleEverything( listCanvasGroup, showingOptions_ );
        }

        if( originalTransformParent != null )
        {
            rectTransform.SetParent( originalTransformParent, true );
            rectTransform.anchoredPosition = orderingOffset;
        }

        HideClickBlocker();
    }

    public void RefreshText()
    {
        if( enableLocalization == true )
        {
            for( int i = 0; i < options.Count; i++ )
            {
                // Numeric entries are shown as the parsed integer, e.g. "08" becomes "8"; other
                // entries go to FHG_Utils.SetLocFormatString.
                if( int.TryParse( listEntries[ i ], out int result ) == true )
                {
                    options[ i ].text.text = "" + result;
                }
                else
                {
                    FHG_Utils.SetLocFormatString( options[ i ].text, listEntries[ i ] );
                }
            }
        }
    }

    public void StepSelection( int diff )
    {
        int prevSelection = curSelection;
        // Clamping keeps the highlight inside the list; from no highlight (-1), a step of +1 or -1
        // both land on 0.
        curSelection = Mathf.Clamp( curSelection + diff, 0, options.Count - 1 );

        if( prevSelection != curSelection )
        {
            if( prevSelection >= 0 )
            {
                options[ prevSelection ].SetHighlightState( false );
            }
            options[ curSelection ].SetHighlightState( true );

            OnHighlightChanged?.Invoke( curSelection );

            if( FlowManager.instance.useController == true )
            {
                RecenterScrollView( options[ curSelection ].rXfm, viewportBounds, listParent, scrollbar, offsetEntry, scrollSpeed );
            }
        }
    }
    #endregion

    #region Private Functions
    private void SelectOption()
    {
        if( selectedValueLabel != null )
        {
            selectedValueLabel.text = listEntries[ curSelection ];
        }
        SelectedOption = curSelection;

        // curSelection must be a valid index here; the label, SelectedOption and the event all use
        // it.
        OnSelection?.Invoke( curSelection, listEntries[ curSelection ] );
    }
    
    void RecenterScrollView( RectTransform xfm, RectTransform viewport, RectTransform content, Scrollbar bar, float entrySize = 30f, float scrollSpeed = 5f )
    {
        if( xfm == null )
        {
            return; // :O!
        }

        float currentEntryYCenter = xfm.localPosition.y;
        float contentHeight = content.sizeDelta.y;
        float viewportHeight = viewport.rect.height;
        if( contentHeight <= viewportHeight )
        {
            // no scroll area, just return
            return;
        }
        float availableContentScrollSpace = contentHeight - viewportHeight;
        // Maps the entry's y into the scrollbar range: with content 600 and viewport 200 the free
        // space is 400, so y -100 gives (400 + 100 - 100) / 400 = 1 and y -300 gives 0.5; results
        // outside 0 to 1 are clamped.
        float normalizedYPos = Mathf.Clamp01( ( availableContentScrollSpace + 0.5f * viewportHeight + currentEntryYCenter ) / availableContentScrollSpace );
        bar.value = normalizedYPos;
        // sets scrollRect.verticalNormalizedPosition
    }

    void OnPressOpenListButton()
    {
        // Opening is ignored while any confirm popup is open.
        if( ConfirmPopupUI.isAnyConfirmPopupOpen == true )
            return;

        ToggleList();
    }

    GameObject _clickBlocker;

    void ShowClickBlocker()
    {
        if( _clickBlocker == null )
        {
            // Created once and reused; it is an invisible image that only catches raycasts.
            _clickBlocker = new GameObject( "Dropdown Click Blocker", typeof( RectTransform ) );
            var img = _clickBlocker.AddComponent<Image>();
            img.color = Color.clear;
            img.maskable = false;
            img.raycastTarget = true;

            var click = _clickBlocker.AddComponent<MouseInteraction>();
            // Clicking outside the list closes it without committing the highlighted entry.
            click.SetCallbacks( null, null, () => ToggleList(false) );
            var le = _clickBlocker.AddComponent<LayoutElement>();
            le.ignoreLayout = true;
        }

        _clickBlocker.transform.SetParent( rectTransform.parent );
        // Taking the dropdown's sibling index puts the blocker just before it, so it sits under
        // the dropdown but above earlier siblings.
        _clickBlocker.transform.SetSiblingIndex( rectTransform.GetSiblingIndex() );
        _clickBlocker.transform.SetLocalPositionAndRotation( Vector3.zero, Quaternion.identity );
        _clickBlocker.transform.localScale = new Vector3( 100f, 100f, 100f ); // just arbitrary so we don't need all sorts of canvas calculations

        _clickBlocker.SetActive( true );
    }

    void HideClickBlocker()
    {
        if( _clickBlocker != null )
        {
            _clickBlocker.SetActive(false);
            // Detaching keeps the inactive blocker out of the dropdown's parent until it is shown
            // again.
            _clickBlocker.transform.SetParent(null);
        }
    }
    #endregion
}
