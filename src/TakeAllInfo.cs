/*
 * Holds the machine IDs whose takeable resources are emptied together. TakeAll gathers the stacks
 * from each machine in array order and skips IDs that don't resolve. Clients call it and discard
 * the result; the host uses the result to fill the sender's inventory.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TakeAllInfo : NetworkActionInfo
{
    public uint[] machineIDs;

    public override void ProcessOnClient()
    {
        TakeAll();
    }

    public List<ResourceStack> TakeAll()
    {

        List<ResourceStack> resources = new List<ResourceStack>();

        foreach (var id in machineIDs)
        {
            if (MachineManager.instance.GetRefFromId(id, out IMachineInstanceRef instanceRef))
            {
                resources.AddRange(((IResourceTakeable)instanceRef).TakeAll());
            }
        }

        return resources;
    }

    public override string ToString()
    {
        // Shows only the first ID, followed by "and others." when there are more; an empty array
        // prints "none".
        return $"{base.ToString()}: tick: {tick}, machineIDs: {(machineIDs.Length > 0 ? machineIDs[0].ToString() : "none")}{(machineIDs.Length > 1 ? " and others." : "")}";
    }
}
