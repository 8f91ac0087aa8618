/*
 * Build action for a mass transit chain: it holds the chain build info and passes it to the shared
 * BuildMachineAction helpers for inventory prediction and host processing.
 */
using Mirror;
using System.Collections.Generic;
using Multiplayer.Actions.NetworkActions;

public class MassTransitChainBuildAction : BuildMachineAction
{
    public MassTransitChainBuildInfo info;

    public MassTransitChainBuildAction() : base(NetworkActionType.BuildMassTransitChain) { }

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
