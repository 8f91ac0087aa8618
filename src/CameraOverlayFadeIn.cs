/*
 * Drives a full-screen black overlay through a small state machine. On start it waits until the
 * cached LoadingUI instance reads as null, then fades from black to clear. FadeOutInWithCallback
 * fades to black, runs the callback at full black, then fades back in. Each fade ends by
 * deactivating the GameObject, which stops Update until the next fade request.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraOverlayFadeIn : MonoBehaviour {
    
    public delegate void FadeMidpointCallback();

    /// <summary>
    /// Idle is checked in Update but never assigned in this class; a finished fade stops by
    /// deactivating the object instead.
    /// </summary>
    enum FadeState { Idle, WaitingForLoadingUI, FadingOut, FadingIn };

    public static CameraOverlayFadeIn instance;

    [SerializeField] float fadeTime;
    [SerializeField] Image overlay;
    /// <summary>
    /// Captured once in Start; a destroyed Unity object compares equal to null, which ends the
    /// wait.
    /// </summary>
    LoadingUI cachedLoadingUI;
    FadeState fadeState;
    float startTime;
    FadeMidpointCallback callback;

    #region Overrides
    void Awake() {
        instance = this;
    }
    void Start() {
        cachedLoadingUI = LoadingUI.instance;
        fadeState = FadeState.WaitingForLoadingUI;
    }
    void Update() {
        if (fadeState == FadeState.Idle) {
            return;
        }
        // Stays fully covered until the loading screen is gone, then starts the fade-in clock.
        if (fadeState == FadeState.WaitingForLoadingUI) {
            if (cachedLoadingUI == null) {
                fadeState = FadeState.FadingIn;
                startTime = Time.unscaledTime;
            }
            return;
        }
        else if (fadeState == FadeState.FadingOut) {
            // Unscaled time keeps fades running while timeScale is zero; with fadeTime 0.5, 0.25 s
            // in gives alpha 0.5.
            float t = (Time.unscaledTime - startTime) / fadeTime;
            overlay.color = new Color(0, 0, 0, t);
            if (t >= 1.0f) {
                overlay.color = new Color(0, 0, 0, 1);
                // The state and clock are switched before the callback runs, so a callback that
                // starts another fade overrides this fade-in.
                fadeState = FadeState.FadingIn;
                startTime = Time.unscaledTime;
                if (callback != null) {
                    callback();
                }
            }
        }
        else if (fadeState == FadeState.FadingIn) {
            // Alpha falls from 1 to 0; it is clamped to exactly 0 once t reaches 1.
            float t = (Time.unscaledTime - startTime) / fadeTime;
            overlay.color = new Color(0, 0, 0, 1 - t);
            if (t >= 1.0f) {
                overlay.color = new Color(0, 0, 0, 0);
                gameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region External Functions
    /// <summary>
    /// Restarts from alpha 0 whatever fade was running, and reactivates the object so Update runs
    /// again.
    /// </summary>
    public void FadeOutInWithCallback(FadeMidpointCallback callback_) {
        fadeState = FadeState.FadingOut;
        callback = callback_;
        startTime = Time.unscaledTime;
        gameObject.SetActive(true);
    }
    #endregion
}
