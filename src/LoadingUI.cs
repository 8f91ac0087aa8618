/*
 * Runs the loading screen: a pulsing indicator while loading, then a "continue" prompt for
 * controller or keyboard once OnFinishLoading is called, then confirmation of the load on any
 * input. It can also play a cinematic through a state machine stepped in Update. That sequence
 * fades to black, starts the FMOD-synced video, and fades out once the first frame exists. It then
 * plays with hold-to-skip and fades back to black at the end or when skipped. The active screen is
 * published in a static instance on enable and cleared on disable or dismissal. Reset runs on
 * every enable, so flags left over from a previous load cannot confirm the new one.
 */
using System;
using FMODUnity;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

[RequireComponent(typeof(CanvasGroup))]
public class LoadingUI : MonoBehaviour
{
    /// <summary>
    /// Set by Update on the first input after loading finishes; only Reset clears it again.
    /// </summary>
    [NonSerialized]
    public bool confirmedLoad = false;

    [NonSerialized]
    public bool isCinematicPlaying = false;

    private bool _loaded = false;

    private bool skipping = false;

    /// <summary>
    /// Seconds the user has been pressing to skip.
    /// </summary>
    private float elapsedSkipTime = 0f;

    /// <summary>
    /// Current alpha of the skip indicator, eased each frame toward its target.
    /// </summary>
    private float skipAlpha = 0f;

    /// <summary>
    /// SmoothDamp velocity for skipAlpha, carried from frame to frame.
    /// </summary>
    private float alphaRate = 0f;

    /// <summary>
    /// Unscaled time at which the current fade began; each fade state derives its progress as
    /// elapsed time / CINEMATIC_FADE_TIME.
    /// </summary>
    private float fadeStartTime = 0f;

    public static LoadingUI instance;

    public CanvasGroup cg;

    [SerializeField]
    private CanvasGroup loadIndication;

    [SerializeField]
    private CanvasGroup finishedLoadingKeyboard;

    [SerializeField]
    private CanvasGroup finishedLoadingController;

    [SerializeField]
    private RectTransform topLevelRect;

    public GameObject eaTextWarning;

    [SerializeField]
    private Image loadingBackgroundImage;

    [SerializeField]
    private TextMeshProUGUI loadingTooltip;

    [SerializeField]
    private UnityEngine.Video.VideoPlayer cinematicVideo;

    [SerializeField]
    private Image cinematicSkipFill;

    [SerializeField]
    private TextMeshProUGUI cinematicSkipText;

    [SerializeField]
    private Image cinematicFade;

    /// <summary>
    /// Seconds skip must be held; progress drains at the same rate when released, so scattered taps
    /// do not add up to a skip.
    /// </summary>
    private const float CINEMATIC_SKIP_HOLD_TIME = 2f;

    /// <summary>
    /// Seconds the skip indicator takes to show up/disappear when player starts/stops holding skip.
    /// </summary>
    private const float CINEMATIC_SKIP_SHOW_TIME = 0.35f;

    /// <summary>
    /// Alpha the skip fill and text reach while skip is held.
    /// </summary>
    private const float CINEMATIC_SKIP_UI_ALPHA = 0.5f;

    // Seconds cinematic takes to fade in or fade out at start/end, respectively.
    private const float CINEMATIC_FADE_TIME = 0.4f;


    private enum CinematicState
    {
        None,
        EnteringFadeIn,
        EnteringFadeOut,  // Fade out away from black.
        WaitingForPlay,  // Flash black to start the first frame of the video.
        Playing,
        ExitingFadeIn  // Fade in to black.
    };

    private CinematicState currentCinematicState = CinematicState.None;

    private void OnEnable()
    {
        LoadingUI.instance = this;

        if (this.eaTextWarning is object)
        {
            WELVEREL_Utils.ToggleActive(this.eaTextWarning, true);
        }

        // Hides both continue prompts and clears the loaded and confirmed flags for the new load.
        this.Reset();
        SettingsMenu.AdjustRectForScreenSize(this.topLevelRect, true);
    }

    private void OnDisable()
    {
        if (LoadingUI.instance == this)
        {
            LoadingUI.instance = null;
        }
    }

    // Handles fading of the "Finished Loading" indication, and listens for press-any-key input.
    private void Update()
    {
        // Pulses 0 to 1 and back every 2 seconds on unscaled time, so it animates even if the time
        // scale is 0; hidden once loaded.
        this.loadIndication.alpha = (this._loaded ? 0f : Mathf.PingPong(Time.unscaledTime, 1f));

        // Any input pressed after loading confirms the load and notifies DJManager.
        if (this._loaded && InputHandler.instance.AnyInputPressed)
        {
            this.confirmedLoad = true;
            DJManager.instance.OnFinishInit();
        }

        if (this.isCinematicPlaying)
        {
            if (this.currentCinematicState == CinematicState.EnteringFadeIn)
            {
                // Example: 0.2 s after the fade starts, t = 0.5 and the screen is half black; t
                // can overshoot 1, so alpha is forced to exactly 1 on transition.
                float t = (Time.unscaledTime - this.fadeStartTime) / CINEMATIC_FADE_TIME;
                this.cinematicFade.color = new Color(0f, 0f, 0f, t);

                if (t >= 1f)
                {
                    this.currentCinematicState = CinematicState.WaitingForPlay;

                    this.cinematicFade.color = new Color(0f, 0f, 0f, 1f);
                    this.cinematicVideo.gameObject.SetActive(true);
                    // The video object is enabled only once the screen is fully black, and audio
                    // and video start together through FMODVideoSource.
                    this.cinematicVideo.GetComponent<FMODVideoSource>().StartSyncedVideo();

                    return;
                }
            }
            else if (this.currentCinematicState == CinematicState.WaitingForPlay)
            {
                // Fading out waits until the player reports frame 1 or later, so the reveal starts
                // only after the video has produced frames.
                if (this.cinematicVideo.frame >= 1)
                {
                    this.fadeStartTime = Time.unscaledTime;
                    this.currentCinematicState = CinematicState.EnteringFadeOut;
                    return;
                }
            }
            else if (this.currentCinematicState == CinematicState.EnteringFadeOut)
            {
                float t = (Time.unscaledTime - this.fadeStartTime) / CINEMATIC_FADE_TIME;
                this.cinematicFade.color = new Color(0f, 0f, 0f, 1f - t);

                if (t >= 1f)
                {
                    this.currentCinematicState = CinematicState.Playing;

                    this.cinematicFade.color = new Color(0f, 0f, 0f, 0f);
                    this.fadeStartTime = Time.unscaledTime;

                    return;
                }
            }
            else if (this.currentCinematicState == CinematicState.Playing)
            {
                // Uses held input (AnyInput), unlike the one-frame press check used to confirm
                // loading.
                this.skipping = InputHandler.instance.AnyInput;
                // Example: holding for 1.5 s fills 0.75 of the bar; then releasing for 0.5 s drops
                // it back to 1 s, a fill of 0.5.
                this.elapsedSkipTime = Mathf.Clamp(elapsedSkipTime + (this.skipping ? Time.unscaledDeltaTime : -Time.unscaledDeltaTime), 0f, CINEMATIC_SKIP_HOLD_TIME);
                this.cinematicSkipFill.fillAmount = this.elapsedSkipTime / CINEMATIC_SKIP_HOLD_TIME;

                if (this.elapsedSkipTime >= CINEMATIC_SKIP_HOLD_TIME)
                {
                    this.currentCinematicState = CinematicState.ExitingFadeIn;
                    this.cinematicVideo.GetComponent<FMODVideoSource>().StopAudio();
                    this.fadeStartTime = Time.unscaledTime;
                    return;
                }
                else
                {
                    // Eases the indicator toward 0.5 while held and 0 otherwise, over about 0.35
                    // s, with no speed cap and unscaled delta time.
                    this.skipAlpha = Mathf.SmoothDamp(this.skipAlpha, this.skipping ? CINEMATIC_SKIP_UI_ALPHA : 0f, ref this.alphaRate, CINEMATIC_SKIP_SHOW_TIME, float.PositiveInfinity, Time.unscaledDeltaTime);
                    this.cinematicSkipFill.color = new Color(1f, 1f, 1f, this.skipAlpha);
                    this.cinematicSkipText.color = new Color(1f, 1f, 1f, this.skipAlpha);
                }

                // Treats the last three frames as the end. Example: with 300 frames, the cinematic
                // counts as complete at frame 297.
                bool isCinematicComplete = (ulong)this.cinematicVideo.frame >= this.cinematicVideo.frameCount - 3;

                // A negative frame cast to ulong becomes huge and would pass the completion test,
                // so a player without a current frame must be excluded here.
                if (this.cinematicVideo.frame >= 0 && isCinematicComplete)
                {
                    this.currentCinematicState = CinematicState.ExitingFadeIn;
                    this.cinematicVideo.GetComponent<FMODVideoSource>().StopAudio();
                    this.fadeStartTime = Time.unscaledTime;
                    return;
                }
            }
            else if (this.currentCinematicState == CinematicState.ExitingFadeIn)
            {
                float t = (Time.unscaledTime - this.fadeStartTime) / CINEMATIC_FADE_TIME;
                this.cinematicFade.color = new Color(0f, 0f, 0f, t);

                if (t >= 1f)
                {
                    // The screen is left fully black when the cinematic ends; the fade image is
                    // not cleared here.
                    this.cinematicFade.color = new Color(0f, 0f, 0f, 1f);

                    this.currentCinematicState = CinematicState.None;
                    this.isCinematicPlaying = false;
                }
            }
        }
    }

    /// <summary>
    /// A null sprite or an empty tooltip leaves the previous background or text in place.
    /// </summary>
    public void ShowLevelInfo(Sprite backgroundImage, string helpText)
    {
        if (backgroundImage != null)
        {
            this.loadingBackgroundImage.sprite = backgroundImage;
        }

        if (!string.IsNullOrEmpty(helpText))
        {
            WELVEREL_Utils.SetLocFormatString(this.loadingTooltip, helpText);
        }
    }

    /// <summary>
    /// Marks loading done, which stops the pulse and arms the input check in Update, and shows only
    /// the prompt for the current input device.
    /// </summary>
    public void OnFinishLoading()
    {
        this._loaded = true;

        if (FlowManager.instance.useController)
        {
            WELVEREL_Utils.ToggleAlpha(this.finishedLoadingController, true);
            return;
        }

        WELVEREL_Utils.ToggleAlpha(this.finishedLoadingKeyboard, true);
    }

    public void Reset()
    {
        this.confirmedLoad = false;
        this._loaded = false;

        WELVEREL_Utils.ToggleAlpha(this.finishedLoadingController, false);
        WELVEREL_Utils.ToggleAlpha(this.finishedLoadingKeyboard, false);
    }

    /// <summary>
    /// Hides and deactivates the screen, which also runs OnDisable, then unloads the "Loading"
    /// scene asynchronously.
    /// </summary>
    public void DismissLoadingScreen()
    {
        WELVEREL_Utils.ToggleEverything(this.cg, false);
        base.gameObject.SetActive(false);
        SceneManager.UnloadSceneAsync("Loading");
        LoadingUI.instance = null;
    }

    /// <summary>
    /// Restores normal time scale and reinitialises FactorySimManager if one exists. It asks to
    /// unload the "Loading" scene only if that scene is still valid and loaded.
    /// </summary>
    private void FinishUnload()
    {
        Time.timeScale = 1f;

        if (FactorySimManager.instance != null)
        {
            FactorySimManager.instance.PreInit(false);
            FactorySimManager.instance.PostLoadInit();
        }

        Scene sceneByName = SceneManager.GetSceneByName("Loading");
        if (sceneByName.IsValid() && sceneByName.isLoaded)
        {
            SceneManager.UnloadSceneAsync("Loading");
        }
    }

    /// <summary>
    /// Starts the fade to black from now, resets skip progress and hides the skip indicator before
    /// Update takes over.
    /// </summary>
    public void PlayCinematic()
    {
        this.fadeStartTime = Time.unscaledTime;
        this.currentCinematicState = CinematicState.EnteringFadeIn;

        this.isCinematicPlaying = true;

        this.elapsedSkipTime = 0f;
        this.skipAlpha = 0f;
        this.cinematicSkipFill.color = new Color(1f, 1f, 1f, 0f);
        this.cinematicSkipText.color = new Color(1f, 1f, 1f, 0f);
    }
}
