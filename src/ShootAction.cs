/*
 * Handles a shot on the host. A shot that claims a player hit is rejected with a failure unless
 * that player exists. Otherwise the host stamps the shooter's net ID from the sending connection,
 * applies any hit to the game state and attaches the resulting runtime state. It then runs the
 * client-side processing locally and relays the shot to every client.
 */
using Mirror;

public class ShootAction : NetworkAction
{
    public ShootInfo info;

    public ShootAction() : base(NetworkActionType.Shoot)
    {

    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        // The shooter ID comes from the sender's connection identity, not from the message
        // contents.
        uint sourceNetId = sender.identity.netId;
        if (info.DidHitPlayer)
        {
            if (!GameState.instance.TryGetPlayerByNetId(info.hitData, out _))
            {
                UnityEngine.Debug.LogError("[LaserGun] Player with given id doesn't exist: " + info.hitData);
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }
        }

        info.shooterNetId = sourceNetId;

        if (info.DidHitAnything)
        {
            MultiplayerGameState.instance.OnShotHit(info);
        }
        info.updatedRuntimeState = MultiplayerGameState.instance.RuntimeState;
        // The host also runs the client path; the isHost check inside it keeps the hit from being
        // applied a second time.
        info.ProcessOnClient();
        NetworkMessageRelay.instance.Shoot(info);

        return true;
    }
}
