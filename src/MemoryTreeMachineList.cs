/*
 * Keeps the list of memory tree machines and, on the host, turns the cores each tree has queued
 * into one batched network build. UpdateAll flags trees whose affected grid chunks changed and
 * runs the base update. Once the batch timer lapses, it checks every pending core with
 * ValidatePlace, gives each accepted core a new machine id and sends them all in one
 * MemoryTreeCoreBuildAction. BatchBuildCores builds the received cores and clears their trees'
 * queues, and every update also reports queued core counts by type to the tech tree.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MemoryTreeMachineList : MachineInstanceList<MemoryTreeInstance, MemoryTreeDefinition>
{
    /// <summary>
    /// Seconds left before the host may send another batch. It drops by a fixed 1/64 per elapsed
    /// update and is reset to networkBatchInterval after a send, so an interval of 0.5 means 32
    /// updates between batches.
    /// </summary>
    public float networkBatchTimer;

    /// <summary>
    /// Accepts a place only if no core already accepted this batch is within one cell on all three
    /// axes, and the grid is buildable from place to place + (1,1,1). E.g. place (5,0,5) against an
    /// accepted (6,1,4) gives distances 1,1,1 and is rejected, while (7,0,5) passes because distX
    /// is 2.
    /// </summary>
    public static bool ValidatePlace(Vector3Int place, List<MemoryTreeInstance.PendingCore> buildList)
    {
        foreach (var pendingCore in buildList)
        {
            var distX = WELVEREL_Utils.Abs(place.x - pendingCore.place.x);
            var distY = WELVEREL_Utils.Abs(place.y - pendingCore.place.y);
            var distZ = WELVEREL_Utils.Abs(place.z - pendingCore.place.z);

            if (distX < 2 && distY < 2 && distZ < 2)
            {
                return false;
            }
        }
        
        if (!GridManager.instance.CheckBuildableAt(place, place + Vector3Int.one, 0, GridManager.CheckOptions.ALL))
        {
            return false;
        }
        
        return true;
    }

    public override void UpdateAll(bool shouldElapseTime, bool isRefresh)
    {
        bool isHost = NetworkConnector.IsHost;
        var modifiedGridChunks = MachineManager.instance.modifiedGridChunks;
        
        // Flags each active tree whose affectedChunks holds any chunk modified this frame, ahead
        // of base.UpdateAll. Trees already flagged are skipped, and the break stops at the first
        // match.
        if (curCount > 0 && modifiedGridChunks.Count > 0)
        {
            for (int i = 0; i < curCount; i++)
            {
                if (IsActive[i] && !myArray[i].needCheckBuildStatus)
                {
                    foreach (int gridChunkKey in modifiedGridChunks)
                    {
                        if (myArray[i].affectedChunks.Contains(gridChunkKey))
                        {
                            myArray[i].needCheckBuildStatus = true;
                            break;
                        }
                    }
                }
            }
        }
        
        base.UpdateAll(shouldElapseTime, isRefresh);
        
        float dtUnscaled = 1.0f / 64.0f;
        
        if (shouldElapseTime)
        {
            // A positive timer only counts down, and only the host builds batches.
            if (networkBatchTimer > 0)
            {
                networkBatchTimer -= dtUnscaled;
            }
            else if (curCount > 0 && isHost)
            {
                List<MemoryTreeInstance.PendingCore> buildList = new List<MemoryTreeInstance.PendingCore>();
                
                for (int arrIndex = 0; arrIndex < curCount; arrIndex++)
                {
                    // Shared by all pending cores of one tree and not reset between them, so
                    // FindCorePlace carries on from the previous core's search.
                    int placeSearchAttempt = 0;
                    
                    for (int coreIndex = 0; coreIndex < myArray[arrIndex].pendingCoreCount; coreIndex++)
                    {
                        var pendingCore = myArray[arrIndex].pendingCores[coreIndex];
                        bool noPlaceFound = false;
                        
                        // Asks FindCorePlace for new places until one clears the cores accepted so
                        // far from this and earlier trees; if FindCorePlace gives up, the core is
                        // skipped.
                        while (!ValidatePlace(pendingCore.place, buildList))
                        {
                            if (!myArray[arrIndex].FindCorePlace(out pendingCore.place, ref placeSearchAttempt))
                            {
                                noPlaceFound = true;
                                break;
                            }
                        }

                        if (noPlaceFound)
                        {
                            continue;
                        }

                        // The id is assigned on the host and travels in the batch, so
                        // BatchBuildCores builds under it.
                        pendingCore.machineId = MachineManager.instance.CreateNewInstanceId();
                        
                        buildList.Add(pendingCore);
                    }
                    
                    // The queue is cleared whether or not its cores found a place, so skipped
                    // cores are dropped.
                    myArray[arrIndex].ClearPendingCores();
                }

                if (buildList.Count > 0)
                {
                    MemoryTreeCoreBuildInfo info = new MemoryTreeCoreBuildInfo();
                    info.cores = buildList.ToArray();
                    MemoryTreeCoreBuildAction action = new MemoryTreeCoreBuildAction();
                    action.info = info;
                    NetworkMessageRelay.instance.SendNetworkAction(action);

                    // The interval comes from the first tree's definition. The timer restarts only
                    // after a send, so a scan that accepts nothing runs again on the next update.
                    this.networkBatchTimer = myArray[0].myDef.networkBatchInterval;
                }
            }
        }

        // Count pending cores by type for research tree updates
        if (coreTypeCounts == null)
        {
            // Kept as a field and cleared, not reallocated, each update.
            coreTypeCounts = new Dictionary<ResearchCoreDefinition.CoreType, int>();
        }
        else
        {
            coreTypeCounts.Clear();
        }
        
        // Tallies queued cores per type across all trees; e.g. trees queuing two and one cores of
        // one type give that type 3.
        for (int arrIndex = 0; arrIndex < curCount; arrIndex++)
        {
            for (int coreIndex = 0; coreIndex < myArray[arrIndex].pendingCoreCount; coreIndex++)
            {
                var pendingCore = myArray[arrIndex].pendingCores[coreIndex];
                if (!coreTypeCounts.ContainsKey(pendingCore.type))
                {
                    coreTypeCounts[pendingCore.type] = 1;
                }
                else
                {
                    coreTypeCounts[pendingCore.type]++;
                }
            }
        }
        
        // Mark research cores as available in the tech tree
        foreach (ResearchCoreDefinition.CoreType coreType in coreTypeCounts.Keys)
        {
            int count = coreTypeCounts[coreType];
            if (count > 0)
            {
                TechTreeState.instance.MarkResearchCoresAvailable(coreType, count);
            }
        }
    }

    private Dictionary<ResearchCoreDefinition.CoreType, int> coreTypeCounts;
    
    /// <summary>
    /// Builds each core of a received batch, skipping any whose memoryTreeId no longer resolves to
    /// a tree. Each core is built with its machineId at its place, with rotation 0 and
    /// variationIndex -1, and skips screenshake for the new machine.
    /// </summary>
    public static void BatchBuildCores(MemoryTreeInstance.PendingCore[] cores)
    {
        foreach (var core in cores)
        {
            MachineInstanceRef<MemoryTreeInstance> machineRef;
            bool success = MachineManager.instance.GetRefFromId(core.memoryTreeId, out machineRef);

            if (success)
            {
                SimpleBuildInfo buildInfo = new SimpleBuildInfo();
                buildInfo.machineId = core.machineId;
                // A build's machine type is the definition's resource id, which coreType holds.
                buildInfo.machineType = core.coreType;
                buildInfo.minGridPos = core.place;
                buildInfo.rotation = 0;
                buildInfo.variationIndex = -1;
                
                Player.instance.builder.BuildFromNetworkData(buildInfo, true);
                StreamedHologramData.SkipScreenshakeForMachineInstance(buildInfo.machineId);

                machineRef.Get().ClearPendingCores();
            }
        }
    }
}
