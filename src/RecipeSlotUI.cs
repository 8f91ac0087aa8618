/*
 * Shows one recipe cell on a crafting page. Set binds the cell to a recipe and its output resource
 * with a quantity and a craftable flag, and picks which masks show; Clear unbinds it. Each frame,
 * Update asks the player's crafting state whether the resource is a new recipe, pulses a glow for
 * it, and bounces a marker. MakeCallbacks routes hover and clicks to the owning RecipePageUI,
 * which takes hover coordinates and craft requests; it must run before any mouse event, or the
 * page reference is null. ShowSelection flashes an indicator in a coroutine that StopAnims can
 * cancel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecipeSlotUI : MouseInteraction
{
    /// <summary>
    /// Seconds that ShowSelection holds the indicator at full alpha before it starts to fade.
    /// </summary>
    [SerializeField]
    private float selectionDuration = 0.4f;
    [SerializeField]
    private float fadeOutTime = 0.1f;

    [System.NonSerialized]
    public SchematicsRecipeData recipeData;
    private ResourceInfo _resourceType;
    public ResourceInfo resourceType { get { return _resourceType; } }

    [SerializeField]
    private CanvasGroup coloredMask;
    [SerializeField]
    private CanvasGroup grayedOutMask;
    [SerializeField]
    private CanvasGroup redMask;
    [SerializeField]
    private CanvasGroup undiscoveredGroup;
    [SerializeField]
    private CanvasGroup undiscoveredGlow;
    [SerializeField]
    private RectTransform bouncingUndiscovered;
    [SerializeField]
    private AnimationCurve bounceCurve;
    [SerializeField]
    private List<Image> resourceIcons;
    [SerializeField]
    private List<CanvasGroup> selectedMasks;
    [SerializeField]
    private List<TextMeshProUGUI> resourceCountTexts;
    [SerializeField]
    private RectTransform _rect;
    public RectTransform rect { get { return _rect; } }
    [Space(10)]
    [SerializeField]
    private CanvasGroup selectedIndication;
    [SerializeField]
    private AnimationCurve fadeCurve;

    /// <summary>
    /// Handle of the running SelectedAnim, or null, kept so that a new flash or a rebind can stop
    /// the old one first.
    /// </summary>
    private Coroutine _curAnim;

    private RecipePageUI _recipePageUI;

    private float initialXPos;

    protected void Start()
    {
        if (bouncingUndiscovered != null)
        {
            // Stores the marker's starting anchored y, and Update adds the bounce offset to this
            // base each frame, so the motion does not build on itself.
            initialXPos = bouncingUndiscovered.anchoredPosition.y;
        }

        // Hidden at start, so the indicator only appears after ShowSelection.
        selectedIndication.alpha = 0;
    }

    protected void Update()
    {
        // Waits for a player because the new-recipe checks read the player's crafting state.
        if (Player.instance == null)
        {
            return;
        }

        if (resourceType != null)
        {
            if (undiscoveredGroup != null)
            {
                WELVEREL_Utils.ToggleAlpha(undiscoveredGroup, Player.instance.crafting.IsNewRecipe(resourceType));
            }
            if (undiscoveredGlow != null)
            {
                // PingPong(t × 0.6, 0.35) runs from 0 up to 0.35 and back down, so the glow alpha
                // swings between 0 and 0.35 with a full cycle of 0.7 / 0.6 ≈ 1.17 seconds.
                undiscoveredGlow.alpha = Player.instance.crafting.IsNewRecipe(resourceType) ? Mathf.PingPong(Time.time * 0.6f, 0.35f) : 0;
            }
            if (bouncingUndiscovered != null)
            {
                // Dividing the same ping-pong by 0.35 gives 0 to 1, which bounceCurve maps and
                // multiplies by 15; a curve peak of 1 therefore lifts the marker 15 units above
                // its base y.
                bouncingUndiscovered.anchoredPosition = new Vector2(bouncingUndiscovered.anchoredPosition.x, initialXPos + (bounceCurve.Evaluate(Mathf.PingPong(Time.time * 0.6f, 0.35f) / 0.35f) * 15));
            }
        }
        else
        {
            // With no resource bound, both new-recipe visuals are hidden, and the marker stays
            // where it last was.
            if (undiscoveredGroup != null)
            {
                WELVEREL_Utils.ToggleAlpha(undiscoveredGroup, false);
            }
            if (undiscoveredGlow != null)
            {
                WELVEREL_Utils.ToggleAlpha(undiscoveredGlow, false);
            }
        }
    }

    public void SetSelected(bool selected)
    {
        foreach (CanvasGroup mask in selectedMasks)
        {
            WELVEREL_Utils.ToggleAlpha(mask, selected);
        }

        // Only a selection of a bound slot reports the recipe as seen; deselecting reports
        // nothing.
        if (resourceType != null && selected)
        {
            Player.instance.crafting.MarkCraftingRecipeAsSeen(resourceType);
        }
    }

    public void MakeCallbacks(RecipePageUI recipePageUI)
    {
        _recipePageUI = recipePageUI;

        // The four lambdas are given in the order hover enter, hover exit, left click, right
        // click, and the last two callback slots are left unset.
        SetCallbacks(
            () => { HandleMouseOver(true); },
            () => { HandleMouseOver(false); },
            () => { HandleClick(true); },
            () => { HandleClick(false); },
            null,
            null
        );
    }

    public void HandleMouseOver(bool isEntering)
    {
        // Entering an empty slot does nothing, but leaving always clears the page's hover flag,
        // even if the slot was emptied while the pointer was over it.
        if (isEntering && resourceType != null)
        {
            _recipePageUI.hasMouseOver = true;
            _recipePageUI.TrySetCoordsByRes(resourceType);
        }
        else if (!isEntering)
        {
            _recipePageUI.hasMouseOver = false;
        }
    }

    public void HandleClick(bool leftClick)
    {
        if (resourceType == null) return;

        // A right click asks for 5, and a left click asks for 1, or 10000 while the craft-all
        // input is held; the page decides how many are actually made.
        int amount = 1;
        if (!leftClick)
        {
            amount = 5;
        }
        else if (InputHandler.instance.CraftAll)
        {
            amount = 10000;
        }

        _recipePageUI.TryCraftResource(resourceType, amount);
    }

    public void Set(SchematicsRecipeData recipe, ResourceInfo info, int quantity, bool craftableIn = true)
    {
        // Binding a different resource cancels a running flash so it doesn't play over the new
        // content; setting the same resource again lets the flash continue.
        if (_resourceType != info)
        {
            StopAnims();
            WELVEREL_Utils.ToggleAlpha(selectedIndication, false);
        }

        _resourceType = info;
        recipeData = recipe;

        if (info != null)
        {
            // Quantity above 0 with craftableIn shows the colored mask, not craftable shows red,
            // and a quantity of exactly 0 shows gray; for example, quantity 0 with craftableIn
            // false shows both red and gray.
            WELVEREL_Utils.ToggleAlpha(coloredMask, (quantity > 0 && craftableIn));
            WELVEREL_Utils.ToggleAlpha(redMask, !craftableIn);
            WELVEREL_Utils.ToggleAlpha(grayedOutMask, quantity == 0);

            foreach (Image icon in resourceIcons)
            {
                // The sprite is assigned only when it differs, so setting the same resource again
                // leaves the image untouched.
                if (icon.sprite != info.sprite)
                {
                    icon.sprite = info.sprite;
                }
            }

            foreach (TextMeshProUGUI resourceCountText in resourceCountTexts)
            {
                WELVEREL_Utils.SetTextIfChanged(resourceCountText, "x" + quantity);
            }
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(coloredMask, false);
            WELVEREL_Utils.ToggleAlpha(grayedOutMask, false);
            WELVEREL_Utils.ToggleAlpha(redMask, false);
            WELVEREL_Utils.ToggleAlpha(undiscoveredGlow, false);
            WELVEREL_Utils.ToggleAlpha(undiscoveredGroup, false);
        }

    }

    /// <summary>
    /// Unlike Set(null), this also blanks the icons and count text, cancels the flash and
    /// deselects; the resource is nulled first, so the deselect marks nothing as seen.
    /// </summary>
    public void Clear()
    {
        foreach (Image icon in resourceIcons)
        {
            icon.sprite = null;
        }

        WELVEREL_Utils.ToggleAlpha(coloredMask, false);
        WELVEREL_Utils.ToggleAlpha(grayedOutMask, false);
        WELVEREL_Utils.ToggleAlpha(redMask, false);
        WELVEREL_Utils.ToggleAlpha(undiscoveredGlow, false);
        WELVEREL_Utils.ToggleAlpha(undiscoveredGroup, false);

        foreach (TextMeshProUGUI resourceCountText in resourceCountTexts)
        {
            WELVEREL_Utils.SetTextIfChanged(resourceCountText, string.Empty);
        }

        _resourceType = null;
        recipeData = null;

        StopAnims();
        SetSelected(false);
    }

    public void ShowSelection()
    {
        StopAnims();
        _curAnim = StartCoroutine(SelectedAnim());
    }


    /// <summary>
    /// Cancels the flash and hides the indicator at once, without letting it finish fading.
    /// </summary>
    private void StopAnims()
    {
        if (_curAnim != null)
        {
            StopCoroutine(_curAnim);
            _curAnim = null;
        }

        WELVEREL_Utils.ToggleAlpha(selectedIndication, false);
    }

    private IEnumerator SelectedAnim()
    {
        // Holds full alpha for selectionDuration, then fades over fadeOutTime.
        selectedIndication.alpha = 1;

        yield return new WaitForSeconds(selectionDuration);

        float startTime = Time.time;
        while ((Time.time - startTime) <= fadeOutTime)
        {
            // Elapsed time divided by fadeOutTime gives 0 to 1, which is shaped by fadeCurve and
            // mapped to alpha 1 to 0; with a 0.1 s fade and 0.05 s elapsed, the curve is sampled
            // at 0.5.
            selectedIndication.alpha = Mathf.Lerp(1, 0, fadeCurve.Evaluate((Time.time - startTime) / fadeOutTime));
            yield return null;
        }

        // The last loop frame can end above zero, so the alpha is forced to 0 and the handle is
        // cleared.
        _curAnim = null;
        selectedIndication.alpha = 0;
    }
}
