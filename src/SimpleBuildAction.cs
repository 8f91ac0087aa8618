/*
 * Connects SimpleBuildInfo to the shared BuildMachineAction logic. Both the player inventory
 * prediction and the host processing call the base helpers with this info, and GetInfo returns the
 * same object for relaying.
 */
using System.Collections.Generic;
using Multiplayer.Actions.NetworkActions;

public class SimpleBuildAction : BuildMachineAction
{
    public SimpleBuildInfo info;

    public SimpleBuildAction() : base(NetworkActionType.BuildSimple)
    {
       
    }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        return GetPlayerInventoryChanges(info);
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        return ProcessOnHost(info, sender);
    }

}
