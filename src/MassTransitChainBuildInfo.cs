/*
 * Serializable build record for a chain of mass-transit machines joined by cables, from a start
 * cable connection to a final one. It optionally ends in a depot of a given type and rotation.
 * Clone copies the scalar fields and gives new lists for locations, cable ids and machine ids.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MassTransitChainBuildInfo : NetworkBuildInfo
{
    public override BuilderInfo.BuilderType builderType => BuilderInfo.BuilderType.MassTransitBuilder;

    public uint startCableConnection;
    public uint finalCableConnection;
    public int initialRotation;
    /// <summary>
    /// A new record starts at -1 here, and Clone carries the current value across.
    /// </summary>
    public int finalDepotType = -1;
    public int finalDepotRotation;

    public List<UnityEngine.Vector3Int> machineLocations = new List<UnityEngine.Vector3Int>();
    public List<uint> cableIds = new List<uint>();
    public List<uint> machineIds = new List<uint>();

    public override NetworkBuildInfo Clone()
    {
        // The lists are rebuilt from the source lists, so changes to the clone's lists leave this
        // record's lists as they are.
        return new MassTransitChainBuildInfo
        {
            machineType = this.machineType,
            startCableConnection = this.startCableConnection,
            finalCableConnection = this.finalCableConnection,
            initialRotation = this.initialRotation,
            finalDepotType = this.finalDepotType,
            finalDepotRotation = this.finalDepotRotation,
            machineLocations = new List<UnityEngine.Vector3Int>(this.machineLocations),
            cableIds = new List<uint>(this.cableIds),
            machineIds = new List<uint>(this.machineIds),
        };
    }

    public override string ToString()
    {
        return "MassTransitChainBuildInfo: tick:" + this.tick + ", initionRotation: " + this.initialRotation + ", startCableConnection: " + this.startCableConnection + ", finalCableConnection: " + this.finalCableConnection + ", finalDepotType: " + this.finalDepotType + ", finalDepotRotation: " + this.finalDepotRotation;
    }
}
