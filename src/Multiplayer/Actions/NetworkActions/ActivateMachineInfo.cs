namespace Multiplayer.Actions.NetworkActions
{
    /// <summary>
    /// A player opened a machine for the first time: production terminals, resource gates and
    /// repairable elevators are marked as discovered.
    /// </summary>
    [System.Serializable]
    public class ActivateMachineInfo : NetworkActionInfo
    {
        public uint machineId;

        public override void ProcessOnClient()
        {
            // The result is ignored here, so a machine id unknown on the client is skipped
            // silently.
            Activate();
        }

        public bool Activate()
        {
            // Returns false only when the id is not found. Other machine types fall through the
            // switch unchanged and still return true.
            if (!MachineManager.instance.GetGenericRefFromId(machineId, out GenericMachineInstanceRef machine))
            {
                return false;
            }
            switch (machine.typeIndex)
            {
                case MachineTypeEnum.ProductionTerminal:
                    machine.Get<ProductionTerminalInstance>().MarkAsDiscovered();
                    break;
                case MachineTypeEnum.ResourceGate:
                    machine.Get<ResourceGateInstance>().MarkAsDiscovered();
                    break;
                case MachineTypeEnum.RepairableElevator:
                    machine.Get<RepairableElevatorInstance>().MarkAsDiscovered();
                    break;
            }
            return true;
        }

        public override string ToString()
        {
            return base.ToString() + "ActivateMachineInfo: tick: " + tick + ", machineId: " + machineId;
        }
    }
}
