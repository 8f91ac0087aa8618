/*
 * Keeps every simulated machine in one list per machine type, with the slot in typeBasedLists
 * given by the MachineTypeEnum value, plus an id-to-reference dictionary so a stored id can be
 * turned back into a live reference. Init clears state, lets each machine definition among the
 * game resources register its list, fills the slots left empty and records which types carry each
 * port kind. After that, Add and Destroy keep the lists and idLookup in step, and the many Get
 * helpers just forward a reference's index to the list in its type slot. UpdateAll advances the
 * simulation by one fixed tick, UpdateVisuals drives the per-frame visibility, port, matrix, GPU
 * and audio work, and CloneTo copies simulation state into another manager.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using GPUInstancer;
using PropStreaming;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;

[Serializable]
public class MachineManager
{
    /// <summary>
    /// Simulation tick counter: UpdateAll adds one per incrementing step of TICK_SIZE seconds, and
    /// QueueUpActions and CloneTo read it.
    /// </summary>
    public int curTick;
    public int myIndex;
    public uint nextIdToUse { get => _nextIdToUse; set => _nextIdToUse = value; }
    /// <summary>
    /// Post-increment hands out the current value and then advances it, so after Init the first id
    /// is 1 and 0 stays unused; GetRefFromId and VerifyRef treat id 0 as no instance.
    /// </summary>
    public uint CreateNewInstanceId()
    {
        return _nextIdToUse++;
    }
    public int lastActionQueued { get => _lastActionQueued; }
    private int _lastActionQueued = -1;

    /// <summary>
    /// Slot index equals the MachineTypeEnum value; Init leaves slot 0 null and every loop that
    /// calls into the lists starts at 1 or stops before 0.
    /// </summary>
    public IMachineList[] typeBasedLists = new IMachineList[34];

    /// <summary>
    /// Written by both Add overloads and emptied by Destroy; Init may swap this dictionary for the
    /// one held by the static instance.
    /// </summary>
    public Dictionary<uint, IMachineInstanceRef> idLookup = new Dictionary<uint, IMachineInstanceRef>();

    public List<DebugMachineInstance> debugActiveMachines = new List<DebugMachineInstance>();

    public PowerState powerState = new PowerState();
	public TechTreeState techTreeState = new TechTreeState();
    public PendingVoxelChanges pendingVoxelChanges = new PendingVoxelChanges();
    public MultiplayerGameState multiplayerGameState = new MultiplayerGameState();

    private uint _nextIdToUse = 1;

    /// <summary>
    /// Cleared at the end of every UpdateAll and copied into the target by CloneTo.
    /// </summary>
    public HashSet<int> modifiedGridChunks = new HashSet<int>();
    /// <summary>
    /// 1/64 s = 0.015625 s, so 64 incrementing UpdateAll calls make one simulated second; it is the
    /// dt handed to the power and multiplayer updates.
    /// </summary>
    public const float TICK_SIZE = 1f / 64f;

    public static MachineManager instance = null;
    /// <summary>
    /// Returned by the untyped GetRefFromId when the id is 0 or unknown; its type is NONE.
    /// </summary>
    public static readonly IMachineInstanceRef INVALID_REFERENCE = new MachineInstanceRef<SmelterInstance>(MachineTypeEnum.NONE);

    #region shared variables

    private string[] _profilerVisualStrings;
    private string[] _profilerStrings;

    /// <summary>
    /// Built by RegisterAll with one row per port type index, each holding the type slots whose
    /// list reports HasPorts for that port type; UpdateVisuals reads only its Length to size
    /// requiresRebuild.
    /// </summary>
    private int[][] _portTypeUpdates;

    private Vector3 _lastPlayerPos;
    public int playerChunkColIndex;
    /// <summary>
    /// Set by MarkAxlesForRebuild, ORed into the axle rebuild decision in UpdateVisuals and cleared
    /// there afterwards, so a request lasts for exactly one visual update.
    /// </summary>
    private bool forceAxlesToRebuild;

    #endregion

    public void Init()
    {
        modifiedGridChunks = new HashSet<int>();

        // A far-off sentinel position for the last known player position; CloneTo copies it into
        // the target.
        _lastPlayerPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        playerChunkColIndex = 0;

        _profilerStrings = new string[34];

        _profilerVisualStrings = new string[34];

        // Names are built once per type slot, e.g. "{type} Update", rather than formatted again
        // each frame.
        for (int i = 0; i < typeBasedLists.Length; i++)
        {
            typeBasedLists[i] = null;

            _profilerStrings[i] = $"{(MachineTypeEnum)i} Update";
            _profilerVisualStrings[i] = $"{(MachineTypeEnum)i} Visuals Update";
        }

        // Ids restart at 1 together with the cleared dictionary.
        idLookup.Clear();
        _nextIdToUse = 1;

		// Definitions create their lists first; only then are runtime override settings applied,
		// walking the same resource list.
		RegisterAll();

		InitializeMachineRuntimeSettings();

		// Slot 0 is skipped here, so it stays null after Init.
		for (int i = 1; i < typeBasedLists.Length; i++)
        {
            if (typeBasedLists[i] == null)
            {
                // The switch only decides whether to warn: the four listed types are expected to
                // have no definition, but every empty slot, warned about or not, receives the list
                // below.
                switch ((MachineTypeEnum)i)
                {
                    case MachineTypeEnum.ResourceGate:
                    case MachineTypeEnum.Floor:
                    case MachineTypeEnum.LightningRod:
                    case MachineTypeEnum.Nexus:
                        break;
                    default:
                        Debug.LogWarning($"No definition found to initialize machine list of type {(MachineTypeEnum)i}");
                        break;
                }

                // Without a list here, ResetMachineListRefs, UpdateAll, UpdateVisuals and the
                // other loops that call every slot from 1 upward with no null check would throw on
                // an empty slot.
                typeBasedLists[i] = new MachineInstanceList<LightStickInstance, LightStickDefinition>();
            }
        }

        // When a different manager is already the static instance, this one shares that instance's
        // id dictionary in place of the one just cleared, so lookups through either manager see
        // the same entries.
        if (!ReferenceEquals(instance, this) && instance != null)
        {
            idLookup = instance.idLookup;
        }

        techTreeState.Init();
    }

    /// <summary>
    /// Each definition calls back into Register with its concrete instance and definition types;
    /// the first conveyor definition whose builder prefab is a ConveyorVisuals becomes the shared
    /// ConveyorBuilder prefab, and later ones leave it unchanged.
    /// </summary>
    public void RegisterAll()
    {
	    foreach (var resourceInfo in GameDefines.instance.resources)
	    {
		    var def = resourceInfo as IMachineDefinition;
		    if (def != null)
		    {
			    def.Register(this);
			    var convName = resourceInfo as ConveyorDefinition;
			    if (convName != null)
			    {
				    var visualPrefab = convName.rawBuilderPrefab as ConveyorVisuals;
				    if (visualPrefab != null)
				    {
					    if (ConveyorBuilder.prefabReference == null)
					    {
						    ConveyorBuilder.prefabReference = visualPrefab;
					    }
				    }
			    }
		    }
	    }

	    // Every filled slot is passed to MapMarkerOverlapHelper, which starts from an empty shared
	    // prefab set.
	    var _sharedMapMarkerPrefabs = new HashSet<GPUInstancerPrefabPrototype>();
	    var typesToUpdate = new List<int>();
	    for (int i = 0; i < typeBasedLists.Length; i++)
	    {
		    if (typeBasedLists[i] != null)
		    {
			    typesToUpdate.Add(i);
		    }
	    }

	    MapMarkerOverlapHelper(_sharedMapMarkerPrefabs, new List<int>(), typesToUpdate);

	    // For each port type index from 0 to 4, the filled slots whose list has ports of that type
	    // are gathered; typesToUpdate is reused, so ToArray takes a copy of each row.
	    _portTypeUpdates = new int[5][];
	    for (int i = 0; i < 5; i++)
	    {
		    typesToUpdate.Clear();
		    for (int j = 0; j < typeBasedLists.Length; j++)
		    {
			    if (typeBasedLists[j] != null)
			    {
				    if (typeBasedLists[j].HasPorts((PortType)i))
				    {
					    typesToUpdate.Add(j);
				    }
			    }
		    }

		    _portTypeUpdates[i] = typesToUpdate.ToArray();
	    }
    }

    public void InitializeMachineRuntimeSettings()
    {
	    foreach (var resourceInfo in GameDefines.instance.resources)
	    {
		    if (resourceInfo is IMachineDefinition def)
		    {
			    def.InitOverrideSettings();
		    }
	    }
    }

    /// <summary>
    /// Walks toCheck, letting each list fold its map markers into curSet and note overlapping types
    /// in overlaps. A list that leaves curSet empty is dropped; one whose call returns true is
    /// dropped and the walk restarts with the same set and overlaps. After a full pass, the
    /// overlapping types are removed, the set is cleared and the walk recurses with a fresh overlap
    /// list for whatever types remain.
    /// </summary>
    private void MapMarkerOverlapHelper(HashSet<GPUInstancerPrefabPrototype> curSet, List<int> overlaps, List<int> toCheck)
    {
	    for (int i = 0; i < toCheck.Count; i++)
	    {
		    int j = toCheck[i];
		    bool foundMatchingSmaller = typeBasedLists[j].UpdateSharedMapMarkerList(curSet, overlaps);
		    if (curSet.Count == 0)
		    {
			    // Decrementing i after RemoveAt keeps the element that shifts down into position i
			    // from being skipped.
			    toCheck.RemoveAt(i--);
		    }
		    else if (foundMatchingSmaller)
		    {
			    toCheck.RemoveAt(i);
			    MapMarkerOverlapHelper(curSet, overlaps, toCheck);
			    return;
		    }
	    }

	    for (int i = 0; i < overlaps.Count; i++)
	    {
		    toCheck.Remove(overlaps[i]);
	    }

	    curSet.Clear();
	    if (toCheck.Count > 0)
	    {
		    MapMarkerOverlapHelper(curSet, new List<int>(), toCheck);
	    }
    }

    /// <summary>
    /// Slot 0 (NONE) is refused with an error, and the first definition for a slot creates the
    /// list. A later definition for a filled slot leaves the existing list in place; an error is
    /// logged only when the stored source definition reports a different instance type.
    /// </summary>
    public void Register<T, V>(V newThing) where T : struct, IMachineInstance<T, V> where V : MachineDefinition<T, V>
    {
	    var ind = (int)newThing.GetInstanceType();
	    if (ind == 0)
			Debug.LogError($"Tried to register {newThing} as {newThing.GetInstanceType()} for {typeof(T).Name}");
	    else if (typeBasedLists[ind] == null)
		    typeBasedLists[ind] = newThing.GenerateMachineList();
	    else if (typeBasedLists[ind].GetSourceDef().GetInstanceType() != newThing.GetInstanceType())
	    {
		    var def = typeBasedLists[ind].GetSourceDef();
		    Debug.LogError($"Tried to register {newThing} as {newThing.GetInstanceType()} for {typeof(T).Name} when previously set as " +
		                   $"{def.GetInstanceType()} from {def}");    
	    }
    }

    /// <summary>
    /// Walks from the last slot down to 1, so slot 0 is never touched.
    /// </summary>
    public void ResetMachineListRefs()
    {
	    for (int i = typeBasedLists.Length - 1; i > 0; i--)
	    {
		    typeBasedLists[i].RefreshListRefs();
	    }
    }

    /// <summary>
    /// On success, the list stores the instance under the given id and the returned reference is
    /// filed in idLookup under its instanceId. If the slot holds no list of exactly
    /// MachineInstanceList&lt;T, V&gt;, an error is logged, and the local copy gets index -1 and
    /// instanceId 0, so its reference fails VerifyRef.
    /// </summary>
    public MachineInstanceRef<T> Add<T, V>(T newInstance, uint newId) where T : struct, IMachineInstance<T, V>
	    where V : MachineDefinition<T, V>
    {
	    ref var info = ref newInstance.GetCommonInfo();
	    var ind = (int)info.typeIndex;
		var list = typeBasedLists[ind] as MachineInstanceList<T, V>;
		if (list != null)
		{
			var retVal = list.Add(ref newInstance, newId);
			idLookup[retVal.instanceId] = retVal;
			return retVal;
		}
		Debug.LogError($"Failed to add instance of type {typeof(T).Name} and defType {typeof(V).Name} using " +
		               $"list '{typeBasedLists[ind]}' and value `{newInstance}`");			
		info.index = -1;
		info.instanceId = 0;
		return newInstance.CreateRef();
    }
    
	/// <summary>
	/// Same as the overload above, except no id is passed and the list's own Add supplies one.
	/// </summary>
	public MachineInstanceRef<T> Add<T, V>(T newInstance) where T : struct, IMachineInstance<T, V> where V : MachineDefinition<T, V>
    {
	    ref var info = ref newInstance.GetCommonInfo();
	    var ind = (int)info.typeIndex;
		var list = typeBasedLists[ind] as MachineInstanceList<T, V>;
		if (list != null)
		{
			var retVal = list.Add(ref newInstance);
			idLookup[retVal.instanceId] = retVal;
			return retVal;
		}
		Debug.LogError($"Failed to add instance of type {typeof(T).Name} and defType {typeof(V).Name} using " +
		               $"list '{typeBasedLists[ind]}' and value `{newInstance}`");			
		
		info.index = -1;
		info.instanceId = 0;
		return newInstance.CreateRef();
    }
	/// <summary>
	/// Id 0 is never looked up; any miss returns false with INVALID_REFERENCE.
	/// </summary>
	public bool GetRefFromId(uint index, out IMachineInstanceRef ret)
	{
		if (index > 0 && idLookup.TryGetValue(index, out ret))
			return true;
		
		ret = INVALID_REFERENCE;
		return false;
	}
	
	/// <summary>
	/// The stored reference is converted with AsGeneric; a miss gives the generic invalid
	/// reference.
	/// </summary>
	public bool GetGenericRefFromId(uint index, out GenericMachineInstanceRef ret)
	{
		if (index > 0 && idLookup.TryGetValue(index, out var value))
		{
			ret = value.AsGeneric();
			return true;
		}

		ret = GenericMachineInstanceRef.INVALID_REFERENCE;
		return false;
	}

	/// <summary>
	/// Cast&lt;T&gt; is applied to whatever reference is stored; on a miss a fresh NONE-typed
	/// reference is returned.
	/// </summary>
	public bool GetRefFromId<T>(uint index, out MachineInstanceRef<T> ret) where T : struct, IMachineInstance<T>
	{
		if (index > 0 && idLookup.ContainsKey(index))
		{
			ret = idLookup[index].Cast<T>();
			return true;
		}

		ret = new MachineInstanceRef<T>(MachineTypeEnum.NONE);
		return false;
	}
	
	/// <summary>
	/// References with id 0 or that fail IsValid are rejected before any list is indexed; otherwise
	/// the type slot's list checks that the index still holds that instance id.
	/// </summary>
	public bool VerifyRef(in GenericMachineInstanceRef miRef)
	{
		if (miRef.instanceId == 0 || !miRef.IsValid())
			return false;
		
		return typeBasedLists[(int)miRef.typeIndex].VerifyIndex(miRef.index, miRef.instanceId);
	}

	public bool VerifyRef<T>(in MachineInstanceRef<T> miRef) where T : struct, IMachineInstance<T>
	{
		if (miRef.instanceId == 0 || !miRef.IsValid())
			return false;

		return typeBasedLists[(int)miRef.typeIndex].VerifyIndex(miRef.index, miRef.instanceId);
	}

	/// <summary>
	/// The cast is a hard cast, so a slot holding another list type throws InvalidCastException;
	/// the result is a ref into list storage, so writes through it change the stored machine.
	/// </summary>
	public ref T Get<T, V>(int index, MachineTypeEnum typeVal) where T : struct, IMachineInstance<T, V> where V : MachineDefinition<T, V>
	{
		return ref ((MachineInstanceList<T, V>)typeBasedLists[(int)typeVal]).GetIndex(index);
	}

	public ref T Get<T>(MachineInstanceRef<T> miref) where T : struct, IMachineInstance<T>
	{
		return ref ((ITypedMachineList<T>)typeBasedLists[(int)miref.typeIndex]).GetIndex(miref.index);
	}

	public ref T Get<T>(GenericMachineInstanceRef miref) where T : struct, IMachineInstance<T>
	{
		return ref ((ITypedMachineList<T>)typeBasedLists[(int)miref.typeIndex]).GetIndex(miref.index);
	}
    /// <summary>
    /// The id leaves idLookup before the list is consulted, even when the slot holds no matching
    /// typed list; this overload always asks for the erase animation.
    /// </summary>
    public void Destroy<T>(MachineInstanceRef<T> miref) where T : struct, IMachineInstance<T>
    {
	    idLookup.Remove(miref.instanceId);
	    if (typeBasedLists[(int)miref.typeIndex] is ITypedMachineList<T> listNotNull)
	    {
		    listNotNull.Destroy(miref.index, miref.instanceId, true);
	    }
	    else
	    {
		    Debug.LogError($"Failed to find any registered lists of type {miref.typeIndex}");
	    }
    }
    
    /// <summary>
    /// No type check here: the slot's list is called directly through the untyped interface, with
    /// the animation optional.
    /// </summary>
    public void Destroy(GenericMachineInstanceRef miref, bool showEraseAnimation = true)
    {
	    idLookup.Remove(miref.instanceId);
	    typeBasedLists[(int)miref.typeIndex].Destroy(miref.index, miref.instanceId, showEraseAnimation);
    }
    
    /// <summary>
    /// T1 may differ from T; the list in the reference's slot resolves the requested type.
    /// </summary>
    public ref T1 GetTyped<T1, T>(MachineInstanceRef<T> miref) where T1 : struct, IMachineInstance<T1> where T : struct, IMachineInstance<T>
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetTyped<T1>(miref.index);
    }
    public ref T GetTyped<T>(GenericMachineInstanceRef miref) where T : struct, IMachineInstance<T>
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetTyped<T>(miref.index);
    }
    public IUntypedMachineInstance GetReadonlyUntyped<T>(MachineInstanceRef<T> miref) where T : struct, IMachineInstance<T>
    {
	    return typeBasedLists[(int)miref.typeIndex].GetReadonlyUntyped(miref.index);
    }

    public BuilderInfo GetBuilderInfo<T>(MachineInstanceRef<T> miref) where T : struct, IMachineInstance<T>
    {
	    return typeBasedLists[(int)miref.typeIndex].GetBuilderInfo(miref.index);
    }

    public BuilderInfo GetBuilderInfo(GenericMachineInstanceRef miref)
    {
	    return typeBasedLists[(int)miref.typeIndex].GetBuilderInfo(miref.index);
    }

    public ref CommonMachineInfo GetCommonInfo<T>(MachineInstanceRef<T> miref) where T : struct, IMachineInstance<T>
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetCommonInfo(miref.index);
    }

    public ref CommonMachineInfo GetCommonInfo(GenericMachineInstanceRef miref)
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetCommonInfo(miref.index);
    }
    public ref GridInfo GetGridInfo<T>(MachineInstanceRef<T> miref) where T : struct, IMachineInstance<T>
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetGridInfo(miref.index);
    }

    public ref GridInfo GetGridInfo(GenericMachineInstanceRef miref)
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetGridInfo(miref.index);
    }
    
    /// <summary>
    /// outlineable is set to null first, so an invalid reference returns false with a null out
    /// value and no list call.
    /// </summary>
    public bool GetStreamedInstance(in GenericMachineInstanceRef miref, out IStreamedMachineInstance outlineable)
    {
	    outlineable = null;
	    return miref.IsValid() && typeBasedLists[(int)miref.typeIndex].GetStreamedInstance(miref.index, out outlineable);
    }
    
    public bool GetStreamedInstance<T>(in MachineInstanceRef<T> miref, out IStreamedMachineInstance outlineable) where T : struct, IMachineInstance<T>
    {
	    outlineable = null;
	    return miref.IsValid() && typeBasedLists[(int)miref.typeIndex].GetStreamedInstance(miref.index, out outlineable);
    }

    public ref PowerInfo GetPowerInfo<T>(MachineInstanceRef<T> miref) where T : struct, IMachineInstance<T>
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetPowerInfo(miref.index);
    }

    public ref PowerInfo GetPowerInfo(GenericMachineInstanceRef miref)
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetPowerInfo(miref.index);
    }

    public ref Inventory GetInventory<T>(MachineInstanceRef<T> miref, int inventoryNum) where T : struct, IMachineInstance<T>
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetInventory(miref.index, inventoryNum);
    }
    
    public ref Inventory GetInventory(GenericMachineInstanceRef miref, int inventoryNum)
    {
	    return ref typeBasedLists[(int)miref.typeIndex].GetInventory(miref.index, inventoryNum);
    }

    public void RefreshInventoryState(GenericMachineInstanceRef miref)
    {
	    typeBasedLists[(int)miref.typeIndex].RefreshInventoryState(miref.index);
    }
    
    public bool ValidateAddResources(GenericMachineInstanceRef miref, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
    {
	    return typeBasedLists[(int)miref.typeIndex].ValidateAddResources(miref.index, resId, inventoryIndex, out slotNum, validationType);
    }

    public MachineInstanceList<T, V> GetMachineList<T, V>(MachineTypeEnum type) where T : struct, IMachineInstance<T, V> where V : MachineDefinition<T, V>
    {
	    return typeBasedLists[(int)type] as MachineInstanceList<T, V>;
    }

    public IMachineList GetMachineList(MachineTypeEnum type)
    {
	    return typeBasedLists[(int)type];
    }

    /// <summary>
    /// Sums the array counts of slots 1 upward, so slot 0 is excluded.
    /// </summary>
    public int GetTotalMachineCount()
    {
	    var count = 0;
	    for (int i = typeBasedLists.Length - 1; i > 0; i--)
	    {
		    count += typeBasedLists[i].GetCurrentArrayCount();
	    }

	    return count;
    }
    
    /// <summary>
    /// Clears the visuals of every list in slots 1 through 33.
    /// </summary>
    public void ResetPersistentData()
    {
	    for (int i = 1; i < 34; i++)
	    {
		    typeBasedLists[i].ClearAllVisuals();
	    }
    }

    /// <summary>
    /// Copies each list's contents into the list already in the same slot of the target, passing
    /// keepVisualsData through, along with the tick, id counter, player position and power, tech
    /// tree, voxel and modified-chunk state. idLookup is not copied here.
    /// </summary>
    public void CloneTo(ref MachineManager target, bool keepVisualsData = false)
    {
	    target.curTick = curTick;
	    for (int i = 1; i < 34; i++)
	    {
		    typeBasedLists[i].CopyTo(target.typeBasedLists[i], keepVisualsData);
	    }

	    target._nextIdToUse = _nextIdToUse;
	    target._lastPlayerPos = _lastPlayerPos;
	    target.playerChunkColIndex = playerChunkColIndex;

	    powerState.CopyTo(ref target.powerState);
	    techTreeState.CopyTo(ref target.techTreeState);
	    target.pendingVoxelChanges.CopyFrom(pendingVoxelChanges);
	    WELVEREL_Utils.CopySimpleStructArray(ref target.modifiedGridChunks, in modifiedGridChunks);
    }

    /// <summary>
    /// Drains actionsToQueue completely, serialising each action for the client at curTick.
    /// Example: with _nextActionTick at -1 and actions for ticks 10 and 11, _nextActionTick becomes
    /// 10, both are enqueued and 11 is recorded as the last queued tick.
    /// </summary>
    public void QueueUpActions(Queue<NetworkActionInfo> actionsToQueue, Queue<NetworkActionInfo> _actionsToProcess, ref int _nextActionTick)
    {
	    while (actionsToQueue.Count > 0)
	    {
		    var action = actionsToQueue.Dequeue();
		    action.SerializeForClient(curTick);
            if (_nextActionTick < 0)
            {
                //start
                _nextActionTick = action.tick;
            }

            _actionsToProcess.Enqueue(action);
            FactorySimManager.instance._lastActionQueued = action.tick;
        }
    }
    
    /// <summary>
    /// Exactly one action is dequeued whatever tickNum is, and Queue.Dequeue throws if the queue is
    /// empty; the local player's pending entry for that action is cleared before the action runs.
    /// </summary>
    public void ProcessClientActionsForTick(int tickNum, Queue<NetworkActionInfo> _actionsToProcess)
    {
	    var action = _actionsToProcess.Dequeue();
	    Player.instance.networkedPlayer.ClearPendingAction(action.actionID, true);
	    action.ProcessOnClient();
    }
    
    /// <summary>
    /// When isIncrement is false, the power and multiplayer updates get dt 0 and curTick is left
    /// unchanged, so the pass refreshes state without advancing time.
    /// </summary>
    public void UpdateAll(bool isRefresh = true, bool isIncrement = true)
    {
	    GameState.instance.PrepForStateRefresh(isRefresh);
	    PowerState.instance.UpdatePowerNetworks(isIncrement ? TICK_SIZE : 0, isRefresh);
	    MultiplayerGameState.instance.Update(isIncrement ? TICK_SIZE : 0, isRefresh);

        if (isIncrement)
        {
            //note: this could actually put the client a little bit ahead of the server
            //might need to rescind the update if the server says there were no more changes
            curTick += 1;
        }

        // Slots 1 to 33 are updated in ascending order; NONE, LightningRod and the transfer-only
        // types are skipped.
        for (int i = 1; i < 34; i++)
        {
            switch ((MachineTypeEnum)i)
            {
                case MachineTypeEnum.NONE:
                case MachineTypeEnum.LightningRod:
                    continue;
                //skip updating transfer-only lists, their interactions are run elsewhere and do not
                //impact on basic updates
                case MachineTypeEnum.ResourceGate:
                case MachineTypeEnum.TransitCable:
                case MachineTypeEnum.TeleporterPad:
                case MachineTypeEnum.TransitPole:
                case MachineTypeEnum.HighVoltageCable:
                    continue;
            }

            typeBasedLists[i].UpdateAll(isIncrement, isRefresh);
        }

        // Cleared only after every list has updated, so all lists in this tick see the chunk
        // changes recorded since the previous tick.
        modifiedGridChunks.Clear();
		TechTreeState.instance.HandleEndOfFrame(isRefresh);
    }

    public void CopyVisuals(MachineManager other)
    {
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    typeBasedLists[i].CopyVisuals(other.typeBasedLists[i]);
	    }
    }

    /// <summary>
    /// Returns early while a flow transition is under way and voxels have not finished
    /// initialising, which leaves the zero-cleared entries that UpdateVisuals allocated untouched.
    /// </summary>
    public void HandleOcclusionChanges(NativeArray<VisibilityData> changedIndices)
    {
	    if (FlowManager.isTransitioning && !VoxelManager.finishedInit)
		    return;
	    
	    FactorySimManager.instance.CheckRebuildMapsAndVisibility(out var rebuildMap, out var needsSunCheck);
	    var occlusionData = VoxelChunkOcclusionManager.instance.occlusionData;
	    var allInRenderRanges = CollectionHelper.CreateNativeArray<bool>(occlusionData.Length, GameLogic.PerFrameAllocator.Handle,
		    NativeArrayOptions.UninitializedMemory);
	    var allIsVisible = CollectionHelper.CreateNativeArray<bool>(occlusionData.Length, GameLogic.PerFrameAllocator.Handle,
		    NativeArrayOptions.UninitializedMemory);
	    var allInCollidersRange = CollectionHelper.CreateNativeArray<bool>(occlusionData.Length, GameLogic.PerFrameAllocator.Handle,
		    NativeArrayOptions.UninitializedMemory);

	    // Occlusion flags are copied into three bool arrays, one entry per occlusion data element,
	    // for the visibility jobs to read.
	    for (int i = 0; i < occlusionData.Length; i++)
	    {
		    allInRenderRanges[i] = occlusionData[i].inVisibleRangeOfPlayer;
		    allIsVisible[i] = occlusionData[i].isVisible;
		    allInCollidersRange[i] = occlusionData[i].inCollidersRangeOfPlayer;
	    }

	    var mapDependencies = new NativeList<JobHandle>(Allocator.Temp);
	    //calculate indices for changed elements for optimization purposes
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    // Each type slot gets nine fresh per-frame lists, so no change data carries over from
		    // an earlier frame.
		    changedIndices[i] = new VisibilityData(new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle),
			    new NativeList<int>(GameLogic.PerFrameAllocator.Handle));
		    
		    typeBasedLists[i].ScheduleVisibilityCalculationJobs(allInRenderRanges, allIsVisible,
			    allInCollidersRange, ref WELVEREL_Utils.GetElementByRef(changedIndices, i));
	    }
	    
	    // Flushes the visibility jobs to the worker threads before the second scheduling pass adds
	    // index jobs.
	    JobHandle.ScheduleBatchedJobs();
	    
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    typeBasedLists[i].ScheduleUpdateIndicesJobs(ref WELVEREL_Utils.GetElementByRef(changedIndices, i));
		    // need to ensure that all indexes are in memory for processing the visual updates on the main thread, or we get some bad visuals
		    // technically does not need to block things, but for safety we must for sure at least here
		    mapDependencies.Add(changedIndices[i].MapDependency);
		    mapDependencies.Add(changedIndices[i].ColliderDependency);
		    mapDependencies.Add(changedIndices[i].VisibilityDependency);
	    }
	    
	    //ensure all index and map lookups finish running on the job thread
	    JobHandle.CompleteAll(mapDependencies.AsArray());
	    
	    //finish computing indices and run synchronous analysis to 
	    //schedule visual updates etc
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    // Runs on the main thread only after the map, collider and visibility jobs of every
		    // slot have completed.
		    typeBasedLists[i].SynchronizeVisualChanges(rebuildMap, needsSunCheck, ref WELVEREL_Utils.GetElementByRef(changedIndices, i));
	    }
    }

    /// <summary>
    /// Per-frame order: visibility changes, hologram animations, power status, port rebuild
    /// marking, map refresh checks, local matrix updates and jobs, GPU data pushes, world matrix
    /// updates, port drawing, audio intensity and multiplayer visuals.
    /// </summary>
    public void UpdateVisuals(float dt)
    {
	    var changedIndices = CollectionHelper.CreateNativeArray<VisibilityData>(typeBasedLists.Length, GameLogic.PerFrameAllocator.Handle,
		    NativeArrayOptions.ClearMemory);

	    HandleOcclusionChanges(changedIndices);

	    for (int i = 1; i < 34; i++)
	    {
		    typeBasedLists[i].UpdateHologramAnims(dt);
	    }

	    powerState.TrackPowerStatusChanges();

	    var requiresRebuild = new bool[_portTypeUpdates.Length];
	    
	    // Slot 7 is checked directly for inserter ports; conveyor ports are never forced here, and
	    // axles rebuild when requested or when a transit pole or depot changed its ports.
	    requiresRebuild[(int)PortType.Inserter] = typeBasedLists[7].NeedsToUpdatePorts();
	    requiresRebuild[(int)PortType.Conveyor] = false;
	    forceAxlesToRebuild = forceAxlesToRebuild || typeBasedLists[(int)MachineTypeEnum.TransitPole].NeedsToUpdatePorts() ||
	                          typeBasedLists[(int)MachineTypeEnum.TransitDepot].NeedsToUpdatePorts();
	    requiresRebuild[(int)PortType.Axle] = forceAxlesToRebuild;

	    // Any list that needs port updates sets rebuild for each port type it carries that is not
	    // yet set, so conveyor ports can still become true here.
	    for (int i = 1, iLen = typeBasedLists.Length; i < iLen; i++)
	    {
		    if (!typeBasedLists[i].NeedsToUpdatePorts())
			    continue;
		    
		    for (int j = 0; j < requiresRebuild.Length; j++)
		    {
			    if (requiresRebuild[j])
				    continue;
			    if (typeBasedLists[i].HasPorts((PortType)j))
			    {
				    requiresRebuild[j] = true;
			    }
		    }
	    }

	    // Every list carrying a rebuilt port type is marked, not just the lists that asked.
	    for (int i = 0; i < requiresRebuild.Length; i++)
	    {
		    if (requiresRebuild[i])
		    {
			    for (int j = 1, jL = typeBasedLists.Length; j < jL; j++)
			    {
				    //Marking all ports irrespective being for the correct building is okay
				    if (typeBasedLists[j].HasPorts((PortType)i))
				    {
					    typeBasedLists[j].MarkPortsForRebuild((PortType)i);
				    }
			    }
		    }
	    }

	    // The one-frame axle request is consumed here, after marking.
	    forceAxlesToRebuild = false;
	    GPUI_Manager.instance.ResetMultiMachineCounts(requiresRebuild);
	    
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    typeBasedLists[i].CheckIfMapNeedsRefresh(ref typeBasedLists);
	    }

	    // Zero-cleared per-slot update data is filled by the local matrix pass and read by the
	    // later scheduling and world matrix passes.
	    var updateData = new NativeArray<LocalMatrixUpdateData>(typeBasedLists.Length, Allocator.Temp, NativeArrayOptions.ClearMemory);
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    typeBasedLists[i].RunLocalMatrixVisualUpdate(dt, ref WELVEREL_Utils.GetElementByRef(changedIndices, i),
			    ref WELVEREL_Utils.GetElementByRef(updateData, i));
	    }
	    
	    //run local matrix job
	    var localMatrixJobs = new NativeList<JobHandle>(GameLogic.PerFrameAllocator.Handle);
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    typeBasedLists[i].ScheduleComputeMatrices(ref WELVEREL_Utils.GetElementByRef(updateData, i), localMatrixJobs);
	    }
	    JobHandle.ScheduleBatchedJobs();

	    var matrixJobDep = JobHandle.CombineDependencies(localMatrixJobs.AsArray());

	    // Every GPU mesh data entry starts with the combined matrix dependency, so any push
	    // scheduled on it waits for all local matrix jobs; all of them are completed before the
	    // world matrix pass.
	    var gpuiDependencies = CollectionHelper.CreateNativeArray<JobHandle>(GPUI_Manager.instance.allMeshDatas.Count, GameLogic.PerFrameAllocator.Handle, NativeArrayOptions.ClearMemory);
	    for (int i = 0; i < gpuiDependencies.Length; i++)
	    {
		    gpuiDependencies[i] = matrixJobDep;
	    }

	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    typeBasedLists[i].SchedulePushGPUData(ref WELVEREL_Utils.GetElementByRef(updateData, i), gpuiDependencies);
	    }
	    JobHandle.CompleteAll(gpuiDependencies);
	    
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    typeBasedLists[i].RunWorldMatrixVisualUpdate(dt, ref WELVEREL_Utils.GetElementByRef(changedIndices, i),
			    ref WELVEREL_Utils.GetElementByRef(updateData, i));
	    }

	    // Port GPU instances are redrawn only for the port types rebuilt this frame.
	    for (int i = 0, iLen = requiresRebuild.Length; i < iLen; i++)
	    {
		    if (requiresRebuild[i])
		    {
			    MachinePortManager.DrawMachinePortGPUIs((PortType)i);
		    }
	    }

	    // The number of machines playing audio, summed over all slots, drives the music intensity
	    // parameter, which is set only when the total differs from the previous frame's stored
	    // count.
	    var machinesPlayingAudio = 0;
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    machinesPlayingAudio += typeBasedLists[i].GetCurrentMachinesPlayingAudioCount();
	    }

	    if (machinesPlayingAudio != GameState.instance.prevMachinesPlayingAudioCount)
	    {
		    RuntimeManager.StudioSystem.setParameterByName("Music Intensity", machinesPlayingAudio);
		    GameState.instance.prevMachinesPlayingAudioCount = machinesPlayingAudio;
	    }

	    GPUI_Manager.instance.WriteOutMultiMachineChanges(requiresRebuild);
		
	    StreamedHologramData.ClearScreenshakeSkipData();
	    MultiplayerGameState.instance.UpdateVisuals(dt);
    }
    
    /// <summary>
    /// Each list from slot 1 upward is flagged with MarkCountChange(false).
    /// </summary>
    public void FlagAllStaticMeshesForRebuild()
    {
	    for (int i = 1; i < typeBasedLists.Length; i++)
	    {
		    //cheap hack to force a full refresh
		    typeBasedLists[i].MarkCountChange(false);
	    }
    }

    /// <summary>
    /// Every mesh data entry except static machine meshes has its count reset and its changes
    /// written out.
    /// </summary>
    public void ClearAllMachineGPUI()
    {
        for (int i = 0; i < GPUI_Manager.instance.allMeshDatas.Count; i++)
        {
            if (GPUI_Manager.instance.allMeshDatas[i].updateType != GPUI_Manager.ClearBufferType.StaticMachineMesh)
            {
                GPUI_Manager.instance.allMeshDatas[i].ResetCount();
                GPUI_Manager.instance.allMeshDatas[i].WriteOutChanges();
            }
        }
    }

    /// <summary>
    /// Null slots and slots 13, 28 and 29 are skipped; for each valid index, damage and protection
    /// are cleared before Deconstruct is called through a generic reference.
    /// </summary>
    public void DestroyAllMachines()
    {
	    for (int type = 1; type < typeBasedLists.Length; type++)
	    {
		    var machineList = typeBasedLists[type];
		    if (machineList == null || type == 13 || type == 28 || type == 29)
			    continue;

		    var count = machineList.GetCurrentArrayCount();
		    for (int i = 0; i < count; i++)
		    {
			    if (!machineList.IsValidIndex(i))
				    continue;

			    ref var info = ref machineList.GetCommonInfo(i);

			    info.isDamaged = false;
			    info.protectionStatus = ProtectionStatus.None;
			    info.CreateGenericRef().Deconstruct();
		    }
	    }
    }

    /// <summary>
    /// Only sets the flag; the rebuild happens on the next UpdateVisuals.
    /// </summary>
    public void MarkAxlesForRebuild()
    {
	    forceAxlesToRebuild = true;
    }
}
