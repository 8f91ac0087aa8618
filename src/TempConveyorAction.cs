/// <summary>
/// Forwards a player's temporary conveyor data. The host stamps the owner ID from the sender. It
/// applies the data locally only when the sender is not the host, then sends it to every other
/// client but never back to the sender. ProcessOnHost always returns true.
/// </summary>
[System.Serializable]
public class TempConveyorAction : NetworkAction
{
    public TempConveyorInfo info;

    public TempConveyorAction() : base(NetworkActionType.TempConveyors)
    {
       
    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        var sendingPlayer = NetworkMessageRelay.GetPlayer(sender, out bool fromHost);
        Process(sendingPlayer, fromHost);

        return true;
    }

    public void Process(NetworkedPlayer sendingPlayer, bool isHost)
    {
        // The owner comes from the sending player, replacing whatever value the message carried.
        info.ownerID = sendingPlayer.NetworkID;

        //don't run client side if this is a host request since they are probably already running receiving code
        if (!isHost)
        {
            info.ProcessOnClient();
        }

        // GetOtherClients is given the sender, so the data goes only to the other clients.
        foreach (var player in NetworkMessageRelay.GetOtherClients(sendingPlayer))
        {
            NetworkMessageRelay.instance.UpdateTempConveyorsRpc(player.connection, info);
        }
    }
}
