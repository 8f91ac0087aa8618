/*
 * A signal condition that, on each evaluation, queues the configured narrative entry at the main
 * receiver through a network action and returns true. signalEntry must be set, because its id is
 * read unconditionally.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
[ConditionCategory("Signals")]
public class TriggerSignal : SimpleIfCondition
{
    [SerializeField]
    private NarrativeEntryData signalEntry;

    public override string name => "Trigger Signal";

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        MainReceiverAction request = new MainReceiverAction();
        request.info = new MainReceiverInfo();
        request.info.interaction = MainReceiverInfo.ReceiverInteraction.Queue;
        request.info.signalID = signalEntry.uniqueId;
        NetworkMessageRelay.instance.SendNetworkAction(request);
        return true;
    }
}
