/*
 * Shows and hides the player inventory panel by fading its canvas group and switching its canvas,
 * scroll rects and raycasting on or off together. Start registers the canvas and top-level rect
 * with the UI manager singleton and publishes this instance as the manager's playerInventoryUI.
 * Open places the panel over a reference rect supplied by the caller, detaches the grid from
 * outside navigation, resets it to the top and, with a controller, moves the selection to index 0.
 * Close turns visibility and raycasts off again, and isOpen reads the canvas flag that SetAlpha
 * drives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInventoryUI : MonoBehaviour
{
    [Header("Player Inventory")]
    public RectTransform playerInventoryXfm;
    public BaseResourceGridUI playerInventoryGridUI;

    [SerializeField]
    private Canvas myCanvas;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private GraphicRaycaster myRaycaster;
    [SerializeField]
    private RectTransform topLevelRect;
    [SerializeField]
    private ScrollRect[] myScrollRects;

    /// <summary>
    /// Requires playerInventoryGridUI to be an InventoryGridUI; with any other grid type the
    /// as-cast yields null and reading ui throws a NullReferenceException.
    /// </summary>
    public InventoryUI inventoryUI
    {
        get
        {
            return (playerInventoryGridUI as InventoryGridUI).ui;
        }
    }
    /// <summary>
    /// Follows the canvas enabled flag, which SetAlpha turns on for any alpha above 0.0001.
    /// </summary>
    public bool isOpen { get { return myCanvas.enabled; } }
    protected void Start()
    {
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect, false);
        // After the canvas registration, the rect is dropped from hudTopLevelRects and registered
        // through RegisterTopLevelRect instead, so these calls must stay in this order.
        UIManager.instance.hudTopLevelRects.Remove(topLevelRect);
        UIManager.instance.RegisterTopLevelRect(topLevelRect);
        UIManager.instance.playerInventoryUI = this;
    }
    public void Open(RectTransform playerInventoryRefXfm, bool shouldCycle = true)
    {
        SetAlpha(1.0f);
        SetBlocksRaycasts(true);
        // Copies only anchoredPosition and sizeDelta from the reference rect, so each caller can
        // place the panel in its own layout slot; anchors and pivot are not copied and must match
        // for the position to line up.
        playerInventoryXfm.anchoredPosition = playerInventoryRefXfm.anchoredPosition;
        playerInventoryXfm.sizeDelta = playerInventoryRefXfm.sizeDelta;

        // Clearing all four neighbors removes links that an earlier opener may have set on the
        // grid.
        playerInventoryGridUI.leftNavUI = null;
        playerInventoryGridUI.rightNavUI = null;
        playerInventoryGridUI.upNavUI = null;
        playerInventoryGridUI.downNavUI = null;
        playerInventoryGridUI.shouldCycle = shouldCycle;
        playerInventoryGridUI.ResetToTop();
        // Only controller play gets a preselected cell; with a mouse, Open leaves the selection
        // alone.
        if (FlowManager.instance.useController)
        {
            playerInventoryGridUI.Set(0, false);
        }
    }
    public void Close()
    {
        SetAlpha(0.0f);
        SetBlocksRaycasts(false);
    }
    public void SetAlpha(float value)
    {
        if (canvasGroup != null)
        {
            if (canvasGroup.alpha != value)
            {
                canvasGroup.alpha = value;
            }
        }

        // The threshold means a tiny fade value still counts as hidden: 0.00005 disables the
        // canvas and scroll rects, while 0.5 enables them.
        bool shouldBeEnabled = value > 0.0001f;
        if (myCanvas != null)
        {
            if (myCanvas.enabled != shouldBeEnabled)
            {
                myCanvas.enabled = shouldBeEnabled;
            }
        }

        // Disabling the ScrollRects of a hidden canvas keeps us from getting stuck
        // scrolling in stuff that isn't visible.
        if (myScrollRects.Length > 0)
        {
            foreach (ScrollRect scrollRect in myScrollRects)
            {
                if (scrollRect.enabled != shouldBeEnabled)
                {
                    scrollRect.enabled = shouldBeEnabled;
                }
            }
        }
    }

    public void SetBlocksRaycasts(bool value)
    {
        // Forced controller mode overrides the argument, so even Open turns raycast blocking and
        // the graphic raycaster off.
        if (InputHandler.instance.forceController)
        {
            value = false;
        }

        if (canvasGroup != null)
        {
            WELVEREL_Utils.ToggleRaycasts(canvasGroup, value);
        }
        if (myRaycaster != null)
        {
            if (myRaycaster.enabled != value)
            {
                myRaycaster.enabled = value;
            }
        }
    }
}
