/// <summary>
/// Non-generic contract for the instance list of one machine type. Because CheckIfMapNeedsRefresh
/// takes an IMachineList array, lists of different types can be handled side by side. Callers reach
/// instances by index for typed or untyped access, shared info, grid, power and inventories. They
/// drive visuals through job-scheduling methods that take Unity native collections and ref-passed
/// VisibilityData and LocalMatrixUpdateData. The contract also covers saving, copying to another
/// list, player-built counts, port rebuild marking and Dispose.
/// </summary>
public interface IMachineList
{
    public Unity.Collections.NativeList<InstanceAABB> InstancesBoundsProperty { get; }
    public int ResourceTypeCount { get; }

    public void UpdateAll(bool shouldElapseTime, bool isRefresh);
    /// <summary>
    /// Takes VisibilityData and LocalMatrixUpdateData by ref, so any writes the implementation
    /// makes land in the caller's structs. RunWorldMatrixVisualUpdate has the same shape.
    /// </summary>
    public void RunLocalMatrixVisualUpdate(float dt, ref VisibilityData changedIndices, ref LocalMatrixUpdateData updateData);
    /// <summary>
    /// Returns void, so job handles scheduled here are not handed back. Input dependencies arrive
    /// as a NativeList, unlike the NativeArray that SchedulePushGPUData takes.
    /// </summary>
    public void ScheduleComputeMatrices(ref LocalMatrixUpdateData updateData,
        Unity.Collections.NativeList<Unity.Jobs.JobHandle> inputDependencies);
    public void SchedulePushGPUData(ref LocalMatrixUpdateData updateData,
        Unity.Collections.NativeArray<Unity.Jobs.JobHandle> inputDependencies);
    public void RunWorldMatrixVisualUpdate(float dt, ref VisibilityData changedIndices, ref LocalMatrixUpdateData updateData);
    public void UpdateHologramAnims(in float dt);

    /// <summary>
    /// Returns a ref into storage, so assignments through it change the held instance rather than a
    /// copy.
    /// </summary>
    public ref T GetTyped<T>(int index) where T : struct, IMachineInstance<T>;
    public void CopyTo(IMachineList target, bool keepVisualsData);
    public void CopyVisuals(IMachineList target);
    public IUntypedMachineInstance GetReadonlyUntyped(int index);
    public BuilderInfo GetBuilderInfo(int index);

    public void SaveAll(SaveState saveData);
    /// <summary>
    /// Checks an index together with an instance ID, whereas IsValidIndex takes the index alone.
    /// </summary>
    public bool VerifyIndex(int index, uint instanceID);
    public bool IsValidIndex(in int index);
    /// <summary>
    /// Returns success as a bool and passes the streamed instance back through the out parameter.
    /// </summary>
    public bool GetStreamedInstance(int index, out IStreamedMachineInstance outlineable);

    /// <summary>
    /// These four getters return refs, so callers edit the stored data in place.
    /// </summary>
    public ref CommonMachineInfo GetCommonInfo(int index);
    public ref GridInfo GetGridInfo(int index);
    public ref PowerInfo GetPowerInfo(int index);
    public ref Inventory GetInventory(int index, int inventoryNum);
    public ref Inventory[] GetInventoriesList(int index); //Useful for functions with inventory references such as PowerSourcePortableCave
    public void RefreshInventoryState(int index);
    public bool ValidateAddResources(int index, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType);

    public IMachineDefinition GetSourceDef();

    /// <summary>
    /// Needs both the index and the instance ID; showEraseAnimation is true when omitted.
    /// </summary>
    public void Destroy(int index, uint instance, bool showEraseAnimation = true);
    /// <summary>
    /// Overloaded with and without a BuilderInfo argument.
    /// </summary>
    public int GetPlayerBuiltCount();
    public int GetPlayerBuiltCount(BuilderInfo info);
    public bool IsPlayerBuiltAmountGreaterThanOrEqualTo(BuilderInfo info, int amount);
    public bool IsPlayerBuiltAreaGreaterThanOrEqualTo(BuilderInfo.SnapObjectType objectType, int voxelArea);
    public int GetCurrentArrayCount();
    public void IncrementPreBuiltCount();

    public bool IsAnyPowered();
    public void RefreshListRefs();
    public void MarkRotation(in GenericMachineInstanceRef instRef, in int newYaw);
    public void MarkCollisionForRebuild(int itemIndex);
    /// <summary>
    /// isErase is false when omitted.
    /// </summary>
    public void MarkCountChange(bool isErase = false);
    public void MarkHologramChange(in GenericMachineInstanceRef machineRef);

    public void CheckIfMapNeedsRefresh(ref IMachineList[] typedMachineList);
    public void ScheduleVisibilityCalculationJobs(Unity.Collections.NativeArray<bool> isMapVisible, Unity.Collections.NativeArray<bool> isVisible,
        Unity.Collections.NativeArray<bool> isColliderVisible, ref VisibilityData changedIndices);
    public void ScheduleUpdateIndicesJobs(ref VisibilityData changedIndices);
    public void SynchronizeVisualChanges(bool forceRebuildMaps, bool forceRebuildOcclusion, ref VisibilityData changedIndices);
    public void SetFlagForMapRefresh();
    public bool UpdateSharedMapMarkerList(System.Collections.Generic.HashSet<GPUInstancer.GPUInstancerPrefabPrototype> curSet, System.Collections.Generic.List<int> list);

    public bool HasPorts(PortType type);
    public bool NeedsToUpdatePorts();
    public void MarkPortsForRebuild(PortType type);

    /// <summary>
    /// maxStepSize is -1 when omitted.
    /// </summary>
    public void PrepoolVisuals(int indexAmongMyType, int maxToPreAllocate, int maxStepSize = -1);
    public void ClearAllVisuals();
    public void ResyncVisualsLists(IMachineList src);
    public int GetCurrentMachinesPlayingAudioCount();
    public void Dispose();
}
