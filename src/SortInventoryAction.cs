/*
 * Handles an inventory sort on the host. A negative inventoryIndex means the sender's own
 * inventory, which is sorted and consolidated on the host. A client sender is then flagged for an
 * inventory refresh, and nothing is relayed. A non-negative index sorts a machine inventory
 * through SortInventoryInfo and relays it to clients, or sends a failure if the machine ID doesn't
 * resolve.
 */
using System;
using UnityEngine;

[Serializable]
public class SortInventoryAction : NetworkAction
{
    public SortInventoryInfo info;

    public SortInventoryAction() : base(NetworkActionType.Sort)
    {
       
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        bool success = true;

        // Player inventory sorts never fail and are not broadcast.
        if (info.inventoryIndex < 0)
        {
            var player = NetworkMessageRelay.GetPlayer(sender, out bool isHost);
            NetworkMessageRelay.GetInventoryForPlayer(player, isHost).SortAndConsolidate();

            if(!isHost)
            {
                player.flagForInvRefresh = true;
            }
        }
        else if (info.SortMachineInventory())
        {
            NetworkMessageRelay.instance.SortInventory(info);
        }
        else
        {
            success = false;
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }
}
