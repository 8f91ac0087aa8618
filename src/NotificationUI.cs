/*
 * Builds the notification bar. On Start it registers itself with the UI manager's HUD and turns
 * off its raycaster; InitMenuIcons later lays out one icon per carousel menu and links each menu
 * to its icon. Highlights follow which menus are open, and SetVisibility pushes the canvas back
 * and blocks clicks while hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationUI : MonoBehaviour
{
    [SerializeField] private RectTransform iconContainerXfm;
    [SerializeField] private float iconSpacing;
    [SerializeField] private NotificationMenuIconUI[] icons;

    [SerializeField] private Canvas myCanvas;
    [SerializeField] private GraphicRaycaster myRaycaster;
    [SerializeField] private RectTransform topLevelRect;

    private int defaultCanvasOrder;

    protected void Start()
    {
        if (UIManager.instance == null) { Debug.LogError("No UIManager found when trying to register Notification Bar"); }

        else if (UIManager.instance.hud == null) { Debug.LogError("No HUD found when trying to register Notification Bar"); }

        UIManager.instance.hud.notificationBar = this;
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect);

        defaultCanvasOrder = myCanvas.sortingOrder;
        myRaycaster.enabled = false;
    }

    public void InitMenuIcons()
    {
        var carouselMenus = UIManager.instance.carouselUI.carouselMenus;

        // All icons are hidden first, so icons beyond the carousel menu count stay hidden. The
        // icons array must hold at least as many entries as there are menus.
        foreach (var icon in icons)
        {
            WELVEREL_Utils.ToggleAlpha(icon.canvasGroup, false);
        }

        float iconSize = icons[0].xfm.sizeDelta.x;
        var sd = iconContainerXfm.sizeDelta;
        // Every icon takes the first icon's width. With width 50, spacing 10 and four menus, the
        // container is 50*4 + 10*5 = 250 wide and the icons sit at x = 10, 70, 130, 190.
        sd.x = icons[0].xfm.sizeDelta.x * carouselMenus.Count + (iconSpacing * (carouselMenus.Count + 1));
        iconContainerXfm.sizeDelta = sd;

        float startingX = iconSpacing;

        for (int i = 0; i < carouselMenus.Count; i++)
        {
            var icon = icons[i];
            var menu = carouselMenus[i].myMenu;

            WELVEREL_Utils.ToggleAlpha(icon.canvasGroup, true);

            Vector2 pos = icon.xfm.anchoredPosition;
            pos.x = startingX;
            icon.xfm.anchoredPosition = pos;
            startingX = startingX + iconSpacing + iconSize;

            // The position is set before Set because Set stores the current anchored position as
            // the icon's resting place.
            icon.Set(menu);
            menu.menuIconUI = icon;
        }
    }

    public void RefreshCarouselButtonHighlights()
    {
        var carouselMenus = UIManager.instance.carouselUI.carouselMenus;
        for (int i = 0; i < carouselMenus.Count; i++)
        {
            var icon = icons[i];

            if (carouselMenus[i].myMenu.isOpen)
            {
                icon.SetHighlighted();
            }
            else
            {
                icon.SetNormal();
            }
        }
    }

    public void SetVisibility(bool isVisible)
    {
        // Hiding lowers the sorting order by two rather than disabling the canvas, and turns off
        // the raycaster so the bar stops taking clicks.
        myCanvas.sortingOrder = isVisible ? defaultCanvasOrder : defaultCanvasOrder - 2;
        myRaycaster.enabled = isVisible;
    }
}
