using Mirror;

namespace Multiplayer.Actions.NetworkActions
{
    /// <summary>
    /// A player opened a machine: the host activates it and passes the activation on to the
    /// clients.
    /// </summary>
    [System.Serializable]
    public class ActivateMachineAction : NetworkAction
    {
        public ActivateMachineInfo info;

        public ActivateMachineAction() : base(NetworkActionType.ActivateMachine)
        {
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        public override bool ProcessOnHost(NetworkConnectionToClient sender)
        {
            bool success = info.Activate();
            if (success)
            {
                NetworkMessageRelay.instance.ActivateMachine(info);
            }
            else
            {
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
            }
            return success;
        }
    }
}
