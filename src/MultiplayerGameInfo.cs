/*
 * Carries a multiplayer match lifecycle step from host to clients. When it is processed, every
 * non-host peer first replaces its runtime state with the host's snapshot in updatedRuntimeState.
 * The action type then picks which MultiplayerGameState client call runs. The string data field
 * means different things per type: an integer game id for StartNewGame and a GameResult JSON
 * object for EndGame. The two TryGet helpers decode it, and when they return false the matching
 * call is skipped.
 */
using UnityEngine;

[System.Serializable]
public class MultiplayerGameInfo : NetworkActionInfo
{
    public EMultiplayerActionType multiplayerActionType;
    public string data;
    public MultiplayerGameState.GameRuntimeState updatedRuntimeState;

    public override void ProcessOnClient()
    {
        // The host is not refreshed from its own snapshot; clients copy it before the switch, so
        // every Client_ call below runs against the updated state.
        if (!GameState.instance.isHost)
            MultiplayerGameState.instance.Client_UpdateStateFromHost(updatedRuntimeState);

        switch (multiplayerActionType)
        {
            case EMultiplayerActionType.StartNewGame:
                if (TryGetNewGameID(out int newGameId))
                {
                    MultiplayerGameState.instance.Client_CreateGame(newGameId);
                }
                break;
            case EMultiplayerActionType.StartCountdown:
                MultiplayerGameState.instance.Client_StartCountdown();
                break;
            case EMultiplayerActionType.StartRunningGame:
                MultiplayerGameState.instance.Client_StartRunningGame(this);
                break;
            case EMultiplayerActionType.EndGame:
                if (TryGetEndGameResult(out MultiplayerGameState.GameResult result))
                {
                    MultiplayerGameState.instance.Client_EndGame(result);
                }
                break;
            // None means the match is cancelled, not that nothing happens.
            case EMultiplayerActionType.None:
                MultiplayerGameState.instance.Client_CancelGame();
                break;
            // UpdateGameState needs nothing beyond the state copy done above the switch.
            case EMultiplayerActionType.UpdateGameState:
            default: break;
        }
    }

    /// <summary>
    /// Helper to parse game number from <see cref="data"/> when <see cref="multiplayerActionType"/> is <see cref="EMultiplayerActionType.StartNewGame">.
    /// </summary>
    public bool TryGetNewGameID(out int gameId)
    {
        gameId = -1;
        // The short-circuit leaves gameId at -1 for a wrong action type; otherwise int.TryParse
        // decides, so data "7" gives 7 and true, while "abc" gives 0 and false.
        return multiplayerActionType == EMultiplayerActionType.StartNewGame && int.TryParse(data, out gameId);
    }

    /// <summary>
    /// Helper to parse <see cref="MultiplayerGameState.GameResult"> from <see cref="data"/> when <see cref="multiplayerActionType"/> is <see cref="EMultiplayerActionType.EndGame">.
    /// </summary>
    public bool TryGetEndGameResult(out MultiplayerGameState.GameResult gameResult)
    {
        // Callers get a default GameResult whenever this returns false.
        gameResult = default;
        if (multiplayerActionType == EMultiplayerActionType.EndGame)
        {
            try
            {
                // JsonUtility throws on malformed JSON; the catch logs the raw data and the
                // exception, then falls through to return false.
                gameResult = JsonUtility.FromJson<MultiplayerGameState.GameResult>(data);
                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Invalid End Game data provided. Expecting JSON, found: " + data);
                Debug.LogException(ex);
            }
        }
        return false;
    }

    public override string ToString()
    {
        return $"{base.ToString()} {nameof(MultiplayerGameInfo)}: tick:{tick}. " +
            $"type={multiplayerActionType}. data={data}.";
    }
}
