/*
 * Exposes a blocked tier's rect and fades its unlock message in or out through a canvas group.
 */
using UnityEngine;

public class TechTreeBlockedTierUI : MonoBehaviour
{
    [SerializeField] private RectTransform _xfm;

    public RectTransform xfm => _xfm;

    [SerializeField] private CanvasGroup unlockMessageCG;

    public void ToggleUnlockMessage(bool on)
    {
        WELVEREL_Utils.ToggleAlpha(unlockMessageCG, on);
    }
}
