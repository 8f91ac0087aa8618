using Mirror;

namespace Multiplayer.Actions.NetworkActions
{
    /// <summary>
    /// A player cranks a generator: the host cranks every generator named in the info and passes
    /// the crank on to the clients.
    /// </summary>
    [System.Serializable]
    public class ActivatePowerAction : NetworkAction
    {
        public ActivatePowerInfo info;

        public ActivatePowerAction() : base(NetworkActionType.ActivatePower)
        {
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        public override bool ProcessOnHost(NetworkConnectionToClient sender)
        {
            bool success = info.ActivatePower();
            if (success)
            {
                NetworkMessageRelay.instance.ActivatePower(info);
            }
            else
            {
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
            }
            return success;
        }
    }
}
