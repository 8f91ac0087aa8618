/*
 * Fills the journal's detail panel for one task with its localized title, description and start
 * time. The pinned overlay follows the task, and the beacons overlay is always hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class JournalTaskDetailPanel : CardUI<JournalUI.TaskEntryInfo>
{
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI description;
    [SerializeField] TextMeshProUGUI time;
    [SerializeField] CanvasGroup pinnedStatusCG;
    [SerializeField] CanvasGroup beaconsCG;
    [SerializeField] Image questImage;

    public override void Set(JournalUI.TaskEntryInfo info)
    {
        WELVEREL_Utils.SetLocFormatString(title, info.questData.title);
        
        WELVEREL_Utils.SetLocFormatString(description, info.questData.GetDisplayText());
        time.text = info.startTime;

        WELVEREL_Utils.ToggleAlpha(pinnedStatusCG, info.pinned);
        WELVEREL_Utils.ToggleAlpha(beaconsCG, false);

        // A quest without a sprite keeps whatever image the panel showed before.
        if(info.questData.sprite != null)
        {
            questImage.sprite = info.questData.sprite;
        }
    }
}
