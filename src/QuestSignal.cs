/*
 * Shows a quest waypoint beacon and a HUD marker at this object's position. They appear while its
 * quest is active, or while the journal-tracked quest is listed in the quest UI, and only when the
 * player and a visible HUD exist. LateUpdate compares this frame's visibility with the previous
 * one, and adds or removes the beacon only on a change. Frames during flow transitions are
 * skipped.
 */
using UnityEngine;

public class QuestSignal : MonoBehaviour
{
    [SerializeField]
    private QuestData quest;
    [SerializeField] 
    private GameObject hudMarker;
    [SerializeField]
    private QuestData journalTrackedQuest;

    /// <summary>
    /// Starts true, so a first frame with nothing to show removes the beacon and hides the marker.
    /// </summary>
    private bool wasVisible = true;

    public bool shouldSetVisible
    {
        get
        {
            if (Player.instance == null || quest == null)
            {
                return false;
            }

            if (UIManager.instance == null || !UIManager.instance.hud.isVisible)
            {
                return false;
            }

            bool isJournalTrackedQuest = journalTrackedQuest != null && UIManager.instance.questUI.CurrentQuests.Contains(journalTrackedQuest);

            bool visibleQuest = PlayerQuestSystem.instance.IsQuestActive(quest);

            return isJournalTrackedQuest || visibleQuest;
        }
    }

    private void LateUpdate()
    {
        if (FlowManager.isTransitioning)
        {
            return;
        }

        bool show = shouldSetVisible;

        if (!wasVisible && show)
        {
            WaypointManager.instance.OnAddQuestBeacon(transform.position, quest);
            WELVEREL_Utils.ToggleActive(hudMarker, true);
        }
        else if (wasVisible && !show)
        {
            WaypointManager.instance.OnRemoveQuestBeacon(quest);
            WELVEREL_Utils.ToggleActive(hudMarker, false);
        }

        wasVisible = show;
    }
}
