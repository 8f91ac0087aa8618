/*
 * Defines how transit cables are built, wired, saved and torn down. On build it restores the two
 * endpoints from save data and links each endpoint depot or pole back to the cable. It then tells
 * the depots found upstream and downstream along the cable chain about each other, and widens the
 * cable's chunk bounds to cover the span between its ends. Deconstruction reverses this: both
 * depots are told their partner is gone, stalled batches are cleared, and endpoints drop their
 * links. Endpoints and stalled batches are saved as JSON in stateJson and rebuilt from it, with
 * new pooled visuals for each stalled batch.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class TransitCableDefinition : MachineDefinition<TransitCableInstance, TransitCableDefinition>
{
    /// <summary>
    /// Payload stored as JSON in stateJson: the instance ids of both endpoint machines, their front
    /// flags, and every batch stalled on the cable.
    /// </summary>
    [System.Serializable]
    private class ExtraCableSaveData
    {
        public uint endPt1;
        public uint endPt2;
        public bool isEndPt1Front;
        public bool isEndPt2Front;
        public List<TransitDepotDefinition.BatchSaveData> stalledBatches;
    }

    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.TransitCable;
    }

    public override StreamedHologramData GenerateUnbuiltHologramData()
    {
        var retHoloGram = new MonorailHologramData(this);
        var unbuilt = DefaultStreamedMachineInstance<TransitCableInstance, TransitCableDefinition>.GenerateUnbuilt(this, retHoloGram);
        retHoloGram.streamedInstanceRef = unbuilt;
        retHoloGram.hasHologramPreview = false;
        return retHoloGram;
    }

    public override void OnStreamIn(ref StreamedMachineData<TransitCableInstance, TransitCableDefinition> streamedData,
        ref TransitCableInstance inst)
    {
        // The track mesh is requested only after the base stream-in has run on inst.
        base.OnStreamIn(ref streamedData, ref inst);
        MonorailTrackMeshManager.instance.GetMesh(ref inst);
    }

    public override void Register(MachineManager machineManager)
    {
        // Track mesh setup happens before the base registration.
        MonorailTrackMeshManager.Setup(this);
        base.Register(machineManager);
    }

    public override MachineInstanceList<TransitCableInstance, TransitCableDefinition> GenerateMachineList()
    {
        var toRet = new MonorailRailMachineList();
        toRet.Init(this);
        return toRet;
    }

    public override void OnBuild(MachineInstanceRef<TransitCableInstance> instRef,
        in SaveState.BuildableSaveData saveData)
    {
        // Endpoints are restored from save data before ResetAttachPointsFromCurrentEndPoints and
        // base.OnBuild run, since both work from them. An id that resolves to no machine leaves
        // that endpoint as it was.
        ref var thisInst = ref instRef.Get();
        // read instance specific data (but now that ref exists)
        if (saveData.IsValid())
        {
            ExtraCableSaveData extraCableSaveData =
                JsonUtility.FromJson<ExtraCableSaveData>(saveData.stateJson);
            if (MachineManager.instance.GetGenericRefFromId(extraCableSaveData.endPt1, out var pole1))
            {
                thisInst.endPoints[0].TrySet(pole1, extraCableSaveData.isEndPt1Front);
            }

            if (MachineManager.instance.GetGenericRefFromId(extraCableSaveData.endPt2, out var pole2))
            {
                thisInst.endPoints[1].TrySet(pole2, extraCableSaveData.isEndPt2Front);
            }
        }

        thisInst.ResetAttachPointsFromCurrentEndPoints();
        base.OnBuild(instRef, saveData);

        // Loop back over all generic endpoints and connect them to the right entries on the cable
        for (int endPtIndex = 0; endPtIndex < thisInst.endPoints.Length; ++endPtIndex)
        {
            ref CableEndPoint endPt = ref thisInst.endPoints[endPtIndex];
            // A depot endpoint takes this cable as its cableConn. A pole fills its upstream slot
            // first and its downstream slot second, storing the inverted front flag in the
            // downstream case. Any other endpoint type only logs an error.
            switch (endPt.type)
            {
                case MachineTypeEnum.TransitDepot:
                    endPt.myRef.Get<TransitDepotInstance>().cableConn = instRef;
                    break;
                case MachineTypeEnum.TransitPole:
                    ref var pole = ref endPt.myRef.Get<TransitPoleInstance>();
                    // Connect one of the ends of the pole to this instance
                    if (!pole.upstreamCable.IsValid())
                    {
                        pole.upstreamCable = instRef;
                        pole.isFrontSameAsUpstream = endPt.isFrontConnection;
                    }
                    else if (!pole.downstreamCable.IsValid())
                    {
                        pole.downstreamCable = instRef;
                        pole.isFrontSameAsUpstream = !endPt.isFrontConnection;
                    }
                    else
                    {
                        Debug.LogError(
                            $"Can't connect cable {instRef} to pole which already has connections to {pole.upstreamCable} and {pole.downstreamCable}");
                    }

                    // Runs even when the pole had no free slot; the flag marks whether this is the
                    // cable's first endpoint.
                    pole.RefreshPivots(instRef, endPtIndex==0);
                    break;
                default:
                    Debug.LogError($"Can't connect cable {instRef} to instance of type {endPt.type} for {thisInst}");
                    break;
            }
        }

        // Configure upstream/downstream depots now that connections are configured completely
        List<TransitDepotInstance.CableSummary> cablesToToss = new()
        {
            thisInst.MakeSummary(),
        };
        // Inform downstream that upstream is coming
        var downstreamDepotRef = thisInst.GetDepot(false, ref cablesToToss);
        // The summary list starts with this cable and is passed by ref to both lookups. It is
        // reversed between them and again before the upstream call, so the two depots receive it
        // in opposite orders, each told the other as its partner. A side whose depot is invalid is
        // not told.
        cablesToToss.Reverse();
        var upstreamDepotRef = thisInst.GetDepot(true, ref cablesToToss);

        if (downstreamDepotRef.IsValid())
        {
            downstreamDepotRef.Get().HandleCableChanges(in cablesToToss, in upstreamDepotRef);
        }

        // Inform upstream that downstream is coming
        if (upstreamDepotRef.IsValid())
        {
            cablesToToss.Reverse();
            upstreamDepotRef.Get().HandleCableChanges(in cablesToToss, in downstreamDepotRef);
        }

        // Since this cable connects a two separate points
        // we should pretend that the tiles in-between are also being occupied
        // This ensures that any other machine, like a constructor, will not be
        // able to be placed in these spaces.
        int3 pt1 = thisInst.endPoints[0].GetAttachPoint().AsInt3();
        int3 pt2 = thisInst.endPoints[1].GetAttachPoint().AsInt3();
        // Example: ends at (0,0,0) and (5,2,-3) give min (0,0,-3) and max (5,2,0); the result is
        // then unioned with the existing bounds, so the bounds only grow.
        int3 min = math.min(pt1, pt2);
        int3 max = math.max(pt1, pt2);
        
        InstanceAABB originalBounds = instRef.GetChunkBounds();
        InstanceAABB newAABB = new InstanceAABB(math.min(min, originalBounds.minimumPosition), math.max(max, originalBounds.maximumPosition));

        instRef.SetChunkBounds(newAABB);
    }

    public override void UpdateNeighborsList(ref TransitCableInstance instance,
        MachineInstanceRef<TransitCableInstance> myRef)
    {
    }

    /// <summary>
    /// Each depot is told with an invalid partner, so it drops the other side. The summary list is
    /// refilled for each side and reversed before use, as on build.
    /// </summary>
    public override void OnDeconstruct(ref TransitCableInstance cable)
    {
        // Inform upstream that downstream is going away
        List<TransitDepotInstance.CableSummary> summariesToUse = new();
        var upstreamDepotRef = cable.GetDepot(true, ref summariesToUse);
        if (upstreamDepotRef.IsValid())
        {
            summariesToUse.Reverse();
            upstreamDepotRef.Get()
                .HandleCableChanges(in summariesToUse, in MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE);
        }

        // Inform downstream that upstream is going away
        summariesToUse.Clear();
        var downstreamDepotRef = cable.GetDepot(false, ref summariesToUse);
        if (downstreamDepotRef.IsValid())
        {
            summariesToUse.Reverse();
            downstreamDepotRef.Get()
                .HandleCableChanges(in summariesToUse, in MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE);
        }

        // Clean up visuals
        foreach (TransitBatchInstance batch in cable.stalledBatches)
        {
            // batch is a copy, but visuals is a shared reference, so Clear still returns each
            // stalled batch's visuals to the pool before the list is emptied.
            batch.Clear();
        }

        cable.stalledBatches.Clear();

        base.OnDeconstruct(ref cable);

        // Disconnect from endpoints
        for (int endPtIndex = 0; endPtIndex < cable.endPoints.Length; ++endPtIndex)
        {
            ref var endPt = ref cable.endPoints[endPtIndex];
            switch (endPt.type)
            {
                case MachineTypeEnum.TransitDepot:
                    var depotRef = endPt.myRef.Cast<TransitDepotInstance>();
                    if (!depotRef.Verify())
                    {
                        // continue here moves on to the next endpoint, skipping a reference that
                        // no longer verifies.
                        continue;
                    }

                    depotRef.Get().cableConn = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
                    break;
                case MachineTypeEnum.TransitPole:
                    var poleRef = endPt.myRef.Cast<TransitPoleInstance>();
                    if (!poleRef.Verify())
                    {
                        continue;
                    }

                    ref var pole = ref poleRef.Get();
                    // Only the slot holding this cable's instance id is cleared, so the pole keeps
                    // its other connection.
                    if (pole.upstreamCable.instanceId == cable.commonInfo.instanceId)
                    {
                        pole.upstreamCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
                    }

                    if (pole.downstreamCable.instanceId == cable.commonInfo.instanceId)
                    {
                        pole.downstreamCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// A new instance gets two cleared endpoints, no depots and empty lists. The three mapping
    /// lists are emptied in place when present rather than replaced.
    /// </summary>
    public override void InitInstance(ref TransitCableInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        newInstance.stalledBatches = new List<TransitBatchInstance>();
        newInstance.endPoints = new CableEndPoint[2];
        newInstance.endPoints[0].Clear();
        newInstance.endPoints[1].Clear();
        newInstance.occupiedSpaces = new List<Vector3Int>();
        newInstance.primaryDepot = MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
        newInstance.secondaryDepot = MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
        if (newInstance.paramMapping != null)
        {
            newInstance.paramMapping.Clear();
        }
        else
        {
            newInstance.paramMapping = new List<float>();
        }

        if (newInstance.leftDistanceMapping != null)
        {
            newInstance.leftDistanceMapping.Clear();
        }
        else
        {
            newInstance.leftDistanceMapping = new List<float>();
        }

        if (newInstance.rightDistanceMapping != null)
        {
            newInstance.rightDistanceMapping.Clear();
        }
        else
        {
            newInstance.rightDistanceMapping = new List<float>();
        }
    }

    protected override FunctionContainerForMachineInstance<TransitCableInstance>
        CreateResourceContainerImplementation()
    {
        var toRet = base.CreateResourceContainerImplementation();
        // Resources returned on deconstruction come from the instance's own
        // GetAllResourcesOnDeconstruct.
        toRet.getAllResourcesOnDeconstruct = (ref TransitCableInstance me) => { return me.GetAllResourcesOnDeconstruct(); };
        return toRet;
    }

    public override void SaveStateData(ref TransitCableInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        ExtraCableSaveData extraCableSaveData = new ExtraCableSaveData()
        {
            endPt1 = inst.endPoints[0].GetSelectedInstanceId(),
            endPt2 = inst.endPoints[1].GetSelectedInstanceId(),
            isEndPt1Front = inst.endPoints[0].isFrontConnection,
            isEndPt2Front = inst.endPoints[1].isFrontConnection,
            stalledBatches = new List<TransitDepotDefinition.BatchSaveData>(),
        };

        // Each batch saves its list position as newIndex, and LoadStateData rebuilds the list in
        // the same order.
        for (int batchIt = 0; batchIt < inst.stalledBatches.Count; ++batchIt)
        {
            extraCableSaveData.stalledBatches.Add(inst.stalledBatches[batchIt].MakeSaveData(batchIt));
        }

        saveData.stateJson = JsonUtility.ToJson(extraCableSaveData);
    }

    public override void LoadStateData(ref TransitCableInstance inst, in SaveState.BuildableSaveData saveData)
    {
        // WARNING - part of building and started the building, deconstructing call order is not symmetric
        // this means endpoint stuff happens at a different time
        base.LoadStateData(ref inst, in saveData);

        ExtraCableSaveData extraCableSaveData =
            JsonUtility.FromJson<ExtraCableSaveData>(saveData.stateJson);
        // A null result leaves endpoints and stalled batches untouched, and unlike OnBuild the
        // attach points are then not reset.
        if (extraCableSaveData != null)
        {
            if (MachineManager.instance.GetGenericRefFromId(extraCableSaveData.endPt1, out var pole1))
            {
                inst.endPoints[0].TrySet(pole1, extraCableSaveData.isEndPt1Front);
            }

            if (MachineManager.instance.GetGenericRefFromId(extraCableSaveData.endPt2, out var pole2))
            {
                inst.endPoints[1].TrySet(pole2, extraCableSaveData.isEndPt2Front);
            }

            inst.ResetAttachPointsFromCurrentEndPoints();

            // Edge case: I had stalled batches, re-create these visuals
            if (extraCableSaveData.stalledBatches != null)
            {
                inst.stalledBatches.Clear();
                // Each saved batch is rebuilt inactive, with its list position as index. It is
                // given a pooled visuals object spawned at attachPointA and bound by Init, then
                // appended. SetAsStalled then overwrites that last entry with a copy linked to the
                // cable, which also marks it visible.
                for (var batchIt = 0; batchIt < extraCableSaveData.stalledBatches.Count; ++batchIt)
                {
                    TransitBatchInstance newBatch = new();
                    newBatch.LoadFromSaveData(extraCableSaveData.stalledBatches[batchIt]);
                    newBatch.index = batchIt;
                    newBatch.isActive = false;
                    newBatch.isVisible = false;
                    WELVEREL_Utils.PoolInstantiateCom(
                            GameDefines.instance.transitBatchPrefab,
                            inst.attachPointA,
                            default,
                            true)
                        .Init(ref newBatch);
                    inst.stalledBatches.Add(newBatch);
                    newBatch.SetAsStalled(MACHINE_INSTANCE_HELPER_EXTENSIONS.CreateRef(inst), ref inst,
                        inst.stalledBatches.Count - 1);
                }
            }
        }
    }
}
