/*
 * Shows and hides the recipe picker panel. Start registers its canvas and top-level rect with the
 * UI manager singleton, moves the rect from the HUD list to the plain top-level list, and stores
 * itself as the manager's recipePickerUI. Open and Close only combine the two setters. SetAlpha
 * drives the canvas group alpha, the canvas enabled flag and every listed scroll rect together.
 * SetBlocksRaycasts drives the canvas group and the graphic raycaster.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RecipePickerUI : MonoBehaviour
{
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

    protected void Start()
    {
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect, false);
        UIManager.instance.hudTopLevelRects.Remove(topLevelRect);
        UIManager.instance.RegisterTopLevelRect(topLevelRect);
        UIManager.instance.recipePickerUI = this;
    }
    public void Open()
    {
        SetAlpha(1.0f);
        SetBlocksRaycasts(true);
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

        // Any alpha at or below 0.0001 counts as hidden, so the canvas and scroll rects go off
        // before the fade reaches exactly 0.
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
        // When the input handler forces controller mode, raycasts stay off whatever the caller
        // asked for.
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
