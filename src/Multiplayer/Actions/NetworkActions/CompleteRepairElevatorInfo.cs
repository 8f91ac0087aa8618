/*
 * Completes a repair stage on a repairable elevator. On clients, ProcessOnClient looks up the
 * machine, logs and stops if it is missing, and otherwise runs the shared completion. The host's
 * action uses the same completion method.
 */
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    [System.Serializable]
    public class CompleteRepairElevatorInfo : NetworkActionInfo
    {
        public uint machineId;
        public int unlockLevel;

        public override void ProcessOnClient()
        {
            if (!MachineManager.instance.GetRefFromId<RepairableElevatorInstance>(machineId,
                    out MachineInstanceRef<RepairableElevatorInstance> repairableElevatorRef))
            {
                // A missing elevator only logs. No failure goes back, because this runs on a
                // receiving client.
                Debug.LogError($"Couldn't find repairable elevator for instance {machineId}");
                return;
            }

            ref RepairableElevatorInstance repairableElevator = 
                ref repairableElevatorRef.Get();
            MarkRepairableElevatorComplete(ref repairableElevator);
        }

        public void MarkRepairableElevatorComplete(ref RepairableElevatorInstance repairableElevator)
        {
            // The same level-and-resources guard as on the host, so a client whose state differs
            // simply skips the upgrade.
            if (repairableElevator.interactionState == unlockLevel && repairableElevator.CheckForRequiredResources())
            {
                // The true flag here differs from CheatUpgradeInfo's false for the same call.
                repairableElevator.ProcessUpgrade(unlockLevel, true);
                if (UIManager.instance.productionTerminalMenu.isOpen)
                {
                    UIManager.instance.productionTerminalMenu.HardRefresh();
                }
            }
        }

        public override string ToString()
        {
            return base.ToString() + " CompleteRepairElevatorInfo: machineID: " + machineId + " unlockLevel: " +
                   unlockLevel;
        }
    }
}
