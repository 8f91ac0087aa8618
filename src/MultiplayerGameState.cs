using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Host store multiplayer game data and distributes it to clients as necessary.
/// Handles multiplayer game logic (timing,...)
/// </summary>
public class MultiplayerGameState
{
    /// <summary>
    /// Basic state of the multiplayer game loop
    /// </summary>
    public enum EGameState
    {
        None,                       // No active game
        Host_WaitingForNetwork,
        ReadyingUp,                 // Game data chosen, players can start figuring out their readiness to start the game
        Countdown,                  // Players ready, runs the countdown to start game
        Active,                     // Actively running
        TimedOut,                   // Game has timed out and will now end
        Ended                       // Just ended, results shown
    }

    public enum EGameResult
    {
        None,
        TimeOut,                    // Game ran out of allotted time
        GameOver,                   // One team won normally
    }

    [System.Serializable]
    public struct PlayerState
    {
        public uint PlayerNetId;
        public int Points;
        public EMultiplayerTeam Team;
        public uint NexusInstanceId;
    }

    [System.Serializable]
    public struct GameRuntimeState
    {
        public PlayerState[] Players;
        public uint[] NexusInstancIDs;
    }

    [System.Serializable]
    public struct GameResult
    {
        public int GameDataId;
        public EGameResult Result;
        public EMultiplayerTeam WinningTeam;
        public float Duration;
    }

    /// <summary>
    /// Only SetState may change the state outside of Client_EndGame and CopyFrom, because it also
    /// zeroes _timer, which every phase then measures its own duration against.
    /// </summary>
    private EGameState _state;
    private float _timer;
    /// <summary>
    /// -1 means no game has been chosen; CopyFrom uses it to look up ActiveGameData, and that
    /// lookup fails while no game is chosen.
    /// </summary>
    private int _activeGameId = -1;
    private GameResult _lastGameResult;
    private GameRuntimeState _gameRuntimeState;
    private MultiplayerGameRuntimeState _gameRuntimeRunner;

    public static MultiplayerGameState instance => MachineManager.instance.multiplayerGameState;

    /// <summary>
    /// Are we in an active game? NOTE: ignores "ended" state, so a game can be in progress if it's displaying results.
    /// </summary>
    public bool IsInGame => _state != EGameState.None && _state != EGameState.Ended;

    /// <summary>
    /// Only returns true if the game is actively running and gameplay is in-progress.
    /// Use that to check if items can be collected, nexus looted, etc.
    /// </summary>
    public bool IsGameRunning => _state == EGameState.Active;

    public bool IsLocalPlayerInGame { get; private set; } = false;

    public EGameState CurrentState => _state;
    public MultiplayerGameData ActiveGameData { get; private set; }
    public MultiplayerGameData LastGameData { get; private set; }
    public GameRuntimeState RuntimeState => _gameRuntimeState;
    public MultiplayerGameRuntimeState RuntimeLogic => _gameRuntimeRunner;
    public GameResult LastGameResult => _lastGameResult;

    /// <summary>
    /// Check whether a multiplayer game session is valid and ready to be created.
    /// NOTE: This does not get replicated - this must be checked on both client and host before sending
    /// the command to create the game session.
    /// </summary>
    public bool CanCreateNewGame(int gameId, out MultiplayerGameData multiplayerGameData, out string errorMessage)
    {
        multiplayerGameData = null;

        if (IsInGame)
        {
            errorMessage = "Game already in progress";
            return false;
        }

        if (!GameDefines.instance.TryGetMultiplayerGameById(gameId, out multiplayerGameData))
        {
            errorMessage = $"Invalid game id: {gameId}";
            return false;
        }

        if (!multiplayerGameData.CanCreateGame(out errorMessage))
        {
            return false;
        }

        errorMessage = "";

        return true;
    }

    #region Network
    /// <summary>
    /// Called by Host
    /// </summary>
    public bool Local_TryCreateGame(int gameId)
    {
        // This is the same check clients must run, since nothing here is replicated; failing it
        // sends no network action.
        if (!CanCreateNewGame(gameId, out MultiplayerGameData _, out string errorMessage))
        {
            Debug.LogWarning($"Local_StartGame: can't start a game. ({errorMessage})");
            return false;
        }

        SendNetworkAction(EMultiplayerActionType.StartNewGame, gameId.ToString());

        return true;
    }

    /// <summary>
    /// Server receives a command to create a new game and begins the "Waiting for Players to Ready Up"
    /// </summary>
    public void Client_CreateGame(int gameId)
    {
        // The lookup result is not checked, so an unknown id leaves ActiveGameData null while the
        // state still moves to ReadyingUp.
        GameDefines.instance.TryGetMultiplayerGameById(gameId, out MultiplayerGameData multiplayerGameData);

        _activeGameId = gameId;
        ActiveGameData = multiplayerGameData;

        SetState(EGameState.ReadyingUp);
    }

    private void Host_StartCountdown()
    {
        if (!GameState.instance.isHost)
        {
            Debug.LogError($"[{Time.frameCount}] Cannot call {nameof(Host_StartCountdown)} on clients - only host can use this!");
            return;
        }

        // Players and teams must be fixed before the countdown action is sent, because
        // SendNetworkAction attaches _gameRuntimeState to the message.
        Host_InitGameRuntimeState();

        // The host parks in Host_WaitingForNetwork so that Update takes no phase branch while the
        // action is in flight; leaving the state is up to the receiving Client_ handler.
        SetState(EGameState.Host_WaitingForNetwork);
        SendNetworkAction(EMultiplayerActionType.StartCountdown);
    }

    public void Client_StartCountdown()
    {
        // The player list comes from the host's runtime state; a local player who was not ready
        // when it was built gets no team.
        IsLocalPlayerInGame = TryGetPlayerIndexById(Player.instance.networkedPlayer.netId, out int playerIndex);

        if (IsLocalPlayerInGame)
        {
            EMultiplayerTeam team = _gameRuntimeState.Players[playerIndex].Team;

            Player.instance.equipment.laserGun.SetTeam(team);
        }

        SetState(EGameState.Countdown);
    }

    private void Host_StartRunningGame()
    {
        SetState(EGameState.Host_WaitingForNetwork);
        SendNetworkAction(EMultiplayerActionType.StartRunningGame);
    }

    public void Client_StartRunningGame(MultiplayerGameInfo info)
    {
        IsLocalPlayerInGame = TryGetPlayerIndexById(Player.instance.networkedPlayer.netId, out int playerIndex);

        // Spectators skip the gun setup, but still create the runtime runner and reach Active.
        if (IsLocalPlayerInGame)
        {
            // The gun is reset before the team is set again, so the team from the countdown survives
            // the reset.
            Player.instance.equipment.laserGun.ResetState();

            EMultiplayerTeam team = _gameRuntimeState.Players[playerIndex].Team;

            Player.instance.equipment.laserGun.SetTeam(team);
        }

        _gameRuntimeRunner = ActiveGameData.GetRuntimeState();
        _gameRuntimeRunner.OnGameStart(ActiveGameData, info);

        UIManager.instance.hud.MultiplayerGames.OnGameStart(this);

        SetState(EGameState.Active);
    }

    /// <summary>
    /// Host can end the game after it's running, or can tell all clients to hide the "waiting for players" message if not enough players show up
    /// </summary>
    private void Host_EndGame(EGameResult gameResult, EMultiplayerTeam winningTeam)
    {
        if (!GameState.instance.isHost)
        {
            Debug.LogError($"[{Time.frameCount}] Cannot call {nameof(Host_EndGame)} on clients - only host can use this!");
            return;
        }

        if (!IsInGame)
        {
            Debug.LogWarning($"[{Time.frameCount}] Trying to end a game but no game is currently active");
            return;
        }

        GameResult result = new GameResult()
        {
            GameDataId = _activeGameId,
            Result = gameResult,
            WinningTeam = winningTeam,
            Duration = _timer,
        };

        // _timer is captured into Duration above, before SetState zeroes it.
        SetState(EGameState.Host_WaitingForNetwork);
        SendNetworkAction(EMultiplayerActionType.EndGame, JsonUtility.ToJson(result));
    }

    public void Client_EndGame(GameResult result)
    {
        LastGameData = ActiveGameData;
        // Setting _state directly skips the log entry; SetState below sets it again and resets the
        // timer so the results display starts from 0.
        _state = EGameState.Ended;
        _lastGameResult = result;
        ActiveGameData = null;

        NexusInstance.RemoveAllInWorldMarkers();

        SetState(EGameState.Ended);
    }

    /// <summary>
    /// Host can cancel a game if waiting for players to ready up times out
    /// </summary>
    private void Host_CancelGame()
    {
        if (!GameState.instance.isHost)
        {
            Debug.LogError($"[{Time.frameCount}] Cannot call {nameof(Host_CancelGame)} on clients - only host can use this!");
            return;
        }
        SetState(EGameState.Host_WaitingForNetwork);
        // Action type None carries the cancel request; the handler for it is expected to call
        // Client_CancelGame.
        SendNetworkAction(EMultiplayerActionType.None);
    }

    public void Client_CancelGame()
    {
        SetState(EGameState.None);
    }
    #endregion

    #region Multiplayer folk logic

    public void OnShotHit(ShootInfo shootInfo)
    {
        if (IsGameRunning)
        {
            // Hits from anyone outside the player list (spectators, unknown net ids) score
            // nothing.
            if(!TryGetPlayerIndexById(shootInfo.shooterNetId, out int shooterIndex)) // no valid shooter
            {
                return;
            }

            if (shootInfo.DidHitPlayer)
            {
                if(TryGetPlayerIndexById(shootInfo.TargetPlayerHitNetId, out int targetIndex))
                {
                    // The player states are passed by ref, so the game data can change both
                    // shooter and target in the shared array directly.
                    ActiveGameData.OnShotHitPlayer(shootInfo, 
                        ref _gameRuntimeState.Players[shooterIndex],
                        ref _gameRuntimeState.Players[targetIndex]);
                }
            }
            else if(shootInfo.DidHitAnything)
            {
                ActiveGameData.OnShotHitObject(shootInfo, ref _gameRuntimeState.Players[shooterIndex]);
            }
        }
        else if(shootInfo.IsLocalPlayerHit)
        {
            // Outside a running game, a hit on the local player locks its gun instead of scoring.
            Player.instance.equipment.GetEquipment<LaserGun>(GameDefines.instance.LaserGunInfo).LockGun();
        }
    }

    public void LootNexusByPlayer(MultiplayerGameLootNexusInfo info)
    {
        if (IsGameRunning)
        {
            if (_gameRuntimeRunner is MultiplayerGameLootRuntimeState lootRuntimeState)
            {
                lootRuntimeState.PlayerLootNexus(info);
            }
        }
    }

    public void GivePointsToPlayer(uint playerID, int points)
    {
        if (TryGetPlayerIndexById(playerID, out int playerIndex))
        {
            // Writes through the ref return, so the change lands in the shared array rather than
            // in a copy of the struct.
            GetPlayerState(playerIndex).Points += points;
        }
    }

    public ref PlayerState GetPlayerState(int playerIndex) => ref _gameRuntimeState.Players[playerIndex];

    public bool TryGetCurrentCountdown(out float countdown)
    {
        float countdownMax = 0;

        // Each phase has its own length, measured from the last SetState. For example, a 10 s
        // countdown with _timer at 3.5 shows 6.5, and the result is clamped at 0 once the time
        // passes.
        if(CurrentState == EGameState.ReadyingUp)
        {
            countdownMax = ActiveGameData.ReadyStateDuration;
        }
        if (CurrentState == EGameState.Countdown)
        {
            countdownMax = ActiveGameData.StartGameCountdown;
        }
        if(CurrentState == EGameState.Active)
        {
            // A MaxGameDuration of 0 or less means an active game has no time limit, so false is
            // returned.
            if(ActiveGameData.MaxGameDuration > 0)
            {
                countdownMax = ActiveGameData.MaxGameDuration;
            }
        }

        if(countdownMax > 0)
        {
            countdown = Mathf.Max(countdownMax - _timer, 0);   
            return true;
        }

        countdown = 0;
        return false;
    }

    /// <summary>
    /// Host only - updates number of players readying up
    /// NOTE: ONLY call this when all clients have replicated NetworkedPlayer, or readyPlayers count will be off!
    /// </summary>
    private void Host_UpdatePlayersReadyState(out int readyPlayers, out int totalPlayers)
    {
        if (!GameState.instance.isHost)
        {
            Debug.LogError($"[{Time.frameCount}] Cannot call {nameof(Host_UpdatePlayersReadyState)} on clients - only host can use this!");
            readyPlayers = 0;
            totalPlayers = 0;
            return;
        }

        totalPlayers = GameState.instance.allPlayers.Count;
        readyPlayers = 0;
        foreach (var (_, networkedPlayer) in GameState.instance.allPlayers)
        {
            // The ready flag is refreshed before it is read, so the count reflects the current
            // frame.
            networkedPlayer.UpdateMultiplayerReadyState();

            if (networkedPlayer.IsReadyToStartMultiplayerGame)
            {
                readyPlayers++;
            }
        }
    }

    /// <summary>
    /// Called on a client when receiving data from host and replicated by Player
    /// </summary>
    public void Client_UpdateStateFromHost(GameRuntimeState runtimeState)
    {
        _gameRuntimeState = runtimeState;
    }

    /// <summary>
    /// Should be called from clients (works on host too)
    /// </summary>
    public void SpawnLocalPlayerInHomeNexus()
    {
        if(TryGetPlayerIndexById(Player.instance.networkedPlayer.netId, out int playerIndex))
        {
            uint nexusId = _gameRuntimeState.Players[playerIndex].NexusInstanceId;

            if(MachineManager.instance.GetRefFromId(nexusId, out MachineInstanceRef<NexusInstance> nexusInstanceRef))
            {
                if (nexusInstanceRef.Verify())
                {
                    nexusInstanceRef.Get().GetSpawn(out Vector3 pos, out Quaternion rot);
                    Player.instance.fpcontroller.TeleportToSpawnInfo(new PlayerSpawnInfo() { pos = pos, rot = rot });
                }
            }
        }
    }

    public Dictionary<EMultiplayerTeam, int> GetTeamScores()
    {
        // Teams get a key only when at least one player is on them. An empty Players array gives
        // an empty dictionary; a null one throws.
        Dictionary < EMultiplayerTeam, int > teamScores = new();

        for (int i = 0; i < _gameRuntimeState.Players.Length; i++)
        {
            EMultiplayerTeam t = _gameRuntimeState.Players[i].Team;
            int p = _gameRuntimeState.Players[i].Points;

            if (!teamScores.ContainsKey(t))
            {
                teamScores.Add(t, 0);
            }

            teamScores[t] += p;
        }

        return teamScores;
    }

    public static Dictionary<EMultiplayerTeam, uint> GetTeamNexuses(bool includeLoot)
    {
        Dictionary<EMultiplayerTeam, uint> teamToNexusId = new();

        IMachineList nexusList = MachineManager.instance.GetMachineList(MachineTypeEnum.Nexus);
        int nexusCount = nexusList.GetCurrentArrayCount();
        for (int i = 0; i < nexusCount; i++)
        {
            if (nexusList.IsValidIndex(i))
            {
                ref NexusInstance nexus = ref nexusList.GetTyped<NexusInstance>(i);

                if (!teamToNexusId.ContainsKey(nexus.team))
                {
                    // Team value 0 is the loot nexus; it is left out unless includeLoot is set.
                    // Only the first nexus found per team is kept.
                    if (includeLoot || (short)nexus.team != 0)
                    {
                        teamToNexusId.Add(nexus.team, nexus.commonInfo.instanceId);
                    }
                }
            }
        }

        return teamToNexusId;
    }
    #endregion

    #region Setters/getters

    /// <summary>
    /// Called in MPJoinMultiplayerGames
    /// </summary>
    public void Update(float dt, bool isRefresh)
    {
        if (!IsInGame)
        {
            return;
        }

        // A client whose network has shut down drops straight to None. It still adds to the timer
        // this frame, but none of the phase branches match.
        if (NetworkConnector.IsClient && !NetworkManager.singleton.isNetworkActive)
        {
            SetState(EGameState.None);
        }

        // The timer runs on every peer, but only the host acts on it; clients get corrected by
        // CopyFrom.
        _timer += dt;

        if (_state == EGameState.ReadyingUp)
        {
            if (GameState.instance.isHost)
            {
                Host_UpdatePlayersReadyState(out int readyPlayers, out int totalPlayers);

                // Starting is checked before the timeout, so a lobby that becomes ready on the
                // last frame still starts rather than being cancelled.
                if (ActiveGameData.CanStartGame(_timer, readyPlayers, totalPlayers))
                {
                    Host_StartCountdown();
                }
                else if(_timer >= ActiveGameData.ReadyStateDuration) // cancel ready up stage
                {
                    Host_CancelGame();
                }
            }
        }
        else if (_state == EGameState.Countdown)
        {
            if (GameState.instance.isHost)
            {
                if (_timer >= ActiveGameData.StartGameCountdown)
                {
                    Host_StartRunningGame();
                }
            }
        }
        else if (_state == EGameState.Active)
        {
            // gameplay

            _gameRuntimeRunner.Update(ActiveGameData, dt);

            if (GameState.instance.isHost)
            {
                if(ActiveGameData.CanEndGame(this, _timer, out EGameResult result, out EMultiplayerTeam winningTeam))
                {
                    Host_EndGame(result, winningTeam);
                }
            }
        }
    }

    public void UpdateVisuals(float dt)
    {
        if (UIManager.instance.hud.MultiplayerGames == null)
        {
            return;
        }

        UIManager.instance.hud.MultiplayerGames.UpdateVisuals(this);
    }

    /// <summary>
    /// Called on clients whenever a new message with latest game state is received
    /// </summary>
    public void CopyFrom(in MultiplayerGameState src)
    {
        _state = src._state;
        _timer = src._timer;
        _activeGameId = src._activeGameId;
        _lastGameResult = src._lastGameResult;
        _gameRuntimeState = src._gameRuntimeState;

        if(src._gameRuntimeRunner != null)
        {
            // CopyTo takes the local runner by ref, so it can reuse the existing instance or
            // replace it.
            src._gameRuntimeRunner.CopyTo(ref _gameRuntimeRunner);
        }
        else
        {
            _gameRuntimeRunner = null;
        }

        // While a scene transition is in progress, the player lookup and ActiveGameData are left
        // as they were.
        if (FlowManager.isTransitioning == false)
        {
            // refresh these only in scenes other than the game itself
            IsLocalPlayerInGame = IsPlayerInGame(Player.instance.networkedPlayer.netId);

            if (GameDefines.instance.TryGetMultiplayerGameById(_activeGameId, out MultiplayerGameData gameData))
            {
                ActiveGameData = gameData;
            }
            else
            {
                ActiveGameData = null;
            }
        }
    }

    private void SetState(EGameState newState)
    {
        Debug.Log($"[MultiplayerGame] SetState: {_state} => {newState}. timer={_timer:N2}.");

        _state = newState;
        _timer = 0;
    }

    private void SendNetworkAction(EMultiplayerActionType actionType, string data = null)
    {
        MultiplayerGameInfo info = new()
        {
            multiplayerActionType = actionType,
            data = data,
            updatedRuntimeState = _gameRuntimeState
        };

        NetworkMessageRelay.instance.SendNetworkAction(new MultiplayerGameAction() { info = info });
    }
    #endregion

    #region Utils
    private bool IsPlayerInGame(uint playerNetId)
    {
        return TryGetPlayerIndexById(playerNetId, out _);
    }

    private bool TryGetPlayerIndexById(uint netId, out int index)
    {
        // The ?. makes the bound null while no runtime state exists; comparing i with null is
        // false, so the loop is skipped and the result is not found.
        for (int i = 0; i < _gameRuntimeState.Players?.Length; i++)
        {
            if (_gameRuntimeState.Players[i].PlayerNetId == netId)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }

    #region Server State
    /// <summary>
    /// Only called on launch for host host when starting the game countdown
    /// </summary>
    private void Host_InitGameRuntimeState()
    {
        List<PlayerState> playerStates = new();
        List<uint> nexusInstanceIDs = new();
        Dictionary<EMultiplayerTeam, uint> teamToNexusId = new();

        // build list of nexuses for teams, store all nexus ids
        IMachineList nexusList = MachineManager.instance.GetMachineList(MachineTypeEnum.Nexus);
        int nexusCount = nexusList.GetCurrentArrayCount();
        for (int i = 0; i < nexusCount; i++)
        {
            if(nexusList.IsValidIndex(i))
            {
                ref NexusInstance nexus = ref nexusList.GetTyped<NexusInstance>(i);

                if (!teamToNexusId.ContainsKey(nexus.team))
                {
                    // Team value 0 is loot, so loot nexuses never become a team home, although
                    // their ids are still collected.
                    if((short)nexus.team != 0) // is a team type and not "loot"
                    {
                        teamToNexusId.Add(nexus.team, nexus.commonInfo.instanceId);
                    }
                }

                nexusInstanceIDs.Add(nexus.commonInfo.instanceId);
            }
        }

        // list of taken teams (IDs) so new players assigned only to unused teams
        List<EMultiplayerTeam> teams = new(teamToNexusId.Keys);
        // With no team nexus at all, everyone falls back to a single Team_1.
        if(teams.Count == 0)
        {
            teams.Add(EMultiplayerTeam.Team_1);
        }

        // sort teams as keys are not sorted
        teams.Sort();

        // build player states list
        foreach (var (_, networkedPlayer) in GameState.instance.allPlayers)
        {
            if (networkedPlayer.IsReadyToStartMultiplayerGame)
            {
                int playerIndex = playerStates.Count;
                // Teams are dealt out round-robin in ready order. For example, 5 players across
                // teams [1,2] end up split 3 and 2.
                EMultiplayerTeam team = teams[playerIndex % teams.Count];

                if(!teamToNexusId.TryGetValue(team, out uint nexusId))
                {
                    // A team without its own nexus shares the first nexus found; this needs at
                    // least one nexus to exist.
                    nexusId = nexusInstanceIDs[0]; // assign first nexus to this new team
                }

                playerStates.Add(new PlayerState
                {
                    PlayerNetId = networkedPlayer.netId,
                    Points = 0,
                    Team = team,
                    NexusInstanceId = nexusId,
                });
            }
        }

        // to ensure clients match indexes from runtime
        playerStates.Sort((a, b) => a.PlayerNetId.CompareTo(b.PlayerNetId));

        _gameRuntimeState.NexusInstancIDs = nexusInstanceIDs.ToArray();
        _gameRuntimeState.Players = playerStates.ToArray();
    }
    #endregion // Host only

    #region EDITOR & DEBUG
    public void EDITOR_DEBUG_END_GAME()
    {
        Host_EndGame(EGameResult.GameOver, EMultiplayerTeam.Loot);
    }

    public void OnGUI()
    {
        int ct = 0;

        GUI.Label(new Rect(100, 100 + (ct++) * 20, Screen.width, 30), $"State={_state} ({_timer:N2})");
        GUI.Label(new Rect(100, 100 + (ct++) * 20, Screen.width, 30), $"GameId={_activeGameId}.");
    }
    #endregion
    #endregion

}
