/*
 * Relays player actions between the clients and the host of a Mirror session, and buffers them so
 * other code can process them later. A local action enters through SendNetworkAction, which
 * records it as pending on the local player and calls the matching Command. On the host, each
 * Command wraps the action with its sender connection and appends it to hostQueue. Results go back
 * through ClientRpc methods to every other client, or through TargetRpc methods to one connection,
 * and most of these append the info to clientQueue, which callers drain through ClientQueue and
 * HostQueue. SetQueueBasedOnReplay fills separate replay queues from the save state, and a few
 * requests, such as sim-tick and offline-inventory queries, are answered directly instead of being
 * queued.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

/// <summary>
/// The relay is reached through the static instance field. Every Command here declares
/// requiresAuthority = false, so any connected client can invoke it on this object without owning
/// it, and Mirror fills the sender parameter with the calling connection.
/// </summary>
public class NetworkMessageRelay : NetworkBehaviour
{
    /// <summary>
    /// Awake sets this only while it is still null, so it keeps pointing at the first relay that
    /// woke.
    /// </summary>
    public static NetworkMessageRelay instance;

    /// <summary>
    /// Holds infos received from the host, in arrival order. The Rpc methods only enqueue, so FIFO
    /// order is what keeps later processing in the same order the host sent them.
    /// </summary>
    private readonly Queue<NetworkActionInfo> clientQueue = new Queue<NetworkActionInfo>();
    /// <summary>
    /// Holds actions received on the host. Each is paired with the connection that sent it, so the
    /// later processor can resolve that player through GetPlayer and reply to the same connection.
    /// </summary>
    private readonly Queue<EnqueuedNetworkAction> hostQueue = new Queue<EnqueuedNetworkAction>();

    /// <summary>
    /// Filled by SetQueueBasedOnReplay from saved host commands. Readonly fixes only the queue
    /// reference, so any caller can still enqueue to it and dequeue from it.
    /// </summary>
    public readonly Queue<SaveState.SerializedHostAction> replayHostQueue = new Queue<SaveState.SerializedHostAction>();
    /// <summary>
    /// Holds saved client commands for replay. ClearActionQueue leaves both replay queues
    /// untouched.
    /// </summary>
    public readonly Queue<SaveState.SerializedClientInfo> replayClientQueue = new Queue<SaveState.SerializedClientInfo>();

    /// <summary>
    /// Returns the live queue object rather than a copy, so dequeuing through it consumes the
    /// relay's own pending infos.
    /// </summary>
    public Queue<NetworkActionInfo> ClientQueue => clientQueue;

    /// <summary>
    /// Returns the live host queue; each element carries the action together with its sender
    /// connection.
    /// </summary>
    public Queue<EnqueuedNetworkAction> HostQueue => hostQueue;

    private void Awake()
    {
        // A second relay that wakes while one is registered takes the else branch, and its whole
        // GameObject is destroyed, not just this component.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Debug.LogWarning("Multiple network message relays in a scene.");
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Drops every action that has not yet been processed from both live queues. The replay queues
    /// are kept.
    /// </summary>
    public void ClearActionQueue()
    {
        clientQueue.Clear();
        hostQueue.Clear();
    }

    /// <summary>
    /// Loads replay data into the replay queues. Client commands take precedence: when the save has
    /// any, host commands are ignored even if they are present, so only one replay queue is filled
    /// per call.
    /// </summary>
    public void SetQueueBasedOnReplay()
    {
        var save = SaveState.instance;
        // The Count > 0 checks guarantee that at least one item was just enqueued, so each Peek in
        // the log lines below has an element to read.
        if (save.mpClientCommands != null && save.mpClientCommands.Count > 0)
        {
            foreach (var command in save.mpClientCommands)
            {
                replayClientQueue.Enqueue(command);
            }

            // Peek returns the oldest element in the queue, which is the first saved command only
            // if the queue was empty before this call.
            Debug.Log($"Enqueued {save.mpClientCommands.Count} client replay commands. First tick: {replayClientQueue.Peek().tickReceived}");
        }
        else if (save.mpHostCommands != null && save.mpHostCommands.Count > 0)
        {
            // The set collapses repeated sender IDs. For example, host commands from "host", "p1"
            // and "p1" enqueue 3 commands, log 2 players, and rebuild one NetworkedPlayer for
            // "p1".
            var playerIDs = new HashSet<string>();
            foreach (var command in save.mpHostCommands)
            {
                playerIDs.Add(command.networkID);
                replayHostQueue.Enqueue(command);
            }

            Debug.Log($"Enqueued {save.mpHostCommands.Count} host replay commands and found {playerIDs.Count} players. First tick: {replayHostQueue.Peek().action.GetInfo().tick}");

            // Peek only inspects the earliest command for the diagnostic log; the command stays in
            // the queue.
            var first = replayHostQueue.Peek();
            if (first.action is HitVoxelAction hitVoxelAction)
            {
                Debug.Log($"action.type: {first.type}. Action is HitVoxel. digpower? {hitVoxelAction.info.digPower}");
            }
            else
            {
                Debug.Log($"action.type: {first.type}. Action is {first.action.GetType().Name}");
            }

            // Each distinct non-host ID gets a host-side NetworkedPlayer, which is added to
            // GameState.instance.allPlayers under that ID. That is the same key GetPlayer looks up
            // when a replayed action names this player.
            foreach (var playerID in playerIDs)
            {
                // non hosts only
                if (playerID != "host")
                {
                    var networkedPlayer = new NetworkedPlayer();
                    // The bool result of GetPlayerSaveInfo is not checked; info is passed to
                    // LoadInventoryFromSave whatever it holds.
                    SaveState.instance.GetPlayerSaveInfo(playerID, out var info);

                    // The order matters here. The inventory is created first because the crafting
                    // Init takes it, and the saved inventory is loaded only after both objects
                    // exist.
                    networkedPlayer.serverInventory = new ServerInventory(networkedPlayer);
                    // The crafting component is added to this relay's own GameObject, so each
                    // rebuilt player adds one more PlayerCrafting component here.
                    networkedPlayer.serverCrafting = gameObject.AddComponent<PlayerCrafting>();
                    networkedPlayer.serverCrafting.Init(networkedPlayer.serverInventory, false);
                    networkedPlayer.LoadInventoryFromSave(info);
                    GameState.instance.allPlayers.Add(playerID, networkedPlayer);
                }
            }
        }
    }

    /// <summary>
    /// Resolves a sending connection to its NetworkedPlayer. The ID is the string stored in
    /// authenticationData. The host's local connection, or in replay mode a connection whose ID is
    /// "host", is forced to the key "host" and flagged through isHost. The method returns null when
    /// the ID has no entry in allPlayers.
    /// </summary>
    public static NetworkedPlayer GetPlayer(NetworkConnectionToClient sender, out bool isHost)
    {
        isHost = false;
        // The direct cast requires that authenticationData holds a string; any other type throws
        // InvalidCastException here.
        var networkID = (string)sender.authenticationData;
        if (sender.connectionId == NetworkConnection.LocalConnectionId || (FlowManager.isReplayMode && networkID.Equals("host")))
        {
            isHost = true;
            networkID = "host";
        }

        // ContainsKey followed by the indexer means a missing ID falls through to the null return
        // instead of throwing.
        if (GameState.instance.allPlayers.ContainsKey(networkID))
        {
            return GameState.instance.allPlayers[networkID];
        }

        return null;
    }

    /// <summary>
    /// Builds a new list on each call, holding every registered player whose NetworkID differs from
    /// the sender's. The sender is excluded by ID comparison, not by reference. For example,
    /// players host, p1 and p2 with sender p1 give [host, p2].
    /// </summary>
    public static ICollection<NetworkedPlayer> GetOtherClients(NetworkedPlayer sender)
    {
        var otherPlayers = new List<NetworkedPlayer>();

        foreach (var client in GameState.instance.allPlayers.Values)
        {
            if (client.NetworkID != sender.NetworkID)
            {
                otherPlayers.Add(client);
            }
        }

        return otherPlayers;
    }

    /// <summary>
    /// This is the entry point for local actions. The action is registered as pending on the local
    /// player before dispatch, and actionType then selects the Command. The concrete cast must
    /// match actionType, or it throws after the pending entry has already been added.
    /// </summary>
    public void SendNetworkAction(NetworkAction action)
    {
        Player.instance.networkedPlayer.AddPendingAction(action);

        // Each case calls a Mirror Command, so on a client the call is sent to the host. On the
        // host, the local connection becomes the sender, which GetPlayer maps to "host".
        switch (action.actionType)
        {
            case NetworkAction.NetworkActionType.BuildConveyor:
                BuildConveyorCommand((ConveyorBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildStairs:
                BuildStairsCommand((StairsBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildHVC:
                BuildHvcCommand((HVCBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildMassTransit:
                BuildMassTransitCommand((MassTransitBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildMassTransitChain:
                BuildMassTransitChainCommand((MassTransitChainBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildResearchCore:
                BuildResearchCoreCommand((ResearchCoreBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildSimple:
                BuildSimpleMachineCommand((SimpleBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.ExchangeWithMachine:
                ExchangeMachineInvCommand((ExchangeMachineAction) action);
                break;

            case NetworkAction.NetworkActionType.RotateMachine:
                RotateMachineCommand((RotateMachineAction) action);
                break;

            case NetworkAction.NetworkActionType.SwapVariant:
                SwapVariantCommand((SwapVariantAction) action);
                break;

            case NetworkAction.NetworkActionType.EraseMachine:
                EraseMachineCommand((EraseMachineAction) action);
                break;

            case NetworkAction.NetworkActionType.SetFilter:
                SetFilterCommand((ChangeFilterAction) action);
                break;

            case NetworkAction.NetworkActionType.HarvestPlant:
                HarvestPlantCommand((HarvestPlantAction) action);
                break;

            case NetworkAction.NetworkActionType.TakeAll:
                TakeAllCommand((TakeAllAction) action);
                break;

            case NetworkAction.NetworkActionType.HitDestructible:
                HitDestructableCommand((HitDestructibleAction) action);
                break;

            case NetworkAction.NetworkActionType.HitVoxel:
                HitVoxelCommand((HitVoxelAction) action);
                break;

            case NetworkAction.NetworkActionType.RepairMachine:
                RepairMachineCommand((RepairAction) action);
                break;

            case NetworkAction.NetworkActionType.Cheat:
                CheatCommand((CheatAction) action);
                break;

            case NetworkAction.NetworkActionType.Craft:
                CraftCommand((CraftAction) action);
                break;

            case NetworkAction.NetworkActionType.ActivatePower:
                ActivatePowerCommand((ActivatePowerAction) action);
                break;

            case NetworkAction.NetworkActionType.Scan:
                ScanCommand((ScanAction) action);
                break;

            case NetworkAction.NetworkActionType.ActivateTech:
                UnlockTechCommand((UnlockTechAction) action);
                break;

            case NetworkAction.NetworkActionType.DeactivateTech:
                DeactivateTechCommand((DeactivateTechAction) action);
                break;

            case NetworkAction.NetworkActionType.MouseBuffer:
                ModifyMouseBufferCommand((ModifyMouseBufferAction) action);
                break;

            case NetworkAction.NetworkActionType.Interact:
                InteractCommand((InteractAction) action);
                break;
            case NetworkAction.NetworkActionType.ActivateMachine:
                ActivateMachineCommand((ActivateMachineAction) action);
                break;
            case NetworkAction.NetworkActionType.MOLE:
                MOLECommand((MOLEAction) action);
                break;

            case NetworkAction.NetworkActionType.Sort:
                SortCommand((SortInventoryAction) action);
                break;

            // This Command runs ProcessOnHost immediately instead of queueing, unlike most cases
            // here.
            case NetworkAction.NetworkActionType.TempConveyors:
                UpdateTempConveyorsCommand((TempConveyorAction) action);
                break;

            case NetworkAction.NetworkActionType.UpgradeProductionTerminal:
                UpgradeResearchCommand((UpgradeProductionTerminalAction) action);
                break;

            case NetworkAction.NetworkActionType.Databank:
                UnlockDatabankEntryCommand((UnlockDatabankEntryAction) action);
                break;

            // This one also runs ProcessOnHost immediately on the host instead of going through
            // hostQueue.
            case NetworkAction.NetworkActionType.Quest:
                CompleteQuestCommand((QuestStatusAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildExplosive:
                BuildExplosiveCommand((ExplosiveBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.Explode:
                ExplodeCommand((ExplodeAction) action);
                break;

            case NetworkAction.NetworkActionType.CompleteResourceGate:
                CompleteResourceGateCommand((CompleteResourceGateAction) action);
                break;

            case NetworkAction.NetworkActionType.CompleteRepairElevator:
                CompleteRepairElevatorCommand((CompleteRepairElevatorAction) action);
                break;

            case NetworkAction.NetworkActionType.CheatUpgrade:
                CheatUpgradeCommand((CheatUpgradeAction) action);
                break;

            case NetworkAction.NetworkActionType.MemoryTreeCoreBuild:
                MemoryTreeCoreBuildCommand((MemoryTreeCoreBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.MemoryTreeCanBuild:
                MemoryTreeCanBuildCommand((MemoryTreeCanBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.MainReceiver:
                MainReceiverCommand((MainReceiverAction) action);
                break;

            case NetworkAction.NetworkActionType.BuildWithRecipe:
                BuildMachineWithRecipeCommand((BuildWithRecipeAction) action);
                break;

            case NetworkAction.NetworkActionType.MultiPlaceBuild:
                BuildMultiPlaceCommand((MultiPlaceBuildAction) action);
                break;

            case NetworkAction.NetworkActionType.Replace:
                ReplaceCommand((ReplaceAction) action);
                break;

            case NetworkAction.NetworkActionType.ResizeStorageLimit:
                ResizeStorageLimitCommand((ResizeStorageLimitAction) action);
                break;

            case NetworkAction.NetworkActionType.Shoot:
                ShootCommand((ShootAction) action);
                break;

            case NetworkAction.NetworkActionType.MultiplayerGame:
                MultiplayerGameCommand((MultiplayerGameAction) action);
                break;

            case NetworkAction.NetworkActionType.SetNexusTeam:
                SetNexusTeamCommand((SetNexusTeamAction) action);
                break;

            case NetworkAction.NetworkActionType.MultiplayerGameLootNexus:
                MultiplayerGameLootNexusCommand((MultiplayerGameLootNexusAction) action);
                break;

            // An unknown type only logs an error; the pending entry added at the top stays
            // registered.
            default:
                Debug.LogError("Unhandled action type sent to SendNetworkAction: " + action.actionType);
                break;
        }
    }

    /// <summary>
    /// Uses a coroutine on this behaviour, so the send never happens if the GameObject is
    /// deactivated or destroyed before the delay elapses.
    /// </summary>
    public void SendDelayedAction(NetworkAction action, float delay)
    {
        StartCoroutine(SendDelayedActionCoroutine(action, delay));
    }


    public System.Collections.IEnumerator SendDelayedActionCoroutine(NetworkAction action, float delay)
    {
        // The action is marked pending at once so it is tracked during the wait; SendNetworkAction
        // registers it again when it fires.
        Player.instance.networkedPlayer.AddPendingAction(action);
        // WaitForSeconds counts scaled time, so the real delay stretches or shrinks with
        // Time.timeScale.
        yield return new WaitForSeconds(delay);
        SendNetworkAction(action);
    }

    /// <summary>
    /// Runs on the target client only. The action with this ID is dropped from the local player's
    /// pending set.
    /// </summary>
    [TargetRpc]
    public void SendFailure(NetworkConnection target, string actionID)
    {
        Player.instance.networkedPlayer.ClearPendingAction(actionID, false);
    }

    [TargetRpc]
    public void NotifyInventoryAdd(NetworkConnection target, NetworkInventorySlot[] added)
    {
        // An empty array is the signal that nothing was added: the client plays an error clip and
        // flashes the inventory-full warning. Otherwise, each stack is shown as collected.
        if (added.Length == 0)
        {
            Player.instance.audio.error.PlayRandomClip();
            UIManager.instance.hud.FlashInventoryFull();
        }

        foreach (var stack in added)
        {
            // Resource IDs are turned into resource info through SaveState, so the HUD shows each
            // added stack with its quantity.
            UIManager.instance.hud.OnCollectResources(SaveState.GetResInfoFromId(stack.resID), stack.quantity);
        }
    }

    /// <summary>
    /// Runs only on the target connection's client and just flashes the protected-area warning on
    /// the HUD.
    /// </summary>
    [TargetRpc]
    public void NotifyProtectedArea(NetworkConnection target)
    {
        UIManager.instance.hud.FlashProtectedArea();
    }

    /// <summary>
    /// Handles the handshake after a client finishes loading. It marks the sender's player as
    /// loaded, records the host's current tick as the last sync point, and replies to that
    /// connection alone with the same tick.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void RequestCurrentSimTick(NetworkConnectionToClient sender = null)
    {
        // GetPlayer's result is used without a null check, so the sender must already have an
        // entry in allPlayers.
        var player = GetPlayer(sender, out _);
        player.SetPlayerFinishedLoading();
        FactorySimManager.instance.lastSyncTick = MachineManager.instance.curTick;
        ProcessCurrentSimTick(sender, MachineManager.instance.curTick);
    }

    /// <summary>
    /// Runs on the requesting client and passes the host tick to its FactorySimManager for time
    /// sync.
    /// </summary>
    [TargetRpc]
    public void ProcessCurrentSimTick(NetworkConnection target, int tick)
    {
        FactorySimManager.instance.HandleServerTimeSync(tick);
    }

    /// <summary>
    /// Adding requires the sender's identity to have authority; removing has no such check. The
    /// inventory is chosen by GetInventoryForPlayer, so the host edits its local Player inventory
    /// and a client edits its host-side copy.
    /// </summary>
    [Command(requiresAuthority = false)]
    // Used to add / remove resources to / from the player's inventory
    public void ModifyPlayerInventoryCommand(int resID, int quantity, bool adding, NetworkConnectionToClient sender = null)
    {
        if (adding && !sender.identity.hasAuthority) return;
        // The ref local aliases myInv itself, so the add or remove acts on the stored inventory
        // value rather than on a copy of it.
        ref var inventory = ref GetInventoryForPlayer(sender).myInv;
        if (adding) inventory.AddResources(resID, quantity);
        else inventory.TryRemoveResources(resID, quantity);
    }

    /// <summary>
    /// Resolves the sender with GetPlayer, then lets the isHost result pick the inventory.
    /// </summary>
    public static InventoryWrapper GetInventoryForPlayer(NetworkConnectionToClient sender)
    {
        return GetInventoryForPlayer(GetPlayer(sender, out var isHost), isHost);
    }

    /// <summary>
    /// Non-host players use the serverInventory kept on their NetworkedPlayer on the host. The host
    /// uses the local Player's inventory and never reads player, so player may be null when isHost
    /// is true.
    /// </summary>
    public static InventoryWrapper GetInventoryForPlayer(NetworkedPlayer player, bool isHost)
    {
        if (!isHost)
        {
            return player.serverInventory;
        }

        return Player.instance.inventory;
    }

    /// <summary>
    /// Answers with the IDs that have a saved inventory but no entry in allPlayers. For example,
    /// saved inventories for host, a and b, with host and a connected, give ["b"].
    /// </summary>
    [Command(requiresAuthority = false)]
    public void RequestOfflinePlayers(NetworkConnectionToClient sender = null)
    {
        var allInventories = SaveState.instance.GetAllPlayerInventories();
        var dead = new List<string>(allInventories.Keys);
        foreach (var networkId in GameState.instance.allPlayers.Keys)
        {
            // Remove does nothing for a connected ID that has no saved inventory, so connected
            // players without a save entry need no special case.
            dead.Remove(networkId);
        }

        var ids = dead.ToArray();

        ReceiveOfflinePlayers(sender, ids);
    }
    [TargetRpc]
    public void ReceiveOfflinePlayers(NetworkConnection target, string[] networkIDs)
    {
        Debug.Log("Have list of offline players");
    }

    /// <summary>
    /// An online player gets an empty array, so the saved stacks of a connected player are never
    /// sent. Otherwise, the saved stacks for networkID are copied to an array and sent to the
    /// requester alone.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void RequestOfflinePlayerInventory(string networkID, NetworkConnectionToClient sender = null)
    {
        var allInventories = SaveState.instance.GetAllPlayerInventories();

        if (GameState.instance.allPlayers.ContainsKey(networkID))
        {
            ReceiveOfflineInventory(sender, networkID, new SaveState.InventorySaveInfo.ResourceStackSaveInfo[]{});
            return;
        }

        var stacks = allInventories[networkID].stacks.ToArray();
        ReceiveOfflineInventory(sender, networkID, stacks);
    }

    /// <summary>
    /// Runs on the requesting client. A null or zero-length array, which is what online players
    /// produce, ends handling after logging the length or the word null.
    /// </summary>
    [TargetRpc]
    public void ReceiveOfflineInventory(NetworkConnection target, string networkID, SaveState.InventorySaveInfo.ResourceStackSaveInfo[] inventory)
    {
        Debug.Log("Have player inventory for " + networkID);
        if (inventory == null || inventory.Length == 0)
        {
            Debug.Log("Can't take from inventory. inventory length " + (inventory?.Length.ToString() ?? "null"));
            return;
        }
    }

    /// <summary>
    /// Moves the resource in one saved slot of an offline player into the requester's live
    /// inventory. SaveState.TakeFromInventory supplies the resource ID and count that are then
    /// added.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void TakeOfflineInventory(string networkID, int slot, NetworkConnectionToClient sender = null)
    {
        var inventory = GetInventoryForPlayer(sender);
        var resource = SaveState.instance.TakeFromInventory(networkID, slot);
        inventory.AddResources(resource.resourceID, resource.count);
    }

    /// <summary>
    /// Like most Commands below, this does no work on arrival. The action and its sender are
    /// appended to hostQueue and handled later, in arrival order, by whatever drains HostQueue.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void ExchangeMachineInvCommand(ExchangeMachineAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// includeOwner = false skips the connection that owns this object. The info is only queued,
    /// for code that drains ClientQueue.
    /// </summary>
    [ClientRpc(includeOwner = false)]
    public void ExchangeMachineInventory(ExchangeMachineInfo info)
    {
        clientQueue.Enqueue(info);
    }

    #region Machine Build
    /// <summary>
    /// Broadcasts a machine built on the host. Cases are tested top to bottom and the first
    /// matching type wins, so a base type placed above a type derived from it would hide the
    /// derived case. An info that matches no case is not sent at all.
    /// </summary>
    public void SendBuildMachine(NetworkBuildInfo info)
    {
        switch (info)
        {
            case ConveyorBuildInfo conveyorBuildInfo:
                RpcBuildConveyor(conveyorBuildInfo);
                break;
            case StairsBuildInfo stairsBuildInfo:
                RpcBuildStairs(stairsBuildInfo);
                break;
            case HvcBuildInfo hvcBuildInfo:
                RpcBuildHvc(hvcBuildInfo);
                break;
            case MassTransitBuildInfo massTransitBuildInfo:
                RpcBuildMassTransit(massTransitBuildInfo);
                break;
            case MassTransitChainBuildInfo massTransitChainBuildInfo:
                RpcBuildMassTransitChain(massTransitChainBuildInfo);
                break;
            case ResearchCoreBuildInfo researchCoreBuildInfo:
                RpcBuildResearchCore(researchCoreBuildInfo);
                break;
            case MultiPlaceBuildInfo multiPlaceBuildInfo:
                RpcBuildMultiPlace(multiPlaceBuildInfo);
                break;
            case ExplosiveBuildInfo explosiveBuildInfo:
                RpcBuildExplosive(explosiveBuildInfo);
                break;
            case BuildWithRecipeInfo buildWithRecipeInfo:
                RpcBuildWithRecipe(buildWithRecipeInfo);
                break;
            case SimpleBuildInfo simpleBuildInfo:
                RpcBuildSimpleMachine(simpleBuildInfo);
                break;
        }
    }

    [Command(requiresAuthority = false)]
    private void BuildSimpleMachineCommand(SimpleBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildMachineWithRecipeCommand(BuildWithRecipeAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildConveyorCommand(ConveyorBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildStairsCommand(StairsBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildHvcCommand(HVCBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildMassTransitCommand(MassTransitBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildMassTransitChainCommand(MassTransitChainBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildResearchCoreCommand(ResearchCoreBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildExplosiveCommand(ExplosiveBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [Command(requiresAuthority = false)]
    private void BuildMultiPlaceCommand(MultiPlaceBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildSimpleMachine(SimpleBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildWithRecipe(BuildWithRecipeInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildConveyor(ConveyorBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildHvc(HvcBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildStairs(StairsBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildMassTransit(MassTransitBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildMassTransitChain(MassTransitChainBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildResearchCore(ResearchCoreBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildExplosive(ExplosiveBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void RpcBuildMultiPlace(MultiPlaceBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Machine Build

    #region Memory Tree
    /// <summary>
    /// This Command is public, unlike the other build Commands, but it does the same thing: it only
    /// enqueues the action with its sender on the host.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void MemoryTreeCoreBuildCommand(MemoryTreeCoreBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }


    [Command(requiresAuthority = false)]
    public void MemoryTreeCanBuildCommand(MemoryTreeCanBuildAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Receives the memory-tree results from the host and queues them for later processing, like
    /// the other ClientRpc handlers.
    /// </summary>
    [ClientRpc(includeOwner = false)]
    public void MemoryTreeCanBuildAction(MemoryTreeCanBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [ClientRpc(includeOwner = false)]
    public void MemoryTreeCoreBuildAction(MemoryTreeCoreBuildInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Memory Tree

    #region Machine Rotation
    [Command(requiresAuthority = false)]
    private void RotateMachineCommand(RotateMachineAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void RotateMachine(RotateMachineInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Machine Rotation

    #region Variants
    [Command(requiresAuthority = false)]
    private void SwapVariantCommand(SwapVariantAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void SwapVariant(SwapVariantInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Variants

    #region Replace
    [Command(requiresAuthority = false)]
    private void ReplaceCommand(ReplaceAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Runs on the requesting client only and shows each stack the replacement returned as
    /// collected. Unlike NotifyInventoryAdd, an empty array produces no warning.
    /// </summary>
    [TargetRpc]
    public void ReplaceResponse(NetworkConnection target, NetworkInventorySlot[] added)
    {
        foreach (var stack in added)
        {
            UIManager.instance.hud.OnCollectResources(SaveState.GetResInfoFromId(stack.resID), stack.quantity);
        }
    }

    [ClientRpc(includeOwner = false)]
    public void Replace(ReplaceInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Replace

    #region Shoot
    [Command(requiresAuthority = false)]
    private void ShootCommand(ShootAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void Shoot(ShootInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Shoot

    #region EnemyTargetSwitch

    /// <summary>
    /// The Command and ClientRpc pair for nexus teams follows the same rule: enqueue on the host,
    /// then broadcast the resulting info to the other clients' queues.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void SetNexusTeamCommand(SetNexusTeamAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }
    
    [ClientRpc(includeOwner = false)]
    public void SetNexusTeam(SetNexusTeamInfo info)
    {
        clientQueue.Enqueue(info);
    }

    #endregion

    #region MultiplayerGame
    [Command(requiresAuthority = false)]
    private void MultiplayerGameLootNexusCommand(MultiplayerGameLootNexusAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Queued on every client except the owner connection, like most broadcasts here.
    /// </summary>
    [ClientRpc(includeOwner = false)]
    public void MultiplayerGameLootNexus(MultiplayerGameLootNexusInfo info)
    {
        clientQueue.Enqueue(info);
    }


    [Command(requiresAuthority = false)]
    private void MultiplayerGameCommand(MultiplayerGameAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// This ClientRpc has no includeOwner = false, so the owner connection also receives and queues
    /// this info.
    /// </summary>
    [ClientRpc]
    public void MultiplayerGame(MultiplayerGameInfo info)
    {
        clientQueue.Enqueue(info);
    }



    #endregion

    #region Erase
    [Command(requiresAuthority = false)]
    private void EraseMachineCommand(EraseMachineAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Reports refunds and restores machines the host kept. For each ID in notDeletedMachines, the
    /// erasing flag is cleared, but only when the ID resolves and a streamed instance is loaded on
    /// this client; other IDs are skipped.
    /// </summary>
    [TargetRpc]
    public void EraseMachineResponse(NetworkConnection target, NetworkInventorySlot[] added, uint[] notDeletedMachines)
    {
        foreach (var stack in added)
        {
            UIManager.instance.hud.OnCollectResources(SaveState.GetResInfoFromId(stack.resID), stack.quantity);
        }

        foreach (var machine in notDeletedMachines)
        {
            // Both lookups must succeed: a machine known by ID but not currently streamed in is
            // left as it is.
            if (MachineManager.instance.GetGenericRefFromId(machine, out var instanceRef) &&
                instanceRef.GetStreamedMachineInstance(out var machineInstance))
            {
                machineInstance.SetErasingStatus(false);
            }
        }
    }

    [ClientRpc(includeOwner = false)]
    public void EraseMachine(EraseMachineInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Erase

    #region Filter
    [Command(requiresAuthority = false)]
    private void SetFilterCommand(ChangeFilterAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void SetFilter(ChangeFilterInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Filter

    #region Farm
    [Command(requiresAuthority = false)]
    private void HarvestPlantCommand(HarvestPlantAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void HarvestPlant(HarvestPlantInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Farm

    #region Power
    [Command(requiresAuthority = false)]
    private void ActivatePowerCommand(ActivatePowerAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void ActivatePower(ActivatePowerInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Power

    #region Grab
    [Command(requiresAuthority = false)]
    private void TakeAllCommand(TakeAllAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void TakeAllFromMachine(TakeAllInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Grab

    #region Hit Destructable
    [Command(requiresAuthority = false)]
    private void HitDestructableCommand(HitDestructibleAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Uses the same empty-means-full handling as NotifyInventoryAdd: no stacks means the client
    /// plays the error clip and flashes the inventory-full HUD.
    /// </summary>
    [TargetRpc]
    public void HitDestructableResponse(NetworkConnection target, NetworkInventorySlot[] added)
    {
        if (added.Length == 0)
        {
            Player.instance.audio.error.PlayRandomClip();
            UIManager.instance.hud.FlashInventoryFull();
        }

        foreach (var stack in added)
        {
            UIManager.instance.hud.OnCollectResources(SaveState.GetResInfoFromId(stack.resID), stack.quantity);
        }
    }

    [ClientRpc(includeOwner = false)]
    public void HitDestructable(HitDestructibleInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Hit Destructable

    #region Hit Voxel
    [Command(requiresAuthority = false)]
    private void HitVoxelCommand(HitVoxelAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Shows each collected stack from the voxel hit; an empty array shows nothing and plays no
    /// error.
    /// </summary>
    [TargetRpc]
    public void HitVoxelResponse(NetworkConnection target, bool destroyed, Vector3Int coord, NetworkInventorySlot[] added)
    {
        foreach (var stack in added)
        {
            UIManager.instance.hud.OnCollectResources(SaveState.GetResInfoFromId(stack.resID), stack.quantity);
        }
    }

    [ClientRpc(includeOwner = false)]
    public void HitVoxel(HitVoxelInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Hit Voxel

    #region Repair
    [Command(requiresAuthority = false)]
    private void RepairMachineCommand(RepairAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void RepairMachine(RepairInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Repair

    #region Debug Cheats

    [Command(requiresAuthority = false)]
    private void CheatCommand(CheatAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void Cheat(CheatInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Debug Cheats

    #region Craft
    [Command(requiresAuthority = false)]
    private void CraftCommand(CraftAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// This is a TargetRpc, so unlike the broadcast replies it reaches only the crafting client,
    /// which still queues the info in ClientQueue for later processing.
    /// </summary>
    [TargetRpc]
    public void CraftResponse(NetworkConnection target, CraftInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Craft

    #region Scan
    [Command(requiresAuthority = false)]
    private void ScanCommand(ScanAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void ScanFragment(ScanInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Scan

    #region Tech
    [Command(requiresAuthority = false)]
    private void UnlockTechCommand(UnlockTechAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void UnlockTech(UnlockTechInfo info)
    {
        clientQueue.Enqueue(info);
    }

    [Command(requiresAuthority = false)]
    private void DeactivateTechCommand(DeactivateTechAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void DeactivateTech(DeactivateTechInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Tech

    #region Mouse Cursor
    [Command(requiresAuthority = false)]
    private void ModifyMouseBufferCommand(ModifyMouseBufferAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Sets the client's mouse-held stack to the host's value. The same resource, or a count of
    /// zero or less, only updates the count; a different resource with a positive count starts a
    /// new stack. For example, while holding resource 5, {5, 12} sets the count to 12, and {7, 3}
    /// starts a stack of 7.
    /// </summary>
    [TargetRpc]
    public void UpdateMouseBuffer(NetworkConnection target, NetworkInventorySlot newBuffer)
    {
        if (MouseCursorBuffer.instance.type == newBuffer.resID || newBuffer.quantity <= 0)
        {
            UIManager.instance.mouseCursor.HandleCountChange(newBuffer.quantity, true);
        }
        else
        {
            MouseCursorBuffer.instance.InitStack(newBuffer);
        }
    }
    #endregion Mouse Cursor

    #region Interact
    [Command(requiresAuthority = false)]
    private void InteractCommand(InteractAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void Interact(InteractInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Interact

    #region Activate Machine
    [Command(requiresAuthority = false)]
    private void ActivateMachineCommand(ActivateMachineAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void ActivateMachine(ActivateMachineInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Activate Machine

    #region MOLE
    [Command(requiresAuthority = false)]
    private void MOLECommand(MOLEAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void MOLEAction(MOLEActionInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion MOLE

    #region Sort
    [Command(requiresAuthority = false)]
    private void SortCommand(SortInventoryAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void SortInventory(SortInventoryInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Sort

    #region Production Terminal
    [Command(requiresAuthority = false)]
    private void UpgradeResearchCommand(UpgradeProductionTerminalAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void UpgradeResearchTerminal(UpgradeProductionTerminalInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Production Terminal

    #region Main Receiver
    [Command(requiresAuthority = false)]
    private void MainReceiverCommand(MainReceiverAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// No includeOwner = false here either, so the owner connection also queues the main receiver
    /// message.
    /// </summary>
    [ClientRpc]
    public void SendMainReceiverMessage(MainReceiverInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Main Receiver

    #region Resource Gate
    [Command(requiresAuthority = false)]
    private void CompleteResourceGateCommand(CompleteResourceGateAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void CompleteResourceGate(CompleteResourceGateInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Resource Gate

    #region Repair Elevator
    [Command(requiresAuthority = false)]
    private void CompleteRepairElevatorCommand(CompleteRepairElevatorAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void CompleteRepairElevator(CompleteRepairElevatorInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Repair Elevator

    #region Cheat Upgrades
    [Command(requiresAuthority = false)]
    private void CheatUpgradeCommand(CheatUpgradeAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void CheatUpgrade(CheatUpgradeInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Cheat Upgrades

    #region Temp Conveyors

    /// <summary>
    /// Processed on the spot with ProcessOnHost instead of being queued, so it is not ordered with
    /// the actions still waiting in hostQueue.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void UpdateTempConveyorsCommand(TempConveyorAction action, NetworkConnectionToClient sender = null)
    {
        action.ProcessOnHost(sender);
    }

    /// <summary>
    /// Runs directly on the target client instead of going through clientQueue.
    /// </summary>
    [TargetRpc]
    public void UpdateTempConveyorsRpc(NetworkConnection target, TempConveyorInfo info)
    {
        info.ProcessOnClient();
    }

    #endregion

    #region Databank

    [Command(requiresAuthority = false)]
    private void UnlockDatabankEntryCommand(UnlockDatabankEntryAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void UnlockDatabankEntry(UnlockDatabankEntryInfo info)
    {
        clientQueue.Enqueue(info);
    }

    #endregion

    #region Quests

    /// <summary>
    /// Broadcasts quest status; the info is queued on every client except the owner connection.
    /// </summary>
    [ClientRpc(includeOwner = false)]
    public void UpdateQuest(QuestStatusInfo info)
    {
        clientQueue.Enqueue(info);
    }


    /// <summary>
    /// Handled immediately by ProcessOnHost, like temp conveyors, rather than queued with the other
    /// actions.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CompleteQuestCommand(QuestStatusAction action, NetworkConnectionToClient sender = null)
    {
        action.ProcessOnHost(sender);
    }

    #endregion

    #region Explode

    [Command(requiresAuthority = false)]
    private void ExplodeCommand(ExplodeAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    /// <summary>
    /// Queues the explosion info received from the host for later processing on each non-owner
    /// client.
    /// </summary>
    [ClientRpc(includeOwner = false)]
    public void ExplodeAction(ExplodeActionInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Explode

    #region Resize

    /// <summary>
    /// Storage resize requests are enqueued with their sender, so the host processor can reply or
    /// broadcast in arrival order.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void ResizeStorageLimitCommand(ResizeStorageLimitAction action, NetworkConnectionToClient sender = null)
    {
        hostQueue.Enqueue(new EnqueuedNetworkAction(action, sender));
    }

    [ClientRpc(includeOwner = false)]
    public void ResizeStorageLimit(ResizeStorageLimitInfo info)
    {
        clientQueue.Enqueue(info);
    }
    #endregion Resize
}
