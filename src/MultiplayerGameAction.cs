/*
 * Network action for multiplayer game-session commands. A StartNewGame request is accepted from
 * any sender, but only if it carries a game ID that MultiplayerGameState says can be created.
 * Every other command is accepted only when the sender's identity has authority. Accepted requests
 * are applied on the host and then relayed.
 */
using UnityEngine;
using Mirror;

public class MultiplayerGameAction : NetworkAction
{
    public MultiplayerGameInfo info;

    public MultiplayerGameAction() : base(NetworkActionType.MultiplayerGame) { }

    public override NetworkActionInfo GetInfo() => info;

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        if(info.multiplayerActionType == EMultiplayerActionType.StartNewGame)
        {
            if(!info.TryGetNewGameID(out int gameID))
            {
                Debug.LogError("[MultiplayerGame] Network error: game id not provided in network call: " + info.data);
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }

            // A failure at either step is logged and answered with a failure, and nothing is
            // applied or relayed.
            if(!MultiplayerGameState.instance.CanCreateNewGame(gameID, out var newGameData, out string errors))
            {
                Debug.LogError("[MultiplayerGame] Network error: " + errors);
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }
        }
        else if(!sender.identity.hasAuthority)
        {
            Debug.LogError(string.Format("[MultiplayerGame] Network error: Only host can call: {0}", info.multiplayerActionType));
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        info.ProcessOnClient();
        NetworkMessageRelay.instance.MultiplayerGame(info);

        return true;
    }
}
