/*
 * Network action that builds a batch of pending memory tree cores. The host builds them itself,
 * relays the info, and always reports success.
 */
using Mirror;
using UnityEngine;

public class MemoryTreeCoreBuildAction : NetworkAction
{
    public MemoryTreeCoreBuildInfo info;

    public MemoryTreeCoreBuildAction() : base(NetworkActionType.MemoryTreeCoreBuild) { }

    public override NetworkActionInfo GetInfo() => info;

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        MemoryTreeMachineList.BatchBuildCores(info.cores);
        NetworkMessageRelay.instance.MemoryTreeCoreBuildAction(info);

        return true;
    }
}
