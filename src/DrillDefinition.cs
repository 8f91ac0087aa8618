/*
 * Defines a drill type: tuning values set on the asset, runtime settings that InitOverrideSettings
 * derives from game-mode overrides, and the initial state of each placed instance. For rendering,
 * CacheUpdateDelegates registers UpdateStreamedVisuals and UpdateAudioState, which use
 * GetUpdatedStatus to pick an overlay status and a target resource. Blast drills keep an animation
 * clock in raw state bytes that InitStreamingDataFunctions seeds and UpdateAnims advances. The
 * instance's queuedBlast flag triggers a one-shot sound, restarts the animation and plays burst
 * particles before UpdateAnims clears it. Save and load add fuel, cooldown, stretch and progress
 * as JSON.
 */
using FMODUnity;
using System;
using UnityEngine;

public class DrillDefinition : MachineDefinition<DrillInstance, DrillDefinition>
{
    /// <summary>
    /// Filled by InitOverrideSettings and excluded from serialization; InitInstance and
    /// GetUpdatedStatus read these values instead of the asset fields.
    /// </summary>
    [NonSerialized]
    public DrillOverrideSettings       runtimeSettings;
    public bool                        usesFuel;
    public bool                        usesExplosives;
    public Vector3Int                  digDimensions;

    //How frequently this drill attempts to dig each second
    [Min(0f)]
    [Tooltip("How frequently this drill attempts to dig each second")]
    public float digsPerMinute = 1;
    public int                         digPower           = 1;
    [Min(0f)]
    public float fuelConsumptionRate  = 1;
    public float drillExtensionSpeed  = 2f;
    public float timeBetweenExplosions = 1f;
    public int                         orePerDig          = 1;
    /// <summary>
    /// For blast drills, InitInstance makes this the fixed maximum stack size of the fuel
    /// inventory.
    /// </summary>
    public int blastFuelStackLimit = 20;

    [Header("Blast Drill")]
    [Tooltip("Upgrade settings for Charge<>Chunk values.\nNOTE these correspond to the Upgrade Value researched, so first element = index 0 = NO UPGRADE.")]
    public ChargeUpgrades[] chargeUpgrades = new ChargeUpgrades[0];

    [Serializable]
    public struct ChargeUpgrades
    {
        [Tooltip("If more than this number of Explosive Charges are used, then the output will be Chunks")]
        public int Charges;

        [Tooltip("How many Chunks can be mined when there are at least Charges amount in the machine")]
        public int Chunks;
    }

    public enum DrillAudioSrcs
    {
        Idle,
        MiningOre
    }

    public struct DrillOverrideSettings
    {
        public bool usesFuel;
        public float digRate;
        public int orePerDig;
        public float timeBetweenExplosions;
        public float fuelConsumptionRate;
    }
    
    /// <summary>
    /// Blast drills reuse the mining audio slot for their one-shot blast sound.
    /// </summary>
    const int blastSound = (int)DrillAudioSrcs.MiningOre;
    /// <summary>
    /// For blast drills the idle audio is not tied to the on state.
    /// </summary>
    public override bool ShouldTieIdleAudioWithIsOnState() => !usesExplosives;

    #region ConstructableDefinition
    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.Drill;
    }
    #endregion

    #region Runtime
    protected override FunctionContainerForMachineInstance<DrillInstance> CreateResourceContainerImplementation()
    {
        // Slot 0 is the output, there is no input slot, and fuel slot 1 exists only for unpowered
        // drills; adding resources goes through the DrillInstance hooks.
        FunctionContainerForMachineInstance<DrillInstance> retVal = CreateDefaultResourceContainerImplementation(
            outputInventory:     0,
            inputInventory:      -1, //none
            fuelInventory:       runtimePowerSettings.isPowered ? -1 : 1);

        retVal.validateAddResources = DrillInstance.ValidateAddResources;
        retVal.addResources = DrillInstance.AddResources;

        return retVal;
    }
    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();

        //set initial values to prefab values defaults
        GameInstanceSettings gmSettings = GameState.instance.gameModeSettings;
        runtimeSettings.usesFuel = usesFuel;
        runtimeSettings.digRate = digsPerMinute / 60f;
        runtimeSettings.orePerDig = orePerDig;
        runtimeSettings.timeBetweenExplosions = timeBetweenExplosions;
        // This is the only value scaled by a game-wide multiplier, and it has no per-machine
        // override below.
        runtimeSettings.fuelConsumptionRate   = fuelConsumptionRate * gmSettings.GetPercentageValue(EGameModeSettingType.General_FuelConsumptionMultiplier);

        //machine doesn't require special settings
        if (!gmSettings.machineSettingsLookup.TryGetValue(uniqueId, out var machSettings))
            return;

        //testing all settings this drill type may use 
        if (machSettings.TryGetValue(EGameModeFieldName.Drill_UsesFuel, out var type))
        {
            // ANDed with the asset flag, so a setting can turn fuel off for a fuel drill but never
            // turn it on for one that does not use fuel.
            runtimeSettings.usesFuel = usesFuel && gmSettings.GetBoolValue(type);
        }
        if (machSettings.TryGetValue(EGameModeFieldName.Drill_DigsPerMinute, out type))
        {
            // Integer digs per minute, so 45 gives 0.75 per second.
            runtimeSettings.digRate = gmSettings.GetIntValue(type) / 60f;
        }
        if (machSettings.TryGetValue(EGameModeFieldName.Drill_OrePerDig, out type))
        {
            runtimeSettings.orePerDig = gmSettings.GetIntValue(type);
        }
        if (machSettings.TryGetValue(EGameModeFieldName.Drill_PowerConsumption, out type))
        {
            runtimePowerSettings.kWPowerConsumption = gmSettings.GetIntValue(type);
            // A consumption of 0 or less makes the drill unpowered.
            runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
        }
        if (machSettings.TryGetValue(EGameModeFieldName.Drill_ExplosionCooldown, out type))
        {
            runtimeSettings.timeBetweenExplosions = gmSettings.GetIntValue(type);
        }
    }
    public override void InitInstance(ref DrillInstance newInstance)
    {
        base.InitInstance(ref newInstance);

        newInstance.digDimensions = digDimensions;
        newInstance.digRate = runtimeSettings.digRate;
        newInstance.digPower = digPower;
        // A new drill starts with a valid target, no progress, no fuel and no blast cooldown.
        newInstance.invalidVoxelType = DrillInstance.DrillStatus.ValidTarget;
        newInstance.progress = 0;
        newInstance.fuelLeft = 0;
        newInstance.explosiveCooldown = 0;
        // The number of cells in the dig volume, so 3 by 2 by 3 gives 18.
        newInstance.maxCoordIndex = digDimensions.x * digDimensions.y * digDimensions.z;
        if (usesExplosives)
        {
            newInstance.GetFuelInventory().SetFixedMaxStackSize(blastFuelStackLimit);
        }
    }

    public override void OnBuild(MachineInstanceRef<DrillInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        base.OnBuild(instRef, in saveData);
        ref DrillInstance inst = ref instRef.Get();
        // Dig progress restarts once the base build steps have run.
        inst.ResetDigProgress();
    }

    public override void RotateBy(ref DrillInstance inst, int amount)
    {
        base.RotateBy(ref inst, amount);
        // Turning the drill discards the progress made in its previous facing.
        inst.ResetDigProgress();
    }
    #endregion
    
    #region State
    /// <summary>
    /// Read and written as raw bytes through stateInfo; every reader and writer uses this same
    /// struct.
    /// </summary>
    [Serializable]
    public struct DrillVisStateData
    {
        public MachineStatus prevMachineStatus;
        public MachineStatus newStatus;
        public float         animTime;
    }
    #endregion

    #region Anims

    /// <summary>
    /// Returns true when any audio flag changed. Blast drills fire the one-shot sound only while
    /// queuedBlast is set and leave the flag for UpdateAnims to clear. Other drills make the idle
    /// loop follow isOn. When the current status differs from the stored prevMachineStatus, they
    /// play the mining clip only while making a resource from an ore voxel.
    /// </summary>
    private static bool UpdateAudioState(ref DrillInstance inst, ref StreamedMachineData<DrillInstance, DrillDefinition> streamedData)
    {
        //simple blast drill animation handling
        if (inst.myDef.usesExplosives)
        {
            if (inst.queuedBlast)
            {
                streamedData.SetOneShotAudioOn(blastSound);
                return true;
            }
            return false;
        }

        ref var audSrcs = ref streamedData.audioInstances;

        WELVEREL_Utils.UnsafeReadFromBytes(out DrillVisStateData visState, in streamedData.stateInfo);
        bool stateChanged = false;
        MachineStatus currStatus = GetUpdatedStatus(inst, out ResourceInfo _);

        //don't play if not on OR if were played recently
        if (audSrcs[(int)DrillAudioSrcs.Idle].shouldPlay != inst.isOn)
        {
            stateChanged = true;
            audSrcs[(int)DrillAudioSrcs.Idle].shouldPlay = inst.isOn;
        }
        //start/stop playing mining audio 
        if (visState.prevMachineStatus != currStatus)
        {   
            bool wantsClipPlaying = 
                    currStatus == MachineStatus.MakingResource && 
                    inst.voxTypeDiggingNow != null && 
                    inst.voxTypeDiggingNow.isOre;

            if (audSrcs[(int)DrillAudioSrcs.MiningOre].shouldPlay != wantsClipPlaying)
            {   
                //different state between wants and current state
                stateChanged = true;
                audSrcs[(int)DrillAudioSrcs.MiningOre].shouldPlay = wantsClipPlaying;
            }
        }

        return stateChanged;
    }

    /// <summary>
    /// The target resource is the ore voxel being dug (its chunk type for blast drills, its ore
    /// type otherwise), else the first resource in the output, else null. Status is then chosen in
    /// priority order: invalid target, fuel, power, then MakingResource or Working. Example: a fuel
    /// drill that is off, has no fuel but a nonzero explosive cooldown, shows no power warning and
    /// holds ore in its output reports Working.
    /// </summary>
    public static MachineStatus GetUpdatedStatus(in DrillInstance inst, out ResourceInfo targetResource)
    {
        MachineStatus retVal;
        
        targetResource = null;

        if (inst.voxTypeDiggingNow != null && inst.voxTypeDiggingNow.isOre)
        {
            //voxel overrides any inventory contents
            if (inst.myDef.usesExplosives)
            {
                //chunks aren't resources, directly check chunk type
                targetResource = SaveState.GetResInfoFromId(inst.voxTypeDiggingNow.chunkTypeUniqueId);
            }
            else
            {
                targetResource = SaveState.GetResInfoFromId(inst.voxTypeDiggingNow.oreTypeUniqueId);
            }
        }
        else if (!inst.GetOutputInventory().isEmpty)
        {
            targetResource = SaveState.GetResInfoFromId(inst.GetOutputInventory().GetFirstResourceType());
        }

        if (inst.invalidVoxelType != DrillInstance.DrillStatus.ValidTarget)
        {
            retVal = MachineStatus.GenericError;
        }
        else if (inst.myDef.runtimeSettings.usesFuel && !inst.hasFuel && inst.explosiveCooldown == 0)
        {
            retVal = MachineStatus.OutOfFuel;
        }
        else if (inst.powerInfo.showPowerWarning)
        {
            retVal = MachineStatus.OutOfPower;
        }
        else if (targetResource != null)
        {
            retVal = inst.isOn ? MachineStatus.MakingResource : MachineStatus.Working;
        }
        else
        {
            retVal = MachineStatus.Working;
        }

        return retVal;
    }

    public override bool SetCustomAudioUpdateFunction(out UpdateAudioStateFunction<DrillInstance, DrillDefinition> func)
    {
        // Hands out the delegate set in CacheUpdateDelegates, so that method has to run first.
        func = updateAudioStates;
        return true;
    }


    public static void UpdateStreamedVisuals(ref DrillInstance inst, 
                                                Span<Matrix4x4> dynamicLocalMatrices,
                                                ref StreamedMachineData<DrillInstance, DrillDefinition> streamedData, 
                                                float dt)
    {
        DrillDefinition def = streamedData.type;

        streamedData.RefreshAudioState();
        DrillVisuals.StaticUpdateStretchValue(ref streamedData, ref inst, dynamicLocalMatrices);
        // Always true, so the overlay and material variations refresh on every call.
        bool isNew = true;


        streamedData.ToggleOnOff(inst.isOn);
        streamedData.RunAnims(def.rawBuilderPrefab.anims, dt, inst.isOn, dynamicLocalMatrices);

        if (inst.myDef.usesExplosives)
        {
            // The state is copied out, changed by UpdateAnims and copied back; without the
            // write-back the clock and the blast reset would be lost.
            WELVEREL_Utils.UnsafeReadFromBytes(out DrillVisStateData visState, in streamedData.stateInfo);

            UpdateAnims(ref streamedData, ref inst, ref visState, dynamicLocalMatrices, dt);

            WELVEREL_Utils.UnsafeCopyToBytes(visState, ref streamedData.stateInfo);
        }

        if (isNew)
        {
            MachineStatus currStatus = GetUpdatedStatus(inst, out ResourceInfo targetResource);
            streamedData.RefreshOverlayMode(currStatus, targetResource);
            streamedData.streamedInstance.UpdateMaterialPropVariations(ref streamedData.commonData);
        }

        //machines that don't use blast should keep the blasting particle off
        if (!inst.myDef.usesExplosives)
        {
            // Particle systems 0 and 1 follow the on state, and StopEmitting lets live particles
            // finish; indexes from 2 up are the blast bursts played in UpdateAnims.
            int numPartSyst = 2;
            ParticleSystemStopBehavior stopBeh = ParticleSystemStopBehavior.StopEmitting;

            for (int i = 0; i < numPartSyst; ++i)
            {
                streamedData.commonData.particles[i].UpdateParticleState(inst.isOn, stopBeh);
            }
        }
    }

    /// <summary>
    /// A queued blast restarts the clip at time 0, clears the flag and plays every burst particle
    /// system from index 2. The clock then advances by dt and clamps at the clip length, holding
    /// the last pose until the next blast.
    /// </summary>
    public static void UpdateAnims(ref StreamedMachineData<DrillInstance, DrillDefinition> streamedData, 
        ref DrillInstance inst, 
                                                ref DrillVisStateData state,
                                                Span<Matrix4x4> dynamicLocalMatrices,
                                                float dt = 0)
    {
        MachineAnimations.AnimClipData anim = streamedData.type.rawBuilderPrefab.animData; 
        MachineAnimations.AnimClipScriptableObject data = anim.animationData;

        if (inst.queuedBlast)
        {
            state.animTime = 0;
            inst.queuedBlast = false;
            //particles
            for (int i = 2; i < streamedData.commonData.particles.Length; ++i)
            {
                streamedData.commonData.particles[i].PlayOneShot();
            }
        }
        
        state.animTime += dt;
        if (state.animTime >= data.clipDuration)
        {
            state.animTime = data.clipDuration;
        }

        //nothing combines/culls bottom and siderail currently
        //use main component because normally side rails cull fist
        anim.SetToTime(dynamicLocalMatrices, ref streamedData.animState.lightProxies, state.animTime, (int)DrillVisuals.DrillAnims.Bottom, out _, out _);
    }

    #endregion
    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        updateStates = UpdateStreamedVisuals;
        updateAudioStates = UpdateAudioState;
    }

    #region Save/Load

    public override void InitStreamingDataFunctions(ref StreamedMachineData<DrillInstance, DrillDefinition> streamedData, ref DrillInstance inst)
    {
        //set default values
        WELVEREL_Utils.UnsafeCopyToBytes(new DrillVisStateData() { prevMachineStatus = MachineStatus.None, newStatus = MachineStatus.None, animTime = 1 }, ref streamedData.stateInfo); 
        base.InitStreamingDataFunctions(ref streamedData, ref inst);
    }

    [System.Serializable]
    private class ExtraDrillSaveData
    {
        public float fuelLeft = 0.0f;
        public float explosiveCooldown = 0.0f;
        public float stretchAmount = 0.0f;
        public float progress = 0.0f;
        public int fuelType = -1;
     }
    public override void SaveStateData(ref DrillInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        ExtraDrillSaveData extraDrillSaveData = new ExtraDrillSaveData()
        {
            fuelType = SaveState.GetIdForResInfo(inst.currentFuelInfo),
            fuelLeft = inst.fuelLeft,
            explosiveCooldown = inst.explosiveCooldown,
            stretchAmount = inst.stretchAmount,
            progress = inst.progress
        };
        saveData.stateJson = JsonUtility.ToJson(extraDrillSaveData);
    }

    public override void LoadStateData(ref DrillInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);
        
        var extraDrillSaveData = JsonUtility.FromJson<ExtraDrillSaveData>(saveData.stateJson);

        // When parsing yields null, the instance keeps its current values.
        if (extraDrillSaveData != null)
        {
            inst.currentFuelInfo = SaveState.GetResInfoFromId(extraDrillSaveData.fuelType);
            inst.fuelLeft = extraDrillSaveData.fuelLeft;
            inst.explosiveCooldown = extraDrillSaveData.explosiveCooldown;
            inst.stretchAmount = extraDrillSaveData.stretchAmount;
            inst.progress = extraDrillSaveData.progress;
        }
    }
    #endregion
}
