/*
 * Network action for interacting with a registered Interaction by ID. The client predicts pickup
 * rewards into cached playerChanges. The host runs the interaction, stamps the sender's network ID
 * on the info, adds pickup rewards to that player's inventory and notifies them, then relays the
 * info so clients replay it with the same instigator. If the interaction fails, a failure response
 * is sent.
 */
using System;
using System.Collections.Generic;
using Mirror;

[Serializable]
public class InteractAction : NetworkAction
{
    public InteractInfo info;

    public InteractAction() : base(NetworkActionType.Interact) { }

    public override NetworkActionInfo GetInfo() => info;

    public override List<NetworkInventorySlot> GetPlayerInventoryChanges()
    {
        if (playerChanges == null)
        {
            playerChanges = new List<NetworkInventorySlot>();

            // Unknown IDs and interactions that are not pickups predict no inventory change.
            if (Interaction.registry.TryGetValue(info.interactableID, out var interaction))
            {
                if (interaction.interactionType == Interaction.InteractionType.Pickup)
                {
                    //we have to assume we're getting the rewards
                    if (interaction.rewards != null)
                    {
                        for (int i = 0; i < interaction.rewards.Count; i++)
                        {
                            var reward = interaction.rewards[i];

                            if (reward != null)
                            {
                                Player.instance.inventory.CanAddResources(SaveState.GetIdForResInfo(reward.info), reward.quantity, playerChanges);
                            }
                        }
                    }
                }
            }
        }

        return playerChanges;
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        var player = NetworkMessageRelay.GetPlayer(sender, out bool isHost);

        // Interact runs the interaction on the host, so it has already taken effect before any
        // rewards are granted.
        bool success = info.Interact(out Interaction interaction, player.NetworkID);

        if (success)
        {
            // This is set only after success, so every client's ProcessOnClient uses the
            // instigator the host confirmed rather than a value the client sent.
            info.instigatingPlayerNetworkID = player.NetworkID;

            if (interaction.interactionType == Interaction.InteractionType.Pickup)
            {
                var inventory = NetworkMessageRelay.GetInventoryForPlayer(player, isHost);

                List<NetworkInventorySlot> inventoryChanges = new List<NetworkInventorySlot>();

                //we assume above that we're getting the rewards
                for (int i = 0; i < interaction.rewards.Count; i++)
                {
                    var data = interaction.rewards[i];

                    // Null entries are logged and skipped; they do not fail the action.
                    if (data == null || data.info == null)
                    {
                        UnityEngine.Debug.LogError(string.Format("Trying to award null resource as reward for {0}", data));
                        continue;
                    }

                    // Only rewards the inventory accepted are reported. If none fit, no
                    // notification is sent, but the interaction still succeeds and is relayed.
                    if (inventory.AddResources(data.info, data.quantity))
                    {
                        inventoryChanges.Add(data);
                    }
                }

                if (inventoryChanges.Count > 0)
                {
                    NetworkMessageRelay.instance.NotifyInventoryAdd(sender, inventoryChanges.ToArray());
                }
            }

            NetworkMessageRelay.instance.Interact(info);
        }
        else
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
        }

        return success;
    }
}
