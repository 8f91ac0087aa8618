/*
 * Runs a power generator machine that makes power from one of three sources: a crank timer, fuel
 * burned from its first inventory, or torque on a shared axle network. The definition seeds each
 * instance from inspector values, which game-mode settings may override. When the generator burns
 * fuel, the definition also wires the resource container so that only fuel resources are accepted.
 * Each tick SimUpdate picks a power ratio for the active source and writes the scaled output into
 * powerInfo. A crank press goes out as a network action that lists the generators on the axle
 * group. Streamed visuals and the hologram read this state, and JSON saves store the fuel,
 * remaining fuel and crank time.
 */
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class PowerGeneratorDefinition : MachineDefinition<PowerGeneratorInstance, PowerGeneratorDefinition> {

    /// <summary>
    /// The fuel branch of SimUpdate runs only when isCrankDriven is false. When both flags are
    /// false, output follows axle torque instead.
    /// </summary>
    public bool usesFuel = true;
    /// <summary>
    /// Copied onto each instance in InitInstance. SimUpdate checks the instance copy, not this
    /// field.
    /// </summary>
    public bool isCrankDriven = true;
    [Tooltip("The per minute crank duration.")]
    public float powerDuration = 15f;
    public int torqueDemand = 40;
    /// <summary>
    /// Divisor in ConsumeFuel, so a higher rate burns through a unit of fuel faster.
    /// </summary>
    public float fuelConsumptionRate;
    [System.NonSerialized]
    public PowerGeneratorOverrideSettings runtimeSettings;

    [Header("Axle Port Settings")]
    [Min(1)] public int maxAxleExtensionAmount = 3;

    public override bool ShouldTieIdleAudioWithIsOnState() {
        return true;
    }
    protected override FunctionContainerForMachineInstance<PowerGeneratorInstance> CreateResourceContainerImplementation() {
        FunctionContainerForMachineInstance<PowerGeneratorInstance> impl = CreateDefaultResourceContainerImplementation();
        impl.getCurEfficiency = impl.CreateGetCurEfficiency(runtimePowerSettings.isPowered);
        // Fuel-less generators keep the default add behaviour. Fuel burners route additions
        // through AddResources, which accepts fuel ids only.
        if (usesFuel) {
            impl.addResources = PowerGeneratorInstance.AddResources;
        }
        return impl;
    }
    public override MachineTypeEnum GetInstanceType() {
        return MachineTypeEnum.PowerGenerator;
    }

    /// <summary>
    /// Builds one ActivatePowerAction and sends it through the relay. It changes nothing locally,
    /// and an invalid reference only logs a warning.
    /// </summary>
    public static void ActivateCrank(MachineInstanceRef<PowerGeneratorInstance> instToCrank) {
        if (instToCrank.IsValid()) {
            List<uint> instList = new List<uint>();
            ref PowerGeneratorInstance instDat = ref instToCrank.Get();
            // With no group list, only this generator's own id is sent. Otherwise every generator
            // id found in the group is sent.
            if (instDat.axleConnector.connectionGroup.connectedMachines != null) {
                foreach (var machineRef in instDat.axleConnector.connectionGroup.connectedMachines) {
                    if (machineRef.typeIndex == MachineTypeEnum.PowerGenerator) {
                        instList.Add(machineRef.instanceId);
                    }
                }
            } else {
                instList.Add(instToCrank.instanceId);
            }
            ActivatePowerAction myAction = new ActivatePowerAction() {
                info = new ActivatePowerInfo() {
                    machineIDs = instList.ToArray()
                }
            };
            NetworkMessageRelay.instance.SendNetworkAction(myAction);
        } else {
            Debug.LogWarning("Invalid MachineInstanceRef passed in to Crank Activation");
        }
    }
    public override void InitOverrideSettings() {
        base.InitOverrideSettings();
        // Inspector values are written first, so a machine with no game-mode entry keeps them
        // after the early return.
        runtimeSettings.torqueDemand = torqueDemand;
        runtimeSettings.powerDuration = powerDuration;
        if (!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var fieldsForThisMachine)) {
            return;
        }
        EGameModeSettingType fieldValue;
        // Overrides come through GetIntValue, so they are whole numbers even though the targets
        // are floats.
        if (fieldsForThisMachine.TryGetValue(EGameModeFieldName.CrankGenerator_TorqueDemand, out fieldValue)) {
            runtimeSettings.torqueDemand = GameState.instance.gameModeSettings.GetIntValue(fieldValue);
        }
        if (fieldsForThisMachine.TryGetValue(EGameModeFieldName.CrankGenerator_Duration, out fieldValue)) {
            runtimeSettings.powerDuration = GameState.instance.gameModeSettings.GetIntValue(fieldValue);
        }
        if (fieldsForThisMachine.TryGetValue(EGameModeFieldName.CrankGenerator_PowerGeneration, out fieldValue)) {
            // Negated to keep generation as negative consumption, so a setting of 50 is stored as
            // -50.
            runtimePowerSettings.kWPowerConsumption = -GameState.instance.gameModeSettings.GetIntValue(fieldValue);
        }
    }
    #region INSTANCE HANDLING
    /// <summary>
    /// Marks the instance as a full-satisfaction generator and converts crank minutes into
    /// maxPowerDuration.
    /// </summary>
    public override void InitInstance(ref PowerGeneratorInstance newInstance) {
        base.InitInstance(ref newInstance);
        newInstance.powerInfo.isGenerator = true;
        newInstance.powerInfo.powerSatisfaction = 1f;
        newInstance.isCrankDriven = isCrankDriven;
        // A fresh generator has no crank time, so it produces nothing until it is cranked or fed
        // torque.
        newInstance.curPowerDuration = 0;
        newInstance.maxPowerDuration = runtimeSettings.powerDuration * 60f;
        newInstance.powerInfo.curPowerConsumption = 0;
    }
    public override void OnBuild(MachineInstanceRef<PowerGeneratorInstance> instRef, in SaveState.BuildableSaveData saveData) {
        base.OnBuild(instRef, in saveData);
        ref PowerGeneratorInstance newInstance = ref instRef.Get();
        // The connector gets two connection slots and is flagged to refresh before it registers.
        newInstance.axleConnector = new AxleConnector(newInstance.CreateGenericRef()) {
            hasRegisteredConnections = false,
            needRefreshConnections = true,
            connections = new AxleConnector.ConnectionInfo[2],
            maxAxleExtensionAmount = 3
        };
        // Registering joins the axle group, which the sharing check below reads.
        newInstance.axleConnector.RegisterForConnections();

        // if this is a generator, and it's in a network with torque production and no other generators online, then share our duration so as to not lose our torque.
        if (newInstance.axleConnector.connectionGroup.numberOfPowerConverters > 0 && newInstance.axleConnector.connectionGroup.torqueProduction == 0) {
            // Takes the largest remaining crank time among generators in the group: neighbours
            // with 30 and 50 left give the new one 50.
            float maxDuration = 0;
            foreach (var machine in newInstance.axleConnector.connectionGroup.connectedMachines) {
                if (machine.typeIndex == MachineTypeEnum.PowerGenerator) {
                    ref PowerGeneratorInstance inst = ref machine.Get<PowerGeneratorInstance>();
                    if (inst.curPowerDuration > maxDuration) {
                        maxDuration = inst.curPowerDuration;
                    }
                }
            }
            newInstance.curPowerDuration = maxDuration;
        }
    }
    public override void OnDeconstruct(ref PowerGeneratorInstance erasedInstance) {
        // Connections are cleared first, before the base teardown runs.
        erasedInstance.axleConnector.ClearConnections();
        base.OnDeconstruct(ref erasedInstance);
    }
    public override void RotateBy(ref PowerGeneratorInstance inst, int amount) {
        base.RotateBy(ref inst, amount);
        // Rotation moves the axle ports, so connections are registered again for the new facing.
        inst.axleConnector.RegisterForConnections();
    }
    #endregion
    // don't serialize outside of that copy behavior
    [System.Serializable]
    private class ExtraGeneratorSaveData
    {
        /// <summary>
        /// Fraction of the current fuel unit still unburnt, where 1 is a fresh unit.
        /// </summary>
        public float fuelLeft;
        /// <summary>
        /// Holds curPowerDuration, the remaining crank time, not the configured minutes.
        /// </summary>
        public float powerDuration;
        /// <summary>
        /// Defaults to -1 when the JSON omits the field.
        /// </summary>
        public int fuelType = -1;
    }
    #region STATIC UPDATE FUNCTIONS
    // SSMD version
    protected override void CacheUpdateDelegates() {
        base.CacheUpdateDelegates();

        // Streamed updates use the static functions below, which take the instance by ref.
        updateStates = UpdateStreamedVisuals;
        updateXfms = UpdateTransforms;
    }
    public static void UpdateStreamedVisuals(ref PowerGeneratorInstance inst, System.Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<PowerGeneratorInstance, PowerGeneratorDefinition> streamedData, float dt) {
        var def = streamedData.type;
        streamedData.RefreshAudioState();
        bool isOn = inst.commonInfo.showAsOn;
        streamedData.ToggleOnOff(isOn);
        streamedData.RunAnims(def.rawBuilderPrefab.anims, dt, isOn, dynamicLocalMatrices);
        // A water-wheel driven generator shows as working even while off, so it never shows the
        // cranking prompt.
        if (isOn || inst.isWaterWheelDriven) {
            streamedData.RefreshOverlayMode(MachineStatus.Working);
        } else {
            streamedData.RefreshOverlayMode(MachineStatus.NeedCranking);
        }
    }
    public static void UpdateTransforms(ref PowerGeneratorInstance inst, ref StreamedMachineData<PowerGeneratorInstance, PowerGeneratorDefinition> streamedData) {
        ref GridInfo gridInfo = ref inst.gridInfo;
        // The base helper derives the position and rotation from gridInfo. The hologram, if
        // present, is moved to them and its connectors are re-synced.
        BaseUpdateTransformsHelper(ref gridInfo, ref streamedData, out Vector3 Pos, out Quaternion rot);

        if (streamedData.hologramData != null) {
            streamedData.hologramData.SetTransform(in Pos, in rot);
            SyncHologramTransformForCrankGenerator(streamedData.hologramData, ref gridInfo); //workaround so the connector can move to the correct side
        }
    }
    /// <summary>
    /// Hides both connector pieces, then shows only the piece on the port aligned with a neighbour,
    /// stretched to the gap length. It pushes the transform last.
    /// </summary>
    public static void SyncHologramTransformForCrankGenerator(StreamedHologramData holo, ref GridInfo grid)
    {
        BuilderInfo gen_type = holo.type;
        gen_type.hologramData.SetConnectorVisibility(holo, 0, false);
        gen_type.hologramData.SetConnectorVisibility(holo, 1, false);
        if (grid.axlePorts.Length > 0 && IsCrankGeneratorAlignedWithAxlePort(ref grid, gen_type, out int index, out int length, out MachineTypeEnum machineType))
        {
            // Generator-to-generator links are shown only when crank connecting is enabled. Links
            // to any other machine type always qualify.
            bool validConnectionType = (GameState.instance.crankConnectEnabled && machineType == MachineTypeEnum.PowerGenerator) || machineType != MachineTypeEnum.PowerGenerator;
            if (validConnectionType)
            {
                gen_type.hologramData.SetConnectorLength(holo, index, length);
                gen_type.hologramData.SetConnectorVisibility(holo, index, true);
            }
        }
        holo.SyncHologramTransform();
    }
    #endregion
    /// <summary>
    /// Walks out from each axle port over distances 0 to 3. A hit is recorded when a machine at
    /// that cell has an axle port one cell back toward this generator; for example, a neighbour
    /// found at distance 2 yields length 2. Scanning continues after a hit, so a later port or
    /// distance overwrites earlier results. Without a hit, the method returns false and leaves -1,
    /// -1 and NONE in the outputs.
    /// </summary>
    public static bool IsCrankGeneratorAlignedWithAxlePort(ref GridInfo gridInfo, BuilderInfo type, out int portIndex, out int length, out MachineTypeEnum machineType)
    {
        var gridManager = GridManager.instance;
        length = portIndex = -1;
        machineType = MachineTypeEnum.NONE;
        // Port positions are refreshed from the builder type before they are read.
        gridInfo.UpdateAxlePortPositions(in type);
        int connectionSize = 3;
        bool isPortOccupied = false;
        for (int i = 0; i < gridInfo.axlePorts.Length; ++i)
        {
            // Points out of the machine bounds on the side of this port.
            Vector3Int baseDir = gridInfo.axlePorts[i].pos.DirectionFromBounds(gridInfo.MinInt, gridInfo.MaxInt);
            for (int j = 0; j <= connectionSize; j++)
            {
                Vector3Int targetPos = gridInfo.axlePorts[i].pos + baseDir * j;
                if (gridManager.TryGetMachine(in targetPos, out var maybeMachine))
                {
                    if (maybeMachine.MyGridInfo.axlePorts.Length != 0)
                    {
                        foreach (var axle in maybeMachine.MyGridInfo.axlePorts)
                        {
                            if (targetPos - baseDir == axle.pos)
                            {
                                portIndex = i;
                                length = j;
                                isPortOccupied = true;
                                machineType = maybeMachine.typeIndex;
                                break;
                            }
                        }
                    }
                }
            }
        }
        return isPortOccupied;
    }

    // save behavior can be async so take a copy of the data to use during the read routine.
    public override void SaveStateData(ref PowerGeneratorInstance inst, ref SaveState.BuildableSaveData saveData) {
        base.SaveStateData(ref inst, ref saveData);
        ExtraGeneratorSaveData jsonData = new ExtraGeneratorSaveData();
        jsonData.fuelType = SaveState.GetIdForResInfo(inst.currentFuelInfo);
        jsonData.powerDuration = inst.curPowerDuration;
        jsonData.fuelLeft = inst.fuelLeft;
        saveData.stateJson = JsonUtility.ToJson(jsonData);
    }
    public override void LoadStateData(ref PowerGeneratorInstance inst, in SaveState.BuildableSaveData saveData) {
        base.LoadStateData(ref inst, in saveData);
        // If the parse yields null, fuel and crank values stay as they were.
        ExtraGeneratorSaveData jsonData = JsonUtility.FromJson<ExtraGeneratorSaveData>(saveData.stateJson);
        if (jsonData != null) {
            inst.currentFuelInfo = SaveState.GetResInfoFromId(jsonData.fuelType);
            inst.fuelLeft = jsonData.fuelLeft;
            inst.curPowerDuration = jsonData.powerDuration;
        }
    }

    /// <summary>
    /// Runtime copies of torque demand and crank minutes, set by InitOverrideSettings.
    /// </summary>
    public struct PowerGeneratorOverrideSettings {

        public float torqueDemand;
        public float powerDuration;
    }
}
/// <summary>
/// Holds per-machine generator data, laid out sequentially. SimUpdate advances its power output
/// each tick, and CopyFrom copies it field by field.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
[System.Serializable]
public struct PowerGeneratorInstance : IMachineInstance<PowerGeneratorInstance, PowerGeneratorDefinition> {
    #region DATA_DECLARATIONS
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public PowerGeneratorDefinition _myDef;
    public ResourceInfo currentFuelInfo;
    public bool hasFuel;
    public bool isCrankDriven;
    /// <summary>
    /// Fraction of one fuel unit left, from 0 to 1.
    /// </summary>
    public float fuelLeft;
    public float maxPowerDuration;
    /// <summary>
    /// Counts down by dt in SimUpdate. A positive value means crank power is running.
    /// </summary>
    public float curPowerDuration;
    public AxleConnector axleConnector;
    public float powerRatio;
    #endregion

    #region REF GETTERS
    public PowerGeneratorDefinition myDef {
        get { return _myDef; }
        set { _myDef = value; }
    }
    public FunctionContainerForMachineInstance<PowerGeneratorInstance> funcStruct => _myDef.funcContainer;
    public ref CommonMachineInfo GetCommonInfoRef(ref PowerGeneratorInstance inst) => ref inst.commonInfo;
    public ref GridInfo GetGridInfoRef(ref PowerGeneratorInstance inst) => ref inst.gridInfo;
    public ref PowerInfo GetPowerInfoRef(ref PowerGeneratorInstance inst) => ref inst.powerInfo;
    public GridInfo GetMyGridInfo() => gridInfo;
    public void SetMyGridInfo(GridInfo newGridInfo) => gridInfo = newGridInfo;
    #endregion
    public int numInventories => commonInfo.inventories.Length;

    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    public void SetGameObjReference(GameObject obj) => commonInfo.refGameObj = obj;
    /// <summary>
    /// True whenever the connected axle group produces torque, whatever the generator's own mode.
    /// </summary>
    public bool isWaterWheelDriven => axleConnector.connectionGroup.torqueProduction > 0;

    /// <summary>
    /// For example, a maxPowerDuration of 900 with a multiplier of 0.5 gives 450.
    /// </summary>
    public float manualCrankPowerDurationForPlayer => maxPowerDuration * GameState.instance.crankManualGenerationMultiplier;

    /// <summary>
    /// Shared base data goes through CopyBasicInfoFrom, and each generator field is assigned by
    /// hand, so a new field must be added here to survive copies.
    /// </summary>
    public void CopyFrom(in PowerGeneratorInstance src) {
        CommonMachineInfo.CopyBasicInfoFrom<PowerGeneratorDefinition>(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);

        currentFuelInfo = src.currentFuelInfo;
        hasFuel = src.hasFuel;
        isCrankDriven = src.isCrankDriven;
        fuelLeft = src.fuelLeft;
        maxPowerDuration = src.maxPowerDuration;
        curPowerDuration = src.curPowerDuration;
        axleConnector = src.axleConnector;
        powerRatio = src.powerRatio;
    }
    public ref Inventory GetFuelInventory() {
        // Fuel always lives in the first inventory.
        return ref commonInfo.inventories[0];
    }
    public void SimUpdate(float dt) {
        // The connector updates first, so the torque and connection ratio read below are current.
        axleConnector.SimUpdate();
        float ratio = 1;
        if (isCrankDriven) {
            // While crank time is left, output stays at full and the timer counts down. Only after
            // that does axle torque decide the ratio.
            bool crankingPowerIsInUse = curPowerDuration > 0;
            if (crankingPowerIsInUse) {
                curPowerDuration -= dt;
            } else if (!crankingPowerIsInUse && axleConnector.connectionGroup.torqueProduction == 0) {
                ratio = 0;
            } else {
                // Out of crank time but on a torque network, output scales with the group's
                // connection ratio.
                ratio *= axleConnector.connectionGroup.connectionsRatio;
            }
        } else if (!myDef.usesFuel) {
            if (axleConnector.connectionGroup.torqueProduction == 0) {
                ratio = 0;
            } else {
                ratio *= axleConnector.connectionGroup.connectionsRatio;
            }
        } else {
            ratio *= ConsumeFuel(dt);
        }
        // The cast truncates, so a max of 100 at a ratio of 0.555 gives 55.
        int powerOut = (int)(powerInfo.maxPowerConsumption * ratio);
        powerInfo.curPowerConsumption = powerOut;
        // Only fuel burners track hasFuel, and they do it after ConsumeFuel may have used up the
        // current unit.
        if (!isCrankDriven && myDef.usesFuel) {
            RefreshHasFuel();
        }
        if (isWaterWheelDriven && powerInfo.hasPowerConnection) {
            // Reports powerOut negated and scaled by dt as this tick's water-wheel energy.
            PlayerQuestSystem.instance.OnWaterWheelGeneratedPower(-powerOut * dt);
        }
        // Water-wheel drive takes priority and shows on whenever the ratio is positive. Otherwise
        // crank machines show on while time remains, and fuel machines while hasFuel holds.
        commonInfo.showAsOn = isWaterWheelDriven ? ratio > 0.0f : isCrankDriven ? curPowerDuration > 0f : hasFuel;
    }
    /// <summary>
    /// Returns the fraction of dt that fuel covered, from 0 to 1, and pulls new stacks when needed.
    /// The recursion stops once a unit lasts the rest of the tick or the inventory is empty.
    /// </summary>
    private float ConsumeFuel(float deltaTime) {
        ref Inventory fuelInv = ref GetFuelInventory();
        // With no unit in progress, the top stack is pulled and started at fuelLeft 1. An empty
        // inventory returns 0.
        if (currentFuelInfo == null) {
            var stack = fuelInv.RemoveTopResourceStack();
            if (stack.count > 0) {
                currentFuelInfo = stack.info;
                fuelLeft = 1f;
            } else {
                fuelLeft = 0;
                return 0;
            }
        }
        float efficiency = GameState.instance.fuelMultipliers[currentFuelInfo.uniqueId];
        // Seconds the remaining fraction can run: fuelAmount 10, multiplier 1, fuelLeft 1 and rate
        // 2 give 5.
        float fuelTime = (currentFuelInfo.fuelAmount * efficiency * fuelLeft) / myDef.fuelConsumptionRate;
        if (fuelTime >= deltaTime) {
            // With the numbers above and a dt of 0.1, fuelLeft drops by 0.02 to 0.98.
            fuelLeft -= deltaTime * myDef.fuelConsumptionRate / (currentFuelInfo.fuelAmount * efficiency);
            if (fuelLeft == 0) {
                currentFuelInfo = null;
            }
            return 1f;
        }
        // The unit runs out mid-tick and covers only fuelTime of dt, so the next unit fills the
        // rest. With fuelTime 0.05 and dt 0.1, the result is 0.5 plus half of what the next unit
        // supplies, which is 0 if none remains.
        currentFuelInfo = null;
        fuelLeft = 0;
        float ratio = fuelTime / deltaTime;
        return ratio + (1f - ratio) * ConsumeFuel(deltaTime - fuelTime);
    }
    private void RefreshHasFuel() {
        Inventory invPtr = GetFuelInventory();
        // Counts as fueled while part of a unit remains or while the inventory still holds
        // anything.
        hasFuel = fuelLeft > 0 || !invPtr.isEmpty;
    }

    /// <summary>
    /// Static form matching the container's addResources delegate.
    /// </summary>
    public static bool AddResources(ref PowerGeneratorInstance me, int resId, out int remainder, int count = 1) => me.AddResources(resId, out remainder, count);
    private bool AddResources(int resId, out int remainder, int count) {
        // Non-fuel ids are refused, and the whole count comes back as the remainder.
        if (GameDefines.IsResIdFuel(resId)) {
            return GetFuelInventory().AddResources(resId, out remainder, count);
        } else {
            remainder = count;
            return false;
        }
    }

    void IMachineInstance<PowerGeneratorInstance>.CopyFrom(in PowerGeneratorInstance src) => this.CopyFrom(in src);
}
/// <summary>
/// Interacting with a generator cranks it, together with the generators on its axle group, through
/// ActivateCrank.
/// </summary>
public class PowerGeneratorVisuals : MachineVisuals<PowerGeneratorInstance, PowerGeneratorDefinition>, IInteractable {
    public GenericMachineInstanceRef myMachineRef => MyGenericInstRef;
    public string interactButtonPromptOverride => "Inspect";
    public bool interactable => true;

    public bool showHudPrompt {
        get {
            // With no valid machine, the prompt still shows.
            if (!myMachineRef.IsValid()) return true;
            return myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();
        }
    }

    public void Interact() {
        PowerGeneratorDefinition.ActivateCrank(myInstRef);
    }

    Transform IInteractable.transform => base.transform;

}
