using Mirror;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ModifyMouseBufferAction : NetworkAction
{
    public EmptyNetworkInfo info;
    public int resID;
    public int quantity;
    public int inventorySlot;
    public bool isPickup;
    public bool clearBuffer;
    public SlotTransferMode mode;

    public ModifyMouseBufferAction() : base(NetworkActionType.MouseBuffer)
    {
        info = new EmptyNetworkInfo();
    }

    public override NetworkActionInfo GetInfo() => info;

    /// <summary>
    /// Cached. Pickup grows the buffer by quantity and a drop shrinks it.
    /// </summary>
    public override MouseBufferChange GetMouseBufferChange()
    {
        if (mouseBufferChange == null)
        {
            mouseBufferChange = new MouseBufferChange()
            {
                resID = resID,
                deltaQuantity = isPickup ? quantity : -quantity
            };
        }
        return mouseBufferChange;
    }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        if (playerChanges == null)
        {
            playerChanges = new List<NetworkInventorySlot>();

            //if this is a pickup, we need to remove resources
            //if this is a drop, we need to see if we can add to the inventory
            if (isPickup)
            {
                Player.instance.inventory.HasResources(resID, quantity, playerChanges);
            }
            else
            {
                Player.instance.inventory.CanAddResources(resID, quantity, playerChanges);
            }
        }

        return playerChanges;
    }

    /// <summary>
    /// Checked against the host's own inventory and buffer. A pickup needs the resources and a
    /// buffer that is empty (-1) or already holds resID.
    /// </summary>
    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        var player = NetworkMessageRelay.GetPlayer(sender, out bool isHost);

        // A ref local, so the changes below go straight into myInv.
        ref var inventory = ref NetworkMessageRelay.GetInventoryForPlayer(player, isHost).myInv;

        bool success;

        if (isPickup)
        {
            //the false just lets us know that this isn't a guess so we ignore warnings
            if (inventory.HasResources(resID, quantity) && (player.mouseBuffer.resID == -1 || player.mouseBuffer.resID == resID))
            {
                success = true;

                var removeAmount = quantity;

                // Takes from the chosen slot first when it holds resID. Any removeAmount left over
                // is then taken from anywhere in the inventory.
                if(inventory.VerifyContentsOfSlot(inventorySlot, resID, 1, out var unused))
                {
                    inventory.RemoveResourcesFromSlot(inventorySlot, out removeAmount, quantity, false);
                }

                if (removeAmount > 0)
                {
                    inventory.TryRemoveResources(resID, removeAmount);
                }

                ModifyMouseBuffer(true, player, ref inventory, false, resID, quantity);
            }
            else
            {
                success = false;
            }
        }
        else//We need to subtract the mouse buffer and add to inventory
        {
            // A drop needs the buffer to hold resID in at least this quantity, plus room in the
            // inventory.
            success = player.mouseBuffer.resID == resID && player.mouseBuffer.quantity >= quantity && inventory.CanAddResources(resID, quantity);

            if(success)
            {
                inventory.AddResourcesToSlot(resID, inventorySlot, out int remainder, quantity, true);

                if(remainder > 0)
                {
                    //The false means we're not guessing.  So if we fail to add this - that's an exploit
                    inventory.AddResourcesWithGrouping(resID, out int search, remainder, true);
                }

                ModifyMouseBuffer(false, player, ref inventory, clearBuffer, resID, quantity);
            }
        }

        if (success)
        {
            NetworkMessageRelay.instance.UpdateMouseBuffer(sender, player.mouseBuffer);
        }
        else
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }

    /// <summary>
    /// Adding a different resID replaces the buffer instead of merging. After a removal the count
    /// is clamped at 0, and an empty buffer is reset to resID -1.
    /// </summary>
    public static void ModifyMouseBuffer(bool adding, NetworkedPlayer player, ref Inventory playerInv, bool clearBuffer, int resID, int quantity)
    {
        if (adding)
        {
            //Just add to existing stacks
            if (player.mouseBuffer.resID == resID)
            {
                player.mouseBuffer.quantity += quantity;
            }
            else //Update the resource type
            {
                player.mouseBuffer.resID = resID;
                player.mouseBuffer.quantity = quantity;
            }
        }
        else
        {
            player.mouseBuffer.quantity -= quantity;

            //If we dump after we just move what is in there to inventory
            if(clearBuffer && player.mouseBuffer.quantity > 0)
            {
                // The leftover goes back into the inventory, so a drop with clearBuffer always
                // empties the buffer.
                playerInv.AddResources(player.mouseBuffer.resID, player.mouseBuffer.quantity, true);
                player.mouseBuffer.quantity = 0;
            }

            //clean it up if it empty
            if (player.mouseBuffer.quantity <= 0)
            {
                player.mouseBuffer.quantity = 0;
                player.mouseBuffer.resID = -1;
            }
        }
    }

    public override void Undo()
    {
        // A refused change gets no new count from the host, so the one still pending is dropped here.
        MouseCursorBuffer.instance.HandleCountChange(MouseCursorBuffer.instance.count, false);
    }

    public override string ToString()
    {
        return "ModifyMouseBufferAction: isPickup: " + isPickup + ", resID: " + resID + ", quantity: " + quantity + " clearBuffer: " + clearBuffer + " inventorySlot: " + inventorySlot;
    }
}
