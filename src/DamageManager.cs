/*
 * Keeps a set of machine references that were damaged when registered, and reports how many it
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;


[Serializable]
public class DamageManager
{
    public int numDamaged
    {
        get { return damagedMachines.Count; }
    }

    public void RegisterDamagedMachine(GenericMachineInstanceRef po)
    {
        // Only machines already damaged at registration are added, and the set ignores duplicates.
        if (po.IsDamaged)
            damagedMachines.Add(po);
    }

    public void DeregisterDamagedMachine(GenericMachineInstanceRef po)
    {
        if (damagedMachines.Contains(po))
            damagedMachines.Remove(po);
    }

    HashSet<GenericMachineInstanceRef> damagedMachines = new HashSet<GenericMachineInstanceRef>();
}
