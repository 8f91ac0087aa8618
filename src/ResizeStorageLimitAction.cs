/*
 * Host-side check for changing a chest's input slot limit. The id must resolve as a chest, and the
 * chest's definition must allow limiting. Either failure sends a failure to the sender and logs an
 * error. On success the host applies the change and then broadcasts it.
 */
using Mirror;
using System;
using UnityEngine;

[Serializable]
public class ResizeStorageLimitAction : NetworkAction
{
    public ResizeStorageLimitInfo info;

    public ResizeStorageLimitAction() : base(NetworkActionType.ResizeStorageLimit)
    {
    }

    public override NetworkActionInfo GetInfo() => info;

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        // Resolving through the chest type also rejects ids of machines that are not chests.
        if (!MachineManager.instance.GetRefFromId(info.machineID, out MachineInstanceRef<ChestInstance> machine))
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            Debug.LogError($"Error Processing {info}, invalid machine: {machine}");
            return false;
        }
        if (!machine.Get()._myDef.canLimit)
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            Debug.LogError($"Error Processing {info}, machine: {machine}, can't limit");
            return false;
        }

        // Applied on the host before broadcasting, so the host matches clients.
        info.ProcessOnClient();
        NetworkMessageRelay.instance.ResizeStorageLimit(info);
        return true;
    }
}
