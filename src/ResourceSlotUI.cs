/*
 * A general slot that can show a resource stack, a single resource, a recipe's first output or an
 * upgrade. It has count text, valid and red-out masks, hover and selection images, and pips that
 * count a recipe's ingredients. The id and recipe overloads pass through to the resource overload,
 * and a negative id or a recipe with no outputs falls back to Clear. resourceStack and recipeData
 * hold what the slot currently shows, for callers to read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ResourceSlotUI : MouseInteraction
{
    /// <summary>
    /// Starts as an empty stack and goes back to one on Clear.
    /// </summary>
    public ResourceStack resourceStack = ResourceStack.CreateEmptyStack();
    public SchematicsRecipeData recipeData = null;

    [SerializeField]
    private Image fullHighlightImg;
    [Space(10)]
    [SerializeField]
    private List<Image> resourceIcons;
    [Space(10)]
    [SerializeField]
    private CanvasGroup reddedOutMassk;
    [SerializeField]
    private CanvasGroup regularMask;
    [Space(10)]
    [SerializeField]
    private Image hoverImage;
    [SerializeField]
    private TextMeshProUGUI resourceCountText;
    [Header("Number of Ingredient Pips")]
    [SerializeField]
    private CanvasGroup pipsGroup;
    [SerializeField]
    private List<CanvasGroup> pips = new List<CanvasGroup>();
    [Space(10)]
    [SerializeField]
    private RectTransform _rect;
    public RectTransform rect { get { return _rect; } }

    /// <summary>
    /// Hover and selection use separate images, so a slot can be hovered and selected at the same
    /// time; each is skipped when its image is unassigned.
    /// </summary>
    public void Highlight()
    {
        if (hoverImage != null)
        {
            hoverImage.gameObject.SetActive(true);
        }
    }

    public void Unhighlight()
    {
        if (hoverImage != null)
        {
            hoverImage.gameObject.SetActive(false);
        }
    }

    public void SetHighlighted(bool selected)
    {
        if (selected)
        {
            Highlight();
        }
        else
        {
            Unhighlight();
        }
    }

    public void SetSelected(bool selected)
    {
        if (selected)
        {
            Select();
        }
        else
        {
            Deselect();
        }
    }

    public void Select()
    {
        if (fullHighlightImg != null)
        {
            fullHighlightImg.gameObject.SetActive(true);
        }
    }

    public void Deselect()
    {
        if (fullHighlightImg != null)
        {
            fullHighlightImg.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Changes only the icons' alpha; masks, text and pips keep their own.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        foreach (Image image in resourceIcons)
        {
            Color spriteColor = image.color;
            spriteColor.a = alpha;
            image.color = spriteColor;
        }
    }

    /// <summary>
    /// Reads stack.info for the sprite, so the stack must carry resource info, and it shows
    /// stack.count as text.
    /// </summary>
    public void Set(in ResourceStack stack, bool valid = true, int numIngredients = 0)
    {
        resourceStack = stack;

        foreach (Image iconImage in resourceIcons)
        {
            iconImage.sprite = stack.info.sprite;
            iconImage.enabled = true;
        }

        if (resourceCountText != null)
        {
            resourceCountText.text = stack.count.ToString();
        }

        if (reddedOutMassk != null)
        {
            // A valid slot shows the regular mask and hides the red one, and an invalid slot swaps
            // them; reddedOutMassk is optional, but regularMask must be assigned.
            reddedOutMassk.alpha = valid ? 0 : 1;
        }
        regularMask.alpha = valid ? 1 : 0;

        if (pipsGroup != null)
        {
            // Pips show only when there are ingredients, and pip i is lit when i < numIngredients;
            // 3 ingredients with 5 pips lights pips 0 to 2, and counts above the pip list are
            // capped by its length.
            WELVEREL_Utils.ToggleAlpha(pipsGroup, (numIngredients > 0));

            //Loop pips
            for (int i = 0; i < pips.Count; i++)
            {
                WELVEREL_Utils.ToggleAlpha(pips[i], (i < numIngredients));
            }
        }
    }

    public void Set(ResourceInfo info, bool valid = true, int numIngredients = 0)
    {
        // Wraps the resource in a stack of 1 keyed by its unique id and reads the sprite back from
        // that stack; the count text stays empty because a lone resource has no count.
        resourceStack = ResourceStack.CreateSimpleStack(info.uniqueId, 1);

        var stack = resourceStack;

        foreach (Image iconImage in resourceIcons)
        {
            iconImage.sprite = stack.info.sprite;
            iconImage.enabled = true;
        }

        if (resourceCountText != null)
        {
            resourceCountText.text = string.Empty;
        }

        if (reddedOutMassk != null)
        {
            reddedOutMassk.alpha = valid ? 0 : 1;
        }
        regularMask.alpha = valid ? 1 : 0;

        if (pipsGroup != null)
        {
            WELVEREL_Utils.ToggleAlpha(pipsGroup, (numIngredients > 0));

            //Loop pips
            for (int i = 0; i < pips.Count; i++)
            {
                WELVEREL_Utils.ToggleAlpha(pips[i], (i < numIngredients));
            }
        }
    }

    public void Set(int resId, bool valid = true, int numIngredients = 0)
    {
        // A negative id means no resource and clears the slot.
        if (resId < 0)
        {
            Clear();
            return;
        }

        Set(SaveState.GetResInfoFromId(resId), valid, numIngredients);
    }

    public void Set(SchematicsRecipeData recipe, bool valid = true)
    {
        // Stored before the empty check, but Clear then sets it back to null, so an empty recipe
        // leaves recipeData null.
        recipeData = recipe;

        if (recipe == null || recipe.outputTypes.Length == 0)
        {
            Clear();
            return;
        }

        // Shows only the first output, with the number of ingredient types as the pip count.
        Set(recipe.outputTypes[0], valid, recipe.ingTypes.Length);
    }

    /// <summary>
    /// Upgrades never show red or pips, and resourceStack and recipeData keep their previous
    /// values.
    /// </summary>
    public void Set(UpgradeInfo upgrade)
    {
        foreach (Image iconImage in resourceIcons)
        {
            iconImage.sprite = upgrade.sprite;
            iconImage.enabled = true;
        }

        if (resourceCountText != null)
        {
            resourceCountText.text = string.Empty;
        }

        if (reddedOutMassk != null)
        {
            reddedOutMassk.alpha = 0;
        }

        regularMask.alpha = 1;

        if (pipsGroup != null)
        {
            pipsGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Disables the icon images as well as clearing their sprites, so an empty slot draws no icon.
    /// </summary>
    public void Clear()
    {
        foreach (Image iconImage in resourceIcons)
        {
            iconImage.sprite = null;
            iconImage.enabled = false;
        }

        if (resourceCountText != null)
        {
            resourceCountText.text = "";
        }

        resourceStack = ResourceStack.CreateEmptyStack();
        recipeData = null;

        if (pipsGroup != null)
        {
            pipsGroup.alpha = 0;
        }
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
