/*
 * Lets a clickable arrow fade its highlight in on mouse enter and out on exit, and runs the given
 * callback on a left click.
 */
using System;
using UnityEngine;

public class TechTreeMouseArrows : MouseInteraction
{
    [SerializeField]
    private CanvasGroup highlight;

    public void Set(Action clickCallback)
    {
        SetCallbacks(mouseEnterCB: () => { ToggleHighlight(true); },
            mouseExitCB: () => { ToggleHighlight(false); },
            mouseLeftClickCB: clickCallback);
    }

    public void ToggleHighlight(bool on)
    {
        highlight.ToggleAlpha(on);
    }
}
