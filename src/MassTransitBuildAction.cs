/*
 * Build action for mass transit pieces. It extends the shared machine-build flow with an extra
 * check on cable cost and, on the client, a post-build callback to the MassTransitBuilder.
 */
using Mirror;
using System.Collections.Generic;
using Multiplayer.Actions.NetworkActions;

public class MassTransitBuildAction : BuildMachineAction
{
    public MassTransitBuildInfo info;

    public MassTransitBuildAction() : base(NetworkActionType.BuildMassTransit) { }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        return GetPlayerInventoryChanges(info);
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool CheckForResources(NetworkedPlayer player, bool isHost, bool cheating, bool actuallyTake = false)
    {
        // Cheating skips both this cable check and the base check.
        if (cheating)
            return true;

        var cableCount = 0;
        var messageInfo = info;

        if (messageInfo != null)
        {
            // One unit of resourceCostID is needed per cable ID, minus one when erasedCableId is
            // set; for example, 4 cables with one erased need 3.
            cableCount = messageInfo.cableIds.Count;
            if (messageInfo.erasedCableId != 0)
                cableCount--;
        }

        if (cableCount > 0)
        {
            if (!NetworkMessageRelay.GetInventoryForPlayer(player, isHost).HasResources(resourceCostID, cableCount))
                return false;
        }

        // This cable check never removes anything itself; it only gates the base check, which
        // receives actuallyTake.
        return base.CheckForResources(player, isHost, cheating, actuallyTake);
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        return ProcessOnHost(info, sender);
    }

    public override void HandleResponse(bool success)
    {
        base.HandleResponse(success);

        var builder = Player.instance.builder.CurrentBuilder as MassTransitBuilder;
        if (builder != null)
        {
            // The builder is told about the machine at nextCableChainPoint, with a flag set on
            // failure. When no machine is found there, or the current builder is another type,
            // PostBuild gets 0 and true.
            if (GridManager.instance.TryGetMachine(info.nextCableChainPoint, out var machineRef))
                builder.PostBuild(machineRef.instanceId, !success);
            else
                builder.PostBuild(0, true);
        }
        else
        {
            (Player.instance.builder.GetBuilderForType(BuilderInfo.BuilderType.MassTransitBuilder) as MassTransitBuilder).PostBuild(0, true);
        }
    }
}
