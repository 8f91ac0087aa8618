/*
 * Swaps a toolbar lock icon between locked and unlocked sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolbarLockUI : MouseInteraction
{
    [SerializeField] private Image lockImage;
    [SerializeField] private Sprite lockedSprite;
    [SerializeField] private Sprite unlockedSprite;

    public void Set(bool locked)
    {
        lockImage.sprite = locked ? lockedSprite : unlockedSprite;
    }
}
