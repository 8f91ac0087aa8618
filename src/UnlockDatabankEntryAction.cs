/*
 * Validates a databank unlock on the host. The entry ID must resolve to a valid entry that has not
 * been discovered yet. The entry is then registered through the info object and relayed to
 * clients; any other case sends a failure, including a repeat request for the same entry.
 */
using System;

[Serializable]

public class UnlockDatabankEntryAction : NetworkAction
{
    public UnlockDatabankEntryInfo info;

    public UnlockDatabankEntryAction() : base(NetworkActionType.Databank)
    {

    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        // Starts false, so any failed check reaches the failure branch.
        bool success = false;

        var databankEntry = SaveState.GetDatabankEntryFromId(info.databankEntryID);
        if (databankEntry != null && databankEntry.IsValid() && 
            !GameState.instance.discoveredDatabankEntries.Contains(databankEntry))
        {
            success = info.UnlockDatabankEntry(databankEntry);
        }

        if (success)
        {
            NetworkMessageRelay.instance.UnlockDatabankEntry(info);
        }
        else
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }
}
