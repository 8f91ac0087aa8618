using Mirror;
using UnityEngine;

/// <summary>
/// Wrapper class for <see cref="Inventory"/> that is meant to be stored as an instance on the player.
/// This class has all the additional player-specific inventory logic (going between network stuff and inventory stuffs, broadcasting these updates, etc.).
/// </summary>
[System.Serializable]
public class PlayerInventory : InventoryWrapper
{
    /// <summary>
    /// Rebuilds the whole local inventory from the host's networked copy. The host already holds
    /// the authoritative state, so this returns at once when a server is running.
    /// </summary>
    public void HardRefreshFromNetwork()
    {
        if (NetworkServer.active)
            return;
        
        // The slots are cleared before refilling. Without this, stacks that are gone on the host
        // would stay behind locally.
        myInv.InitData();

        foreach (NetworkInventorySlot slot in Player.instance.networkedPlayer.networkedInventory.Values)
        {
            // Any overflow that does not fit is dropped, and the final false argument is passed
            // as-is for every slot.
            myInv.AddResourcesToSlot(slot.resID, slot.slotIndex, out int extra, slot.quantity, false);
        }

        myInv.UpdateConsolidatedNumSlots();
    }

    #region Network

    /// <summary>
    /// Converts the inventory to an array of <see cref="NetworkInventorySlot"/>s that gets sent to the server.
    /// These diffs are then checked by the server and applied to the player if they are legal.
    /// </summary>
    public NetworkInventorySlot[] ToNetworkDiffs()
    {
        // Returns null rather than an empty array when there is no networked player, so callers
        // need to check for both.
        if (Player.instance == null || Player.instance.networkedPlayer == null)
            return null;
        
        System.Collections.Generic.List<NetworkInventorySlot> diff = new System.Collections.Generic.List<NetworkInventorySlot>();
        var networkInv = Player.instance.networkedPlayer.networkedInventory;
        int numSlots = myInv.numSlots;

        // Only local slots below numSlots are walked. A networked entry at a higher index is never
        // reported.
        for (int i = 0; i < numSlots; i++)
        {
            ref var myStack = ref myInv.myStacks[i];

            // Empty inventory slot
            if (myStack.isEmpty)
            {
                // A resID of -1 marks a networked slot as already empty. An empty local slot is
                // only sent when the host still thinks it holds something, which keeps the diff
                // minimal.
                if (networkInv.TryGetValue(i, out var networkCopy) && networkCopy.resID != -1)
                {
                    // Let the network copy know that this slot is empty now
                    diff.Add(new NetworkInventorySlot{ slotIndex = i, resID = -1, quantity = 0});
                }
            }
            else // Non-empty inventory slot
            {
                // A slot is listed only when its id or count differs. For example, local 5 wood
                // against networked 3 wood gives one entry with quantity 5, the new total rather
                // than the difference.
                if (networkInv.TryGetValue(i, out var networkCopy)) // Slot is in both inventories (add only if mismatching)
                {
                    if (networkCopy.resID != myStack.id || networkCopy.quantity != myStack.count)
                        diff.Add(new NetworkInventorySlot{ slotIndex = i, resID = myStack.id, quantity = myStack.count});
                }
                else // Slot is only in our local inventory. Add it.
                    diff.Add(new NetworkInventorySlot{ slotIndex = i, resID = myStack.id, quantity = myStack.count});
            }
        }

        return diff.ToArray();
    }
    
    /// <summary>
    /// Sets a slot in this inventory via a network packet. The server sends these when it approves inventory changes.
    /// Shouldn't ever be run on the host (the server), since they'll already have the inventory state.
    /// </summary>
    /// <param name="onHost">True if this method is running on a host (the server + client), false otherwise.</param>
    public void SetFromNetwork(NetworkInventorySlot slot, bool onHost)
    {
        ref ResourceStack[] myInvStacks = ref myInv.myStacks;
        int slotIndex = slot.slotIndex;
        bool myInvUpdated = false;

        // The inventory grows until the incoming index fits, so a packet for slot 12 on a 10-slot
        // inventory expands it first.
        while (slotIndex >= myInv.numSlots)
            myInv.ExpandInventoryForPlayer();
        
        // The inventory entry is now empty, and we need to remove the current stack
        if (slot.quantity == 0 && !myInvStacks[slotIndex].isUnassigned && !myInvStacks[slotIndex].isEmpty)
        {
            myInvUpdated = true;
            myInv.RemoveResourcesFromSlot(slotIndex, myInvStacks[slotIndex].count);
        }
        else
        {
            // Our inventory already has this stack in the same slot. Add to it or remove from it.
            if (myInvStacks[slotIndex].id == slot.resID)
            {
                // The server sends absolute totals, so only the difference is applied. For
                // example, local 3 and server 7 adds 4.
                if (myInvStacks[slotIndex].count < slot.quantity)
                {
                    int extra;
                    myInv.AddResourcesToSlot(slot.resID, slotIndex, out extra, slot.quantity - myInvStacks[slotIndex].count, true);
                    myInvUpdated = true;
                }
                else if (myInvStacks[slotIndex].count > slot.quantity)
                {
                    myInvUpdated = true;
                    myInv.RemoveResourcesFromSlot(slotIndex, myInvStacks[slotIndex].count - slot.quantity);
                }
            }
            else
            {
                // A zero quantity for a different id falls through with nothing to do.
                if (slot.quantity > 0)
                {
                    // An unassigned slot can be filled directly. An assigned slot holding another
                    // resource is a conflict and gets emptied first.
                    if (myInvStacks[slotIndex].isUnassigned)
                    {
                        myInvUpdated = true;
                        myInv.AddResourcesToSlot(slot.resID, slotIndex, out _, slot.quantity, true);
                    }
                    else
                    {
                        myInvUpdated = true;
                        Debug.Log("Conflict between network and local inventories. Local inventory:");
                        NetworkedPlayer.DisplayInventory(this, false);
                        Debug.Log("Server inventory:");
                        NetworkedPlayer.DisplayInventory(Player.instance.networkedPlayer.networkedInventory.Values, false);
                        // We have a different resource in this slot! Despawn it and then add the new stack.
                        myInv.RemoveResourcesFromSlot(slotIndex, myInvStacks[slotIndex].count);
                        myInv.AddResourcesToSlot(slot.resID, slotIndex, out _, slot.quantity, true);
                    }
                }
            }
        }
        // Runs even when nothing changed, so the consolidated count always matches the stacks
        // afterwards.
        myInv.UpdateConsolidatedNumSlots();
    }

    #endregion

    public override void OnAddedResource(int resId)
    {
        myInv.UpdateConsolidatedNumSlots();
        
        // Each resource is auto-placed at most once. Passive or other non-equippable ids are
        // recorded so that later pickups skip this whole routine.
        if (_previouslyEquippedResources.Contains(resId))
            return;


        ResourceInfo res = SaveState.GetResInfoFromId(resId);
        var isEquippable = res != null && res.equippable && !((EquippableResourceInfo) res).isPassiveEquipment;
        var isValidForPlacement = res != null && (isEquippable || res.buildable) && !Player.instance.toolbar.HasResourceEquipped(res);

        if (res != null)
            PlayerQuestSystem.instance.OnPickupResource(res);

        // Equippable resources are not recorded here. Once the one already on the toolbar is
        // removed, the next pickup can place it again.
        if (!isValidForPlacement)
        {
            // Don't add to the list of previously-equipped resources -- since it's not a valid resource, it can just be re-added back once it becomes valid.
            if (!isEquippable)
                _previouslyEquippedResources.Add(resId);
            
            return;
        }
        
        Vector2Int firstFreeSpace = Player.instance.toolbar.GetFirstNullIndexInAllToolbars();
        // There's a toolbar slot that exists, so make the new slot this resource. The rest of this is setting the toolbar key.
        if (firstFreeSpace.x >= 0 && firstFreeSpace.y >= 0)
        {
            if (!isEquippable)
                _previouslyEquippedResources.Add(resId);
            
            // First, set the resource in the toolbar and refresh things.
            Player.instance.toolbar.SetToolbarKey(firstFreeSpace.y, firstFreeSpace.x, res);
            Player.instance.toolbar.RefreshToolbars();
            Player.instance.toolbar.MarkForRefresh();
            
            // After the toolbar entries are set and refreshed, equip the resource IF it's valid for equipping
            Player.instance.toolbar.TryEquipResource(res);
            // Only equippable resources get selected. Buildables are just placed on the toolbar
            // key.
            if (isEquippable)
                Player.instance.toolbar.Select(firstFreeSpace.y, showArrow: false, firstFreeSpace.x);
        }
    }

    public override void OnRemovedResource(int resId)
    {
        myInv.UpdateConsolidatedNumSlots();
        ResourceInfo res = SaveState.GetResInfoFromId(resId);

        // Consumable equippables keep their toolbar key even after the last one is used. Reusable
        // tools are cleared from every toolbar once none are left.
        if (res.equippable && !((EquippableResourceInfo) res).consumable)
        {
            if (!myInv.HasResources(resId, 1))
            {
                for (int i = 0; i < Player.instance.toolbar.numToolbars; i++)
                {
                    int infoSetIndex = Player.instance.toolbar.GetInfoSetIndex(res, i);

                    if (infoSetIndex >= 0)
                        Player.instance.toolbar.SetToolbarKey(infoSetIndex, i, null);
                }
            }
        }
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        Player.instance.toolbar.MarkForRefresh();
        Player.instance.toolbar.ui.Refresh();
        Player.instance.builder.CursorUI.Refresh();

        if (UIManager.instance.inventoryCraftingMenu.isOpen)
            UIManager.instance.inventoryCraftingMenu.Refresh();
    }
}
