/*
 * Holds a machine id and an unlock level. Its helpers finish an elevator repair, a production
 * terminal or a resource gate, but only when that machine's interactionState equals unlockLevel.
 * ProcessOnClient does nothing, so receiving this info changes no state.
 */
using UnityEngine;

namespace Multiplayer.Actions.NetworkActions
{
    public class CheatUpgradeInfo : NetworkActionInfo
    {
        public uint machineId;
        public int unlockLevel;

        public override void ProcessOnClient()
        {
        }

        //vestigal as these functions aren't really used - these are the client side versions,
        // while server versions are processed in their respective action classes
        public void MarkRepairableElevatorComplete(ref RepairableElevatorInstance repairableElevator)
        {
            if (repairableElevator.interactionState == unlockLevel)
            {
                // Passes false, where CompleteRepairElevatorInfo passes true for the same upgrade.
                repairableElevator.ProcessUpgrade(unlockLevel, false);
            }
        }

        public void MarkProductionTerminalComplete(ref ProductionTerminalInstance prodTerminal)
        {
            if (prodTerminal.interactionState == unlockLevel)
            {
                prodTerminal.ProcessUpgrade(unlockLevel, false);
                // The terminal menu is refreshed only when an upgrade actually ran and the menu is
                // open.
                if (UIManager.instance.productionTerminalMenu.isOpen)
                {
                    UIManager.instance.productionTerminalMenu.HardRefresh();
                }
            }
        }

        public void MarkResourceGateComplete(ref ResourceGateInstance gateInst)
        {
            if (gateInst.interactionState == unlockLevel)
            {
                // The gate upgrade takes no level. The level only gates whether it runs.
                gateInst.ProcessUpgrade();
            }
        }

        public override string ToString()
        {
            // The label printed is the elevator one, even though this is a different info type.
            return base.ToString() + " CompleteRepairElevatorInfo: machineID: " + machineId + " unlockLevel: " +
                   unlockLevel;
        }
    }
}
