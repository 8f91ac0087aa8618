/*
 * Supplies the shared lifecycle for machine definitions that pair a struct instance type T with
 * its definition type V. CreateBaseInstance zero-initialises a T, and InitInstance fills its
 * common info, inventories, grid info and power info. It also builds the definition-wide function
 * container the first time. BuildTypedInstance hands the instance to MachineManager, expands its
 * chunk coverage, places ports, runs OnBuild and finally applies save data. OnDeconstruct reverses
 * power and neighbour links. Register must run before instances stream in, because it resets the
 * function container and caches the update delegates that InitStreamingDataFunctions copies.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Runtime.CompilerServices;
using Mirror;

/// <summary>
/// Represents an automatable machine such as an Assembler or Belt. Handles all definition-specific logic,
/// functions, and components. This is the main entry point for all machine-related logic.
/// </summary>
public abstract class MachineDefinition<T,V> : BuilderInfo, IMachineDefinition
    where T : struct, IMachineInstance<T, V>
    where V : MachineDefinition<T, V>
{
    /// <summary>
    /// Returned by GetMachineList and used by RotateBy and ChangeVariant to flag rotation and
    /// visibility changes; it is not assigned anywhere in this class.
    /// </summary>
    [NonSerialized]
    public MachineInstanceList<T, V> myMachineList;
    /// <summary>
    /// Shared by every instance of this definition. InitInstance rebuilds it whenever hasInit is
    /// false, and Register clears that flag so the next InitInstance recreates it.
    /// </summary>
    public FunctionContainerForMachineInstance<T> funcContainer;

    // update functions
    [NonSerialized]
    public UpdateAudioStateFunction<T, V> updateAudioStates;
    /// <summary>
    /// CacheUpdateDelegates leaves this null by default, so InitStreamingDataFunctions reports no
    /// state update for the streamed instance.
    /// </summary>
    [NonSerialized]
    public UpdateStateFunction<T, V> updateStates;
    [NonSerialized]
    public UpdateTransformFunction<T, V> updateXfms;

    public override IMachineList GetMachineList()
    {
        return myMachineList;
    }

    /// <summary>
    /// The base version reports no custom audio update. The return value becomes
    /// hasAudioUpdateFunction, so an override must return true and also supply the delegate.
    /// </summary>
    public virtual bool SetCustomAudioUpdateFunction(out UpdateAudioStateFunction<T, V> func)
    {
        func = null;
        return false;
    }

    /// <summary>
    /// Copies the delegates cached by CacheUpdateDelegates into per-instance streamed data. Before
    /// Register has run, these fields are still null.
    /// </summary>
    public virtual void InitStreamingDataFunctions(ref StreamedMachineData<T,V> streamedData, ref T inst)
    {
        streamedData.hasStateUpdateFunction = updateStates != null;
        streamedData.updateState = updateStates;
        streamedData.updateXfms = updateXfms;
        streamedData.hasAudioUpdateFunction = SetCustomAudioUpdateFunction(out streamedData.updateAudioState);
    }

    public virtual void OnStreamIn(ref StreamedMachineData<T, V> streamedData, ref T inst)
    {
    }

    /// <summary>
    /// Position and rotation come only from the grid info: the bottom centre and the yaw. They are
    /// written to the visuals only when visuals exist, but are returned either way so callers can
    /// reuse them.
    /// </summary>
    public static void BaseUpdateTransformsHelper(ref GridInfo gridInfo, ref StreamedMachineData<T, V> streamedData, out Vector3 position, out Quaternion rotation)
    {
        position = gridInfo.BottomCenter;
        rotation = GridInfo.GetRotation(gridInfo.yawRot);

        if (streamedData.hasMachineVisuals)
        {
            var xfm = streamedData.machineVisuals.transform;
            xfm.position = position;
            xfm.rotation = rotation;
        }
    }

    /// <summary>
    /// This is the default transform update installed by CacheUpdateDelegates. It also moves and
    /// syncs the hologram when the streamed data carries one.
    /// </summary>
    public static void BaseUpdateTransforms(ref T inst, ref StreamedMachineData<T,V> streamedData)
    {
        BaseUpdateTransformsHelper(ref inst.GetGridInfoRef(ref inst), ref streamedData, out var position, out var rotation);

        if (streamedData.hologramData != null)
        {
            streamedData.hologramData.SetTransform(position, rotation, false);
            streamedData.hologramData.SyncHologramTransform(false, true);
        }
    }

    /// <summary>
    /// When the definition has any inventory, inventory 0 serves as both output and input. With no
    /// inventories both indices stay -1. The fuel index is -1 in both cases; for example, two
    /// inventory sizes give output 0, input 0, fuel -1.
    /// </summary>
    protected virtual FunctionContainerForMachineInstance<T> CreateResourceContainerImplementation()
    {
        var createOutput = inventorySizes.Count > 0;
        return CreateDefaultResourceContainerImplementation(createOutput ? 0 : -1, createOutput ? 0 : -1, -1);
    }
    /// <summary>
    /// Each index picks which instance inventory a generated function works on, and -1 is the
    /// default for an unused role. The efficiency function is built from
    /// runtimePowerSettings.isPowered, which InitOverrideSettings fills. The inventory refresh is a
    /// no-op here.
    /// </summary>
    protected FunctionContainerForMachineInstance<T> CreateDefaultResourceContainerImplementation(int outputInventory = -1, int inputInventory = -1, int fuelInventory = -1)
    {
        var newFuncContainer = new FunctionContainerForMachineInstance<T>();
        newFuncContainer.CreateAddResources(inputInventory, fuelInventory);
        newFuncContainer.CreateValidateAddResources(inputInventory, fuelInventory);
        newFuncContainer.CreateCanGiveAnyResource(outputInventory);
        newFuncContainer.CreateCanGiveResources(outputInventory);
        newFuncContainer.CreateGetAllResourcesOnDeconstruct();
        newFuncContainer.CreatePeekResourcesToTake(outputInventory);
        newFuncContainer.CreateTakeAll(outputInventory);
        newFuncContainer.CreateTakeAvailableRes(outputInventory);
        newFuncContainer.CreateGetCurEfficiency(runtimePowerSettings.isPowered);
        newFuncContainer.refreshInventoryState = (ref T inst) => { };
        return newFuncContainer;
    }

    /// <summary>
    /// An instance of a different struct type is not converted; the debug instance is marked NONE
    /// instead of throwing.
    /// </summary>
    public void ConvertCopyToDebugInstance(ref IUntypedMachineInstance inst, ref DebugMachineInstance debugInstance)
    {
        if (inst is T specificInstance)
        {
            debugInstance.Set(ref specificInstance);
        }
        else
        {
            debugInstance.curType = MachineTypeEnum.NONE;
        }
    }

    /// <summary>
    /// new T() gives an all-default struct, so every field InitInstance doesn't set stays at its
    /// default value.
    /// </summary>
    public T CreateBaseInstance()
    {
        T newInst = new T();
        InitInstance(ref newInst);
        return newInst;
    }

    /// <summary>
    /// Builds an unbuilt streamed instance with no visuals, links the hologram data back to that
    /// instance and turns the preview off.
    /// </summary>
    public override StreamedHologramData GenerateUnbuiltHologramData()
    {
        var hologramInst = DefaultStreamedMachineInstance<T, V>.GenerateUnbuilt((V)this, null);
        var data = hologramInst.unbuiltData.hologramData;
        data.streamedInstanceRef = hologramInst;
        data.hasHologramPreview = false;
        return data;
    }

    /// <summary>
    /// The footprint operations are reset to an empty array first, so a reused GridInfo never keeps
    /// operations from an earlier variation.
    /// </summary>
    public override void InitGridInfo(ref GridInfo gridInfo, int variationIndex = -1, bool initMatrices = true)
    {
        gridInfo.dims = dimensions;
        gridInfo.myGridClearance = gridClearance;
        gridInfo.SetVariationIndex(variationIndex);
        gridInfo.voxelFootprintModifyOperations = new ModifyOperationData[0];
        if (voxelFootprintData != null && voxelFootprintData.Length > 0) gridInfo.ApplyVoxelFootprint(this, variationIndex);

        // Only inserter, axle and high-voltage ports get connection slots; other port types are
        // skipped. For example, two inserters and one high-voltage port give arrays of length 2, 0
        // and 1.
        int numInserters = 0, numHVC = 0, numAxles = 0;
        for (int i = 0; i < ports.Count; ++i)
        {
            var port = ports[i];
            switch (port.type)
            {
                case PortType.Inserter: ++numInserters; break;
                case PortType.Axle: ++numAxles; break;
                case PortType.HighVoltage: ++numHVC; break;
            }
        }
        gridInfo.inserterPorts = new PortConnection[numInserters];
        gridInfo.axlePorts = new AxlePortConnection[numAxles];
        gridInfo.hvcPorts = new HVCPortConnection[numHVC];
        for (int i = numHVC - 1; i >= 0; i--) gridInfo.hvcPorts[i].Init();
        gridInfo.neighbors = new List<GenericMachineInstanceRef>();
        // InitInstance passes false here because the instance has no position yet. BuildHelper and
        // BuildGenericInstanceFromSave set the transform data afterwards.
        if (initMatrices) gridInfo.SetTransformData();
    }


    /// <summary>
    /// Sets up the common info, inventories, grid info and power info in that order, then the
    /// shared function container. The variation index is 0 for definitions with variations and -1
    /// otherwise.
    /// </summary>
    public virtual void InitInstance(ref T newInstance)
    {
        newInstance.myDef = this as V;
        ref var commonInfo = ref newInstance.GetCommonInfo();
        commonInfo.resId = this.uniqueId;
        commonInfo.curEfficiency = 1.0f;
        commonInfo.typeIndex = GetInstanceType();
        commonInfo.isDamaged = false;
        commonInfo.showAsOn = false;
        commonInfo.inventories = new Inventory[inventorySizes.Count];
        commonInfo.variationIndex = hasVariations ? 0 : -1;
        for (int i = 0; i < inventorySizes.Count; i++)
        {
            ref var newInv = ref commonInfo.inventories[i];
            var size = inventorySizes[i];
            // The slot count is the product of the inventory's grid size; a 3×4 entry gives 12
            // slots.
            newInv.numSlots = size.x * size.y;
            newInv.isPlayer = false;
            newInv.slotSizeMode = Inventory.SlotSizeSettings.Default;
            newInv.InitData();
        }

        ref var gridInfo = ref newInstance.GetGridInfo();
        InitGridInfo(ref gridInfo, commonInfo.variationIndex, false);

        ref var powerInfo = ref newInstance.GetPowerInfo();
        powerInfo.Init(this);
        if (!funcContainer.hasInit)
        {
            funcContainer = CreateResourceContainerImplementation();
            funcContainer.hasInit = true;
        }
    }

    /// <summary>
    /// The type check stops Get&lt;T&gt; from reading another machine type's storage as T; a
    /// mismatch is logged and the call does nothing.
    /// </summary>
    public override void RotateBy(GenericMachineInstanceRef instRef, int amount)
    {
        if (!instRef.IsValid() || instRef._typeIndex != GetInstanceType())
        {
            Debug.LogError($"Rotating invalid instance ref: {instRef} for {this}", this);
            return;
        }

        RotateBy(ref instRef.Get<T>(), amount);
    }

    public virtual void RotateBy(ref T inst, int amount)
    {
        ref var gridInfo = ref inst.GetGridInfoRef(ref inst);
        // Adding 360 before the modulo keeps modest negative turns in range; yaw 0 with amount -90
        // gives 270. Once yaw plus amount is below -360, C#'s % yields a negative result.
        var newYaw = (gridInfo.YawRotation + amount + 360) % 360;
        gridInfo.SetYawRotation(newYaw);

        // Ports are only re-placed when the definition has ports, and inserter links are
        // re-checked only when inserter ports exist. The list is told about the new yaw last.
        if (ports.Count > 0)
        {
            gridInfo.UpdatePortPositions(this);

            if (gridInfo.inserterPorts.Length > 0)
            {
                GridManager.instance.CheckAllInserterPorts(gridInfo);
            }
        }

        myMachineList.MarkRotation(inst.CreateGenericRef(), newYaw);
    }

    public override bool CanChangeVariant(GenericMachineInstanceRef instRef)
    {
        return CanChangeVariant(ref instRef.Get<T>());
    }

    /// <summary>
    /// The base definition forbids variant changes. The base ChangeVariant only flags that
    /// visibility must be refreshed.
    /// </summary>
    public virtual bool CanChangeVariant(ref T inst)
    {
        return false;
    }

    public override void ChangeVariant(GenericMachineInstanceRef instRef, int variationIndex)
    {
        ChangeVariant(ref instRef.Get<T>(), variationIndex);
    }

    public virtual void ChangeVariant(ref T inst, int variationIndex)
    {
        myMachineList.hasUpdatedVisibility = true;
    }

    /// <summary>
    /// Rebuilds at the old machine's yaw and minimum grid position with force-build and
    /// voxel-ignore both on. The replacement's buildTick is then set to int.MaxValue instead of the
    /// current tick.
    /// </summary>
    public override GenericMachineInstanceRef BuildReplace(GenericMachineInstanceRef machineToReplace, BuilderInfo replacementBuilderInfo, uint replacementMachineId, int variationIndex)
    {
        ref var gridInfo = ref machineToReplace.MyGridInfo;
        machineToReplace.Deconstruct(false);
        var newMachineRef = replacementBuilderInfo.BuildGenericHelper(gridInfo.yawRot, gridInfo.minPos, replacementMachineId, true, true, variationIndex);
        if (newMachineRef.IsValid())
        {
            newMachineRef.GetCommonInfo().buildTick = int.MaxValue;
        }
        return newMachineRef;
    }

    /// <summary>
    /// Registers the machine in the grid before linking neighbours. It notifies the quest system
    /// only outside transitions and only for instances with protection status 0. Power conduits are
    /// queued on PowerState.
    /// </summary>
    public virtual void OnBuild(MachineInstanceRef<T> instRef, in SaveState.BuildableSaveData saveData)
    {
        ref var inst = ref instRef.Get();
        GridManager.instance.BuildObj(instRef.AsGeneric());
        UpdateNeighborsList(ref inst, instRef);

        if (!FlowManager.isTransitioning && instRef.GetCommonInfo().protectionStatus == 0)
        {
            PlayerQuestSystem.instance.OnBuildMachine(this, instRef.typeIndex, instRef.gridInfo.MinInt, instRef.GetCommonInfo().variationIndex);
        }

        if (PowerState.IsPowerConduit((BuilderInfo)inst.myDef))
        {
            PowerState.instance.recentlyAddedPowerStructures.Add(instRef.AsGeneric());
        }
    }

    /// <summary>
    /// Power teardown runs only for definitions with ports, powered definitions or TransitDepot
    /// instances. It breaks the high-voltage network link first, then detaches from the regular
    /// power network. Neighbour and cable links are cleared last.
    /// </summary>
    public virtual void OnDeconstruct(ref T erasedInstance)
    {
        var myRef = MACHINE_INSTANCE_HELPER_EXTENSIONS.CreateRef(erasedInstance);

        if (ports.Count > 0 || runtimePowerSettings.isPowered || myRef._typeIndex == MachineTypeEnum.TransitDepot)
        {
            ref var powerInfo = ref erasedInstance.GetPowerInfoRef(ref erasedInstance);
            if (powerInfo.hvNetwork >= 0)
            {
                PowerState.instance.HandleBreakHvcConnection(myRef.AsGeneric(), powerInfo.hvNetwork);
            }
            if (powerInfo.powerNetwork >= 0)
            {
                myRef.SetPowerNetwork(-1);
            }
        }

        if (PowerState.IsPowerConduit((BuilderInfo)erasedInstance.myDef))
        {
            PowerState.instance.HandleDeletingPowerConduitStructure(myRef.AsGeneric());
        }

        if (!FlowManager.isTransitioning)
        {
            PlayerQuestSystem.instance.OnPlayerErasedMachine(this);
        }

        ClearAllConnections(ref erasedInstance, myRef);
    }

    /// <summary>
    /// Each neighbour drops its link to this machine, then the local list is emptied. For
    /// high-voltage ports, a joined network handles the break as a whole. Otherwise each
    /// still-valid cable is told about the deconstruction one by one.
    /// </summary>
    public virtual void ClearAllConnections(ref T inst, MachineInstanceRef<T> myRef)
    {
        ref var gridInfo = ref inst.GetGridInfoRef(ref inst);
        for (int i = 0; i < gridInfo.neighbors.Count; i++)
        {
            gridInfo.neighbors[i].DisconnectFrom(myRef.AsGeneric());
        }
        gridInfo.neighbors.Clear();

        if (gridInfo.hvcPorts.Length > 0)
        {
            ref var powerInfo = ref inst.GetPowerInfoRef(ref inst);
            if (powerInfo.hvNetwork >= 0)
            {
                PowerState.instance.hvNetworks[powerInfo.hvNetwork].HandleBreak(myRef.AsGeneric());
            }
            else
            {
                // just disconnect cables
                for (int i = 0; i < gridInfo.hvcPorts.Length; i++)
                {
                    var port = gridInfo.hvcPorts[i];
                    if (port.connectedCable.Verify())
                    {
                        port.connectedCable.Get().HandleConnectedMachineDeconstruction(myRef.instanceId);
                    }
                }
            }
        }
    }

    public IUntypedMachineInstance CreateGenericInstance()
    {
        return CreateBaseInstance();
    }

    /// <summary>
    /// Links are made in both directions for every adjacent object found in the grid. For
    /// power-conduit types that PowerState already knows, pending diagonal links are validated.
    /// </summary>
    public virtual void UpdateNeighborsList(ref T instance, MachineInstanceRef<T> myRef)
    {
        ref var gridInfo = ref instance.GetGridInfoRef(ref instance);
        GenericMachineInstanceRef buildObjRef = myRef.AsGeneric();

        List<GenericMachineInstanceRef> instancesToConnectTo = new List<GenericMachineInstanceRef>();
        GridManager.instance.GetAdjacentObjectsFor(gridInfo.minPos, gridInfo.MaxInt, ref instancesToConnectTo);
        for (int cur = 0; cur < instancesToConnectTo.Count; ++cur)
        {
            var neighbor = instancesToConnectTo[cur];
            neighbor.ConnectTo(buildObjRef);
            buildObjRef.ConnectTo(neighbor);
        }

        if (PowerState.CanTypeBePowerConduit(myRef._typeIndex))
        {
            var powerState = PowerState.instance;
            var conduitId = powerState.LookupPowerConduit(buildObjRef);
            if (conduitId >= 0)
            {
                powerState.ValidatePendingDiagonals(conduitId);
            }
        }
    }

    /// <summary>
    /// Pattern matching unboxes a copy, so the instance id is set on the copy that gets built, not
    /// on the boxed argument. A mismatched type throws.
    /// </summary>
    public IMachineInstanceRef BuildGenericInstance(ref IUntypedMachineInstance newInstance, uint instanceId)
    {
        if (newInstance is T specificInstance)
        {
            ref var commonInfo = ref specificInstance.GetCommonInfo();
            commonInfo.instanceId = instanceId;
            var instRef = BuildTypedInstance(ref specificInstance);
            return instRef;
        }
        else
        {
            throw new System.Exception($"Invalid type given! Expected {typeof(T)} but got '{newInstance}'");
        }
    }

    /// <summary>
    /// Builds through the default builder with no visuals and no init callback, returning the typed
    /// reference as a generic one.
    /// </summary>
    public override GenericMachineInstanceRef BuildGenericHelper(int rotation, Vector3Int gridMinInt, uint machineId, bool forceBuild = false, bool ignoreVoxels = false, int variationIndex = -1)
    {
        return MachineInstanceDefaultBuilder.BuildHelper(this, null, rotation, gridMinInt, machineId, null, forceBuild, ignoreVoxels, variationIndex).AsGeneric();
    }

    /// <summary>
    /// The placeholder save data has uid 0 and useSaveData is false, so no saved state is loaded.
    /// </summary>
    public MachineInstanceRef<T> BuildTypedInstance(ref T newInstance)
    {
        var saveData = new SaveState.BuildableSaveData { uid = 0 };
        return BuildTypedInstance(ref newInstance, false, in saveData);
    }

    /// <summary>
    /// Save data without a uid is logged and ignored; otherwise its uid overrides the instance id.
    /// A non-zero id asks MachineManager to use that id, while 0 lets it pick one.
    /// </summary>
    public MachineInstanceRef<T> BuildTypedInstance(ref T newInstance, bool useSaveData, in SaveState.BuildableSaveData saveData)
    {
        ref var commonInfo = ref newInstance.GetCommonInfo();
        if (useSaveData && saveData.uid == 0)
        {
            useSaveData = false;
            Debug.LogError($"Save data didn't include an id for {saveData.buildType}:{SaveState.GetResInfoFromId(saveData.buildType)}, ignoring save data");
        }
        else if (useSaveData)
        {
            commonInfo.instanceId = saveData.uid;
        }
        commonInfo.buildTick = MachineManager.instance.curTick;

        MachineInstanceRef<T> instRef;
        if (commonInfo.instanceId != 0)
        {
            // attempt to build it with that id
            instRef = MachineManager.instance.Add<T, V>(newInstance, commonInfo.instanceId);
        }
        else
        {
            instRef = MachineManager.instance.Add<T, V>(newInstance);
        }

        if (!instRef.IsValid()) Debug.LogError("Machine Ref is not valid in BuildTypedInstance()!");

        // just needed to expand the chunks since it will have added in the machine at this point
        ref var gridInfo = ref instRef.GetGridInfo();
        // The chunk list needs the list index that Add just assigned, so this has to follow the
        // Add call.
        gridInfo.myRef = instRef.AsGeneric();
        gridInfo.GenerateChunksListForRange(
            gridInfo.minPos, gridInfo.MaxInt, 
            instRef.GetMachineList().InstancesBoundsProperty, instRef.index
        );

        if (ports.Count > 0)
        {
            gridInfo.UpdatePortPositions(this);
        }

        // OnBuild runs before saved state is applied. LoadStateData then overwrites buildTick with
        // int.MinValue and refills the inventories.
        OnBuild(instRef, in saveData);

        if (useSaveData)
        {
            ref var inst = ref instRef.Get();
            LoadStateData(ref inst, saveData);
        }

        return instRef;
    }

    /// <summary>
    /// The yaw is restored before the transform data so the footprint is placed with the right
    /// rotation. A multiplayer client that already has a machine with this uid returns that machine
    /// instead of building a second one.
    /// </summary>
    public override GenericMachineInstanceRef BuildGenericInstanceFromSave(in SaveState.BuildableSaveData saveData)
    {
        var newInst = CreateBaseInstance();
        ref var gridInfo = ref newInst.GetGridInfo();
        GenericMachineInstanceRef newInstRef;
        gridInfo.SetYawRotation(saveData.gridYaw);
        gridInfo.SetTransformData((Vector3Int)saveData.gridMin);

        // don't need to rebuild if its a client and this is not the host's first time initializing
        if (!(FactorySimManager.instance.isMultiplayerClient &&
            MachineManager.instance.GetGenericRefFromId(saveData.uid, out newInstRef)))
        {
            newInstRef = BuildTypedInstance(ref newInst, true, saveData).AsGeneric();
        }

        return newInstRef;
    }

    /// <summary>
    /// Saved machines get buildTick int.MinValue, unlike the current tick set for new builds.
    /// </summary>
    public virtual void LoadStateData(ref T inst, in SaveState.BuildableSaveData saveData)
    {
        inst.GetCommonInfoRef(ref inst).buildTick = int.MinValue;
        ref Inventory[] inventories = ref inst.GetInventories();
        saveData.LoadInventories(ref inventories);
    }

    /// <summary>
    /// Stores the instance id as uid, which BuildTypedInstance reads back so a reloaded machine
    /// keeps its id.
    /// </summary>
    public virtual void SaveStateData(ref T inst, ref SaveState.BuildableSaveData saveData)
    {
        ref Inventory[] inventories = ref inst.GetInventories();
        saveData.SaveInventories(in inventories);
        saveData.damaged = inst.GetCommonInfo().isDamaged;
        saveData.uid = inst.GetCommonInfo().instanceId;
    }

    public ref T GetInstance(int index)
    {
        return ref MachineManager.instance.Get<T,V>(index, GetInstanceType());
    }

    public virtual MachineInstanceList<T, V> GenerateMachineList()
    {
        var instance = new MachineInstanceList<T,V>();
        instance.Init(this as V);
        return instance;
    }

    /// <summary>
    /// By default there is no state update and no audio update, and transforms use
    /// BaseUpdateTransforms.
    /// </summary>
    protected virtual void CacheUpdateDelegates()
    {
        updateStates = null;
        updateAudioStates = null;
        updateXfms = BaseUpdateTransforms;
    }

    /// <summary>
    /// Resetting hasInit before registering forces the function container to be rebuilt on the next
    /// InitInstance. The light flag ends true when every light has static parameters, and also when
    /// there are no lights.
    /// </summary>
    public virtual void Register(MachineManager machineManager)
    {
        funcContainer.hasInit = false; // need to recreate funcs
        CacheUpdateDelegates();
        machineManager.Register<T, V>(this as V);
        if (rawBuilderPrefab != null)
        {
            // The flag stays true only if every light has static parameters.
            bool hasStaticLightParams = true;
            foreach (var lightData in bakedData.lightData)
            {
                if (!lightData.isParamsStatic)
                {
                    hasStaticLightParams = false;
                }
            }
            bakedData.allLightsStaticParams = hasStaticLightParams;

            // sync back the baked data changes after we've properly registered the asset
            rawBuilderPrefab.bakedData = bakedData;
            if (rawBuilderPrefab.anims != null) 
                rawBuilderPrefab.anims.PruneInvalid();
        }
    }

    /// <summary>
    /// Copies the serialised power values into the runtime settings read by CreateGetCurEfficiency.
    /// </summary>
    public virtual void InitOverrideSettings()
    {
        runtimePowerSettings.kWPowerConsumption = kWPowerConsumption;
        runtimePowerSettings.isPowered = isPowered;
    }
}

/// <summary>
/// Each accessor returns by ref through a ref this receiver, so callers change the stored instance
/// in place rather than a copy.
/// </summary>
public static class MACHINE_INSTANCE_HELPER_EXTENSIONS
{
    public static ref CommonMachineInfo GetCommonInfo<T>(this ref T me) where T : struct, IMachineInstance<T>
    {
        return ref me.GetCommonInfoRef(ref me);
    }

    public static ref Inventory GetInventory<T>(this ref T me, int inventoryNum) where T : struct, IMachineInstance<T>
    {
        return ref me.GetCommonInfo().inventories[inventoryNum];
    }

    public static ref GridInfo GetGridInfo<T>(this ref T me) where T : struct, IMachineInstance<T>
    {
        return ref me.GetGridInfoRef(ref me);
    }

    public static ref PowerInfo GetPowerInfo<T>(this ref T me) where T : struct, IMachineInstance<T>
    {
        return ref me.GetPowerInfoRef(ref me);
    }

    public static ref Inventory[] GetInventories<T>(this ref T me) where T : struct, IMachineInstance<T>
    {
        return ref me.GetCommonInfo().inventories;
    }

    /// <summary>
    /// The instance is passed by value, so the reference is built from a copy of the struct.
    /// </summary>
    public static MachineInstanceRef<T> CreateRef<T>(this T instance) where T : struct, IMachineInstance<T>
    {
        return new MachineInstanceRef<T>(instance);
    }
    public static GenericMachineInstanceRef CreateGenericRef<T>(this T instance) where T : struct, IMachineInstance<T>
    {
        return GenericMachineInstanceRef.Create(ref instance);
    }

    /// <summary>
    /// The result depends only on the generic parameter V, not on the instance's contents.
    /// </summary>
    public static Type GetDefType<T, V>(this IMachineInstance<T,V> instance)
        where T : struct, IMachineInstance<T,V>
        where V : MachineDefinition<T,V>
    {
        return typeof(V);
    }
}
