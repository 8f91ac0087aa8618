/*
 * Shows one task row in the journal list and acts on it. Set fills title, time, progress and the
 * pin icon, and wires hover, exit, left click (pin toggle) and right click (stored toggle) to the
 * journal menu. Refresh recomputes the highlight from the menu's selected and hovered ids. It
 * colors the row by the first state that matches: completed, then highlighted, then priority, then
 * normal. Hovering or selecting records the task as acknowledged in GameState, which clears its
 * new flag.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class JournalTaskEntryCard : CardUI<JournalUI.TaskEntryInfo>
{
    [SerializeField] TextMeshProUGUI taskTitle;
    [SerializeField] CanvasGroup progressCG;
    [SerializeField] Image progressBG;
    [SerializeField] Image progressFill;
    [SerializeField] TextMeshProUGUI progressPercent;
    [SerializeField] TextMeshProUGUI time;
    [SerializeField] CanvasGroup pinBox;
    [SerializeField] CanvasGroup pinnedImage;

    [Header("Transform Settings")]
    [SerializeField] RectTransform xfm;

    [Header("State Notifiers")]
    [SerializeField] CanvasGroup newGroup;
    [SerializeField] CanvasGroup selectedCG;
    [SerializeField] CanvasGroup hoveredCG;

    [Space(10)]
    [SerializeField] Color normalTextColor;
    [SerializeField] Color normalFillBGColor;

    [SerializeField] Color priorityTextColor;
    [SerializeField] Color priorityFillBGColor;

    [SerializeField] Color highlightedTextColor;
    [SerializeField] Color highlightedFillBGColor;

    [SerializeField] Color completedTextColor;

    JournalUI menu => UIManager.instance.journalMenu;
    public RectTransform rect => xfm;

    public JournalUI.TaskEntryInfo currentInfo;
    public override void Set(JournalUI.TaskEntryInfo info)
    {
        WELVEREL_Utils.SetLocFormatString(taskTitle, info.questData.title);
        
        time.text = info.startTime;

        // Progress is hidden first and shown again only if the quest wants a bar. Completed tasks
        // force 100%; otherwise, for example, a progress of 0.456 rounds to 46%.
        WELVEREL_Utils.ToggleAlpha(progressCG, false);
        if(info.questData.ShowProgressBar())
        {
            WELVEREL_Utils.ToggleAlpha(progressCG, true);
            float percent = info.completed ? 1f : info.questData.EvaluateProgress();
            progressFill.fillAmount = percent;
            WELVEREL_Utils.SetLocFormatString(progressPercent, "{0}%", Mathf.RoundToInt(percent * 100f));
        }
        WELVEREL_Utils.ToggleAlpha(pinBox, !info.completed);
        WELVEREL_Utils.ToggleAlpha(pinnedImage, info.pinned);
        // The pin icon is tinted with the priority or normal text color to match the quest's tag.
        pinnedImage.GetComponent<Image>().color = info.questData.questTag.priority ? priorityTextColor : normalTextColor;

        currentInfo = info;
        SetCallbacks(MouseHover, ExitMouseHover, MouseLeftClick, MouseRightClick);
    }
    

    public void Refresh(bool hardRefresh, bool showNewFlag)
    {
        //hover/select alpha
        bool selectedState = menu.selectedEntryCard != null ? menu.selectedEntryCard.id == currentInfo.id : false;
        WELVEREL_Utils.ToggleAlpha(selectedCG, selectedState);
        bool hoveredState = menu.hoveredEntryCard != null ?  menu.hoveredEntryCard.id == currentInfo.id : false;
        WELVEREL_Utils.ToggleAlpha(hoveredCG, hoveredState);
        WELVEREL_Utils.ToggleAlpha(newGroup, showNewFlag);

        //text colors
        {
            // The style is reset on each refresh, so a task that is no longer completed loses its
            // strikethrough.
            taskTitle.fontStyle = FontStyles.Normal;
            if(currentInfo.completed)
            {
                // The completed branch leaves the progress background color as it was.
                taskTitle.color = completedTextColor;
                progressPercent.color = completedTextColor;
                time.color = completedTextColor;
                progressFill.color = completedTextColor;

                taskTitle.fontStyle = FontStyles.Strikethrough;
            }

            else if(hoveredState || selectedState)
            {
                taskTitle.color = highlightedTextColor;
                progressPercent.color = highlightedTextColor;
                time.color = highlightedTextColor;
                progressFill.color = highlightedTextColor;
                progressBG.color = highlightedFillBGColor;
            }
            else if(currentInfo.questData.questTag.priority)
            {
                taskTitle.color = priorityTextColor;
                progressPercent.color = priorityTextColor;
                time.color = priorityTextColor;
                progressFill.color = priorityTextColor;
                progressBG.color = normalFillBGColor;
            }
            else
            {
                taskTitle.color = normalTextColor;
                progressPercent.color = normalTextColor;
                time.color = normalTextColor;
                progressFill.color = normalTextColor;
                progressBG.color = normalFillBGColor;
            }
        }

        // Refresh updates only the bar values; progress visibility is set only in Set.
        if(currentInfo.questData.ShowProgressBar())
        {
            float percent = currentInfo.completed ? 1f : currentInfo.questData.EvaluateProgress();
            progressFill.fillAmount = percent;
            WELVEREL_Utils.SetLocFormatString(progressPercent, "{0}%", Mathf.RoundToInt(percent * 100f));
        }

        WELVEREL_Utils.ToggleAlpha(pinBox, !currentInfo.completed);
        WELVEREL_Utils.ToggleAlpha(pinnedImage, currentInfo.pinned);
        pinnedImage.GetComponent<Image>().color = currentInfo.questData.questTag.priority ? priorityTextColor : normalTextColor;

    }


    public void SetOffset(float offsetY)
    {
        // Falls back to this object's RectTransform when none was assigned.
        if (xfm == null)
            xfm = GetComponent<RectTransform>();

        xfm.anchoredPosition = new Vector2(xfm.anchoredPosition.x, offsetY);
    }

    public override void Hide()
    {
        if (canvasGroup != null)
        {
            WELVEREL_Utils.ToggleEverything(canvasGroup, false);
        }
    }

    public override void Show()
    {
        if (canvasGroup != null)
        {
            WELVEREL_Utils.ToggleEverything(canvasGroup, true);
        }
    }

    /// <summary>
    /// Selection only acknowledges the task, and the highlight is drawn by Refresh.
    /// </summary>
    public override void Select(bool selected)
    {
        if(selected)
        { 
            TryRemoveNewFlag();
        }
    }

    void MouseLeftClick()
    {
        menu.TogglePinnedTask(currentInfo);
    }

    void MouseRightClick()
    {
        menu.ToggleStoredTask(currentInfo);
    }

    void MouseHover()
    {
        menu.SetEntryHovered(currentInfo);
        TryRemoveNewFlag();
    }

    void ExitMouseHover()
    {
        menu.SetEntryHovered(null);
    }

    /// <summary>
    /// Does work only the first time for a task id. It records the id, hides the new overlay, tells
    /// the menu, and has GameState recount its new journal entries.
    /// </summary>
    void TryRemoveNewFlag()
    {
        if (!GameState.instance.acknowledgedQuestTasks.Contains(currentInfo.id))
        {
            GameState gs = GameState.instance;

            gs.acknowledgedQuestTasks.Add(currentInfo.id);
            WELVEREL_Utils.ToggleAlpha(newGroup, false);
            menu.TryRemoveNewFlag(currentInfo);

            gs.RefreshNumNewJournalEntries();
        }
    }
}
