/*
 * Drives the label beside the build cursor: the selected buildable's name with its owned count,
 * the number needed when several units are placed, its variant, an error line and the eyedropper
 * recipe panel. Set does the main work from a ResourceInfo, and Refresh re-runs it with the last
 * one stored in setInfo. Update runs every frame to time the out-of-stock warning, redraw the
 * eyedropper panel and play the name shake started by StartRecipeNameShakeAnim. Set and Update
 * share lastSetCraftMoreMessage and craftMoreMsgTimer to decide how long the warning stays up.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConstructableCursorUI : MonoBehaviour
{
    /// <summary>
    /// Shown ahead of the eyedropped recipe name, picked by whether the held eyedrop is a
    /// schematic.
    /// </summary>
    private const string RECIPE_LABEL_SCHEMATIC = "Schematic:";
    private const string RECIPE_LABEL_FILTER    = "Filter:";

    [SerializeField] private TextMeshProUGUI    recipeName;
    [SerializeField] private TextMeshProUGUI    variantName;
    [SerializeField] private CanvasGroup        recipeNameCG;
    [SerializeField] private Color              cannotBuildColor;

    [SerializeField] private CanvasGroup        errorMessageGroup;
    [SerializeField] private TextMeshProUGUI    errorMessage;

    [Header("Eyedropper")]

    [Tooltip("Will get activated when pasting either a machine with a recipe, or just a recipe")]
    [SerializeField] private GameObject         eyedropRecipeContainer;
    [Tooltip("Will get activated when pasting anything")]
    [SerializeField] private GameObject         eyedropActiveLabel;
    [Tooltip("Will get set to the recipe name when eyedropping - either pasting a machine with a recipe, or just a recipe")]
    [SerializeField] private TextMeshProUGUI    eyeDropRecipeName;
    [Tooltip("Will get set to either Schematic or Filter depending on what's being copied")]
    [SerializeField] private TextMeshProUGUI    eyeDropRecipeLabel;
    [Tooltip("Will get set to the icon of the eyedropped recipe")]
    [SerializeField] private Image              eyeDropRecipeOutput;
    [Tooltip("Will get set to the icons of the eyedropped recipe inputs, if applicable.\nWill get hidden if no input is available.")]
    [SerializeField] private Image[]            eyeDropRecipeInputs;
    [Tooltip("Game objects to hide while the eye dropping recipe paste is active")]
    [SerializeField] private GameObject[]       eyeDropRecipeHideGameObjects = new GameObject[0];

    [Header("Warning Messages")]
    [SerializeField] protected string invalidPlacementMessage       = "Invalid Placement";
    [SerializeField] protected string insufficientResourcesMessage  = "Insufficient Resources";
    [SerializeField] protected string playerObstructingMessage      = "PERSONNEL BLOCKING CONSTRUCTION";
    [SerializeField] protected string otherPlayerObstructingMessage = "PERSONNEL BLOCKING CONSTRUCTION";

    [Header("Recipe Name Shake Anim")]
    [SerializeField] private float recipeNameShakeDuration;
    [SerializeField] private AnimationCurve recipeNameShakeCurve;

    /// <summary>
    /// Read from the label in Start so that colour changes and the shake can return to the original
    /// look.
    /// </summary>
    private Color   defaultColor;
    private Vector4 originalRecipeNameMargin;
    private float   recipeNameShakeStartTime;
    private bool    animatingRecipeName;

    private ResourceInfo setInfo;

    /// <summary>
    /// Unique id of the resource the out-of-stock warning is tracking, or -1 when none is.
    /// craftMoreMsgTimer counts down the seconds the warning stays visible and is -1 when hidden.
    /// </summary>
    private int lastSetCraftMoreMessage = -1;
    private float craftMoreMsgTimer = -1.0f;
    private const float CRAFT_MORE_MSG_DISPLAY_TIME = 5.0f;

    private void Start()
    {
        originalRecipeNameMargin = recipeName.margin;
        defaultColor             = recipeName.color;

        eyedropRecipeContainer.SetActive(false);
        eyedropActiveLabel.SetActive(false);
    }

    bool craftWasVisible;
    private void Update()
    {
        if (FlowManager.isTransitioning) { return; }

        // While a warning is tracked, pressing Use restarts the five-second timer and, if the
        // warning had timed out, redraws it through Refresh(true). Otherwise a visible warning
        // counts down and hides at zero.
        if (lastSetCraftMoreMessage >= 0) {
            craftWasVisible = craftMoreMsgTimer > 0;
            if (InputHandler.instance.UsePressed) {
                craftMoreMsgTimer = CRAFT_MORE_MSG_DISPLAY_TIME;
                if (!craftWasVisible) { Refresh(true); }
            } else if (craftWasVisible) {
                craftMoreMsgTimer -= Time.deltaTime;
                if (craftMoreMsgTimer <= 0.0f) {
                    HideCraftMoreWarning();
                }
            }
        } else {
            craftWasVisible = false;
        }

        SetEyeDropperUI();
        AnimateRecipeNameShake();
    }

    public void Set(ResourceInfo info, bool isRefresh = false)
    {
        setInfo = info;
        bool isEyeDropperInRecipeMode = Player.instance.builder.IsEyeDropperInRecipeMode;
        int numHideGameObjects = eyeDropRecipeHideGameObjects.Length;

        // These objects hide in eyedropper recipe mode. This runs before the early return, so it
        // applies even when the name is hidden.
        for (int i = 0; i < numHideGameObjects; i++) {
            eyeDropRecipeHideGameObjects[i].SetActive(!isEyeDropperInRecipeMode);
        }

        // The name and error line hide when there is no info or an unbuildable one, when the
        // toolbar is hidden while not eyedropping, or in deconstruction mode.
        if (info == null || !info.buildable ||
            (Player.instance.toolbar.IsToolbarHidden && !Player.instance.builder.IsEyeDropping) ||
             Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
        {
            recipeNameCG.alpha = 0;
            WELVEREL_Utils.ToggleAlpha(errorMessageGroup, false);

            return;
        }

        recipeNameCG.alpha = 1;

        // The unit count matters only when this info is the one the active builder is placing,
        // with a minimum of 1. Placing 4 units with 10 owned shows "Name x4 (10)", since {2} is
        // the needed count and {1} the owned count.
        int   numNeeded = 1;
        ProceduralBuilder builder = Player.instance.builder.CurrentBuilder;
        string builderRecipeName = info.displayName;

        if (builder != null && Player.instance.builder.CurrentBuilderInfo == info) {
            numNeeded = Mathf.Max(builder.currentNumUnits, 1);
        }

        // The infinite-crafting cheat reports 99 owned regardless of the inventory.
        int resCount = Player.instance.cheats.infiniteCrafting
                        ? 99
                        : Player.instance.inventory.GetResourceCount(info.uniqueId);
        if (numNeeded == 1) {
            WELVEREL_Utils.SetLocFormatString(recipeName, "{0} ({1})", LocsUtility.TranslateString(builderRecipeName), resCount);
        } else {
            WELVEREL_Utils.SetLocFormatString(recipeName, "{0} x{2} ({1})", LocsUtility.TranslateString(builderRecipeName), resCount, numNeeded);
        }

        // The name turns cannotBuildColor whenever owned is below needed, for example 3 owned for
        // 4 units.
        recipeName.color = resCount >= numNeeded ? defaultColor : cannotBuildColor;

        if (Player.instance.builder.CurrentBuilderInfo != null &&
            Player.instance.builder.CurrentBuilderInfo.hasVariations)
        {
            // Reads builder.currentVariationIndex, so this path relies on CurrentBuilder being set
            // whenever CurrentBuilderInfo has variations.
            string variantNameString = Player.instance.builder.CurrentBuilderInfo.variationData[builder.currentVariationIndex].name;
            WELVEREL_Utils.SetLocFormatString(variantName, variantNameString);

            variantName.gameObject.SetActive(true);
        } else {
            variantName.gameObject.SetActive(false);
        }

        // if we don't have enough of the material, show a warning
        if (Player.instance.builder.CurrentBuilderInfo != null && resCount < 1) {
            // A fresh Set, or one for a different resource than the tracked one, restarts the
            // five-second timer, while a passive refresh for the same resource keeps counting.
            // Once the timer is not above zero, including -1, the warning hides and Set returns
            // early.
            if (!isRefresh || lastSetCraftMoreMessage != info.uniqueId) {
                lastSetCraftMoreMessage = info.uniqueId;
                craftMoreMsgTimer = CRAFT_MORE_MSG_DISPLAY_TIME;
            }
            if (!(craftMoreMsgTimer > 0.0f)) {
                HideCraftMoreWarning();
                return;
            }
            WELVEREL_Utils.SetLocFormatString(errorMessage, insufficientResourcesMessage);
            WELVEREL_Utils.ToggleAlpha(errorMessageGroup, true);
        } else if (info is EquippableResourceInfo && ((EquippableResourceInfo)info).consumable &&
                   !Player.instance.inventory.HasAnyOfResource(((EquippableResourceInfo)info).uniqueId)) {
            if (!isRefresh || lastSetCraftMoreMessage != info.uniqueId) {
                lastSetCraftMoreMessage = info.uniqueId;
                craftMoreMsgTimer = CRAFT_MORE_MSG_DISPLAY_TIME;
            }
            if (!(craftMoreMsgTimer > 0.0f)) {
                HideCraftMoreWarning();
                return;
            }
        } else {
            // Having stock clears the tracked warning, so a later shortage starts a new timer.
            lastSetCraftMoreMessage = -1;
            craftMoreMsgTimer = -1.0f;
            // Placement counts as invalid only while something is being built and its hologram is
            // missing or not a valid build. A shortage takes priority over it in the message.
            bool invalidPlacement = Player.instance.builder.CurrentBuilderInfo != null && (Player.instance.builder.CurrentBuildableHologram == null || !Player.instance.builder.CurrentBuildableHologram.isValidBuild);
            bool insufficient     = resCount < numNeeded;

            if (invalidPlacement || insufficient) {
                if (insufficient) {
                    WELVEREL_Utils.SetLocFormatString(errorMessage, insufficientResourcesMessage);
                } else {
                    WELVEREL_Utils.SetLocFormatString(errorMessage, GetInvalidPlacementMessage());
                }

                WELVEREL_Utils.ToggleAlpha(errorMessageGroup, true);
            } else {
                errorMessage.text = "";
                WELVEREL_Utils.ToggleAlpha(errorMessageGroup, false);
            }
        }
    }

    /// <summary>
    /// Starts from the generic invalid message and switches to the player-blocking one when any
    /// grid coordinate of the current placement is in the set from GetAllPlayerVoxels.
    /// </summary>
    private string GetInvalidPlacementMessage()
    {
        string returnMessage = invalidPlacementMessage;
        StreamedHologramData hologram = Player.instance.builder.CurrentBuildableHologram;

        // Check for Player position collision
        HashSet<Vector3Int> playerVoxels = GridManager.instance.GetAllPlayerVoxels();
        if (hologram != null && !hologram.isValidBuild) {
            List<Vector3Int> coords = WELVEREL_Utils.GetAllCoords(Player.instance.builder.CurrentGridPlacementInfo);
            for (int i = 0; i < coords.Count; i++) {
                if (playerVoxels.Contains(coords[i])) {
                    returnMessage = playerObstructingMessage;
                    break;
                }
            }
        }

        return returnMessage;
    }

    private void HideCraftMoreWarning()
    {
        WELVEREL_Utils.ToggleAlpha(errorMessageGroup, false);
        craftMoreMsgTimer = -1.0f;
    }

    /// <summary>
    /// isActiveRefresh is passed inverted. Refresh(true) runs Set as a fresh call that restarts the
    /// warning timer, while the default is a passive refresh that keeps the timer running.
    /// </summary>
    public void Refresh(bool isActiveRefresh = false)
    {
        Set(setInfo, !isActiveRefresh);
    }

    public void StartRecipeNameShakeAnim()
    {
        animatingRecipeName       = true;
        recipeNameShakeStartTime  = Time.time;
    }

    private void AnimateRecipeNameShake()
    {
        if (animatingRecipeName) {
            // The curve's value at the elapsed fraction shifts the name's left margin, the first
            // Vector4 component. When the fraction reaches 1 the animation stops, and the margin
            // keeps the curve's end value.
            float percentThroughAnim = WELVEREL_Utils.TimeElapsed(recipeNameShakeStartTime, recipeNameShakeDuration);
            recipeName.margin        = originalRecipeNameMargin + new Vector4(recipeNameShakeCurve.Evaluate(percentThroughAnim), 0,0,0);

            if (percentThroughAnim >= 1.0f) {
                animatingRecipeName = false;
            }
        }
    }

    private void SetEyeDropperUI()
    {
        bool holdingEyedropperRecipe = Player.instance != null && Player.instance.builder.IsHoldingEyeDropRecipe;

        // The bracketed name comes from the recipe output, or from the first input when there is
        // no output, so an output-less eyedrop needs at least one input.
        if (holdingEyedropperRecipe) {
            PlayerBuilder.EyeDropContent eyedropContent = Player.instance.builder.CurrentEyeDropContent;
            ResourceInfo[]               sourceInput    = eyedropContent.RecipeInput;
            ResourceInfo                 sourceOutput   = eyedropContent.RecipeOutput;

            recipeNameCG.alpha = 1.0f;

            if (sourceOutput != null) {
                WELVEREL_Utils.SetTextIfChanged(eyeDropRecipeName, "[ " + LocsUtility.TranslateString(sourceOutput.displayName) + " ]");
                eyeDropRecipeOutput.sprite = sourceOutput.sprite;
            } else {
                WELVEREL_Utils.SetTextIfChanged(eyeDropRecipeName, "[ " + LocsUtility.TranslateString(sourceInput[0].displayName) + " ]");
            }
            eyeDropRecipeOutput.gameObject.SetActive(sourceOutput != null);

            // Each input icon shows only if the recipe has a non-null input at that index. With
            // two inputs and four icons, the last two are disabled.
            for (int i = 0; i < eyeDropRecipeInputs.Length; i++) {
                Image eyedropInput    = eyeDropRecipeInputs[i];
                bool  validSourceData = sourceInput != null && sourceInput.Length > i && sourceInput[i] != null;

                if (validSourceData) {
                    eyedropInput.sprite = sourceInput[i].sprite;
                }

                eyedropInput.enabled = validSourceData;
            }
        }

        if (holdingEyedropperRecipe) {
            WELVEREL_Utils.SetLocFormatString(eyeDropRecipeLabel, Player.instance.builder.IsHoldingEyedropperSchematic ? RECIPE_LABEL_SCHEMATIC : RECIPE_LABEL_FILTER);
        }
        // Both the recipe panel and the active label stay hidden while the eyedropper is hidden.
        eyedropRecipeContainer.SetActive(holdingEyedropperRecipe && !Player.instance.builder.IsEyedropperHidden);
        eyedropActiveLabel.SetActive(Player.instance.builder.IsEyeDropping && !Player.instance.builder.IsEyedropperHidden);
    }
}
