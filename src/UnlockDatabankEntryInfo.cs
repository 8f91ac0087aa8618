/*
 * Registers a databank entry in the game state by ID. The host passes an entry it has already
 * checked, while clients look the entry up themselves. A null or invalid entry is ignored and
 * returns false. The client path does not check whether the entry was already discovered.
 */
using System;
using UnityEngine;

[Serializable]
public class UnlockDatabankEntryInfo : NetworkActionInfo
{
    public int databankEntryID;

    public override void ProcessOnClient()
    {
        var databankEntry = SaveState.GetDatabankEntryFromId(databankEntryID);
        UnlockDatabankEntry(databankEntry);
    }

    public bool UnlockDatabankEntry(DatabankEntryData entry)
    {
        if (entry != null && entry.IsValid())
        {
            GameState.instance.RegisterDatabankEntry(entry);
            return true;
        }
        else
        {
            return false;
        }
    }

    public override string ToString()
    {
        return base.ToString() + " UnlockDatabankEntryInfo: tick: " + tick + ", databankEntryID: " + databankEntryID;
    }
}
