using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HighVoltageNetwork
{
    public enum ExpandMode {
        ExpandAndRegister,
        TrackConnections,
    }

    public readonly int id = -1;
    public HashSet<GenericMachineInstanceRef> machines = new HashSet<GenericMachineInstanceRef>();

    public List<MachineInstanceRef<VoltageStepperInstance>> voltageSteppers = new List<MachineInstanceRef<VoltageStepperInstance>>();
    public List<MachineInstanceRef<AccumulatorInstance>> accumulators = new List<MachineInstanceRef<AccumulatorInstance>>();

    // Debugging only
    public List<GenericMachineInstanceRef> DEBUG_machines = new List<GenericMachineInstanceRef>();
    // Cache only, stages expansion to avoid infinite recursion on cycles
    public HashSet<GenericMachineInstanceRef> cachedMachineSet = new HashSet<GenericMachineInstanceRef>();

    public HighVoltageNetwork(int newId) {
        id = newId;
    }

    public void ResetHighVoltageNetworkReferences() {
        machines.Clear();
        voltageSteppers.Clear();
        accumulators.Clear();

        DEBUG_machines.Clear();
    }

    public void CopyTo(ref HighVoltageNetwork dest) {
        // Can't replace hashset cause all the references
        dest.machines.Clear();

        dest.voltageSteppers.Clear();
        dest.voltageSteppers.AddRange(voltageSteppers);

        dest.accumulators.Clear();
        dest.accumulators.AddRange(accumulators);
        
        dest.DEBUG_machines.Clear();
        foreach (GenericMachineInstanceRef machineRef in machines) {
            dest.machines.Add(machineRef);
            dest.DEBUG_machines.Add(machineRef);
        }
    }

    public void RefreshDebugList() {
        #if UNITY_EDITOR
        DEBUG_machines.Clear();
        foreach (GenericMachineInstanceRef machineRef in machines) {           
            DEBUG_machines.Add(machineRef);
        }
        #endif
    }

    public void Remove(GenericMachineInstanceRef machineRef)
    {
        RemoveInternal(machineRef);
        RefreshDebugList();
    }

    private void RemoveInternal(GenericMachineInstanceRef machineRef)
    {
        machines.Remove(machineRef);
        switch (machineRef.typeIndex) {
            case MachineTypeEnum.VoltageStepper:
                voltageSteppers.Remove(machineRef.Cast<VoltageStepperInstance>());
                break;
            case MachineTypeEnum.Accumulator:
                accumulators.Remove(machineRef.Cast<AccumulatorInstance>());
                break;
        }
    }

    /// <summary>
    /// Takes a machine that is going away out of this network and splits what was joined through
    /// it. Cables on its ports are told it is gone (a cable's own junction box is handed over by
    /// the cable itself, so a broken cable tells no one). Of the parts still reached from its
    /// neighbours, the first keeps this network and every other part moves to a new one; with no
    /// part left the network is freed. A machine that is not in this network is left alone, so a
    /// second call for the same machine does nothing.
    /// </summary>
    public void HandleBreak(GenericMachineInstanceRef machineRef)
    {
        if (!machines.Contains(machineRef)) {
            return;
        }
        RemoveInternal(machineRef);

        var neighbors = new List<GenericMachineInstanceRef>();
        bool isCable = machineRef.typeIndex == MachineTypeEnum.HighVoltageCable;
        if (isCable) {
            ref HighVoltageCableInstance cableInstance = ref machineRef.Get<HighVoltageCableInstance>();
            if (!cableInstance.hasStartSplitter && cableInstance.startConn.owner.IsValid()) {
                neighbors.Add(cableInstance.startConn.owner);
            }
            if (!cableInstance.hasEndSplitter && cableInstance.endConn.owner.IsValid()) {
                neighbors.Add(cableInstance.endConn.owner);
            }
        }

        HVCPortConnection[] connections = machineRef.MyGridInfo.hvcPorts;
        for (int index = 0; index < connections.Length; index++) {
            var cable = connections[index].connectedCable;
            if (connections[index].status != HVCPortStatus.InUse || cable.instanceId == machineRef.instanceId) {
                continue;
            }
            neighbors.Add(cable.AsGeneric());
            if (!isCable && cable.Verify()) {
                cable.Get().HandleConnectedMachineDeconstruction(machineRef.instanceId);
            }
        }

        var placed = new HashSet<GenericMachineInstanceRef>();
        bool keptThisNetwork = false;
        foreach (var neighbor in neighbors) {
            if (placed.Contains(neighbor) || !machines.Contains(neighbor)) {
                continue;
            }
            TrackConnections(neighbor, in machineRef);
            placed.UnionWith(cachedMachineSet);
            if (!keptThisNetwork) {
                keptThisNetwork = true;
                continue;
            }

            HighVoltageNetwork newNetwork = PowerState.instance.CreateNewHighVoltageNetwork();
            foreach (var partMachine in cachedMachineSet) {
                RemoveInternal(partMachine);
                newNetwork.Register(ref partMachine.GetPowerInfo(), partMachine);
            }
        }

        if (machines.Count == 0) {
            PowerState.instance.MarkHighVoltageNetworkEmpty(id);
        }
        RefreshDebugList();
    }

    public void ExpandFrom(GenericMachineInstanceRef machineRef)
    {
        ExpandFrom(machineRef, GenericMachineInstanceRef.INVALID_REFERENCE, ExpandMode.ExpandAndRegister);
    }

    public void TrackConnections(GenericMachineInstanceRef machineRef, in GenericMachineInstanceRef excluding) {
        cachedMachineSet.Clear();
        ExpandFrom(machineRef, excluding, ExpandMode.TrackConnections);
    }

    private void ExpandFrom(GenericMachineInstanceRef machineRef, in GenericMachineInstanceRef excluding, ExpandMode mode = ExpandMode.ExpandAndRegister)
    {
        // Stop if the machine is excluded
        if (machineRef.Equals(excluding)) { // Pure structure equality, NOT "IsSameInstance" which would be global instance equality
            return;
        }

        switch (mode) {
            case ExpandMode.ExpandAndRegister:
                if (machines.Contains(machineRef)) {
                    return;
                }
                ref PowerInfo powerInfo = ref machineRef.GetPowerInfo();
                Register(ref powerInfo, machineRef);
                break;
            case ExpandMode.TrackConnections:
                // If a machine is already cached, stop expanding, since it must have already expanded.
                if (cachedMachineSet.Contains(machineRef)) {
                    return;
                }
                cachedMachineSet.Add(machineRef);
                break;
        }

        if (machineRef.typeIndex == MachineTypeEnum.HighVoltageCable) {
            ref HighVoltageCableInstance cableInstance = ref machineRef.Get<HighVoltageCableInstance>();
            for (int startOrEnd = 0; startOrEnd < 2; startOrEnd++) {
                bool start = startOrEnd == 0;
                if ((start ? cableInstance.hasStartSplitter : cableInstance.hasEndSplitter)) {
                    continue;
                }
                GenericMachineInstanceRef connectedRef = start ? cableInstance.startConn.owner : cableInstance.endConn.owner;
                if (!connectedRef.IsValid()) {
                    continue;
                }
                ExpandFrom(connectedRef, excluding, mode);
            }
        }

        // Expand through the HVC ports
        ref HVCPortConnection[] connections = ref machineRef.MyGridInfo.hvcPorts;
        for (int index = 0; index < connections.Length; index++) {
            ref HVCPortConnection connection = ref connections[index];
            if (connection.status != HVCPortStatus.InUse) {
                continue;
            }

            var cableInstance = connection.connectedCable;
            ExpandFrom(cableInstance.AsGeneric(), excluding, mode);
        }
    }
    
    public void Register(ref PowerInfo powerInfo, GenericMachineInstanceRef machineRef)
    {
        powerInfo.hvNetwork = id;
        machines.Add(machineRef);

        switch (machineRef.typeIndex) {
            case MachineTypeEnum.VoltageStepper:
                voltageSteppers.Add(machineRef.Cast<VoltageStepperInstance>());
                break;
            case MachineTypeEnum.Accumulator:
                accumulators.Add(machineRef.Cast<AccumulatorInstance>());
                break;
        }

        RefreshDebugList();
    }

    public static HighVoltageNetwork GetNetwork(int id)
    {
        if (id < 0 || id >= PowerState.instance.hvNetworks.Length) {
            return null;
        }

        return PowerState.instance.hvNetworks[id];
    }
}
