/*
 * A tab button for one tech category. InitButton must run first: it sets the labels, the starting
 * canvas-group visibility, the NEW badge and the mouse callbacks. A click asks the grid to show
 * this category, and each frame Update compares the grid's current category with this one to
 * choose the selected, hovered or unselected look. Grayed-out buttons ignore clicks, skip the
 * per-frame visuals and never show the badge.
 */
using TMPro;
using UnityEngine;

public class TechTreeCategoryButton : MouseInteraction
{
    [SerializeField] [Tooltip("Will be visible when the category is inactive and the player can't select it")]
    private CanvasGroup grayedOutCanvasGroup;

    [SerializeField] [Tooltip("Will be visible as the default state of the button if it's NOT inactive and not hovered")]
    private CanvasGroup unselectedCanvasGroup;

    [SerializeField] [Tooltip("Will be visible when the player is hovering their mouse over the button")]
    private CanvasGroup hoverCanvasGroup;

    [SerializeField] [Tooltip("Will be visible when the button is selected - when the associated category is shown in the tech tree")]
    private CanvasGroup selectedCategoryCanvasGroup;

    [SerializeField] [Tooltip("Will be visible when any of the nodes inside the category has a NEW indicator")]
    private CanvasGroup newNotificationBadge;

    [Space(10)]
    [SerializeField] [Tooltip("Will all be populated with the name of the associated category")]
    private TextMeshProUGUI[] categoryNames;

    /// <summary>
    /// NUM_CATEGORIES serves as a no-category value until InitButton assigns the real one.
    /// </summary>
    private Unlock.TechCategory _myCategory = Unlock.TechCategory.NUM_CATEGORIES;
    public Unlock.TechCategory myCategory => _myCategory;

    private bool grayedOut;
    private TechTreeGrid myGrid;

    private bool hovered;

    public void InitButton(TechTreeGrid gridUI, Unlock.TechCategory category, bool grayOut)
    {
        foreach (var catName in categoryNames)
            WELVEREL_Utils.SetLocFormatString(catName, category.ToString());

        _myCategory = category;
        myGrid = gridUI;
        grayedOut = grayOut;

        // Gray and unselected start as opposites, and hover starts off until the hovered flag
        // turns it on in Update.
        WELVEREL_Utils.ToggleEverything(grayedOutCanvasGroup, grayedOut);
        WELVEREL_Utils.ToggleEverything(hoverCanvasGroup, false);
        WELVEREL_Utils.ToggleEverything(unselectedCanvasGroup, !grayedOut);

        if (selectedCategoryCanvasGroup != null)
            WELVEREL_Utils.ToggleAlpha(selectedCategoryCanvasGroup, false);

        // The badge is evaluated only here, once per InitButton call, not every frame.
        UpdateNotificationState();

        SetCallbacks(
            mouseEnterCB: () => { SetHoverState(true); },
            mouseExitCB: () => { SetHoverState(false); },
            mouseLeftClickCB: () =>
            {
                // Grayed-out buttons swallow clicks, so the grid never switches to a locked
                // category.
                if (!grayedOut)
                    myGrid.InitForCategory(_myCategory);
            });
    }

    private void Update()
    {
        // Grayed-out buttons keep the state InitButton gave them.
        if (!grayedOut)
        {
            //if this category is the one shown in the grid, show the selected state
            if (selectedCategory)
            {
                WELVEREL_Utils.ToggleAlpha(selectedCategoryCanvasGroup, true);
            }
            else
            {
                WELVEREL_Utils.ToggleAlpha(selectedCategoryCanvasGroup, false);

                // Hover and unselected alphas change only while this category isn't selected;
                // while it is selected they keep their last values.
                WELVEREL_Utils.ToggleAlpha(hoverCanvasGroup, hovered);
                WELVEREL_Utils.ToggleAlpha(unselectedCanvasGroup, !hovered);
            }
        }
    }

    /// <summary>
    /// False before InitButton, because myGrid is still null.
    /// </summary>
    private bool selectedCategory => myGrid != null && myGrid.curCategory == _myCategory;

    private void SetHoverState(bool hover)
    {
        hovered = hover;
    }

    private void UpdateNotificationState()
    {
        if (newNotificationBadge != null)
            WELVEREL_Utils.ToggleEverything(newNotificationBadge, DoesHaveAnyNotifications());
    }

    private bool DoesHaveAnyNotifications()
    {
        if (grayedOut)
            return false;

        // Scans every unlock in the game; the first one in this category that needs a notification
        // is enough to return true.
        foreach (Unlock u in GameDefines.instance.unlocks)
            if (u.category == myCategory)
                if (u.ShouldShowNotification())
                    return true;

        return false;
    }
}
