/*
 * Holds the data passed around when conveyors are placed and the link type between a belt and the
 * machine or belt it connects to. ConveyorBuildInfo describes a build as chains of same-shaped
 * belts and counts how many pieces they need. ConveyorConnection pairs a machine reference with a
 * connector index and sends port handling and connection-state updates to transit depots, the only
 * type treated as a port.
 */
using UnityEngine;
using System.Collections.Generic;
using FHG_Utils = RFLib.Utilities;

[System.Serializable]
public class ConveyorBuildInfo : MultiBuildInfo
{
    /// <summary>
    /// One straight run of belts sharing a shape and rotation, starting at a grid cell; vertical
    /// chains use height, other shapes use count.
    /// </summary>
    [System.Serializable]
    public struct ChainData
    {
        public int rotation;
        public ConveyorInstance.BeltShape shape;
        public Vector3Int start;
        public int count;
        public int height;
        public int topYawRot;
        public bool inputBottom;
        public int variationIndex;

        public override string ToString()
        {
            return $"{count} {shape}@{start}, rot: {rotation}, height: {height}, topYawRot: {topYawRot}, inputBottom: {inputBottom}";
        }
    }

    public bool isReversed;
    public string ownerID;
    public bool autoHubsEnabled;
    public List<ChainData> chainData = new List<ChainData>();

    public override BuilderInfo.BuilderType builderType => BuilderInfo.BuilderType.ConveyorBuilder;

    public override NetworkBuildInfo Clone()
    {
        // The lists are copied into new ones, so changing the clone's chains or ids leaves this
        // object unchanged.
        return new ConveyorBuildInfo
        {
            machineType = machineType,
            isReversed = isReversed,
            chainData = new List<ChainData>(chainData),
            machineIds = new List<uint>(machineIds),
            autoHubsEnabled = autoHubsEnabled
        };
    }

    public override int GetQuantityToBuild()
    {
        // Vertical chains count their height and other chains their count, e.g. a 3-belt straight
        // chain plus a height-4 vertical chain needs 7 pieces.
        int quantity = 0;
        for (int i = 0; i < chainData.Count; ++i) {
            if (chainData[i].shape == ConveyorInstance.BeltShape.Vertical) {
                quantity += chainData[i].height;
            } else {
                quantity += chainData[i].count;
            }
        }
        return quantity;
    }

    public override string ToString()
    {
        return $"{base.ToString()}ConveyorBuildInfo: tick:{tick}, from {FHG_Utils.First(chainData)} to {FHG_Utils.Last(chainData)}";
    }
}

[System.Serializable]
public struct ConveyorConnection : System.IEquatable<GenericMachineInstanceRef>, System.IEquatable<IMachineInstanceRef>,
    System.IEquatable<ConveyorConnection>
{
    //This is the ID of the machine which is being connected to 
    public GenericMachineInstanceRef machineRef;
    //This is the index of the connector. Since for machines that have multiple connectors, we cannot treat them as the same.
    public int connectorIndex;

    /// <summary>
    /// Wraps the invalid machine reference; IsValid on it depends on that reference's own check.
    /// </summary>
    public static readonly ConveyorConnection INVALID_REFERENCE = new ConveyorConnection(GenericMachineInstanceRef.INVALID_REFERENCE);

    public ConveyorConnection(GenericMachineInstanceRef newMachineRef, int index = 0)
    {
        machineRef = newMachineRef;
        connectorIndex = index;
    }

    public ConveyorConnection(MachineInstanceRef<ConveyorInstance> newMachineRef)
    {
        machineRef = newMachineRef.AsGeneric();
        connectorIndex = 0;
    }

    public void Set(in MachineInstanceRef<ConveyorInstance> newMachineRef)
    {
        machineRef = newMachineRef.AsGeneric();
        connectorIndex = 0;
    }

    public void Set(in GenericMachineInstanceRef newMachineRef, int index = 0)
    {
        machineRef = newMachineRef;
        connectorIndex = index;
    }

    public ConveyorConnection(MachineInstanceRef<TransitDepotInstance> depotRef, Vector3Int connectionPoint)
    {
        ref TransitDepotInstance depotInstance = ref depotRef.Get();
        // A negative connector index means no depot connector touches the given point, so the
        // reference is left invalid.
        connectorIndex = depotInstance.GetConveyorConnectorAdjacentTo(connectionPoint);
        machineRef = connectorIndex < 0 ? GenericMachineInstanceRef.INVALID_REFERENCE : depotRef.AsGeneric();
    }

    public ref T Get<T>() where T : struct, IMachineInstance<T>
    {
        return ref machineRef.Get<T>();
    }

    public MachineInstanceRef<T> Cast<T>() where T : struct, IMachineInstance<T>
    {
        return machineRef.Cast<T>();
    }

    public bool IsConveyor()
    {
        return machineRef.typeIndex == MachineTypeEnum.Conveyor;
    }

    public bool IsPort()
    {
        // Only transit depots count as ports; belts and all other machines return false.
        switch (machineRef.typeIndex) {
            case MachineTypeEnum.TransitDepot:
                return true;
        }
        return false;
    }

    public void TryHandleIncomingFromConnectedOutputPort(float maxPos, ref ConveyorInstance belt)
    {
        // Lets a depot connector push onto this belt up to maxPos; for any other machine type it
        // only logs an error.
        switch (machineRef.typeIndex) {
            case MachineTypeEnum.TransitDepot:
                ref TransitDepotInstance depotInstance = ref machineRef.Get<TransitDepotInstance>();
                depotInstance.HandleOutputBelt(maxPos, connectorIndex, ref belt);
                break;
            default:
                UnityEngine.Debug.LogError($"Trying to handle conveyor output port for {machineRef}");
                break;
        }
    }
    
    public bool TryHandleOutgoingIntoIntakePort(int resId, float offsetPos)
    {
        return false;
    }

    public void PropagateConnectionState(bool isIntakePort, MachineInstanceRef<ConveyorInstance> myRef)
    {
        // Records on the depot's connector which belt is attached and whether it sends resources
        // out; for other machine types nothing happens.
        switch (machineRef.typeIndex) {
            case MachineTypeEnum.TransitDepot:
                ref TransitDepotInstance.DepotConveyorState conveyorState =
                    ref machineRef.Get<TransitDepotInstance>().conveyorStates[connectorIndex];
                conveyorState.currentConnection = myRef;
                // An intake port receives from the belt, so it is not outgoing.
                conveyorState.isOutgoing = !isIntakePort;
                break;
        }
    }

    public bool IsValid()
    {
        return machineRef.IsValid();
    }

    public bool Equals(ConveyorConnection other)
    {
        // Two connections match only when both the machine and the connector index match.
        return machineRef.Equals(other.machineRef) && connectorIndex == other.connectorIndex;
    }
    
    public bool Equals(GenericMachineInstanceRef other)
    {
        // Unlike the ConveyorConnection overload, this comparison ignores the connector index.
        return machineRef.Equals(other);
    }

    public bool Equals(IMachineInstanceRef other)
    {
        return machineRef.Equals(other);
    }
}
