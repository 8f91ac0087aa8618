/*
 * A single dropdown row: Init sets the label, names the GameObject as prefix plus value, starts it
 * unhighlighted and registers the hover and click callbacks.
 */
using UnityEngine;
using TMPro;
using FHG_Utils = RFLib.Utilities;

public class DropdownOptionUI : MouseInteraction
{
    public TextMeshProUGUI text;
    public RectTransform rXfm;
    public CanvasGroup highlight;

    public virtual void SetHighlightState(bool on)
    {
        FHG_Utils.ToggleAlpha(highlight, on);
        text.fontStyle = on ? FontStyles.Bold : FontStyles.Normal;
    }

    public virtual void Init(string initialValue, string namePrefix, System.Action hoverEnterCB, System.Action hoverExitCB, System.Action mouseClickCB)
    {
        text.text = initialValue;
        name = namePrefix + " " + initialValue;
        SetHighlightState(false);

        // Wrapping each callback with ?.Invoke lets callers pass null for any of them.
        SetCallbacks(() => { hoverEnterCB?.Invoke(); }, () => { hoverExitCB?.Invoke(); }, () => { mouseClickCB?.Invoke(); });
    }
}
