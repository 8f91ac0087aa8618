/*
 * Joins the game to Steam lobbies. Awake hooks Steamworks matchmaking and friends callbacks; a
 * host's new lobby is tagged with owner, level, save format and game version. On entering a lobby
 * with no Mirror server or client running, those tags are checked, P2P sessions are limited to the
 * owner, and a client is started aimed at the owner's SteamId. joinedLobby is the current lobby
 * and previousLobby the last one left, for rejoining. A FriendsMenu given to RequestFriendsList
 * gets lobby data updates until a lobby is entered. OnShutdown unhooks the handlers and shuts the
 * Steam client down.
 */
using Mirror;
using Steamworks;
using Steamworks.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SteamLobbyConnector : LobbyConnector
{
    /// <summary>
    /// Set to the lobby owner on entry; the P2P session filter accepts only this id.
    /// </summary>
    public SteamId hostSteamID;
    /// <summary>
    /// Null when not in a lobby; it is set only in the lobby-entered callback, not when a join or
    /// create is requested.
    /// </summary>
    public Lobby? joinedLobby;
    /// <summary>
    /// Set by LeaveLobby and read by RejoinPreviousLobby; cleared after an incompatible lobby so it
    /// is not rejoined.
    /// </summary>
    public Lobby? previousLobby;
    /// <summary>
    /// Receives lobby data changes; set by RequestFriendsList and cleared on lobby entry.
    /// </summary>
    FriendsMenu lastFriendsMenu;

    /// <summary>
    /// Nothing is hooked when the Steam client is not valid, so none of the callbacks below will
    /// fire in that case.
    /// </summary>
    public void Awake()
    {
        if (SteamClient.IsValid)
        {
            var playerName = SteamClient.Name;
            var steamID = SteamClient.SteamId;
            Debug.Log(string.Format("Player name: {0}\tSteam ID: {1}", playerName, steamID));

            SteamMatchmaking.OnLobbyCreated += SteamMatchmaking_OnLobbyCreated;
            SteamMatchmaking.OnLobbyEntered += SteamMatchmaking_OnLobbyEntered;
            SteamMatchmaking.OnLobbyMemberJoined += SteamMatchmaking_OnLobbyMemberJoined;
            SteamMatchmaking.OnLobbyDataChanged += SteamMatchmaking_OnLobbyDataChanged;

            SteamFriends.OnGameRichPresenceJoinRequested += SteamFriends_OnGameRichPresenceJoinRequested;
            SteamFriends.OnGameLobbyJoinRequested += SteamFriends_OnGameLobbyJoinRequested;

            string[] args = Environment.GetCommandLineArgs();
            string connectLobbyArg = "+connect_lobby";
            string lobbyIdArg = null;
            // Takes the value after each "+connect_lobby"; with "+connect_lobby 123" the id is
            // "123", and if the flag appears more than once the last one wins.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == connectLobbyArg && args.Length > i + 1)
                {
                    lobbyIdArg = args[i + 1];
                }
            }

            // Registers the local player's own name alongside those added as members join.
            UpdateSteamDisplayName(SteamClient.SteamId, SteamClient.Name);

            if (lobbyIdArg != null)
            {
                // ulong.Parse throws on a non-numeric id; the result is handled by the
                // lobby-entered callback.
                SteamMatchmaking.JoinLobbyAsync(ulong.Parse(lobbyIdArg));
            }
        }
        else
        {
            Debug.LogError($"Steam client not valid when initializing {nameof(SteamLobbyConnector)}");
        }
    }

    private void SteamFriends_OnGameLobbyJoinRequested(Lobby lobby, SteamId steamID)
    {
        Debug.Log($"Got callback to join lobby. lobbyID: {lobby.Id} steam ID?: {steamID}");

        // Drops any current network session before joining so the lobby-entered check sees neither
        // server nor client active.
        NetworkConnector.Disconnect();
        JoinLobby(new PlatformLobby(lobby));
    }

    private void SteamFriends_OnGameRichPresenceJoinRequested(Friend friend, string data)
    {
        Debug.Log($"Friend {friend.Id} {friend.Name} requested join: {data}");

        NetworkConnector.Disconnect();
        // The rich presence data is parsed as a lobby id; this path joins without hooking the
        // connection status handler that JoinLobby adds.
        SteamMatchmaking.JoinLobbyAsync(ulong.Parse(data));
    }

    private void SteamMatchmaking_OnLobbyDataChanged(Lobby obj)
    {
        if (lastFriendsMenu == null) return;
        lastFriendsMenu.UpdateLobbyData(new PlatformLobby(obj));
    }

    private void SteamNetworkingSockets_OnConnectionStatusChanged(Connection conn, ConnectionInfo info)
    {
        // Only a close by the peer or a local problem counts as failure; other states are ignored.
        if (info.State == ConnectionState.ClosedByPeer || info.State == ConnectionState.ProblemDetectedLocally)
        {
            NetworkConnector.Disconnect();
            Debug.Log("Client failed to connect. Showing disconnect screen");
            UIManager.instance.OpenMenu(UIManager.instance.disconnectScreen, true, true);
        }
    }

    private void SteamMatchmaking_OnLobbyEntered(Lobby obj)
    {
        // Removing the handler once inside a lobby means later connection status changes no longer
        // open the disconnect screen.
        SteamNetworkingSockets.OnConnectionStatusChanged -= SteamNetworkingSockets_OnConnectionStatusChanged;
        lastFriendsMenu = null;
        string ownerID = obj.Owner.Id.ToString();

        joinedLobby = obj;

        // When a Mirror server or client is already running, entry only records joinedLobby and
        // skips the checks and the client join.
        if (!NetworkServer.active && !NetworkClient.active)
        {
            var loadFormat = obj.GetData("saveFormat");
            var gameVersion = obj.GetData("gameVersion");
            // Passes when the lobby's save format is "6" (the value hosts write) and the versions
            // match exactly, or both contain "Dev"; for example "1.2 Dev" against "1.3 Dev"
            // passes.
            if (!6.ToString().Equals(loadFormat) ||
                !(FlowManager.instance.versionSetting.version.Equals(gameVersion) ||
                 (gameVersion.Contains("Dev") && FlowManager.instance.versionSetting.version.Contains("Dev"))))
            {
                Debug.Log($"Mismatched save format/game version! Lobby: {obj.GetData("gameVersion")} ({obj.GetData("saveFormat")}). Local: {FlowManager.instance.versionSetting.version} ({6})");

                LeaveLobby();
                // Clearing this after LeaveLobby stored it keeps RejoinPreviousLobby from
                // returning to an incompatible lobby.
                previousLobby = null;

                return;
            }
            else
            {
                Debug.Log($"Lobby entered: {obj.Id}! Owner ID: {ownerID}");

                hostSteamID = obj.Owner.Id;

                // If the lobby's level name is not found, the player stays in the lobby but no
                // client is started.
                if (FlowManager.instance.SetCurrentLevelByName(obj.GetData("level")))
                {
                    // Mirror's client connects to networkAddress, which here is the owner's
                    // SteamId as text.
                    NetworkManager.singleton.networkAddress = ownerID;

                    // Assignment replaces any earlier handler, so only requests from the current
                    // host are accepted.
                    SteamNetworking.OnP2PSessionRequest = (requesterSteamID) =>
                    {
                        if (requesterSteamID == hostSteamID)
                        {
                            SteamNetworking.AcceptP2PSessionWithUser(requesterSteamID);
                        }
                        else
                        {
                            Debug.Log($"Ignoring P2P session request from non-host user {requesterSteamID}");
                        }
                    };

                    FlowManager.JoinGameAsClient();
                }
                else
                {
                    Debug.LogError("Could not find specified lobby level in alt levels");
                }
            }
        }
    }

    private void SteamMatchmaking_OnLobbyMemberJoined(Lobby lobby, Friend friend)
    {
        Debug.Log($"Player {friend.Name} joined (ID: {friend.Id})");

        UpdateSteamDisplayName(friend.Id, friend.Name);
    }

    /// <summary>
    /// Adds or overwrites the name, so a repeated join by the same user only updates it.
    /// </summary>
    private void UpdateSteamDisplayName(SteamId id, string name)
    {
        PlatformUserId userId = new PlatformUserId(id);
        if (NetworkConnector.instance.onlineDisplayNames.ContainsKey(userId))
        {
            NetworkConnector.instance.onlineDisplayNames[userId] = name;
        }
        else
        {
            NetworkConnector.instance.onlineDisplayNames.Add(userId, name);
        }
    }

    /// <summary>
    /// Runs for the host; the data keys written here are the ones OnLobbyEntered and the friends
    /// menu read.
    /// </summary>
    private void SteamMatchmaking_OnLobbyCreated(Steamworks.Result result, Lobby lobby)
    {
        if (result == Steamworks.Result.OK)
        {
            Debug.Log($"Created lobby {lobby.Id}! Setting public. Owner ID: {lobby.Owner.Id}");
            lobby.SetData("owner", SteamClient.Name);
            lobby.SetData("ownerID", SteamClient.SteamId.ToString());
            lobby.SetData("level", FlowManager.instance.curLevel.name);
            lobby.SetData("saveFormat", 6.ToString());
            lobby.SetData("gameVersion", FlowManager.instance.versionSetting.version);

            // Initial lobby preference setting
            if (NetworkConnector.instance.playerLobbyPreference == NetworkConnector.LobbyType.OpenToFriends)
            {
                lobby.SetFriendsOnly();
            }
            else if (NetworkConnector.instance.playerLobbyPreference == NetworkConnector.LobbyType.InviteOnly)
            {
                lobby.SetPrivate();
            }

            lobby.SetJoinable(true);

            foreach (KeyValuePair<string, string> entry in lobby.Data)
            {
                Debug.Log($"{entry.Key}: {entry.Value}");
            }
        }
        else
        {
            Debug.LogError($"Failed to create lobby: {result}");
        }
    }

    /// <summary>
    /// For a host already in a lobby, the preference changes its visibility, and Private leaves it;
    /// a host not in a lobby creates one unless the preference is Private. Non-hosts do nothing.
    /// </summary>
    public void UpdateLobbyType()
    {
        if (NetworkConnector.IsHost && IsInLobby())
        {
            if (NetworkConnector.instance.playerLobbyPreference == NetworkConnector.LobbyType.OpenToFriends)
            {
                joinedLobby.Value.SetFriendsOnly();
            }
            else if (NetworkConnector.instance.playerLobbyPreference == NetworkConnector.LobbyType.InviteOnly)
            {
                joinedLobby.Value.SetPrivate();
            }
            else if (NetworkConnector.instance.playerLobbyPreference == NetworkConnector.LobbyType.Private)
            {
                LeaveLobby();
            }
        }
        else if (NetworkConnector.IsHost && NetworkConnector.instance.playerLobbyPreference != NetworkConnector.LobbyType.Private)
        {
            StartLobby();
        }
    }

    public void JoinLobby(PlatformLobby platformLobby)
    {
        // The explicit cast assumes the PlatformLobby wraps a Steam lobby.
        Lobby lobby = (Lobby)platformLobby.steamLobby;
        Debug.Log($"Attempting to join lobby as client {lobby.Id}");
        // Hooked before joining so a failed connection during the join can show the disconnect
        // screen; OnLobbyEntered removes it again.
        SteamNetworkingSockets.OnConnectionStatusChanged += SteamNetworkingSockets_OnConnectionStatusChanged;
        lobby.Join();
    }

    /// <summary>
    /// Builds the list in two passes: friends in this game, with their lobby when they have one,
    /// then other friends with online ones first; the menu is updated once, after the await.
    /// </summary>
    public async void RequestFriendsList(FriendsMenu menu)
    {
        lastFriendsMenu = menu;

        List<TechFriend> techFriends = new List<TechFriend>();

        // This forces the request of any new lobby data
        await SteamMatchmaking.LobbyList.RequestAsync();

        var allFriends = SteamFriends.GetFriends().ToList();
        var friendsInThisGame = allFriends.FindAll((Friend f) => { return f.IsPlayingThisGame; });

        Debug.Log("requesting friends list, num playing game: " + friendsInThisGame.Count);

        foreach (Friend f in friendsInThisGame)
        {
            if (f.GameInfo.HasValue)
            {
                var gameinfo = f.GameInfo.Value;
                if (gameinfo.Lobby.HasValue)
                {
                    var lobby = gameinfo.Lobby.Value;
                    Debug.Log("We found a friend in a lobby!");
                    techFriends.Add(new TechFriend(new PlatformUserId(f.Id), f.Name, f.IsPlayingThisGame, f.IsOnline, new PlatformLobby(lobby)));

                    // Refreshing asks Steam for the lobby's data; the result arrives through
                    // OnLobbyDataChanged and is passed to lastFriendsMenu.
                    lobby.Refresh();
                }
                else
                {
                    techFriends.Add(new TechFriend(new PlatformUserId(f.Id), f.Name, f.IsPlayingThisGame, f.IsOnline, null));
                }
            }
        }

        // OrderByDescending on a bool puts true first, so online friends come before offline ones.
        foreach (Friend f in allFriends.FindAll((Friend f) => { return !f.IsPlayingThisGame; }).OrderByDescending((Friend f) => { return f.IsOnline; }))
        {
            techFriends.Add(new TechFriend(new PlatformUserId(f.Id), f.Name, f.IsPlayingThisGame, f.IsOnline, null));
        }

        menu.UpdateFriendsList(techFriends);
    }

    /// <summary>
    /// Does nothing for a Private preference or when joinedLobby is set; otherwise requests a lobby
    /// for at most 4 members, and setup continues in OnLobbyCreated.
    /// </summary>
    public void StartLobby()
    {
        if (NetworkConnector.instance.playerLobbyPreference == NetworkConnector.LobbyType.Private) return;
        
        if (!joinedLobby.HasValue || !joinedLobby.HasValue)
        {
            Debug.Log("Trying to start a lobby");
            SteamMatchmaking.CreateLobbyAsync(maxMembers: 4);
        }
        else
        {
            Debug.Log("Not starting lobby because lobby already exists");
        }
    }

    /// <summary>
    /// Unhooks every handler added in Awake and JoinLobby before shutting the client down.
    /// </summary>
    public void OnShutdown()
    {
        Debug.Log("Shutting down steam client");
        SteamMatchmaking.OnLobbyCreated -= SteamMatchmaking_OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= SteamMatchmaking_OnLobbyEntered;
        SteamMatchmaking.OnLobbyMemberJoined -= SteamMatchmaking_OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyDataChanged -= SteamMatchmaking_OnLobbyDataChanged;
        SteamNetworkingSockets.OnConnectionStatusChanged -= SteamNetworkingSockets_OnConnectionStatusChanged;
        SteamFriends.OnGameRichPresenceJoinRequested -= SteamFriends_OnGameRichPresenceJoinRequested;

        SteamFriends.OnGameLobbyJoinRequested -= SteamFriends_OnGameLobbyJoinRequested;

        SteamClient.Shutdown();
    }

    /// <summary>
    /// previousLobby is updated only when a lobby was actually left; joinedLobby is cleared in
    /// every case.
    /// </summary>
    public void LeaveLobby()
    {
        if (IsInLobby())
        {
            joinedLobby.Value.Leave();
            previousLobby = joinedLobby;
        }

        joinedLobby = null;
    }

    /// <summary>
    /// Rejoin the previous lobby the player was at
    /// </summary>
    public void RejoinPreviousLobby()
    {
        // Joins directly, without the connection status handler that JoinLobby adds; previousLobby
        // is kept.
        if (previousLobby.HasValue && previousLobby.HasValue)
        {
            previousLobby.Value.Join();
        }
    }

    public bool IsInLobby()
    {
        return joinedLobby.HasValue && joinedLobby.HasValue;
    }

    /// <summary>
    /// Returns 0, through SteamId's conversion from an integer, when not in a lobby.
    /// </summary>
    public SteamId GetLobbyID()
    {
        if (IsInLobby())
        {
            return joinedLobby.Value.Id;
        }
        return 0;
    }

    public PlatformLobby GetLobby()
    {
        if (IsInLobby())
        {
            return new PlatformLobby(joinedLobby.Value);
        }

        return null;
    }

    /// <summary>
    /// Invite friend to the current lobby
    /// </summary>
    /// <param name="friendId"></param>
    public void InviteFriend(PlatformUserId friendId)
    {
        // Does nothing when not in a lobby.
        if (joinedLobby.HasValue && joinedLobby.HasValue)
        {
            joinedLobby.Value.InviteFriend(friendId.steamId);
        }
    }

    public void DisplaySystemInviteScreen()
    {
    }

    public void Start()
    {
    }

    public void Update()
    {
    }
}
