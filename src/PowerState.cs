/*
 * Maintains a power grid made of conduit nodes. Conduits link to each other orthogonally and
 * diagonally, power networks are built by flood-filling those links, and high-voltage networks
 * join power networks through their voltage steppers. Structural edits are queued rather than
 * applied at once: deletions and lost diagonal links add neighbour conduit indices to
 * adjacentToRemovedConduits, while placements and network-swapping rotations add refs to
 * recentlyAddedPowerStructures. UpdatePowerNetworks drains both queues, splitting networks first
 * and then registering and merging additions. It then regroups networks under high-voltage parents
 * and sums accumulator gain. TrackPowerStatusChanges separately compares each network's powered
 * state with its previous call to detect lost power, and network and conduit slots are recycled
 * through free lists instead of being removed.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Instance fields hold the grid itself, while every static collection below is shared by all
/// PowerState objects; this includes the per-network state arrays and the scratch sets that each
/// method clears before use.
/// </summary>
[Serializable]
public class PowerState
{
    /// <summary>
    /// Resolves to the powerState owned by the MachineManager singleton, so this property reads
    /// whatever object is stored there at the time of the call.
    /// </summary>
    public static PowerState instance => MachineManager.instance.powerState;

    /// <summary>
    /// Indexed by network id. Freed ids stay allocated here and are listed in
    /// availablePowerNetworkSlots, so a slot must be checked against that list before its contents
    /// are treated as live.
    /// </summary>
    public PowerNetwork[] powerNetworks = Array.Empty<PowerNetwork>();
    /// <summary>
    /// Indexed by high-voltage network id, with free ids listed in
    /// availableHighVoltageNetworkSlots; those objects are reset and reused rather than discarded.
    /// </summary>
    public HighVoltageNetwork[] hvNetworks = Array.Empty<HighVoltageNetwork>();
    /// <summary>
    /// Free power network ids. Contains on this list is a linear search, and it runs once per
    /// network in several loops.
    /// </summary>
    public List<int> availablePowerNetworkSlots = new List<int>();
    public List<int> availableHighVoltageNetworkSlots = new List<int>();

    /// <summary>
    /// Indexed by conduit index. Growth happens only in InitNewPowerConduit, and cleared slots are
    /// recycled through unusedPowerConduits.
    /// </summary>
    public PowerConduitNode[] allConduits = Array.Empty<PowerConduitNode>();
    public Queue<int> unusedPowerConduits = new Queue<int>();
    /// <summary>
    /// Maps a machine's _instanceId to its conduit index. An absent key means the machine has no
    /// conduit, which LookupPowerConduit reports as -1.
    /// </summary>
    public Dictionary<uint, int> conduitMappings = new Dictionary<uint, int>();

    /// <summary>
    /// Sum of _lastAccumDelta over the in-use networks during the last UpdatePowerNetworks call.
    /// </summary>
    private float _lastAccumGain;

    public float powerOutputMultiplier = 1f;

    /// <summary>
    /// Refs waiting to be registered as conduits and merged into networks;
    /// HandleAddedPowerConduitStructures empties this set on the next update.
    /// </summary>
    public readonly HashSet<GenericMachineInstanceRef> recentlyAddedPowerStructures = new HashSet<GenericMachineInstanceRef>();
    /// <summary>
    /// Breadth-first queue and visited set used only by AddConduitChain.
    /// </summary>
    private static readonly Queue<int> _pendingConduits = new Queue<int>();
    private static readonly HashSet<int> _tempConduits = new HashSet<int>();
    private static readonly HashSet<GenericMachineInstanceRef> _prevObjects = new HashSet<GenericMachineInstanceRef>();
    private static readonly HashSet<int> _clearedPowerConduits = new HashSet<int>();
    private static readonly HashSet<int> _cachedAssociatedNetworks = new HashSet<int>();
    /// <summary>
    /// Seed conduits whose networks may have been split, because a neighbour was deleted or a
    /// diagonal link was lost; HandleRemovedPowerConduits empties this set.
    /// </summary>
    public readonly HashSet<int> adjacentToRemovedConduits = new HashSet<int>();
    private static readonly HashSet<int> _conduitBatch = new HashSet<int>();
    private static readonly Queue<int> _toProcess = new Queue<int>();
    private static readonly HashSet<GenericMachineInstanceRef> _tempPoweredObjects = new HashSet<GenericMachineInstanceRef>();
    /// <summary>
    /// Networks that may have just lost power. HandleRemovedPowerConduits and
    /// TrackPowerStatusChanges add to this set, and only TrackPowerStatusChanges reads and clears
    /// it.
    /// </summary>
    private static readonly HashSet<int> _networksToCheck = new HashSet<int>();
    private static readonly HashSet<int> _affectedNetworks = new HashSet<int>();

    private static readonly List<Vector3Int> _offsetSpots = new List<Vector3Int>();
    private static readonly HashSet<int> _finalSet = new HashSet<int>();
    /// <summary>
    /// _finalSet and _modifiedDiagonalConns are results of ValidatePendingDiagonals that
    /// HandleRotatingPowerConduitStructure reads afterwards. Any intervening call that clears them
    /// would erase those results.
    /// </summary>
    private static readonly HashSet<int> _pendingDiagonalsToCheck = new HashSet<int>();
    private static readonly HashSet<int> _modifiedDiagonalConns = new HashSet<int>();

    /// <summary>
    /// Powered flag per network id from the previous TrackPowerStatusChanges call, plus whether
    /// that flag flipped. Both arrays only ever grow.
    /// </summary>
    public static bool[] networkStates = Array.Empty<bool>();
    public static bool[] networkChanged = Array.Empty<bool>();
    /// <summary>
    /// Set by TrackPowerStatusChanges when a network that stopped being powered still has powered
    /// objects attached.
    /// </summary>
    public bool didAnyLosePower;
    private bool flagMachineLostPower;
    bool isFirstUpdate;
    private bool flagConduitsStateAsModified;

    /// <summary>
    /// Copies all instance state into destState while reusing its containers. Sets, dictionaries
    /// and lists are cleared and refilled, and arrays are resized to the source length, which can
    /// shrink them. Static fields are not copied, because both objects share them already.
    /// </summary>
    public void CopyTo(ref PowerState destState)
    {
        destState._lastAccumGain = _lastAccumGain;
        destState.powerOutputMultiplier = powerOutputMultiplier;

        // Clearing before refilling makes destState an exact copy rather than a union with its
        // previous contents.
        destState.recentlyAddedPowerStructures.Clear();
        foreach (var recentlyAddedPowerStructure in recentlyAddedPowerStructures)
        {
            destState.recentlyAddedPowerStructures.Add(recentlyAddedPowerStructure);
        }

        destState.adjacentToRemovedConduits.Clear();
        foreach (var adjacentToRemovedConduit in adjacentToRemovedConduits)
        {
            destState.adjacentToRemovedConduits.Add(adjacentToRemovedConduit);
        }

        // Any added conduit slots are filled by the per-element CopyTo below, because the loop
        // covers every index.
        if (destState.allConduits.Length != allConduits.Length)
        {
            System.Array.Resize(ref destState.allConduits, allConduits.Length);
        }

        for (var index = 0; index < allConduits.Length; index++)
        {
            allConduits[index].CopyTo(ref destState.allConduits[index]);
        }
        
        WELVEREL_Utils.CopySimpleStructArray(ref destState.unusedPowerConduits, unusedPowerConduits);

        destState.conduitMappings.Clear();
        foreach (var mapping in conduitMappings)
        {
            destState.conduitMappings[mapping.Key] = mapping.Value;
        }

        destState.availablePowerNetworkSlots.Clear();
        foreach (var availablePowerNetworkSlot in availablePowerNetworkSlots)
        {
            destState.availablePowerNetworkSlots.Add(availablePowerNetworkSlot);
        }

        destState.availableHighVoltageNetworkSlots.Clear();
        foreach (var availableHighVoltageNetworkSlot in availableHighVoltageNetworkSlots)
        {
            destState.availableHighVoltageNetworkSlots.Add(availableHighVoltageNetworkSlot);
        }

        if (destState.powerNetworks.Length != powerNetworks.Length)
        {
            System.Array.Resize(ref destState.powerNetworks, powerNetworks.Length);
        }

        for (var index = 0; index < powerNetworks.Length; index++)
        {
            // Slots added by Array.Resize are null, so each gets a network carrying that slot's id
            // before the contents are copied in.
            if (destState.powerNetworks[index] == null)
                destState.powerNetworks[index] = new PowerNetwork(index);
            powerNetworks[index].CopyTo(ref destState.powerNetworks[index]);
        }

        if (destState.hvNetworks.Length != hvNetworks.Length)
        {
            System.Array.Resize(ref destState.hvNetworks, hvNetworks.Length);
        }

        for (var index = 0; index < hvNetworks.Length; index++)
        {
            if (destState.hvNetworks[index] == null) 
                destState.hvNetworks[index] = new HighVoltageNetwork(index);
            hvNetworks[index].CopyTo(ref destState.hvNetworks[index]);
        }

        // isFirstUpdate and flagConduitsStateAsModified are carried over so that the copy's next
        // TrackPowerStatusChanges behaves like the source's would.
        destState.didAnyLosePower = didAnyLosePower;
        destState.isFirstUpdate = isFirstUpdate;
        destState.flagConduitsStateAsModified = flagConduitsStateAsModified;
    }

    /// <summary>
    /// Performs one simulation step of the grid topology and the energy accounting.
    /// </summary>
    public void UpdatePowerNetworks(float dt, bool isRefresh)
    {
        // Splits run before additions, so each seed's network is rebuilt from current links before
        // new conduits look up their neighbours' network ids.
        HandleRemovedPowerConduits();
        HandleAddedPowerConduitStructures(recentlyAddedPowerStructures);
        // Grouping runs after both topology passes, so that voltage steppers report the network
        // ids produced in this step.
        CombinePowerNetworkGroups();

        // Only networks not on the free list contribute. For example, in-use networks with deltas
        // 2 and -0.5 give a gain of 1.5.
        _lastAccumGain = 0f;
        
        for (int i = 0; i < powerNetworks.Length; i++)
        {
            PowerNetwork pn = powerNetworks[i];
            if (!availablePowerNetworkSlots.Contains(i))
            {
                pn.UpdatePowerStatus(dt);
                _lastAccumGain += pn._lastAccumDelta;
            }
        }
    }

    /// <summary>
    /// Recomputes which networks are powered and sets didAnyLosePower when one that had been
    /// powered goes dark while machines depend on it. The powerLost sound plays in that case,
    /// except on the first update.
    /// </summary>
    public void TrackPowerStatusChanges()
    {
        didAnyLosePower = false;
        bool isHvNetworkDirty = false;
        // A topology change since the last call is consumed here and also forces the conduit
        // material refresh further down.
        isHvNetworkDirty = flagConduitsStateAsModified;
        flagConduitsStateAsModified = false;

        int oldLength = networkStates.Length;

        // The static arrays only grow, so a shorter powerNetworks array updates just its leading
        // entries.
        if (powerNetworks.Length > oldLength)
        {
            System.Array.Resize(ref networkStates, powerNetworks.Length);
            System.Array.Resize(ref networkChanged, powerNetworks.Length);
        }
        
        for (var index = 0; index < powerNetworks.Length; index++)
        {
            var prevState = networkStates[index];
            var isInUse = !availablePowerNetworkSlots.Contains(index);
            // A network counts as powered while it is in use and either generates power or holds
            // accumulated energy. A free slot always reads as unpowered.
            networkStates[index] = isInUse && (powerNetworks[index].totalGenerated > 0 || powerNetworks[index]._totalAccumEnergy > 0);
            // Indices beyond the old array length are new, so they count as changed even when both
            // states are false.
            networkChanged[index] = (prevState != networkStates[index]) || !(index < oldLength);
            // Only a true-to-false transition of a network that was tracked before and is still in
            // use is queued for the lost-power check. For example, generation dropping from 10 to
            // 0 with no accumulated energy qualifies.
            if (isInUse && index < oldLength)
            {
                if (prevState && !networkStates[index])
                    _networksToCheck.Add(index);
            }
            isHvNetworkDirty |= networkChanged[index];
        }

        // Besides the transitions found above, this loop also checks networks that
        // HandleRemovedPowerConduits queued. It stops at the first network that is unpowered, in
        // use and still has powered objects.
        foreach (var networkToCheck in _networksToCheck)
        {
            if (!networkStates[networkToCheck] && !availablePowerNetworkSlots.Contains(networkToCheck))
            {
                if (PowerNetwork.GetNetwork(networkToCheck).myPoweredObjects.Count > 0)
                {
                    didAnyLosePower = true;
                    break;
                }
            }
        }

        // Any topology change or powered-state flip marks every conduit listing's material
        // properties as needing an update.
        if (isHvNetworkDirty)
        {
            var powerConduitListings = GameDefines.instance.powerConduitInfos;
            for (var index = 0; index < powerConduitListings.Count; index++)
            {
                var listing = powerConduitListings[index];
                listing.updatedMaterialProps = true;
            }
        }

        // The first call reports nothing, so the initial power-up state is not treated as a loss.
        if (isFirstUpdate)
        {
            isFirstUpdate = false;
            didAnyLosePower = false;
        }

        if (didAnyLosePower)
        {
            Player.instance.audio.powerLost.PlayRandomClip(true);
        }

        // The set is static, so clearing it here keeps stale ids out of the next call.
        _networksToCheck.Clear();
    }
    
    /// <summary>
    /// Returns the conduit index for a machine, allocating one on first use. Calling it again for
    /// an already mapped machine returns the same index and does no setup.
    /// </summary>
    public int InitNewPowerConduit(GenericMachineInstanceRef machineRef)
    {
        if (conduitMappings.ContainsKey(machineRef._instanceId))
            return conduitMappings[machineRef._instanceId];

        // When no free slot is left, the array grows to twice its length plus one (0 becomes 1, 1
        // becomes 3, 3 becomes 7), and every new slot is initialised with its index and queued as
        // free.
        if (unusedPowerConduits.Count <= 0)
        {
            int startInd = allConduits.Length;
            System.Array.Resize(ref allConduits, allConduits.Length * 2 + 1);
            for (int i = startInd; i < allConduits.Length; i++)
            {
                allConduits[i].Init(i);
                unusedPowerConduits.Enqueue(i);
            }
        }
        
        // The free queue is first-in first-out, so recycled indices are reused in the order they
        // were released.
        int newIndex = unusedPowerConduits.Dequeue();
        conduitMappings[machineRef._instanceId] = newIndex;
        allConduits[newIndex].SetupForMachineRef(machineRef);
        return newIndex;
    }

    /// <summary>
    /// Returns -1 when the machine has no mapped conduit; callers test for a non-negative result
    /// before indexing allConduits.
    /// </summary>
    public int LookupPowerConduit(in GenericMachineInstanceRef machineRef)
    {
        if (conduitMappings.TryGetValue(machineRef._instanceId, out int index))
        {
            return index;
        }

        return -1;
    }

    /// <summary>
    /// Recomputes the diagonal links of one conduit against the diagonal neighbours that
    /// GridManager reports. Links are added or removed on both sides, and the method returns
    /// whether anything changed. The links it decided to keep stay in _finalSet, and every touched
    /// neighbour stays in _modifiedDiagonalConns.
    /// </summary>
    public bool ValidatePendingDiagonals(in int conduitIndex)
    {
        // A negative index returns false before the static result sets are cleared, so they still
        // hold the previous call's contents.
        if (conduitIndex < 0)
        {
            return false;
        }
        
        GridManager gm = GridManager.instance;
        _pendingDiagonalsToCheck.Clear();
        _modifiedDiagonalConns.Clear();
        
        // Candidates are found from the conduit's bounding box (minPos and dims).
        gm.GetDiagonalNeighborsForPowerConduit(allConduits[conduitIndex].minPos, allConduits[conduitIndex].dims, _pendingDiagonalsToCheck);

        ref var conduit = ref allConduits[conduitIndex];
        bool hasAnyActiveDiagonals = conduit.diagonals != DiagonalsConnections.None;

        _finalSet.Clear();
        foreach (var otherPCIndex in _pendingDiagonalsToCheck)
        {
            // A candidate that is already linked orthogonally never enters _finalSet, so any
            // existing diagonal link to it is removed in the second loop.
            if (conduit.connectedPowerNodes.Contains(otherPCIndex))
                continue;

            ref var otherPC = ref allConduits[otherPCIndex];
            bool otherPCHasAnyActiveDiagonals = otherPC.diagonals != DiagonalsConnections.None;

            // When neither side has diagonal flags, the candidate is also left out of _finalSet,
            // which removes a stale diagonal link between them.
            if (!hasAnyActiveDiagonals && !otherPCHasAnyActiveDiagonals)
            {
                continue;
            }

            // A link is kept if either conduit's diagonal offset points fall inside the other, so
            // one-sided diagonals are enough.
            if (hasAnyActiveDiagonals)
            {
                HelperFuncForDiagonalChecking(conduit, otherPC, otherPCIndex);
            }

            if (otherPCHasAnyActiveDiagonals)
            {
                HelperFuncForDiagonalChecking(otherPC, conduit, otherPCIndex);
            }
        }

        // Each change is mirrored on the neighbour, which keeps diagonalConnections symmetric
        // across conduits.
        bool anyConnectionsChanged = false;
        foreach (var pccIndex in _pendingDiagonalsToCheck)
        {
            var isInFinalSet = _finalSet.Contains(pccIndex);
            // HashSet.Remove returns true only when a link actually existed, so absent links are
            // not counted as changes.
            var needToRemove = !isInFinalSet && conduit.diagonalConnections.Remove(pccIndex);

            if (needToRemove)
            {
                _modifiedDiagonalConns.Add(pccIndex);
                allConduits[pccIndex].diagonalConnections.Remove(conduitIndex);
                anyConnectionsChanged = true;
            }
            
            // HashSet.Add returns false for a link that is already present, so only genuinely new
            // links set the changed flag.
            var needToAdd = isInFinalSet && conduit.diagonalConnections.Add(pccIndex);
            
            if (needToAdd)
            {
                _modifiedDiagonalConns.Add(pccIndex);
                allConduits[pccIndex].diagonalConnections.Add(conduitIndex);
                anyConnectionsChanged = true;
            }
        }

        return anyConnectionsChanged;
    }

    /// <summary>
    /// Adds valToAdd to _finalSet when any offset point produced from c1's diagonal flags, position
    /// and size lies inside c2. In both calls valToAdd is the candidate's index, whichever conduit
    /// plays c1.
    /// </summary>
    private void HelperFuncForDiagonalChecking(in PowerConduitNode c1, in PowerConduitNode c2, in int valToAdd)
    {
        _offsetSpots.Clear();
        ExtensionsForDiagonalsConnections.GetOffset(c1.diagonals, _offsetSpots, c1.minPos, c1.dims);
        for (int i = 0; i < _offsetSpots.Count; i++)
        {
            if (c2.ContainsPoint(_offsetSpots[i]))
            {
                _finalSet.Add(valToAdd);
            }
        }
    }
    
    /// <summary>
    /// Checks only the type. IsPowerConduit further restricts structures to those whose definition
    /// is flagged as a conduit.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool CanTypeBePowerConduit(in MachineTypeEnum machineType)
    {
        return machineType is MachineTypeEnum.Floor or MachineTypeEnum.Stairs or MachineTypeEnum.Structure;
    }
    
    public static bool IsPowerConduit(in BuilderInfo bi)
    {
        var machineType = bi.GetInstanceType();
        switch (machineType)
        {
            case MachineTypeEnum.Floor:
            case MachineTypeEnum.Stairs:
                return true;
            // For Structure, bi is read as a StructureDefinition, and its isPowerConduit flag
            // decides the result.
            case MachineTypeEnum.Structure:
                {
                    StructureDefinition structDef = bi as StructureDefinition;

                    return structDef.isPowerConduit;
                }
            default:
                return false;
        }
    }

    /// <summary>
    /// Adds or removes a link between a conduit and an adjacent object. Nothing happens if
    /// conduitMachineRef has no conduit.
    /// </summary>
    public void UpdatePowerConduitConnectionsChange(in GenericMachineInstanceRef conduitMachineRef, in GenericMachineInstanceRef obj, bool isConnecting)
    {
        int myIx = LookupPowerConduit(conduitMachineRef);
        if (myIx >= 0)
        {
            ref var pcnProps = ref allConduits[myIx];
            int connIx = LookupPowerConduit(obj);
            // If the other object is also a conduit, the orthogonal link is kept symmetric on both
            // nodes.
            if (connIx >= 0)
            {
                // The Contains check prevents adding the pair twice when both sides report the
                // same connection.
                if (isConnecting)
                {
                    if (!pcnProps.connectedPowerNodes.Contains(connIx))
                    {
                        pcnProps.connectedPowerNodes.Add(connIx);
                        allConduits[connIx].connectedPowerNodes.Add(myIx);
                    }
                }
                else
                {
                    allConduits[connIx].connectedPowerNodes.Remove(myIx);
                    pcnProps.connectedPowerNodes.Remove(connIx);
                }
            }
            else
            {
                // Objects outside the power system are ignored and are not marked for refresh.
                if (!obj.UsesPowerSystem) return;

                if (isConnecting)
                {
                    // For example, a conduit with minPos.y 2 and dims.y 1 has its top at 3, so a
                    // machine at y 3 attaches and one at y 2 does not.
                    if (obj.GetGridInfo().minPos.y >= pcnProps.minPos.y + pcnProps.dims.y) // if new conn is strictly higher than this PCN
                    {
                        pcnProps.connectedMachines.Add(obj);
                        ref var pi = ref obj.GetPowerInfo();
                        // When several conduits support a machine, its connectedConduit ends up as
                        // the one with the lowest instance id, whatever the order of the calls.
                        if (pi.connectedConduit == -1 || pcnProps.myRef.instanceId < allConduits[pi.connectedConduit].myRef.instanceId)
                        {
                            pi.connectedConduit = pcnProps.index;
                        }
                    }
                }
                else
                {
                    pcnProps.connectedMachines.Remove(obj);
                    ref var pi = ref obj.GetPowerInfo();
                    // The machine's link is cleared only if it pointed at this conduit, so a link
                    // held by another supporting conduit survives.
                    if (pi.connectedConduit == pcnProps.index)
                    {
                        pi.connectedConduit = -1;
                    }
                }

                // This runs for both connect and disconnect, and also when the height test
                // rejected the machine.
                obj.MarkForPowerNetworkRefresh();
            }
        }
    }
    
    /// <summary>
    /// Out-of-range indices are ignored. Otherwise the mapping is removed, the slot's index is
    /// queued for reuse and the node is cleared.
    /// </summary>
    public void ClearPowerConduit(int powerConduitIndex)
    {
        if (powerConduitIndex < 0 || powerConduitIndex >= allConduits.Length)
        {
            return;
        }
        conduitMappings.Remove(allConduits[powerConduitIndex].myRef._instanceId);

        unusedPowerConduits.Enqueue(allConduits[powerConduitIndex].index);
        allConduits[powerConduitIndex].Clear();
    }

    /// <summary>
    /// Unlinks a deleted conduit from its network and its neighbours, then recycles its slot.
    /// Splitting what remains of the network is deferred to HandleRemovedPowerConduits through
    /// adjacentToRemovedConduits.
    /// </summary>
    public void HandleDeletingPowerConduitStructure(GenericMachineInstanceRef machineRef)
    {
        // An unmapped ref only logs; myConduitIndex is the default 0 in that message.
        if (!conduitMappings.TryGetValue(machineRef._instanceId, out int myConduitIndex))
        {
            Debug.Log($"Handling Deleting {machineRef} with no conduit {myConduitIndex} on network {machineRef.GetPowerInfo().powerNetwork}");
            return;
        }

        int networkId = machineRef.GetPowerInfo().powerNetwork;
        PowerNetwork connNetwork = PowerNetwork.GetNetwork(networkId);
        // If this was the network's last conduit, its powered objects are flagged for refresh and
        // the id returns to the free list at once.
        if (connNetwork != null)
        {
            connNetwork.myConduits.Remove(myConduitIndex);
            if (connNetwork.myConduits.Count == 0)
            {
                foreach (var po in connNetwork.myPoweredObjects)
                {
                    po.MarkForPowerNetworkRefresh();
                }
                
                MarkPowerNetworkEmpty(networkId);
            }
        }
        
        // The deleted index must not remain a split seed, because its slot is about to be cleared
        // and recycled.
        adjacentToRemovedConduits.Remove(myConduitIndex);

        // Every orthogonal and diagonal neighbour becomes a seed, and the reverse link to this
        // conduit is dropped.
        foreach (var connPowerPipeIndex in allConduits[myConduitIndex].connectedPowerNodes)
        {
            adjacentToRemovedConduits.Add(connPowerPipeIndex);
            allConduits[connPowerPipeIndex].connectedPowerNodes.Remove(myConduitIndex);
        }
        
        foreach (var diagPowerPipeIndex in allConduits[myConduitIndex].diagonalConnections)
        {
            adjacentToRemovedConduits.Add(diagPowerPipeIndex);
            allConduits[diagPowerPipeIndex].diagonalConnections.Remove(myConduitIndex);
        }
        
        // This runs last, because the loops above still read this node's link sets.
        ClearPowerConduit(myConduitIndex);
    }

    /// <summary>
    /// Re-aims the diagonal links of a rotated conduit, then queues a split for lost links or a
    /// merge for links that now reach a different network.
    /// </summary>
    public void HandleRotatingPowerConduitStructure(in GenericMachineInstanceRef machineRef, in int newYawRot)
    {
        if (!conduitMappings.TryGetValue(machineRef._instanceId, out int myConduitIndex) || myConduitIndex < 0)
        {
            Debug.LogError($"Handling Rotating {machineRef} with no conduit {myConduitIndex} on network {machineRef.GetPowerInfo().powerNetwork}");
            return;
        }
        else
        {
            ref var conduit = ref allConduits[myConduitIndex];
            // Conduits without any diagonal flags keep none after rotating, so there is nothing to
            // recompute.
            if (allConduits[myConduitIndex].diagonals == DiagonalsConnections.None) return;
            // The diagonals are rebuilt from a fixed pair of edges rotated by newYawRot, so the
            // previous flags do not affect the result.
            allConduits[myConduitIndex].diagonals = ExtensionsForDiagonalsConnections.Rotate(DiagonalsConnections.Edge_LY_LZ | DiagonalsConnections.Edge_HY_HZ, newYawRot);
            if (ValidatePendingDiagonals(myConduitIndex))
            {
                bool lostConduit = false;
                bool swappedNetwork = false;
                foreach (var portConduitIndex in _modifiedDiagonalConns)
                {
                    // A neighbour in _finalSet gained a link, and one that is not in it lost a
                    // link.
                    if (_finalSet.Contains(portConduitIndex))
                    {
                        if (allConduits[portConduitIndex].powerNetwork != conduit.powerNetwork)
                        {
                            swappedNetwork = true;
                        }
                    }
                    else
                    {
                        // Both the neighbour and this conduit become split seeds, because the lost
                        // link may have disconnected them.
                        lostConduit = true;
                        adjacentToRemovedConduits.Add(portConduitIndex);
                    }
                }

                if (lostConduit)
                {
                    adjacentToRemovedConduits.Add(myConduitIndex);
                }

                // Re-adding the ref reuses its existing conduit index. Because it already has a
                // network, HandleAddedPowerConduitStructures treats that network as affected and
                // merges it with the neighbour's.
                if (swappedNetwork)
                {
                    recentlyAddedPowerStructures.Add(machineRef);
                }
            }
        }
    }

    /// <summary>
    /// handle removals based on the list of removed indexes
    /// </summary>
    public void HandleRemovedPowerConduits()
    {
        // Each outer pass rebuilds one seed's network from its current links and turns every
        // conduit it no longer reaches into new networks. For example, in a chain A-B-C-D with B
        // deleted, the seeds are {A, C}. If A is taken first, the old network {A, C, D} is rebuilt
        // as {A}, and {C, D} becomes a new network, which also removes seed C.
        _clearedPowerConduits.Clear();
        
        // This flag is consumed by TrackPowerStatusChanges to refresh conduit materials.
        if (adjacentToRemovedConduits.Count > 0)
            flagConduitsStateAsModified = true;

        while (adjacentToRemovedConduits.Count > 0)
        {
            int startingOriginIndex = WELVEREL_Utils.GetElement(adjacentToRemovedConduits);
            var myNetwork = allConduits[startingOriginIndex].powerNetwork;
            var conductiveNetwork = PowerNetwork.GetNetwork(myNetwork);
            // Networks already emptied by a deletion are freed here if not yet free. Their start
            // conduit is dropped from the set.
            if (conductiveNetwork.myConduits.Count == 0)
            {
                // HandleDeletingPowerConduitStructure may already have freed this id, so it is
                // checked before being freed again.
                if (!availablePowerNetworkSlots.Contains(myNetwork))
                    MarkPowerNetworkEmpty(myNetwork);
                adjacentToRemovedConduits.Remove(startingOriginIndex);
                continue;
            }
            
            // When the network was feeding objects, the rebuilt network and every piece split from
            // it are queued for TrackPowerStatusChanges' lost-power check.
            bool wasUsedRightBefore = (conductiveNetwork.myPoweredObjects.Count > 0 && conductiveNetwork.totalGenerated > 0);
            if (wasUsedRightBefore)
            {
                _networksToCheck.Add(conductiveNetwork.id);
            }
            _clearedPowerConduits.Clear();
            // This is a snapshot of the network's conduits before the rebuild. Whatever the
            // rebuild does not reach is what gets split off.
            _clearedPowerConduits.UnionWith(conductiveNetwork.myConduits);
            
            ResetForConduit(startingOriginIndex, conductiveNetwork);
            
            // Seeds reached by this rebuild need no pass of their own.
            adjacentToRemovedConduits.ExceptWith(conductiveNetwork.myConduits);
            _clearedPowerConduits.ExceptWith(conductiveNetwork.myConduits);
            
            // Each leftover starts a new network by flood fill, and everything that fill reaches
            // leaves both the leftover set and the seed set.
            while (_clearedPowerConduits.Count > 0)
            {
                adjacentToRemovedConduits.ExceptWith(_clearedPowerConduits);
                int newConduitIndex = WELVEREL_Utils.GetElement(_clearedPowerConduits);
                // The new network comes from the free list, so it may reuse an id freed earlier in
                // this same pass.
                PowerNetwork cwn = CreateNewPowerNetwork();
                if (wasUsedRightBefore)
                {
                    _networksToCheck.Add(cwn.id);
                }

                ResetForConduit(newConduitIndex, cwn);
                _clearedPowerConduits.ExceptWith(cwn.myConduits);
            }
        }
    }

    /// <summary>
    /// Registers queued conduits and attaches them to networks. Conduits without a network are
    /// grouped into connected batches. A batch touching no network gets a new network, and one
    /// touching several merges them into the network with the most conduits.
    /// </summary>
    public void HandleAddedPowerConduitStructures(HashSet<GenericMachineInstanceRef> newlyAddedPowerConduits)
    {
        if (newlyAddedPowerConduits.Count == 0) return;

        flagConduitsStateAsModified = true;

        // InitNewPowerConduit returns the existing index for refs that are already mapped, so
        // rotated conduits queued again fall through to the merge logic.
        List<int> pendingConduitIndices = new List<int>(newlyAddedPowerConduits.Count);
        foreach (var machineRef in newlyAddedPowerConduits)
        {
            int newIndex = InitNewPowerConduit(machineRef);
            pendingConduitIndices.Add(newIndex);
        }

        // Sorting lets BinarySearch below find and remove each visited index from the pending
        // list.
        pendingConduitIndices.Sort();
        // The caller's set (recentlyAddedPowerStructures) is emptied here.
        newlyAddedPowerConduits.Clear();

        while (pendingConduitIndices.Count > 0)
        {
            _conduitBatch.Clear();
            _affectedNetworks.Clear();
            
            // Each batch is seeded with the highest pending index, which leaves the remaining list
            // sorted after removal.
            _toProcess.Enqueue(pendingConduitIndices[pendingConduitIndices.Count - 1]);

            while (_toProcess.Count > 0)
            {
                int idx = _toProcess.Dequeue();
                
                // If we pulled this idx from the pending list, remove it immediately
                int pendingListIndex = pendingConduitIndices.BinarySearch(idx);
                if (pendingListIndex >= 0) pendingConduitIndices.RemoveAt(pendingListIndex); 

                // A conduit can be queued more than once, so adding it to the batch set skips the
                // repeats.
                if (_conduitBatch.Add(idx))
                {
                    ref var conduit = ref allConduits[idx];
                    // The search spreads only through conduits that have no network. A neighbour
                    // that already has one just adds that network to _affectedNetworks.
                    if (conduit.powerNetwork >= 0) _affectedNetworks.Add(conduit.powerNetwork);

                    foreach (var connIdx in conduit.connectedPowerNodes)
                    {
                        int connNetwork = allConduits[connIdx].powerNetwork;
                        if (connNetwork >= 0) _affectedNetworks.Add(connNetwork);
                        else if (!_conduitBatch.Contains(connIdx)) _toProcess.Enqueue(connIdx);
                    }

                    foreach (var diagIdx in conduit.diagonalConnections)
                    {
                        int diagNetwork = allConduits[diagIdx].powerNetwork;
                        if (diagNetwork >= 0) _affectedNetworks.Add(diagNetwork);
                        else if (!_conduitBatch.Contains(diagIdx)) _toProcess.Enqueue(diagIdx);
                    }
                }
            }

            // The flood fill started from any batch member also reaches the rest of the batch,
            // since they are linked.
            if (_affectedNetworks.Count == 0)
            {
                ResetForConduit(WELVEREL_Utils.GetElement(_conduitBatch), CreateNewPowerNetwork());
            }
            else
            {
                int targetNetworkId = WELVEREL_Utils.GetElement(_affectedNetworks);
                PowerNetwork targetNetwork = PowerNetwork.GetNetwork(targetNetworkId);

                // 2. Merge overlapping networks
                if (_affectedNetworks.Count > 1)
                {
                    List<int> mergeableNetworks = new List<int>(_affectedNetworks);
                    // Sorting is by descending conduit count. For example, networks 4 (10
                    // conduits) and 7 (3 conduits) merge into 4, and slot 7 is freed.
                    mergeableNetworks.Sort((a, b) => PowerNetwork.GetNetwork(b).myConduits.Count.CompareTo(PowerNetwork.GetNetwork(a).myConduits.Count));
                    
                    targetNetworkId = mergeableNetworks[0];
                    targetNetwork = PowerNetwork.GetNetwork(targetNetworkId);
                    
                    // Each absorbed network's conduits and powered objects are re-pointed to the
                    // target before its slot is freed.
                    foreach (var net in _affectedNetworks)
                    {
                        if (net == targetNetworkId) continue;
                        
                        PowerNetwork source = PowerNetwork.GetNetwork(net);
                        foreach (var conduitIdx in source.myConduits) 
                        { 
                            targetNetwork.myConduits.Add(conduitIdx); 
                            allConduits[conduitIdx].UpdatePowerNetwork(targetNetworkId); 
                        }
                        
                        // Objects are copied out first, and the loop iterates the copy rather than
                        // source.myPoweredObjects itself.
                        _tempPoweredObjects.UnionWith(source.myPoweredObjects);
                        foreach (var machRef in _tempPoweredObjects) 
                        { 
                            targetNetwork.myPoweredObjects.Add(machRef); 
                            machRef.SetPowerNetwork(targetNetworkId); 
                        }
                        _tempPoweredObjects.Clear();
                        
                        MarkPowerNetworkEmpty(net);
                    }
                }

                // 3. Add batched conduits to the target network
                foreach (var idx in _conduitBatch)
                {
                    // Batch conduits join the target along with the machines they support.
                    ref var conduit = ref allConduits[idx];
                    targetNetwork.myConduits.Add(idx);
                    conduit.UpdatePowerNetwork(targetNetworkId);
                    
                    var connectedMachines = allConduits[idx].connectedMachines;
                    for (int i = 0; i < connectedMachines.Count; i++)
                    {
                        var machRef = connectedMachines[i];
                        targetNetwork.myPoweredObjects.Add(machRef);
                        machRef.SetPowerNetwork(targetNetworkId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds pn so that it holds exactly what is reachable from startingConduitId. Previously
    /// powered objects that are no longer reached have their network reset to -1.
    /// </summary>
    public void ResetForConduit(int startingConduitId, PowerNetwork pn)
    {
        pn.myConduits.Clear();
        // The old object set is saved before clearing, so that the objects left behind can be
        // found afterwards.
        _prevObjects.Clear();
        _prevObjects.UnionWith(pn.myPoweredObjects);
        pn.myPoweredObjects.Clear();
        AddConduitChain(startingConduitId, pn);
        _prevObjects.ExceptWith(pn.myPoweredObjects);
        foreach (var machine in _prevObjects)
        {
            machine.SetPowerNetwork(-1, true);
        }
        _prevObjects.Clear();
    }

    /// <summary>
    /// Breadth-first walk over orthogonal and diagonal links that adds each reached conduit and its
    /// supported machines to pn. _tempConduits keeps any index from being queued twice.
    /// </summary>
    public void AddConduitChain(in int startingConduitId, PowerNetwork pn)
    {
        _tempConduits.Clear();
        _pendingConduits.Clear();

        _tempConduits.Add(startingConduitId);
        _pendingConduits.Enqueue(startingConduitId);
        while (_pendingConduits.Count > 0)
        {
            int powerConduitIndex = _pendingConduits.Dequeue();
            // A conduit already in pn is neither updated nor expanded again; ResetForConduit
            // clears pn first, so its full chain is walked.
            if (pn.myConduits.Add(powerConduitIndex))
            {
                ref var conduit = ref allConduits[powerConduitIndex];
                conduit.UpdatePowerNetwork(pn.id);

                var connectedMachines = conduit.connectedMachines;
                for (int i = 0; i < connectedMachines.Count; i++)
                {
                    var machRef = connectedMachines[i];
                    pn.myPoweredObjects.Add(machRef);
                    machRef.SetPowerNetwork(pn.id, false);
                }

                foreach (var connectedConduitIndex in conduit.connectedPowerNodes)
                {
                    if (_tempConduits.Add(connectedConduitIndex))
                    {
                        _pendingConduits.Enqueue(connectedConduitIndex);
                    }
                }

                foreach (var connectedConduitIndex in conduit.diagonalConnections)
                {
                    if (_tempConduits.Add(connectedConduitIndex))
                    {
                        _pendingConduits.Enqueue(connectedConduitIndex);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Resets the network's references and returns its id to the free list. No duplicate check is
    /// made here, unlike MarkHighVoltageNetworkEmpty.
    /// </summary>
    public void MarkPowerNetworkEmpty(int id)
    {
        powerNetworks[id].ResetPowerNetworkReferences();
        availablePowerNetworkSlots.Add(id);
    }

    /// <summary>
    /// Returns a recycled network object that keeps its slot id, growing the pool when no slot is
    /// free.
    /// </summary>
    public PowerNetwork CreateNewPowerNetwork()
    {
        if (availablePowerNetworkSlots.Count == 0)
        {
            ExpandPowerNetwork();
        }

        // The head of the free list is removed and its network returned. That list is not sorted,
        // so this is not necessarily the lowest id.
        var index = WELVEREL_Utils.First(availablePowerNetworkSlots);
        availablePowerNetworkSlots.RemoveAt(0);
        return powerNetworks[index];
    }

    /// <summary>
    /// The pool grows by five slots at a time: from length 0, ids 0 to 4 are created, reset and
    /// listed as free.
    /// </summary>
    private void ExpandPowerNetwork()
    {
        int oldAmt = powerNetworks.Length;
        Array.Resize(ref powerNetworks, oldAmt + 5);
        for (var index = oldAmt; index < powerNetworks.Length; index++)
        {
            var powerNetwork = new PowerNetwork(index);
            powerNetwork.ResetPowerNetworkReferences();
            powerNetworks[index] = powerNetwork;
            availablePowerNetworkSlots.Add(index);
        }
    }

    /// <summary>
    /// Rebuilds the parent/child grouping of power networks that high-voltage networks join. Each
    /// group's parent is the lowest network id among its members.
    /// </summary>
    private void CombinePowerNetworkGroups()
    {
        _cachedAssociatedNetworks.Clear();
        
        // Every network starts as its own parent and its own only child, so networks that no
        // high-voltage network joins stay ungrouped.
        for (int i = 0; i < powerNetworks.Length; i++)
        {
            powerNetworks[i].childNetworks.Clear();
            powerNetworks[i].childNetworks.Add(powerNetworks[i].id);
            powerNetworks[i].parentNetwork = powerNetworks[i].id;
        }
        
        // Only in-use high-voltage networks with at least two steppers can join separate power
        // networks.
        for (int i = 0; i < hvNetworks.Length; i++)
        {
            if (availableHighVoltageNetworkSlots.Contains(i))
            {
                continue;
            }
            ref HighVoltageNetwork hvn = ref hvNetworks[i];
            if (hvn.voltageSteppers.Count > 1)
            {
                _cachedAssociatedNetworks.Clear();
                for (int j = 0; j < hvn.voltageSteppers.Count; j++)
                {
                    ref var step = ref hvn.voltageSteppers[j].Get();
                    if (step.powerInfo.powerNetwork >= 0)
                    {
                        int powerNetwork = step.powerInfo.powerNetwork;
                        _cachedAssociatedNetworks.Add(powerNetwork);
                        // The current parent is included as well, so a network already grouped by
                        // an earlier high-voltage network pulls its whole group in.
                        if (powerNetworks[powerNetwork].parentNetwork != powerNetwork)
                        {
                            _cachedAssociatedNetworks.Add(powerNetworks[powerNetwork].parentNetwork);
                        }
                    }
                }

                // For example, steppers on networks 5 and 2 make 2 the parent of {2, 5}. A later
                // high-voltage network joining 5 and 8 collects {5, 2, 8}, and 8 then moves under
                // 2 too.
                if (_cachedAssociatedNetworks.Count > 1)
                {
                    int bestId = int.MaxValue;

                    foreach (var associatedID in _cachedAssociatedNetworks)
                    {
                        if (associatedID < bestId)
                           bestId = associatedID;
                    }
                    
                    powerNetworks[bestId].parentNetwork = bestId;

                    // After the best id is removed, the set holds only the networks whose children
                    // move to it.
                    _cachedAssociatedNetworks.Remove(bestId);

                    // Each merged network's child list is emptied, so only the parent lists the
                    // group.
                    foreach (var associatedID in _cachedAssociatedNetworks)
                    {
                        foreach (var childNetwork in powerNetworks[associatedID].childNetworks)
                        {
                            powerNetworks[childNetwork].parentNetwork = bestId;
                            powerNetworks[bestId].childNetworks.Add(childNetwork);
                        }
                        
                        powerNetworks[associatedID].childNetworks.Clear();
                    }
                }
                
                
            }
        }
    }
    
    /// <summary>
    /// Unlike the power network free list, this list stays sorted without duplicates, so
    /// CreateNewHighVoltageNetwork always takes the lowest free id.
    /// </summary>
    public void MarkHighVoltageNetworkEmpty(int id)
    {
        hvNetworks[id].ResetHighVoltageNetworkReferences();
        if (!availableHighVoltageNetworkSlots.Contains(id))
        {
            availableHighVoltageNetworkSlots.Add(id);
            availableHighVoltageNetworkSlots.Sort();
        }
    }

    /// <summary>
    /// Returns a reset high-voltage network from the free list, growing the pool by five when none
    /// is free.
    /// </summary>
    public HighVoltageNetwork CreateNewHighVoltageNetwork()
    {
        if (availableHighVoltageNetworkSlots.Count == 0)
        {
            ExpandHighVoltageNetwork();
        }

        var index = WELVEREL_Utils.First(availableHighVoltageNetworkSlots);
        availableHighVoltageNetworkSlots.RemoveAt(0);
        return hvNetworks[index];
    }

    private void ExpandHighVoltageNetwork()
    {
        int oldAmt = hvNetworks.Length;
        System.Array.Resize(ref hvNetworks, oldAmt + 5);
        for (var index = oldAmt; index < hvNetworks.Length; index++)
        {
            var hvNetwork = new HighVoltageNetwork(index);
            hvNetwork.ResetHighVoltageNetworkReferences();
            hvNetworks[index] = hvNetwork;
            availableHighVoltageNetworkSlots.Add(index);
        }
    }

    /// <summary>
    /// Finds every high-voltage network the new cable touches through its two endpoint owners and
    /// its in-use ports. The one with the most machines is kept and the rest are freed, and the
    /// winner then expands from the cable.
    /// </summary>
    public void HandleNewHvcConnection(ref HighVoltageCableInstance cableInst)
    {
        // Duplicates collapse in the set, and -1 marks an endpoint or port with no network.
        HashSet<int> connectedNetwork = new HashSet<int>();
        for (var cable = 0; cable < 2; cable++)
        {
            GenericMachineInstanceRef connPointMachine = cable == 0 ? cableInst.startConn.owner : cableInst.endConn.owner;
            if (connPointMachine.IsValid())
            {
                connectedNetwork.Add(connPointMachine.GetPowerInfo().hvNetwork);
            }
        }

        // Ports that are in use add the network of the cable attached to them.
        for (var index = 0; index < cableInst.gridInfo.hvcPorts.Length; index++)
        {
            ref var port = ref cableInst.gridInfo.hvcPorts[index];
            if (port.status == HVCPortStatus.InUse)
            {
                connectedNetwork.Add(port.connectedCable.GetPowerInfo().hvNetwork);
            }
        }

        if (connectedNetwork.Contains(-1))
        {
            connectedNetwork.Remove(-1);
        }

        // For example, networks 1 (4 machines) and 3 (9 machines) make 3 the winner; equal counts
        // keep whichever the set yields first.
        int winningNetwork = -1;
        foreach (var connNetwork in connectedNetwork)
        {
            if (connNetwork != -1)
            {
                if (winningNetwork == -1 || hvNetworks[connNetwork].machines.Count > hvNetworks[winningNetwork].machines.Count)
                {
                    winningNetwork = connNetwork;
                }
            }
        }

        // Losing networks are reset before the winner expands, so their former members can be
        // claimed by it.
        foreach (var connNetwork in connectedNetwork)
        {
            if (connNetwork != -1 && connNetwork != winningNetwork)
            {
                MarkHighVoltageNetworkEmpty(connNetwork);
            }
        }

        HighVoltageNetwork hvn;
        // A cable touching no network starts a new one.
        if (winningNetwork < 0)
        {
            hvn = CreateNewHighVoltageNetwork();
        }
        else
        {
            hvn = hvNetworks[winningNetwork];
        }
        hvn.ExpandFrom(cableInst.CreateGenericRef());
    }
    
    /// <summary>
    /// The break is handed to the network the machine belonged to; prevNetwork must be a valid
    /// index.
    /// </summary>
    public void HandleBreakHvcConnection(GenericMachineInstanceRef machineRef, int prevNetwork)
    {
        hvNetworks[prevNetwork].HandleBreak(machineRef);
    }

    /// <summary>
    /// Returns the parent power network that CombinePowerNetworkGroups assigned to a stepper of
    /// this high-voltage network, or -1 when the id is out of range, there are no steppers, or no
    /// stepper is on a power network.
    /// </summary>
    public int GetParentPowerNetworkForHighVoltage(int hvNetwork)
    {
        if (hvNetwork < 0 || hvNetwork >= hvNetworks.Length)
        {
            return -1;
        }
        
        HighVoltageNetwork hvN = hvNetworks[hvNetwork];
        if (hvN.voltageSteppers.Count == 0)
        {
            return -1;
        }
        int hvPn = -1;
        for (int i = hvN.voltageSteppers.Count - 1; i >= 0; i--) // reverse to prioritize power networks with adjacent connection to hvn to reduce lag
        {
            var step = hvN.voltageSteppers[i].GetPowerInfo().powerNetwork;
            if (step >= 0)
            {
                // The first stepper found with a network decides; its network's parent is
                // returned, not the network itself.
                hvPn = PowerNetwork.GetNetwork(step).parentNetwork;
                break;
            }
        }

        return hvPn;
    }

    /// <summary>
    /// Yields 0 when no parent power network exists; otherwise it is that parent's accumulated
    /// energy.
    /// </summary>
    public float GetAccumulatorEnergyAvailableForHighVoltageNetwork(int hvNetwork)
    {
        int hvPn = GetParentPowerNetworkForHighVoltage(hvNetwork);

        return hvPn < 0 ? 0 : PowerNetwork.GetNetwork(hvPn)._totalAccumEnergy;
    }

    /// <summary>
    /// Fails without draining when no parent exists; otherwise it returns the result of the
    /// parent's TryDrainEnergy.
    /// </summary>
    public bool DrawAccumulatorPowerForHighVoltageNetwork(int hvNetwork, float energyUsed)
    {
        int hvPn = GetParentPowerNetworkForHighVoltage(hvNetwork);
        return hvPn >= 0 && PowerNetwork.GetNetwork(hvPn).TryDrainEnergy(energyUsed);
    }
    
    /// <summary>
    /// Drains energy from all active accumulators together, not per network. A request larger than
    /// the total fails with nothing drained, whatever forcePowerSurge is set to, and the flag only
    /// adds a log entry.
    /// </summary>
    public bool DrawAccumulatorPower(float energyUsed, bool forcePowerSurge)
    {
        if (energyUsed > GetCurrentAccumulatorEnergy())
        {
            if (!forcePowerSurge)
                return false;
            
            // The surge path only logs and returns false.
            Debug.LogError("Pretend a power surge happened!");
            return false;
        }

        // Accumulators are drained in list order, each emptied fully until the rest fits. For
        // example, 50 from stores of 30 and 40 leaves 0 and 20.
        MachineManager.instance.GetMachineList<AccumulatorInstance, AccumulatorDefinition>(MachineTypeEnum.Accumulator).RunFunctionOnAllActiveInOrder
            ((ref AccumulatorInstance inst) =>
            {
                if (energyUsed > 0)
                {
                    // When a store equals the remaining demand, the else branch empties it and
                    // brings the demand to zero.
                    if (inst.storedEnergy > energyUsed)
                    {
                        inst.storedEnergy -= energyUsed;
                        energyUsed = 0;
                    }
                    else
                    {
                        energyUsed -= inst.storedEnergy;
                        inst.storedEnergy = 0;
                    }
                }
            });

        return true;
    }

    /// <summary>
    /// Sums storedEnergy over active accumulators through a closure on ret; it returns 0 when there
    /// are none.
    /// </summary>
    public float GetCurrentAccumulatorEnergy()
    {
        float ret = 0f;
        MachineManager.instance.GetMachineList<AccumulatorInstance, AccumulatorDefinition>(MachineTypeEnum.Accumulator).RunFunctionOnAllActive((ref AccumulatorInstance inst) => ret += inst.storedEnergy);
        return ret;
    }

    /// <summary>
    /// Sums maxCapacity over active accumulators in the same way.
    /// </summary>
    public float GetMaxAccumulatorCapacity()
    {
        float ret = 0f;
        MachineManager.instance.GetMachineList<AccumulatorInstance, AccumulatorDefinition>(MachineTypeEnum.Accumulator).RunFunctionOnAllActive((ref AccumulatorInstance inst) => ret += inst.maxCapacity);
        return ret;
    }

    /// <summary>
    /// Returns the value summed during the last UpdatePowerNetworks, and 0 before any update.
    /// </summary>
    public float GetAccumulatorGainPerSecond()
    {
        return _lastAccumGain;
    }
}
