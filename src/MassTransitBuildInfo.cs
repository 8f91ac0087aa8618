/*
 * Serializable build record for placing a single mass-transit machine. It extends the simple build
 * info with a height override, cable-chain points and lists of cable ids, connections and
 * connection sides. Clone gives lists that are new List instances, so adding to or removing from
 * the copy's lists leaves the source unchanged.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MassTransitBuildInfo : SimpleBuildInfo
{
    public override BuilderInfo.BuilderType builderType => BuilderInfo.BuilderType.MassTransitBuilder;
    public int overrideHeight;
    public UnityEngine.Vector3Int cableStartPoint;
    public UnityEngine.Vector3Int nextCableChainPoint;
    public bool useCableChain;
    public List<uint> cableIds = new List<uint>();
    public List<uint> cableConnections = new List<uint>();
    public List<bool> cableConnectionSides = new List<bool>();

    #region cable/pole blueprint info

    public uint erasedCableId;

    #endregion

    public override NetworkBuildInfo Clone()
    {
        // The three lists are rebuilt from the source lists, so the clone can grow or shrink them
        // without touching this record. The value fields are plain assigned.
        return new MassTransitBuildInfo
        {
            machineType = this.machineType,
            rotation = this.rotation,
            variationIndex = this.variationIndex,
            overrideHeight = this.overrideHeight,
            cableStartPoint = this.cableStartPoint,
            nextCableChainPoint = this.nextCableChainPoint,
            useCableChain = this.useCableChain,
            minGridPos = new UnityEngine.Vector3Int(this.minGridPos.x, this.minGridPos.y, this.minGridPos.z),
            machineId = this.machineId,
            erasedCableId = this.erasedCableId,
            cableIds = new List<uint>(this.cableIds),
            cableConnections = new List<uint>(this.cableConnections),
            cableConnectionSides = new List<bool>(this.cableConnectionSides),
        };
    }

    public override string ToString()
    {
        // The text labelled initionRotation prints the rotation field. Cable lists and chain
        // points are not included in this string.
        return "MassTransitBuildInfo: tick:" + this.tick + ", initionRotation: " + this.rotation + ", overrideHeight: " + this.overrideHeight + ", useCableChain: " + this.useCableChain + ", location: " + this.minGridPos + ", machineId: " + this.machineId + ", erasedCableId: " + this.erasedCableId + ", variationIndex: " + this.variationIndex;
    }
}
