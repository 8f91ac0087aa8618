/*
 * A single inventory slot widget that shows a resource icon and count, and toggles masks for the
 * empty, grayed-out, crossed-out and slot-limited states; mouse handling comes from
 * MouseInteraction. Set records the resource id, info and quantity, and rewrites icons and count
 * texts only when the id or quantity changed. Clear returns the slot to its empty look.
 * needsToClear records whether the slot still shows visuals that Clear would reset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
public class InventoryResourceSlotUI : MouseInteraction {
    [SerializeField] protected CanvasGroup coloredMask;
    [SerializeField] protected CanvasGroup grayedOutMask;
    [SerializeField] private CanvasGroup availableBackground;
    [SerializeField] private CanvasGroup slotLimitedMask;
    [SerializeField] private CanvasGroup slotLimitSelector;

    [SerializeField] protected List<Image> resourceIcons;
    [SerializeField] protected List<CanvasGroup> selectedMasks;
    [SerializeField] protected List<TextMeshProUGUI> resourceCountTexts;

    [SerializeField] protected RectTransform _rect;
    
    //Used to display the anchor point as an X in Mouse and Keyboard style unavailable resources
    [Header("Mouse & Keyboard UI")]
    [SerializeField] private CanvasGroup xCanvasGroup;
    
    /// <summary>
    /// Starts at -1, so a fresh slot reports no resource until the first Set.
    /// </summary>
    protected int _curResourceId = -1;
    public int curResourceId { get { return _curResourceId; } }
    /// <summary>
    /// An id of -1 is the single marker for an empty slot, used by Set, Clear and this check.
    /// </summary>
    public bool hasResourceSet { get { return _curResourceId != -1; } }

    protected ResourceInfo _resourceType;
    public ResourceInfo resourceType { get {  return _resourceType; } }

    protected int _resourceQuantity = 0;
    public int resourceQuantity { get {  return _resourceQuantity; } }

    public RectTransform rect { get { return _rect; } }

    /// <summary>
    /// Starts true, so a fresh slot counts as needing a Clear.
    /// </summary>
    private bool _needsToClear = true;
    private bool _grayedOut;
    public bool grayedOut { get { return _grayedOut; } }

    public bool needsToClear { get { return _needsToClear;}}

    /// <summary>
    /// The highlight flag is unused here and exists for subclasses.
    /// </summary>
    public virtual void SetSelected(bool selected, bool highlight=false) {
        foreach(var toggleMask in selectedMasks) {
            toggleMask.gameObject.SetActive(selected);
        }
    }
    public void SetSlotLimitMask(bool on) {
        if(slotLimitedMask != null) {
            WELVEREL_Utils.ToggleActive(slotLimitedMask.gameObject, on);
        }
    }
    public void SetSlotLimitSelector(bool on) {
        if(slotLimitSelector != null) {
            WELVEREL_Utils.ToggleActive(slotLimitSelector.gameObject, on);
        }
    }
    public virtual void Set(ResourceInfo info, int quantity = 0, bool grayedOut = false, bool xedOut = false) {
        var setValidResource = info != null;
        // The incoming id, with -1 for null, is compared before _curResourceId is overwritten.
        // Example: the same resource going from 3 to 5 skips the icon update but rewrites the
        // count text.
        var needsIconUpdate = !((setValidResource ? info.uniqueId : -1) == _curResourceId);
        
        _resourceType = info;
        _curResourceId = setValidResource ? info.uniqueId : -1;
        bool textNeedsUpdate = needsIconUpdate || quantity != _resourceQuantity;
        _resourceQuantity = quantity;
        
        _grayedOut = grayedOut;
        
        if(xCanvasGroup != null) {
            WELVEREL_Utils.ToggleActive(xCanvasGroup.gameObject, xedOut);
        }
        // The slot-limit visuals are switched off on every Set, so callers must re-enable them
        // afterwards.
        SetSlotLimitMask(false);
        SetSlotLimitSelector(false);

        if(setValidResource) {
            if(coloredMask != null) {
                WELVEREL_Utils.ToggleActive(coloredMask.gameObject, !grayedOut);
            }
            if(grayedOutMask != null) {
                WELVEREL_Utils.ToggleActive(grayedOutMask.gameObject, grayedOut);
            }
            if(needsIconUpdate) {
                foreach(var icon in resourceIcons) {
                    icon.sprite = info.sprite;
                }
            }
            if(textNeedsUpdate) {
                foreach(var text in resourceCountTexts) {
                    WELVEREL_Utils.SetTextIfChanged(text, quantity.ToString()); 
                }
            }
            
            if(availableBackground != null) {
                WELVEREL_Utils.ToggleActive(availableBackground.gameObject, false);
            }

            _needsToClear = true;
        } else {
            if(coloredMask != null) {
                WELVEREL_Utils.ToggleActive(coloredMask.gameObject, false);
            }
            if(grayedOutMask != null) {
                WELVEREL_Utils.ToggleActive(grayedOutMask.gameObject, false);
            }
            if(availableBackground != null) {
                WELVEREL_Utils.ToggleActive(availableBackground.gameObject, true);
            }
            // In the empty branch the X mark is the only extra visual left, so a Clear is needed
            // only when xedOut is true.
            _needsToClear = xedOut;
        }
    }

    public virtual void Clear() {
        foreach(var icon in resourceIcons) {
            icon.sprite = null;
        }
        if(coloredMask != null) {
            WELVEREL_Utils.ToggleActive(coloredMask.gameObject, false);
        }
        if(grayedOutMask != null) {
            WELVEREL_Utils.ToggleActive(grayedOutMask.gameObject, false);
        }
        if(availableBackground != null) {
            WELVEREL_Utils.ToggleActive(availableBackground.gameObject, true);
        }
        if(xCanvasGroup != null) {
            WELVEREL_Utils.ToggleActive(xCanvasGroup.gameObject, false);
        }
        foreach(var text in resourceCountTexts) {
            text.text = "";
        }
        _resourceType = null;
        _curResourceId = -1;
        _resourceQuantity = 0;
        _needsToClear = false;
    }
}
