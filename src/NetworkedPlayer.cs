/*
 * Ties one connected player's Mirror network object to server-side inventory, crafting, save data
 * and toolbar state, and to client-side join, leave and loading handling. The server fills
 * inventory, crafting and identity in OnStartServer and registers the player in
 * GameState.allPlayers. A joining client requests the save, which is sent as one file or in
 * chunks. The local client records predicted actions through AddPendingAction and undoes their
 * bookkeeping through ClearPendingAction, using MachineInventoryChange and MouseBufferChange to
 * add up deltas. Toolbar state flows from client to server by commands every few seconds, and
 * OnStopServer writes the player's state back to the save.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ConveyorBuilder;

public class NetworkedPlayer : NetworkBehaviour
{
    const string PLAYER_JOINED_GAME_MESSAGE = "{0} has Joined the Game";
    const string PLAYER_LEFT_GAME_MESSAGE = "{0} has Left the Game";

    /// <summary>
    /// Slot index to slot contents, synced from server to clients; on a remote client, changes are
    /// fed to the local inventory through the callback added in OnStartLocalPlayer.
    /// </summary>
    public readonly SyncDictionary<int, NetworkInventorySlot> networkedInventory = new SyncDictionary<int, NetworkInventorySlot>();

    [SyncVar(hook = nameof(UpdateNetworkID))]
    public string NetworkID;

    /// <summary>
    /// Predicted actions keyed by actionID, plus running totals of their player, mouse-buffer and
    /// per-machine (keyed by netId) inventory deltas, kept until ClearPendingAction takes each
    /// action out again.
    /// </summary>
    private Dictionary<string, NetworkAction> pendingActions = new Dictionary<string, NetworkAction>();
    private Dictionary<uint, MachineInventoryChange> pendingMachineInventory = new Dictionary<uint, MachineInventoryChange>();
    private List<NetworkInventorySlot> pendingPlayerInventory = new List<NetworkInventorySlot>();
    private MouseBufferChange pendingMouseBuffer = new MouseBufferChange();

    [SyncVar(hook = nameof(UpdateIsReadyToStartMultiplayerGame))]
    public bool IsReadyToStartMultiplayerGame;

    private bool finishedLoading;

    public bool FinishedLoading
    {
        get
        {
            return this.finishedLoading;
        }
    }

    public PlatformUserId playerID;
    public NetworkedThirdPerson display;

    public NetworkConnection connection;

    public ServerInventory serverInventory;
    public PlayerCrafting serverCrafting;

    /// <summary>
    /// Server-side cursor slot; OnStartServer sets it to resID -1 and quantity 0, meaning it holds
    /// nothing.
    /// </summary>
    public NetworkInventorySlot mouseBuffer;
    /// <summary>
    /// Set by other code to ask for a push of serverInventory on the next Update, which then clears
    /// it.
    /// </summary>
    public bool flagForInvRefresh;

    /// <summary>
    /// On the server this holds the toolbar state the client last sent by command; on the owning
    /// client it is the copy Update compares against to decide what to send.
    /// </summary>
    private SaveState.ToolbarSettingsData toolbarSettings;

    private float timeSinceToolbarUpdated = 0;
    private const float TOOLBAR_REFRESH_INTERVAL = 5f;

    private void Awake()
    {
        this.display = this.GetComponentInChildren<NetworkedThirdPerson>();
    }

    /// <summary>
    /// Only client-only peers register here, keyed by the netId string; the server registers the
    /// same object under NetworkID in OnStartServer. The join message is shown only for other
    /// players' objects, not the one this client owns.
    /// </summary>
    public override void OnStartClient()
    {
        Debug.Log("Starting networked player client for net id " + this.netId);
        if (this.isClientOnly)
        {
            GameState.instance.allPlayers[this.netId.ToString()] = this;
        }

        if (!this.hasAuthority)
        {
            UIManager.instance.systemLog.FlashMessage(string.Format(LocsUtility.TranslateString(PLAYER_JOINED_GAME_MESSAGE), display.displayNameRichText));
        }
    }

    public override void OnStartLocalPlayer()
    {
        Debug.Log(string.Format("Creating player {0} on local machine", this.netId));
        Player.instance.networkedPlayer = this;

        // A pure client takes its inventory from the synced dictionary; the host already has the
        // real inventory, so it just counts as loaded at once.
        if (!NetworkServer.active)
        {
            Debug.Log("Connection to server is not local. Allowing inventory to be controlled by server");
            this.networkedInventory.Callback += Player.instance.inventory.SetFromNetwork;
        }
        else
        {
            this.SetPlayerFinishedLoading();
        }
        if (UIManager.instance.IsMenuOpen(UIManager.instance.disconnectScreen))
        {
            Debug.Log("Reconnected, closing UI menu");
            UIManager.instance.CloseMenu(UIManager.instance.disconnectScreen);
        }

        // A remote client asks the server for its save through the command; the host reads it
        // directly.
        if (!this.isServer)
        {
            this.RequestInitialSaveData();
        }
        else
        {
            this.LoadOrCreateSaveFile();
        }
    }

    public override void OnStartServer()
    {
        connection = connectionToClient;
        // Without authority this object is a remote client's player: its ID comes from the
        // connection's authentication data and it gets its own server inventory and crafting. With
        // authority it is the host's own player, named "host", which also gets authority over the
        // message relay.
        if (!this.hasAuthority)
        {
            this.NetworkID = (string)base.connectionToClient.authenticationData;
            this.playerID = Platform.mgr.ClientIdFromString(NetworkID);
            this.serverInventory = new ServerInventory(this);
            this.serverCrafting = this.gameObject.AddComponent<PlayerCrafting>();
            this.serverCrafting.Init(this.serverInventory, false);
        }
        else
        {
            this.NetworkID = "host";
            this.playerID = Platform.mgr.LocalPlayerId();
            NetworkMessageRelay.instance.netIdentity.AssignClientAuthority(connection);
        }

        if (NetworkConnector.instance.onlineDisplayNames.ContainsKey(this.playerID))
        {
            this.display.NetworkdisplayNameRaw = NetworkConnector.instance.onlineDisplayNames[this.playerID];
        }
        else
        {
            // Reached only when the ID has no entry, so the fallback name "host" is used.
            this.display.NetworkdisplayNameRaw = NetworkConnector.instance.onlineDisplayNames.GetValueOrDefault(this.playerID, "host");
        }
        this.mouseBuffer = new NetworkInventorySlot
        {
            resID = -1,
            quantity = 0
        };
        Debug.Log(this.NetworkID + " connected");
        // Registered under NetworkID, which OnStopServer uses again to remove it.
        GameState.instance.allPlayers[this.NetworkID] = this;
    }

    public override void OnStopAuthority()
    {
        // Undoes the callback subscription made in OnStartLocalPlayer under the same
        // server-inactive condition.
        if (!NetworkServer.active)
        {
            Debug.Log("Removing inventory callback");
            this.networkedInventory.Callback -= Player.instance.inventory.SetFromNetwork;
        }
    }

    /// <summary>
    /// SyncVar hooks: each writes the incoming value back into its field.
    /// </summary>
    void UpdateNetworkID(string oldValue, string newValue)
    {
        this.NetworkID = newValue;
    }

    void UpdateIsReadyToStartMultiplayerGame(bool oldValue, bool newValue)
    {
        this.IsReadyToStartMultiplayerGame = newValue;
    }

    /// <summary>
    /// Runs on the server and replaces the stored toolbar data with the client's full snapshot.
    /// </summary>
    [Command]
    void UpdateToolbarSettings(SaveState.ToolbarSettingsData toolbar)
    {
        Debug.Log("Updated full toolbar received from client");
        this.toolbarSettings = toolbar;
    }

    /// <summary>
    /// Runs on the server and keeps only the selected slot in sync, then tells the quest system a
    /// horizontal toolbar move happened.
    /// </summary>
    [Command]
    void UpdateToolbarSelection(int selectedIndex)
    {
        Debug.Log("Updated selected index received from client");
        this.toolbarSettings.selectedToolbarSlot = selectedIndex;
        PlayerQuestSystem.instance.OnNavigateToolbarHorizontal();
    }

    [Command]
    void UpdateToolbarIndex(int selectedIndex)
    {
        Debug.Log("Updated toolbar index received from client");
        this.toolbarSettings.selectedToolbar = selectedIndex;
        PlayerQuestSystem.instance.OnNavigateToolbarVertical();
    }
    /// <summary>
    /// Mirror fills sender with the calling client's connection, so the save goes back only to the
    /// requester. The player's save record is loaded or created first so it is part of the save
    /// that is serialized.
    /// </summary>
    [Command]
    public void RequestInitialSaveData(NetworkConnectionToClient sender = null)
    {
        this.LoadOrCreateSaveFile();
        base.StartCoroutine(this.SendSaveString(sender));
    }

    IEnumerator SendSaveString(NetworkConnectionToClient sender)
    {
        while (SaveState.isSaving)
        {
            // If we start exiting the game or disconnect during a save, then we might get stuck here.
            // We could fix that by aborting the co-routine when we exit the game.
            yield return null;
        }

        // Serializes after any running save has finished, so the string reflects a finished state.
        SaveState.instance.SaveAsString();
        string saveData = SaveState.instance.lastSerializedValue;
        // A false return from the platform file transfer means nothing was sent, and the save goes
        // out in chunks over Mirror instead.
        if (!Platform.mgr.SendFile(saveData, this.playerID))
        {

            // Packet budget example: a transport max of 1200 gives 1100; a large max is capped at
            // 32767.
            int maxPacketSize = Mathf.Min(32767, Transport.activeTransport.GetMaxPacketSize(0) - 100); // mirror CRC uses 4 bytes at beginning, subtract for safety
            Debug.Log($"Setting max packet size to {maxPacketSize}. Save length: " + saveData.Length);

            int numTotalSegments = WELVEREL_Utils.GetNumberOfChunks(saveData, maxPacketSize);
            Debug.Log($"Sending InitialSaveState in {numTotalSegments} parts");
            // Each chunk carries its index and the total, so the receiving side can put the pieces
            // back together in order.
            for (int i = 0; i < numTotalSegments; i++)
            {
                Debug.Log($"Sending save state #{i + 1}/{numTotalSegments}");
                this.LoadInitialSaveDataFromServer(sender, WELVEREL_Utils.GetChunk(saveData, maxPacketSize, i), i, numTotalSegments);
            }
        }

    }

    /// <summary>
    /// TargetRpc: runs only on the client that owns the given connection and passes the chunk to
    /// FlowManager.
    /// </summary>
    [TargetRpc]
    public void LoadInitialSaveDataFromServer(NetworkConnection connection, string partialData, int index, int numTotal)
    {
        Debug.Log($"Received Initial Save data {index}/{numTotal} for {connection.connectionId}");
        FlowManager.instance.LoadInitialSaveDataFromServer(partialData, index, numTotal);
    }

    /// <summary>
    /// Runs once; later calls do nothing. Turning on the display model makes the player visible
    /// once loading is done.
    /// </summary>
    public void SetPlayerFinishedLoading()
    {
        if (!this.finishedLoading)
        {
            Debug.Log($"[NetworkedPlayer] SetPlayerFinishedLoading. connectionId={connection.connectionId}");

            this.finishedLoading = true;
            // We don't actually care who controls the display networking? Its all the same copy of this player as when its created
            // both on server and client.
            display.NetworkdisplayModel = true;
        }
    }

    public override void OnStopClient()
    {
        Debug.Log("Stopping client on " + (isLocalPlayer ? "local" : "networked") + " player " + this.netId + " is client? " + NetworkConnector.IsClient);
        // A client removes its registry entry by the netId string it used in OnStartClient. For
        // its own player it shows the disconnect screen unless the game is quitting or moving into
        // the game screen.
        if (NetworkConnector.IsClient)
        {
            if (this.isLocalPlayer)
            {
                if (!FlowManager.isQuitting) // We don't care if we leave ourselves because we quit, since no modal would show anyways.
                {
                    if (!FlowManager.isTransitioning || FlowManager.instance.currentScreen != FlowManager.ScreenType.Game)
                    {
                        Debug.Log("This client has been disconnected from the host");
                        UIManager.instance.OpenMenu(UIManager.instance.disconnectScreen, true, true);
                    }
                }
            }
            GameState.instance.allPlayers.Remove(this.netId.ToString());
        }

        // The left message is skipped for this client's own player and when no other entry remains
        // in the registry.
        if (!this.hasAuthority && GameState.instance.allPlayers.Count > 1)
        {
            UIManager.instance.systemLog.FlashMessage(string.Format(LocsUtility.TranslateString(PLAYER_LEFT_GAME_MESSAGE), display.displayNameRichText));
        }
    }

    public override void OnStopServer()
    {
        SaveState.PlayerSaveInfo saveData;
        // Only remote players' state is written back here, and only if the save already has a
        // record for their ID.
        if (!this.hasAuthority && SaveState.instance != null && SaveState.instance.GetPlayerSaveInfo(this.NetworkID, out saveData))
        {
            this.WriteToSaveFile(ref saveData);
        }

        if (GameState.instance != null && GameState.instance.allPlayers != null)
        {
            GameState.instance.allPlayers.Remove(this.NetworkID);
        }

        Debug.Log(this.NetworkID + " disconnected");

        // Need to... send this before networked player disconnects apparently so the data gets associated with the right guy?
        if (!this.hasAuthority)
        {
            Debug.Log("Sending clear temp belt command for player " + this.NetworkID);
            // An action with an empty belt list, processed for this player, clears any temporary
            // conveyor belts they had placed.
            var action = new TempConveyorAction()
            {
                info = new TempConveyorInfo()
                {
                    beltDatas = new TempBeltData[0]
                }
            };
            action.Process(this, false);
        }
    }

    /// <summary>
    /// Debug helpers that log occupied slots; delta only changes the prefix wording.
    /// </summary>
    public static void DisplayInventory(InventoryWrapper inv, bool delta)
    {
        for (int i = 0; i < inv.myInv.numSlots; i++)
        {
            ref ResourceStack curr = ref inv.myInv.myStacks[i];
            if (!curr.isEmpty)
            {
                Debug.Log((delta ? "Setting new slot: " : "Current: ") + curr.count + "x " + curr.info.displayName);
            }
        }
    }

    public static void DisplayInventory(ICollection<NetworkInventorySlot> slots, bool delta)
    {
        foreach (var slot in slots)
        {
            // Slots with a resID of 0 or less or a negative quantity are treated as empty and not
            // logged.
            if (slot.quantity >= 0 && slot.resID > 0)
            {
                Debug.Log($"{(delta ? "Setting new slot: " : "Current: ")}{slot.ToString()}");
            }
        }
    }

    /// <summary>
    /// A repeated actionID is ignored, so its deltas are never counted twice. Otherwise the
    /// action's player, mouse-buffer and machine deltas are added to the pending totals before
    /// ClientFake applies the action locally.
    /// </summary>
    public void AddPendingAction(NetworkAction action)
    {
        if (this.pendingActions.ContainsKey(action.actionID))
        {
            return;
        }

        this.pendingActions.Add(action.actionID, action);

        List<NetworkInventorySlot> playerInventoryChanges = action.GetPlayerInventoryChanges();
        if (playerInventoryChanges != null)
        {
            this.pendingPlayerInventory.AddRange(playerInventoryChanges);
        }

        MouseBufferChange mouseBufferChange = action.GetMouseBufferChange();
        if (mouseBufferChange != null)
        {
            this.pendingMouseBuffer.Add(mouseBufferChange);
        }

        Dictionary<uint, MachineInventoryChange> machineInventoryChanges = action.GetMachineInventoryChanges();
        if (machineInventoryChanges != null)
        {
            foreach (uint netId in machineInventoryChanges.Keys)
            {
                // Null or empty machine changes are skipped, so pendingMachineInventory gets a
                // netId entry only when there is a real delta.
                if (machineInventoryChanges[netId] != null && !machineInventoryChanges[netId].IsEmpty())
                {
                    if (!this.pendingMachineInventory.ContainsKey(netId))
                    {
                        this.pendingMachineInventory.Add(netId, new MachineInventoryChange());
                    }
                    this.pendingMachineInventory[netId].Add(machineInventoryChanges[netId]);
                }
            }
        }
        action.ClientFake();
    }

    /// <summary>
    /// Called with the server's answer: the action handles the result, then its deltas are taken
    /// back out of the pending totals. Unknown or empty IDs are ignored, so a repeated response
    /// does nothing.
    /// </summary>
    public void ClearPendingAction(string actionID, bool successful)
    {
        if (string.IsNullOrEmpty(actionID) || !this.pendingActions.ContainsKey(actionID))
        {
            return;
        }

        NetworkAction action = this.pendingActions[actionID];
        action.HandleResponse(successful);
        this.pendingActions.Remove(actionID);

        List<NetworkInventorySlot> playerInventoryChanges = action.GetPlayerInventoryChanges();
        if (playerInventoryChanges != null)
        {
            foreach (NetworkInventorySlot slot in playerInventoryChanges)
            {
                // Removes one matching entry per slot, so duplicates that were added by separate
                // actions stay in the list.
                this.pendingPlayerInventory.Remove(slot);
            }
        }

        MouseBufferChange mouseBufferChange = action.GetMouseBufferChange();
        if (mouseBufferChange != null)
        {
            this.pendingMouseBuffer.Remove(mouseBufferChange);
        }

        Dictionary<uint, MachineInventoryChange> machineInventoryChanges = action.GetMachineInventoryChanges();
        if (machineInventoryChanges != null)
        {
            foreach (uint netId in machineInventoryChanges.Keys)
            {
                if (this.pendingMachineInventory.ContainsKey(netId))
                {
                    this.pendingMachineInventory[netId].Remove(machineInventoryChanges[netId]);
                    // Machine entries left with no deltas are dropped, so the dictionary keeps
                    // only machines that still have pending changes.
                    if (this.pendingMachineInventory[netId].IsEmpty())
                    {
                        this.pendingMachineInventory.Remove(netId);
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (this.flagForInvRefresh)
        {
            // Only remote players have a serverInventory; the flag is cleared whether or not a
            // push happened.
            if (this.serverInventory != null)
            {
                this.serverInventory.UpdateNetworkedInventory();
            }
            else
            {
                Debug.LogError("Tried to updated server inventory for host? Why?");
            }
            this.flagForInvRefresh = false;
        }

        // Make sure we're setup before we send this data.
        if (this.hasAuthority && this.isClientOnly && !SaveState.isLoading && !FlowManager.isTransitioning) // Ignore when we're on the host since we have authority but not a client.
        {
            // Toolbar changes are sent at most once every TOOLBAR_REFRESH_INTERVAL seconds. The
            // first pass only takes a snapshot and restarts the timer.
            this.timeSinceToolbarUpdated += Time.deltaTime;

            if (this.toolbarSettings == null)
            {
                this.toolbarSettings = Player.instance.toolbar.SaveToolbarData();
                this.timeSinceToolbarUpdated = 0;
            }

            if (this.timeSinceToolbarUpdated > TOOLBAR_REFRESH_INTERVAL)
            {
                // Cheap single-value commands come first; the full snapshot is sent only if the
                // whole toolbar still differs from the local copy.
                if (Player.instance.toolbar.IsDifferentSelection(this.toolbarSettings.selectedToolbarSlot))
                {
                    this.toolbarSettings.selectedToolbarSlot = Player.instance.toolbar.selectedIndex;
                    this.UpdateToolbarSelection(this.toolbarSettings.selectedToolbarSlot);
                }

                if (Player.instance.toolbar.IsDifferentToolbar(this.toolbarSettings.selectedToolbar))
                {
                    this.toolbarSettings.selectedToolbar = Player.instance.toolbar.selectedToolbar;
                    this.UpdateToolbarIndex(this.toolbarSettings.selectedToolbar);
                }

                if (Player.instance.toolbar.IsDifferent(this.toolbarSettings))
                {
                    this.toolbarSettings = Player.instance.toolbar.SaveToolbarData();
                    this.UpdateToolbarSettings(this.toolbarSettings);
                }

                this.timeSinceToolbarUpdated = 0;
            }
        }
    }

    /// <summary>
    /// The local player reads its live toolbar. For others, the server's stored settings are
    /// checked against both list bounds, and an assignment of -1 means an empty slot. Any failed
    /// check returns null.
    /// </summary>
    public ResourceInfo SelectedToolbarInfo()
    {
        if (this.isLocalPlayer)
        {
            return Player.instance.toolbar.selectedInfo;
        }
        else
        {
            int tb = this.toolbarSettings.selectedToolbar;
            if (tb >= 0 && tb < this.toolbarSettings.toolbars.Count)
            {
                int slot = this.toolbarSettings.selectedToolbarSlot;
                SaveState.ToolbarSaveInfo currTB = this.toolbarSettings.toolbars[this.toolbarSettings.selectedToolbar];
                if (slot >= 0 && slot < currTB.assignments.Count)
                {
                    int id = currTB.assignments[slot];
                    if (id != -1)
                    {
                        return SaveState.GetResInfoFromId(id);
                    }
                }
            }
        }

        return null;
    }

    public void UpdateMultiplayerReadyState()
    {
        // A player counts as ready when the selected toolbar item is a LaserGunInfo.
        this.IsReadyToStartMultiplayerGame = this.SelectedToolbarInfo() is LaserGunInfo;
    }
    public void WriteToSaveFile(ref SaveState.PlayerSaveInfo saveData)
    {
        saveData.playerPos = this.display.transform.position;
        saveData.playerCamEuler = this.display.transform.rotation.eulerAngles;

        // Remote players are saved from their server inventory, crafting and last received
        // toolbar; the host, who has neither, is saved from the local Player.
        if (this.serverInventory != null && this.serverCrafting != null)
        {

            this.serverInventory.WriteToSave(ref saveData);
            this.serverCrafting.WriteSaveState(saveData);
            saveData.toolbar = this.toolbarSettings;

        }
        else
        {
            Player.instance.inventory.WriteToSave(ref saveData);
            Player.instance.crafting.WriteSaveState(saveData);
            saveData.toolbar = Player.instance.toolbar.SaveToolbarData();
        }
    }

    public SaveState.PlayerSaveInfo LoadOrCreateSaveFile()
    {
        if (!SaveState.instance.GetPlayerSaveInfo(this.NetworkID, out var saveData))
        {
            Debug.Log("Creating new save data for player " + this.NetworkID + " (" + this.connectionToClient.connectionId + ")");
            saveData = SaveState.instance.CreateNewPlayerSave(this.NetworkID);
        }

        // This is to support players being moved by other players, which only works online
        // This gives different colors to multiple clients on the host in LAN mode because they join localhost
        int i = NetworkServer.connections.Count;
        i = Math.Max(0, i - 1);
        this.display.NetworknetworkColor = display.colors[i % display.colors.Count];

        display.transform.SetPositionAndRotation(saveData.playerPos, Quaternion.Euler(saveData.playerCamEuler));

        // Only affects remote players, since only they have server inventory and crafting.
        this.LoadInventoryFromSave(saveData);
        this.toolbarSettings = saveData.toolbar;
        return saveData;
    }

    public void LoadInventoryFromSave(SaveState.PlayerSaveInfo saveData)
    {
        if (this.serverInventory != null)
        {
            this.serverInventory.ReadFromSave(in saveData);
        }
        if (this.serverCrafting != null)
        {
            this.serverCrafting.ReadSaveState(saveData);
        }
    }
}

/// <summary>
/// Per machine: inventory index to list of slot deltas. Lists stay in place even after they are
/// emptied.
/// </summary>
public class MachineInventoryChange : Dictionary<int, List<NetworkInventorySlot>>
{
    public MachineInventoryChange() : base() { }

    public MachineInventoryChange(int inventoryIndex, List<NetworkInventorySlot> deltas) : base()
    {
        base.Add(inventoryIndex, deltas);
    }

    /// <summary>
    /// Appends the other change's deltas key by key, making new lists as needed; null does nothing.
    /// </summary>
    public void Add(MachineInventoryChange other)
    {
        if (other == null)
        {
            return;
        }

        foreach (int key in other.Keys)
        {
            if (!this.ContainsKey(key))
            {
                this.Add(key, new List<NetworkInventorySlot>());
            }
            this[key].AddRange(other[key]);
        }
    }

    /// <summary>
    /// Removes one equal slot per entry of the other change; keys not in this change are ignored,
    /// and empty lists are left in place.
    /// </summary>
    public void Remove(MachineInventoryChange other)
    {
        if (other == null)
        {
            return;
        }

        foreach (int key in other.Keys)
        {
            if (this.ContainsKey(key))
            {
                foreach (NetworkInventorySlot slot in other[key])
                {
                    this[key].Remove(slot);
                }
            }
        }
    }

    /// <summary>
    /// Empty lists are left behind by Remove, so emptiness is judged by list contents, not by key
    /// count alone.
    /// </summary>
    public bool IsEmpty()
    {
        if (this.Keys.Count == 0)
        {
            return true;
        }

        foreach (List<NetworkInventorySlot> list in this.Values)
        {
            if (list.Count > 0)
            {
                return false;
            }
        }
        return true;
    }
}

/// <summary>
/// Running net change to the cursor slot: one resource ID and a summed quantity, with resID -1
/// meaning no pending change.
/// </summary>
public class MouseBufferChange
{
    public int resID = -1;
    public int deltaQuantity;

    public void Add(MouseBufferChange other)
    {
        // Sometimes actions might be requested like "take 20 A" and "put 20 A". Then we receive
        // the response where those actions are denied, but then when the take is sent is imporant
        // because then we would end up thinking the we have 20 of nothing because the take request
        // has a resid of -1 for the response since it comes after the clear.
        // Not the cleanest solution but will do for now.
        // This is not resolved for inventory slots due to clear coming just from the machine slot not the other inventory slot.
        if (this.resID != other.resID)
        {
            // Example: pending {resID 5, delta 20} plus {resID 7, delta -3} becomes {resID 7,
            // delta -3}, because deltas for a different resource are dropped.
            this.deltaQuantity = 0;
        }
        this.resID = other.resID;
        this.deltaQuantity += other.deltaQuantity;
    }

    public void Remove(MouseBufferChange other)
    {
        // Example: {resID 5, delta 20} minus {delta 20} gives 0, so resID goes back to -1; resID
        // is not checked against the other change.
        this.deltaQuantity -= other.deltaQuantity;
        if (this.deltaQuantity == 0)
        {
            this.resID = -1;
        }
    }
}
