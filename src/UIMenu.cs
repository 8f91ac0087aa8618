using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for menus opened through UIManager. At most one of the in or out transition coroutines runs
/// at a time, and both run on UIManager rather than this object.
/// </summary>
public abstract class UIMenu : MonoBehaviour
{
    [SerializeField]
    protected CanvasGroup canvasGroup;
    [SerializeField]
    protected Canvas myCanvas;
    [SerializeField]
    protected GraphicRaycaster myRaycaster;
    public RectTransform topLevelRect;
    [SerializeField]
    protected ScrollRect[] myScrollRects;
    [SerializeField]
    protected bool showToolbar;

    [Header("MKB and Controller Groups")]
    [SerializeField]
    protected List<CanvasGroup> controllerCGs = new List<CanvasGroup>();
    [SerializeField]
    protected List<CanvasGroup> mkbCGs = new List<CanvasGroup>();

    [SerializeField]
    protected bool _isCarouselMenu;
    [SerializeField]
    protected bool _inSeparateScene;

    [NonSerialized]
    public bool inTransitionIn;
    [NonSerialized]
    public bool inTransitionOut;

    [NonSerialized]
    private Coroutine transitionInCoroutine;
    [NonSerialized]
    private Coroutine transitionOutCoroutine;

    public abstract void ProcessInput();
    public abstract void SoftRefresh();

    public bool isCarouselMenu => _isCarouselMenu;

    /// <summary>
    /// IsMenuOpen is compared against this, so isOpen is true only when UIManager returns this very
    /// menu.
    /// </summary>
    public bool isOpen => (UIManager.instance.IsMenuOpen(this) == this);

    public bool hasFocus => this == UIManager.instance.focusedMenu;

    public bool inTransition => transitionOutCoroutine != null || transitionInCoroutine != null;

    /// <summary>
    /// Input is refused during any transition, even while focused.
    /// </summary>
    public bool CanRecieveInput => hasFocus && !inTransition;

    public void InitCameraReference(Camera cam)
    {
        if (myCanvas != null)
        {
            myCanvas.worldCamera = cam;
        }
    }

    protected virtual void Start()
    {
        // If this is not a child menu of another prefab then
        // we need to register it in the start method after the
        // UIManager is guarenteed to have been initialized and woken.
        if (_inSeparateScene)
        {
            if (UIManager.instance == null)
            {
                Debug.LogError("No UIManager found when trying to register menu " + this.name, this);
            }
            else
            {
                RegisterMenu();
            }
        }

        // For some reason UIMenus aren't starting off disabled, so we need to disable the raycast target 
        // because of the Forced Controller Mode in the debug console
        if (InputHandler.instance.forceController)
        {
            SetBlocksRaycasts(false);
        }
    }

    protected virtual void RegisterMenu()
    {
        UIManager.instance.RegisterSimpleMenu(this);
    }

    public virtual void HardRefresh()
    {
        // Nothing in base method
    }

    /// <summary>
    /// The toolbar is shown or hidden to match showToolbar, and the HUD is always turned back on
    /// when a menu opens.
    /// </summary>
    public virtual void OnOpen()
    {
        if (!showToolbar)
        {
            Player.instance.toolbar.ui.ToggleVisible(false);
        }
        else
        {
            Player.instance.toolbar.ui.ToggleVisible(true);
        }

        if (_isCarouselMenu)
        {
            UIManager.instance.carouselUI.OpenCarouselMenu(this);
        }

        ToggleMouseOrControllerGroups(FlowManager.instance.useController);

        UIManager.instance.hud.ToggleHUD(true);
        SettingsMenu.hudEnabled = true;
    }

    public virtual bool ShouldGrayOut()
    {
        return false;
    }

    public virtual void OnClose(bool closeCarouselUI = true)
    {
        // The toolbar is only restored when no other menu is still open and no scene transition is
        // running.
        if (!FlowManager.isTransitioning && !UIManager.instance.anyMenuOpen)
        {
            Player.instance.toolbar.ui.ToggleVisible(true);
        }

        if (closeCarouselUI)
        {
            UIManager.instance.carouselUI.CloseCarouselMenu();
        }

        MouseCursorBuffer.instance.TryCancel();
        InputHandler.instance.controlDefines.UpdateCurrentController();
    }

    /// <summary>
    /// Begins the transition in process for this UIMenu. If the transition in process is already
    /// started, this method does nothing.  If there already exists a transition out process
    /// we inherit the start and stop the transition out and start the transition in
    /// </summary>
    public void TransitionIn(bool skip = false)
    {
        // Calling it again during a transition in does nothing. Without a UIManager no transition
        // is started at all.
        if (transitionInCoroutine != null || UIManager.instance == null)
            return;

        // If there is an existing coroutine we need to inherit it and stop.
        if (transitionOutCoroutine != null)
        {
            // The coroutine is stopped before its end hook runs, so the cleanup does not happen
            // twice.
            UIManager.instance.StopCoroutine(transitionOutCoroutine);

            // End the transition out to cleanup any variables if needed
            OnEndTransitionOut();

            transitionOutCoroutine = null;
        }

        OnStartTransitionIn();

        // Runs on UIManager so the coroutine survives this menu's object being disabled.
        transitionInCoroutine = UIManager.instance.StartCoroutine(InternalTransitionInFlowCoroutine(skip));

        return;
    }

    /// <summary>
    /// Begins the transition out process for this UIMenu. If the transition out process is already
    /// started, this method does nothing.  If there already exists a transition in process
    /// we inherit the start and stop the transition in and start the transition out
    /// </summary>
    public void TransitionOut(bool closeCarousel, bool skip = false)
    {
        if (transitionOutCoroutine != null || UIManager.instance == null)
            return;

        // If there is an existing coroutine we need to inherit it and stop.
        if (transitionInCoroutine != null)
        {
            UIManager.instance.StopCoroutine(transitionInCoroutine);

            // End the transition in to cleanup any variables if needed
            OnEndTransitionIn();

            transitionInCoroutine = null;
        }

        OnStartTransitionOut();

        transitionOutCoroutine = UIManager.instance.StartCoroutine(InternalTransitionOutFlowCoroutine(closeCarousel, skip));

        return;
    }

    /// <summary>
    /// This method should be overridden to animate panels a canvas groups before the instance is destroyed.
    /// </summary>
    protected virtual IEnumerator TransitionInCoroutine()
    {
        yield return null;
    }

    /// <summary>
    /// This method should be overridden to animate panels a canvas groups before the instance is destroyed.
    /// </summary>
    protected virtual IEnumerator TransitionOutCoroutine()
    {
        yield return null;
    }

    protected virtual void OnStartTransitionIn()
    {
        inTransitionIn = true;
        SetBlocksRaycasts(true);
    }

    protected virtual void OnEndTransitionIn()
    {
        SetAlpha(1f);
        inTransitionIn = false;
    }

    protected virtual void OnStartTransitionOut()
    {
        inTransitionOut = true;
        // Raycasts stay on while fading out so clicks cannot pass through to whatever is behind.
        // They are turned off in OnEndTransitionOut.
        SetBlocksRaycasts(true);
    }

    protected virtual void OnEndTransitionOut()
    {
        SetAlpha(0f);
        SetBlocksRaycasts(false);
        inTransitionOut = false;
    }

    private IEnumerator InternalTransitionInFlowCoroutine(bool skip = false)
    {
        if (skip == true)
        {
            yield return null;
        }
        else
        {
            yield return TransitionInCoroutine();
        }

        OnEndTransitionIn();
        // Set this back to null so canvas inherit can work in TransitionIn method.
        transitionInCoroutine = null;
    }

    private IEnumerator InternalTransitionOutFlowCoroutine(bool closeCarousel, bool skip = false)
    {
        if (skip == true)
        {
            yield return null;
        }
        else
        {
            yield return TransitionOutCoroutine();
        }

        OnEndTransitionOut();
        // Set this back to null so canvas inherit can work in TransitionOut method.
        transitionOutCoroutine = null;

        // Only do clean up if we don't have interupted. This allow use to inherit transitions
        if (this.isOpen == false)
        {
            OnClose(closeCarousel);
        }
    }

    public virtual GenericMachineInstanceRef GetGenericMachineRef()
    {
        return GenericMachineInstanceRef.INVALID_REFERENCE;
    }

    public virtual void TryOpen(GenericMachineInstanceRef machineRef)
    {

    }

    public void SetAlpha(float value)
    {
        // Alpha
        if (canvasGroup != null && canvasGroup.alpha != value)
        {
            canvasGroup.alpha = value;
        }

        // Alpha at or below 0.0001 counts as hidden and also disables the canvas and scroll rects.
        bool isShowingMenu = value > 0.0001;

        // enabled check
        if (myCanvas != null && myCanvas.enabled != isShowingMenu)
        {
            myCanvas.enabled = isShowingMenu;
        }

        if (myScrollRects.Length > 0)
        {
            foreach (var myScrollRect in myScrollRects)
            {
                if (myScrollRect.enabled != isShowingMenu)
                {
                    myScrollRect.enabled = isShowingMenu;
                }
            }
        }
    }
    public void SetBlocksRaycasts(bool value)
    {
        // In controller mode the menu never blocks raycasts, whatever value is passed.
        if (InputHandler.instance.forceController || FlowManager.instance.useController)
        {
            value = false;
        }

        if (canvasGroup != null)
        {
            WELVEREL_Utils.ToggleRaycasts(canvasGroup, value);
        }

        if (myRaycaster != null && myRaycaster.enabled != value)
        {
            myRaycaster.enabled = value;
        }
    }

    public void SetInteractable(bool value)
    {
        if (canvasGroup != null)
        {
            WELVEREL_Utils.ToggleInteractable(canvasGroup, value);
        }
    }

    protected void ToggleMouseOrControllerGroups(bool useController)
    {
        foreach (var group in controllerCGs)
        {
            WELVEREL_Utils.ToggleEverything(group, useController);
        }

        foreach (var group in mkbCGs)
        {
            WELVEREL_Utils.ToggleEverything(group, !useController);
        }
    }
}
