/*
 * Moves every takeable resource from a set of machines into a player's inventory. For prediction,
 * GetInventoryChanges peeks each machine's resources without taking them. In one pass, it builds
 * both the per-machine removals and the player slots that would be filled. Both getters share that
 * result, which is built on the first call to either. On the host, ProcessOnHost empties the
 * machines through TakeAllInfo.TakeAll, adds each stack to the sender's inventory, reports the
 * stacks that fit and relays the take-all to clients.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static MultiplayerGameState;
using static NetworkMessageRelay;

[Serializable]
public class TakeAllAction : NetworkAction
{
    public TakeAllInfo info;

    public TakeAllAction() : base(NetworkActionType.TakeAll)
    {
        
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        if (playerChanges == null)
        {
            GetInventoryChanges();
        }

        return playerChanges;
    }

    public override Dictionary<uint, MachineInventoryChange> GetMachineInventoryChanges()
    {
        if (machineChanges == null)
        {
            GetInventoryChanges();
        }

        return machineChanges;
    }

    private void GetInventoryChanges()
    {
        // Both collections are rebuilt together, so the two getters always see the same pass.
        machineChanges = new Dictionary<uint, MachineInventoryChange>();
        playerChanges = new List<NetworkInventorySlot>();

        foreach (var id in info.machineIDs)
        {
            if (MachineManager.instance.GetRefFromId(id, out IMachineInstanceRef instanceRef))
            {
                // Every resolved ID must be an IResourceTakeable; otherwise this cast throws
                // InvalidCastException.
                var takeable = (IResourceTakeable)instanceRef;
                var resources = takeable.PeekResourcesToTake();

                if (resources.Count > 0)
                {
                    List<NetworkInventorySlot> changes = new List<NetworkInventorySlot>();

                    for (int i = 0; i < resources.Count; i++)
                    {
                        // Empty stacks get no removal entry, but slotIndex still records the
                        // stack's position i.
                        if (resources[i].count > 0)
                        {
                            changes.Add(new NetworkInventorySlot()
                            {
                                slotIndex = i,
                                resID = resources[i].id,
                                quantity = -resources[i].count
                            });
                        }

                        // CanAddResources is called for every position, including empty ones, with
                        // playerChanges passed as its output list.
                        Player.instance.inventory.CanAddResources(resources[i].id, resources[i].count, playerChanges);
                    }

                    // Machines with nothing to take get no entry. If machineIDs repeats an ID
                    // whose resources are non-empty, Add throws on the duplicate key.
                    machineChanges.Add(id, new MachineInventoryChange(0, changes));
                }
            }
        }
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        InventoryWrapper inventory = NetworkMessageRelay.GetInventoryForPlayer(sender);

        var allResources = info.TakeAll();
        List<NetworkInventorySlot> changes = new List<NetworkInventorySlot>();

        foreach(var res in allResources)
        {
            // Only stacks that AddResources accepts are reported to the sender.
            if (inventory.AddResources(res.info, res.count))
            {
                changes.Add(res);
            }
        }

        if (changes.Count > 0)
        {
            NetworkMessageRelay.instance.NotifyInventoryAdd(sender, changes.ToArray());
        }

        // The take-all is relayed even if nothing was added, and the method always returns true.
        NetworkMessageRelay.instance.TakeAllFromMachine(info);

        return true;
    }
}
