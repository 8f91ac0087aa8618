using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runner of the loot game. Every tick it checks, for each player in the game, whether they stand
/// in a loot nexus that holds points and times how long they stay; the local player asks the host
/// to loot once their timer reaches the game's TimeToLootNexus. A loot (on the host, then on every
/// client) gives the points, empties the nexus and restarts the timers of everyone in it.
/// </summary>
public class MultiplayerGameLootRuntimeState : MultiplayerGameRuntimeState
{
    /// <summary>
    /// One player's stay in a loot nexus.
    /// </summary>
    public class PlayerInNexusTimer
    {
        public bool IsInNexus;
        public uint NexusId;
        /// <summary>
        /// Seconds spent in the current nexus while it held points.
        /// </summary>
        public float Timer;
        /// <summary>
        /// Set once the loot action was sent, so it goes out once per stay.
        /// </summary>
        public bool LootRequested;

        public void Reset()
        {
            Timer = 0f;
            LootRequested = false;
        }

        public void CopyFrom(PlayerInNexusTimer src)
        {
            IsInNexus = src.IsInNexus;
            NexusId = src.NexusId;
            Timer = src.Timer;
            LootRequested = src.LootRequested;
        }
    }

    /// <summary>
    /// By player net id, for every player of the game.
    /// </summary>
    public Dictionary<uint, PlayerInNexusTimer> PlayerData = new Dictionary<uint, PlayerInNexusTimer>();

    public override void OnGameStart(MultiplayerGameData data, MultiplayerGameInfo info)
    {
        base.OnGameStart(data, info);
        PlayerData.Clear();
        MultiplayerGameState.PlayerState[] players = MultiplayerGameState.instance.RuntimeState.Players;
        for (int i = 0; i < players?.Length; i++)
        {
            PlayerData[players[i].PlayerNetId] = new PlayerInNexusTimer();
        }
    }

    public override void Update(MultiplayerGameData data, float dt)
    {
        base.Update(data, dt);
        if (!(data is MultiplayerGameLoot lootData))
        {
            return;
        }
        foreach (KeyValuePair<uint, PlayerInNexusTimer> kvp in PlayerData)
        {
            PlayerInNexusTimer playerTimer = kvp.Value;
            uint currentNexusId = 0;
            bool inNexus = TryGetPlayerPosition(kvp.Key, out Vector3 position) && TryGetLootNexusAt(position, out currentNexusId);
            if (!inNexus)
            {
                playerTimer.IsInNexus = false;
                playerTimer.Reset();
                continue;
            }
            if (!playerTimer.IsInNexus || playerTimer.NexusId != currentNexusId)
            {
                playerTimer.IsInNexus = true;
                playerTimer.NexusId = currentNexusId;
                playerTimer.Reset();
            }
            playerTimer.Timer += dt;
            if (playerTimer.Timer >= lootData.TimeToLootNexus && !playerTimer.LootRequested && IsLocalPlayer(kvp.Key))
            {
                playerTimer.LootRequested = true;
                SendLootAction(kvp.Key, currentNexusId, lootData);
            }
        }
    }

    /// <summary>
    /// Applies a loot: the player gets the points and the nexus empties, unless the nexus is not a
    /// loot nexus with points any more (someone else looted it first). On the host the points and
    /// respawn delay are taken from the game's data, and the corrected info is what the clients get.
    /// </summary>
    public void PlayerLootNexus(MultiplayerGameLootNexusInfo info)
    {
        if (GameState.instance.isHost && MultiplayerGameState.instance.ActiveGameData is MultiplayerGameLoot lootData)
        {
            info.points = lootData.PointsPerLoot;
            info.pointsRespawnDelay = lootData.LootRespawnDelay;
        }
        if (PlayerData.TryGetValue(info.playerID, out PlayerInNexusTimer looter))
        {
            looter.Reset();
        }
        if (!MachineManager.instance.GetRefFromId(info.nexusID, out MachineInstanceRef<NexusInstance> nexusRef) || !nexusRef.Verify())
        {
            return;
        }
        ref NexusInstance nexus = ref nexusRef.Get();
        if (nexus.team != EMultiplayerTeam.Loot || !nexus._hasPoints)
        {
            return;
        }
        MultiplayerGameState.instance.GivePointsToPlayer(info.playerID, info.points);
        nexus.RemovePoints(info.pointsRespawnDelay);
        foreach (PlayerInNexusTimer playerTimer in PlayerData.Values)
        {
            if (playerTimer.IsInNexus && playerTimer.NexusId == info.nexusID)
            {
                playerTimer.Reset();
            }
        }
    }

    /// <summary>
    /// Restarts a player's loot timer, e.g. when they are shot.
    /// </summary>
    public void ResetPlayerTimer(uint playerNetId)
    {
        if (PlayerData.TryGetValue(playerNetId, out PlayerInNexusTimer playerTimer))
        {
            playerTimer.Reset();
        }
    }

    protected override MultiplayerGameRuntimeState CreateEmpty()
    {
        return new MultiplayerGameLootRuntimeState();
    }

    protected override void CopyStateTo(MultiplayerGameRuntimeState target)
    {
        base.CopyStateTo(target);
        MultiplayerGameLootRuntimeState lootTarget = (MultiplayerGameLootRuntimeState)target;
        List<uint> stale = new List<uint>();
        foreach (uint netId in lootTarget.PlayerData.Keys)
        {
            if (!PlayerData.ContainsKey(netId))
            {
                stale.Add(netId);
            }
        }
        foreach (uint netId in stale)
        {
            lootTarget.PlayerData.Remove(netId);
        }
        foreach (KeyValuePair<uint, PlayerInNexusTimer> kvp in PlayerData)
        {
            if (!lootTarget.PlayerData.TryGetValue(kvp.Key, out PlayerInNexusTimer targetTimer))
            {
                targetTimer = new PlayerInNexusTimer();
                lootTarget.PlayerData[kvp.Key] = targetTimer;
            }
            targetTimer.CopyFrom(kvp.Value);
        }
    }

    private static bool IsLocalPlayer(uint netId)
    {
        return Player.instance != null && Player.instance.networkedPlayer != null && Player.instance.networkedPlayer.netId == netId;
    }

    /// <summary>
    /// The local player is where this peer's player is; others are where their networked body is.
    /// </summary>
    private static bool TryGetPlayerPosition(uint netId, out Vector3 position)
    {
        if (IsLocalPlayer(netId))
        {
            position = Player.instance.transform.position;
            return true;
        }
        if (GameState.instance.TryGetPlayerByNetId(netId, out NetworkedPlayer networkedPlayer) && networkedPlayer != null)
        {
            position = networkedPlayer.display != null ? networkedPlayer.display.transform.position : networkedPlayer.transform.position;
            return true;
        }
        position = Vector3.zero;
        return false;
    }

    /// <summary>
    /// The loot nexus holding points whose footprint the position stands in: inside the nexus
    /// horizontally, from one unit below its floor to two above its top.
    /// </summary>
    private static bool TryGetLootNexusAt(in Vector3 position, out uint nexusId)
    {
        IMachineList nexusList = MachineManager.instance.GetMachineList(MachineTypeEnum.Nexus);
        int nexusCount = nexusList.GetCurrentArrayCount();
        for (int i = 0; i < nexusCount; i++)
        {
            if (!nexusList.IsValidIndex(i))
            {
                continue;
            }
            ref NexusInstance nexus = ref nexusList.GetTyped<NexusInstance>(i);
            if (nexus.team != EMultiplayerTeam.Loot || !nexus._hasPoints)
            {
                continue;
            }
            Vector3Int min = nexus.gridInfo.MinInt;
            Vector3Int max = nexus.gridInfo.MaxInt + Vector3Int.one;
            if (position.x >= min.x && position.x <= max.x
                && position.z >= min.z && position.z <= max.z
                && position.y >= min.y - 1 && position.y <= max.y + 2)
            {
                nexusId = nexus.commonInfo.instanceId;
                return true;
            }
        }
        nexusId = 0;
        return false;
    }

    private static void SendLootAction(uint playerNetId, uint nexusId, MultiplayerGameLoot lootData)
    {
        MultiplayerGameLootNexusInfo info = new MultiplayerGameLootNexusInfo
        {
            playerID = playerNetId,
            nexusID = nexusId,
            points = lootData.PointsPerLoot,
            pointsRespawnDelay = lootData.LootRespawnDelay,
        };
        NetworkMessageRelay.instance.SendNetworkAction(new MultiplayerGameLootNexusAction { info = info });
    }
}
