/*
 * Handles a prop scan on the host. GetPlayerInventoryChanges predicts the slots the local
 * inventory would gain from a recipe fragment's fixed rewards, and builds that list once in
 * playerChanges. ProcessOnHost runs the scan through ScanInfo.ScanFragment. On success, it records
 * the scanning player, adds each returned reward to that player's inventory, tells the player what
 * was actually added and relays the scan to clients. On failure, it sends a failure for this
 * action ID.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScanAction : NetworkAction
{
    public ScanInfo info;

    public ScanAction() : base(NetworkActionType.Scan)
    {

    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        // The list is built only on the first call; later calls return the cached list, even when
        // it is empty.
        if(playerChanges == null)
        {
            playerChanges = new List<NetworkInventorySlot>();

            // Only recipe fragments produce a prediction; any other scannable, or a type with no
            // scannable data, yields an empty list.
            if(PropStreaming.PropManager.instance.GetScannableData(in info.lookup.typeID, out var scannableData) 
                && scannableData.isRecipeFragment)
            {
                // A fragment with no unlock counts as rewarding. One with an unlock is predicted
                // only while the tech tree reports that it would still give rewards.
                if (scannableData.unlock == null || TechTreeState.instance.WouldGiveRewards(scannableData.unlock.uniqueId))
                {
                    foreach (var reward in scannableData.altRewards)
                    {
                        // Known-ingredient rewards are left out of the prediction, so only
                        // fixed-quantity rewards are listed.
                        if (reward != null && !reward.giveAsKnownIngredients)
                        {
                            Player.instance.inventory.CanAddResources(SaveState.GetIdForResInfo(reward.info), reward.quantity, playerChanges);
                        }
                    }
                }
            }
        }

        return playerChanges;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        bool success = true;
        var player = NetworkMessageRelay.GetPlayer(sender, out bool isHost);

        // This overwrites the initial true. rewards stays null when the scan unlocked tech or the
        // prop type had no scannable data.
        success = info.ScanFragment(out var rewards, player.NetworkID);

        if (success)
        {
            // Set only after a successful scan, so the relayed info tells clients who triggered
            // it.
            info.instigatingPlayerNetworkID = player.NetworkID;

            if(rewards != null)
            {
                List < NetworkInventorySlot > changes = new List<NetworkInventorySlot>();
                var inventory = NetworkMessageRelay.GetInventoryForPlayer(sender);

                foreach (var reward in rewards)
                {
                    if(reward.info == null)
                    {
                        continue;
                    }

                    if (reward.giveAsKnownIngredients)
                    {
                        // Each known ingredient is expanded into one list entry per unit, which is
                        // the ingredient quantity times the reward quantity. Example: known {A×2,
                        // B×1} with reward.quantity 3 gives six A entries and three B entries, so
                        // count is 9.
                        var known = reward.info.GetKnownIngredients();
                        List<ResourceInfo> ingredientList = new List<ResourceInfo>();
                        int count = 0;

                        foreach(var k in known)
                        {
                            count += k.quantity * reward.quantity;

                            for(int i = 0; i < k.quantity * reward.quantity; i++)
                            {
                                ingredientList.Add(k.ingredient);
                            }
                        }

                        // count always equals ingredientList.Count, so toAdd has exactly one flag
                        // per expanded entry.
                        var toAdd = WELVEREL_Utils.ShuffledBools(count, 0.4f);

                        for (int i = 0; i < ingredientList.Count; i++)
                        {
                            // Units are added one at a time, so a failed add drops only that unit
                            // from the reported changes.
                            if (toAdd[i] && inventory.AddResources(ingredientList[i], 1))
                            {
                                changes.Add(ingredientList[i]);
                            }
                        }
                    }
                    else if (inventory.AddResources(reward.info, reward.quantity))
                    {
                        // A fixed reward is reported only if AddResources accepts its whole
                        // quantity in one call.
                        changes.Add(reward);
                    }
                }

                // No notification is sent when nothing was added.
                if (changes.Count > 0)
                {
                    NetworkMessageRelay.instance.NotifyInventoryAdd(sender, changes.ToArray());
                }
            }

            // Every successful scan is relayed, whether or not it produced rewards.
            NetworkMessageRelay.instance.ScanFragment(info);
        }
        else
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }
}
