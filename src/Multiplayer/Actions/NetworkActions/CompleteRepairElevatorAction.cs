/*
 * Finishes an elevator repair on the host. It fails back to the sender if the id is not a
 * repairable elevator, if the elevator is at a different interaction state than the requested
 * level, or if it lacks the required resources. Otherwise it applies the upgrade through the info
 * and broadcasts it.
 */
using Mirror;
using Multiplayer.Actions;
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class CompleteRepairElevatorAction : NetworkAction
    {
        public CompleteRepairElevatorInfo info;
        public CompleteRepairElevatorAction() : base(NetworkActionType.CompleteRepairElevator)
        {
            
        }

        public override NetworkActionInfo GetInfo()
        {
            return info;
        }

        public override bool ProcessOnHost(NetworkConnectionToClient sender)
        {
            if (!MachineManager.instance.GetRefFromId<RepairableElevatorInstance>(info.machineId,
                    out MachineInstanceRef<RepairableElevatorInstance> repairableElevatorRef))
            {
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }

            ref RepairableElevatorInstance repairableElevator = 
                ref repairableElevatorRef.Get();
            // Matching the level rejects a stale request, such as a second client trying to
            // complete the same stage again.
            if (repairableElevator.interactionState != info.unlockLevel ||
                !repairableElevator.CheckForRequiredResources())
            {
                NetworkMessageRelay.instance.SendFailure(sender, actionID);
                return false;
            }

            // This repeats the same checks inside the info before upgrading, then the info is
            // relayed to the clients.
            info.MarkRepairableElevatorComplete(ref repairableElevator);
            NetworkMessageRelay.instance.CompleteRepairElevator(info);
            return true;
        }
    }
}
