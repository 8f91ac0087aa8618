/*
 * Connects StairsBuildInfo to the shared BuildMachineAction logic. Inventory prediction and host
 * processing call the base helpers with this info, and GetInfo returns it for relaying.
 */
using System.Collections.Generic;
using Multiplayer.Actions.NetworkActions;

public class StairsBuildAction : BuildMachineAction
{
    public StairsBuildInfo info;

    public StairsBuildAction() : base(NetworkActionType.BuildStairs)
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
