/*
 * Holds one transit batch as a copyable value: its place on a cable, speed and direction, the
 * resources it carries, its depot and cable references, and a link to its visuals object. Copies
 * of this struct live in depot arrays and in a cable's stalledBatches list. The CopyFrom overloads
 * therefore copy the load into the destination's own array, while the visuals reference stays
 * shared. Reset readies a batch in a depot, SetAsStalled parks a copy on a cable, and
 * TransferBackToDepot reattaches it to a depot. MakeSaveData and LoadFromSaveData convert to and
 * from the save record, resolving references by instance id on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct TransitBatchInstance
{
    // initialized values
    public bool isActive;

    public bool isVisible;
    public int index;
    public int cableIndex; // which cable they are on

    /// <summary>
    /// The depot the batch goes to, held untyped: a typed reference back into a machine struct
    /// from inside its own layout is a layout cycle the .NET type loader rejects.
    /// </summary>
    GenericMachineInstanceRef _targetDepot;
    /// <summary>
    /// The depot the batch comes from, held untyped as _targetDepot is.
    /// </summary>
    GenericMachineInstanceRef _sourceDepot;
    /// <summary>
    /// The depot the batch goes to, typed again from _targetDepot.
    /// </summary>
    public MachineInstanceRef<TransitDepotInstance> targetDepot
    {
        // Rebuilt from the stored fields on every read, so changing the returned value does not
        // change the batch; assign through the setter instead.
        get => new MachineInstanceRef<TransitDepotInstance>(_targetDepot._index, _targetDepot._instanceId, _targetDepot._typeIndex);
        set => _targetDepot = GenericMachineInstanceRef.Create(in value);
    }
    /// <summary>
    /// The depot the batch comes from, typed again from _sourceDepot.
    /// </summary>
    public MachineInstanceRef<TransitDepotInstance> sourceDepot
    {
        get => new MachineInstanceRef<TransitDepotInstance>(_sourceDepot._index, _sourceDepot._instanceId, _sourceDepot._typeIndex);
        set => _sourceDepot = GenericMachineInstanceRef.Create(in value);
    }
    public MachineInstanceRef<TransitCableInstance> currentCable;
    // runtime values
    public float curDistance;

    public float curSpeed;
    public bool isMovingUpstream;
    public bool isDirectionFlipped;

    [Serializable]
    public struct BatchInventoryData
    {
        public int typeId;
        public int count;
    }

    public BatchInventoryData[] currentLoad;
    public MachineTypeEnum currentStationType;
    public TransitBatchVisuals visuals;
    public int capacity;
    public int maxCapacity;
    public int curChunkId;

    /// <summary>
    /// When src has no load, this batch keeps its own array; otherwise the load is copied into it
    /// through CopySimpleStructArray. visuals is a component reference and ends up shared by both
    /// batches.
    /// </summary>
    public void CopyFrom(in TransitBatchInstance src)
    {
        if (src.currentLoad != null)
        {
            WELVEREL_Utils.CopySimpleStructArray(ref currentLoad, src.currentLoad);
        }

        isActive = src.isActive;
        isVisible = src.isVisible;
        index = src.index;
        cableIndex = src.cableIndex;
        targetDepot = src.targetDepot;
        sourceDepot = src.sourceDepot;
        currentCable = src.currentCable;
        curDistance = src.curDistance;
        curSpeed = src.curSpeed;
        isMovingUpstream = src.isMovingUpstream;
        isDirectionFlipped = src.isDirectionFlipped;
        if (src.currentLoad != null)
        {
            WELVEREL_Utils.CopySimpleStructArray(ref currentLoad, src.currentLoad);
        }

        currentStationType = src.currentStationType;
        visuals = src.visuals;
        capacity = src.capacity;
        maxCapacity = src.maxCapacity;
        curChunkId = src.curChunkId;
    }

    /// <summary>
    /// A null src nulls the destination. A size change resizes in place, so surviving elements keep
    /// their load arrays for the element CopyFrom to reuse.
    /// </summary>
    public static void CopyFrom(ref TransitBatchInstance[] batchesList, in TransitBatchInstance[] src)
    {
        if (src == null)
        {
            batchesList = null;
            return;
        }

        int size = src.Length;
        if (batchesList == null)
        {
            batchesList = new TransitBatchInstance[size];
        }
        else if (batchesList.Length != size)
        {
            Array.Resize(ref batchesList, size);
        }

        for (int i = 0; i < size; ++i)
        {
            batchesList[i].CopyFrom(src[i]);
        }
    }

    /// <summary>
    /// Unlike the array overload, old entries are discarded and each copy goes into a fresh struct.
    /// </summary>
    public static void CopyFrom(ref List<TransitBatchInstance> batchesList, in List<TransitBatchInstance> src)
    {
        if (src == null)
        {
            batchesList = null;
            return;
        }

        if (batchesList == null)
        {
            batchesList = new List<TransitBatchInstance>();
        }

        batchesList.Clear();
        for (int i = 0; i < src.Count; ++i)
        {
            TransitBatchInstance newBatch = new();
            newBatch.CopyFrom(src[i]);
            batchesList.Add(newBatch);
        }
    }

    public void SimUpdate(float dt)
    {
    }

    /// <summary>
    /// Splits each load entry into stacks of at most the resource's maxStackCount and appends them
    /// to output, leaving the load unchanged. Example: a count of 250 with a maximum of 100 adds
    /// 100, 100 and then 50.
    /// </summary>
    public void UnloadBatch(ref List<ResourceStack> output)
    {
        for (int i = 0; i < currentLoad.Length; ++i)
        {
            int typeId = currentLoad[i].typeId;
            int count = currentLoad[i].count;

            int maxAmount = SaveState.GetResInfoFromId(typeId).maxStackCount;
            while (count >= maxAmount)
            {
                output.Add(ResourceStack.CreateSimpleStack(typeId, maxAmount));
                count -= maxAmount;
            }

            output.Add(ResourceStack.CreateSimpleStack(typeId, count));
        }
    }

    /// <summary>
    /// newIndex comes from the caller, not from the index field. isActive, isVisible, visuals and
    /// curChunkId are not saved, isMovingUpstream is stored as isLeftSide, and the load array is
    /// shared with the record rather than copied.
    /// </summary>
    public TransitDepotDefinition.BatchSaveData MakeSaveData(int index)
    {
        TransitDepotDefinition.BatchSaveData ret = new()
        {
            newIndex = index, // Set index from outside since it our list index
            cableIndex = cableIndex,
            targetDepot = targetDepot,
            sourceDepot = sourceDepot,
            currentCable = currentCable,
            curDistance = curDistance,
            curSpeed = curSpeed,
            isLeftSide = isMovingUpstream,
            isDirectionFlipped = isDirectionFlipped,
            currentLoad = currentLoad,
            currentStationType = currentStationType,
            capacity = capacity,
            maxCapacity = maxCapacity,
        };

        return ret;
    }

    /// <summary>
    /// A null record leaves an inactive, cleared batch with an empty load. Otherwise references are
    /// looked up again by the saved instance ids, so they point at whichever machines carry those
    /// ids now; index, isActive and isVisible are left to the caller.
    /// </summary>
    public void LoadFromSaveData(in TransitDepotDefinition.BatchSaveData batchData)
    {
        if (batchData == null)
        {
            if (currentLoad == null)
            {
                currentLoad = new BatchInventoryData[0];
            }

            Clear();
            return;
        }

        cableIndex = batchData.cableIndex;
        capacity = batchData.capacity;
        MachineManager.instance.GetRefFromId(batchData.currentCable.instanceId, out currentCable);
        curDistance = batchData.curDistance;
        curSpeed = batchData.curSpeed;
        currentLoad = batchData.currentLoad;
        if (currentLoad == null)
        {
            currentLoad = new BatchInventoryData[0];
        }

        currentStationType = batchData.currentStationType;
        isDirectionFlipped = batchData.isDirectionFlipped;
        isMovingUpstream = batchData.isLeftSide;
        maxCapacity = batchData.maxCapacity;
        MachineManager.instance.GetRefFromId(batchData.sourceDepot.instanceId, out MachineInstanceRef<TransitDepotInstance> source); sourceDepot = source;
        MachineManager.instance.GetRefFromId(batchData.targetDepot.instanceId, out MachineInstanceRef<TransitDepotInstance> target); targetDepot = target;
    }

    /// <summary>
    /// Readies a slot for a new trip: empty load, active but hidden, at the depot station type.
    /// Depot, cable and visuals references are kept.
    /// </summary>
    public void Reset(int newMaxCapacity)
    {
        currentLoad = new BatchInventoryData[0];
        isActive = true;
        isVisible = false;
        maxCapacity = newMaxCapacity;
        capacity = 0;
        curDistance = 0.0f;
        curSpeed = 0.0f;
        currentStationType = MachineTypeEnum.TransitDepot;
    }

    /// <summary>
    /// The list receives a copy that keeps the visuals reference while this struct drops it, so
    /// afterwards only the cable's entry holds the visuals. Slot newIndex must already exist, since
    /// the list is written by index rather than added to.
    /// </summary>
    public void SetAsStalled(MachineInstanceRef<TransitCableInstance> cableRef, ref TransitCableInstance curCable, int newIndex)
    {
        isActive = false;
        isVisible = true;
        curSpeed = 0.0f;
        currentStationType = MachineTypeEnum.NONE;
        currentCable = cableRef;
        var thisInst = this;
        thisInst.index = newIndex;
        if (thisInst.visuals != null)
        {
            visuals = null;
            thisInst.visuals.index = newIndex;
            thisInst.visuals.isStalledOnCable = true;
            thisInst.visuals.parentCable = cableRef;
        }

        curCable.stalledBatches[newIndex] = thisInst;
    }

    /// <summary>
    /// depotRef must resolve and newCableIndex must lie within its cables array, because the
    /// current cable is read from there. The visuals switch from cable lookup to depot lookup by
    /// the new index.
    /// </summary>
    public void TransferBackToDepot(MachineInstanceRef<TransitDepotInstance> depotRef, int newBatchIndex, int newCableIndex)
    {
        // Depot has been built! Hook up the existing visuals (if they exist) to that machine
        isActive = true;
        isVisible = false;
        index = newBatchIndex;
        cableIndex = newCableIndex;
        sourceDepot = depotRef;
        currentCable = depotRef.Get().cables[cableIndex].cableRef;

        if (visuals != null)
        {
            visuals.isStalledOnCable = false;
            visuals.parentDepot = depotRef;
            visuals.index = newBatchIndex;
        }
    }

    /// <summary>
    /// Returns the visuals object to the pool and deactivates the batch; the load and references
    /// stay as they were.
    /// </summary>
    public void Clear()
    {
        isActive = false;
        isVisible = false;
        curSpeed = 0.0f;
        WELVEREL_Utils.Recycle(visuals);
        visuals = null;
    }

    /// <summary>
    /// Sorts a copy, so currentLoad keeps its order, and returns up to numTopPlaces entries by
    /// count, largest first. Example: counts 5, 20 and 10 with numTopPlaces 2 give the 20 and 10
    /// entries; asking for more than the load holds returns all of them.
    /// </summary>
    public List<BatchInventoryData> GetTopResources(int numTopPlaces)
    {
        var toRet = new List<BatchInventoryData>();
        List<BatchInventoryData> sortedResources = new List<BatchInventoryData>(currentLoad);
        sortedResources.Sort((x, y) => y.count - x.count);
        for (int it = 0; it < numTopPlaces; ++it)
        {
            if (it >= sortedResources.Count)
            {
                return toRet;
            }

            toRet.Add(sortedResources[it]);
        }

        return toRet;
    }
}
