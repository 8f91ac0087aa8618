/*
 * Spends one repair kit to repair a machine. The host checks that the sender's inventory holds a
 * kit, removes one, repairs the machine locally through the info and broadcasts it; otherwise it
 * sends a failure to the sender. On the client, HandleResponse unequips the kit once the last one
 * is used.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RepairAction : NetworkAction
{
    public RepairInfo info;
    public RepairAction() : base(NetworkActionType.RepairMachine)
    {
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        if(playerChanges == null)
        {
            Player.instance.inventory.HasResources(Player.instance.equipment.repairKit.info, 1);
        }
        return playerChanges;
    }

    public override void HandleResponse(bool success)
    {
        base.HandleResponse(success);
        // Runs after the base call, which has already called Undo on failure.
        EquippableResourceInfo repairKitInfo = Player.instance.equipment.repairKit.info;
        // Only a successful repair can leave the kit count at zero.
        if (success && Player.instance.inventory.GetResourceCount(repairKitInfo) <= 0)
        {
            //They just used the last one, unequip
            repairKitInfo.OnUnequip();
        }
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        InventoryWrapper inv = NetworkMessageRelay.GetInventoryForPlayer(sender);
        // The kit type comes from the host's own Player equipment, while the count comes from the
        // sender's inventory.
        var repairKitInfo = Player.instance.equipment.repairKit.info;
        var success = inv.GetResourceCount(repairKitInfo) > 0;
        if(success)
        {
            inv.TryRemoveResources(repairKitInfo, 1);
            // The host repairs its own copy before broadcasting, keeping its state in step with
            // clients.
            info.ProcessOnClient();
            NetworkMessageRelay.instance.RepairMachine(info);
            return success;
        }
        else
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return success;
        }
    }
}
