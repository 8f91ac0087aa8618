/*
 * Sorts and consolidates one inventory of a machine, on the host through SortInventoryAction and
 * on clients through ProcessOnClient. SortMachineInventory returns false for a negative index,
 * which the action uses for player sorts, or for an unknown machine ID.
 */
using System;
using UnityEngine;

[Serializable]
public class SortInventoryInfo : NetworkActionInfo
{
    public uint machineID;
    public int inventoryIndex;

    public override void ProcessOnClient()
    {
        SortMachineInventory();
    }

    public bool SortMachineInventory()
    {
        if(inventoryIndex < 0)
        {
            return false;
        }

        if (MachineManager.instance.GetGenericRefFromId(machineID, out var instanceRef))
        {
            // inventoryIndex is passed straight to GetInventory with no upper-bound check here.
            instanceRef.GetInventory(inventoryIndex).SortAndConsolidate();
            return true;
        }
        else
        {
            return false;
        }
    }

    public override string ToString()
    {
        return base.ToString() + "SortInventoryInfo: machineID: " + machineID + " inventoryIndex: " + inventoryIndex;
    }
}
