/*
 * Applies a chest input limit on each peer by restricting input to targetLimit slots; an unknown
 * id is logged instead of throwing.
 */
using System;
using UnityEngine;

[Serializable]
public class ResizeStorageLimitInfo : NetworkActionInfo
{
    public uint machineID;
    /// <summary>
    /// Not range-checked here or by the host action; it is passed straight to RestrictInputToSlots.
    /// </summary>
    public int targetLimit;

    public override void ProcessOnClient()
    {
        if (MachineManager.instance.GetRefFromId(machineID, out MachineInstanceRef<ChestInstance> machine))
        {
            machine.Get().RestrictInputToSlots(targetLimit);
        }
        else
        {
            Debug.LogError($"Cannot process {this} on invalid machine {machine}");
        }
    }

    public override string ToString()
    {
        return $"{base.ToString()} {nameof(ResizeStorageLimitInfo)}: tick:{tick}, machineID: {machineID}, targetLimit: {targetLimit}";
    }
}
