/*
 * Validates a production terminal upgrade on the host. The machine ID must resolve to a production
 * terminal, the requested unlockLevel must equal the terminal's current interactionState, and the
 * required resources must be present. Each check that fails sends a failure and stops. After that,
 * the upgrade runs through the info object and is relayed to clients.
 */
using System;

[Serializable]

public class UpgradeProductionTerminalAction : NetworkAction
{
    public UpgradeProductionTerminalInfo info;

    public UpgradeProductionTerminalAction() : base(NetworkActionType.UpgradeProductionTerminal)
    {

    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        if (!MachineManager.instance.GetRefFromId<ProductionTerminalInstance>(info.machineId, out var instanceRef))
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        ref ProductionTerminalInstance inst = ref instanceRef.Get();

        // This rejects requests made against a different level than the host's terminal is at; for
        // example, unlockLevel 1 fails when interactionState is already 2, so a repeated request
        // can't upgrade twice.
        if(info.unlockLevel != inst.interactionState)
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        if (!inst.CheckForRequiredResources())
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        info.UnlockResearch(ref inst);
        NetworkMessageRelay.instance.UpgradeResearchTerminal(info);

        return true;
    }
}
