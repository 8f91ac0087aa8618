/*
 * Small code-entry window: a submitted non-empty string turns on cat sounds mode when it matches
 * the constant case-insensitively, and any non-empty submission clears and hides the field. The
 * exit-submenu input also hides the field, and hiding the field shows the button that reopens it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CodeProcessorWindow : MonoBehaviour {

    const string MEOWMEOWTIME = "meowmeowtime";

    [SerializeField] private TMP_InputField codeInput;
    
    [Space(10)]
    [SerializeField] private CanvasGroup codeInputCG;
    [SerializeField] private CanvasGroup openWindowButtonCG;

    #region Overrides
    /// <summary>
    /// Field submit and the OnSubmit button handler share one path.
    /// </summary>
    void Start() {
        codeInput.onSubmit.AddListener(HandleCodeSubmission);
        SetCodeEntryWindow(false);
    }

    private void HandleCodeSubmission(string input) {
        // Empty input leaves the window open and does nothing.
        if (!string.IsNullOrEmpty(input)) {
            // ToLower makes the match case-insensitive; non-matching codes are dropped without
            // feedback.
            if (input.ToLower() == MEOWMEOWTIME) {
                FlowManager.SetCatSoundsMode(true);
            }
            // Clears the field whether or not the code matched.
            codeInput.text = string.Empty;
            SetCodeEntryWindow(false);
        }
    }
    #endregion
    #region External Functions
    /// <summary>
    /// The input panel and the open button are always shown in opposite states.
    /// </summary>
    public void SetCodeEntryWindow(bool enabled) {
        codeInputCG.ToggleEverything(enabled);
        openWindowButtonCG.ToggleEverything(!enabled);
    }
    #endregion
    #region Event Handlers
    public void OnSubmit() {
        HandleCodeSubmission(codeInput.text);
    }

    /// <summary>
    /// Checked every frame, so the exit input closes the window even if it is already closed.
    /// </summary>
    public void Update() {
        if (InputHandler.instance.ExitSubMenu) {
            SetCodeEntryWindow(false);
        }
    }
    #endregion
}
