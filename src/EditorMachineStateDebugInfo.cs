/*
 * An inspector helper that copies a machine instance of type T into inst whenever RefreshData is
 * called, with a serializable variant whose RefreshData does nothing unless a subclass overrides
 * it.
 */
using System;
using UnityEngine;

/// <summary>
/// component for viewing a specific state for the MachineConstructionHandle instance
/// </summary>
public class EditorMachineStateDebugInfo<T, V> : MonoBehaviour
    where T : struct, IMachineInstance<T, V>
    where V : MachineDefinition<T, V>
{
    public GenericMachineInstanceRef machineRef;
    public T inst;

    public void RefreshData()
    {
        // Leaves inst unchanged if the reference is invalid or fails verification.
        if (!machineRef.IsValid() || !machineRef.Verify())
            return;
        inst = machineRef.Get<T>();
    }
}

[Serializable]
public class EditorMachineStateDebugInfoTest
{
    public GenericMachineInstanceRef machineRef;

    public virtual void RefreshData(ref MachineBasedLogisticsObject obj, GameObject gameObj)
    {

    }
}
