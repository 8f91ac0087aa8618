/*
 * Host-side handling of a client's request to loot a nexus: the request is refused, with a failure
 * message to the sender, unless a game is running, the claimed player is the sender's own player,
 * and the nexus ID resolves to a verified Nexus machine. Only then does the loot reach the game
 * state and get relayed onward.
 */
using UnityEngine;
public class MultiplayerGameLootNexusAction : NetworkAction
{
    public MultiplayerGameLootNexusInfo info;
    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public MultiplayerGameLootNexusAction() : base(NetworkActionType.MultiplayerGameLootNexus)
    {
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        var successfulLoot = true;

        // The game needs to be running for loots to happen
        if (!MultiplayerGameState.instance.IsGameRunning)
        {
            Debug.LogWarning($"[MultiplayerGameLootNexusAction] Trying to loot nexus but game isn't running?");
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        
        // Both checks must pass, so a valid player ID that belongs to a different connection is
        // refused like an unknown one.
        if (!GameState.instance.TryGetPlayerByNetId(info.playerID, out NetworkedPlayer lootingPlayer) || lootingPlayer != NetworkMessageRelay.GetPlayer(sender, out _))
        {
            Debug.LogWarning($"[MultiplayerGameLootNexusAction] Invalid playerId received: {info.playerID}");
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }
        
        //Check that we can get the nexus from the network ID and that it's valid

        if (!MachineManager.instance.GetRefFromId(info.nexusID, out IMachineInstanceRef nexusToLoot)
            || !nexusToLoot.Verify()
            || nexusToLoot.typeIndex != MachineTypeEnum.Nexus)
        {
            Debug.LogWarning($"[MultiplayerGameLootNexusAction] Invalid nexusID received: {info.nexusID}");
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }
        
        // Update points
        MultiplayerGameState.instance.LootNexusByPlayer(info);
        NetworkMessageRelay.instance.MultiplayerGameLootNexus(info);
        // Reaching this line always returns true, since successfulLoot is never changed.
        return successfulLoot;
    }
}
