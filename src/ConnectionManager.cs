/*
 * Carries dig and inventory changes across the network as small value structs, and runs one
 * persistent component that starts and stops Mirror hosting and joining alongside a platform lobby
 * connector. Awake sets the single instance, initialises Platform and creates the connector, which
 * Start and Update then drive each frame. ConnectAsHost starts the Mirror host before opening a
 * lobby, and ConnectAsClient starts a client. Disconnect stops whichever side is active and clears
 * queued multiplayer actions. Host and client flags are static, so later calls such as
 * AttemptReconnect can read them.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// One change to the cell at i, j, k: the new material and the one it replaced. resourceType -1
/// with quantity 0 means no resource came with the dig until WithResources sets them.
/// </summary>
public struct NetworkDigAction {
    public int i;
    public int j;
    public int k;
    public int materialID;
    public int previousMaterial;
    public int resourceType;
    public int resourceQuantity;

    public NetworkDigAction(int i, int j, int k, int uniqueID, int prevMaterialID) {
        this.i = i;
        this.j = j;
        this.k = k;
        materialID = uniqueID;
        previousMaterial = prevMaterialID;
        resourceType = -1;
        resourceQuantity = 0;
    }

    /// <summary>
    /// Changes this value and returns a copy of it, so it chains on the constructor: new
    /// NetworkDigAction(1, 2, 3, 5, 0).WithResources(7, 4) yields resType 7 and resCount 4.
    /// </summary>
    public NetworkDigAction WithResources(int oreType, int quantity) {
        resourceQuantity = quantity;
        resourceType = oreType;
        return this;
    }

    public override string ToString() {
        return "i: " + i + ", j: " + j + ", k: " + k + ", materialID: " + materialID + ", prevMat: " +
               previousMaterial + ", resType: " + resourceType + ", resCount: " + resourceQuantity;
    }
}

/// <summary>
/// None of the conversions below set slotIndex, so it stays 0 until the caller assigns it.
/// </summary>
public struct NetworkInventorySlot {
    public int slotIndex;
    public int resID;
    public int quantity;

    public static implicit operator NetworkInventorySlot(ResourceStack stack) {
        return new NetworkInventorySlot { resID = stack.id, quantity = stack.count };
    }

    public static implicit operator NetworkInventorySlot(DestructibleReward reward) {
        return new NetworkInventorySlot { resID = reward.resource.uniqueId, quantity = reward.quantity };
    }

    public static implicit operator NetworkInventorySlot(KeyValuePair<ResourceInfo, int> pair) {
        return new NetworkInventorySlot { resID = pair.Key.uniqueId, quantity = pair.Value };
    }

    /// <summary>
    /// A lone ResourceInfo converts to a stack of exactly one.
    /// </summary>
    public static implicit operator NetworkInventorySlot(ResourceInfo info) {
        return new NetworkInventorySlot { resID = info.uniqueId, quantity = 1 };
    }

    public static implicit operator NetworkInventorySlot(FragmentReward reward) {
        return new NetworkInventorySlot { resID = reward.info.uniqueId, quantity = reward.quantity };
    }

    public static implicit operator NetworkInventorySlot(Reward reward) {
        return new NetworkInventorySlot { resID = reward.info.uniqueId, quantity = reward.quantity };
    }

    public override string ToString() {
        // Only a positive resID is looked up; 0 or a negative id prints "null" in place of a name.
        return slotIndex + ": " + quantity + "x " + (resID > 0 ? SaveState.GetResInfoFromId(resID).displayName : "null") + " (" + resID + ")";
    }
}

public class NetworkConnector : MonoBehaviour
{

    public enum LobbyType {
	    Private = 0,
	    InviteOnly = 1,
	    OpenToFriends = 2
    };

	public LobbyType playerLobbyPreference = LobbyType.OpenToFriends;

    public static NetworkConnector instance;
    public LobbyConnector lobbyConnector { get; private set; }
    /// <summary>
    /// Static, so the flags belong to the process, not to one component. wasHost outlives
    /// Disconnect so AttemptReconnect can pick the host path.
    /// </summary>
    private static bool isHost;
    private static bool wasHost;
    private static bool isClient;
    private Dictionary<string, NetworkConnection> playerTargets;

    public Dictionary<PlatformUserId, string> onlineDisplayNames = new Dictionary<PlatformUserId, string>();

    private void Awake()
    {
	    // A second copy removes only this component and keeps the first instance; Destroy(this)
	    // does not remove the GameObject.
	    if (instance != null && instance != this) {
		    Destroy(this);
		    return;
	    }

        instance = this;
        playerTargets = new Dictionary<string, NetworkConnection>();

        // Kept across scene loads so the connection and lobby state survive level changes.
        DontDestroyOnLoad(this);
        Platform.Init();

        // The platform may return no connector, so the lobby calls below check for null before
        // use.
        lobbyConnector = Platform.mgr.CreateLobbyConnector();
	    if (lobbyConnector != null) lobbyConnector.Awake();
    }

    private void Start()
    {
	    if (lobbyConnector != null) {
		    lobbyConnector.Start();
	    }
    }

    private void Update()
    {
	    if (lobbyConnector != null) {
		    lobbyConnector.Update();
	    }
	    // Platform.mgr is updated every frame, whether or not a connector exists.
	    Platform.mgr.Update();
    }

    public static void ConnectAsHost() {
        // Even when this bails out, the game is still marked as multiplayer.
        if(NetworkClient.active) { //CHECK IF ALREADY HOSTING
            Debug.LogWarning("Attempted to host when already a client");
            FlowManager.isSinglePlayerGame = false;
            return;
        }

        Debug.Log("Loading into level, hosting");
        isHost = true;
        isClient = false;
        wasHost = true;

        // The host must start first, because StartLobby refuses to run unless NetworkServer.active
        // is true. Replay mode hosts without any lobby.
        NetworkManager.singleton.StartHost();

        if (!FlowManager.isReplayMode) {
	        StartLobby();
        }
        
		FlowManager.isSinglePlayerGame = false;
    }

    public static void StartLobby() {
	    if (instance == null)
		    return;
	    
		if (!NetworkServer.active) {
			Debug.Log("Can't start lobby when we're not running a server. This is almost certainly a mistake.");
			return;
		}
			
        if (instance.lobbyConnector != null) {
	        instance.lobbyConnector.StartLobby();
        }
    }

    public static void JoinLobby(PlatformLobby lobby) {
	    if (instance == null)
		    return;
	    
        if (instance.lobbyConnector != null) {
	        // Any running session is ended first, and Disconnect also leaves the current lobby by
	        // default before the new one is joined.
	        if (NetworkClient.active || NetworkServer.active) {
		        Disconnect();
	        }
	        instance.lobbyConnector.JoinLobby(lobby);
        }
    }

    public static void InvitePlayer(PlatformUserId player) {
	    if (instance == null)
		    return;
	    
        if (instance.lobbyConnector != null) {
	        instance.lobbyConnector.InviteFriend(player);
        }
    }

    public static void ConnectAsClient() {
        // Calling this while hosting only stops the host and returns; no client is started.
        if (NetworkClient.isHostClient) { //STOP HOST
            NetworkManager.singleton.StopHost();
            return;
        }
        if (NetworkClient.active) //ALREADY CONNECTIONG, RETURN
        {
            Debug.LogWarning("Attempted to connect when already connected");
            return;
        }

        // In replay mode nothing is started and the flags stay unchanged.
        if (!FlowManager.isReplayMode) {
	        // With no lobby connector, the client falls back to localhost; otherwise the address
	        // is left as set elsewhere.
	        if (instance == null || instance.lobbyConnector == null) {
		        NetworkManager.singleton.networkAddress = "localhost";
	        }
	        NetworkManager.singleton.StartClient();
	        isHost = false;
	        wasHost = false;
	        isClient = true;
        }
    }

    public static void Disconnect(bool leaveLobby = true) {
        if(NetworkClient.active && isHost) {
            Debug.Log("Disconnecting host");
            // Client authority is removed from the relay before the host stops.
            if(NetworkMessageRelay.instance != null)
                NetworkMessageRelay.instance.netIdentity.RemoveClientAuthority(); //AVOID THE NETWORK IDENTITY ALREADY HAS AN OWNER ERROR
            Debug.Log("Back to main menu, stopping host");
            NetworkManager.singleton.StopHost();
            wasHost = true;
        }
        else if(NetworkClient.active) {
            Debug.Log("Disconnecting client");
            NetworkManager.singleton.StopClient();
            wasHost = false;
        }

		//Clear mp actions from last MP game
	    if (SaveState.instance != null) {
		    // Runs even when no client was active, so stale actions never carry into the next
		    // game.
		    SaveState.instance.FlushMPActions();
	    }

		if (NetworkMessageRelay.instance != null)
	        NetworkMessageRelay.instance.ClearActionQueue();
	    // Passing false keeps lobby membership while the network session is dropped.
	    if (leaveLobby && instance != null && instance.lobbyConnector != null) {
		    instance.lobbyConnector.LeaveLobby();
	    }
	    isHost = false;
	    isClient = false;
    }

    /// <summary>
    /// The checks run in order: stay put while in a lobby, host again if we hosted last, rejoin the
    /// previous lobby if a connector exists, or else connect directly as a client.
    /// </summary>
    public void AttemptReconnect() {
	    if (IsInLobby) {
		    Debug.Log("Is currently in lobby. Not reconnecting because I'm gonna let this play out.");
		    return;
	    }
	    
	    if (wasHost) {
		    Debug.Log("attempting to reconnect as host");
		    ConnectAsHost();
		    return;
	    }
	    
	    if (lobbyConnector != null) {
		    lobbyConnector.RejoinPreviousLobby();
            return;
	    }

        ConnectAsClient();
    }

    public static bool IsHost {
        get { return isHost; }
    }
    
    public static bool WasHost {
        get { return wasHost; }
    }
    
    public static bool IsClient {
        get { return isClient; }
    }

	public static bool IsInLobby {
		// False when there is no instance or no connector.
		get { return instance != null && instance.lobbyConnector != null && instance.lobbyConnector.IsInLobby(); }
	}

	public static PlatformLobby Lobby {
		// Null when the instance or the connector is missing.
		get { return instance?.lobbyConnector?.GetLobby(); }
	}

	public void RequestFriendsList(FriendsMenu menu) {
		if (lobbyConnector != null) {
			lobbyConnector.RequestFriendsList(menu);
		}
	}

	private void OnApplicationQuit() {
		if (lobbyConnector != null) {
			lobbyConnector.OnShutdown();
		}
	}

	public void ShowInviteGUI() { //Browse friends to invite them
		lobbyConnector.DisplaySystemInviteScreen();
	}

	/// <summary>
	/// Inserts the name or overwrites the existing entry for that id.
	/// </summary>
	public void UpdateDisplayName(PlatformUserId id, string name) {
		if (onlineDisplayNames.ContainsKey(id)) 
			onlineDisplayNames[id] = name;
		else
			onlineDisplayNames.Add(id, name);
	}

	public void RemoveDisplayName(PlatformUserId id) {
		if (onlineDisplayNames.ContainsKey(id))
			onlineDisplayNames.Remove(id);
	}
}
