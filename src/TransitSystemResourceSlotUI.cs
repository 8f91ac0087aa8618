/*
 * Extends the inventory slot with a lock overlay and a vertical fill bar. SetFill sizes the bar as
 * a fraction of the slot's height: 0.25 on a slot 100 units tall makes it 25 units, and the bar is
 * hidden at 0 or below. Clear also hides the fill bar.
 */
using UnityEngine;

public class TransitSystemResourceSlotUI : InventoryResourceSlotUI
{
    [SerializeField]
    protected CanvasGroup lockedMask;
    [SerializeField]
    protected CanvasGroup fillImageCG;
    [SerializeField]
    protected RectTransform fillImageRect;

    public virtual void SetLocked(bool isLocked)
    {
        if (lockedMask != null)
        {
            WELVEREL_Utils.ToggleAlpha(lockedMask, isLocked);
        }
    }

    public void SetFill(float fillAmount)
    {
        if (fillImageCG != null)
        {
            WELVEREL_Utils.ToggleAlpha(fillImageCG, fillAmount > 0);
        }

        if (fillImageRect != null)
        {
            fillImageRect.sizeDelta = new Vector2(fillImageRect.sizeDelta.x, fillAmount * rect.sizeDelta.y);
        }
    }

    public override void Clear()
    {
        base.Clear();

        if (fillImageCG != null)
        {
            WELVEREL_Utils.ToggleAlpha(fillImageCG, false);
        }
    }
}
