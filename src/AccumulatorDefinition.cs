/*
 * Defines an accumulator machine type and its per-machine state. The definition builds
 * runtimeSettings from its serialized capacity plus any game-mode override. It then copies that
 * capacity into each new instance, stores only the charge level as JSON, and picks the animation
 * state from how fast the charge is changing. The instance struct holds base capacity and stored
 * energy, and SimUpdate turns energy changes into a per-second rate that UpdateStreamedVisuals
 * reads. InitInstance copies runtimeSettings.energyCapacity, so InitOverrideSettings has to run
 * first; otherwise new instances get a capacity of 0.
 */
using System;
using UnityEngine;

public class AccumulatorDefinition : MachineDefinition<AccumulatorInstance, AccumulatorDefinition>
{
    [NonSerialized]
    public AccumulatorOverrideSettings runtimeSettings;

    public override bool ShouldTieIdleAudioWithIsOnState()
    {
        return true;
    }
    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.Accumulator;
    }
    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        // The serialized capacity is the default and stays in place when no game-mode table exists
        // for this uniqueId, or when the table lacks the capacity field.
        runtimeSettings.energyCapacity = energyCapacity;

        if (!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var gconTbl))
            return;

        if (gconTbl.TryGetValue(EGameModeFieldName.Accumulator_EnergyCapacity, out var capOverride))
        {
            // The override is an integer scaled by 1000, so an override value of 5 gives a
            // capacity of 5000.
            runtimeSettings.energyCapacity = GameState.instance.gameModeSettings.GetIntValue(capOverride) * (int)1e3;
        }
    }

    public float energyCapacity = 1000f;

    public override void InitInstance(ref AccumulatorInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        // Every new instance starts empty; LoadStateData may later restore a saved charge.
        newInstance.storedEnergy = 0f;
        newInstance.baseMaxCapacity = runtimeSettings.energyCapacity;
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        // Streamed visuals are refreshed each frame through UpdateStreamedVisuals.
        updateStates = UpdateStreamedVisuals;
    }
    protected override FunctionContainerForMachineInstance<AccumulatorInstance> CreateResourceContainerImplementation()
    {
        var res = base.CreateResourceContainerImplementation();
        res.getCurEfficiency = res.CreateGetCurEfficiency(false);
        return res;
    }
    public static void UpdateStreamedVisuals(ref AccumulatorInstance inst, Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<AccumulatorInstance, AccumulatorDefinition> streamedData, float dt)
    {
        var type = streamedData.type;
        streamedData.RefreshAudioState();

        // The color/animation state switches when charging or discharging is faster than 0.1
        // energy per second in either direction, e.g. a lastDelta of -0.5 counts.
        bool shouldBeColor1 = WELVEREL_Utils.Abs(inst.lastDelta) > 0.1f;

        streamedData.RunAnims(type.rawBuilderPrefab.anims, dt, shouldBeColor1, dynamicLocalMatrices);
        streamedData.streamedInstance.UpdateMaterialPropVariations(ref streamedData.commonData);
    }

    [Serializable]
    class ExtraAccumulatorSaveData
    {
        public float energy;
    }

    public override void SaveStateData(ref AccumulatorInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        ExtraAccumulatorSaveData data = new ExtraAccumulatorSaveData()
        {
            energy = inst.storedEnergy
        };
        // Only storedEnergy is written, so prevEnergy and lastDelta are not restored from the
        // save.
        saveData.stateJson = JsonUtility.ToJson(data);
    }
    public override void LoadStateData(ref AccumulatorInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);

        var data = JsonUtility.FromJson<ExtraAccumulatorSaveData>(saveData.stateJson);
        // If deserialization produces no object, the instance keeps the charge it already had.
        if (data != null)
        {
            inst.storedEnergy = data.energy;
        }
    }
    public struct AccumulatorOverrideSettings
    {
        public float energyCapacity;
    }
}
[Serializable]
public struct AccumulatorInstance : IMachineInstance<AccumulatorInstance, AccumulatorDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public AccumulatorDefinition _myDef;

    /// <summary>
    /// Capacity before the global multiplier; maxCapacity applies that multiplier.
    /// </summary>
    public float baseMaxCapacity;

    public float storedEnergy;

    /// <summary>
    /// prevEnergy and lastDelta exist only for rate tracking in SimUpdate.
    /// </summary>
    public float prevEnergy;
    public float lastDelta;

    public AccumulatorDefinition myDef { get => _myDef; set => _myDef = value; }
    public FunctionContainerForMachineInstance<AccumulatorInstance> funcStruct => _myDef.funcContainer;
    public ref CommonMachineInfo GetCommonInfoRef(ref AccumulatorInstance inst)
    {
        return ref inst.commonInfo;
    }
    public ref GridInfo GetGridInfoRef(ref AccumulatorInstance inst)
    {
        return ref inst.gridInfo;
    }
    public ref PowerInfo GetPowerInfoRef(ref AccumulatorInstance inst)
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
    public int numInventories => commonInfo.inventories.Length;

    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    public void SetGameObjReference(GameObject obj)
    {
        commonInfo.refGameObj = obj;
    }
    /// <summary>
    /// Computed on every read, so a change to GameState.instance.accumulatorCapacity applies at
    /// once; a base of 1000 with a multiplier of 1.5 gives 1500.
    /// </summary>
    public float maxCapacity => baseMaxCapacity * GameState.instance.accumulatorCapacity;
    public void SimUpdate(float dt)
    {
        if (dt > 0)
        {
            // A rate per second: energy going from 500 to 520 over dt 0.5 gives 40. A dt of 0 or
            // less skips the update, which avoids dividing by zero and keeps the previous rate.
            lastDelta = (storedEnergy - prevEnergy) / dt;
            prevEnergy = storedEnergy;
        }
    }
    public void CopyFrom(in AccumulatorInstance src)
    {
        // Shared machine info goes through the common helper, then the accumulator-specific fields
        // are copied one by one.
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
        baseMaxCapacity = src.baseMaxCapacity;
        storedEnergy = src.storedEnergy;
        prevEnergy = src.prevEnergy;
        lastDelta = src.lastDelta;
    }
}
public class AccumulatorVisuals : MachineVisuals<AccumulatorInstance, AccumulatorDefinition>
{

}
