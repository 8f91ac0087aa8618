/*
 * Shows one carousel menu's icon in the notification bar, with its key hint and an unread-count
 * badge. It has three looks: normal, highlighted (shifted by highlightedOffset) and disabled. Set
 * must run after the icon is placed, because it records the current anchored position that every
 * look restores or offsets from. prevCount holds the last badge count shown, and each look reuses
 * it to decide whether the badge is visible. A click opens the bound menu unless the icon is
 * disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationMenuIconUI : MonoBehaviour
{
    public RectTransform xfm;
    public CanvasGroup canvasGroup;

    [Space(10)]
    [SerializeField] private CanvasGroup badgeCG;
    [SerializeField] private CanvasGroup keyTextCG;
    [SerializeField] private MouseInteraction mouseInteraction;

    [Space(10)]
    [SerializeField] private Vector2 highlightedOffset = Vector2.zero;
    [SerializeField] private CanvasGroup bgNormalCG, bgHighlightCG, bgInactiveCG;

    [Space(10)]
    [SerializeField] private TextMeshProUGUI keyText;
    [SerializeField] private TextMeshProUGUI countText;

    [Space(10)]
    [SerializeField] private Image icon;
    [SerializeField] private Image topBar;

    [Space(10)]
    [SerializeField] private Color normalColor;
    [SerializeField] private Color normalTopBarColor;
    [Space(10)]
    [SerializeField] private Color highlightedIconColor;
    [SerializeField] private Color highlightedTextColor;
    [Space(10)]
    [SerializeField] private Color disabledColor;


    private bool isDisabled;
    /// <summary>
    /// Starts at -1 so the first call to SetNotificationCount always applies, even with a count of
    /// zero.
    /// </summary>
    private int prevCount = -1;

    private Vector2 normalPosition;
    private CarouselMenu myMenu;

    public void Set(CarouselMenu menu)
    {
        if (menu.menuIcon != null)
        {
            icon.sprite = menu.menuIcon;
        }

        keyText.text = "[" + menu.GetKBMenuOpenInput() + "]";
        normalPosition = xfm.anchoredPosition;

        myMenu = menu;
        mouseInteraction.SetCallbacks(null, null, OnMouseClick, null, null, null);

        SetNormal();
    }

    /// <summary>
    /// Only a change in count touches the label, and a count of zero or less hides the badge. While
    /// the icon is disabled the call is ignored and prevCount is left alone, so the badge that
    /// SetNormal or SetHighlighted later shows reflects the last count accepted.
    /// </summary>
    public void SetNotificationCount(int count)
    {
        if (!isDisabled && prevCount != count)
        {
            if (count > 0)
            {
                countText.text = string.Format("{0}", count);
                badgeCG.alpha = 1;
            }
            else
            {
                badgeCG.alpha = 0;
            }
            prevCount = count;
        }
    }

    internal void SetKBInputText(string newInputString)
    {
        keyText.text = "[" + newInputString + "]";
    }

    private void OnMouseClick()
    {
        if (!isDisabled)
        {
            UIManager.instance.carouselUI.OpenCarouselMenu(myMenu);
        }
    }

    public void SetNormal()
    {
        icon.color = normalColor;
        keyText.color = normalColor;
        WELVEREL_Utils.ToggleAlpha(keyTextCG, true);
        WELVEREL_Utils.ToggleAlpha(badgeCG, prevCount > 0);
        topBar.color = normalTopBarColor;

        WELVEREL_Utils.ToggleAlpha(bgNormalCG, true);
        WELVEREL_Utils.ToggleAlpha(bgHighlightCG, false);
        WELVEREL_Utils.ToggleAlpha(bgInactiveCG, false);

        xfm.anchoredPosition = normalPosition;
        // Both SetNormal and SetHighlighted clear the disabled flag, so calling either one
        // re-enables clicks.
        isDisabled = false;
    }

    public void SetHighlighted()
    {
        icon.color = highlightedIconColor;
        keyText.color = highlightedTextColor;
        WELVEREL_Utils.ToggleAlpha(keyTextCG, true);
        WELVEREL_Utils.ToggleAlpha(badgeCG, prevCount > 0);
        topBar.color = normalColor;

        WELVEREL_Utils.ToggleAlpha(bgNormalCG, false);
        WELVEREL_Utils.ToggleAlpha(bgHighlightCG, true);
        WELVEREL_Utils.ToggleAlpha(bgInactiveCG, false);

        // For example, a normal position of (10, 0) with an offset of (0, 8) places the
        // highlighted icon at (10, 8).
        xfm.anchoredPosition = normalPosition + highlightedOffset;
        isDisabled = false;
    }

    /// <summary>
    /// Acts on transitions only. Disabling an icon that is already disabled changes nothing but the
    /// key hint, and enabling goes back through SetNormal, not the highlighted look.
    /// </summary>
    public void SetDisabled(bool disable)
    {
        // The key hint is hidden outright when a controller is in use. With keyboard and mouse it
        // follows the disabled state as it was before this call.
        if (!FlowManager.instance.useController)
        {
            WELVEREL_Utils.ToggleAlpha(keyTextCG, !isDisabled);
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(keyTextCG, false);
        }


        if (disable && !isDisabled)
        {
            icon.color = disabledColor;
            WELVEREL_Utils.ToggleAlpha(keyTextCG, false);
            WELVEREL_Utils.ToggleAlpha(badgeCG, false);
            topBar.color = disabledColor;

            WELVEREL_Utils.ToggleAlpha(bgNormalCG, false);
            WELVEREL_Utils.ToggleAlpha(bgHighlightCG, false);
            WELVEREL_Utils.ToggleAlpha(bgInactiveCG, true);

            xfm.anchoredPosition = normalPosition;
            isDisabled = true;
        }
        else if (!disable && isDisabled)
        {
            SetNormal();
        }
    }
}
