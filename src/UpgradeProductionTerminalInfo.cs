/*
 * Applies a production terminal upgrade. On clients, ProcessOnClient finds the terminal by ID and
 * logs an error if it is missing. UnlockResearch upgrades only while the terminal still has its
 * required resources. It then calls ProcessUpgrade(true), hard-refreshes the production terminal
 * menu if it is open and plays the upgrade sound at the terminal's bottom centre.
 */
using System;
using UnityEngine;

[Serializable]
public class UpgradeProductionTerminalInfo : NetworkActionInfo
{
    public uint machineId;
    public int unlockLevel;

    public override void ProcessOnClient()
    {
        if (!MachineManager.instance.GetRefFromId<ProductionTerminalInstance>(machineId, out var instanceRef))
        {
            Debug.LogError($"Couldn't find production terminal for instance {machineId}");
            return;
        }

        // Passing the result of Get by ref lets UnlockResearch change the stored terminal rather
        // than a copy.
        UnlockResearch(ref instanceRef.Get());
    }

    public void UnlockResearch(ref ProductionTerminalInstance productionTerminal)
    {
        // The resource check runs again on every receiver, so a terminal that lacks the resources
        // is skipped without any message.
        if (productionTerminal.CheckForRequiredResources())
        {
            productionTerminal.ProcessUpgrade(true);

            if (UIManager.instance.productionTerminalMenu.isOpen)
            {
                UIManager.instance.productionTerminalMenu.HardRefresh();
            }

            Player.instance.audio.allPlayersProductionTerminalUpgrade.PlayAtPosition(productionTerminal.gridInfo.BottomCenter);
        }
    }

    public override string ToString()
    {
        return $"{base.ToString()} UpgradeProductionTerminalInfo: machineID: {machineId} unlockLevel: {unlockLevel}";
    }
}
