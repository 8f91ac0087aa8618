/*
 * Configures the memory tree machine type, which holds the build timing and core layout sizes,
 * applies a game-mode override to power draw and sets up fresh instances. It also routes resource
 * validation and deconstruction to the instance. The pending-core queue, build timer and canBuild
 * flag are saved as JSON next to the base save data. InitInstance prepares new instances and
 * LoadStateData restores saved ones. OnBuild then computes their core slot positions through
 * FillCorePlaces, once the base build step has placed them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static MACHINE_INSTANCE_HELPER_EXTENSIONS;

public class MemoryTreeDefinition : MachineDefinition<MemoryTreeInstance, MemoryTreeDefinition>
{
    /// <summary>
    /// Seconds of fully powered build time between cores. SimUpdate drains the timer by dt times
    /// power satisfaction, so at half satisfaction the default of 5 takes 10 seconds.
    /// </summary>
    public float coreBuildInterval = 5;
    // This is how frequently the server needs to update clients.
    public float networkBatchInterval = 10;

    /// <summary>
    /// Number of core slots FillCorePlaces computes; corePlaces is resized to exactly this length.
    /// </summary>
    public int maxCores = 1000;
    /// <summary>
    /// Number of layers laid out at trunkRadius before the wider headRadius layers begin. For
    /// example, radius 2 gives 5 x 5 = 25 slots per layer, so the default three trunk layers take
    /// slots 0 to 74.
    /// </summary>
    public int trunkHeight = 3;
    public int trunkRadius = 2;
    public int headRadius = 5;

    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();

        Dictionary<EGameModeFieldName, EGameModeSettingType> dict;
        // Without a settings entry for this machine, the default power settings stay in place.
        if (!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out dict)) return;

        if (dict.TryGetValue(EGameModeFieldName.CoreComposer_PowerConsumption, out var settingsType))
        {
            runtimePowerSettings.kWPowerConsumption = GameState.instance.gameModeSettings.GetIntValue(settingsType);
            // A configured consumption of 0 marks the machine as unpowered.
            runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
        }
    }

    public override void InitInstance(ref MemoryTreeInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        // Always starts with room for four pending cores, because the doubling in SimUpdate needs
        // a non-zero length.
        newInstance.pendingCores = new MemoryTreeInstance.PendingCore[4];
        if (newInstance.corePlaces == null) { newInstance.corePlaces = new Vector3Int[0]; }
        if (newInstance.affectedChunks == null) { newInstance.affectedChunks = new HashSet<int>(); }

        // Starting with needCheckBuildStatus set makes the host's first SimUpdate run
        // UpdateCanBuild against the real slots. corePlaces stays empty until OnBuild fills it.
        newInstance.canBuild = true;
        newInstance.coreBuildTimer = coreBuildInterval;
        newInstance.needCheckBuildStatus = true;
    }

    public override MachineTypeEnum GetInstanceType() { return MachineTypeEnum.MemoryTree; }

    protected override FunctionContainerForMachineInstance<MemoryTreeInstance> CreateResourceContainerImplementation()
    {
        var container = CreateDefaultResourceContainerImplementation(0, 0, -1);
        // Hooks in instance-level rules, so that only research cores are accepted and
        // deconstruction returns the inventories' contents.
        container.validateAddResources = MemoryTreeInstance.ValidateAddResources;
        container.getAllResourcesOnDeconstruct = MemoryTreeInstance.GetAllResourcesOnDeconstruct;
        return container;
    }

    public override MachineInstanceList<MemoryTreeInstance, MemoryTreeDefinition> GenerateMachineList()
    {
        MemoryTreeMachineList list = new MemoryTreeMachineList();
        list.Init(this);
        return list;
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        // Streamed visual state is refreshed through UpdateStreamedVisuals.
        updateStates = UpdateStreamedVisuals;
    }

    public static void UpdateStreamedVisuals(ref MemoryTreeInstance inst, Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<MemoryTreeInstance, MemoryTreeDefinition> streamedData, float dt)
    {
        streamedData.RefreshAudioState();

        // GetErrorState reports Unpowered ahead of Full, so a full, unpowered tree shows
        // OutOfPower. A full but powered tree falls to the default case and shows no status.
        var errorState = inst.GetErrorState();
        switch (errorState)
        {
            case MemoryTreeInstance.ErrorState.None: streamedData.RefreshOverlayMode(MachineStatus.Working); break;
            case MemoryTreeInstance.ErrorState.Unpowered: streamedData.RefreshOverlayMode(MachineStatus.OutOfPower); break;
            default: streamedData.RefreshOverlayMode(MachineStatus.None); break;
        }
    }

    [Serializable]
    private class ExtraMemoryTreeSaveData
    {
        public MemoryTreeInstance.PendingCore[] pendingCores;
        public bool canBuild;
        public float coreBuildTimer;
    }

    public override void SaveStateData(ref MemoryTreeInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        // Only the live entries are saved, so the stored array length equals pendingCoreCount. For
        // example, 3 pending cores in an 8-slot array are saved as a 3-element array.
        var extraSaveData = new ExtraMemoryTreeSaveData
        {
            pendingCores = new MemoryTreeInstance.PendingCore[inst.pendingCoreCount],
            coreBuildTimer = inst.coreBuildTimer,
            canBuild = inst.canBuild
        };

        if (inst.pendingCoreCount > 0)
        {
            Array.Copy(inst.pendingCores, extraSaveData.pendingCores, inst.pendingCoreCount);
        }

        saveData.stateJson = JsonUtility.ToJson(extraSaveData);
    }

    public override void LoadStateData(ref MemoryTreeInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);

        var extraSaveData = JsonUtility.FromJson<ExtraMemoryTreeSaveData>(saveData.stateJson);
        // If the JSON yields nothing, the fields set before loading are kept.
        if (extraSaveData != null)
        {
            if (extraSaveData.pendingCores != null)
            {
                inst.pendingCores = extraSaveData.pendingCores;
                // The count is restored from the saved array length, which SaveStateData made
                // equal to the count.
                inst.pendingCoreCount = extraSaveData.pendingCores.Length;
            }
            else
            {
                inst.pendingCores = new MemoryTreeInstance.PendingCore[4];
                inst.pendingCoreCount = 0;
            }
            inst.coreBuildTimer = extraSaveData.coreBuildTimer;
            inst.canBuild = extraSaveData.canBuild;
        }

        // Restores the minimum capacity of four. A saved 2-element array grows to 4 with two
        // default trailing entries, and a zero-length array would otherwise stay at zero when
        // SimUpdate doubles it.
        if (inst.pendingCores.Length < 4) { Array.Resize(ref inst.pendingCores, 4); }
    }

    public override void OnBuild(MachineInstanceRef<MemoryTreeInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        base.OnBuild(instRef, in saveData);
        // Core positions are derived from gridInfo, so they are computed only after the base build
        // step. FillCorePlaces also rebuilds affectedChunks here.
        instRef.Get().FillCorePlaces();
    }
}
