/*
 * Payload carrying pending memory tree cores. Clients build the same batch through
 * MemoryTreeMachineList that the host built.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

[Serializable]
public class MemoryTreeCoreBuildInfo : NetworkActionInfo
{
    public MemoryTreeInstance.PendingCore[] cores;

    public override void ProcessOnClient()
    {
        MemoryTreeMachineList.BatchBuildCores(cores);
    }

    public override string ToString()
    {
        return base.ToString() + "MemoryTreeCoreBuildInfo: building " + cores.Length + " cores";
    }
}
