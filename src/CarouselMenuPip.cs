/*
 * Header pip that shows a selection highlight and swaps between regular and grayed-out looks.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselMenuPip : MonoBehaviour {
    [SerializeField] RectTransform _myXfm;
    public RectTransform myXfm { get { return _myXfm; } }

    [Space(10)]
    [SerializeField] CanvasGroup regularCG;
    [SerializeField] CanvasGroup grayedOutCG;
    [Space(10)]
    [SerializeField] CanvasGroup selectedCanvasGroup;

    /// <summary>
    /// Only one of the regular and grayed-out groups is visible; the selection highlight is
    /// independent of both.
    /// </summary>
    public void SetSelected(bool selected, bool grayedOut = false) {
        selectedCanvasGroup.ToggleAlpha(selected);
        regularCG.ToggleAlpha(!grayedOut);
        grayedOutCG.ToggleAlpha(grayedOut);
    }
}
