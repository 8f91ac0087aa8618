/*
 * Payload setting the canBuild flag on the memory tree with the given machine ID. If no machine
 * with that ID is found, nothing happens.
 */
using System;

[Serializable]
public class MemoryTreeCanBuildInfo : NetworkActionInfo
{
    public uint memoryTreeId;
    public bool canBuild;

    public override void ProcessOnClient()
    {
        if(MachineManager.instance.GetRefFromId(memoryTreeId, out MachineInstanceRef<MemoryTreeInstance> memoryRef))
        {
            memoryRef.Get().canBuild = canBuild;
        }
    }

    public override string ToString()
    {
        return base.ToString() + "MemoryTreeCanBuildInfo: Memory tree " + memoryTreeId + " Can build: " + canBuild;
    }
}
