/*
 * Build action for placing several machines at once: it holds the placement info and passes it to
 * the shared BuildMachineAction helpers for inventory prediction and host processing.
 */
using Mirror;
using System.Collections.Generic;
using Multiplayer.Actions.NetworkActions;

public class MultiPlaceBuildAction : BuildMachineAction
{
    public MultiPlaceBuildInfo info;

    public MultiPlaceBuildAction() : base(NetworkActionType.MultiPlaceBuild) { }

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
