/*
 * A recipe cell in a shortcut menu. It shows a resource icon, a colored or gray mask chosen by the
 * resource's buildable flag, selection and highlight overlays, and an optional one-based toolbar
 * number. Set binds a resource and then always reapplies the shortcut index; Clear unbinds it and
 * resets every overlay. Selecting a bound cell reports the recipe as seen to the player's crafting
 * state. Alphas are written directly, and the class handles no mouse input of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecipeSlotUI_ShortcutMenu : MonoBehaviour
{
    private ResourceInfo _resourceType;
    public ResourceInfo resourceType { get { return _resourceType; } }

    [SerializeField]
    private CanvasGroup coloredMask;
    [SerializeField]
    private CanvasGroup grayedOutMask;
    [SerializeField]
    private List<Image> resourceIcons;
    [SerializeField]
    private List<CanvasGroup> selectedMasks;
    [SerializeField]
    private CanvasGroup highlightedMask;
    [SerializeField]
    private List<CanvasGroup> toolbarIndexMasks;

    [SerializeField]
    private List<TextMeshProUGUI> toolbarIndexTexts;

    [SerializeField]
    private RectTransform _rect;
    public RectTransform rect { get { return _rect; } }

    public void SetSelected(bool selected, bool highlighted = false)
    {
        foreach (CanvasGroup mask in selectedMasks)
        {
            mask.alpha = selected ? 1 : 0;
        }

        if (resourceType != null && selected)
        {
            Player.instance.crafting.MarkCraftingRecipeAsSeen(resourceType);
        }

        // Highlight is separate from selection, and calling this without the second argument turns
        // the highlight off.
        highlightedMask.alpha = highlighted ? 1 : 0;
    }

    /// <summary>
    /// Any negative index hides the number masks and empties the text; index 0 shows "1", so the
    /// label is one-based.
    /// </summary>
    public void SetAsShortcut(int index = -1)
    {
        foreach (CanvasGroup mask in toolbarIndexMasks)
        {
            mask.alpha = index >= 0 ? 1 : 0;
        }

        foreach (TextMeshProUGUI indexText in toolbarIndexTexts)
        {
            indexText.text = index < 0 ? "" : (index + 1).ToString();
        }
    }

    /// <summary>
    /// Each call reapplies the shortcut index, so leaving it out removes a number set earlier.
    /// </summary>
    public void Set(ResourceInfo info, int shortcutIndex = -1)
    {

        _resourceType = info;

        if (info != null)
        {
            coloredMask.alpha = info.buildable ? 1 : 0;
            grayedOutMask.alpha = info.buildable ? 0 : 1;

            foreach (Image icon in resourceIcons)
            {
                icon.sprite = info.sprite;
            }
        }
        else
        {
            // With a null resource only the masks are reset, and the icons keep their last sprite;
            // Clear is what removes the sprites.
            coloredMask.alpha = 0;
            grayedOutMask.alpha = 0;
        }

        SetAsShortcut(shortcutIndex);
    }

    public void Clear()
    {
        foreach (Image icon in resourceIcons)
        {
            icon.sprite = null;
        }

        coloredMask.alpha = 0;
        grayedOutMask.alpha = 0;

        _resourceType = null;

        SetSelected(false);
        // Called with no argument, which hides the toolbar number.
        SetAsShortcut();
    }
}
