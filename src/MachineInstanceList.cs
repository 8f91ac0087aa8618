/*
 * Stores every instance of one machine struct type in a slot array with free-slot reuse, runs
 * their simulation step, saves them, and drives their streamed visuals. Visibility is handled in
 * three stages that hand data through VisibilityData. ScheduleVisibilityCalculationJobs fills
 * per-slot visibility flags, ScheduleUpdateIndicesJobs diffs them against the kept sorted index
 * lists, and SynchronizeVisualChanges attaches or frees visual slots. Rendering goes through
 * RunLocalMatrixVisualUpdate, ScheduleComputeMatrices, SchedulePushGPUData and
 * RunWorldMatrixVisualUpdate; each later step reads per-frame arrays that RunLocalUpdates
 * allocates in LocalMatrixUpdateData. Dirty flags raised by build, erase, rotation, hologram and
 * visibility events pile up until DetermineUpdateMode turns them into an update mode and clears
 * them, and CopyTo and CopyVisuals let another list of the same type share the visual state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GPUInstancer;
using PropStreaming;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Generic over the instance struct T and its definition type V; one list holds every resource type
/// whose definition is a V, each identified by its indexAmongMyType position in allMyResTypes.
/// </summary>
public class MachineInstanceList<T, V> : ITypedMachineList<T>, IMachineList
    where T : struct, IMachineInstance<T, V>
    where V : MachineDefinition<T, V> {
    /// <summary>
    /// Slot storage for instances, starting at 10 and growing by half in Add. Slots below curCount
    /// may be free; IsActive and unusedIndices tell which.
    /// </summary>
    public T[] myArray = new T[10];
    /// <summary>
    /// High-water mark of used slots, not the live count: Destroy never lowers it, so every loop
    /// runs to curCount and skips inactive slots.
    /// </summary>
    public int curCount;

    [SerializeField] protected V sourceDef;

    /// <summary>
    /// Set per machine type in Init; when false, BaseUpdate never checks the power network.
    /// </summary>
    [SerializeField] protected bool canEverUsePower;

    /// <summary>
    /// True only for the types listed in Init; makes UpdateGpuiFunction refresh audio range on
    /// every visual update instead of only when distances were recomputed.
    /// </summary>
    [SerializeField] protected bool hasAudioUpdates;

    // These structs are indexed by instances, not visuals
    public NativeList<int> NeedRebuiltCollision = new NativeList<int>(Allocator.Persistent);
    /// <summary>
    /// Instance indices currently on the map, kept sorted ascending because RemoveVisuals finds
    /// entries with BinarySearch.
    /// </summary>
    public NativeList<int> IndicesOnMap = new NativeList<int>(Allocator.Persistent);
    /// <summary>
    /// Sorted instance indices whose meshes are visible now; drives build animations, mesh mode
    /// masking and the narrower update list in RunLocalUpdates.
    /// </summary>
    public NativeList<int> IndicesVisibleNow = new NativeList<int>(Allocator.Persistent);
    /// <summary>
    /// Sorted instance indices that currently have colliders; RemoveVisuals cleans up a collider
    /// only for indices found here.
    /// </summary>
    public NativeList<int> VisibleCollisionIndices = new NativeList<int>(Allocator.Persistent);
    /// <summary>
    /// Per-slot bounds read by the visibility jobs; Add extends it one entry per new slot so its
    /// length keeps up with curCount.
    /// </summary>
    public NativeList<InstanceAABB> InstancesBounds = new NativeList<InstanceAABB>(Allocator.Persistent);
    /// <summary>
    /// Per-slot live flag; every slot loop checks it, and the jobs receive it as an array.
    /// </summary>
    public NativeList<bool> IsActive = new NativeList<bool>(Allocator.Persistent);
    /// <summary>
    /// Freed slots waiting for reuse by Add; GetIndex and IsValidIndex treat members as stale.
    /// </summary>
    public HashSet<int> unusedIndices = new HashSet<int>();
    public NativeList<InstanceAABB> InstancesBoundsProperty => InstancesBounds;
    
    /// <summary>
    /// Dirty flags start true so the first DetermineUpdateMode call rebuilds maps, meshes and
    /// ports; that call also clears them.
    /// </summary>
    public bool hasRotated = true;
    public bool hasChangedHologram = true;
    public bool hasBuiltOrErased = true;

    public bool hasUpdatedVisibility = true;
    public bool mapIndicesRebuilt = true;
    public bool colIndicesRebuilt = true;
    
    /// <summary>
    /// Set by SynchronizeVisualChanges when mesh visibility changed alongside a build, erase or
    /// forced rebuild; counts as a dynamic change and a port update trigger.
    /// </summary>
    public bool occlusionIndicesRebuilt = true;
    public bool needsToRebuildMapMarkers = true;

    /// <summary>
    /// Port types whose port visuals must be redrawn; filled by Init and MarkPortsForRebuild,
    /// compared with portTypes to choose a full or partial update, and cleared at the end of
    /// RunWorldMatrixVisualUpdate.
    /// </summary>
    public HashSet<PortType> portTypesToRebuild = new HashSet<PortType>();

    /// <summary>
    /// Type ids, as ints, that share static map marker prototypes; UpdateSharedMapMarkerList may
    /// replace it with a list object held by several types, so an addition shows up in all of them.
    /// </summary>
    public List<int> sharedMapMachineTypes = new List<int>();
    public VisualsUpdateFrequency updateFrequency = VisualsUpdateFrequency.UpdateWhenOnMap;
    public MachineTypeEnum typeEnum;

    [SerializeField] protected List<V> allMyResTypes = new List<V>();
    [SerializeField] protected List<GPUI_Manager.DataForGPUI> staticGpuiForMachineType = new List<GPUI_Manager.DataForGPUI>();
    [SerializeField] protected List<GPUI_Manager.DataForGPUI> dynamicGpuiForMachineType = new List<GPUI_Manager.DataForGPUI>();
    [SerializeField] protected List<GPUI_Manager.DataForGPUI> staticMapGpuiForMachineType = new List<GPUI_Manager.DataForGPUI>();
    [SerializeField] protected List<GPUI_Manager.DataForGPUI> dynamicMapGpuiForMachineType = new List<GPUI_Manager.DataForGPUI>();
    public HashSet<PortType> portTypes = new HashSet<PortType>();
    /// <summary>
    /// Chosen in DetermineUpdateMode from portTypesToRebuild; None stops port work in
    /// UpdateGpuiFunctionWorldMatrices.
    /// </summary>
    protected PortTypesUpdate isFullPortsUpdate = PortTypesUpdate.Full;
    public Vector3 playerPos;
    public Vector3 playerLook;
    /// <summary>
    /// Camera position at the last distance recompute; compared with playerPos to decide whether
    /// distances are stale.
    /// </summary>
    protected Vector3 lastPlayerPos;
    /// <summary>
    /// Number of instances recorded through IncrementPreBuiltCount; subtracted in
    /// GetPlayerBuiltCount.
    /// </summary>
    public int preBuiltCount;

    /// <summary>
    /// Update kinds this type has buffers for, built once in Init; each frame's mode is ANDed with
    /// it in ClearMeshesAndConstrainUpdateFlags.
    /// </summary>
    public GPUI_Manager.MachineGpuiUpdateType validUpdateModes;

    // This should be a HashSet, but HashSetGenerics break if gpui is in a different dll
    public Stack<int> availableVisualIndices = new Stack<int>();
    /// <summary>
    /// Visual slot data in its own index space, linked to instance slots through
    /// visualsIndexMapping. Array.Resize in SyncVisualsToSortedIndices replaces the array, so other
    /// holders of the old reference need ResyncVisualsLists.
    /// </summary>
    public StreamedMachineData<T, V>[] visualsList;
    /// <summary>
    /// Instance slot index to visual slot index; an instance has visuals exactly when its index is
    /// a key here.
    /// </summary>
    public Dictionary<int, int> visualsIndexMapping = new Dictionary<int, int>();

    /// <summary>
    /// Deconstruct holograms detached from erased instances; UpdateHologramAnims keeps advancing
    /// them after the slot itself is freed and possibly reused.
    /// </summary>
    public List<StreamedHologramData> eraseHolograms;
    /// <summary>
    /// Per resource type stacks of released MachineVisuals objects, indexed by indexAmongMyType;
    /// ClearPrefabInstance pushes and SetupVisualsInstance pops.
    /// </summary>
    public Stack<MachineVisuals<T, V>>[] visualsPools;

    /// <summary>
    /// Both flags are recomputed in DetermineUpdateMode and read by UpdateGpuiFunction later in the
    /// same visual update.
    /// </summary>
    protected bool shouldUpdatePlayerDistThisFrame = true;
    protected bool shouldRunVisUpdateFuncsThisFrame = true;
    /// <summary>
    /// Compared against a squared distance, so the camera must move more than 3 units: a move of
    /// exactly 3 gives 9 and does not trigger a recompute.
    /// </summary>
    protected const float DIST_THRESHOLD_FOR_PLAYER_DIST_RECALC = 9.0f;

    protected bool usesPrefabInstances = true;
    /// <summary>
    /// Counted in RunLocalUpdates for music-contributing types and reset in DetermineUpdateMode
    /// just before that count.
    /// </summary>
    public int curMachinesPlayingAudio = 0;
    bool contributesToMusicIntensity;

    public int ResourceTypeCount => allMyResTypes.Count;
    /// <summary>
    /// Overridable switch passed to the world matrix job as ShouldSetVariantIndexToNone.
    /// </summary>
    public virtual bool SetVariantIndexToNone => false;

    #region Init

    public IMachineDefinition GetSourceDef() {
        return sourceDef;
    }

    /// <summary>
    /// Frees the persistent native lists; the managed collections need no disposal. The list must
    /// not be used afterwards, since every visibility and update path reads these lists.
    /// </summary>
    public void Dispose() {
        IndicesVisibleNow.Dispose();
        IndicesOnMap.Dispose();
        NeedRebuiltCollision.Dispose();
        VisibleCollisionIndices.Dispose();
        InstancesBounds.Dispose();
        IsActive.Dispose();
    }

    /// <summary>
    /// Saves active instances sorted by instanceId instead of slot order. Uses the shared
    /// _sortedIndices buffer that RunFunctionOnAllActiveInOrder also fills, so the two must not run
    /// nested.
    /// </summary>
    public void SaveAllInInstanceOrder(SaveState saveData) {
        _sortedIndices.Clear();
        for (int i = 0; i < curCount; i++) {
            if (IsActive[i]) {
                _sortedIndices.Add(i);
            }
        }
        
        // No active instances: nothing to sort or save.
        if(_sortedIndices.Count == 0) {
            return;
        }

        _sortedIndices.Sort(SortById);
        for (int i = 0; i < _sortedIndices.Count; i++) {
            SaveStateDataHelper(ref myArray[_sortedIndices[i]], saveData);
        }
    }

    public void SaveAll(SaveState saveData) {
        // No point if there's no instances of the type, or if we just don't have a SO for it...
        if (curCount == 0 || sourceDef == null)
            return;
        
        // HighVoltageCable instances are saved in instanceId order; every other type is saved in
        // slot order, which after slot reuse need not match creation order.
        if (typeEnum == MachineTypeEnum.HighVoltageCable) {
            SaveAllInInstanceOrder(saveData);
            return;
        }
        
        for (int i = 0; i < curCount; i++) {
            ref T curMachine = ref myArray[i];
            if (!IsActive[i])
                continue;

            SaveStateDataHelper(ref curMachine, saveData);
        }
    }

    /// <summary>
    /// Builds one save record: id and build type come from the generic ref, placement from
    /// GridInfo, and the definition then adds its type-specific fields before the record is
    /// appended to saveState.buildings. The record starts with an empty inventories list.
    /// </summary>
    private SaveState.BuildableSaveData SaveStateDataHelper(ref T inst, SaveState saveState) {
        GenericMachineInstanceRef machineRef = inst.CreateGenericRef();
        SaveState.BuildableSaveData newBuildingData = new SaveState.BuildableSaveData() {
            uid = machineRef._instanceId,
            machineRef = machineRef,
            buildType = machineRef.MyBuilderInfo.uniqueId,
            inventories = new List<SaveState.InventorySaveInfo>()
        };
        ref GridInfo gridInfo = ref inst.GetGridInfoRef(ref inst);
        newBuildingData.gridMin = (SerializableVector3Int)gridInfo.minPos;
        newBuildingData.gridDim = (SerializableVector3Int)gridInfo.Dimensions;
        newBuildingData.gridYaw = gridInfo.YawRotation;
        inst.myDef.SaveStateData(ref inst, ref newBuildingData);
        saveState.buildings.Add(newBuildingData);
        return newBuildingData;
    }

    /// <summary>
    /// Initialize the list based on the machine definition supplied
    /// Classes that extend generic MachineInstanceList should implement this function 
    /// </summary>
    public virtual void Init(V machineDef) {
        // Raising these flags forces the first visual update to rebuild maps and occlusion.
        hasBuiltOrErased = true;
        mapIndicesRebuilt = true;
        occlusionIndicesRebuilt = true;
        sourceDef = machineDef;
        typeEnum = machineDef.GetInstanceType();
        canEverUsePower = true;
        usesPrefabInstances = true;
        hasAudioUpdates = false;
        
        // Far-off start so the first DetermineUpdateMode sees the camera as moved and computes
        // distances.
        lastPlayerPos.x = -99999;
        lastPlayerPos.z = 99999;

        // Starts empty; SyncVisualsToSortedIndices grows it once indices appear on the map.
        visualsList = new StreamedMachineData<T, V>[0];

        eraseHolograms = new List<StreamedHologramData>();

        contributesToMusicIntensity = typeEnum.ContributesToMusicIntensity();
        // Types in this list never check power in BaseUpdate.
        switch (typeEnum) {
            case MachineTypeEnum.Conveyor:
            case MachineTypeEnum.TransitPole:
            case MachineTypeEnum.TransitCable:
            case MachineTypeEnum.Beacon:
            case MachineTypeEnum.Chest:
            case MachineTypeEnum.LightningRod:
            case MachineTypeEnum.LightSticks:
                canEverUsePower = false;
                break;
        }

        // Only these types refresh audio range on every visual update.
        switch (typeEnum) {
            case MachineTypeEnum.Assembler:
            case MachineTypeEnum.Drill:
            case MachineTypeEnum.TransitDepot:
            case MachineTypeEnum.HighVoltageCable:
                hasAudioUpdates = true;
                break;
        }

        // These types do not instantiate MachineVisuals objects when they reach the map;
        // SynchronizeVisualChanges passes this as addInstance, so they only get visual data slots.
        switch (typeEnum) {
            case MachineTypeEnum.Structure:
            case MachineTypeEnum.Conveyor:
            case MachineTypeEnum.Inserter:
            case MachineTypeEnum.LightSticks:
            case MachineTypeEnum.TransitCable:
            case MachineTypeEnum.TransitPole:
            case MachineTypeEnum.Accumulator:
            case MachineTypeEnum.Beacon:
            case MachineTypeEnum.Explosive:
            case MachineTypeEnum.ResearchCore:
            case MachineTypeEnum.ResourceGate:
            case MachineTypeEnum.Floor:
            case MachineTypeEnum.Stairs:
                usesPrefabInstances = false;
                break;
            default:
                usesPrefabInstances = true;
                break;
        }

        // Default frequency, lowered below for some types. UpdateOnlyAudio turns off
        // UpdateMachineVisuals, and NoVisualUpdates also turns off distance recomputes in
        // DetermineUpdateMode.
        updateFrequency = VisualsUpdateFrequency.UpdateWhenOnMap;
        switch (typeEnum) {
            case MachineTypeEnum.Conveyor:
            case MachineTypeEnum.TransitPole:
            case MachineTypeEnum.TransitCable:
            case MachineTypeEnum.Beacon:
            case MachineTypeEnum.LightSticks:
            case MachineTypeEnum.ResourceGate:
            case MachineTypeEnum.Explosive:
            case MachineTypeEnum.RepairableElevator:
            case MachineTypeEnum.ResearchCore:
                updateFrequency = VisualsUpdateFrequency.UpdateOnlyAudio;
                break;
            case MachineTypeEnum.Chest:
            case MachineTypeEnum.ProductionTerminal:
            case MachineTypeEnum.Stairs:
            case MachineTypeEnum.Floor:
            case MachineTypeEnum.Structure:
                updateFrequency = VisualsUpdateFrequency.NoVisualUpdates;
                break;
        }
        
        // Must run before the pools and validUpdateModes below, since both read the resource types
        // and GPUI buffer lists it fills.
        InitResourcesAndMeshes();
        visualsPools = new Stack<MachineVisuals<T, V>>[allMyResTypes.Count];
        for (int i = 0; i < allMyResTypes.Count; i++) {
            visualsPools[i] = new Stack<MachineVisuals<T, V>>();
        }

        // Static meshes are always allowed; each other mode only when this type has buffers for
        // it, and dynamic meshes also when any resource type carries light data.
        validUpdateModes = GPUI_Manager.MachineGpuiUpdateType.None;
        validUpdateModes |= GPUI_Manager.MachineGpuiUpdateType.StaticMeshes;
        if (staticMapGpuiForMachineType.Count > 0) validUpdateModes |= GPUI_Manager.MachineGpuiUpdateType.StaticMaps;
        if (dynamicGpuiForMachineType.Count > 0) validUpdateModes |= GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes;
        if (dynamicMapGpuiForMachineType.Count > 0) validUpdateModes |= GPUI_Manager.MachineGpuiUpdateType.DynamicMaps;
        if (portTypes.Count > 0) validUpdateModes |= GPUI_Manager.MachineGpuiUpdateType.DrawPorts;
        foreach (V resourceType in allMyResTypes) {
            if (resourceType.bakedData.hasLightData) {
                validUpdateModes |= GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes;
                break;
            }
        }
        
        // Every port type starts dirty, so the first update draws all ports and
        // DetermineUpdateMode reports it as a full port update.
        foreach (PortType portType in portTypes) {
            portTypesToRebuild.Add(portType);
        }
    }

    
    /// <summary>
    /// Collects the resource types this list owns from the global resource list: entries that are a
    /// V and whose builder prefab is a MachineVisuals&lt;T, V&gt;. Each gets its position in
    /// allMyResTypes as indexAmongMyType, which later indexes visualsPools and ResourceMatrixData.
    /// Their GPUI mesh data is then sorted into the static, dynamic, static map and dynamic map
    /// buffer lists by update type.
    /// </summary>
    protected virtual void InitResourcesAndMeshes() {
        List<ResourceInfo> villageStorages = GameDefines.instance.resources;
        // Several resource types can share a GPUI group; this set keeps each group in only one
        // buffer list, so ResetCount and WriteOutChanges run once per group.
        HashSet<int> discoveredGroupIds = new HashSet<int>();
        
        for (int i = 0; i < villageStorages.Count; i++) {
            V rawData = villageStorages[i] as V;
            if (rawData is null || !(rawData.builderPrefab is MachineVisuals<T, V>)) {
                continue;
            }
            // Assigned before Add, so it equals the index the definition gets in allMyResTypes.
            rawData.indexAmongMyType = allMyResTypes.Count;
            allMyResTypes.Add(rawData);
            for (int port = 0; port < rawData.ports.Count; port++) {
                portTypes.Add(rawData.ports[port].type);
            }

            // Per resource id, an array of mesh-data index arrays; the loop reads its first four
            // entries, and a null lookup or null entry counts as empty.
            int[][] groupInfo = GPUI_Manager.instance.groupLookup[rawData.uniqueId];
            for (int matType = 0; matType < 4; matType++) {
                int groupIndexLen = groupInfo?[matType]?.Length ?? 0;
                for (int j = 0; j < groupIndexLen; j++) {
                    if (groupInfo![matType].Length <= j) {
                        Debug.LogError(
                            $"{villageStorages[i].displayName}'s {matType}, {j} doesnt't have the GPUI data, {j}/{groupInfo[matType]}");
                    }

                    if (GPUI_Manager.instance.allMeshDatas.Count <= groupInfo[matType][j]) {
                        Debug.LogError($"{villageStorages[i].displayName}'s {matType}, {j} has no cached GPUI data, " +
                                       $"{groupInfo[matType][j]}/{GPUI_Manager.instance.allMeshDatas.Count}");
                    }

                    // Negative entries have no mesh data and are skipped after logging.
                    if (groupInfo[matType][j] < 0) {
                        Debug.LogError($"{villageStorages[i].displayName}'s {matType}, {j} has no cached GPUI data, " +
                                       $"{groupInfo[matType][j]}/{GPUI_Manager.instance.allMeshDatas.Count}");
                        continue;
                    }

                    GPUI_Manager.DataForGPUI data = GPUI_Manager.instance.allMeshDatas[groupInfo[matType][j]];
                    // Skips missing data and groups already taken by an earlier resource type.
                    if (data == null || discoveredGroupIds.Contains(data.groupId)) {
                        continue;
                    }

                    discoveredGroupIds.Add(data.groupId);

                    switch (data.updateType) {
                        case GPUI_Manager.ClearBufferType.StaticMapMarker:
                            staticMapGpuiForMachineType.Add(data);
                            break;
                        case GPUI_Manager.ClearBufferType.DynamicMapMarker:
                            dynamicMapGpuiForMachineType.Add(data);
                            break;
                        case GPUI_Manager.ClearBufferType.StaticMachineMesh:
                            staticGpuiForMachineType.Add(data);
                            break;
                        // Any unrecognized update type is treated as a dynamic machine mesh.
                        case GPUI_Manager.ClearBufferType.DynamicMachineMesh:
                        default:
                            dynamicGpuiForMachineType.Add(data);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the live camera transform; playerPos feeds the distance checks in visuals setup and
    /// updates.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void UpdatePlayerPos() {
        Transform playerCamTransform = Player.instance.cam.transform;
        playerPos = playerCamTransform.position;
        playerLook = playerCamTransform.forward;
    }

    #endregion

    
    #region SimUpdate
    /// <summary>
    /// Runs BaseUpdate on every active slot in slot order; on a refresh the camera position is read
    /// first.
    /// </summary>
    public virtual void UpdateAll(bool shouldElapseTime, bool isRefresh) {
        if (isRefresh) {
            // This is more exact player position than what we can get on the visual frame
            UpdatePlayerPos();
        }

        for (int i = 0; i < curCount; i++) {
            ref T curInst = ref myArray[i];
            if (!IsActive[i]) {
                continue;
            }

            BaseUpdate(ref curInst, shouldElapseTime, isRefresh);
        }
    }

    /// <summary>
    /// Handles power, sim time ticks, and other "basic" features that are present on every machine.
    /// </summary>
    protected void BaseUpdate(ref T curInst, bool shouldElapseTime, bool isRefresh) {
        // Power is checked even when time does not elapse; the simulation step is skipped for
        // damaged instances and is always the same fixed value.
        ref CommonMachineInfo commonData = ref curInst.GetCommonInfoRef(ref curInst);
        if (canEverUsePower) {
            UpdatePowerStatus(ref curInst);
        }

        if (shouldElapseTime && commonData.isDamaged == false) {
            curInst.SimUpdate(0.015625f);
        }
    }
#endregion

    #region PostSimUpdate
    /// <summary>
    /// Only instances with visuals are queued. The queue is drained in
    /// ScheduleVisibilityCalculationJobs.
    /// </summary>
    public void MarkCollisionForRebuild(int itemIndex) {
        if (visualsIndexMapping.ContainsKey(itemIndex)) {
            NeedRebuiltCollision.Add(ref itemIndex);
        }
    }

    // Right now, rotation forces a map refresh
    public void MarkRotation(in GenericMachineInstanceRef instRef, in int newYaw) {
        // Unlike MarkCollisionForRebuild this queues the index even without visuals, and
        // hasRotated triggers a map refresh in DetermineUpdateMode or CheckIfMapNeedsRefresh.
        hasRotated = true;
        int rotatedIndex = instRef.index;
        NeedRebuiltCollision.Add(ref rotatedIndex);
        // this needs to be handled this way if we want to skip all heavy work (calculating bounds, transform copying,
        // recalculating colliders, etc. when only the rotation has changed
        if (visualsIndexMapping.TryGetValue(instRef.index, out var index)) {
            // Instances with visuals get their transforms updated right away, so rotation needs no
            // rebuild of bounds or colliders here.
            visualsList[index].UpdateTransforms(ref myArray[instRef._index]);
        }
    }

    /// <summary>
    /// Checks if a refresh of the Generic GPUI icons is necessary. this is determined by checking if a refresh was triggered due
    /// to a build erase event, rotation event, or visibility change. If this machine type shares its map markers with
    /// other machine types, those types are flagged for a map refresh as well.
    /// </summary>
    public void CheckIfMapNeedsRefresh(ref IMachineList[] typedMachineList) {
        // Only types sharing markers with others, meaning more than one entry, are handled here;
        // unshared types flag themselves inside DetermineUpdateMode. Skips when already flagged.
        if (needsToRebuildMapMarkers || sharedMapMachineTypes.Count <= 1) {
            return;
        }
        
        if (hasBuiltOrErased || hasRotated || hasUpdatedVisibility) {
            // Entries are type ids used to index typedMachineList; a list set by
            // UpdateSharedMapMarkerList also holds this type's own id, so it flags itself too.
            for (int i = 0; i < sharedMapMachineTypes.Count; i++) {
                typedMachineList[sharedMapMachineTypes[i]].SetFlagForMapRefresh();
            }
        }
    }

    /// <summary>
    /// True when any event since the last DetermineUpdateMode could change port drawing.
    /// </summary>
    public virtual bool NeedsToUpdatePorts() {
        return hasBuiltOrErased || hasUpdatedVisibility || hasRotated || hasChangedHologram || occlusionIndicesRebuilt;
    }

    /// <summary>
    /// This function sets a flag to refresh the list of machine types to draw to the map, and resets the counts of
    /// the static map marker buffers. A flag is set rather than refreshing directly so that a refresh requested
    /// for multiple reasons at once only happens once.
    /// </summary>
    public void SetFlagForMapRefresh() {
        // Resetting the static map buffer counts makes the next static map pass refill them from
        // scratch.
        needsToRebuildMapMarkers = true;
        for (int i = 0; i < staticMapGpuiForMachineType.Count; i++) {
            staticMapGpuiForMachineType[i].ResetCount();
        }
    }

    /// <summary>
    /// This function checks if a machine type has a map icon that hasn't been added to the shared list of map machine types.
    /// It adds this machine type to the shared list so that any type of machine using the same prototype can be
    /// amenable to refreshes. 
    /// </summary>
    public bool UpdateSharedMapMarkerList(HashSet<GPUInstancerPrefabPrototype> curSet, List<int> list) {
        // Registers this type's static map prototypes in curSet. It joins when curSet is empty or
        // already holds one of its prototypes; it then appends its id to list, adopts list and
        // returns true if any prototype was new. Example: curSet {A}, prototypes {A, B}: B is
        // added and it returns true. With curSet {C} and prototypes {A}, nothing changes and it
        // returns false.
        bool isNew = curSet.Count == 0;
        bool hasNoOthers = false;
        // No static map markers and first to register: takes a fresh empty list and returns true
        // without touching curSet or list.
        if(staticMapGpuiForMachineType.Count == 0 & isNew) {
            sharedMapMachineTypes = new List<int>();
            return true;
        }
        for (int i = staticMapGpuiForMachineType.Count - 1; i >= 0; i--) {
            if (curSet.Contains(staticMapGpuiForMachineType[i].prototype)) {
                isNew = true;
                continue;
            }
            hasNoOthers = true;
        }
        if (isNew) {
            for (int i = staticMapGpuiForMachineType.Count - 1; i >= 0; i--) {
                curSet.Add(staticMapGpuiForMachineType[i].prototype);
            }

            // list is kept by reference, so every type that joins it shares one list object.
            list.Add((int)typeEnum);
            sharedMapMachineTypes = list;
            return hasNoOthers;
        }
        return false;
    }

    /// <summary>
    /// Points every owned definition back to this list object.
    /// </summary>
    public void RefreshListRefs() {
        for (int i = allMyResTypes.Count - 1; i >= 0; i--) {
            allMyResTypes[i].myMachineList = this;
        }
    }

    public bool HasPorts(PortType type) {
        return portTypes.Contains(type);
    }

    /// <summary>
    /// Axle ports also raise hasBuiltOrErased, which makes DetermineUpdateMode add mesh, map and
    /// port work.
    /// </summary>
    public void MarkPortsForRebuild(PortType type) {
        portTypesToRebuild.Add(type);
        if (type == PortType.Axle) {
            hasBuiltOrErased = true;
        }
    }

    public void MarkCountChange(bool isErase = false) {
        hasBuiltOrErased = true;
    }

    public void MarkHologramChange(in GenericMachineInstanceRef machineRef) {
        hasChangedHologram = true;
    }

    /// <summary>
    /// Scratch buffer reused to avoid allocations; shared by SaveAllInInstanceOrder and
    /// RunFunctionOnAllActiveInOrder.
    /// </summary>
    private readonly List<int> _sortedIndices = new List<int>();

    /// <summary>
    /// First visibility stage: allocates per-frame flag arrays of length curCount and schedules one
    /// parallel job each for map, collider and mesh visibility, storing each handle in
    /// changedIndices for ScheduleUpdateIndicesJobs to chain on.
    /// </summary>
    public void ScheduleVisibilityCalculationJobs(NativeArray<bool> isMapVisible, NativeArray<bool> isVisible, NativeArray<bool> isColliderVisible, ref VisibilityData changedIndices) {
        if (typeEnum == MachineTypeEnum.NONE) {
            return;
        }

        // Queued rebuilds go into both the removed and the added collision lists, so each collider
        // is torn down and rebuilt; duplicates are removed later in ScheduleUpdateIndicesJobs.
        changedIndices.AddedCollisionIndices.AddRange(NeedRebuiltCollision.AsArray());
        changedIndices.RemovedCollisionIndices.AddRange(NeedRebuiltCollision.AsArray());
        NeedRebuiltCollision.Clear();

        // Allocated from the per-frame allocator, so they are only valid for this frame's
        // pipeline.
        changedIndices.IsMapIndexCurrentlyVisible = CollectionHelper.CreateNativeArray<bool>(curCount, GameLogic.PerFrameAllocator.Handle);
        changedIndices.IsColliderIndexCurrentlyVisible = CollectionHelper.CreateNativeArray<bool>(curCount, GameLogic.PerFrameAllocator.Handle);
        changedIndices.IsVisibilityIndexCurrentlyVisible = CollectionHelper.CreateNativeArray<bool>(curCount, GameLogic.PerFrameAllocator.Handle);

        changedIndices.MapDependency = ScheduleCalculateVisibilityJob(isMapVisible,changedIndices.IsMapIndexCurrentlyVisible, changedIndices.CurrentlyVisibleMapIndices);
        changedIndices.ColliderDependency = ScheduleCalculateVisibilityJob(isColliderVisible, changedIndices.IsColliderIndexCurrentlyVisible, changedIndices.CurrentlyVisibleCollisionIndices);
        changedIndices.VisibilityDependency = ScheduleCalculateVisibilityJob(isVisible, changedIndices.IsVisibilityIndexCurrentlyVisible, changedIndices.CurrentlyVisibleVisibilityIndices);

        JobHandle ScheduleCalculateVisibilityJob(NativeArray<bool> isChunkColumnVisible, NativeArray<bool> isCurrentlyVisible,
            NativeList<int> currentlyVisibleIndices) {
            int xNum = VoxelManager.instance.compressedVoxData.xNum;;
            int zNum = VoxelManager.instance.compressedVoxData.zNum;;
            // The chunk array must have one entry per voxel column, xNum * zNum; on mismatch the
            // stage returns a default handle and its flags stay false.
            if (xNum * zNum != isChunkColumnVisible.Length) {
                Debug.LogError("Length does not match the amount of Voxels! Skipping visibility calculation");
                return default;
            }

            // Gives the update job room for up to curCount visible indices.
            currentlyVisibleIndices.SetCapacity(curCount);
            var calculateVisibilityJob = new CalculateVisibilityJob
            {
                InstancesBounds = InstancesBounds.AsArray(),
                IsChunkVisible = isChunkColumnVisible,
                IsActive = IsActive.AsArray(),
                IsCurrentlyVisible = isCurrentlyVisible,
                VoxelXNum = xNum,
                VoxelZNum = zNum
            };
            // Iterates all curCount slots in batches of 4096, with no input dependency.
            return calculateVisibilityJob.ScheduleParallel(curCount,
                4096, default);
        }
    }

    /// <summary>
    /// Second visibility stage: per view, chains a job after that view's visibility job that
    /// compares the new flags with the kept sorted list and writes added, removed and currently
    /// visible indices. The collider chain then removes duplicates from its added and removed
    /// lists.
    /// </summary>
    public void ScheduleUpdateIndicesJobs(ref VisibilityData changedIndices) {
        if (typeEnum == MachineTypeEnum.NONE) {
            return;
        }
        changedIndices.MapDependency = ScheduleUpdateIndicesJob(
            changedIndices.IsMapIndexCurrentlyVisible, IndicesOnMap, changedIndices.CurrentlyVisibleMapIndices,
            changedIndices.AddedMapIndices, changedIndices.RemovedMapIndices,
            changedIndices.MapDependency
        );
        changedIndices.ColliderDependency = ScheduleUpdateIndicesJob(
            changedIndices.IsColliderIndexCurrentlyVisible, VisibleCollisionIndices, changedIndices.CurrentlyVisibleCollisionIndices ,
            changedIndices.AddedCollisionIndices, changedIndices.RemovedCollisionIndices,
            changedIndices.ColliderDependency
        );
        changedIndices.VisibilityDependency = ScheduleUpdateIndicesJob(
            changedIndices.IsVisibilityIndexCurrentlyVisible, IndicesVisibleNow, changedIndices.CurrentlyVisibleVisibilityIndices,
            changedIndices.AddedVisibilityIndices, changedIndices.RemovedVisibilityIndices,
            changedIndices.VisibilityDependency
        );
        changedIndices.ColliderDependency = new RemoveDuplicateIndicesJob { Indices = changedIndices.AddedCollisionIndices }
                                                .Schedule(changedIndices.ColliderDependency);
        changedIndices.ColliderDependency = new RemoveDuplicateIndicesJob { Indices = changedIndices.RemovedCollisionIndices }
                                                .Schedule(changedIndices.ColliderDependency);

        // Builds the diff job for one view; it reads IsActive and the new flags, and writes the
        // added, removed and current index lists.
        JobHandle ScheduleUpdateIndicesJob(
            NativeArray<bool> isCurrentlyVisible, 
            NativeList<int> previouslyVisibleIndices,
            NativeList<int> currentlyVisibleIndices, 
            NativeList<int> addedIndices,
            NativeList<int> removedIndices,
            JobHandle inputDependency
            ) {
            return new UpdateIndicesJob
            {
                IsActive = IsActive.AsArray(),
                AddedIndices = addedIndices,
                RemovedIndices = removedIndices,
                CurrentlyVisibleIndices = currentlyVisibleIndices,
                PreviouslyVisibleIndices = previouslyVisibleIndices,
                IsCurrentlyVisible = isCurrentlyVisible
            }.Schedule(inputDependency);
        }
    }

    /// <summary>
    /// Third stage, run after the jobs finish: map changes rebuild visual slots, while mesh
    /// visibility changes only raise occlusionIndicesRebuilt, and only when a build, erase or
    /// forced rebuild happened.
    /// </summary>
    public void SynchronizeVisualChanges(bool forceRebuildMaps, bool forceRebuildOcclusion, 
        ref VisibilityData changedIndices) 
    {
        if (changedIndices.AddedMapIndices.Length > 0 || changedIndices.RemovedMapIndices.Length > 0) {
            mapIndicesRebuilt = true;
            // usesPrefabInstances decides whether reaching the map also instantiates a
            // MachineVisuals object or only sets up visual data.
            SyncVisualsToSortedIndices(changedIndices.CurrentlyVisibleMapIndices, changedIndices.AddedMapIndices, changedIndices.RemovedMapIndices, usesPrefabInstances);
        }

        if (hasBuiltOrErased || forceRebuildMaps || forceRebuildOcclusion) {
            occlusionIndicesRebuilt = changedIndices.AddedVisibilityIndices.Length > 0
                                      || changedIndices.RemovedVisibilityIndices.Length > 0
                                      || occlusionIndicesRebuilt;
        }
    }

    /// <summary>
    /// Virtual so types can place colliders differently; the default hands the visual state and
    /// this instance's world matrices to MachineColliderManager.
    /// </summary>
    protected virtual void AddCollider(int addedColliderIndex, Span<Matrix4x4> worldMatrices) {
        MachineColliderManager.AddCollider(addedColliderIndex, 
            ref myArray, ref visualsList, ref visualsIndexMapping, default, false, worldMatrices);
    }

    /// <summary>
    /// Brings visual slots in line with index changes: grows visualsList when needed, then frees
    /// slots for deleted indices before assigning slots to added ones, so freed slots can be reused
    /// in the same pass.
    /// </summary>
    public void SyncVisualsToSortedIndices(NativeList<int> indicesList, NativeList<int> addedItems, NativeList<int> deletedItems, 
        bool addInstance = true) {

        // Array resizing
        if (visualsList.Length < indicesList.Length) {
            int oldVisualsListLen = visualsList.Length;
            // Grows to the list's capacity, not its length; each new slot is reset and pushed as
            // available. Example: 8 slots and 12 indices with capacity 16 gives 16 slots, with 8
            // through 15 pushed.
            Array.Resize(ref visualsList, indicesList.Capacity);
            for(int i = oldVisualsListLen; i < visualsList.Length; i++) {
                visualsList[i].Reset();
                availableVisualIndices.Push(i);
            }
            // Array.Resize allocated a new array, so existing streamed instances must be pointed
            // at it.
            for (int i = 0; i < oldVisualsListLen; i++) {
                if (visualsList[i].streamedInstance != null) {
                    visualsList[i].streamedInstance.ResetArrayRef(ref visualsList);
                }
            }
            FactorySimManager.instance.SyncVisualsLists(typeEnum, this);
        }
        
        foreach (var item in deletedItems) {
            RemoveVisuals(item);
        }

        foreach (var item in addedItems) {
            SetupVisuals(item, addInstance: addInstance);
        }
    }

    /// <summary>
    /// Adopts another list's visualsList after it was resized, since lists sharing visuals through
    /// CopyVisuals keep the old array; other types and itself are ignored.
    /// </summary>
    public void ResyncVisualsLists(IMachineList src) {
        var typedList = src as MachineInstanceList<T, V>;
        if (typedList != null && typedList != this) 
          visualsList = typedList.visualsList;
    }

    #region SetupAndTeardown

    /// <summary>
    /// Returns the MachineVisuals object to its resource type pool and drops every reference to it
    /// from the visual slot, the instance and the streamed instance; a slot without one is left
    /// alone.
    /// </summary>
    protected void ClearPrefabInstance(ref StreamedMachineData<T, V> visData, ref T inst) {
        if (visData.machineVisuals is null) {
            return;
        }

        visData.machineVisuals.HandleCleanup();
        visualsPools[inst.myDef.indexAmongMyType].Push(visData.machineVisuals);
        visData.ReleaseAudio();
        visData.machineVisuals = null;
        visData.hasMachineVisuals = false;
        visData.commonData.ports = null;
        inst.SetGameObjReference(null);
        visData.streamedInstance?.ClearMachineVisualsReferences();
    }

    /// <summary>
    /// Frees the instance's visual slot and removes it from the sorted map, visible and collision
    /// lists, cleaning up its collider when it had one; instances without visuals are skipped. With
    /// showEraseAnim the hologram moves to eraseHolograms so its animation outlives the slot.
    /// </summary>
    protected void RemoveVisuals(int instIndex, bool showEraseAnim = false) {
        if (visualsIndexMapping.TryGetValue(instIndex, out var index)) {
            hasUpdatedVisibility = true;
            ref T inst = ref GetIndex(instIndex);
            
            if (showEraseAnim) {
                StreamedHologramData holData = visualsList[index].hologramData;
                holData.Deconstruct();
                eraseHolograms.Add(holData);
                visualsList[index].hologramData = null;
            }

            ClearPrefabInstance(ref visualsList[index], ref inst);
            visualsList[index].ReleaseAudio();
            visualsList[index].Reset();
            availableVisualIndices.Push(index);
            visualsIndexMapping.Remove(instIndex);

            // The lists hold instance indices, so the instance index is searched directly;
            // BinarySearch needs them kept sorted ascending.
            int visIndexMapLocation = instIndex;
            int searchIndex = IndicesOnMap.BinarySearch(visIndexMapLocation);
            if (searchIndex >= 0) {
                IndicesOnMap.RemoveAt(searchIndex);
            }

            searchIndex = IndicesVisibleNow.BinarySearch(visIndexMapLocation);
            if (searchIndex >= 0) {
                IndicesVisibleNow.RemoveAt(searchIndex);
            }

            searchIndex = VisibleCollisionIndices.BinarySearch(visIndexMapLocation);
            if (searchIndex >= 0) {
                MachineColliderManager.CleanupMachineInstance(myArray[instIndex].CreateGenericRef());
                VisibleCollisionIndices.RemoveAt(searchIndex);
            }
        }
    }

    /// <summary>
    /// Expands the build effect object pool of one resource type toward maxToPreAllocate, by at
    /// most maxStepSize when that is non-negative. Example: max 20, step 5, 18 available gives
    /// Min(5, 2) = 2 added; with 20 or more available nothing is added.
    /// </summary>
    public void PrepoolVisuals(int indexAmongMyType, int maxToPreAllocate, int maxStepSize = -1) {
        if ((allMyResTypes[indexAmongMyType].builderPrefab as MachineVisuals<T, V>).BuildInfoType.buildEffectData !=
            null) {
            var visuals = allMyResTypes[indexAmongMyType].builderPrefab as MachineVisuals<T, V>;
            ObjectPool effectPool = ObjectPool.SetupPool(
                visuals.BuildInfoType.buildEffectData.buildEffectPrefab.gameObject, maxStepSize);
            int numToExpand = Math.Min(maxStepSize < 0 ? maxToPreAllocate : maxStepSize,
                maxToPreAllocate - effectPool.numAvailable);
            if (numToExpand > 0) {
                effectPool.ExpandPool(numToExpand);
            }
        }
    }

    /// <summary>
    /// Drops every erase hologram and frees every visual slot. Keys are copied to a list first
    /// because RemoveVisuals removes entries from visualsIndexMapping during the loop.
    /// </summary>
    public void ClearAllVisuals() {
        if (typeEnum == MachineTypeEnum.NONE) {
            return;
        }

        if (eraseHolograms != null) {
            for (int i = 0; i < eraseHolograms.Count; i++) {
                eraseHolograms[i].AbandonHologramPreview(false);
            }
            eraseHolograms.Clear();
        }

        foreach (int visIndex in visualsIndexMapping.Keys.ToList()) {
            RemoveVisuals(visIndex);
        }
    }

    /// <summary>
    /// Binds an instance to a visual slot and initializes it, returning the slot or -1. An existing
    /// mapping is logged and reused; normally a slot is popped from availableVisualIndices; with
    /// the stack empty it scans for a slot whose instance index is negative. It then sets index,
    /// state and transforms and seeds player distance and audio range.
    /// </summary>
    protected int SetupVisualsDataStruct(in int instIndex) {
        hasUpdatedVisibility = true;
        if (visualsIndexMapping.TryGetValue(instIndex, out var curVisualsIndex)) {
            Debug.LogError(
                $"{myArray[instIndex].CreateRef()} already mapped to visuals #{curVisualsIndex} for {typeEnum} with sim {FactorySimManager.GetCurIndex()}");
        } else if (availableVisualIndices.TryPop(out curVisualsIndex)) {
            // A popped slot still mapped to another instance is logged but taken over anyway.
            if (visualsList[curVisualsIndex].myInstRef.IsValid() &&
                visualsIndexMapping.ContainsKey(visualsList[curVisualsIndex].myInstRef._index)) {
                Debug.LogError(
                    $"{myArray[instIndex].CreateRef()} can't map to visuals #{curVisualsIndex} for {typeEnum} because it's already mapped to {visualsList[curVisualsIndex].myInstRef} with sim {FactorySimManager.GetCurIndex()}");
            }

            visualsIndexMapping[instIndex] = curVisualsIndex;
        } else {
            Debug.LogError($"No visual indices found available for {myArray[instIndex].CreateRef()} in {typeEnum} with sim {FactorySimManager.GetCurIndex()}");
            curVisualsIndex = -1;
            for (int i = 0; i < visualsList.Length; i++) {
                if (visualsList[i].myInstRef._index < 0) {
                    curVisualsIndex = i;
                    break;
                }
            }
            
            if (curVisualsIndex < 0) {
                Debug.LogError($"Couldn't find any free visuals to use for {myArray[instIndex].CreateRef()} in {typeEnum}");
                return -1;
            }
            
            visualsIndexMapping[instIndex] = curVisualsIndex;
        }

        visualsList[curVisualsIndex].myIndex = curVisualsIndex;
        visualsList[curVisualsIndex].Init(ref myArray[instIndex]);
        visualsList[curVisualsIndex].InitState(ref myArray[instIndex]);
        visualsList[curVisualsIndex].UpdateTransforms(ref myArray[instIndex]);
        // Distance is computed here instead of waiting for the next distance pass, so audio range
        // is right from the start.
        GenerateData(instIndex).GetCommonData().curPlayerSqrDist = GetGridInfo(instIndex).GetSqrDistToPos(playerPos);
        visualsList[curVisualsIndex].UpdateAudioRange(visualsList[curVisualsIndex].commonData.curPlayerSqrDist);

        return curVisualsIndex;
    }

    /// <summary>
    /// Gives the visual slot a MachineVisuals object, popped from the resource type's pool or
    /// instantiated from the builder prefab, and links it both ways with the instance.
    /// </summary>
    protected void SetupVisualsInstance(in int instIndex, in int visualsIndex) {
        // Instantiate visual representations
        MachineVisuals<T, V> myVisuals;
        V rawData = myArray[instIndex].myDef;

        if (visualsPools[rawData.indexAmongMyType].Count == 0) {
            myVisuals = UnityEngine.Object.Instantiate(rawData.builderPrefab as MachineVisuals<T, V>);
        } else {
            myVisuals = visualsPools[rawData.indexAmongMyType].Pop();
            if (myVisuals.useGameObjectActivateWhenStreaming) {
                myVisuals.gameObject.SetActive(true);
            }
        }

        if (visualsList[visualsIndex].hasMachineVisuals) {
            Debug.LogError($"Already have visuals {visualsList[visualsIndex].machineVisuals.name} for " +
                           $"{visualsList[visualsIndex].myInstRef} with index {visualsIndex}",
                visualsList[visualsIndex].machineVisuals);
        }

        myVisuals.myInstRef = myArray[instIndex].CreateRef();
        myArray[instIndex].SetGameObjReference(myVisuals.gameObject);
        visualsList[visualsIndex].machineVisuals = myVisuals;
        visualsList[visualsIndex].hasMachineVisuals = myVisuals != null;
        // T is a value type, so cachedInstance holds a copy of the instance as it is now.
        visualsList[visualsIndex].machineVisuals.cachedInstance = myArray[instIndex];
        visualsList[visualsIndex].streamedInstance.InitForMachineVisuals(myVisuals, ref myArray[instIndex]);
        visualsList[visualsIndex].UpdateTransforms(ref myArray[instIndex]);
    }

    /// <summary>
    /// addData false reuses an existing mapping instead of allocating a slot; addInstance false
    /// stops after the data slot, as used for types without prefab instances.
    /// </summary>
    protected void SetupVisuals(in int instIndex, bool addData = true, bool addInstance = true) {
        int visualsIndex = -1;

        if (addData) {
            visualsIndex = SetupVisualsDataStruct(instIndex);
        }

        if (addInstance) {
            if (visualsIndex < 0 && !visualsIndexMapping.TryGetValue(instIndex, out visualsIndex)) {
                Debug.LogError($"Couldn't find existing vis data for {typeEnum} @{instIndex}");
                return;
            }
            SetupVisualsInstance(instIndex, visualsIndex);
        }
    }

    /// <summary>
    /// Default wrapper around the instance's visual slot, overridable per type. The dictionary
    /// indexer throws when the instance has no visuals.
    /// </summary>
    protected virtual ITypedStreamedMachineInstance<T, V> GenerateData(int instIndex) {
        return DefaultStreamedMachineInstance<T,V>.Generate(visualsIndexMapping[instIndex],
            ref visualsList, myArray[instIndex].myDef);
    }
    #endregion


    /// <summary>
    /// Local per-instance update called from RunLocalUpdates: refreshes player distance when this
    /// frame's distance pass is on, runs type-specific visuals into the dynamic matrix span when
    /// the frequency allows, and refreshes audio range when the type always does or distances
    /// changed.
    /// </summary>
    public virtual void UpdateGpuiFunction(ref T curInst, ref StreamedMachineData<T, V> visData,
        GPUI_Manager gpuiMan, float dt, GPUI_Manager.MachineGpuiUpdateType updateMode, Span<Matrix4x4> localDynamicMatrices) {
        ref GridInfo gridInfo = ref curInst.GetGridInfoRef(ref curInst);
        bool shouldShowMeshes = visData.commonData.showGPUIMeshes;
            
        // Check Range from player
        if (shouldUpdatePlayerDistThisFrame) {
            visData.commonData.curPlayerSqrDist = gridInfo.GetSqrDistToPos(playerPos);
        }

        // Relegate specific mesh updates to resource-type specific UpdateVisuals computations
        if (shouldRunVisUpdateFuncsThisFrame) {
            visData.UpdateMachineVisuals(ref curInst, localDynamicMatrices, dt, shouldShowMeshes);
        }

        if (hasAudioUpdates || shouldUpdatePlayerDistThisFrame) {
            // Update Audio Range
            visData.UpdateAudioRange(visData.commonData.curPlayerSqrDist);
        }
    }
    
    /// <summary>
    /// Schedules one append job per GPUI mesh buffer of this resource type, reading the world
    /// matrices from ScheduleComputeMatrices. Dynamic meshes and dynamic map markers are always
    /// appended; static meshes and static maps only when their bit is in updateMode. Each job
    /// chains on the handle already stored for its mesh index, so resource types writing the same
    /// buffer run one after another.
    /// </summary>
    public virtual void ScheduleJobsToPushGPUData(V resourceType, GPUI_Manager.MachineGpuiUpdateType updateMode,
        ref StreamedMatrixData streamedMatrixData,
        NativeArray<JobHandle> inputDependencies) {
        NativeArray<float4x4> allWorldMatrices = streamedMatrixData.CurrentWorldMatrices;
        NativeArray<InstanceToRenderInformation> allInformation = streamedMatrixData.RenderingInformation;
        GPUI_Manager gpuiMan = GPUI_Manager.instance;
        int[][][] groupLookup = gpuiMan.groupLookup;
        int resId = resourceType.uniqueId;
        MachineBasedLogisticsObject myBuilderPrefab = resourceType.rawBuilderPrefab;
        List<GPUI_Manager.DataForGPUI> gpuiManAllMeshDatas = gpuiMan.allMeshDatas;

        // The i-th mesh index here is paired with the i-th entry of the prefab's
        // gpuiDynamicMeshes, so both must list meshes in the same order.
        int[] idx = groupLookup[resId][(int)GPUI_Manager.ClearBufferType.DynamicMachineMesh];
        for (int i = 0; i < idx.Length; i++) {
            int meshIndex         = idx[i];
            GPUI_Manager.DataForGPUI data = gpuiManAllMeshDatas[meshIndex];

            inputDependencies[meshIndex] = new AppendMatrixAndVariationDataToBuffer {
                WorldMatrices = allWorldMatrices,
                RenderingInformation = allInformation,
                OutputMatrices = data.objectMatrices,
                OutputVariation = data.objectVariations,
                NumberOfWorldMatricesPerInstance = myBuilderPrefab.bakedData.matrices.Length,
                MatrixIndex = myBuilderPrefab.gpuiDynamicMeshes[i].matrixIndex,
                HasVariationBuffer = data.hasVariationBuffer,
                UseVariationBufferOverride = data.useVariationBufferOverride,
                HideMeshes = true,
                CheckVariation =  false
            }.Schedule(inputDependencies[meshIndex]);
        }

        idx = groupLookup[resId][(int)GPUI_Manager.ClearBufferType.DynamicMapMarker];
        for (int i = 0; i < idx.Length; i++) {
            int meshIndex         = idx[i];
            GPUI_Manager.DataForGPUI data = gpuiManAllMeshDatas[meshIndex];

            inputDependencies[meshIndex] = new AppendMatrixAndVariationDataToBuffer {
                WorldMatrices = allWorldMatrices,
                RenderingInformation = allInformation,
                OutputMatrices = data.objectMatrices,
                OutputVariation = data.objectVariations,
                NumberOfWorldMatricesPerInstance = myBuilderPrefab.bakedData.matrices.Length,
                MatrixIndex = myBuilderPrefab.gpuiDynamicMapMeshes[i].matrixIndex,
                HasVariationBuffer = false,
                UseVariationBufferOverride = false,
                HideMeshes = false,
                CheckVariation = false
            }.Schedule(inputDependencies[meshIndex]);
        }
        
        // Static buffers are refilled only when static meshes are rebuilt this frame, with
        // variation checks against each mesh's variation set.
        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) == GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) {
            idx = groupLookup[resId][(int)GPUI_Manager.ClearBufferType.StaticMachineMesh];
            for (int i = 0; i < idx.Length; i++) {
                int meshIndex         = idx[i];
                GPUI_Manager.DataForGPUI data = gpuiManAllMeshDatas[meshIndex];

                inputDependencies[meshIndex] = new AppendMatrixAndVariationDataToBuffer {
                    WorldMatrices = allWorldMatrices,
                    RenderingInformation = allInformation,
                    OutputMatrices = data.objectMatrices,
                    OutputVariation = data.objectVariations,
                    NumberOfWorldMatricesPerInstance = myBuilderPrefab.bakedData.matrices.Length,
                    MatrixIndex = myBuilderPrefab.gpuiStaticMeshes[i].matrixIndex,
                    HasVariationBuffer = data.hasVariationBuffer,
                    UseVariationBufferOverride = data.useVariationBufferOverride,
                    HideMeshes = true,
                    MeshVariationIndex = myBuilderPrefab.gpuiStaticMeshes[i].variationSetIndex,
                    CheckVariation =  true
                }.Schedule(inputDependencies[meshIndex]);
            }
        }

        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMaps) == GPUI_Manager.MachineGpuiUpdateType.StaticMaps) {
            idx = groupLookup[resId][(int)GPUI_Manager.ClearBufferType.StaticMapMarker];
            for (int i = 0; i < idx.Length; i++) {
                int meshIndex         = idx[i];
                GPUI_Manager.DataForGPUI data = gpuiManAllMeshDatas[meshIndex];

                inputDependencies[meshIndex] = new AppendMatrixAndVariationDataToBuffer {
                    WorldMatrices = allWorldMatrices,
                    RenderingInformation = allInformation,
                    OutputMatrices = data.objectMatrices,
                    OutputVariation = data.objectVariations,
                    NumberOfWorldMatricesPerInstance = myBuilderPrefab.bakedData.matrices.Length,
                    MatrixIndex = myBuilderPrefab.gpuiStaticMapMeshes[i].matrixIndex,
                    HasVariationBuffer = false,
                    UseVariationBufferOverride = false,
                    HideMeshes = false,
                    MeshVariationIndex = myBuilderPrefab.gpuiStaticMapMeshes[i].variationSetIndex,
                    CheckVariation =  true
                }.Schedule(inputDependencies[meshIndex]);
            }
        }
    }

    /// <summary>
    /// World-space per-instance update: writes forced transforms back, updates lights, particles
    /// and ports from the instance's world matrices. Instances with hidden meshes skip all of it.
    /// </summary>
    public virtual void UpdateGpuiFunctionWorldMatrices(ref T curInst, ref StreamedMachineData<T, V> visData,
        GPUI_Manager gpuiMan, GPUI_Manager.MachineGpuiUpdateType updateMode,
        Span<Matrix4x4> worldMatrices) {
        ref CommonMachineInfo commonData = ref curInst.GetCommonInfoRef(ref curInst);
        ref GridInfo gridInfo = ref curInst.GetGridInfoRef(ref curInst);
        bool shouldShowMeshes = visData.commonData.showGPUIMeshes;
        GenericMachineInstanceRef instRef = commonData.CreateGenericRef();
        // Forced transforms are written only when the mode includes a mesh pass.
        if (shouldShowMeshes && curInst.myDef.bakedData.forceUpdateIndices.Length > 0 && (updateMode & GPUI_Manager.MachineGpuiUpdateType.AllMeshes) != 0) {
            curInst.myDef.bakedData.WriteToTransforms(worldMatrices, visData.machineVisuals.forceUpdatedTransforms);
        }

        if (shouldShowMeshes) {
            // Update Lights
            if (curInst.myDef.bakedData.hasLightData) {
                // Lights update when their params are all static, or when the machine has finished
                // building and its FX bit is on.
                if (curInst.myDef.bakedData.allLightsStaticParams ||
                    (visData.commonData.isBuilding == false && (visData.commonData.isOnState & MachineIsOnState.FX) != 0)) {
                    // Begin managing dynamic ranged machines
                    if (curInst.myDef.bakedData.hasUnityLights && !shouldUpdatePlayerDistThisFrame) {
                        // The local pass skipped distance this frame, so Unity lights get a fresh
                        // distance here.
                        visData.commonData.curPlayerSqrDist = gridInfo.GetSqrDistToPos(playerPos);
                    }

                    MachineLightManager.UpdateMachineLights(updateMode, typeEnum,
                        in instRef, curInst.myDef, worldMatrices, ref visData);
                }
            }

            // Update Particles
            MachineParticleManager.UpdateMachineParticles(updateMode, typeEnum, in instRef, curInst.myDef, worldMatrices, ref visData.commonData);
        }

        // None, set by DetermineUpdateMode, means there are no ports to redraw.
        if (shouldShowMeshes && isFullPortsUpdate != PortTypesUpdate.None) {
            MachinePortManager.UpdateMachinePorts(updateMode, typeEnum, in instRef, curInst.myDef, worldMatrices, ref visData,
                ref gridInfo, portTypesToRebuild, isFullPortsUpdate);
        }
    }

    /// <summary>
    /// Advances erase holograms and build animations of instances with visible meshes.
    /// </summary>
    public virtual void UpdateHologramAnims(in float dt) {
        if (typeEnum == MachineTypeEnum.NONE) {
            return;
        }

        // Erasure holograms live longer than the building does
        for (int i = eraseHolograms.Count - 1; i >= 0; i--) {
            // Finished holograms are removed by moving the last one into their place; walking
            // backward means the moved one was already visited. Order is not kept.
            if (eraseHolograms[i].DeconstructLoop()) {
                int lastIndex = eraseHolograms.Count - 1;
                if (i != lastIndex) {
                    eraseHolograms[i] = eraseHolograms[lastIndex];
                }
                eraseHolograms.RemoveAt(lastIndex);
            }
        }

        foreach (var itemIndex in IndicesVisibleNow) {
            visualsIndexMapping.TryGetValue(itemIndex, out var visIndex);
            if (visualsList[visIndex].commonData.isBuilding) {
                visualsList[visIndex].UpdateBuildAnimations(ref myArray[itemIndex]);
            }
        }
    }

    /// <summary>
    /// Turns the dirty flags into this frame's update mode and clears them, so it must run once per
    /// visual update before the other stages. Example for an unshared type after a build:
    /// DynamicMeshes, StaticMeshes through hasDynamicChanges, StaticMaps through the map refresh,
    /// and DrawPorts if any port type is dirty.
    /// </summary>
    protected virtual GPUI_Manager.MachineGpuiUpdateType DetermineUpdateMode() {
        // NoMeshNeedsUpdate only when nothing changed and nothing is on the map; otherwise bits
        // are added to Uninitialized below.
        GPUI_Manager.MachineGpuiUpdateType outType =
            (!hasBuiltOrErased && !hasUpdatedVisibility && IndicesOnMap.Length <= 0)
                ? GPUI_Manager.MachineGpuiUpdateType.NoMeshNeedsUpdate
                : GPUI_Manager.MachineGpuiUpdateType.Uninitialized;

        bool hasDynamicChanges = hasChangedHologram || hasUpdatedVisibility || hasBuiltOrErased || hasRotated || occlusionIndicesRebuilt;
        if (hasBuiltOrErased || hasUpdatedVisibility || hasRotated) {
            if (!needsToRebuildMapMarkers && sharedMapMachineTypes.Count <= 1) {
                SetFlagForMapRefresh();
            }
        }

        if (needsToRebuildMapMarkers || mapIndicesRebuilt) {
            outType |= GPUI_Manager.MachineGpuiUpdateType.StaticMaps;
        }

        // A material property change on any resource type also counts as a dynamic change.
        for (int i = allMyResTypes.Count - 1; i >= 0; i--) {
            hasDynamicChanges = hasDynamicChanges || allMyResTypes[i].updatedMaterialProps;
        }
        
        if (IndicesVisibleNow.Length > 0 || hasBuiltOrErased || hasUpdatedVisibility) {
            outType |= GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes;
            if (hasDynamicChanges) {
                outType |= GPUI_Manager.MachineGpuiUpdateType.StaticMeshes;
            } 
            if(portTypesToRebuild.Count > 0) {
                outType |= GPUI_Manager.MachineGpuiUpdateType.DrawPorts;
            }
        }

        // Distances are recomputed only when the camera moved past the threshold since the last
        // recompute, and never for NoVisualUpdates types.
        shouldUpdatePlayerDistThisFrame = updateFrequency != VisualsUpdateFrequency.NoVisualUpdates &&
                                          WELVEREL_Utils.SqrDistance(playerPos, lastPlayerPos) > DIST_THRESHOLD_FOR_PLAYER_DIST_RECALC;
        if (shouldUpdatePlayerDistThisFrame) {
            lastPlayerPos = playerPos;
        }

        // Relies on the enum's declared order: only frequencies after UpdateOnlyAudio run
        // UpdateMachineVisuals.
        shouldRunVisUpdateFuncsThisFrame = updateFrequency > VisualsUpdateFrequency.UpdateOnlyAudio;

        curMachinesPlayingAudio = 0;

        hasChangedHologram = false;
        hasBuiltOrErased = false;
        hasUpdatedVisibility = false;
        hasRotated = false;
        needsToRebuildMapMarkers = false;

        occlusionIndicesRebuilt = false;
        colIndicesRebuilt = false;
        mapIndicesRebuilt = false;

        for (int i = allMyResTypes.Count - 1; i >= 0; i--) {
            allMyResTypes[i].updatedMaterialProps = false;
        }

        // Full when every port type is dirty, say 3 of 3; Partial for 1 of 3.
        if ((outType & GPUI_Manager.MachineGpuiUpdateType.DrawPorts) == GPUI_Manager.MachineGpuiUpdateType.DrawPorts) {
            isFullPortsUpdate = portTypesToRebuild.Count == portTypes.Count ? PortTypesUpdate.Full : PortTypesUpdate.Partial;
        } else {
            isFullPortsUpdate = PortTypesUpdate.None;
        }

        return outType;
    }

    /// <summary>
    /// Resets the GPUI buffer counts that are refilled this frame and removes modes that cannot
    /// run. Dynamic mesh buffers reset whenever the type has them, so they empty even when nothing
    /// is visible; static ones only when static meshes are rebuilt. Map modes drop when nothing is
    /// on the map, mesh modes when nothing is visible.
    /// </summary>
    protected void ClearMeshesAndConstrainUpdateFlags(ref GPUI_Manager.MachineGpuiUpdateType updateMode) {
        if ((validUpdateModes & GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes) ==
            GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes) {
            for (int i = 0; i < dynamicGpuiForMachineType.Count; i++) {
                // Dynamic map marker buffers are not reset here.
                if (dynamicGpuiForMachineType[i].updateType != GPUI_Manager.ClearBufferType.DynamicMapMarker) {
                    dynamicGpuiForMachineType[i].ResetCount();
                }
            }
        }

        if ((updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) ==
            GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) {
            for (int i = 0; i < staticGpuiForMachineType.Count; i++) {
                staticGpuiForMachineType[i].ResetCount();
            }
        }

        updateMode &= validUpdateModes;

        // Mask off mesh updates (they will be guaranteed to run for their buffer clears even if there aren't any in-instance-LODs)
        // That's in contrast to map markers, which will never run if there aren't any instances on the map
        if (IndicesVisibleNow.Length == 0) {
            updateMode &= GPUI_Manager.MachineGpuiUpdateType.NoMeshes;
        }

        if (IndicesOnMap.Length == 0) {
            updateMode &= GPUI_Manager.MachineGpuiUpdateType.NoMaps;
        }
    }
 
    /// <summary>
    /// Builds the per-frame data the matrix jobs need: picks the instances to update, allocates per
    /// resource type matrix and render info arrays for them, fills them per instance and runs the
    /// local visuals update. It also prepares light, particle and port managers and removes
    /// colliders for indices leaving collision range.
    /// </summary>
    protected virtual unsafe void RunLocalUpdates(float dt, ref VisibilityData changedIndices, ref LocalMatrixUpdateData localMatrixUpdateData) {
        if (allMyResTypes.Count == 0) {
            return;
        }

        GPUI_Manager gpuiMan = GPUI_Manager.instance;

        MachineLightManager.PrepMachineLights(localMatrixUpdateData.UpdateMode, typeEnum);
        MachineParticleManager.PrepMachineParticleInstances(localMatrixUpdateData.UpdateMode, typeEnum);
        if (portTypesToRebuild.Count > 0) {
            MachinePortManager.PrepClearMachinePorts(localMatrixUpdateData.ClearMode, typeEnum, portTypesToRebuild);
        }

        bool updatedMaps = (localMatrixUpdateData.UpdateMode & GPUI_Manager.MachineGpuiUpdateType.AllMaps) != 0;
        bool updatedMeshes = (localMatrixUpdateData.UpdateMode & GPUI_Manager.MachineGpuiUpdateType.AllMeshes) != 0;
        MachineColliderManager.RemoveColliders<T, V>(changedIndices.RemovedCollisionIndices, myArray);

        localMatrixUpdateData.ResourceMatrixData =
            CollectionHelper.CreateNativeArray<StreamedMatrixData>(allMyResTypes.Count, GameLogic.PerFrameAllocator.Handle);
        localMatrixUpdateData.IndexToVisualDataIndex = CollectionHelper.CreateNativeArray<int>(curCount, GameLogic.PerFrameAllocator.Handle);
        var idxToVisIdx = localMatrixUpdateData.IndexToVisualDataIndex;
        var resMatData = localMatrixUpdateData.ResourceMatrixData;
        
        // Stored plus one so 0, the array's default, marks an instance without visuals; readers
        // subtract 1. Visual slot 0 is stored as 1.
        foreach (KeyValuePair<int, int> valuePair in visualsIndexMapping) {
            idxToVisIdx[valuePair.Key] = valuePair.Value + 1;
        }

        // All map indices are updated when maps, visuals, distances or new colliders are involved;
        // otherwise only mesh-visible ones.
        var updateCollider = updatedMaps || shouldRunVisUpdateFuncsThisFrame ||
                             shouldUpdatePlayerDistThisFrame || changedIndices.AddedCollisionIndices.Length > 0;
        
        var indicesToUpdate = new NativeList<int>(GameLogic.PerFrameAllocator.Handle);
        indicesToUpdate.AddRange(updateCollider ? IndicesOnMap.AsArray() : IndicesVisibleNow.AsArray());

        // Runs synchronously against IsActive, the visual mapping and visualsList length, so the
        // list is final before it sizes the arrays below.
        new RemoveInvalidIndicesJob {
            IsActive = IsActive.AsArray(),
            IndicesToUpdateList = indicesToUpdate,
            IndexToVisualDataIndex = idxToVisIdx,
            VisualsListLength = visualsList.Length
        }.Run();

        localMatrixUpdateData.IndicesToUpdate = indicesToUpdate.AsArray();
        localMatrixUpdateData.IsMeshVisible = CollectionHelper.CreateNativeArray<bool>(localMatrixUpdateData.IndicesToUpdate.Length, GameLogic.PerFrameAllocator.Handle);
        localMatrixUpdateData.ShouldAddCollider = CollectionHelper.CreateNativeArray<bool>(localMatrixUpdateData.IndicesToUpdate.Length, GameLogic.PerFrameAllocator.Handle);

        var idxToUp = localMatrixUpdateData.IndicesToUpdate;
        var isMeshVis = localMatrixUpdateData.IsMeshVisible;
        var shouldAddCol = localMatrixUpdateData.ShouldAddCollider;
        // Both jobs run synchronously and set one flag per entry of IndicesToUpdate against
        // another list: mesh-visible indices, then newly added collision indices.
        // RunWorldMatrixVisualUpdate reads these flags per entry.
        new MarkActiveIndicesJob {
            IsActive = isMeshVis,
            IndicesOnMap = idxToUp,
            ActiveIndices = IndicesVisibleNow.AsArray()
        }.Run();
        
        new MarkActiveIndicesJob {
            IsActive = shouldAddCol,
            IndicesOnMap = idxToUp,
            ActiveIndices = changedIndices.AddedCollisionIndices.AsArray()
        }.Run();

        localMatrixUpdateData.TotalCountByType = CollectionHelper.CreateNativeArray<int>(idxToUp.Length, GameLogic.PerFrameAllocator.Handle);
        // For each resource type, copies baked matrices and fills CurrentLocalDynamicMatrices with
        // the type's initial dynamic values repeated once per updated instance. Arrays are sized
        // for all updated instances, though only TotalCount belong to this type. Example: 3
        // dynamic values and 5 instances give 15 matrices.
        for (int resIdx = 0; resIdx < allMyResTypes.Count; resIdx++) {
            BakedMachineData data = allMyResTypes[resIdx].rawBuilderPrefab.bakedData;
            StreamedMatrixData streamedMatrixData = resMatData[resIdx];
            streamedMatrixData.BakedMatrixData =  CollectionHelper.CreateNativeArray<MachineMatrices.MatrixInstData, RewindableAllocator>(data.matrices, ref GameLogic.PerFrameAllocator);
            var localMatrixList =  CollectionHelper.CreateNativeArray<Matrix4x4, RewindableAllocator>(data.dynamicInitialValues, ref GameLogic.PerFrameAllocator);
            streamedMatrixData.CurrentLocalDynamicMatrices = CollectionHelper.CreateNativeArray<float4x4>(idxToUp.Length * localMatrixList.Length, GameLogic.PerFrameAllocator.Handle, NativeArrayOptions.UninitializedMemory);
            streamedMatrixData.RenderingInformation = CollectionHelper.CreateNativeArray<InstanceToRenderInformation>(idxToUp.Length, GameLogic.PerFrameAllocator.Handle, NativeArrayOptions.UninitializedMemory);
            resMatData[resIdx] = streamedMatrixData;
            UnsafeUtility.MemCpyReplicate(resMatData[resIdx].CurrentLocalDynamicMatrices.GetUnsafePtr(), localMatrixList.GetUnsafePtr<Matrix4x4>(), 
                localMatrixList.Length * UnsafeUtility.SizeOf<float4x4>(), idxToUp.Length);
        }

        var totalCountByType = localMatrixUpdateData.TotalCountByType;
        // TotalCount acts as a running counter per resource type, giving each instance its slot in
        // that type's arrays; totalCountByType keeps the slot for RunWorldMatrixVisualUpdate.
        // Example: updated instances of types A, B, A get slots 0, 0, 1.
        for (int i = 0; i < idxToUp.Length; i++) {
            int dataIndex = idxToUp[i];
            int visIndex = idxToVisIdx[dataIndex] - 1;
            V myDef = myArray[dataIndex].myDef;
            int rawIndex = myDef.indexAmongMyType;
            int totalCount = resMatData.GetElementByRef(rawIndex).TotalCount; 
            totalCountByType[i] = totalCount;
            resMatData.GetElementByRef(rawIndex).TotalCount++;

            ref T curInst = ref myArray[dataIndex];
            ref GridInfo commonData = ref curInst.GetGridInfoRef(ref curInst);
            ref CommonMachineInfo commonMachineInfo = ref curInst.GetCommonInfoRef(ref curInst);
            ref StreamedMachineData<T, V> curData = ref visualsList[visIndex];
            
            ref InstanceToRenderInformation curRenderInfo = ref resMatData.GetElementByRef(rawIndex).RenderingInformation.GetElementByRef(totalCount);
            curRenderInfo.MinPos = commonData.minPos;
            curRenderInfo.Dims = commonData.dims;
            curRenderInfo.YawRotation = commonData.YawRotation;
            curRenderInfo.ShowGPUIMesh = curData.commonData.showGPUIMeshes;
            curRenderInfo.MaterialPropState = curData.commonData.materialPropState;
            curRenderInfo.OverrideMaterialPropState = curData.commonData.overrideMaterialPropState;
            // Variation becomes a one-bit mask: index 2 gives 4, a negative index gives 0.
            curRenderInfo.VariationIndex = commonMachineInfo.variationIndex < 0 ? 0 : (VariationIndex)(1 << commonMachineInfo.variationIndex);
            
            
            // Copy Custom per frame local matrices to resMatData.GetElementByRef(rawIndex).CurrentLocalMatrices
            var dynamicMatrix = (float4x4*)resMatData.GetElementByRef(rawIndex).CurrentLocalDynamicMatrices.GetUnsafePtr()
                                + totalCount * myDef.bakedData.dynamicInitialValues.Length;
            // Each instance owns dynamicInitialValues.Length consecutive local matrices starting
            // at its slot times that length.
            var dynamicMatrixSpan = new Span<Matrix4x4>(dynamicMatrix, myDef.bakedData.dynamicInitialValues.Length);

            // Force off logic is Explosive specific. Explosives have a mesh offset from the explosive, unlike everywhere else 
            if (typeof(T) == typeof(ExplosiveInstance)) {
                ExplosiveInstance expl = Unsafe.As<T, ExplosiveInstance>(ref myArray[dataIndex]);
                dynamicMatrixSpan[0] = WELVEREL_Utils.GetTRSMatrixOptimized(expl.visualPositionOffset,
                    Quaternion.Euler(expl.visualOrientation));
            }
            
            // Meshes are masked off per instance when it is not mesh-visible or no mesh pass runs,
            // leaving map work.
            var updateMode = !isMeshVis[i] || !updatedMeshes ? 
                localMatrixUpdateData.UpdateMode & GPUI_Manager.MachineGpuiUpdateType.NoMeshes 
                : localMatrixUpdateData.UpdateMode;
            UpdateGpuiFunction(ref myArray[dataIndex], ref curData, gpuiMan, dt, updateMode, dynamicMatrixSpan);
            if (contributesToMusicIntensity && curData.IsAnyAudioPlaying()) {
                curMachinesPlayingAudio++;
            }
        }
    }

    /// <summary>
    /// Schedules one parallel job per resource type that turns baked and dynamic local matrices
    /// into TotalCount × matrices.Length world matrices. Relies on the ResourceMatrixData and
    /// TotalCount values filled by RunLocalUpdates.
    /// </summary>
    public void ScheduleComputeMatrices(ref LocalMatrixUpdateData updateData, NativeList<JobHandle> inputDependencies) {
        for (int i = 0; i < allMyResTypes.Count; i++) {
            ref StreamedMatrixData resData = ref updateData.ResourceMatrixData.GetElementByRef(i);
            var data = allMyResTypes[i].bakedData.matrices;
            
            resData.CurrentWorldMatrices = CollectionHelper.CreateNativeArray<float4x4>(resData.TotalCount * data.Length, GameLogic.PerFrameAllocator.Handle, NativeArrayOptions.UninitializedMemory);
            var dynamicLocalMatrixIndex = CollectionHelper.CreateNativeArray<int>(data.Length, GameLogic.PerFrameAllocator.Handle);
            int dynamicPos = 0;
            // Maps each baked matrix index to its position in dynamicIndices or -1; the single
            // forward pass needs dynamicIndices sorted ascending. Example: 4 matrices with
            // dynamicIndices [1, 3] give [-1, 0, -1, 1].
            for (short j = 0; j < data.Length; j++) {
                if (dynamicPos < allMyResTypes[i].bakedData.dynamicIndices.Length 
                    && allMyResTypes[i].bakedData.dynamicIndices[dynamicPos] == j) {
                    dynamicLocalMatrixIndex[j] = dynamicPos;
                    dynamicPos++;
                } else {
                    dynamicLocalMatrixIndex[j] = -1;
                }
            }
            
            var jobData = new ComputeTransformMatricesAndSetVariantIndexJob {
                    DynamicLocalMatrixIndex = dynamicLocalMatrixIndex,
                    BakedMatrixData = resData.BakedMatrixData,
                    CurrentWorldMatrices = resData.CurrentWorldMatrices,
                    CurrentLocalMatrices = resData.CurrentLocalDynamicMatrices,
                    RenderingInformation = resData.RenderingInformation,
                    NumberOfWorldMatricesPerInstance = resData.BakedMatrixData.Length,
                    NumberOfLocalMatricesPerInstance = allMyResTypes[i].bakedData.dynamicInitialValues.Length,
                    ShouldSetVariantIndexToNone = SetVariantIndexToNone
                };
            int innerLoopBatchCount = 1024;
            inputDependencies.Add(jobData.ScheduleParallel(resData.TotalCount, innerLoopBatchCount, default));
        }
    }

    /// <summary>
    /// Hands every resource type's computed matrices to ScheduleJobsToPushGPUData, so world
    /// matrices must be scheduled first.
    /// </summary>
    public void SchedulePushGPUData(ref LocalMatrixUpdateData updateData, NativeArray<JobHandle> inputDependencies) {
        for (int i = 0; i < allMyResTypes.Count; i++) {
            ref StreamedMatrixData streamedMatrixData = ref updateData.ResourceMatrixData.GetElementByRef(i);
            ScheduleJobsToPushGPUData(allMyResTypes[i], updateData.UpdateMode, ref streamedMatrixData, inputDependencies);
        }
    }

    /// <summary>
    /// Second per-instance pass over the same IndicesToUpdate, now with world matrices: draws
    /// outlines and the assembler's output resource, runs UpdateGpuiFunctionWorldMatrices and adds
    /// new colliders. It then finishes the light, particle and port managers and writes out
    /// buffers. World matrices are read by raw pointer, so the ScheduleComputeMatrices jobs must
    /// have completed.
    /// </summary>
    public virtual unsafe void RunWorldMatrixVisualUpdate(float dt, ref VisibilityData changedIndices, ref LocalMatrixUpdateData updateData) { 
         if (allMyResTypes.Count == 0) {
             return;
         }
 
         GPUI_Manager gpuiMan = GPUI_Manager.instance;
 
         // Extra work pulled out of the job
         bool updatedMeshes = (updateData.UpdateMode & GPUI_Manager.MachineGpuiUpdateType.AllMeshes) != 0;

         for (int i = 0; i < updateData.IndicesToUpdate.Length; i++) {
             int dataIndex = updateData.IndicesToUpdate[i];
             int visIndex = updateData.IndexToVisualDataIndex[dataIndex] - 1;
             V myDef = myArray[dataIndex].myDef;
             int rawIndex = myDef.indexAmongMyType;
             var totalMatrixData = updateData.ResourceMatrixData.GetElementByRef(rawIndex).CurrentWorldMatrices;
             // The instance's world matrices start at its slot from RunLocalUpdates times the
             // matrices per instance.
             var dynamicMatrix = (float4x4*)totalMatrixData.GetUnsafePtr()
                                 + updateData.TotalCountByType[i] * myDef.bakedData.matrices.Length;
             var dynamicMatrixSpan = new Span<Matrix4x4>(dynamicMatrix, myDef.bakedData.matrices.Length);

             // Outline drawing is a one-shot request, cleared once drawn.
             if (visualsList[visIndex].shouldRenderOutline) {
                 myDef.bakedData.RenderOutline(dynamicMatrixSpan);
                 visualsList[visIndex].shouldRenderOutline = false;
             }
             
             if (typeof(T) == typeof(AssemblerInstance)) {
                 AssemblerInstance assembler = Unsafe.As<T, AssemblerInstance>(ref myArray[dataIndex]);
                 int resAnimMatrixIndex = (assembler._myDef.rawBuilderPrefab as AssemblerVisuals)
                     .resAnimMatrixIndex;
                 // Draws the recipe's first output at the resource animation matrix; a recipe
                 // without outputs is only logged.
                 if (assembler.targetRecipe != null) {
                     if (assembler.targetRecipe.outputTypes.Length == 0)
                         Debug.LogError($"Recipe id {assembler.targetRecipe.uniqueId} attached to assembler has no outputs");
                     else
                         GPUI_Manager.instance.DrawConveyorResource(
                             resType: assembler.targetRecipe.outputTypes[0].uniqueId,
                             baseXfm: dynamicMatrixSpan[resAnimMatrixIndex]);
                 }
             }
             
             var updateMode = !updateData.IsMeshVisible[i] || !updatedMeshes ? 
                 updateData.UpdateMode & GPUI_Manager.MachineGpuiUpdateType.NoMeshes 
                 : updateData.UpdateMode;
             UpdateGpuiFunctionWorldMatrices(ref myArray[dataIndex], ref visualsList[visIndex], gpuiMan, updateMode,
                 dynamicMatrixSpan);

             if (updateData.ShouldAddCollider[i]) {
                 AddCollider(dataIndex, dynamicMatrixSpan);
             }
         }
         
         MachineLightManager.ExecuteCleanupMachineLights(updateData.ClearMode, typeEnum);
         MachineParticleManager.ClearUsedMachineParticleInstances(updateData.ClearMode, typeEnum); 

         // Push static changes now that they've been updated
         if ((updateData.ClearMode &
              GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) == GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) {
             // Gated by ClearMode, the unmasked mode, matching the reset done before masking, so
             // buffers that were reset are always written out.
             for (int i = 0; i < staticGpuiForMachineType.Count; i++) {
                 staticGpuiForMachineType[i].WriteOutChanges();
             }
         }
 
         if ((updateData.ClearMode & GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes) == GPUI_Manager.MachineGpuiUpdateType.DynamicMeshes) {
             for (int i = 0; i < dynamicGpuiForMachineType.Count; i++) {
                 dynamicGpuiForMachineType[i].WriteOutChanges();
             }
         }
 
         // Clearing portTypesToRebuild ends the redraw request, so the next DetermineUpdateMode
         // sees no dirty ports unless new ones are marked.
         if (portTypesToRebuild.Count > 0) {
             MachinePortManager.ClearMachinePorts(updateData.ClearMode, typeEnum);
             portTypesToRebuild.Clear();
         }
     }

    /// <summary>
    /// This runs on the visual frame. Local update assembles the final GPUI data to be pushed to the gpui import list, and contains
    /// things like dynamic mesh transforms, light updates, and particle updates. Because these updates require information
    /// of the world matrices, they cannot be done at the same time as other moved-to-job functions. World update is
    /// the transformed matrix values to world space.
    /// </summary>
    public virtual void RunLocalMatrixVisualUpdate(float dt, ref VisibilityData changedIndices, ref LocalMatrixUpdateData localMatrixUpdateData) {
        // ClearMode keeps the unmasked mode for the clear and write-out steps, while UpdateMode is
        // then narrowed to valid, non-empty modes.
        localMatrixUpdateData.UpdateMode = DetermineUpdateMode(); 
        localMatrixUpdateData.ClearMode = localMatrixUpdateData.UpdateMode;
        ClearMeshesAndConstrainUpdateFlags(ref localMatrixUpdateData.UpdateMode);
        RunLocalUpdates(dt, ref changedIndices, ref localMatrixUpdateData);
    } 

    /// <summary>
    /// Refreshes the power network from grid neighbors only when the instance's flag asks for it.
    /// </summary>
    protected void UpdatePowerStatus(ref T curInst) {
        ref PowerInfo powerInfo = ref curInst.GetPowerInfoRef(ref curInst);
        if (powerInfo.shouldRefreshPowerNetwork) {
            ref GridInfo gridInfo = ref curInst.GetGridInfoRef(ref curInst);
            powerInfo.RefreshPowerNetwork(gridInfo.neighbors, curInst.CreateRef());
        }
    }
#endregion

    #region Copying and Syncing Functions

    /// <summary>
    /// Only lists of exactly the same generic type can share visuals; any other throws.
    /// </summary>
    public void CopyVisuals(IMachineList target) {
        if (target is MachineInstanceList<T, V> typedList) {
            CopyVisuals(typedList);
        } else {
            throw new InvalidCastException($"Couldn't cast {target} to be a {GetType()}");
        }
    }

    /// <summary>
    /// Visual containers are shared by reference, so both lists then act on the same slots, pools
    /// and mapping; the sorted index lists are copied by value into the target's own native lists.
    /// </summary>
    protected void CopyVisuals(MachineInstanceList<T, V> newList) {
        newList.visualsList = visualsList;    // reference assignment ok
        newList.visualsPools = visualsPools;
        newList.eraseHolograms = eraseHolograms;
        newList.visualsIndexMapping = visualsIndexMapping;
        newList.availableVisualIndices = availableVisualIndices;

        // Copy these more directly to avoid unnecessary GC
        newList.IndicesOnMap.Clear();
        newList.IndicesOnMap.AddRange(IndicesOnMap.AsArray());
        newList.VisibleCollisionIndices.Clear();
        newList.VisibleCollisionIndices.AddRange(VisibleCollisionIndices.AsArray());
        newList.IndicesVisibleNow.Clear();
        newList.IndicesVisibleNow.AddRange(IndicesVisibleNow.AsArray());
        newList.NeedRebuiltCollision.Clear();
        newList.NeedRebuiltCollision.AddRange(NeedRebuiltCollision.AsArray());
    }

    /// <summary>
    /// Copies the data-portions of the machine instance list to the supplied list. The only visuals-dependent data that
    /// are copied are the arrays of the MachineInstanceList, but nothing specific to MachineVisuals or ResourceType visuals
    /// data.
    /// </summary>
    public void CopyTo(IMachineList target, bool keepVisualsData) {
        if (target is MachineInstanceList<T, V> typedList) {
            CopyTo(typedList, keepVisualsData);
        } else {
            throw new InvalidCastException($"Couldn't cast {target} to be a {GetType()}");
        }
    }

    /// <summary>
    /// Copy data for the instances and relevant rendering information
    /// </summary>
    protected virtual void CopyTo(MachineInstanceList<T, V> newList, bool skipVisualDataCopy) {
        // Copy these more directly to avoid unnecessary GC
        newList.IsActive.Clear();
        // IsActive and bounds are copied into the target's own native lists, keeping its
        // allocations.
        newList.IsActive.AddRange(IsActive.AsArray());
        newList.InstancesBounds.Clear();
        newList.InstancesBounds.AddRange(InstancesBounds.AsArray());

        newList.mapIndicesRebuilt = mapIndicesRebuilt;
        newList.colIndicesRebuilt = colIndicesRebuilt;
        newList.occlusionIndicesRebuilt = occlusionIndicesRebuilt;

        newList.hasRotated = hasRotated;
        newList.hasBuiltOrErased = hasBuiltOrErased;
        newList.hasChangedHologram = hasChangedHologram;

        newList.sourceDef = sourceDef;
        newList.canEverUsePower = canEverUsePower;

        newList.hasUpdatedVisibility = hasUpdatedVisibility;

        // With skipVisualDataCopy the target keeps its own visual state.
        if (!skipVisualDataCopy) {
            CopyVisuals(newList);
        }

        newList.curCount = curCount;
        newList.preBuiltCount = preBuiltCount;

        // The target array only grows; only active slots are copied below, so inactive slots in
        // the target keep whatever they held.
        if (newList.myArray.Length < myArray.Length) {
            Array.Resize(ref newList.myArray, myArray.Length);
        }

        newList.unusedIndices.Clear();
        foreach (int unusedIndex in unusedIndices) {
            newList.unusedIndices.Add(unusedIndex);
        }

        // Each active instance is copied through the struct's own CopyFrom.
        for (int i = 0; i < curCount; i++) {
            if (IsActive[i]) {
                newList.myArray[i].CopyFrom(myArray[i]);
            }
        }
    }

    /// <summary>
    /// Updates active, a list of refs in slot order, by walking active slots and appending or
    /// inserting missing ones; returns true when anything was added. Entries are never removed.
    /// Example: active [0, 2] with active slots 0, 1, 2: slot 1 mismatches at position 1, is
    /// inserted, and the list becomes [0, 1, 2].
    /// </summary>
    public bool GetChangesInActiveList(ref List<MachineInstanceRef<T>> active) {
        bool hasChanged = false;

        int sourceIndex = 0;
        int curIndex = 0;
        while (sourceIndex < curCount) {
            ref T curInst = ref myArray[sourceIndex];
            
            if (IsActive[sourceIndex] == false) {
                sourceIndex++;
                continue;
            }
            
            if(curIndex >= active.Count) {
                hasChanged = true;
                active.Add(curInst.CreateRef());
                curIndex++;
            } else if (active[curIndex].index != sourceIndex) {
                hasChanged = true;
                active.Insert(curIndex++, curInst.CreateRef());
            } else {
                curIndex++;
            }

            sourceIndex++;
        }

        return hasChanged;
    }
#endregion
    
    #region Instance Access

    #region ADD/REMOVE/GET_INDEX


    /// <summary>
    /// Adds with a fresh instance id from MachineManager.
    /// </summary>
    public MachineInstanceRef<T> Add(ref T newObj) {
        return Add(ref newObj, MachineManager.instance.CreateNewInstanceId());
    }

    /// <summary>
    /// Puts newObj in a free slot or a new one at curCount, stamps the id and slot index, then
    /// copies it into myArray and returns a ref built from it. The reused slot is whichever one the
    /// HashSet enumerates first, not necessarily the lowest.
    /// </summary>
    public virtual MachineInstanceRef<T> Add(ref T newObj, uint newID) {
        int newIndex;
        // if we have an unused index, use it. Otherwise, we have to grow our instance array.
        if (unusedIndices.Count != 0) {
            // Find the first unused index
            using (var enumerator = unusedIndices.GetEnumerator()) {
                enumerator.MoveNext();
                newIndex = enumerator.Current;
            }

            unusedIndices.Remove(newIndex);
        } else {
            if (curCount >= myArray.Length) {
                // Grows by half: 10 to 15 to 22.
                Array.Resize(ref myArray, (myArray.Length * 3) / 2);
            }

            // Bounds and IsActive are extended one entry per new slot; the checks skip growth when
            // they are already long enough.
            if (curCount >= InstancesBounds.Length) {
                InstancesBounds.Add(new InstanceAABB());
            }

            if (curCount >= IsActive.Length) {
                IsActive.Add(false);
            }

            newIndex = curCount;
            curCount++;
        }

        ref CommonMachineInfo newCommonData = ref newObj.GetCommonInfoRef(ref newObj);
        newCommonData.instanceId = newID;
        newCommonData.index = newIndex;
        IsActive[newIndex] = true;
        myArray[newIndex] = newObj;
        MachineInstanceRef<T> retVal = newObj.CreateRef();
        MarkCountChange();

        return retVal;
    }

    /// <summary>
    /// The id check stops a stale handle from destroying a newer instance in a reused slot; visuals
    /// go first, then the definition's deconstruct, then the slot is freed. The billboard buffer
    /// flag is set either way.
    /// </summary>
    public virtual void Destroy(int index, uint instance, bool showEraseAnimation = true) {
        if (GetCommonInfo(index).instanceId == instance) {
            ref T curMachine = ref GetIndex(index);

            RemoveVisuals(index, showEraseAnimation);
            curMachine.myDef.OnDeconstruct(ref curMachine);

            IsActive[index] = false;
            unusedIndices.Add(index);
            MarkCountChange(isErase: true);
        }

        GPUIOverlayBillboardManager.instance.needToUpdateBuffers = true;
    }

    /// <summary>
    /// Out-of-range or freed slots are logged but the ref is still returned; an index at or past
    /// myArray.Length throws instead.
    /// </summary>
    public ref T GetIndex(int index) {
        if (index >= curCount || unusedIndices.Contains(index)) {
            Debug.LogException(new UnassignedReferenceException($"Getting stale reference to #{index} of type {typeof(T)}!"));
        }
        return ref myArray[index];
    }

    public BuilderInfo GetBuilderInfo(int index) {
        return GetIndex(index).myDef;
    }

    /// <summary>
    /// Succeeds only for instances that have a visual slot.
    /// </summary>
    public bool GetStreamedInstance(int index, out IStreamedMachineInstance outlineable) {
        if (visualsIndexMapping.TryGetValue(index, out var visIndex)) {
            outlineable = visualsList[visIndex].streamedInstance;
            return true;
        }

        outlineable = null;
        return false;
    }
    # endregion

    #region Validation

    /// <summary>
    /// Range, free-set and live flag checks; unlike VerifyIndex it does not compare instance ids.
    /// </summary>
    public bool IsValidIndex(in int index) {
        if (index < 0 || index >= curCount || unusedIndices.Contains(index)) {
            return false;
        }

        return IsActive[index];
    }


    /// <summary>
    /// Also compares instanceId, so a handle to a destroyed instance fails even after its slot is
    /// reused.
    /// </summary>
    public bool VerifyIndex(int index, uint instanceId) {
        if (index < 0 || index >= curCount) {
            return false;
        }

        ref CommonMachineInfo curCommonInfo = ref myArray[index].GetCommonInfoRef(ref myArray[index]);
        return IsActive[index] && curCommonInfo.instanceId == instanceId;
    }

    #endregion

    #region GENERIC_TYPE_CASTING

    /// <summary>
    /// These accessors go through GetIndex, so stale indices are logged.
    /// </summary>
    public ref CommonMachineInfo GetCommonInfo(int index) {
        ref T matchedIndex = ref GetIndex(index);
        return ref matchedIndex.GetCommonInfoRef(ref matchedIndex);
    }

    public ref GridInfo GetGridInfo(int index) {
        ref T matchedIndex = ref GetIndex(index);
        return ref matchedIndex.GetGridInfoRef(ref matchedIndex);
    }

    public ref PowerInfo GetPowerInfo(int index) {
        ref T matchedIndex = ref GetIndex(index);
        return ref matchedIndex.GetPowerInfoRef(ref matchedIndex);
    }

    public ref Inventory GetInventory(int index, int inventoryNum) {
        ref T matchedIndex = ref GetIndex(index);
        return ref matchedIndex.GetCommonInfoRef(ref matchedIndex).inventories[inventoryNum];
    }
    
    public ref Inventory[] GetInventoriesList(int index) {
        ref T matchedIndex = ref GetIndex(index);
        return ref matchedIndex.GetCommonInfoRef(ref matchedIndex).inventories;
    }

    public void RefreshInventoryState(int index) {
        ref T matchedIndex = ref GetIndex(index);
        matchedIndex.myDef.funcContainer.refreshInventoryState(ref matchedIndex);
    }

    public bool ValidateAddResources(int index, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType) {
        ref T matchedIndex = ref GetIndex(index);
        return matchedIndex.myDef.funcContainer.validateAddResources(ref matchedIndex, resId, inventoryIndex, out slotNum, validationType);
    }

    /// <summary>
    /// Works only when this list is an ITypedMachineList&lt;U&gt;; otherwise it logs and throws.
    /// </summary>
    public ref U GetTyped<U>(int index) where U : struct, IMachineInstance<U> {
        if (this is ITypedMachineList<U> typedList) {
            return ref typedList.GetIndex(index);
        }
        
        Debug.LogError($"Failed to cast MachineInstanceList from type {typeof(T)} to {typeof(U)}!");
        throw new Exception($"Failed to cast MachineInstanceList from type {typeof(T)} to {typeof(U)}!");
    }

    /// <summary>
    /// Assigning the struct to an interface boxes a copy, so changes through the returned object do
    /// not reach myArray.
    /// </summary>
    public IUntypedMachineInstance GetReadonlyUntyped(int index) {
        IUntypedMachineInstance readRef = GetIndex(index);
        return readRef;
    }

    /// <summary>
    /// Orders slot indices by their instances' ids, ascending.
    /// </summary>
    public int SortById(int index1, int index2) {
        ref T first = ref myArray[index1];
        ref CommonMachineInfo common = ref first.GetCommonInfoRef(ref first);
        ref T second = ref myArray[index2];
        ref CommonMachineInfo com = ref second.GetCommonInfoRef(ref second);
        return common.instanceId.CompareTo(com.instanceId);
    }

    public delegate void MyFunction(ref T val);

    public delegate void MyEarlyOutFunction(ref T val, out bool earlyOut);

    public void RunFunctionOnAllActive(MyFunction func) {
        for (int i = 0; i < curCount; i++) {
            if (IsActive[i]) {
                func(ref myArray[i]);
            }
        }
    }

    /// <summary>
    /// Stops after the first call that sets earlyOut true.
    /// </summary>
    public void RunFunctionOnAllActive(MyEarlyOutFunction func) {
        bool earlyOutValue = false;
        for (int i = 0; i < curCount && !earlyOutValue; i++) {
            if (IsActive[i]) {
                func(ref myArray[i], out earlyOutValue);
            }
        }
    }

    /// <summary>
    /// Calls func on active instances in ascending instanceId order; it uses the shared
    /// _sortedIndices buffer, so func must not start another sorted pass or SaveAllInInstanceOrder.
    /// </summary>
    public void RunFunctionOnAllActiveInOrder(MyFunction func) {
        _sortedIndices.Clear();
        for (int i = 0; i < curCount; i++) {
            if (IsActive[i]) {
                _sortedIndices.Add(i);
            }
        }
        
        if(_sortedIndices.Count == 0) {
            return;
        }

        _sortedIndices.Sort(SortById);
        for (int i = 0; i < _sortedIndices.Count; i++) {
            func(ref myArray[_sortedIndices[i]]);
        }
    }
    
    #endregion

    #endregion

    #region PREBUILT_TEST
    /// <summary>
    /// Slots in use minus pre-built ones: curCount 12 with 2 free slots and 3 pre-built gives 7.
    /// </summary>
    public int GetPlayerBuiltCount() {
        int size = curCount - unusedIndices.Count - preBuiltCount;
        return size;
    }

    public int GetCurrentArrayCount() {
        return curCount;
    }

    public void IncrementPreBuiltCount() {
        preBuiltCount++;
    }
    /// <summary>
    /// Stops at the first active instance whose power info reports powered.
    /// </summary>
    public bool IsAnyPowered() {
        for (int idx = 0; idx < curCount; idx++) {
            ref var machine = ref myArray[idx];
            if (IsActive[idx] && machine.GetPowerInfo().isPowered) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts active unprotected instances built from the given definition.
    /// </summary>
    public int GetPlayerBuiltCount(BuilderInfo info) {
        int totalBuiltMachines = 0;
        for (int idx = 0; idx < curCount; idx++) {
            ref var machine = ref myArray[idx];
            ref var commonData = ref machine.GetCommonInfoRef(ref machine);
            if (IsActive[idx] && commonData.protectionStatus == ProtectionStatus.None &&
                machine.myDef.uniqueId == info.uniqueId) {
                totalBuiltMachines++;
            }
        }

        return totalBuiltMachines;
    }

    /// <summary>
    /// Same count as GetPlayerBuiltCount(info), but returns as soon as amount is reached; with no
    /// match it returns false even for amount 0.
    /// </summary>
    public bool IsPlayerBuiltAmountGreaterThanOrEqualTo(BuilderInfo info, int amount) {
        int totalBuiltMachines = 0;
        for (int idx = 0; idx < curCount; idx++) {
            ref var machine = ref myArray[idx];
            ref var commonData = ref machine.GetCommonInfoRef(ref machine);
            if (IsActive[idx] && commonData.protectionStatus == ProtectionStatus.None &&
                machine.myDef.uniqueId == info.uniqueId) {
                totalBuiltMachines++;
                if (totalBuiltMachines >= amount) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sums the definition volume, x·y·z such as 2·1·3 = 6, of active unprotected instances whose
    /// object type for their variation is allowed, returning true once voxelArea is reached.
    /// </summary>
    public bool IsPlayerBuiltAreaGreaterThanOrEqualTo(BuilderInfo.SnapObjectType allowedObjectTypes, int voxelArea) {
        int builtArea = 0;
        for (int idx = 0; idx < curCount; idx++) {
            ref var machine = ref myArray[idx];
            ref var commonData = ref machine.GetCommonInfoRef(ref machine);
            if (IsActive[idx] && commonData.protectionStatus == ProtectionStatus.None &&
                allowedObjectTypes.HasFlag(machine.myDef.GetObjectType(commonData.variationIndex))) {
                builtArea += machine.myDef.dimensions.x * machine.myDef.dimensions.y
                                                        * machine.myDef.dimensions.z;
                if (builtArea >= voxelArea) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Value counted during the last RunLocalUpdates.
    /// </summary>
    public int GetCurrentMachinesPlayingAudioCount() {
        return curMachinesPlayingAudio;
    }
    #endregion
}
