/*
 * Simulates a rail depot that packs resources from its input inventory into batches, sends them
 * along a chain of cables to a paired depot, and unpacks arriving batches into its output
 * inventory. SimUpdate drives each tick: it feeds an attached production terminal, refreshes the
 * pair flag and power use, then advances packing (left lift), unpacking (right lift) and batch
 * movement. myBatches holds the batches travelling toward this depot. A finished packing batch is
 * copied into the paired depot's myBatches, where cable index 0 is nearest that depot's station
 * and batches count cableIndex down as they approach. Packing and unpacking share
 * transitionTimeLeft, and the slots in lockedSlotAmountsForPacking keep stacks being packed out of
 * TakeAll. HandleCableChanges must run whenever the cable chain or pairing changes, so that cable
 * direction, depot roles and stalled batches stay consistent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using FMOD.Studio;
using Mirror;

[System.Serializable]
public struct TransitDepotInstance : IMachineInstance<TransitDepotInstance, TransitDepotDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    /// <summary>
    /// Backing field for myDef. funcStruct and curEfficiency read the function container from it,
    /// so it must be set before either is used.
    /// </summary>
    public TransitDepotDefinition _myDef;

    public TransitDepotDefinition myDef { get => _myDef; set => _myDef = value; }
    public FunctionContainerForMachineInstance<TransitDepotInstance> funcStruct { get => _myDef.funcContainer; }
    /// <summary>
    /// Each ref accessor takes the instance by ref and returns a ref into it, so callers change the
    /// stored depot instead of a copy.
    /// </summary>
    public ref CommonMachineInfo GetCommonInfoRef(ref TransitDepotInstance inst)
    {
        return ref inst.commonInfo;
    }
    public ref GridInfo GetGridInfoRef(ref TransitDepotInstance inst)
    {
        return ref inst.gridInfo;
    }
    public ref PowerInfo GetPowerInfoRef(ref TransitDepotInstance inst)
    {
        return ref inst.powerInfo;
    }
    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }
    /// <summary>
    /// The rest of the code assumes at least two inventories: index 0 is the output and index 1 is
    /// the input.
    /// </summary>
    public int numInventories { get => commonInfo.inventories.Length; }
    public float curEfficiency { get => funcStruct.getCurEfficiency(ref this); }
    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }

    /// <summary>
    /// Smallest gap allowed between consecutive batches. It is the lower end of the slow-down band
    /// used in UpdateAllBatches and TryUpdatePacking.
    /// </summary>
    public const float MIN_BATCH_DISTANCE = 3.5f;
    /// <summary>
    /// A batch starts DISTANCE_INTO_STATION before cable distance 0 when packed (-1.6). On arrival
    /// it stops this far past the end of cable 0.
    /// </summary>
    public const float DISTANCE_INTO_STATION = 1.6f;
    /// <summary>
    /// Within this gap of the batch ahead, a batch decelerates. Subtracting MIN_BATCH_DISTANCE
    /// gives the 6.5-unit band over which speed ramps.
    /// </summary>
    public const float SLOW_DOWN_BATCH_DISTANCE = 10;

    /// <summary>
    /// Read live on every access. For example, a base of 20 with an upgrade of 5 gives 25, and a
    /// changed upgrade affects the next type reserved for an in-progress batch.
    /// </summary>
    public int maxCapacity { get => baseMaxCapacity + GameState.instance.railRunMaxBatchSizeUpgrade; }

    public ProdTerminalConfig attachedTerminalConfig;
    /// <summary>
    /// Zero means not yet resolved. GetAttachedTerminal fills it in from attachedTerminalConfig on
    /// first use.
    /// </summary>
    public uint attachedTerminalId;

    /// <summary>
    /// Delay that both packing and unpacking count down through transitionTimeLeft after they hand
    /// off or unload a batch.
    /// </summary>
    public float batchTransitionTime;
    /// <summary>
    /// initialPackingTime and packingTimeExponent shape the logarithmic duration curve in
    /// GetPackingDuration. The exponent must be positive and not 1, or the log and division are
    /// undefined.
    /// </summary>
    public float initialPackingTime;
    public float packingTimeExponent;
    public float batchMovementSpeed;
    public int baseMaxCapacity;
    public TransitBatchVisuals batchPrefab;

    /// <summary>
    /// One entry per belt connector. HandleIntakeBelt and HandleOutputBelt address entries by
    /// index, and GetConveyorConnectorAdjacentTo finds them by lookupPoint.
    /// </summary>
    public DepotConveyorState[] conveyorStates;
    public MachineInstanceRef<TransitCableInstance> cableConn;
    public MachineInstanceRef<TransitDepotInstance> pairedDepot;
    /// <summary>
    /// Cables ordered from this depot's station outward. A batch's cableIndex indexes this array,
    /// and distance is that cable's length.
    /// </summary>
    public CableSummary[] cables;
    /// <summary>
    /// Decided in HandleCableChanges by comparing instance ids. Only the primary depot orients
    /// cable directions, and the flag is stamped on packed batches as isMovingUpstream.
    /// </summary>
    public bool isPrimaryDepot;
    /// <summary>
    /// Ring of batch slots. Active batches sit in a contiguous run that ends at the rearmost batch,
    /// so GetNextBatchIndex and UpdateAllBatches can walk them in order starting just after that
    /// index.
    /// </summary>
    public TransitBatchInstance[] myBatches;
    /// <summary>
    /// The batch currently being filled at this depot. It is kept outside myBatches until
    /// TransferBatchOwnershipToPairedDepot copies it to the paired depot.
    /// </summary>
    public TransitBatchInstance packingBatch;

    public void CopyFrom(in TransitDepotInstance src)
    {
        // The definition and shared machine info go first through the common helper. The depot's
        // own state follows field by field, with arrays, queues and batches copied through their
        // helpers instead of assigned.
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
        this.batchTransitionTime = src.batchTransitionTime;
        this.initialPackingTime = src.initialPackingTime;
        this.packingTimeExponent = src.packingTimeExponent;
        this.batchMovementSpeed = src.batchMovementSpeed;
        this.baseMaxCapacity = src.baseMaxCapacity;
        this.batchPrefab = src.batchPrefab;
        WELVEREL_Utils.CopySimpleStructArray(ref conveyorStates, in src.conveyorStates);
        this.cableConn = src.cableConn;
        this.pairedDepot = src.pairedDepot;
        WELVEREL_Utils.CopySimpleStructArray(ref cables, in src.cables);
        this.isPrimaryDepot = src.isPrimaryDepot;
        TransitBatchInstance.CopyFrom(ref this.myBatches, in src.myBatches);
        this.curBatchArraySize = src.curBatchArraySize;
        this.transitionTime = src.transitionTime;
        this.lastActionWasPack = src.lastActionWasPack;
        this.hasPair = src.hasPair;
        this.closestIncomingBatchIndex = src.closestIncomingBatchIndex;
        this.playerSetName = src.playerSetName;
        this.prevNumUnpacked = src.prevNumUnpacked;
        this.prevNumPacked = src.prevNumPacked;
        this.transitionTimeLeft = src.transitionTimeLeft;
        this.animStateLeft = src.animStateLeft;
        this.animStateRight = src.animStateRight;
        this.liftStateLeft = src.liftStateLeft;
        this.liftStateRight = src.liftStateRight;
        this.curBatchUnpackIndex = src.curBatchUnpackIndex;
        WELVEREL_Utils.CopySimpleStructArray(ref queuedBatches, in src.queuedBatches);
        this.curNumUnpacked = src.curNumUnpacked;
        this.unpackingDurationForCurType = src.unpackingDurationForCurType;
        this.unpackingTimeLeftForCurType = src.unpackingTimeLeftForCurType;
        WELVEREL_Utils.CopySimpleStructArray(ref queuedUnpackingTypeDurations, in src.queuedUnpackingTypeDurations);
        this.totalUnpackingDuration = src.totalUnpackingDuration;
        this.totalNumUnpacked = src.totalNumUnpacked;
        this.packingDurationForCurType = src.packingDurationForCurType;
        this.packingTimeLeftForCurType = src.packingTimeLeftForCurType;
        WELVEREL_Utils.CopySimpleStructArray(ref packedTypes, in src.packedTypes);

        WELVEREL_Utils.CopySimpleStructArray(ref lockedSlotAmountsForPacking, in src.lockedSlotAmountsForPacking);

        // packingBatch is copied through its own CopyFrom so that its load array is not shared
        // with the source.
        this.packingBatch.CopyFrom(in src.packingBatch);
        this.curNumPacked = src.curNumPacked;
        WELVEREL_Utils.CopySimpleStructArray(ref queuedPackingTypeDurations, in src.queuedPackingTypeDurations);
        this.totalPackingDuration = src.totalPackingDuration;
        this.totalNumPacked = src.totalNumPacked;
        this.spikeRequestMadeLastFrame = src.spikeRequestMadeLastFrame;
    }

    /// <summary>
    /// Unpacked resources land here. ValidateAddResources refuses direct placement into it except
    /// for inventory transfers.
    /// </summary>
    public ref Inventory GetOutputInventory()
    {
        return ref commonInfo.inventories[0];
    }

    /// <summary>
    /// Belts and AddResources feed this inventory, and packing reserves and removes from its
    /// stacks.
    /// </summary>
    public ref Inventory GetInputInventory()
    {
        return ref commonInfo.inventories[1];
    }
    /// <summary>
    /// Counts as on while a batch is being packed or one is being unpacked; curBatchUnpackIndex is
    /// -1 when idle.
    /// </summary>
    public bool isOn { get => packingBatch.isActive || curBatchUnpackIndex != -1; }
    
    /// <summary>
    /// Resolves the terminal id from its config only while the id is still 0. Because this is a
    /// struct, the cached id persists only when the method is called on the stored instance.
    /// </summary>
    public MachineInstanceRef<ProductionTerminalInstance> GetAttachedTerminal()
    {
        if(attachedTerminalId == 0 && attachedTerminalConfig != null)
        {
            attachedTerminalId = ProductionTerminalInstance.GetProductionTerminalByConfig(attachedTerminalConfig);
        }
        MachineInstanceRef<ProductionTerminalInstance> terminalRef;
        MachineManager.instance.GetRefFromId<ProductionTerminalInstance>(attachedTerminalId, out terminalRef);
        return terminalRef;
    }
    /// <summary>
    /// Attachment depends on the config alone, not on whether the id has been resolved.
    /// </summary>
    public bool AttachedToTerminal()
    {
        return attachedTerminalConfig != null;
    }

    /// <summary>
    /// Equality compares both distance and cable reference. The hash uses only the reference, which
    /// stays consistent because equal summaries always share a reference.
    /// </summary>
    [System.Serializable]
    public struct CableSummary
    {
        public MachineInstanceRef<TransitCableInstance> cableRef;
        public float distance;
        public override bool Equals(object obj)
        {
            if(obj is CableSummary)
            {
                CableSummary other = (CableSummary)obj;
                return this.distance == other.distance && this.cableRef.Equals(other.cableRef);
            }
            return false;
        }
        public override int GetHashCode()
        {
            return this.cableRef.GetHashCode();
        }
    }
    /// <summary>
    /// Per-connector belt state. displayedResType -1 means nothing is drawn at the connector, and
    /// displayedResPos is that item's belt offset.
    /// </summary>
    [System.Serializable]
    public struct DepotConveyorState {
        public int displayedResType;
        public float displayedResPos;
        public int curResCount;
        public int startingIndex;
        public Vector3Int myPos;
        public Vector3Int lookupPoint;
        public MachineInstanceRef<ConveyorInstance> currentConnection;
        public bool isOutgoing;
        
        /// <summary>
        /// Resets a connector to unconnected, empty and incoming, keeping only its given starting
        /// index.
        /// </summary>
        public void Init(int myStartingIndex)
        {
            this.curResCount = 0;
            this.currentConnection = MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE;
            this.isOutgoing = false;
            this.startingIndex = myStartingIndex;
            this.displayedResType = -1;
            this.displayedResPos = 0;
        }
    }
    /// <summary>
    /// Linear search over connectors by lookup point. Returns -1 when no connector faces the given
    /// position.
    /// </summary>
    public int GetConveyorConnectorAdjacentTo(Vector3Int adjacentPos)
    {
        for(int i=0; i<conveyorStates.Length; i++)
        {
            if(conveyorStates[i].lookupPoint.Equals(adjacentPos))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the depot's own item plus everything it holds: all inventory stacks, queued arrived
    /// batches, the batch being unpacked and the batch being packed.
    /// </summary>
    public List<ResourceStack> GetAllResourcesOnDeconstruct()
    {
        List<ResourceStack> returnList = new List<ResourceStack>();
        returnList.Add(ResourceStack.CreateSimpleStack(commonInfo.resId, 1));
        for(int i=0; i<numInventories; i++)
        {
            returnList.AddRange(commonInfo.inventories[i].myStacks);
        }
        if(queuedBatches.Count > 0)
        {
            foreach(int batchIndex in queuedBatches)
            {
                ref TransitBatchInstance batch = ref myBatches[batchIndex];
                batch.UnloadBatch(ref returnList);
            }
        }
        if(curBatchUnpackIndex >= 0)
        {
            ref TransitBatchInstance batch = ref myBatches[curBatchUnpackIndex];
            batch.UnloadBatch(ref returnList);
        }
        if(packingBatch.isActive)
        {
            // While a type is reserved, its amount exists both in the input slots (already added
            // above) and in the last load entry. Zeroing that entry and unlocking keeps it from
            // being counted twice.
            if(lockedSlotAmountsForPacking.Count > 0)
            {
                packingBatch.currentLoad[packingBatch.currentLoad.Length - 1].count = 0;
                lockedSlotAmountsForPacking.Clear();
            }
            packingBatch.UnloadBatch(ref returnList);
        }
        
        return returnList;
    }

    /// <summary>
    /// Static entry point that forwards to the instance method through the ref so the stored depot
    /// is used.
    /// </summary>
    public static bool ValidateAddResources(ref TransitDepotInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        return me.ValidateAddResources(resId, inventoryIndex, out slotNum, validationType);
    }
    /// <summary>
    /// Rejects negative resource ids. The output inventory (index 0) accepts resources only through
    /// InventoryTransfer. slotNum is always -1, so no slot is chosen here.
    /// </summary>
    private bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
        slotNum = -1;
        if (resId < 0)
        {
            return false;
        }
        if (validationType != AddResourceValidationType.InventoryTransfer && inventoryIndex == 0)
        {    // can't manually place things on the output inventory
            return false;
        }
        return true;
    }

    public static List<ResourceStack> TakeAll(ref TransitDepotInstance me)
    {
        return me.TakeAll();
    }
    /// <summary>
    /// Empties unlocked input slots whole and drains the output by type. Locked input slots stay
    /// put because their amounts already belong to the packing batch's load.
    /// </summary>
    public List<ResourceStack> TakeAll()
    {
        List<ResourceStack> returnList = new List<ResourceStack>();
        ref Inventory input = ref GetInputInventory();
        for(int i=0; i<input.myStacks.Length; i++)
        {
            if(!input.myStacks[i].isEmpty)
            {
                bool slotIsLocked = false;
                foreach(TransitDepotInstance.SlotNumAmount locked in lockedSlotAmountsForPacking)
                {
                    if(locked.slotNum == i)
                    {
                        slotIsLocked = true;
                        break;
                    }
                }
                if(!slotIsLocked)
                {
                    ResourceStack toAdd = input.RemoveResourcesFromSlot(i, SlotTransferMode.All);
                    returnList.Add(toAdd);
                }
            }
        }
        ref Inventory output = ref GetOutputInventory();
        var resourcesInInventory = output.GetAllResourceTypeIds();
        foreach(int resId in resourcesInInventory)
        {
            int resAmount = output.TryRemoveResources(resId, output.GetResourceCount(resId, false));
            // Keeps creating stacks until the removed amount is used up, in case one stack holds
            // less than the whole amount.
            while(resAmount > 0)
            {
                ResourceStack toAdd = ResourceStack.CreateSimpleStack(resId, resAmount);
                returnList.Add(toAdd);
                resAmount -= toAdd.count;
            }
        }
        return returnList;
    }
    
    /// <summary>
    /// Order matters. The terminal is fed first, and the spike flag is cleared before packing may
    /// set it again. Packing and unpacking then run on a power-scaled step, while batch movement
    /// uses the raw dt. For example, dt 0.1 at 0.5 satisfaction gives packing 0.05 but moves trains
    /// the full 0.1. Without a pair, only power usage is updated.
    /// </summary>
    public void SimUpdate(float dt)
    {
        if(AttachedToTerminal())
        {
            TrySendResourcesToTerminal();
        }
        spikeRequestMadeLastFrame = false;
        this.hasPair = this.pairedDepot.IsValid();
        powerInfo.UpdateSimplePowerUsage(this.hasPair);
        if(this.hasPair)
        {
            float efficiency = powerInfo.powerSatisfaction;
            if(AttachedToTerminal())
            {
                // Terminal-attached depots ignore power satisfaction and always run at full speed.
                efficiency = 1f;
            }

            float adjustedTimeStep = dt * efficiency;



            TryUpdatePacking(adjustedTimeStep);
            TryUpdateUnpacking(adjustedTimeStep);

            UpdateAllBatches(dt);
        }
    }

    /// <summary>
    /// Terminal input stacks are indexed in parallel with resourcesRequired, and each requirement's
    /// shortfall is sent from the output. For example, a requirement of 10 with 7 already present
    /// sends up to 3.
    /// </summary>
    public void TrySendResourcesToTerminal()
    {
        ref ProductionTerminalInstance productionMachine = ref GetAttachedTerminal().Get();
        ref Inventory myOutputInventory = ref GetOutputInventory();
        ref ResourceStack[] otherInventoryStacks = ref productionMachine.GetInputInventory().myStacks;
        for (int i = 0; i < productionMachine.resourcesRequired.Length; i++)
        {
            ProductionTerminalDefinition.ResourceRequirementData requirement = productionMachine.resourcesRequired[i];    // get required resource
            int numToTransfer = requirement.quantity - otherInventoryStacks[i].count;    // get amount we need to send
            if (numToTransfer > 0 && myOutputInventory.HasAnyOfResource(requirement.resType))
            {    // if there is anything to send and we have at least 1
                myOutputInventory.TakeAvailableRes(out ResourceStack availableResources, requirement.resType.uniqueId, numToTransfer);
                ProductionTerminalInstance.AddResources(ref productionMachine, availableResources.id, out int remainder, availableResources.count);
            }
        }
    }

    /// <summary>
    /// First the pair and role are set: the lower instance id becomes primary. For example, this id
    /// 12 paired with 30 is primary. When the cable list shrinks, batches on removed cables are
    /// parked on those cables as stalled. When it grows, the new cables are oriented and assigned
    /// depot roles, and matching stalled batches are pulled in. With a valid pair, every cable is
    /// then re-oriented and scanned again.
    /// </summary>
    public void HandleCableChanges(in List<CableSummary> newCables, in MachineInstanceRef<TransitDepotInstance> newPairedDepot)
    {
        
        this.pairedDepot = newPairedDepot;
        if(newPairedDepot.IsValid() && isPrimaryDepot != (this.commonInfo.instanceId < newPairedDepot.instanceId))
        {
            isPrimaryDepot = !isPrimaryDepot;
        }
        int oldCount = cables.Length;
        if (newCables.Count < oldCount)
        {    // remove cable end
            for (int i = 0; i < myBatches.Length; i++)
            {
                ref TransitBatchInstance batch = ref myBatches[i];
                // Only batches on cables past the new end are affected. Their cable is read from
                // the old cables array, which is why the replacement at the array assignment below
                // has to come after this loop.
                if (batch.isActive && batch.cableIndex >= newCables.Count)
                {
                    batch.currentCable = cables[batch.cableIndex].cableRef;
                    if(!batch.currentCable.Verify())
                    {
                        batch.Clear();
                        continue;
                    }
                    ref TransitCableInstance verifiedCable = ref batch.currentCable.Get();
                    // References to this depot are removed from the departing cable. When this
                    // depot was primary, the cable's secondary is promoted to primary.
                    if (verifiedCable.secondaryDepot.instanceId == this.commonInfo.instanceId)
                    {
                        verifiedCable.secondaryDepot = MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
                    }
                    if (verifiedCable.primaryDepot.instanceId == this.commonInfo.instanceId)
                    {
                        verifiedCable.primaryDepot = verifiedCable.secondaryDepot;
                        verifiedCable.secondaryDepot = MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
                    }
                    // The batch is appended to the cable's stalled list, and the slot is marked
                    // stalled with the index just appended.
                    verifiedCable.stalledBatches.Add(batch);
                    batch.SetAsStalled(batch.currentCable, ref verifiedCable, verifiedCable.stalledBatches.Count - 1);
                }
            }
        }
        this.cables = newCables.ToArray();
        if (newCables.Count > oldCount)
        {    // add on new cable end
            CableEndPoint endPoint;
            // With no earlier cables, the chain starts at this depot itself. Otherwise it
            // continues from the second endpoint of the previous last cable, so orientation
            // follows the chain outward.
            if (oldCount == 0)
            {    // initial placement
                endPoint = default(CableEndPoint);
                MachineInstanceRef<TransitDepotInstance> machineRef = this.CreateRef();
                endPoint.Set(in machineRef);
            }
            else
            {
                CableSummary oldCable = newCables[oldCount - 1];
                endPoint = oldCable.cableRef.Get().endPoints[1];
            }
            for (int i = oldCount; i < newCables.Count; i++)
            {    // new ends need to be verified for proper direction and populated with batches from depot
                CableSummary cable = newCables[i];
                ref TransitCableInstance cableRef = ref cable.cableRef.Get();
                // Only the primary depot orients cables, so the two depots never fight over
                // direction.
                if ( isPrimaryDepot )
                {
                    cableRef.EnsureDirection(ref endPoint);
                    
                }
                cableRef.primaryDepot = isPrimaryDepot ? this.CreateRef() : this.pairedDepot;
                cableRef.secondaryDepot = isPrimaryDepot ? this.pairedDepot : this.CreateRef();
                for (int j = 0; j < cableRef.stalledBatches.Count; j++)
                {
                    // Reclaims stalled batches whose isMovingUpstream equals this depot's role,
                    // the same value CreateNewPackingBatch stamps on batches it packs.
                    // RemoveAt(j--) keeps the loop on the element that shifted into place.
                    if (cableRef.stalledBatches[j].isMovingUpstream == isPrimaryDepot)
                    {
                        int batchIndex = GetNextBatchIndex();
                        ref TransitBatchInstance batchRef = ref myBatches[batchIndex];
                        batchRef = cableRef.stalledBatches[j];
                        cableRef.stalledBatches.RemoveAt(j--);
                        batchRef.TransferBackToDepot(this.CreateRef(), batchIndex, i);
                    }
                }
            }
        }
        // After any change, a valid pair triggers a full pass over every cable, not just the new
        // ones. This re-orients the cables from this depot and reclaims stalled batches again.
        if(newPairedDepot.IsValid())
        {
            CableEndPoint endPoint = default(CableEndPoint);
            MachineInstanceRef<TransitDepotInstance> machineRef = this.CreateRef();
            endPoint.Set(in machineRef);
            for(int i=0; i<cables.Length; i++)
            {   
                ref TransitCableInstance cableRef = ref cables[i].cableRef.Get();
                if ( isPrimaryDepot )
                {
                    cableRef.EnsureDirection(ref endPoint);
                }
                for(int j=0; j<cableRef.stalledBatches.Count; j++)
                {
                    if (cableRef.stalledBatches[j].isMovingUpstream == isPrimaryDepot)
                    {
                        int batchIndex = GetNextBatchIndex();
                        ref TransitBatchInstance batchRef = ref myBatches[batchIndex];

                        batchRef = cableRef.stalledBatches[j];
                        cableRef.stalledBatches.RemoveAt(j--);
                        batchRef.TransferBackToDepot(this.CreateRef(), batchIndex, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// In these fields, closestIncomingBatchIndex -1 means no ETA target is cached. playerSetName
    /// is copied along with the rest of the state.
    /// </summary>
    public float transitionTime;

    public bool lastActionWasPack;

    public bool hasPair;
    public int closestIncomingBatchIndex;

    public string playerSetName;

    public static bool AddResources(ref TransitDepotInstance me, int resId, out int remainder, int count = 1)
    {
        return me.AddResources(resId, out remainder, count);
    }
    /// <summary>
    /// A negative id is rejected with the whole count as remainder. Anything else goes into the
    /// input inventory, and its success result is passed back.
    /// </summary>
    private bool AddResources(int resId, out int remainder, int count)
    {
        if (resId < 0)
        {
            remainder = count;
            return false;
        }
        if (!GetInputInventory().AddResources(resId, out remainder, count, true, true))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// prevNumPacked and prevNumUnpacked hold the last fractional progress value, so each tick adds
    /// only the delta to the total counters.
    /// </summary>
    public float prevNumUnpacked;
    public float prevNumPacked;
    public float transitionTimeLeft;
    /// <summary>
    /// Running animation clocks for the two lifts, measured against the cumulative stage end times
    /// in UpdateLeftLiftState and UpdateRightLiftState.
    /// </summary>
    public float animStateLeft;
    public float animStateRight;

    /// <summary>
    /// Subtracts dt from the timer. On expiry, dt becomes the leftover time, the timer is clamped
    /// to 0, and the method returns true. For example, timer 0.3 with dt 0.5 gives timer 0, dt 0.2
    /// and true. When not expired, dt is left unchanged, so later countdowns in the same tick still
    /// see the full step.
    /// </summary>
    private static bool CountDownTime(ref float countdownTimer, ref float dt)
    {
        countdownTimer -= dt;
        if(countdownTimer > 0)
        {
            return false;
        }
        else
        {
            dt = -countdownTimer;
            countdownTimer = 0f;
            return true;
        }
    }
    /// <summary>
    /// Accepts one unit into the input inventory and records it as the connector's displayed item.
    /// Returning false leaves the item on the belt.
    /// </summary>
    public bool HandleIntakeBelt(int resId, float offsetPos, int index)
    {
        if(resId < 0)
        {    // just free them and quit
            return false;
        }

        if (!GetInputInventory().AddResources(resId, 1, true))
        {
            return false;
        }
        conveyorStates[index].displayedResType = resId;
        conveyorStates[index].displayedResPos = offsetPos;
        return true;
    }
    /// <summary>
    /// Pushes output items onto the belt from maxPos backward, spaced 0.42 apart, and then shows
    /// the next item at the connector if it would overlap the belt by less than half a spacing.
    /// </summary>
    public void HandleOutputBelt(float maxPos, int index, ref ConveyorInstance belt)
    {    // we give resources as far as we can
        ref Inventory output = ref GetOutputInventory();
        const float minBeltDist = 0.42f;
        
        while (maxPos > 0f && !output.isEmpty)
        {
            int resSlot = output.GetFirstNonEmptySlot();
            if(resSlot < 0)
            {
                Debug.LogError("Couldn't find non-empty slot in output inventory!");
                return;
            }
            ResourceStack res = output.myStacks[resSlot];
            ResTransportData data = new()
            {
                beltPos = maxPos,
                resType = res.id
            };
            belt.AddResAt(data, 0);
            output.RemoveResourcesFromSlot(resSlot, 1);
            maxPos -= minBeltDist;
        }
        
        // Worked example: maxPos 0.3 places one item at 0.3, leaving -0.12. That is above -0.21,
        // so the next output item is displayed at -0.12. Starting at 1.0 instead places items at
        // 1.0, 0.58 and 0.16, leaving -0.26, so the display is cleared.
        const float MIN_DIST = -minBeltDist / 2f;
        if (maxPos > MIN_DIST && !output.isEmpty)
        {
            int resSlot = output.GetFirstNonEmptySlot();
            if(resSlot < 0)
            {
                Debug.LogError("Couldn't find non-empty slot in output inventory!");
                return;
            }
            conveyorStates[index].displayedResType = output.myStacks[resSlot].id;
            conveyorStates[index].displayedResPos = maxPos;
        }
        else
        {
            conveyorStates[index].displayedResType = -1;
        }
        
    }
    /// <summary>
    /// Visits batches starting just after the rearmost one and wraps around, which goes front to
    /// back along the ring. Each batch measures its gap to the one just visited, and the first
    /// measures to a stop point DISTANCE_INTO_STATION past the end of cable 0. Batches far from the
    /// one ahead move at full speed; closer ones decelerate. Crossing a cable end moves a batch to
    /// the next lower index, and reaching the stop point queues it for unpacking.
    /// </summary>
    private void UpdateAllBatches(float dt)
    {
        int firstIndex = GetFirstBatchIndex();
        if(firstIndex < 0)
        {
            return;
        }
        const float SPEED_INCREASE_DISTANCE = SLOW_DOWN_BATCH_DISTANCE - MIN_BATCH_DISTANCE;

        // once the batches get closer to the front of the line than DISTANCE_INTO_STATION, they will need to slow their speed below 5
        float ACCELERATION = batchMovementSpeed * batchMovementSpeed * 0.5f / SPEED_INCREASE_DISTANCE;

        // predetermined constants so we don't have to recalculate for all batches
        float baseMovementAmount = dt * batchMovementSpeed;

        int previousCableIndex = -1;
        float oldDistance = DISTANCE_INTO_STATION;
        float distanceFromNextStation = oldDistance;
        // While the right lift waits at the top, the stop point for the front batch moves further
        // in, to 5.1.
        if(this.liftStateRight == LiftState.WaitingTop)
        {
            oldDistance = 5.1f;
            distanceFromNextStation = oldDistance;
        }
        for(int i=0; i<myBatches.Length; i++)
        {
            ref TransitBatchInstance batch = ref myBatches[(i + firstIndex + 1) % myBatches.Length];
            if (!batch.isActive || !batch.isVisible)
            {
                // An inactive or hidden slot breaks the chain, so the next batch measures against
                // the station stop point again.
                previousCableIndex = -1;
                distanceFromNextStation = oldDistance;
                continue;
            }
            float adjustedMovement = baseMovementAmount;

            // handling velocity differently for acceleration near the station
            if (batch.curSpeed < this.batchMovementSpeed)
            {
                float startingSpeed = batch.curSpeed;
                float endingSpeed = startingSpeed + dt * ACCELERATION;
                if(endingSpeed > batchMovementSpeed)
                {
                    endingSpeed = this.batchMovementSpeed;
                }
                batch.curSpeed = endingSpeed;
                // Trapezoid rule: the distance covered while speeding up is dt times the average
                // of the start and end speeds.
                adjustedMovement = 0.5f * dt * (startingSpeed + endingSpeed);
            }

            // first we handle the high-speed sections of the depot
            float distanceToNextBatch = distanceFromNextStation - batch.curDistance;
            if (previousCableIndex >= -1 && previousCableIndex <= batch.cableIndex)
            {    // there is a batch further along the rail and they are in our vicinity

                // Adds the lengths of the cables between this batch and the one ahead. For
                // example, with this batch on cable 2 and the one ahead on cable 1, the gap is
                // (cable 2 length − own distance) + the other's distance. The loop stops early
                // once the gap is already beyond the slow-down range.
                for (int j= batch.cableIndex; j > previousCableIndex && distanceToNextBatch <= SLOW_DOWN_BATCH_DISTANCE + adjustedMovement; j--)
                {    
                    distanceToNextBatch += cables[j].distance;
                }
            }
            else
            {
                distanceToNextBatch = -1f;
            }
            if(distanceToNextBatch < 0 || distanceToNextBatch > SLOW_DOWN_BATCH_DISTANCE + adjustedMovement)
            {
                batch.curDistance += adjustedMovement;
            }
            else
            {
                // actualMaxDist is how far the batch has intruded into the slow-down band. A
                // negative value means it is still outside, so the batch is advanced up to the
                // band edge and the time spent doing so is subtracted.
                float actualMaxDist = SLOW_DOWN_BATCH_DISTANCE - distanceToNextBatch;
                float adjustedDt = dt;
                float speed = batchMovementSpeed;
                if (actualMaxDist < 0)
                {
                    batch.curDistance -= actualMaxDist;
                    adjustedDt += actualMaxDist / batchMovementSpeed;
                    actualMaxDist = 0f;
                }
                else
                {    // idk what this math does but it does it and this code is transcribed and refactored a bit from an older system
                    adjustedDt = WELVEREL_Utils.Min(speed / ACCELERATION, 
                        dt + (speed - UnityEngine.Mathf.Sqrt(speed * speed - 2 * actualMaxDist * ACCELERATION)) / ACCELERATION
                    );
                }
                // Constant-deceleration kinematics: distance = speed·t − ½·a·t². adjustedDt is
                // capped at speed/ACCELERATION, the time needed to stop from full speed.
                float actualDistanceMoved = -0.5f * ACCELERATION * adjustedDt * adjustedDt + speed * adjustedDt;
                if (actualDistanceMoved - actualMaxDist < adjustedMovement)
                {    // we are slowing down but not full stop
                    // note that the max distance method can't be accurate when the system is maxed, stalling the batches which is why we do distance comparison instead of time comparison
                    batch.curSpeed = batchMovementSpeed - ACCELERATION * adjustedDt;
                    batch.curDistance += actualDistanceMoved - actualMaxDist;
                }
                else
                {    // we move as far as we would without consideration for the next batch (this should always place us between previousBatch and us+slowDownDistance)
                    batch.curDistance += adjustedMovement;
                }
            }
            while (batch.curDistance > cables[batch.cableIndex].distance)
            {    // move on to next cable and transfer any excess distance
                // The front cable has no next cable, so the batch is held there until it reaches
                // the station stop point, with 0.01 of tolerance.
                if (batch.cableIndex == 0)
                {    
                    if (batch.curDistance >= cables[0].distance + DISTANCE_INTO_STATION - 0.01f)
                    {    // hit the bottom of the lift

                        batch.cableIndex--;

                        // get the remaining time
                        float adjustedDt = dt - batch.curDistance / batchMovementSpeed;
                        batch.cableIndex = 0;
                        // The batch is pinned exactly to the stop point and becomes a station
                        // batch. sourceDepot was set to this depot at hand-off, so targetDepot now
                        // also names this depot.
                        batch.curDistance = cables[0].distance + DISTANCE_INTO_STATION;
                    
                        batch.currentStationType = MachineTypeEnum.TransitDepot;
                        batch.targetDepot = batch.sourceDepot;
                        this.HandleIncomingBatchToUnpack(ref batch, adjustedDt);
                        // An arrival while the right lift waits at the top starts it lowering and
                        // restores the normal stop point for the batches that follow.
                        if(liftStateRight == LiftState.WaitingTop)
                        {
                            liftStateRight = LiftState.Lowering;
                            animStateRight = 1.1833333f;
                            oldDistance = DISTANCE_INTO_STATION;
                        }
                    }
                    break;
                }
                batch.curDistance -= cables[batch.cableIndex].distance;
                batch.cableIndex--;
            }
            // The next batch in the walk measures its gap against this one's position.
            previousCableIndex = batch.cableIndex;
            distanceFromNextStation = batch.curDistance;
        }
    }
    /// <summary>
    /// Arrival only queues the slot index and hides the batch. Unpacking later dequeues in arrival
    /// order.
    /// </summary>
    private void HandleIncomingBatchToUnpack(ref TransitBatchInstance incomingBatch, float dt)
    {
        queuedBatches.Enqueue(incomingBatch.index);
        incomingBatch.isVisible = false;
    }

    /// <summary>
    /// Returns 0 when unpaired or when a batch has already arrived; in the second case the front
    /// queued index is cached. Otherwise it picks the moving batch nearest the station (lowest
    /// cableIndex, and on a tie the larger curDistance) and divides its remaining track by speed.
    /// For example, cables of 20 and 30 with a batch 10 along cable 1 leave 40, which at speed 5
    /// gives 8. The cached target is cleared when unpacking starts.
    /// </summary>
    public float GetIncomingBatchETA()
    {
        float eta = 0f;
        if(this.hasPair)
        {
            if(queuedBatches.Count > 0)
            {
                if(closestIncomingBatchIndex < 0)
                {
                    closestIncomingBatchIndex = queuedBatches.Peek();
                }
                return eta;
            }
            if(closestIncomingBatchIndex < 0)
            {
                int lowestCableIndex = int.MaxValue;
                for(int i=0; i<myBatches.Length; i++)
                {
                    ref TransitBatchInstance batch = ref myBatches[i];
                    if(!batch.isActive || batch.currentStationType != MachineTypeEnum.NONE)
                    {
                        continue;
                    }
                    if(batch.cableIndex < lowestCableIndex)
                    {
                        lowestCableIndex = batch.cableIndex;
                        closestIncomingBatchIndex = batch.index;
                    }
                    else if(batch.cableIndex == lowestCableIndex)
                    {
                        ref TransitBatchInstance other = ref myBatches[closestIncomingBatchIndex];
                        if(batch.curDistance > other.curDistance)
                        {
                            lowestCableIndex = batch.cableIndex;
                            closestIncomingBatchIndex = batch.index;
                        }
                    }
                }
            }
            if(closestIncomingBatchIndex >= 0)
            {
                ref TransitBatchInstance batch = ref myBatches[closestIncomingBatchIndex];
                float distanceToStation = 0f;
                for(int i=0; i<=batch.cableIndex; i++)
                {
                    distanceToStation += cables[i].distance;
                }
                distanceToStation -= batch.curDistance;
                eta = distanceToStation / this.batchMovementSpeed;
            }
        }
        return eta;
    }
    public bool spikeRequestMadeLastFrame;
    /// <summary>
    /// One state set serves both lifts. The left lift follows the packing path and the right lift
    /// the unpacking path, and each update method handles only its own subset.
    /// </summary>
    public enum LiftState {
        RemovingCartsTop,
        WaitingTop,
        Lowering,
        AddingCartsBottom,
        RemovingCartsBottom,
        WaitingBottomWithCarts,
        WaitingBottomWithoutCarts,
        Raising
    }
    public LiftState liftStateLeft;
    public LiftState liftStateRight;
    
    /// <summary>
    /// Timed stages add dt to animStateLeft, which runs as one clock across stages. Each animTime
    /// is the clock value at which its stage ends: Lowering at 2, AddingCartsBottom at 4.8333335,
    /// Raising at 7.4666667. The clock is zeroed only at RemovingCartsTop. Waiting states return
    /// untouched. TryUpdatePacking makes the moves into AddingCartsBottom and Raising and the move
    /// out of RemovingCartsTop.
    /// </summary>
    private LiftState UpdateLeftLiftState(ref float dt)
    {
        LiftState newState = LiftState.WaitingTop;
        float animTime = 0f;
        bool checkSubsequentStates = true;
        bool animStartsAtZero = false;
        switch (liftStateLeft)
        {
            case LiftState.WaitingTop:
            {
                liftStateLeft = LiftState.Lowering;
                UpdateLeftLiftState(ref dt);
                return liftStateLeft;
            }
            case LiftState.Lowering:
            {
                newState = LiftState.WaitingBottomWithoutCarts;
                animTime = 2f;
                checkSubsequentStates = false;
                break;
            }
            case LiftState.WaitingBottomWithoutCarts:
            {
                return liftStateLeft;
            }
            case LiftState.AddingCartsBottom:
            {
                newState = LiftState.WaitingBottomWithCarts;
                animTime = 4.8333335f;
                checkSubsequentStates = false;
                break;
            }
            case LiftState.WaitingBottomWithCarts:
            {
                return liftStateLeft;
            }
            case LiftState.Raising:
            {
                // With a pending spike request, a terminal-attached depot holds the lift in
                // Raising.
                if(powerInfo.spikeRequest > 0f && AttachedToTerminal())
                {
                    return liftStateLeft;
                }
                newState = LiftState.RemovingCartsTop;
                animTime = 7.4666667f;
                break;
            }
            case LiftState.RemovingCartsTop:
            {
                // The batch becomes visible and active as it reaches the top. TryUpdatePacking
                // then launches it and moves the lift on.
                animStateLeft = 0f;
                this.packingBatch.isVisible = true;
                this.packingBatch.isActive = true;
                return liftStateLeft;
            }
        }
        animStateLeft += dt;
        if (animStateLeft >= animTime)
        {    // we are past this stage
            animStateLeft = animTime;
            dt = animStateLeft - animTime;
            if(animStartsAtZero)
            {
                animStateLeft = 0f;
            }
            liftStateLeft = newState;
            if (checkSubsequentStates)
            {    // sometimes we don't need to check this because the new one has already advanced some or all the way
                UpdateLeftLiftState(ref dt);
            }
        }
        return liftStateLeft;
    }
    /// <summary>
    /// A negative index selects the batch being packed; any other index addresses myBatches
    /// directly.
    /// </summary>
    public static ref TransitBatchInstance GetBatchInfo(ref TransitDepotInstance me, int index)
    {
        if (index < 0)
        {
            return ref me.packingBatch;
        }
        else
        {
            return ref me.myBatches[index];
        }
    }
    /// <summary>
    /// Stages share the animStateRight clock: Lowering ends at 3.5166667, RemovingCartsBottom at
    /// 4.95 (and chains straight into Raising), and Raising at 7.4333334, which resets the clock to
    /// 0. Part-way through a stage, dt is set to 0 so TryUpdateUnpacking stops. At a stage end, dt
    /// becomes the time past the end point.
    /// </summary>
    private LiftState UpdateRightLiftState(ref float dt)
    {
        LiftState newState = LiftState.WaitingTop;
        float animTime = 0f;
        bool checkSubsequentStates = true;
        bool animStartsAtZero = false;
        switch (liftStateRight)
        {
            case LiftState.WaitingTop:
            {
                return liftStateRight;
            }
            case LiftState.Lowering:
            {
                newState = LiftState.WaitingBottomWithCarts;
                animTime = 3.5166667f;
                checkSubsequentStates = false;
                break;
            }
            case LiftState.WaitingBottomWithCarts:
            {
                return liftStateRight;
            }
            case LiftState.RemovingCartsBottom:
            {
                newState = LiftState.Raising;
                animTime = 4.95f;
                break;
            }
            case LiftState.Raising:
            {
                newState = LiftState.WaitingTop;
                animTime = 7.4333334f;
                checkSubsequentStates = false;
                animStartsAtZero = true;
                break;
            }
        }
        animStateRight += dt;
        if (animStateRight >= animTime)
        {    // we are past this stage
            dt = animStateRight - animTime;
            if (animStartsAtZero)
            {
                animStateRight = 0f;
            }
            liftStateRight = newState;
            if (checkSubsequentStates)
            {    // sometimes we don't need to check this because the new one has already advanced some or all the way
                UpdateRightLiftState(ref dt);
            }
        }
        else
        {    // we are in the middle of this stage so we save the dt for later use
            dt = 0f;
        }
        return liftStateRight;
    }

    /// <summary>
    /// Unpacking progress: per-type duration and time left, durations still queued for the
    /// remaining types, and fractional counters for display.
    /// </summary>
    public int curNumUnpacked;
    public float unpackingDurationForCurType;
    public float unpackingTimeLeftForCurType;
    public Queue<float> queuedUnpackingTypeDurations;
    public float totalUnpackingDuration;
    public float totalNumUnpacked;

    public float packingDurationForCurType;
    public float packingTimeLeftForCurType;
    /// <summary>
    /// packedTypes stops one batch from reserving the same resource type twice.
    /// lockedSlotAmountsForPacking records which input slots, and how much of each, belong to the
    /// current type.
    /// </summary>
    public HashSet<int> packedTypes;
    public List<SlotNumAmount> lockedSlotAmountsForPacking;

    /// <summary>
    /// Duration T(n) = initialPackingTime × log base packingTimeExponent of (1 + n(exponent − 1)) ×
    /// the operating speed multiplier. For example, initial 2, exponent 2, multiplier 1 and n 7
    /// gives 2 × log2(8) = 6. A count of 0 gives 0.
    /// </summary>
    public float GetPackingDuration(int numToPack)
    {
        return initialPackingTime * Mathf.Log(1 + numToPack * (packingTimeExponent - 1), packingTimeExponent) * GameState.instance.railRunOperatingSpeedMultiplier;
    }
    /// <summary>
    /// Inverse of GetPackingDuration when the multiplier is 1: (exponent^(t/initial) − 1)/(exponent
    /// − 1). For example, t 6 with initial 2 and exponent 2 gives (2³ − 1)/1 = 7.
    /// </summary>
    public float GetNumPackedForCurType(float timeElapsed)
    {
        return (Mathf.Pow(packingTimeExponent, timeElapsed / initialPackingTime) - 1) / (packingTimeExponent - 1);
    }
    /// <summary>
    /// A speed value that grows linearly with the count reached at the given elapsed time. The
    /// public getters feed it the elapsed time of the current type.
    /// </summary>
    private float GetPackingSpeedForType(float timeElapsed)
    {
        return Mathf.Log(packingTimeExponent) * GetNumPackedForCurType(timeElapsed) / initialPackingTime + 1 / (packingTimeExponent - 1);
    }
    public float GetUnpackingSpeed()
    {
        return GetPackingSpeedForType(unpackingDurationForCurType - unpackingTimeLeftForCurType);
    }
    public float GetPackingSpeed()
    {
        return GetPackingSpeedForType(packingDurationForCurType - packingTimeLeftForCurType);
    }


    /// <summary>
    /// The right lift advances first, and a mid-animation stage consumes the step. With no batch in
    /// progress, the shared transition timer must expire before the lift lowers for a queued batch
    /// or unpacking starts at the bottom. Each type's timer is then counted down; when the last one
    /// expires the whole load is transferred and the lift starts removing carts. If the output
    /// cannot take it, the timer stays expired and the transfer is retried every tick.
    /// </summary>
    private void TryUpdateUnpacking(float dt)
    {
        this.UpdateRightLiftState(ref dt);
        if (dt <= 0)
        {
            return;
        }
        if (curBatchUnpackIndex < 0)
        {
            if(CountDownTime(ref this.transitionTimeLeft, ref dt))
            {
                if(this.liftStateRight == LiftState.WaitingTop)
                {
                    if (queuedBatches.Count > 0)
                    {
                        this.liftStateRight = LiftState.Lowering;
                        UpdateRightLiftState(ref dt);
                    }
                    
                }
                else if(this.liftStateRight == LiftState.WaitingBottomWithCarts)
                {
                    if (this.queuedBatches.Count > 0)
                    {    // we have a batch to unpack
                        StartUnpacking();
                    }
                    else
                    {
                        Debug.LogError("Aborting unpacking operation");
                        // Carts are down with nothing queued, so the lift is sent up empty and the
                        // leftover time is processed again.
                        this.liftStateRight = LiftState.RemovingCartsBottom;
                        TryUpdateUnpacking(dt);
                        return;
                    }
                }
            }
            if (curBatchUnpackIndex < 0)
            {
                return;
            }
        }
        
        if(liftStateRight != LiftState.WaitingBottomWithCarts)
        {
            return;
        }
        CountDownTime(ref totalUnpackingDuration, ref dt);
        if (CountDownTime(ref unpackingTimeLeftForCurType, ref dt))
        {
            // Types are only timed one after another. Their resources stay in the batch until the
            // last type's timer ends and OnFinishUnpackingType moves the whole load.
            if(queuedUnpackingTypeDurations.Count > 0)
            {
                this.curNumUnpacked = 0;
                this.prevNumUnpacked = 0f;
                unpackingDurationForCurType = queuedUnpackingTypeDurations.Dequeue();
                unpackingTimeLeftForCurType = unpackingDurationForCurType;
            }
            else
            {
                if(this.OnFinishUnpackingType())
                {
                    this.curNumUnpacked = 0;
                    this.prevNumUnpacked = 0f;
                    this.liftStateRight = LiftState.RemovingCartsBottom;
                    this.totalNumUnpacked = 0f;
                    TryUpdateUnpacking(dt);
                }
            }
        }
        else
        {
            // Display progress: the floored count for the current type, plus the fractional delta
            // accumulated into the batch total.
            float numPacked = GetNumPackedForCurType(unpackingDurationForCurType - unpackingTimeLeftForCurType);
            this.curNumUnpacked = Mathf.FloorToInt(numPacked);
            float deltaNumPacked = numPacked - this.prevNumUnpacked;
            totalNumUnpacked += deltaNumPacked;
            this.prevNumUnpacked = numPacked;
        }
    }
    /// <summary>
    /// Takes the oldest queued arrival. An out-of-range index is logged and the next one is tried,
    /// and an empty load is cleared and dropped. Each load entry enqueues its own duration and adds
    /// to the total, so a load of 10 of one type and 4 of another queues two durations. The first
    /// duration is dequeued at once.
    /// </summary>
    private void StartUnpacking()
    {
        if(this.queuedBatches.Count == 0)
        {
            return;
        }
        this.curBatchUnpackIndex = this.queuedBatches.Dequeue();
        if(curBatchUnpackIndex < 0 || curBatchUnpackIndex >= myBatches.Length)
        {
            Debug.LogError($"Trying to unpack index {curBatchUnpackIndex}/{myBatches.Length} for unpackingIndex {curBatchUnpackIndex} from queue for depot#{commonInfo.CreateGenericRef()}!");
            this.curBatchUnpackIndex = -1;
            if(queuedBatches.Count > 0)
            {
                StartUnpacking();
            }
            return;
        }
        ref TransitBatchInstance batch = ref myBatches[curBatchUnpackIndex];
        if(batch.currentLoad == null || batch.currentLoad.Length == 0)
        {
            Debug.LogError($"Trying to unpack index {curBatchUnpackIndex} of batch #{batch.index} for depot#{commonInfo.instanceId} with empty load!");
            batch.Clear();
            this.curBatchUnpackIndex = -1;
            return;
        }
        this.closestIncomingBatchIndex = -1;

        this.lastActionWasPack = false;
        this.totalUnpackingDuration = 0;
        foreach(TransitBatchInstance.BatchInventoryData type in batch.currentLoad)
        {
            float dur = GetPackingDuration(type.count);
            totalUnpackingDuration += dur;
            queuedUnpackingTypeDurations.Enqueue(dur);
        }
        unpackingDurationForCurType = queuedUnpackingTypeDurations.Dequeue();
        unpackingTimeLeftForCurType = unpackingDurationForCurType;
    }
    /// <summary>
    /// Returns false and keeps the batch when the output cannot take everything. On success, the
    /// slot is freed and the shared transition delay starts.
    /// </summary>
    private bool OnFinishUnpackingType()
    {
        ref TransitBatchInstance batch = ref myBatches[curBatchUnpackIndex];
        if(!TransferUnpackedInventory())
        {
            return false;
        }

        batch.Clear();
        this.curBatchUnpackIndex = -1;
        
        transitionTimeLeft = batchTransitionTime;
        return true;
    }
    // given that we cannot add all the resources, return false, otherwise true
    private bool TransferUnpackedInventory()
    {
        // Each entry's count is replaced by what did not fit, so a retry adds only the rest. The
        // loop stops at the first type that overflows.
        ref TransitBatchInstance.BatchInventoryData[] toTrans = ref myBatches[curBatchUnpackIndex].currentLoad;
        int remain = 0;
        for(int i=0; i< toTrans.Length; i++)
        {
            this.GetOutputInventory().AddResources(toTrans[i].typeId, out remain, toTrans[i].count, true, true);
            toTrans[i].count = remain;
            if(remain > 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Indices into myBatches of arrived batches awaiting unpacking, served first in first out.
    /// curBatchUnpackIndex is -1 when no batch is being unpacked.
    /// </summary>
    public Queue<int> queuedBatches;
    public int curBatchUnpackIndex;

    
    /// <summary>
    /// The left lift advances first. With no batch active, the shared transition timer must expire
    /// before carts are added (only while input has resources) or packing starts. While waiting at
    /// the bottom with carts, each reserved type's timer runs out in turn. When no further type can
    /// be reserved, the lift raises and a power spike is requested. At the top, the batch is
    /// launched once the paired depot has room.
    /// </summary>
    private void TryUpdatePacking(float dt)
    {
        this.UpdateLeftLiftState(ref dt);
        if (dt <= 0)
        {
            return;
        }
        if(!this.packingBatch.isActive)
        {
            if(CountDownTime(ref this.transitionTimeLeft, ref dt))
            {
                if(this.liftStateLeft == LiftState.WaitingBottomWithoutCarts)
                {
                    if (this.GetInputInventory().GetTotalResourceCount() > 0)
                    {
                        this.liftStateLeft = LiftState.AddingCartsBottom;
                        UpdateLeftLiftState(ref dt);
                    }
                    
                }
                else if(this.liftStateLeft == LiftState.WaitingBottomWithCarts)
                {
                    this.StartPacking();
                }
            }
            if(!this.packingBatch.isActive)
            {
                return;
            }
        }
        
        if(this.liftStateLeft == LiftState.RemovingCartsTop)
        {
            // An unattached depot waits at the top until its power spike request has been served.
            if(this.powerInfo.spikeRequest > 0f && !this.AttachedToTerminal())
            {
                return;
            }
            ref TransitDepotInstance otherDepot = ref this.pairedDepot.Get();
            int batchIndex = otherDepot.GetFirstBatchIndex();
            // 100 stands for "no batch near the start". Only a moving batch on the paired depot's
            // last cable limits the launch, and a gap under 7 holds the batch at the top.
            float trainDist = 100;
            if(batchIndex >= 0)
            {
                ref TransitBatchInstance batchAtEnd = ref otherDepot.myBatches[batchIndex];
                if(batchAtEnd.currentStationType == MachineTypeEnum.NONE && batchAtEnd.cableIndex == otherDepot.cables.Length - 1)
                {
                    trainDist = batchAtEnd.curDistance;
                }
            }
            if(trainDist >= 7)
            {   
                UpdateAllBatches(0f);
                float maxSpeed = batchMovementSpeed;
                // Near the rearmost batch of the paired depot, the launch speed is capped instead
                // of running at full batchMovementSpeed.
                if(trainDist < SLOW_DOWN_BATCH_DISTANCE)
                {
                    maxSpeed = (trainDist - MIN_BATCH_DISTANCE) / (SLOW_DOWN_BATCH_DISTANCE - MIN_BATCH_DISTANCE);
                }
                float minSpeed = packingBatch.curSpeed;
                if(minSpeed < maxSpeed)
                {
                    const float SPEED_INCREASE_DISTANCE = SLOW_DOWN_BATCH_DISTANCE - MIN_BATCH_DISTANCE;
                    // once the batches get closer to the front of the line than DISTANCE_INTO_STATION, they will need to slow their speed below 5
                    float acceleration = batchMovementSpeed * batchMovementSpeed * 0.5f / SPEED_INCREASE_DISTANCE;
                    minSpeed = WELVEREL_Utils.Min(maxSpeed, packingBatch.curSpeed + dt * acceleration);
                }
                // Moves by the average of the old and new speeds. The batch starts at
                // -DISTANCE_INTO_STATION, and once past 0 it leaves: ownership passes to the
                // paired depot and the lift lowers again.
                this.packingBatch.curDistance += (dt / 2) * (packingBatch.curSpeed + minSpeed);
                this.packingBatch.curSpeed = minSpeed;
                if(this.packingBatch.curDistance > 0)
                {
                    this.totalNumPacked = 0f;
                    this.OnFinishPacking();
                    this.liftStateLeft = LiftState.Lowering;
                }
            }
        }
        else if(this.liftStateLeft == LiftState.WaitingBottomWithCarts)
        {
            // The total timer is for display only. Leftover time from an expired type timer
            // carries into the next reservation through the recursive call.
            CountDownTime(ref this.totalPackingDuration, ref dt);
            if(CountDownTime(ref this.packingTimeLeftForCurType, ref dt))
            {    // this type was packed completely
                if(this.CompletePackingType())
                {    // we are done packing
                    this.TryUpdatePacking(dt);
                    return;
                }
                else
                {
                    // No further type could be reserved, either because the batch reached
                    // maxCapacity or no unpacked type remains in the input. The last type's count
                    // is shown and the lift starts raising.
                    this.curNumPacked = this.packingBatch.currentLoad[this.packingBatch.currentLoad.Length - 1].count;
                    this.liftStateLeft = LiftState.Raising;
                    if(!this.AttachedToTerminal())
                    {
                        // Only unattached depots pay the packing energy cost, scaled by the global
                        // spike usage multiplier. The flag is set either way and cleared at the
                        // start of the next SimUpdate.
                        this.powerInfo.InitiateSpikeRequest(MACHINE_INSTANCE_HELPER_EXTENSIONS.CreateGenericRef<TransitDepotInstance>(this), this._myDef.runtimeSettings.packingEnergyCost * GameState.instance.railRunSpikeUsageMultiplier);
                    }
                    this.spikeRequestMadeLastFrame = true;
                    this.TryUpdatePacking(dt);
                    return;
                }
            }
            else
            {
                float numPacked = this.GetNumPackedForCurType(this.packingDurationForCurType - this.packingTimeLeftForCurType);
                this.curNumPacked = Mathf.FloorToInt(numPacked);
                float deltaNumPacked = numPacked - this.prevNumPacked;
                this.totalNumPacked += deltaNumPacked;
                this.prevNumPacked = numPacked;
            }
        }
    }
    /// <summary>
    /// Blocked while an unattached depot still has a spike pending, or while the input is empty. It
    /// resets the per-batch type set, creates the batch, and consolidates the input before
    /// reserving, because ReserveSlotsForPacking stops at the first empty slot.
    /// </summary>
    private void StartPacking()
    {
        if(this.powerInfo.spikeRequest > 0f && !this.AttachedToTerminal())
        {
            return;
        }
        ref Inventory input = ref this.GetInputInventory();
        if(input.GetTotalResourceCount() == 0)
        {
            return;
        }
        
        this.lastActionWasPack = true;
        this.prevNumPacked = 0;
        this.packedTypes.Clear();
        this.CreateNewPackingBatch();
        // try to bring free space to consecutive slots if possible
        input.ConsolidateEmptySpace();
        this.StartNextPackType();
    }

    /// <summary>
    /// Packing-side counterparts of the unpacking progress fields. totalPackingDuration holds only
    /// the current type's duration, because ReserveSlotsForPacking resets it.
    /// </summary>
    public int curNumPacked;
    public Queue<float> queuedPackingTypeDurations;
    public float totalPackingDuration;
    public float totalNumPacked;
    /// <summary>
    /// The reserved amount was already added to the load when it was reserved, so only now is it
    /// taken out of the input. The slots are then unlocked and the next type is reserved. Returns
    /// true when another type was found.
    /// </summary>
    private bool CompletePackingType()
    {
        ref TransitBatchInstance batch = ref this.packingBatch;
        ref TransitBatchInstance.BatchInventoryData data = ref batch.currentLoad[batch.currentLoad.Length - 1];
        ref Inventory input = ref this.GetInputInventory();
        input.TryRemoveResources(data.typeId, data.count);
        input.ConsolidateEmptySpace();
        this.lockedSlotAmountsForPacking.Clear();
        return this.StartNextPackType();
    }
    /// <summary>
    /// Resets the per-type counters. Returns false without reserving when the batch is full, and
    /// otherwise reports whether reservation locked any slot.
    /// </summary>
    private bool StartNextPackType()
    {
        this.curNumPacked = 0;
        this.prevNumPacked = 0f;

        if(this.packingBatch.capacity >= maxCapacity)
            return false;
        this.ReserveSlotsForPacking();
        return this.lockedSlotAmountsForPacking.Count > 0;
    }
    /// <summary>
    /// One locked input slot and the amount of it reserved for the current packing type.
    /// </summary>
    [System.Serializable]
    public struct SlotNumAmount
    {
        public int slotNum;
        public int amount;
        public SlotNumAmount(int slotNum, int amount){
            this.slotNum = slotNum;
            this.amount = amount;
        }
    }
    /// <summary>
    /// Scans input slots from 0 and stops at the first empty one. It picks the first type not yet
    /// in this batch, then locks that type's later slots until space runs out. For example, with
    /// space 15 and slots [iron 8, copper 5, iron 12], it locks 8 from slot 0, skips copper and
    /// locks 7 from slot 2, for a count of 15. The batch's load then grows by one entry and its
    /// capacity by the count.
    /// </summary>
    private void ReserveSlotsForPacking()
    {
        int spaceLeftInBatch = maxCapacity - this.packingBatch.capacity;
        lockedSlotAmountsForPacking.Clear();
        this.totalPackingDuration = 0;
        ref ResourceStack[] resources = ref GetInputInventory().myStacks;
        int id = -1;
        int count = 0;
        for(int i=0; i<resources.Length && spaceLeftInBatch > 0; i++)
        {
            int resId = resources[i].id;
            if(resId < 0)
            {    // we hit an empty slot so we just quit
                break;
                
            }
            else
            {
                if ( id < 0)
                {
                    if ( packedTypes.Contains(resId) )
                    {
                        continue;
                    }
                    else
                    {
                        id = resId;
                    }
                }
                else
                {
                    if (id != resId)
                    {
                        continue;
                    }
                }
            }
            
            int amount = resources[i].count < spaceLeftInBatch ? resources[i].count : spaceLeftInBatch;
            spaceLeftInBatch -= amount;
            count += amount;
            
            lockedSlotAmountsForPacking.Add(new SlotNumAmount(i, amount));
        }
        
        // Nothing was locked either, so StartNextPackType returns false and the batch goes up with
        // what it has.
        if (id < 0)
        {    // we couldn't find a non-conflicting type to pack
            return;
        }
        float duration = GetPackingDuration(count);
        this.totalPackingDuration += duration;
        this.packingDurationForCurType = duration;
        this.packingTimeLeftForCurType = this.packingDurationForCurType;
        this.packedTypes.Add(id);

        ref TransitBatchInstance batch = ref this.packingBatch;
        // The load grows by one entry per reservation, so its length always matches
        // packedTypes.Count and the last entry is the current type.
        System.Array.Resize(ref batch.currentLoad, packedTypes.Count);
        ref TransitBatchInstance.BatchInventoryData data = ref batch.currentLoad[packedTypes.Count - 1];
        data.typeId = id;
        data.count = count;
        batch.capacity += count;
    }

    /// <summary>
    /// Hands the batch over, then starts the shared transition delay before the next pack or
    /// unpack.
    /// </summary>
    private void OnFinishPacking()
    {
        this.TransferBatchOwnershipToPairedDepot();

        transitionTimeLeft = batchTransitionTime;
    }
    /// <summary>
    /// Copies the batch into a free slot on the paired depot. There it starts on that depot's last
    /// (farthest) cable, and both its source and target name the receiving depot. Its visuals are
    /// re-bound to the new copy and dropped from packingBatch, so only the travelling copy keeps
    /// them. packingBatch is then reset to its starting point inside the station.
    /// </summary>
    private void TransferBatchOwnershipToPairedDepot()
    {
        if(this.packingBatch.isActive)
        {
            this.packingBatch.currentStationType = MachineTypeEnum.NONE;
            this.packingBatch.isVisible = true;
            ref TransitDepotInstance otherDepot = ref this.pairedDepot.Get();
            int newBatchIndex = otherDepot.GetNextBatchIndex();
            ref TransitBatchInstance batchRef = ref otherDepot.myBatches[newBatchIndex];
            
            batchRef = this.packingBatch;

            batchRef.index = newBatchIndex;
            batchRef.sourceDepot = this.pairedDepot;
            batchRef.targetDepot = this.pairedDepot;
            batchRef.cableIndex = otherDepot.cables.Length - 1;
            batchRef.curSpeed = this.packingBatch.curSpeed;
            if(batchRef.visuals != null)
            {    // gotta just null that bad boy we don't own the batch
                batchRef.visuals.Init(ref batchRef);
                this.packingBatch.visuals = null;
            }
            this.packingBatch.Clear();
            this.packingBatch.curDistance = -DISTANCE_INTO_STATION;



        }
        
    }

    /// <summary>
    /// Finds the active batch farthest from this depot's station: the highest cableIndex, and on a
    /// tie the smaller curDistance (less of that cable travelled). Returns -1 when there is none.
    /// The ring walk, free-slot search and launch-space check all start from this rearmost batch.
    /// </summary>
    private int GetFirstBatchIndex()
    {
        int firstBatchIndex = -1;
        int nextCableIndex = Int32.MinValue;
        float distance = 0f;
        
        for(int i=0; i<myBatches.Length; i++)
        {
            if(myBatches[i].isActive)
            {
                int newIndex = myBatches[i].cableIndex;
                if(newIndex > nextCableIndex)
                {    // this batch is definitely moving towards the depot we are looking for
                    firstBatchIndex = i;
                    nextCableIndex = newIndex;
                    distance = myBatches[i].curDistance;

                }
                else if(newIndex == nextCableIndex && myBatches[i].curDistance < distance)
                {    // if the batches are on the same cable, we consider the one that is further along to be closer to the next station
                    firstBatchIndex = i;
                    nextCableIndex = newIndex;
                    distance = myBatches[i].curDistance;
                }
            }
        }
        return firstBatchIndex;
    }
    /// <summary>
    /// Tracks the length of myBatches. Growth always doubles it.
    /// </summary>
    [SerializeField] public int curBatchArraySize;

    /// <summary>
    /// Doubles the array until the saved index fits, then restores the batch as active and visible
    /// with new pooled visuals at the depot's bottom center. A negative index is logged and
    /// skipped.
    /// </summary>
    public void LoadBatchSaveData(in TransitDepotDefinition.BatchSaveData batchData)
    {
        while (batchData.newIndex >= curBatchArraySize)
        {
            ExpandBatchArraySize(curBatchArraySize * 2);
        }
        if(batchData.newIndex < 0)
        {
            Debug.LogError($"Trying to load a batch with an invalid index!");
            return;
        }
        ref TransitBatchInstance batch = ref myBatches[batchData.newIndex];
        batch.index = batchData.newIndex;
        batch.LoadFromSaveData(in batchData);
        batch.isActive = true;
        batch.isVisible = true;
        TransitBatchVisuals visuals = WELVEREL_Utils.PoolInstantiateCom<TransitBatchVisuals>(this.batchPrefab, this.gridInfo.BottomCenter, default(Quaternion), true);
        visuals.Init(ref batch);
    }
    /// <summary>
    /// The batch starts hidden and motionless, DISTANCE_INTO_STATION inside the station, and is
    /// shown when the left lift reaches the top. It is flagged as flipped when the connecting
    /// cable's first endpoint is not this depot. cableConn must point to a live cable.
    /// </summary>
    public void CreateNewPackingBatch()
    {
        ref TransitBatchInstance batch = ref this.packingBatch;
        batch.isActive = true;
        batch.isVisible = false;
        batch.maxCapacity = maxCapacity;
        batch.capacity = 0;
        batch.Reset(maxCapacity);
        
        batch.sourceDepot = this.CreateRef();
        batch.targetDepot = this.pairedDepot;
        batch.isMovingUpstream = isPrimaryDepot;
        batch.currentCable = this.cableConn;
        batch.cableIndex = 0;
        batch.curDistance = -DISTANCE_INTO_STATION;
        batch.curSpeed = 0f;
        TransitBatchVisuals visuals = WELVEREL_Utils.PoolInstantiateCom<TransitBatchVisuals>(this.batchPrefab, this.gridInfo.BottomCenter, default(Quaternion), true);
        visuals.Init(ref batch);
        batch.isDirectionFlipped = !cableConn.Get().endPoints[0].Equals(batch.sourceDepot);
        batch.currentStationType = MachineTypeEnum.TransitDepot;
    }
    /// <summary>
    /// Gives every slot a non-null load, so code that reads currentLoad.Length or iterates it works
    /// after loading.
    /// </summary>
    public void FixErrorsAfterLoad()
    {
        for(int i=0; i<myBatches.Length; i++)
        {
            if(myBatches[i].currentLoad == null)
            {
                myBatches[i].currentLoad = new TransitBatchInstance.BatchInventoryData[0];
            }
        }
    }
    /// <summary>
    /// Grows the ring while keeping its order. After the copy, the batches that follow the rearmost
    /// one move up by the old size, so free slots open right after the rearmost. For example, size
    /// 4 with the rearmost at 1 and batches at 2 and 3 moves those to 6 and 7. The walk from 2 then
    /// still meets them before 0 and 1. Vacated slots are deactivated and lose their visuals.
    /// </summary>
    private void ExpandBatchArraySize(int newSize)
    {
        int oldFirstIndex = GetFirstBatchIndex();
        
        TransitBatchInstance[] oldList = myBatches;
        myBatches = new TransitBatchInstance[newSize];
        oldList.CopyTo(myBatches, 0);
        for(int i=curBatchArraySize; i<myBatches.Length; i++)
        {
            myBatches[i].isActive = false;
            myBatches[i].isVisible = false;
            myBatches[i].index = i;
        }
        if(oldFirstIndex >= 0 && oldFirstIndex < curBatchArraySize - 1)
        {    // move first unit back & forward
            for(int i=oldFirstIndex + 1; i < curBatchArraySize && i + curBatchArraySize < newSize; i++)
            {    // shift the batches after the first so there is room
                myBatches[i + curBatchArraySize] = myBatches[i];
                myBatches[i + curBatchArraySize].CopyFrom(in myBatches[i]);
                myBatches[i + curBatchArraySize].index = i + curBatchArraySize;
                myBatches[i].visuals = null;
                myBatches[i].isActive = false;
                myBatches[i].isVisible = false;
            }
        }

        curBatchArraySize = myBatches.Length;
    }
    /// <summary>
    /// Searches for a free slot starting at the rearmost batch and cycling forward, so new arrivals
    /// extend the ring's contiguous run. When every slot is taken, the array doubles and the search
    /// runs again.
    /// </summary>
    public int GetNextBatchIndex()
    {
        int firstBatchIndex = GetFirstBatchIndex();
        if(firstBatchIndex < 0)
        {
            firstBatchIndex = 0;
        }
        for(int i=0; i<myBatches.Length; i++)
        {
            int cycleAmount = (firstBatchIndex + i) % myBatches.Length;
            if(!myBatches[cycleAmount].isActive)
            {
                return cycleAmount;
            }
        }
        this.ExpandBatchArraySize(curBatchArraySize * 2);
        for(int i=0; i<myBatches.Length; i++)
        {
            int cycleAmount = (firstBatchIndex + i) % myBatches.Length;
            if(!myBatches[cycleAmount].isActive)
            {
                return cycleAmount;
            }
        }
        Debug.LogError("Expanding array size didn't help find a new batch!");
        return GetNextBatchIndex();
    }
    /// <summary>
    /// The interface's copy forwards to the public CopyFrom, so both paths copy the same state.
    /// </summary>
    void IMachineInstance<TransitDepotInstance>.CopyFrom(in TransitDepotInstance src)
    {
        this.CopyFrom(src);
    }
}
