/*
 * A log-menu card for one day's group of entries. Set stores the info and labels it "Day" plus the
 * zero-based day plus one, padded to three digits, so day 0 shows "001". It also wires hover, exit
 * and click to the LogUI menu reached through UIManager. Refresh reads selection, hover and
 * collapse state back from that menu, matching cards by day value.
 */
using TMPro;
using UnityEngine;
using static LogUI;

public class LogCategoryCard : CardUI<LogCategoryInfo>
{
    [SerializeField]
    private TextMeshProUGUI categoryLabel;

    [Header("Collapsability")]
    [SerializeField]
    private MouseInteraction expandCollapseButton;
    [SerializeField]
    private TextMeshProUGUI expandCollapseButtonText;

    [Header("State Notifiers")]
    [SerializeField]
    private CanvasGroup newGroup;
    [SerializeField]
    private CanvasGroup selectedCG;
    [SerializeField]
    private CanvasGroup hoveredCG;

    [SerializeField]
    private RectTransform xfm;

    public LogCategoryInfo currentInfo;

    public RectTransform rect => this.xfm;

    private LogUI menu => UIManager.instance.logMenu;

    public override void Set(LogCategoryInfo info)
    {
        this.currentInfo = info;

        WELVEREL_Utils.SetLocFormatString(this.categoryLabel, "Day {0}", (this.currentInfo.day + 1).ToString("D3"));

        // Only hover, hover-exit and click are wired; a click toggles this day's collapsed state
        // in the menu.
        SetCallbacks(
            new System.Action(MouseHover),
            new System.Action(ExitMouseHover),
            new System.Action(MouseClickExpand),
            null,
            null,
            null
        );
    }

    public void Refresh(bool hardRefresh, bool showNewFlag)
    {
        bool isCollapsed = menu.CardCollapsed(currentInfo);

        // Show selected / deselected.
        {
            bool isSelected = menu.selectedCategoryCard != null && menu.selectedCategoryCard.day == this.currentInfo.day;
            WELVEREL_Utils.ToggleAlpha(this.selectedCG, isSelected);

            // The "new" marker is hidden while this day is selected.
            WELVEREL_Utils.ToggleAlpha(this.newGroup, showNewFlag && !isSelected);
        }

        // Show / hide hover highlight.
        {
            bool isHovered = menu.hoveredCategoryCard != null && menu.hoveredCategoryCard.day == this.currentInfo.day;
            WELVEREL_Utils.ToggleAlpha(this.hoveredCG, isHovered);
        }

        if (hardRefresh)
        {
            // The collapse label is updated only on a hard refresh.
            this.expandCollapseButtonText.text = isCollapsed ? "[+]" : "[-]";
        }
    }

    public void SetOffset(float offsetY)
    {
        this.xfm.anchoredPosition = new Vector2(this.xfm.anchoredPosition.x, offsetY);
    }

    /// <summary>
    /// Height is the distance from the card's own y down to offsetY. Example: card at -40 and
    /// offsetY -190 give 150; if offsetY lies above the card, height falls back to 30.
    /// </summary>
    public void SetHeight(float offsetY)
    {
        float height = xfm.anchoredPosition.y - offsetY < 0f ? 30f : xfm.anchoredPosition.y - offsetY;
        this.xfm.sizeDelta = new Vector2(this.xfm.sizeDelta.x, height);
    }

    public override void Select(bool selected)
    {
        WELVEREL_Utils.ToggleAlpha(selectedCG, selected);
    }

    private void MouseClickExpand()
    {
        menu.ToggleCollapse(currentInfo);
    }

    private void MouseHover()
    {
        menu.SetCategoryHovered(currentInfo);
    }

    private void ExitMouseHover()
    {
        menu.SetCategoryHovered(null);
    }
}
