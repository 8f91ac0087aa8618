/*
 * Payload for a main-receiver signal change. Queue adds the narrative entry looked up from
 * signalID; any other value dequeues and ignores signalID. The host and clients both apply it
 * through ProcessOnClient.
 */
using Mirror;
using NaughtyAttributes;
using System;
using UnityEngine;
using static Interaction;

[Serializable]
public class MainReceiverInfo : NetworkActionInfo
{
    public enum ReceiverInteraction : int { Queue = 0, Dequeue = 1 }
    public ReceiverInteraction interaction;

    public int signalID;

    public override void ProcessOnClient()
    {
        if (interaction == ReceiverInteraction.Queue)
            MainReceiver.QueueSignal(SaveState.GetNarrativeEntryFromId(signalID));
        else
            MainReceiver.DequeueSignal();
    }

    public override string ToString()
    {
        return base.ToString() + ": tick: " + tick + " signalID: " + signalID + " action: " + interaction;
    }
}
