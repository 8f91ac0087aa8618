/*
 * Defines the configurable inserter machine type and how its instances are set up, saved, replaced
 * and drawn. InitOverrideSettings merges the inspector values with game-mode overrides into
 * runtimeSettings, and InitInstance copies those into each new instance. OnBuild, RotateBy and
 * OnDeconstruct register or clear the instance's connections around the base steps. Each streamed
 * visual update picks a directionality and a status from the instance's connections, power, fuel
 * and filter. Extra instance state goes through a JSON payload in SaveStateData and LoadStateData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InserterDefinition : MachineDefinition<InserterInstance, InserterDefinition>
{

    //machine varialbles
    [Min(1)]
    public int armLength = 1;


    [Header("Inserter Settings")]
    public bool isStack = false;
    /// <summary>
    /// Only a default; InitOverrideSettings copies it into runtimeSettings, where a game-mode
    /// override can replace it before instances read it.
    /// </summary>
    [Min(0.0000000001f)]
    public float cyclesPerMinute = 1;
    public bool isFilter = false;
    public bool isInfinite = false;
    public InserterVisuals visualsPrefab;
    public InserterInstance.InserterSoundTiming rotateToGiveSoundTiming = new InserterInstance.InserterSoundTiming();
    public InserterInstance.InserterSoundTiming rotateToTakeSoundTiming = new InserterInstance.InserterSoundTiming();

    [Tooltip("Only applies to Burner Inserters")]
    [Min(0.0000000001f)]
    public float fuelConsumptionRate = 1;

    /// <summary>
    /// Filled by InitOverrideSettings and read by InitInstance, so it must be initialised before
    /// any instance is created.
    /// </summary>
    [NonSerialized] public InserterOverrideSettings runtimeSettings;

    public override void Register(MachineManager machineManager)
    {
        base.Register(machineManager);

        // Yields null when the builder prefab is not an InserterVisuals.
        visualsPrefab = rawBuilderPrefab as InserterVisuals;


        rawBuilderPrefab.animData.Init(this.rawBuilderPrefab.gpuiDynamicMeshes);
    }
    #region Core Functionality
    /// <summary>
    /// Sets updateStates after the base call, replacing anything the base assigned, so every
    /// streamed update runs UpdateStreamedVisuals.
    /// </summary>
    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        updateStates = UpdateStreamedVisuals;
    }
    #endregion

    #region Function Container implementation
    protected override FunctionContainerForMachineInstance<InserterInstance> CreateResourceContainerImplementation()
    {
        // The third argument is -1 when the definition is powered and 0 otherwise; the inserter's
        // own take, peek and deconstruct handlers then replace the defaults.
        var container = CreateDefaultResourceContainerImplementation(-1, -1, runtimePowerSettings.isPowered ? -1 : 0);

        container.takeAll = InserterInstance.TakeAll;
        container.peekResourcesToTake = InserterInstance.PeekResourcesToTake;
        container.getAllResourcesOnDeconstruct = InserterInstance.GetAllResourcesOnDeconstruct;

        return container;
    }
    #endregion
    #region Instance Creation
    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.Inserter;
    }
    public override MachineInstanceList<InserterInstance, InserterDefinition> GenerateMachineList()
    {
        var newList = new InserterMachineList();
        newList.Init(this);
        return newList;
    }
    #endregion
    #region Building


    #region Initialization & Misc
    /// <summary>
    /// Starts from the inspector values, then applies any per-machine overrides found under this
    /// definition's uniqueId; a machine with no lookup entry keeps the defaults.
    /// </summary>
    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        runtimeSettings.cyclesPerMinute = cyclesPerMinute;
        runtimeSettings.isStack = isStack;
        // Stores how far the game-mode base stack size is above 3, e.g. a setting of 5 gives 2 and
        // a setting of 3 gives 0.
        runtimeSettings.additionalStackSize = GameState.instance.gameModeSettings.GetIntValue(EGameModeSettingType.Machines_InsertersBaseStackSize) - 3;


        GameInstanceSettings settings = GameState.instance.gameModeSettings;
        Dictionary<EGameModeFieldName, EGameModeSettingType> machineSettings;
        if (!settings.machineSettingsLookup.TryGetValue(uniqueId, out machineSettings))
        {
            return;
        }

        EGameModeSettingType overrideField;
        
        //cycles per minute
        if (machineSettings.TryGetValue(EGameModeFieldName.Inserter_CyclesPerMinute, out overrideField))
        {
            // The override is read as an int, so a fractional rate cannot come from game-mode
            // settings.
            runtimeSettings.cyclesPerMinute = settings.GetIntValue(overrideField);
        }
        //is stack
        if (machineSettings.TryGetValue(EGameModeFieldName.Inserter_IsStack, out overrideField))
        {
            runtimeSettings.isStack = settings.GetBoolValue(overrideField);
        }
        //power
        if (machineSettings.TryGetValue(EGameModeFieldName.Inserter_PowerConsumption, out overrideField))
        {
            runtimePowerSettings.kWPowerConsumption = settings.GetIntValue(overrideField);
            // A consumption override of 0 or less also marks the definition unpowered, which
            // changes the container built in CreateResourceContainerImplementation.
            runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
        }
    }
    /// <summary>
    /// Puts a new instance in an empty state: holding nothing (res type -1, count 0), no filter,
    /// arm waiting to take, no fuel and no containers.
    /// </summary>
    public override void InitInstance(ref InserterInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        newInstance.isStack = runtimeSettings.isStack;
        newInstance.isFilter = isFilter;
        newInstance.isInfinite = isInfinite;

        newInstance.armLength = armLength;

        newInstance.cyclesPerMinute = runtimeSettings.cyclesPerMinute;

        newInstance.isBurner = false;
        newInstance.rotateToGiveSoundTiming = rotateToGiveSoundTiming;
        newInstance.rotateToTakeSoundTiming = rotateToTakeSoundTiming;

        newInstance.currentHeldResType = -1;

        newInstance.currentHeldStackCount = 0;

        newInstance.SetFilter(-1);

        newInstance.animState = 0;

        newInstance.armState = InserterInstance.ArmState.WaitingToTake;

        newInstance.queuedSound = InserterInstance.InserterSound.None;

        newInstance.fuelLeft = 0;
        newInstance.hasFuel = false;
        newInstance.currentFuelInfo = null;

        newInstance.takeResourceContainer = null;
        newInstance.giveResourceContainer = null;

        newInstance.connectionSpots = new Vector3Int[2];
        newInstance.hasRegisteredConnections = false;
        // Flags the instance to look up its connections again, since the two connection spots
        // start empty.
        newInstance.needRefreshConnections = true;

        newInstance.resourceGivenThisFrame = -1;
        newInstance.resourceTakenThisFrame = -1;
    }


    /// <summary>
    /// Registers connections only after the base build has run, through the live reference.
    /// </summary>
    public override void OnBuild(MachineInstanceRef<InserterInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        base.OnBuild(instRef, saveData);
        instRef.Get().RegisterForConnections();
    }
    public override void OnDeconstruct(ref InserterInstance erasedInstance)
    {
        // Clears connections before the base removal, while the instance is still valid.
        erasedInstance.ClearConnections();
        base.OnDeconstruct(ref erasedInstance);
    }

    public override GenericMachineInstanceRef BuildReplace(GenericMachineInstanceRef machineToReplace, BuilderInfo replacementBuilderInfo, uint replacementMachineId, int replacementVariationIndex)
    {
        // Read before base.BuildReplace so the held item, filter and arm state can be carried to
        // the replacement.
        InserterInstance old = machineToReplace.Get<InserterInstance>();

        GenericMachineInstanceRef genericRef = base.BuildReplace(machineToReplace, replacementBuilderInfo, replacementMachineId, replacementVariationIndex);

        ref InserterInstance newInst = ref genericRef.Get<InserterInstance>();

        // A filter is kept only when both the old and the new inserter are filters.
        if (newInst.isFilter && old.isFilter)
        {
            newInst.SetFilter(old.filterType);
        }
        newInst.currentHeldResType = old.currentHeldResType;
        // The held count is clamped to the new capacity, e.g. old 10 with a new maxStackSize of 5
        // keeps 5.
        newInst.currentHeldStackCount = Mathf.Min(old.currentHeldStackCount, newInst.maxStackSize);
        // Arm and animation progress carry over only when something is still held and the new
        // inserter is powered; otherwise it keeps the fresh state from InitInstance.
        if (newInst.currentHeldStackCount > 0 && newInst.powerInfo.isPowered)
        {
            newInst.armState = old.armState;
            newInst.animState = old.animState;
        }
        return genericRef;
    }
    public override void RotateBy(ref InserterInstance inst, int amount)
    {
        // Connections are registered again after the base rotation, so they are computed from the
        // rotated instance.
        base.RotateBy(ref inst, amount);
        inst.RegisterForConnections();
    }
    #endregion




    #endregion


    #region Machine Visuals

    [System.Serializable]
    public struct InserterVisStateData
    {
        public DirectionalityStatus directionalityStatus;

        /// <summary>
        /// Maps audio instance index to sound: 0 Extend, 1 Retract, 2 Rotate. UpdateAudioState
        /// indexes it by audio instance, so it needs at most three audio instances.
        /// </summary>
        public static InserterInstance.InserterSound[] MAPPING =
        {
            InserterInstance.InserterSound.Extend,
            InserterInstance.InserterSound.Retract,
            InserterInstance.InserterSound.Rotate,
        };
    }
    public enum DirectionalityStatus
    {
        None,
        MachineInput,
        MachineOutput,
        MachineToMachine,
        ConveyorToConveyor
    }
    /// <summary>
    /// Runs each streamed frame: animations, then directionality, then the status overlay. The
    /// directionality is kept in the streamed state bytes so the hologram is marked changed only
    /// when it differs from the last frame.
    /// </summary>
    public static void UpdateStreamedVisuals(ref InserterInstance inst, Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<InserterInstance, InserterDefinition> streamedData, float dt)
    {
        InserterDefinition def = streamedData.type;
        bool active = true;
        streamedData.RefreshAudioState();
        InserterVisStateData visState;
        WELVEREL_Utils.UnsafeReadFromBytes(out visState, in streamedData.stateInfo);

        //animations
        if (def.rawBuilderPrefab.anims != null)
        {
            streamedData.RunAnims(def.rawBuilderPrefab.anims, dt, active, dynamicLocalMatrices);
        }

        //directionality
        bool hasMachineOutput = inst.hasGiveObj && !inst.giveObjIsConveyor;
        bool hasMachineInput = inst.hasTakeObj && !inst.takeObjIsConveyor;
        DirectionalityStatus newStatus = DirectionalityStatus.None;
        if (hasMachineOutput && hasMachineInput)
        {
            newStatus = DirectionalityStatus.MachineToMachine;
        }
        else if (hasMachineOutput)
        {
            // A machine on the give side alone maps to MachineInput, and one on the take side
            // alone maps to MachineOutput.
            newStatus = DirectionalityStatus.MachineInput;
        }
        else if (hasMachineInput)
        {
            newStatus = DirectionalityStatus.MachineOutput;
        }
        else if (inst.giveObjIsConveyor && inst.takeObjIsConveyor)
        {
            // Conveyors on both sides with no machine give ConveyorToConveyor; any other mix stays
            // None.
            newStatus = DirectionalityStatus.ConveyorToConveyor;
        }
        if (visState.directionalityStatus != newStatus)
        {
            visState.directionalityStatus = newStatus;

            IMachineList manager = def.GetMachineList();
            GenericMachineInstanceRef genRef = inst.CreateGenericRef();
            manager.MarkHologramChange(in genRef);

            // Written back only on change, so the next frame compares against this status.
            WELVEREL_Utils.UnsafeCopyToBytes(in visState, ref streamedData.stateInfo);
        }

        MachineStatus status = MachineStatus.None;
        //inactive (not working) states
        if (!inst.powerInfo.showPowerWarning && (!inst.isBurner || inst.hasFuel))
        {
            bool blocked = false;
            // Blocked means a non-conveyor target rejects the held resource in every inventory;
            // the loop stops at the first inventory that accepts it. With three inventories where
            // the second accepts, the loop ends after index 1 with blocked false. A container with
            // no inventories stays blocked.
            if (inst.giveResourceContainer != null && inst.currentHeldResType >= 0 && !inst.giveObjIsConveyor)
            {
                int numInvs = inst.giveResourceContainer.GetInventoriesList().Length;
                blocked = true;
                for (int i = 0; blocked && i < numInvs; i++)
                {
                    blocked = !inst.giveResourceContainer.ValidateAddResources(inst.currentHeldResType, i, out _, AddResourceValidationType.InserterResTypeCompatibility);
                }
            }
            if (blocked) status = MachineStatus.GenericError;
            else if(inst.isFilter && SaveState.GetResInfoFromId(inst.filterType))
            {
                status = MachineStatus.Filtering;
            }
            else status = MachineStatus.Working;
        }
        else if (inst.isBurner && !inst.hasFuel)
            status = MachineStatus.OutOfFuel;
        else if (inst.powerInfo.showPowerWarning) status = MachineStatus.OutOfPower;
        else status = MachineStatus.None;
        //If we are a filter, then we need to pass in the current resInfo
        if (!inst.isFilter) streamedData.RefreshOverlayMode(status);
        else streamedData.RefreshOverlayMode(status, SaveState.GetResInfoFromId(inst.filterType));
        // The queued sound is cleared at the end of every visual update.
        inst.queuedSound = InserterInstance.InserterSound.None;
    }
    /// <summary>
    /// Sets shouldPlay only on the audio instance whose mapped sound equals the queued sound and
    /// returns true; with nothing queued, flags are left as they were and it returns false.
    /// </summary>
    static bool UpdateAudioState(ref InserterInstance inst, ref StreamedMachineData<InserterInstance, InserterDefinition> streamedData)
    {
        if (inst.queuedSound != InserterInstance.InserterSound.None)
        {
            ref var audioInstances = ref streamedData.audioInstances;
            for (int i = 0; i < audioInstances.Length; i++)
            {
                audioInstances[i].shouldPlay = InserterVisStateData.MAPPING[i] == inst.queuedSound;
            }
            return true;
        }
        return false;
    }
    public override bool SetCustomAudioUpdateFunction(out UpdateAudioStateFunction<InserterInstance, InserterDefinition> func)
    {
        // The delegate is created once and cached, then reused on later calls.
        if (updateAudioStates == null)
        {
            updateAudioStates = UpdateAudioState;
        }
        func = updateAudioStates;
        return true;
    }
    public override void InitStreamingDataFunctions(ref StreamedMachineData<InserterInstance, InserterDefinition> streamedData, ref InserterInstance inst)
    {
        InserterVisStateData vis = new InserterVisStateData();
        // Zeroing the state bytes gives DirectionalityStatus.None, so the first visual update
        // marks a hologram change whenever the inserter is connected.
        WELVEREL_Utils.UnsafeCopyToBytes(in vis, ref streamedData.stateInfo); //clear vis state data before setting function container

        base.InitStreamingDataFunctions(ref streamedData, ref inst);
    }
    #endregion

    #region Extra Machine Saving
    /// <summary>
    /// JSON payload stored in stateJson; the field defaults are what JsonUtility leaves when a
    /// field is absent.
    /// </summary>
    [Serializable]
    public class ExtraInserterSaveData
    {
        public int filterId = -1;
        public float animState = 0;
        public InserterInstance.ArmState armState = InserterInstance.ArmState.WaitingToTake;
        public int resId = -1;
        public int stack = 1;
        public int fuelId = -1;
        public float fuelLeft = 0.0f;

    }
    public struct InserterOverrideSettings
    {
        public float cyclesPerMinute;
        public bool isStack;
        /// <summary>
        /// Game-mode base stack size minus 3, set in InitOverrideSettings.
        /// </summary>
        public int additionalStackSize;
    }
    public override void SaveStateData(ref InserterInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        ExtraInserterSaveData builderData = new ExtraInserterSaveData()
        {
            filterId = inst.filterType,
            animState = inst.animState,
            armState = inst.armState,
            resId = inst.currentHeldResType,
            stack = inst.currentHeldStackCount,
            fuelId = SaveState.GetIdForResInfo(inst.currentFuelInfo),
            fuelLeft = inst.fuelLeft
        };
        // Replaces any stateJson written before this call.
        saveData.stateJson = JsonUtility.ToJson(builderData);
    }
    public override void LoadStateData(ref InserterInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, saveData);
        ExtraInserterSaveData builderData = JsonUtility.FromJson<ExtraInserterSaveData>(saveData.stateJson);
        // A null parse leaves the instance as InitInstance set it.
        if (builderData == null) return;
        inst.armState = builderData.armState;
        inst.animState = builderData.animState;
        // Fuel is restored only for burner instances; others ignore the saved fuel fields.
        if (inst.isBurner)
        {
            inst.currentFuelInfo = SaveState.GetResInfoFromId(builderData.fuelId);
            inst.fuelLeft = builderData.fuelLeft;
        }
        // The held item is restored only for a valid id that still resolves to a resource, and the
        // saved stack count is applied after SetHeldItem.
        if (builderData.resId >= 0)
        {
            ResourceInfo loadInfo = SaveState.GetResInfoFromId(builderData.resId);
            if (loadInfo != null)
            {
                inst.SetHeldItem(loadInfo);
                inst.currentHeldStackCount = builderData.stack;
            }
        }
        // Applied last and in every case, so a saved -1 restores the no-filter state.
        inst.SetFilter(builderData.filterId);
    }
    #endregion
}
