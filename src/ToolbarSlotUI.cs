/*
 * Displays one toolbar slot: its icon, with the variation icon for builder items, the stock
 * quantity, grayscale when out of stock, the highlight and arrow, and the index label. Set stores
 * the resource, variation, toolbar side and slot index, and installs hover and click callbacks.
 * Refresh recomputes the count-dependent visuals from those stored values, so Set must come first.
 * A click drops the mouse cursor buffer's resource into the slot or, in hotbar edit mode, swaps
 * with the buffer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToolbarSlotUI : MouseInteraction
{
    [SerializeField] private Image resourceImage;
    [SerializeField] private Image[] toGrayscaleImages;
    [SerializeField] private Material grayscaleMat;
    [SerializeField] private CanvasGroup quantityGroup;
    [SerializeField] private TextMeshProUGUI resourceQuantity;

    [SerializeField] private CanvasGroup selectedCanvasGroup;
    [SerializeField] private CanvasGroup iconCanvasGroup;
    [SerializeField] private CanvasGroup indexCanvasGroup;
    [SerializeField] private TextMeshProUGUI toolbarIndex;
    [SerializeField] private CanvasGroup arrowCanvasGroup;
    
    [SerializeField] private GameObject countShadow;

    [Space(10), SerializeField] private bool hideIndex = true;

    /// <summary>
    /// Chooses which toolbar, selected or secondary, the clear button and clicks act on.
    /// </summary>
    private bool primaryToolbar = true;
    /// <summary>
    /// -1 until Set has been called.
    /// </summary>
    private int slotIndex = -1;
    private ResourceInfo _setResource;
    public ResourceInfo setResource => _setResource;
    /// <summary>
    /// -1 passed to Set means use the first available variation.
    /// </summary>
    private int _setVariationIndex;

    [Header("Mouse and Keyboard")]
    [SerializeField] private GameObject mouseUI;
    [SerializeField] private Button clearShortcutButton;

    public void SetHotbarMouseMode(bool useMouse)
    {
        if (useMouse)
        {
            mouseUI.gameObject.SetActive(true);
            clearShortcutButton.gameObject.SetActive(true);
        }
        else
        {
            mouseUI.gameObject.SetActive(false);
            clearShortcutButton.gameObject.SetActive(false);
        }
    }

    public void OnPressClearButton()
    {
        // Passing null empties this slot on its toolbar.
        Player.instance.toolbar.SetToolbarKey(slotIndex, 
            primaryToolbar ? Player.instance.toolbar.selectedToolbar : Player.instance.toolbar.secondaryToolbar, 
            null);
    }

    public void Highlight(bool showArrow = false)
    {
        selectedCanvasGroup.alpha = 1f;
        WELVEREL_Utils.ToggleAlpha(arrowCanvasGroup, showArrow);
    }

    public void Unhighlight(bool showArrow = false)
    {
        selectedCanvasGroup.alpha = 0f;
        WELVEREL_Utils.ToggleAlpha(arrowCanvasGroup, showArrow);
    }

    public void OnClickSlot(int toolbarNum)
    {
        // If already have cursor buffer active, then put it down in this slot
        if (!MouseCursorBuffer.instance.uiStack.isEmpty)
        {
            // The buffered resource is written into the slot, and then the buffer is cancelled.
            ResourceInfo i = MouseCursorBuffer.instance.uiStack.info;
            Player.instance.toolbar.SetToolbarKey(slotIndex, toolbarNum, i);
            MouseCursorBuffer.instance.TryCancel();
        }
        // Otherwise switch out the resource for the one in the slot
        else if (Player.instance.toolbar.hotbarEditMode)
        {
            // The resource SwapBuffer returns for the slot's current resource becomes the slot's
            // new content.
            ResourceInfo i = Player.instance.toolbar.SwapBuffer(setResource, slotIndex, toolbarNum);
            Player.instance.toolbar.SetToolbarKey(slotIndex, toolbarNum, i);
        }
    }

    public void Set(ResourceInfo resourceInfo, int index, bool primary = true, int variationIndex = -1)
    {
        _setResource = resourceInfo;
        _setVariationIndex = variationIndex;
        primaryToolbar = primary;
        slotIndex = index;
        
        // The toolbar number is captured now, so the click callback keeps targeting it until Set
        // runs again.
        int toolbar = primary ? Player.instance.toolbar.selectedToolbar : Player.instance.toolbar.secondaryToolbar;

        if (resourceInfo != null)
        {
            Sprite setSprite = resourceInfo.sprite;

            // Variation icon
            BuilderInfo bInfo = resourceInfo as BuilderInfo;
            if (bInfo != null && bInfo.hasVariations)
            {
                if (variationIndex == -1)
                {
                    // Asks the tech tree for the first unlocked variation.
                    variationIndex = TechTreeState.instance.GetFirstAvailableVariationIndex(bInfo);
                    _setVariationIndex = variationIndex;
                }

                if (variationIndex == -1)
                {
                    Debug.LogWarning($"ToolbarSlotUI: No unlocked variant found for: \"{bInfo.displayName}\"! If you're using Cheats this might be okay, otherwise it sounds like a bug.", bInfo);
                    // If none is unlocked, falls back to variation 0.
                    _setVariationIndex = variationIndex = 0;
                }
                // Only the local index is reset here. _setVariationIndex keeps the requested
                // value, which Refresh later checks with IsVariantAvailable.
                if (variationIndex >= bInfo.variationData.Length)
                {
                    Debug.LogWarning($"{(primary ? "Primary" : "Secondary")} Toolbar Slot Index {slotIndex} attempt to set Variation Index {variationIndex} for {bInfo.rawName} but it exceeds variation data length {bInfo.variationData.Length}.");
                    variationIndex = 0;
                }
                // After the resets this fails only when variationData is empty, and then the base
                // sprite stays.
                if (variationIndex < bInfo.variationData.Length)
                {
                    setSprite = bInfo.variationData[variationIndex].icon;
                }
            }

            resourceImage.sprite = setSprite;
            resourceImage.enabled = true;

            // Hover reports the resource, exit clears it, and a click goes to OnClickSlot with the
            // captured toolbar.
            SetCallbacks(
                () => Player.instance.toolbar.SetHoveredResource(setResource),
                () => Player.instance.toolbar.SetHoveredResource(null),
                () => OnClickSlot(toolbar)
            );

            Refresh();
        }
        else
        {
            resourceImage.enabled = false;
            resourceQuantity.text = "";
            quantityGroup.alpha = 0f;
            countShadow.SetActive(false);

            foreach (Image i in toGrayscaleImages)
            {
                i.material = null;
            }

            // Empty slots still take clicks so a buffered item can be dropped in.
            SetCallbacks(
                () => { },
                () => { },
                () => OnClickSlot(toolbar)
            );
        }

        indexCanvasGroup.alpha = hideIndex ? 0f : 1f;
        // Indices 0–8 show "1"–"9", and any index of 9 or more shows "0".
        toolbarIndex.text = (index < 9 ? index + 1 : 0).ToString();
    }

    public void Refresh()
    {
        if (setResource != null)
        {
            // Only buildable items and consumable equipment have a stock count. The cast relies on
            // equippable resources being EquippableResourceInfo.
            if (setResource.buildable || (setResource.equippable && ((EquippableResourceInfo)setResource).consumable))
            {
                Sprite setSprite = setResource.sprite;

                // Variation icon
                BuilderInfo bInfo = setResource as BuilderInfo;
                // The variation icon is used only if the tech tree reports that variant available;
                // otherwise the base sprite shows.
                if (bInfo != null && bInfo.IsVariantAvailable(_setVariationIndex))
                {
                    setSprite = bInfo.variationData[_setVariationIndex].icon;
                }

                resourceImage.sprite = setSprite;

                // The infinite-crafting cheat always shows 99.
                int count = Player.instance.cheats.infiniteCrafting ? 99 : Player.instance.inventory.GetResourceCount(setResource.uniqueId);

                if (count > 0)
                {
                    resourceQuantity.text = string.Format("{0}", count);
                    countShadow.SetActive(true);
                    quantityGroup.alpha = 1f;

                    // Icon hover handling 
                    iconCanvasGroup.alpha = 1f;

                    foreach (Image i in toGrayscaleImages)
                    {
                        i.material = null;
                    }
                }
                else
                {
                    // Out of stock: "0" stays visible and every listed image is drawn with the
                    // grayscale material.
                    resourceQuantity.text = "0";
                    countShadow.SetActive(false);
                    iconCanvasGroup.alpha = 1f;
                    quantityGroup.alpha = 1f;

                    foreach (Image i in toGrayscaleImages)
                    {
                        i.material = grayscaleMat;
                    }
                }
            }
            else
            {
                // Other resources show no count and normal colours.
                resourceQuantity.text = "";
                iconCanvasGroup.alpha = 1f;
                countShadow.SetActive(false);
                quantityGroup.alpha = 0f;

                foreach (Image i in toGrayscaleImages)
                {
                    i.material = null;
                }
            }
        }
        else
        {
            // An empty slot clears the count and restores normal materials.
            resourceQuantity.text = "";
            iconCanvasGroup.alpha = 1f;
            countShadow.SetActive(false);
            quantityGroup.alpha = 0f;

            foreach (Image i in toGrayscaleImages)
            {
                i.material = null;
            }
        }
    }
}
