/*
 * Names a machine to repair; processing repairs it when the id resolves and does nothing for an
 * unknown id.
 */
using System;
using UnityEngine;

[Serializable]
public class RepairInfo : NetworkActionInfo
{
    public uint machineID;
    public override void ProcessOnClient()
    {
        if (MachineManager.instance.GetGenericRefFromId(machineID, out GenericMachineInstanceRef machine))
        {
            machine.Repair();
        }
    }

    public override string ToString()
    {
        return base.ToString() + "RepairInfo: tick: " + tick + " machineID: " + machineID;
    }
}
