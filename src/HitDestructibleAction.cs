/*
 * Network action that damages destructible props. On the client, GetPlayerInventoryChanges
 * predicts the rewards the hit would give and caches them in playerChanges. On the host,
 * ProcessOnHost applies the hit to each listed prop, adds rewards from destroyed props to the
 * sender's inventory, and relays only the props that were actually hit to everyone. HandleResponse
 * plays an error sound and flashes the inventory-full HUD when the host refuses the action.
 */
using Mirror;
using PropStreaming;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HitDestructibleAction : NetworkAction
{
    public HitDestructibleInfo info;

    public HitDestructibleAction() : base(NetworkActionType.HitDestructible) { }

    public override NetworkActionInfo GetInfo() => info;

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        // The prediction is built once and cached, so later calls return the same list even if the
        // props have changed since.
        if (playerChanges == null)
        {
            playerChanges = new List<NetworkInventorySlot>();

            for (int i = 0; i < info.propLookups.Length; i++)
            {
                var propLookup = info.propLookups[i];

                if (PropManager.instance.GetDestructibleData(in propLookup, out DestructibleData destructibleData))
                {
                    // Only props this hit would destroy yield rewards; a hit that only damages a
                    // prop predicts no inventory change.
                    if (destructibleData.WouldBeDestroyed(propLookup, info.hitStrength))
                    {
                        for (int j = 0; j < destructibleData.rewards.Count; j++)
                        {
                            var reward = destructibleData.rewards[j];

                            if (reward != null)
                            {
                                // The playerChanges list is handed to CanAddResources to collect
                                // the predicted slot changes; the returned bool is not used here.
                                Player.instance.inventory.CanAddResources(SaveState.GetIdForResInfo(reward.resource), reward.quantity, playerChanges);
                            }
                        }
                    }
                }
            }
        }

        return playerChanges;
    }

    public override void HandleResponse(bool success)
    {
        base.HandleResponse(success);

        if (!success)
        {
            Player.instance.audio.error.PlayRandomClip(true);
            UIManager.instance.hud.FlashInventoryFull();
        }
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        // If any array is missing, the whole action is rejected and the sender gets a failure
        // message.
        if (info == null || info.propLookups == null || info.impactPos == null)
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        var inventory = NetworkMessageRelay.GetInventoryForPlayer(sender);

        List<NetworkInventorySlot> inventoryChanges = new List<NetworkInventorySlot>();
        bool gaveReward = false;

        List<InstanceLookup> propLookups = new List<InstanceLookup>();
        List<Vector3> impactPointsList = new List<Vector3>();

        for (int i = 0; i < info.propLookups.Length; i++)
        {
            bool destroyed;
            DestructibleData destructibleData;

            // On the host, HitDestructible both checks the index and applies the damage. A false
            // result means the index was out of range for either array or the lookup had no
            // destructible data.
            if (info.HitDestructible(out destroyed, i, out destructibleData))
            {
                // gaveReward is set as soon as a destroyed prop has rewards, even if the inventory
                // accepts none of them, so the response can carry an empty array.
                if (destroyed && destructibleData.rewards != null && destructibleData.rewards.Count > 0)
                {
                    gaveReward = true;

                    foreach (DestructibleReward reward in destructibleData.rewards)
                    {
                        if (reward != null)
                        {
                            if (inventory.AddResources(reward.resource, reward.quantity))
                            {
                                inventoryChanges.Add(reward);
                            }
                        }
                    }
                }

                // Kept lookups and impact points are added in pairs so the two arrays stay aligned
                // index by index.
                propLookups.Add(info.propLookups[i]);
                impactPointsList.Add(info.impactPos[i]);
            }
        }

        if (gaveReward)
        {
            NetworkMessageRelay.instance.HitDestructableResponse(sender, inventoryChanges.ToArray());
        }

        bool success = propLookups.Count > 0;//If this is 0, then we just did a pointless update - and we want to warn the user!
        if (!success)
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return success;
        }

        // The info is cut down in place to just the successful hits before it is relayed, so
        // clients replay only those. For example, with 3 lookups where the second has no
        // destructible data, the relayed info holds 2 entries.
        info.propLookups = propLookups.ToArray();
        info.impactPos = impactPointsList.ToArray();
        NetworkMessageRelay.instance.HitDestructable(info);

        return success;
    }
}
