/*
 * Opens a resource gate on the host. It fails back to the sender if the gate is missing, already
 * activated or lacking its required resources. Otherwise it completes the gate through the info
 * and broadcasts it.
 */
using Mirror;
using Multiplayer.Actions;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class CompleteResourceGateAction : NetworkAction
    {
        public CompleteResourceGateInfo info;

        public CompleteResourceGateAction() : base(NetworkActionType.CompleteResourceGate)
        {
            
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        public override bool ProcessOnHost(NetworkConnectionToClient sender)
        {
            if (!MachineManager.instance.GetRefFromId(info.machineId, out MachineInstanceRef<ResourceGateInstance> instanceRef))
            {
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }

            ref ResourceGateInstance instance = ref instanceRef.Get();
            // beenActivated stops a second completion of the same gate.
            if (instance.beenActivated ||
                !instance.CheckForRequiredResources())
            {
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }

            // The host applies the change locally before relaying it, so host and clients go
            // through the same completion.
            info.MarkResourceGateComplete(ref instance);
            NetworkMessageRelay.instance.CompleteResourceGate(info);
            return true;
        }
    }
}
