/*
 * Network action for building an HVC machine: it holds the build info and passes it to the shared
 * BuildMachineAction helpers that predict inventory changes and process the build on the host.
 */
using Mirror;
using System.Collections.Generic;
using Multiplayer.Actions.NetworkActions;

public class HVCBuildAction : BuildMachineAction
{
    public HvcBuildInfo info;

    public HVCBuildAction() : base(NetworkActionType.BuildHVC) { }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        return GetPlayerInventoryChanges(info);
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        return ProcessOnHost(info, sender);
    }
}
