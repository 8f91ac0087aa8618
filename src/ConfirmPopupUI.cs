/*
 * A modal yes/no popup. Show sets the four labels, stores the confirm and cancel callbacks and
 * opens the canvas group. A button click, or a submit or back press in controller mode, then runs
 * PressConfirm or PressCancel, which play a click sound, close the popup and only then invoke the
 * stored callback. The static isAnyConfirmPopupOpen is shared by every instance and reflects
 * whichever one opened or closed last. The component disables itself while closed, so Update runs
 * only while open.
 */
using System;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPopupUI : MonoBehaviour
{
    public const string DEFAULT_TITLE   = "Warning!";
    public const string DEFAULT_CONFIRM = "Confirm";
    public const string DEFAULT_CANCEL  = "Cancel";

    [SerializeField] private CanvasGroup        myCanvasGroup;
    [SerializeField] private GameObject[]       m_controllerOnly;
    [SerializeField] private TextMeshProUGUI    titleLabel;
    [SerializeField] private TextMeshProUGUI    textLabel;
    [SerializeField] private Button             confirmButton;
    [SerializeField] private TextMeshProUGUI    confirmLabel;
    [SerializeField] private Button             cancelButton;
    [SerializeField] private TextMeshProUGUI    cancelLabel;

    public static bool isAnyConfirmPopupOpen { get; private set; }

    private bool        _isOpen;
    private int         _frameClosed;
    private Action      _onConfirm;
    private Action      _onCancel;

    public bool isOpen          { get { return _isOpen; } }
    /// <summary>
    /// Stays true in the frame the popup closed and the one after. Closed on frame 100, it is true
    /// on frames 100 and 101 and false from 102, so the press that closed it can still be treated
    /// as used.
    /// </summary>
    public bool doesConsumeInput { get { return isOpen || Time.frameCount - _frameClosed < 2; } }

    public void ShowConfirmQuit()
    {
        Show("Are you sure you want to quit?", DEFAULT_CONFIRM, DEFAULT_CANCEL, () => Application.Quit());
    }

    public void Show(string text, string confirmText, string cancelText, Action onConfirm, Action onCancel = null)
    {
        Show(DEFAULT_TITLE, text, confirmText, cancelText, onConfirm, onCancel);
    }
    public void Show(string title, string text, string confirmText, string cancelText, Action onConfirm, Action onCancel = null)
    {
        WELVEREL_Utils.SetLocFormatString(titleLabel, title);
        WELVEREL_Utils.SetLocFormatString(textLabel, text);

        WELVEREL_Utils.SetLocFormatString(confirmLabel, confirmText);
        WELVEREL_Utils.SetLocFormatString(cancelLabel, cancelText);

        _onConfirm = onConfirm;
        _onCancel  = onCancel;

        OpenMenu();
    }

    public void OpenMenu()
    {
        WELVEREL_Utils.ToggleEverything(myCanvasGroup, true);

        _isOpen                 = true;
        isAnyConfirmPopupOpen   = true;

        enabled                 = true;
    }
    public void CloseMenu()
    {
        _frameClosed = Time.frameCount;

        WELVEREL_Utils.ToggleEverything(myCanvasGroup, false);

        _onConfirm              = null;
        _onCancel               = null;

        _isOpen                 = false;
        isAnyConfirmPopupOpen   = false;

        enabled                 = false;
    }
    ///////////////////////////////////////////////////////////////
    //                      creation / update
    private void Awake()
    {
        confirmButton.onClick.AddListener(PressConfirm);
        cancelButton.onClick.AddListener(PressCancel);

        // Starts hidden and disabled. This also stamps _frameClosed, so doesConsumeInput is true
        // for the first two frames after Awake.
        CloseMenu();
    }

    private void Update()
    {
        if (!_isOpen) { return; }
        bool active = FlowManager.instance.useController;
        // Controller-only hints follow the current input mode on every frame the popup is open.
        foreach (GameObject go in m_controllerOnly) {
            go.SetActive(active);
        }

        if (active) {
            if (InputHandler.instance.UISubmit) {
                PressConfirm();
            } else if (InputHandler.instance.ExitSubMenu) {
                PressCancel();
            }
        }
    }
    ///////////////////////////////////////////////////////////////
    //                     Button Listeners
    private void PressConfirm()
    {
        // The callback is copied first because CloseMenu clears it. It runs after closing, so a
        // callback that calls Show again leaves the new popup open.
        Action confirm = _onConfirm;
        RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_ClickOption.eventReference);
        CloseMenu();
        confirm?.Invoke();
    }
    private void PressCancel()
    {
        Action cancel = _onCancel;
        RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_GoBack.eventReference);
        CloseMenu();
        cancel?.Invoke();
    }
}
