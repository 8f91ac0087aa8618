/*
 * Describes the two ends of a transit cable and defines how transit depots are set up, drawn,
 * heard and saved. CableEndPoint wraps a reference to a depot or a pole, plus the side of a pole a
 * cable uses. From these it counts free cable slots and works out the world points a cable is
 * drawn through. TransitDepotDefinition copies its tuning values into each new instance, then
 * drives per-frame streamed visuals, status overlays and lift sounds. The sounds rely on a small
 * DepotVisStateData record kept as raw bytes in the streamed stateInfo: it is seeded at stream
 * init, then read and rewritten by the audio update. Saving packs the active batches into a
 * compact list and rewrites batch indices to match. Loading restores the scalar and queue state,
 * then hands the saved batches to SaveState.pendingTransitBatches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One end of a cable is a machine reference plus a side flag. Only depots and poles are accepted;
/// a depot end always reports the front side, while a pole end keeps whichever side was given.
/// </summary>
[Serializable]
public struct CableEndPoint
{
    public GenericMachineInstanceRef myRef;
    public bool isFrontConnection;

    public MachineTypeEnum type => myRef._typeIndex;
    
    /// <summary>
    /// Validity depends only on the machine reference; the side flag plays no part.
    /// </summary>
    public bool IsValid()
    {
        return myRef.IsValid();
    }

    /// <summary>
    /// Both fields are reset so that a cleared end point compares equal to any other cleared end
    /// point under Equals.
    /// </summary>
    public void Clear()
    {
        myRef = GenericMachineInstanceRef.INVALID_REFERENCE;
        isFrontConnection = false;
    }

    /// <summary>
    /// Dispatches on the machine type of the reference. A depot ignores the isFrontConnection
    /// argument and is always stored as front. Any other machine type clears the end point instead
    /// of keeping the previous value, so passing an unsupported reference leaves the end point
    /// invalid.
    /// </summary>
    public void TrySet(in GenericMachineInstanceRef newRef, bool isFrontConnection = false)
    {
        switch (newRef.typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                Set(newRef.Cast<TransitDepotInstance>());
                break;
            case MachineTypeEnum.TransitPole:
                Set(newRef.Cast<TransitPoleInstance>(), isFrontConnection);
                break;
            default:
                Clear();
                break;
        }
    }

    /// <summary>
    /// A depot has a single attach side, so the side flag is forced to true.
    /// </summary>
    public void Set(in MachineInstanceRef<TransitDepotInstance> newRef)
    {
        myRef = newRef.AsGeneric();
        isFrontConnection = true;
    }

    public void Set(in MachineInstanceRef<TransitPoleInstance> newRef, bool isFrontConnection)
    {
        myRef = newRef.AsGeneric();
        this.isFrontConnection = isFrontConnection;
    }

    public uint GetSelectedInstanceId() => myRef.instanceId;


    /// <summary>
    /// Requires both the same machine and the same side. IsSameRef below ignores the side, so the
    /// front and back ends of one pole are IsSameRef but not Equals.
    /// </summary>
    public bool Equals(CableEndPoint other)
    {
        return myRef.Equals(other.myRef) &&
               isFrontConnection == other.isFrontConnection;
    }
    
    public bool IsSameRef(CableEndPoint other)
    {
        return myRef.Equals(other.myRef);
    }

    /// <summary>
    /// Compares the reference only; the stored side flag is not checked against anything.
    /// </summary>
    public bool Equals(MachineInstanceRef<TransitDepotInstance> newRef)
    {
        return myRef.Equals(newRef);
    }

    public bool Equals(MachineInstanceRef<TransitPoleInstance> newRef, bool isFrontConnection)
    {
        return myRef.Equals(newRef) && this.isFrontConnection == isFrontConnection;
    }

    public bool Verify() => myRef.Verify();

    /// <summary>
    /// Counts the cable slots still open on this end, treating a cable whose id equals
    /// excludingInstance as open. A depot gives 1 or 0. For a pole, each of upstream and downstream
    /// adds 1. Example: a pole with upstream cable 7 and no downstream cable gives 1, or 2 when
    /// called with excludingInstance 7. Types other than depot and pole give 0.
    /// </summary>
    public int GetNumConnections(uint excludingInstance = 0)
    {
        switch (myRef._typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                ref TransitDepotInstance depot = ref myRef.Get<TransitDepotInstance>();
                if (depot.cableConn.IsValid() && depot.cableConn.instanceId != excludingInstance)
                    return 0;
                return 1;
            case MachineTypeEnum.TransitPole:
                ref TransitPoleInstance pole = ref myRef.Get<TransitPoleInstance>();
                int count = 0;
                if (!pole.upstreamCable.IsValid() || pole.upstreamCable.instanceId == excludingInstance)
                    count++;
                if (!pole.downstreamCable.IsValid() || pole.downstreamCable.instanceId == excludingInstance)
                    count++;
                return count;
        }

        return 0;
    }

    /// <summary>
    /// Applies the same rule as GetNumConnections, but returns whether the count would be above
    /// zero. Types other than depot and pole give false.
    /// </summary>
    public bool HasFreeConnection(uint excludingInstance = 0)
    {
        switch (myRef._typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                ref TransitDepotInstance depot = ref myRef.Get<TransitDepotInstance>();
                return !depot.cableConn.IsValid() || depot.cableConn.instanceId == excludingInstance;
            
            case MachineTypeEnum.TransitPole:
                ref TransitPoleInstance pole = ref myRef.Get<TransitPoleInstance>();
                return !pole.upstreamCable.IsValid() || pole.upstreamCable.instanceId == excludingInstance ||
                       !pole.downstreamCable.IsValid() || pole.downstreamCable.instanceId == excludingInstance;
        }

        return false;
    }

    /// <summary>
    /// Only the machine type decides which cable is returned. A depot returns its single cable; a
    /// pole always returns its downstream cable. Other types return the invalid reference.
    /// </summary>
    public MachineInstanceRef<TransitCableInstance> GetClosestCable(Vector3 hitPos)
    {
        switch (myRef._typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                return myRef.Get<TransitDepotInstance>().cableConn;
            case MachineTypeEnum.TransitPole:
                return myRef.Get<TransitPoleInstance>().downstreamCable;
        }
        return MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
    }
    
    /// <summary>
    /// For a depot, the point is 3 units above the bottom centre and 2 units along the forward
    /// direction. For a pole, it is the top grid corner plus one unit on each axis plus the
    /// definition's pivot offset. Example: MaxInt (4,5,6) with a zero offset gives (5,6,7). Unknown
    /// types give the origin.
    /// </summary>
    public Vector3 GetCablePt()
    {
        switch (myRef._typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                ref GridInfo gridInfo = ref myRef.Get<TransitDepotInstance>().gridInfo;
                return gridInfo.BottomCenter + 3.0f * Vector3.up + 2f * gridInfo.FwdDir;
            case MachineTypeEnum.TransitPole:
                ref TransitPoleInstance pole = ref myRef.Get<TransitPoleInstance>();
                return ((Vector3)pole.gridInfo.MaxInt) + Vector3.one + pole.myDef.polePivotOffset;
        }
        return Vector3Int.zero;
    }

    /// <summary>
    /// The control point is the cable point moved along the end's facing direction. For a depot it
    /// sits one unit further forward than GetCablePt. For a pole it is shifted +FwdDir on the front
    /// side and -FwdDir on the back, so the two sides of a pole pull the cable in opposite
    /// directions.
    /// </summary>
    public Vector3 GetControlPoint()
    {
        switch (myRef._typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                ref GridInfo gridInfo = ref myRef.Get<TransitDepotInstance>().gridInfo;
                return gridInfo.BottomCenter + 3.0f * Vector3.up + 3f * gridInfo.FwdDir;
            case MachineTypeEnum.TransitPole:
                ref TransitPoleInstance pole = ref myRef.Get<TransitPoleInstance>();
                int flip = isFrontConnection ? 1 : -1;
                return ((Vector3)pole.gridInfo.MaxInt) + Vector3.one + pole.myDef.polePivotOffset + flip*pole.gridInfo.FwdDir;
        }
        return Vector3Int.zero;
    }

    /// <summary>
    /// Both depot and pole use their grid MaxInt corner; unknown types give Vector3Int.zero.
    /// </summary>
    public Vector3Int GetAttachPoint()
    {
        switch (myRef._typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                ref GridInfo gridInfo = ref myRef.Get<TransitDepotInstance>().gridInfo;
                return gridInfo.MaxInt;
            case MachineTypeEnum.TransitPole:
                ref TransitPoleInstance pole = ref myRef.Get<TransitPoleInstance>();
                return pole.gridInfo.MaxInt;
        }
        return Vector3Int.zero;		
    }
}

/// <summary>
/// GenerateHologramData builds a MonorailHologramData from the streamed instance and its generic
/// reference. It stores the result on visData and returns that same object.
/// </summary>
public class TransitCableVisuals : MachineVisuals<TransitCableInstance, TransitCableDefinition>
{
    public MonorailTrackMesh myTrackMesh;
    
    public bool wasVisible;

    public override StreamedHologramData GenerateHologramData(
        ref StreamedMachineData<TransitCableInstance, TransitCableDefinition> visData)
    {
        visData.hologramData =
            new MonorailHologramData(visData.type, visData.streamedInstance, visData.myInstRef.AsGeneric());
        visData.hologramData.streamedInstanceRef = visData.streamedInstance;
        return visData.hologramData;
    }
}

/// <summary>
/// Tuning values here are copied into each instance by InitInstance, so an existing instance keeps
/// the values it was created with. Only packingEnergyCost also passes through runtimeSettings,
/// where game mode settings can override it.
/// </summary>
public class TransitDepotDefinition : MachineDefinition<TransitDepotInstance, TransitDepotDefinition>
{
    /// <summary>
    /// Members are cast to int and used as indices into streamedData.audioInstances, so their order
    /// must match the order of that array.
    /// </summary>
    public enum DepotAudioSrcs
    {
        Loading,
        Sending,
        Receiving,
        Unloading,
        CartMovement
    }

    [Tooltip("Amount of time to switch between batches, also switching between packing/unpacking when low tier")]
    public float batchTransitionTime = 1.0f;
    
    [Tooltip("Amount of time to pack/unpack a single resource of a new type")]
    public float initialPackingTime = 0.5f;
    
    [Tooltip("How fast to change the time for larger batches. If set to 3, you pack the first, the next 3, the next 9, and the next 27 of a resource type all in the same time")]
    public float packingTimeExponent = 2f;
    
    [Tooltip("Move speed for batches packed by this depot")]
    public float batchMovementSpeed = 2f;
    
    [Tooltip("Max number of resources you can fit into a single batch")]
    public int maxBatchCapacity = 90;
    
    /// <summary>
    /// Serves as the default for runtimeSettings.packingEnergyCost, which InitOverrideSettings may
    /// replace.
    /// </summary>
    [Tooltip("Stored energy required to finish packing a batch")]
    public float packingEnergyCost;
    
    /// <summary>
    /// Not serialized with the asset; InitOverrideSettings rebuilds it.
    /// </summary>
    [System.NonSerialized]
    public TransitDepotOverrideSettings runtimeSettings;

    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.TransitDepot;
    }

    public override MachineInstanceList<TransitDepotInstance, TransitDepotDefinition> GenerateMachineList()
    {
        MonorailDepotMachineList aList = new MonorailDepotMachineList();
        aList.Init(this);
        return aList;
    }

    /// <summary>
    /// JSON payload stored in saveData.stateJson. Queue and set contents are held as lists because
    /// JsonUtility serializes lists but not Queue or HashSet. queuedBatches and curBatchUnpackIndex
    /// index into activeBatches, not into the instance's batch slots.
    /// </summary>
    [Serializable]
    private class ExtraDepotSaveData
    {
        public float transitionTime;
        public bool lastActionWasPack;
        public bool hasPair;
        public string playerSetName;
        public int closestIncomingBatchIndex;
        public int curBatchUnpackIndex;
        public float unpackingTimeLeftForCurType;
        public float unpackingDurationForCurType;
        public List<int> queuedBatches;
        public float totalUnpackingDuration;
        public List<float> queuedUnpackingTypeDurations;
        public float currentUnpackingSpeed;
        public int totalNumUnpacked;
        public float packingDurationForCurType;
        public float packingTimeLeftForCurType;
        public List<int> packedTypes;
        public List<TransitDepotInstance.SlotNumAmount> lockedSlotAmountsForPacking;
        public BatchSaveData packingBatch;
        public List<float> queuedPackingTypeDurations;
        public float currentPackingSpeed;
        public float totalPackingDuration;
        public float totalNumPacked;
        public List<BatchSaveData> activeBatches;
        public float animStateLeft;
        public float animStateRight;
        public TransitDepotInstance.LiftState liftStateLeft;
        public TransitDepotInstance.LiftState liftStateRight;
    }

    /// <summary>
    /// Built by MakeSaveData with the batch's compacted position as newIndex; the packing batch is
    /// saved with -2.
    /// </summary>
    [Serializable]
    public class BatchSaveData
    {
        public int newIndex;
        public int cableIndex;
        public MachineInstanceRef<TransitDepotInstance> targetDepot;
        public MachineInstanceRef<TransitDepotInstance> sourceDepot;
        public MachineInstanceRef<TransitCableInstance> currentCable;
        public float curDistance;
        public float curSpeed;
        public bool isLeftSide;
        public bool isDirectionFlipped;
        public TransitBatchInstance.BatchInventoryData[] currentLoad;
        public MachineTypeEnum currentStationType;
        public int capacity;
        public int maxCapacity;
    }

    
    /// <summary>
    /// Plays a sound only when a lift changes state. For the left lift, AddingCartsBottom triggers
    /// Loading and WaitingTop triggers Sending. For the right lift, Lowering triggers Receiving and
    /// RemovingCartsBottom triggers Unloading. Example: if the left lift was Lowering last frame
    /// and is WaitingTop now, Sending is flagged once. The stored state then matches, so the next
    /// frame flags nothing.
    /// </summary>
    private static bool UpdateAudioState(
        ref TransitDepotInstance inst,
        ref StreamedMachineData<TransitDepotInstance, TransitDepotDefinition> streamedData)
    {
        var depotAudioInstances = streamedData.audioInstances;
        // stateInfo must already hold a DepotVisStateData, which InitStreamingDataFunctions
        // writes; the struct is read back byte for byte.
        WELVEREL_Utils.UnsafeReadFromBytes(out DepotVisStateData visState, in streamedData.stateInfo);

        if (visState.prevLiftStateLeft != inst.liftStateLeft)
        {
            if (inst.liftStateLeft == TransitDepotInstance.LiftState.AddingCartsBottom)
                depotAudioInstances[(int)DepotAudioSrcs.Loading].shouldPlay = true;
            else if(inst.liftStateLeft == TransitDepotInstance.LiftState.WaitingTop)
                depotAudioInstances[(int)DepotAudioSrcs.Sending].shouldPlay = true;
        }

        if (visState.prevLiftStateRight != inst.liftStateRight)
        {
            if(inst.liftStateRight == TransitDepotInstance.LiftState.Lowering)
                depotAudioInstances[(int)DepotAudioSrcs.Receiving].shouldPlay = true;
            else if(inst.liftStateRight == TransitDepotInstance.LiftState.RemovingCartsBottom)
                depotAudioInstances[(int)DepotAudioSrcs.Unloading].shouldPlay = true;
        }

        // Storing the new states is what limits each sound to one play per transition. Without
        // this write, the same change would be detected and flagged on every frame.
        if (visState.prevLiftStateLeft != inst.liftStateLeft ||
            visState.prevLiftStateRight != inst.liftStateRight)
        {
            visState.prevLiftStateLeft = inst.liftStateLeft;
            visState.prevLiftStateRight = inst.liftStateRight;
            
            WELVEREL_Utils.UnsafeCopyToBytes(visState, ref streamedData.stateInfo);
        }
        
        // Returns true on every path.
        return true;
    }
    
    /// <summary>
    /// Runs once per frame for a streamed depot. It switches visuals on or off by power, then poses
    /// both lifts from the stored animation times. After that it runs the shared animations, picks
    /// an overlay status and resource, refreshes material properties, creates missing batch
    /// visuals, and toggles the particles.
    /// </summary>
    public static void UpdateStreamedVisuals(
        ref TransitDepotInstance inst,
        Span<Matrix4x4> dynamicLocalMatrices, 
        ref StreamedMachineData<TransitDepotInstance, TransitDepotDefinition> streamedData,
        float dt)
    {
        TransitDepotDefinition def = streamedData.type;
        // The builder prefab must be a TransitDepotVisuals; its left and right animation data are
        // sampled just below.
        TransitDepotVisuals visuals = def.rawBuilderPrefab as TransitDepotVisuals;

        // Power counts as positive whenever no power warning is shown. This single flag drives the
        // on/off toggle, the animations and the particles.
        bool powerPositive = !inst.powerInfo.showPowerWarning; 
        streamedData.ToggleOnOff(powerPositive);
        streamedData.RefreshAudioState();
        
        visuals.leftAnimData.SetToTime(dynamicLocalMatrices, ref streamedData.animState.lightProxies, inst.animStateLeft);
        visuals.rightAnimData.SetToTime(dynamicLocalMatrices, ref streamedData.animState.lightProxies, inst.animStateRight);
        
        streamedData.RunAnims(def.rawBuilderPrefab.anims, dt, powerPositive, dynamicLocalMatrices);
        
        
        // The first matching case wins. No pair gives GenericError, a power warning gives
        // OutOfPower, and a pending spike request not made last frame gives NeedAccumEnergy. Both
        // lifts idle gives None. Otherwise the depot is Working, showing the resource being packed
        // or unpacked, or None if neither is in progress.
        MachineStatus status;
        ResourceInfo currentLoad = null;
        if (!inst.hasPair)
        {
            status = MachineStatus.GenericError;
        }
        else if (inst.powerInfo.showPowerWarning)
        {
            status = MachineStatus.OutOfPower;
        }
        else if (inst.powerInfo.spikeRequest > 0 && !inst.spikeRequestMadeLastFrame)
        {
            status = MachineStatus.NeedAccumEnergy;
        }
        else if (inst.liftStateLeft == TransitDepotInstance.LiftState.WaitingBottomWithoutCarts &&
                 inst.liftStateRight == TransitDepotInstance.LiftState.WaitingTop)
        {
            status = MachineStatus.None;
        }
        else
        {
            status = MachineStatus.Working;
            if (inst.packingBatch.isActive && inst.packingBatch.currentLoad.Length > 0)
            {
                // The last slot of the packing batch's load is treated as the type currently being
                // packed.
                var lastLoadSlot = inst.packingBatch.currentLoad[inst.packingBatch.currentLoad.Length - 1];
                currentLoad = SaveState.GetResInfoFromId(lastLoadSlot.typeId);
            }
            else if (inst.curBatchUnpackIndex >= 0 && inst.myBatches[inst.curBatchUnpackIndex].currentLoad.Length > 0)
            {
                var unpackingLoad = inst.myBatches[inst.curBatchUnpackIndex].currentLoad;
                // The queue holds the durations of types still waiting, so Length minus Count
                // points at the type being unpacked. The Min clamps the empty-queue case, which
                // would otherwise index past the end. Example: 4 types with 3 queued gives index
                // 1; with 0 queued, Min(4, 3) gives 3.
                int unpackingIndex = Math.Min(unpackingLoad.Length - inst.queuedUnpackingTypeDurations.Count, unpackingLoad.Length - 1);
                var lastLoadSlot = unpackingLoad[unpackingIndex];
                currentLoad = SaveState.GetResInfoFromId(lastLoadSlot.typeId);
            }
            else
            {
                status = MachineStatus.None;
            }
        }
        streamedData.RefreshOverlayMode(status, currentLoad);

        streamedData.streamedInstance.UpdateMaterialPropVariations(ref streamedData.commonData);
        
        // When the packing batch is visible but has no visuals object, a pooled
        // TransitBatchVisuals is created at the depot's bottom centre. It is then initialised with
        // the packing batch by reference.
        if (inst.packingBatch.isVisible && inst.packingBatch.visuals == null)
        {
            var b = WELVEREL_Utils.PoolInstantiateCom<TransitBatchVisuals>(inst.batchPrefab, inst.gridInfo.BottomCenter);
            b.Init(ref inst.packingBatch);
        }

        // Particle count comes from the definition's baked data; all particles follow the power
        // flag.
        streamedData.commonData.ToggleAllParticles(powerPositive, streamedData.type.bakedData.particleData.Length);
    }

    /// <summary>
    /// Last lift states seen by the audio update, kept in the streamed stateInfo bytes. It is
    /// copied as raw bytes, so it holds only plain value fields.
    /// </summary>
    [Serializable]
    public struct DepotVisStateData
    {
        public TransitDepotInstance.LiftState prevLiftStateLeft;
        public TransitDepotInstance.LiftState prevLiftStateRight;
    }

    /// <summary>
    /// Hands out the delegate cached by CacheUpdateDelegates, so that method must have run first.
    /// </summary>
    public override bool SetCustomAudioUpdateFunction(out UpdateAudioStateFunction<TransitDepotInstance, TransitDepotDefinition> func)
    {
        func = updateAudioStates;
        return true;
    }

    /// <summary>
    /// Binds the static update methods to the delegates after the base class caches its own.
    /// </summary>
    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        updateAudioStates = UpdateAudioState;
        updateStates = UpdateStreamedVisuals;
    }

    /// <summary>
    /// Seeds the previous lift states with the current ones. The first audio update therefore sees
    /// no change and does not play a sound for a state the depot was already in.
    /// </summary>
    public override void InitStreamingDataFunctions(
        ref StreamedMachineData<TransitDepotInstance, TransitDepotDefinition> streamedData,
        ref TransitDepotInstance inst)
    {
        WELVEREL_Utils.UnsafeCopyToBytes(new DepotVisStateData()
        {
            prevLiftStateLeft = inst.liftStateLeft,
            prevLiftStateRight = inst.liftStateRight
        }, ref streamedData.stateInfo);
        
        base.InitStreamingDataFunctions(ref streamedData, ref inst);
    }

    protected override FunctionContainerForMachineInstance<TransitDepotInstance> CreateResourceContainerImplementation()
    {
        var func = base.CreateResourceContainerImplementation();
        func.addResources = TransitDepotInstance.AddResources;
        // A lambda is needed because GetAllResourcesOnDeconstruct is an instance method, while the
        // other hooks are static methods.
        func.getAllResourcesOnDeconstruct = (ref TransitDepotInstance me) => me.GetAllResourcesOnDeconstruct();
        func.validateAddResources = TransitDepotInstance.ValidateAddResources;
        func.takeAll = TransitDepotInstance.TakeAll;

        return func;
    }
    
    
    /// <summary>
    /// Starts from the definition's default energy cost, then looks up game mode overrides by
    /// uniqueId. With no entry for this machine, defaults stay. The spike cost setting is
    /// multiplied by 1000, so a setting of 5 gives 5000. Power consumption is taken as given in kW.
    /// A field missing from the dictionary keeps its default.
    /// </summary>
    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        runtimeSettings.packingEnergyCost = packingEnergyCost;
        
        if(!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var dict))
            return;
        
        if (dict.TryGetValue(EGameModeFieldName.TransitDepot_EnergySpikeCost, out var setting))
        {
            runtimeSettings.packingEnergyCost = GameState.instance.gameModeSettings.GetIntValue(setting) * 1000;
        }
        if (dict.TryGetValue(EGameModeFieldName.TransitDepot_PowerConsumption, out setting))
        {
            runtimePowerSettings.kWPowerConsumption = GameState.instance.gameModeSettings.GetIntValue(setting);
        }
    }

    public override void InitInstance(ref TransitDepotInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        // Two conveyor states are created; the first is initialised with 0 and the second with 3.
        newInstance.conveyorStates = new TransitDepotInstance.DepotConveyorState[2];
        for (int i = 0; i < newInstance.conveyorStates.Length; i++)
        {
            ref var convState = ref newInstance.conveyorStates[i];
            convState.Init(i == 0 ? 0 : 3);
        }

        
        newInstance.curBatchArraySize = 10;
        // The packing batch uses index -2, the same marker SaveStateData passes when saving it,
        // keeping it apart from the slots in myBatches.
        newInstance.packingBatch.index = -2;
        newInstance.packingBatch.Clear();
        // -1 means no batch is being unpacked; UpdateStreamedVisuals checks for it before
        // indexing.
        newInstance.curBatchUnpackIndex = -1;
        newInstance.lastActionWasPack = true;
        newInstance.packedTypes = new HashSet<int>();
        newInstance.lockedSlotAmountsForPacking = new List<TransitDepotInstance.SlotNumAmount>();
        
        newInstance.batchTransitionTime = batchTransitionTime;
        newInstance.initialPackingTime = initialPackingTime;
        newInstance.packingTimeExponent = packingTimeExponent;
        newInstance.batchMovementSpeed = batchMovementSpeed;
        newInstance.baseMaxCapacity = maxBatchCapacity;
        
        newInstance.batchPrefab = GameDefines.instance.transitBatchPrefab;
        
        newInstance.hasPair = false;
        newInstance.playerSetName = "RailRun Depot";
        newInstance.closestIncomingBatchIndex = -1;
        newInstance.cables = Array.Empty<TransitDepotInstance.CableSummary>();
        newInstance.queuedBatches = new Queue<int>();
        newInstance.pairedDepot = MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
        newInstance.cableConn = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;

        newInstance.myBatches = new TransitBatchInstance[newInstance.curBatchArraySize];
        newInstance.queuedPackingTypeDurations = new Queue<float>();
        newInstance.queuedUnpackingTypeDurations = new Queue<float>();

        newInstance.animStateLeft = 0f;
        newInstance.animStateRight = 0f;
        // Both lifts start in WaitingTop.
        newInstance.liftStateLeft = TransitDepotInstance.LiftState.WaitingTop;
        newInstance.liftStateRight = TransitDepotInstance.LiftState.WaitingTop;

        // Asks for the power network to be refreshed for the new instance.
        newInstance.powerInfo.shouldRefreshPowerNetwork = true;
        newInstance.spikeRequestMadeLastFrame = false;
        
        // Each slot's index equals its array position, and every slot starts inactive and hidden.
        for (int i = 0; i < newInstance.myBatches.Length; i++)
        {
            newInstance.myBatches[i].index = i;
            newInstance.myBatches[i].isActive = false;
            newInstance.myBatches[i].isVisible = false;
        }
    }

    public override void OnDeconstruct(ref TransitDepotInstance inst)
    {
        // The packing batch is let go here rather than in GetAllResourcesOnDeconstruct, which the
        // erase preview calls too.
        inst.packingBatch.Clear();
        base.OnDeconstruct(ref inst);
    }

    /// <summary>
    /// Only active batches are saved, packed into activeBatches in slot order, and every stored
    /// batch index is rewritten to the packed position. Example: with active slots 2 and 7, a queue
    /// of [7,2] and an unpacking index of 7, the save holds [b2,b7], a queue of [1,0] and an
    /// unpacking index of 1. The unpacking index stays -1 unless it points at an active slot.
    /// </summary>
    public override void SaveStateData(ref TransitDepotInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        var extraData = new ExtraDepotSaveData
        {
            transitionTime = inst.transitionTime,
            lastActionWasPack = inst.lastActionWasPack,
            hasPair = inst.hasPair,
            playerSetName = inst.playerSetName,
            closestIncomingBatchIndex = inst.closestIncomingBatchIndex,
            unpackingTimeLeftForCurType = inst.unpackingTimeLeftForCurType,
            unpackingDurationForCurType = inst.unpackingDurationForCurType,
            totalUnpackingDuration = inst.totalUnpackingDuration,
            queuedUnpackingTypeDurations = new List<float>(inst.queuedUnpackingTypeDurations),
            queuedBatches = new List<int>(inst.queuedBatches),
            packingDurationForCurType = inst.packingDurationForCurType,
            packingTimeLeftForCurType = inst.packingTimeLeftForCurType,
            packedTypes = new List<int>(inst.packedTypes),
            totalPackingDuration = inst.totalPackingDuration,
            queuedPackingTypeDurations = new List<float>(inst.queuedPackingTypeDurations),
            lockedSlotAmountsForPacking = new List<TransitDepotInstance.SlotNumAmount>(inst.lockedSlotAmountsForPacking),
            curBatchUnpackIndex = -1,
            totalNumPacked = 0,
            totalNumUnpacked = 0,
            activeBatches = new List<BatchSaveData>(),
            animStateLeft = inst.animStateLeft,
            animStateRight = inst.animStateRight,
            liftStateLeft = inst.liftStateLeft,
            liftStateRight = inst.liftStateRight
        };

        for (int i = 0; i < inst.myBatches.Length; i++)
        {
            ref var batch = ref inst.myBatches[i];
            if (batch.isActive)
            {
                int newIndex = extraData.activeBatches.Count;
                var batchSaveData = batch.MakeSaveData(newIndex);
                if (inst.curBatchUnpackIndex == i)
                    extraData.curBatchUnpackIndex = newIndex;
                for (int q = 0; q < extraData.queuedBatches.Count; q++)
                {
                    if (extraData.queuedBatches[q] == i)
                        extraData.queuedBatches[q] = newIndex;
                }
                
                extraData.activeBatches.Add(batchSaveData);
            }
        }
        // The packing batch is not part of myBatches, so it is saved separately under the -2
        // marker.
        extraData.packingBatch = inst.packingBatch.MakeSaveData(-2);
        saveData.stateJson = JsonUtility.ToJson(extraData);
    }

    /// <summary>
    /// If the JSON yields null, the instance keeps the state it had before loading. The queues, set
    /// and list are cleared and refilled in place, so they must already exist, as InitInstance
    /// creates them.
    /// </summary>
    public override void LoadStateData(ref TransitDepotInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);
        var extraData = JsonUtility.FromJson<ExtraDepotSaveData>(saveData.stateJson);
        if (extraData != null)
        {
            inst.transitionTime = extraData.transitionTime;
            inst.lastActionWasPack = extraData.lastActionWasPack;
            inst.hasPair = extraData.hasPair;
            inst.curBatchUnpackIndex = extraData.curBatchUnpackIndex;
            inst.unpackingTimeLeftForCurType = extraData.unpackingTimeLeftForCurType;
            inst.unpackingDurationForCurType = extraData.unpackingDurationForCurType;
            inst.totalUnpackingDuration = extraData.totalUnpackingDuration;
            inst.packingDurationForCurType = extraData.packingDurationForCurType;
            inst.packingTimeLeftForCurType = extraData.packingTimeLeftForCurType;
            inst.totalPackingDuration = extraData.totalPackingDuration;
            inst.packingBatch.LoadFromSaveData(extraData.packingBatch);
            inst.playerSetName = extraData.playerSetName;
            inst.closestIncomingBatchIndex = extraData.closestIncomingBatchIndex;
            inst.totalNumPacked = extraData.totalNumPacked;
            inst.totalNumUnpacked = extraData.totalNumUnpacked;
            inst.animStateLeft = extraData.animStateLeft;
            inst.animStateRight = extraData.animStateRight;
            inst.liftStateLeft = extraData.liftStateLeft;
            inst.liftStateRight = extraData.liftStateRight;
            
            inst.queuedBatches.Clear();
            for (int i = 0; i < extraData.queuedBatches.Count; i++)
            {
                inst.queuedBatches.Enqueue(extraData.queuedBatches[i]);
            }

            inst.packedTypes.Clear();
            inst.packedTypes.UnionWith(extraData.packedTypes);

            inst.lockedSlotAmountsForPacking.Clear();
            inst.lockedSlotAmountsForPacking.AddRange(extraData.lockedSlotAmountsForPacking);
            
            inst.queuedPackingTypeDurations.Clear();
            for (int i = 0; i < extraData.queuedPackingTypeDurations.Count; i++)
            {
                inst.queuedPackingTypeDurations.Enqueue(extraData.queuedPackingTypeDurations[i]);
            }

            inst.queuedUnpackingTypeDurations.Clear();
            for (int i = 0; i < extraData.queuedUnpackingTypeDurations.Count; i++)
            {
                inst.queuedUnpackingTypeDurations.Enqueue(extraData.queuedUnpackingTypeDurations[i]);
            }
            
            // A depot is primary when it has no valid pair or when its instance id is higher than
            // its partner's. Example: ids 12 and 9 make 12 the primary, so only one of a pair with
            // distinct ids is primary.
            inst.isPrimaryDepot = !inst.pairedDepot.IsValid() || inst.commonInfo.instanceId > inst.pairedDepot.instanceId;

            if (extraData.activeBatches.Count > 0)
            {
                // Saved batches are not rebuilt into myBatches here; they are appended to
                // SaveState.pendingTransitBatches.
                SaveState.pendingTransitBatches.AddRange(extraData.activeBatches);
            }
            
        }
    }

    /// <summary>
    /// Per-definition values set at runtime by InitOverrideSettings.
    /// </summary>
    public struct TransitDepotOverrideSettings
    {
        public float packingEnergyCost;
    }
}
