/*
 * A trigger condition that, when evaluated, sends a network request to unlock the configured
 * databank entry if it is not yet discovered. It returns true in every case.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
[ConditionCategory ("Trigger")]
public class TriggerDatabankEntry : SimpleIfCondition
{
    [SerializeField]
    private DatabankEntryData databankEntry;

    public override string name => "Trigger Databank Entry";

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        if (databankEntry != null && !GameState.instance.discoveredDatabankEntries.Contains(databankEntry)) // We don't want to unlock an already unlocked entry (which would just spam the network)
        {
            UnlockDatabankEntryAction request = new UnlockDatabankEntryAction();
            request.info = new UnlockDatabankEntryInfo();
            request.info.databankEntryID = databankEntry.uniqueId;
            NetworkMessageRelay.instance.SendNetworkAction(request);
        }
        else if (databankEntry == null)
        {
            Debug.LogError(name + " does not have a DatabankEntry set");
        }
        else if (GameState.instance.discoveredDatabankEntries.Contains(databankEntry))
        {
            Debug.LogError(name + " with set DatabankEntry " + databankEntry.name + ". Entry already discovered.");

        }

        return true;
    }
}
