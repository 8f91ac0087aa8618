/*
 * Applies the host's quest state. The first numStarted ids in questIDs are started and the
 * remaining ones are completed.
 */
using System;
using UnityEngine;

[Serializable]
public class QuestStatusInfo : NetworkActionInfo
{
    public int[] questIDs;
    public int numStarted;
    public override void ProcessOnClient()
    {
        //Need to update the states.
        for (int i = 0; i < questIDs.Length; i++)
        {
            int id = questIDs[i];
                // For example, ids [4, 9, 2] with numStarted 1 start quest 4 and complete 9 and 2;
                // a numStarted of 0 completes all of them.
                if (i < numStarted)
                {
                    //start, not complete
                    PlayerQuestSystem.instance.StartQuest(SaveState.GetQuestFromId(id));
                }
                else
                {
                    PlayerQuestSystem.instance.CompleteQuest(SaveState.GetQuestFromId(id));
                }
        }
    }
}
