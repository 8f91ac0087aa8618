/*
 * Shows one category header in the journal's task list. Set stores the category and routes hover,
 * exit and click to the journal menu, which tracks hovered, selected and collapsed categories.
 * Refresh reads that menu state to toggle the selected, hovered and new overlays, and on a hard
 * refresh it updates the expand text. SetOffset and SetHeight let the list lay out cards
 * vertically.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class JournalCategoryCard : CardUI<JournalUI.TaskCategoryInfo>
{
    [SerializeField] TextMeshProUGUI categoryLabel;

    [Header("Collapsability")]
    [SerializeField] TextMeshProUGUI expandCollapseButtonText;

    [Header("State Notifiers")]
    [SerializeField] CanvasGroup newGroup;
    [SerializeField] CanvasGroup selectedCG;
    [SerializeField] CanvasGroup hoveredCG;
    [SerializeField] RectTransform xfm;

    public RectTransform rect => xfm;

    JournalUI menu => UIManager.instance.journalMenu;

    public JournalUI.TaskCategoryInfo currentInfo;

    public override void Set(JournalUI.TaskCategoryInfo info)
    {

        WELVEREL_Utils.SetLocFormatString(categoryLabel, info.label);
        currentInfo = info;

        SetCallbacks(MouseHover, ExitMouseHover, MouseClickExpand);
    }
    
    
    public void Refresh(bool hardRefresh, bool showNewFlag)
    {
        bool collapsed = menu.CardCollapsed(currentInfo);

        //hover/select alpha
        {
            // Cards are matched by label, not by reference, so categories sharing a label
            // highlight together.
            bool state = menu.selectedCategoryCard != null ? menu.selectedCategoryCard.label == currentInfo.label : false;

            WELVEREL_Utils.ToggleAlpha(selectedCG, state);
            // The new flag is hidden while the category is selected.
            WELVEREL_Utils.ToggleAlpha(newGroup, showNewFlag & !state);

            state = menu.hoveredCategoryCard != null ? menu.hoveredCategoryCard.label == currentInfo.label : false;
            WELVEREL_Utils.ToggleAlpha(hoveredCG, state);
        }

        if(hardRefresh)
            expandCollapseButtonText.text = collapsed ? "[+]" : "[-]";
    }

    public void SetOffset(float offsetY)
    {
        xfm.anchoredPosition = new Vector2(xfm.anchoredPosition.x, offsetY);
    }

    public void SetHeight(float offsetY)
    {
        // The height is the distance from this card's y down to offsetY, with 30 used when that
        // distance would be negative. Example: at y -100, offsetY -250 gives 150, while offsetY
        // -50 gives 30.
        float nextHeight = xfm.anchoredPosition.y - offsetY < 0 ? 30f : xfm.anchoredPosition.y - offsetY;
        xfm.sizeDelta = new Vector2(xfm.sizeDelta.x, nextHeight);
    }


    void MouseClickExpand()
    {
        menu.ToggleCollapse(currentInfo);
    }

    void MouseHover()
    {
        menu.SetCategoryHovered(currentInfo);
    }

    void ExitMouseHover()
    {
        menu.SetCategoryHovered(null);
    }

    /// <summary>
    /// Toggles only the selected overlay, and the next Refresh recomputes it from the menu's state.
    /// </summary>
    public override void Select(bool selected)
    {
        WELVEREL_Utils.ToggleAlpha(selectedCG, selected);
    }
}
