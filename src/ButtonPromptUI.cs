/*
 * Shows one or two input glyph images and a text prompt that track the active controller,
 * redrawing whenever the active controller changes or the control mapper closes. On the first
 * enable the prompt text is scanned once for "<ctrl>" tags or a GameDefines controller pattern,
 * and the text is turned into a format template. Each UpdatePrompt call picks the keyboard/mouse
 * or controller action set, sets the glyph sprites, then fills the template with the current
 * glyph's names. The template is rebuilt when the label's text no longer matches what this
 * component last wrote.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class ButtonPromptUI : MonoBehaviour {

    /// <summary>
    /// One input binding set: a primary and an optional secondary action, each with a map category
    /// and axis range, all passed unchanged to the glyph lookup.
    /// </summary>
    [System.Serializable]
    public class RewiredActionValues {
        [Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
        public int primaryRewiredAction;
        [Rewired.ActionIdProperty(typeof(RewiredConsts.Category))]
        public int primaryMapCategory = -1;
        [Space(10)]
        [Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
        public int secondaryRewiredAction;
        [Rewired.ActionIdProperty(typeof(RewiredConsts.Category))]
        public int secondaryMapCategory = -1;
        public Rewired.AxisRange primaryAxisRange = Rewired.AxisRange.Positive;
        public Rewired.AxisRange secondaryAxisRange = Rewired.AxisRange.Positive;
    }

    [Header("Local Assigns")]
    public CanvasGroup canvasGroup;
    public Image primaryButtonImage;
    public Image secondaryButtonImage;
    public GameObject plusText;
    public TextMeshProUGUI promptText;
    public Image resourceImage;
    [Header("Value Assigns")]
    [Space(10)]
    public RewiredActionValues mkbActions;
    /// <summary>
    /// When false, mkbActions is also used while a controller is active.
    /// </summary>
    public bool useDifferentControllerActions;
    [NaughtyAttributes.ShowIf("useDifferentControllerActions")]
    public RewiredActionValues controllerActions;
    [Space(10)]
    public string overrideName;
    public bool performStringReplacement;
    /// <summary>
    /// Guards against subscribing the same handlers to InputHandler twice across repeated enables.
    /// </summary>
    bool registered;
    StringPatternDefines.FromTo conversion;
    bool replaceStringPattern;
    bool useValueAssigns;
    string replacementText;
    /// <summary>
    /// Last string written to promptText, compared on each update to notice text changed from
    /// outside.
    /// </summary>
    string displayedText;
    string defaultCtrlTag = "<ctrl>";
    bool hasInit = false;
    private void OnEnable() {
        // Text parsing runs only on the first enable; later enables reuse the template unless the
        // label text has since changed.
        if (!hasInit) {
            PrepareTextReplace();
            hasInit = true;
        }

        UpdatePrompt();

        // Subscribing after the first UpdatePrompt means the prompt is already correct when events
        // start arriving.
        if (!registered) {
            InputHandler.instance.ActiveControllerChanged += UpdatePrompt;
            InputHandler.instance.ControlMapperClosed += UpdatePrompt;
            registered = true;
        }
    }
    private void OnDisable() {
        if (registered) {
            InputHandler.instance.ActiveControllerChanged -= UpdatePrompt;
            InputHandler.instance.ControlMapperClosed -= UpdatePrompt;
            registered = false;
        }
    }
    public void UpdatePrompt() {
        // Returns without touching the UI until the input system and its control definitions
        // exist, so an early enable leaves the serialized sprites in place.
        if (InputHandler.instance == null || InputHandler.instance.input == null || !InputHandler.instance.controlDefines) { return; }
        RewiredActionValues actions = mkbActions;
        // The controller set is used only when both the flag and the global controller mode are
        // on.
        if (useDifferentControllerActions && FlowManager.instance.useController) {
            actions = controllerActions;
        }

        if (primaryButtonImage != null) {
            // A negative action id is rejected with an error and the existing sprite is kept; a
            // null glyph also keeps the old sprite.
            if (actions.primaryRewiredAction >= 0) {
                GlyphInfo primaryGlyph = InputHandler.instance.controlDefines.GetGlyphForCurrentController(actions.primaryRewiredAction, actions.primaryAxisRange, actions.primaryMapCategory);
                if (primaryGlyph != null) {
                    primaryButtonImage.sprite = primaryGlyph.sprite;
                }
            } else {
                Debug.LogError("Invalid primary action set for Prompt " + transform.FullPath(), this);
            }
        }

        if (secondaryButtonImage != null) {
            if (actions.secondaryRewiredAction >= 0) {
                GlyphInfo secondaryGlyph = InputHandler.instance.controlDefines.GetGlyphForCurrentController(actions.secondaryRewiredAction, actions.secondaryAxisRange, actions.secondaryMapCategory);
                if (secondaryGlyph != null) {
                    secondaryButtonImage.sprite = secondaryGlyph.sprite;
                }
            } else {
                Debug.LogError("Invalid secondary action set for Prompt " + transform.FullPath(), this);
            }
        }

        // The "+" separator appears only when both image slots are assigned; the glyph lookups do
        // not affect it.
        if (plusText) { plusText.SetActive(primaryButtonImage != null && secondaryButtonImage != null); }

        if (!string.IsNullOrEmpty(overrideName)) {
            promptText.SetLocFormatString(overrideName);
        }
        if (resourceImage) {
            // Hides the resource icon whenever it has no sprite, so an empty slot draws nothing.
            resourceImage.enabled = resourceImage.sprite != null;
        }

        if (replaceStringPattern) {
            GlyphInfo glyph = null;
            // Template built from "<ctrl>" tags takes its glyph from the primary action; a matched
            // pattern instead looks the glyph up by the key inside the pattern text.
            if (useValueAssigns) {
                glyph = InputHandler.instance.controlDefines.GetGlyphForCurrentController(actions.primaryRewiredAction, actions.primaryAxisRange, actions.primaryMapCategory);
            } else {
                // Strips the pattern markers to get the lookup key, e.g. "<ctrl: Jump>" becomes
                // "Jump".
                string key = conversion.from.Replace($"<ctrl: ", "").Replace(">", "");
                glyph = InputHandler.instance.controlDefines.GetGlyphForCurrentController(key);
            }

            if (glyph != null) {
                // The text changed since the last write (for example via SetPromptText), so the
                // template is re-derived before formatting; re-parsing may find no pattern and
                // turn replacement off, hence the second check.
                if (displayedText != promptText.text) { PrepareTextReplace(); }
                if (replaceStringPattern) {
                    // conversion.to receives the controller name as {0} and the glyph name as {1};
                    // the result then fills every {0} in the template.
                    string replaceText = string.Format(conversion.to, glyph.controllerName, glyph.glyphName);
                    displayedText = string.Format(replacementText, replaceText);
                    promptText.SetTextIfChanged(displayedText);
                }
            }
        }

    }
    /// <summary>
    /// Builds replacementText, conversion and the two flags from the label's current text; does
    /// nothing unless both the label and performStringReplacement are set.
    /// </summary>
    void PrepareTextReplace() {
        if (promptText && performStringReplacement) {
            if (GameDefines.instance == null) { Debug.LogWarning("Button Prompt unable to perform text replacement because GameDefines Instance is null.", this); return; }

            displayedText = promptText.text;
            replaceStringPattern = false;
            useValueAssigns = false;
            int ctrlTagCount = 0;
            int initialIndex = 0;
            // Counts non-overlapping "<ctrl>" tags by resuming each search just past the previous
            // match.
            while ((initialIndex = promptText.text.IndexOf(defaultCtrlTag, initialIndex)) != -1) {
                initialIndex += defaultCtrlTag.Length;
                ctrlTagCount++;
            }

            var defs = GameDefines.instance.patternsList.controllerPatterns;
            // Default conversion pairs the plain tag with the configured output pattern; it is
            // replaced below when a different pattern is found.
            conversion = new StringPatternDefines.FromTo(defaultCtrlTag, defs.toPattern);
            // Plain tags take priority: any count above zero skips the pattern search. All tags
            // become {0}, so every tag shows the same glyph.
            if (ctrlTagCount > 0) {
                // use assigns
                replacementText = promptText.text.Replace(defaultCtrlTag, "{0}");
                replaceStringPattern = true;
                useValueAssigns = true;
            } else if (defs.HasPattern(promptText.text, out StringPatternDefines.FromTo foundConversion)) {
                // Only occurrences of the matched pattern's from text become the placeholder.
                conversion = foundConversion;
                replacementText = promptText.text.Replace(conversion.from, "{0}");
                replaceStringPattern = true;
            }
        }
    }

    #region External Functions
    public void SetAlpha(float newAlpha) {
        canvasGroup.alpha = newAlpha;
    }
    /// <summary>
    /// Writing text directly makes it differ from displayedText, so the next UpdatePrompt re-parses
    /// it for glyph patterns.
    /// </summary>
    public void SetPromptText(string newText) {
        promptText.text = newText;
    }
    public void SetPromptLocFmtText(string newText, params object[] fmtArgs) {
        promptText.SetLocFormatString(newText, fmtArgs);
    }
    /// <summary>
    /// A null sprite hides the image instead of showing an empty one.
    /// </summary>
    public void SetResourceImage(Sprite resourceSprite) {
        if (resourceSprite == null) {
            resourceImage.enabled = false;
        } else {
            resourceImage.sprite = resourceSprite;
            resourceImage.enabled = true;
        }
    }
    #endregion
}
