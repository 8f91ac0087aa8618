/*
 * Research core placement that adds no logic of its own: inventory prediction and host processing
 * both go through the BuildMachineAction helpers, using this action's ResearchCoreBuildInfo.
 */
using System.Collections.Generic;
using Multiplayer.Actions.NetworkActions;


public class ResearchCoreBuildAction : BuildMachineAction
{
    public ResearchCoreBuildInfo info;
    public ResearchCoreBuildAction() : base(NetworkActionType.BuildResearchCore)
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
