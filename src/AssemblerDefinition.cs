/*
 * Defines an assembler machine type. It covers crafting speed and output settings with game-mode
 * overrides, inventory wiring with an optional fuel slot, and animation, particle and audio
 * playback tied to crafting progress. It also covers replacing the machine while keeping its
 * recipe and inventories, and saving and loading the recipe and progress as JSON. Per-instance
 * visual state (AssemblerVisStateData) is kept as raw bytes in streamedData.stateInfo.
 * InitStreamingDataFunctions seeds those bytes, UpdateStreamedVisuals reads them, advances them
 * through UpdateAnims and writes them back each frame, and UpdateAudioState reads the stored frame
 * to decide whether the laser sound plays.
 */
using System;
using MessagePack;
using UnityEngine;


public class AssemblerDefinition : MachineDefinition<AssemblerInstance, AssemblerDefinition>
{
    public float craftingEfficiency;
    public int outputEfficiency = 2;

    public bool usesFuel = false;
    public float fuelConsumptionRate = 0f;

    [NonSerialized]
    public AssemblerOverrideSettings runtimeSettings;

    /// <summary>
    /// The enum values index into streamedData.audioInstances, cast to int where used.
    /// </summary>
    public enum AssemblerAudioSrcs
    {
        Idle,
        ArmExtend,
        ArmRetract,
        Laser,
        Press,
    }
    public override bool ShouldTieIdleAudioWithIsOnState()
    {
        return true;
    }
    protected override FunctionContainerForMachineInstance<AssemblerInstance> CreateResourceContainerImplementation()
    {
        // The third argument is 2 when the assembler uses fuel and -1 otherwise. Adding resources,
        // validating additions and deconstruction yield are then replaced by AssemblerInstance
        // methods.
        var func = CreateDefaultResourceContainerImplementation(0, 1, usesFuel ? 2 : -1);
        func.addResources = AssemblerInstance.AddResources;
        func.validateAddResources = AssemblerInstance.ValidateAddResources;

        func.getAllResourcesOnDeconstruct = AssemblerInstance.GetAllResourcesOnDeconstruct;
        return func;
    }
    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.Assembler;
    }
    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        runtimeSettings.craftingEfficiency = craftingEfficiency;
        runtimeSettings.outputEfficiency = outputEfficiency;
        if (!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var gconTbl))
            return;
        if(gconTbl.TryGetValue(EGameModeFieldName.Assembler_OutputEfficiency, out var outputOverride))
        {
            // The output override replaces the value outright, whereas the speed override below
            // scales the existing crafting efficiency.
            runtimeSettings.outputEfficiency = GameState.instance.gameModeSettings.GetIntValue(outputOverride);
        }
        if (gconTbl.TryGetValue(EGameModeFieldName.Assembler_SpeedMultiplier, out var speedOverride))
        {
            // A multiplier: if GetPercentageValue returns 2, an efficiency of 1.5 becomes 3, which
            // halves craft durations in UpdateAnims and LoadStateData.
            runtimeSettings.craftingEfficiency *= GameState.instance.gameModeSettings.GetPercentageValue(speedOverride);
        }
        if (gconTbl.TryGetValue(EGameModeFieldName.Assembler_PowerConsumption, out var powerOverride))
        {
            runtimePowerSettings.kWPowerConsumption = GameState.instance.gameModeSettings.GetIntValue(powerOverride);
            // An override of 0 kW also marks the machine as unpowered.
            runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
        }
    }

    public override void InitInstance(ref AssemblerInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        // The ingredient limit is the x size of inventory index 1, so inventorySizes needs at
        // least two entries.
        newInstance.maxIngredients = inventorySizes[1].x;
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        updateStates = UpdateStreamedVisuals;
        updateAudioStates = UpdateAudioState;
    }
    public static void UpdateStreamedVisuals(ref AssemblerInstance inst, Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<AssemblerInstance, AssemblerDefinition> streamedData, float dt)
    {
        var type = streamedData.type;
        var visPrefab = type.rawBuilderPrefab as AssemblerVisuals;

        int[] indicesForLaser = visPrefab.laserParticleIndices;
        int[] indicesForPuffOnQuench = visPrefab.quenchParticleIndices;

        var clipData = type.rawBuilderPrefab.animData;
        streamedData.RefreshAudioState();


        // Copies the byte-packed visual state into a local struct; only the write-back at the end
        // of this method keeps changes for the next frame.
        WELVEREL_Utils.UnsafeReadFromBytes(out AssemblerVisStateData state, streamedData.stateInfo);
        {
            // The previous frame is recorded before UpdateAnims computes the new closestFrame, so
            // the frame-crossing checks below compare last frame with this frame.
            state.lastAnimFrame = state.closestFrame;
        }
        UpdateAnims(ref streamedData, ref inst, ref state, dynamicLocalMatrices);
        // A recipe only drives the animation while crafting with power satisfaction above 25%.
        bool hasRecipe = inst.targetRecipe != null && inst.isCrafting && inst.powerInfo.powerSatisfaction > .25f;
        // At full progress the machine only counts as crafting if the output has room; otherwise
        // it is shown as paused.
        bool isCrafting = hasRecipe && (inst.progress < .99999f || inst.HasSpaceToCraftOutput());
        streamedData.ToggleOnOff(isCrafting);
        {
            MachineStatus status;
            // With a recipe and no power warning the status is Working or Paused. Otherwise a
            // missing recipe gives NoRecipeSet, and a power warning gives OutOfPower.
            if (inst.targetRecipe != null && !inst.powerInfo.showPowerWarning)
                status = isCrafting ? MachineStatus.Working : MachineStatus.Paused;
            else if (inst.targetRecipe == null)
                status = MachineStatus.NoRecipeSet;
            else if (inst.powerInfo.showPowerWarning)
                status = MachineStatus.OutOfPower;
            else
                status = MachineStatus.Working;

            // The overlay shows the recipe's first output type, or nothing when there is no recipe
            // or it has no outputs.
            ResourceInfo cntType = null;
            if (inst.targetRecipe != null && inst.targetRecipe.outputTypes.Length > 0)
            {
                cntType = inst.targetRecipe.outputTypes[0];
            }
            streamedData.RefreshOverlayMode(status, cntType);
        }


        if (inst.targetRecipe != null)
        {
            // One-shot sounds fire only when the frame crosses a threshold. For example, going
            // from lastAnimFrame 160 to closestFrame 170 triggers ArmRetract once; the next update
            // starts from 170, so it does not repeat.
            if (isCrafting && state.closestFrame >= 1 && state.lastAnimFrame < 1)
            {
                streamedData.SetOneShotAudioOn((int)AssemblerAudioSrcs.ArmExtend);
            }
            if (isCrafting && state.closestFrame >= 166 && state.lastAnimFrame < 166)
            {
                streamedData.SetOneShotAudioOn((int)AssemblerAudioSrcs.ArmRetract);
            }
            // Laser particles run over frames 40 to 164 while crafting, matching the laser audio
            // window in UpdateAudioState.
            bool shouldPlayLaser = isCrafting && state.closestFrame >= 40 && state.closestFrame < 165;
            for (int i = 0; i < indicesForLaser.Length; ++i)
            {
                streamedData.commonData.particles[indicesForLaser[i]].UpdateParticleState(shouldPlayLaser);
            }
            // The quench puff and press sound depend only on crossing frame 225, not on
            // isCrafting.
            if (state.closestFrame >= 225 && state.lastAnimFrame < 225)
            {
                for (int i = 0; i < indicesForPuffOnQuench.Length; ++i)
                {
                    streamedData.commonData.particles[indicesForPuffOnQuench[i]].PlayOneShot();
                }
                streamedData.SetOneShotAudioOn((int)AssemblerAudioSrcs.Press);
            }
        }
        else
        {
            // Without a recipe the pose snaps to time 0, the lasers turn off and the frame
            // counters reset, so a recipe set later starts its animation from the beginning.
            clipData.SetToTime(dynamicLocalMatrices, ref streamedData.animState.lightProxies, 0);
            for (int i = 0; i < indicesForLaser.Length; ++i)
            {
                streamedData.commonData.particles[indicesForLaser[i]].UpdateParticleState(false);
            }
            state.itemCount = 0;
            state.lastAnimFrame = 0;
            state.lastFrameProgress = 0;
        }


        WELVEREL_Utils.UnsafeCopyToBytes(state, ref streamedData.stateInfo);
    }

    /// <summary>
    /// Recomputes the same crafting condition as the visuals and plays laser audio over frames 40
    /// to 164. It uses the closestFrame last written to stateInfo and returns true only if the
    /// laser's play state changed.
    /// </summary>
    private static bool UpdateAudioState(ref AssemblerInstance inst, ref StreamedMachineData<AssemblerInstance, AssemblerDefinition> streamedData)
    {
        WELVEREL_Utils.UnsafeReadFromBytes(out AssemblerVisStateData state, streamedData.stateInfo);
        ref var audioInstances = ref streamedData.audioInstances;
        bool hasRecipe = inst.targetRecipe != null && inst.isCrafting && inst.powerInfo.powerSatisfaction > .25f;
        bool isCrafting = hasRecipe && (inst.progress < .99999f || inst.HasSpaceToCraftOutput());

        bool anyUpdated = false;

        bool shouldPlayLaser = isCrafting && state.closestFrame >= 40 && state.closestFrame < 165;
        if (audioInstances[(int)AssemblerAudioSrcs.Laser].UpdateShouldPlay(shouldPlayLaser))
            anyUpdated = true;

        return anyUpdated;
    }

    public override bool SetCustomAudioUpdateFunction(out UpdateAudioStateFunction<AssemblerInstance, AssemblerDefinition> func)
    {
        // The delegate is cached on first use, and later calls return the same one.
        updateAudioStates ??= UpdateAudioState;
        func = updateAudioStates;
        return true;
    }

    [Serializable]
    class ExtraAssemblerSaveData
    {
        /// <summary>
        /// Legacy field, read only when targetRecipeId is missing (-1).
        /// </summary>
        public int targetResType = -1;

        public int targetRecipeId = -1; // replaces above

        public float progress; // fraction of how far crafting
        public bool isCrafting;
    }
    [Serializable]
    public struct AssemblerVisStateData
    {
        public int closestFrame;
        /// <summary>
        /// Holds the frame from the previous update, so a single event fires when a threshold is
        /// crossed between updates.
        /// </summary>
        public int lastAnimFrame; // used to trigger things between updates
        public int itemCount; // used to sync animation start on craft pull
        public float lastFrameProgress; // same
    }
    /// <summary>
    /// Maps crafting progress onto a clip looped to fit several crafts. For example, with duration
    /// 10 and efficiency 2, craftDur is 5. If the looped cycle lasts 15 seconds, itemsPerCycle is
    /// 3, and progress 0.4 on item 1 gives offsetTime (0.4+1)*5 = 7. When not crafting, craftDur is
    /// 1 and progress is 0.
    /// </summary>
    public static void UpdateAnims(ref StreamedMachineData<AssemblerInstance, AssemblerDefinition> streamedData, ref AssemblerInstance inst,ref AssemblerVisStateData state, Span<Matrix4x4> dynamicLocalMatrices, bool isInit = false)
    {
        var clipData = streamedData.type.rawBuilderPrefab.animData;
        if (inst.targetRecipe != null)
        {
            float craftDur = inst.isCrafting ? inst.targetRecipe.duration / inst._myDef.runtimeSettings.craftingEfficiency : 1f;

            int closestNumLoops = clipData.GetClosestNumLoops(craftDur);
            float timeCycleTime = clipData.GetLoopedDuration(closestNumLoops);
            // At least one item per cycle, so the modulo below never divides by zero.
            int itemsPerCycle = Math.Max(1, (int)Math.Round(timeCycleTime / craftDur));

            float craftProgress = inst.isCrafting ? Mathf.Clamp01(inst.timeCrafting / craftDur) : 0f;

            // Progress lower than last frame means one craft ended and the next began, so the
            // animation moves to the next item slot within the cycle and wraps to 0 after the
            // last.
            if (craftProgress < state.lastFrameProgress && !isInit)
            {
                state.itemCount = (state.itemCount + 1) % itemsPerCycle;
            }

            float offsetTime = (craftProgress + state.itemCount) * (timeCycleTime / itemsPerCycle);

            // During init no matrices are given, so no pose is set and closestFrame keeps its
            // seeded value.
            if(!isInit)
                clipData.SetToTime(dynamicLocalMatrices, ref streamedData.animState.lightProxies, offsetTime, closestNumLoops, out state.closestFrame, out _);
            if (isInit)
            {
                state.lastAnimFrame = state.closestFrame;
            }
            // Stored so the next call can detect progress wrapping back to a lower value.
            state.lastFrameProgress = craftProgress;
        }
    }
    public override void InitStreamingDataFunctions(ref StreamedMachineData<AssemblerInstance, AssemblerDefinition> streamedData, ref AssemblerInstance inst)
    {
        AssemblerVisStateData state = new AssemblerVisStateData()
        {
            closestFrame = 0,
            lastAnimFrame = 0,
            itemCount = 0,
            lastFrameProgress = 0
        };
        // The init pass skips the item-count step and the pose, and aligns lastAnimFrame with
        // closestFrame, so no threshold fires on the first visual update.
        UpdateAnims(ref streamedData, ref inst, ref state, default, true);

        WELVEREL_Utils.UnsafeCopyToBytes(state, ref streamedData.stateInfo);

        // The base call runs after stateInfo has been seeded.
        base.InitStreamingDataFunctions(ref streamedData,ref inst);
    }

    /// <summary>
    /// Snapshots the recipe, crafting time, crafting flag and inventory contents before the base
    /// replacement. They are restored only if a recipe was set, the inventory counts match and the
    /// new machine can craft that recipe; otherwise the replacement keeps its own fresh state.
    /// </summary>
    public override GenericMachineInstanceRef BuildReplace(GenericMachineInstanceRef machineToReplace, BuilderInfo replacementBuilderInfo, uint replacementMachineId, int replacementVariationIndex)
    {
        ref var originalInst = ref machineToReplace.Get<AssemblerInstance>();
        var originalRecipe = originalInst.targetRecipe;
        var origCraftProgress = originalInst.timeCrafting;
        var origWasCrafting = originalInst.isCrafting;

        Inventory[] inventories = new Inventory[originalInst.commonInfo.inventories.Length];
        for (int i = 0; i < inventories.Length; ++i)
        {
            inventories[i].CopyFrom(ref originalInst.commonInfo.inventories[i]);
        }

        // machineToReplace now refers to the replacement, and the new instance is read from it.
        machineToReplace = base.BuildReplace(machineToReplace, replacementBuilderInfo, replacementMachineId, replacementVariationIndex);
        ref var newInst = ref machineToReplace.Get<AssemblerInstance>();
        
        if (originalRecipe != null && inventories.Length == newInst.commonInfo.inventories.Length && newInst.CanCraftRecipe(originalRecipe))
        {
            newInst.SetRecipe(originalRecipe);
            newInst.timeCrafting = origCraftProgress;
            newInst.isCrafting = origWasCrafting;
            for(int i = 0; i < inventories.Length; ++i)
            {
                newInst.commonInfo.inventories[i].CopyFrom(ref inventories[i]);
            }
        }

        return machineToReplace;
    }

    public override void Register(MachineManager machineManager)
    {
        base.Register(machineManager);
        if (rawBuilderPrefab != null)
        {
            var clipData = rawBuilderPrefab.animData;
            // The clip is initialized only when it has fewer keyframe property sets than the
            // prefab has dynamic meshes.
            if (clipData != null && clipData.animationData.keyframeProperties.Length < rawBuilderPrefab.gpuiDynamicMeshes.Length)
            {
                clipData.Init(rawBuilderPrefab.gpuiDynamicMeshes);
            }
        }
    }

    public override void SaveStateData(ref AssemblerInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);

        // Progress is stored as a fraction, and LoadStateData turns it back into crafting seconds.
        ExtraAssemblerSaveData data = new ExtraAssemblerSaveData()
        {
            targetRecipeId = inst.targetRecipe == null ? -1 : inst.targetRecipe.uniqueId,
            progress = inst.progress,
            isCrafting = inst.isCrafting,
        };
        saveData.stateJson = JsonUtility.ToJson(data);
    }
    public override void LoadStateData(ref AssemblerInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, in saveData);
        var data = JsonUtility.FromJson<ExtraAssemblerSaveData>(saveData.stateJson);
        if (data != null)
        {
            // The recipe id takes priority, then the legacy resource type. If both are -1, the
            // recipe is left unchanged.
            if(data.targetRecipeId >= 0)
            {
                inst.SetRecipe(GameDefines.instance.GetSchematicsRecipeDataById(data.targetRecipeId));
            }
            else if(data.targetResType >= 0)
            {
                inst.SetRecipe(GameDefines.instance.GetDefaultAssemblerRecipeForResource(data.targetResType));
            }
            inst.isCrafting = data.isCrafting;
            if (inst.targetRecipe != null)
            {
                // Rebuilt from the saved fraction with the current efficiency: 0.5 of a 10-second
                // recipe at efficiency 2 gives 2.5 seconds.
                inst.timeCrafting = (data.progress * inst.targetRecipe.duration) / runtimeSettings.craftingEfficiency;

                // invalid items may have been stored prior so we need to convert to empty
                ref var inv = ref inst.GetInputInventory();
                ref var invStacks = ref inv.myStacks;
               
                int numIngs = inst.targetRecipe.ingTypes.Length;
                // Input slot i must hold ingredient i, and slots past the ingredient count must be
                // empty. A mismatched stack is logged and removed, then the same count of the
                // expected ingredient is added back when there is one. For example, 5 of a wrong
                // item in slot 0 become 5 of ingredient 0.
                for (int i = 0; i < invStacks.Length; ++i)
                {
                    if (!invStacks[i].isEmpty)
                    {
                        int targetResType = i >= numIngs ? -1 : inst.targetRecipe.ingTypes[i].uniqueId;
                        if (invStacks[i].id != targetResType)
                        {
                            int invCount = invStacks[i].count;
                            Debug.LogError($"Converting from {invStacks[i].info}x{invCount} to {SaveState.GetResInfoFromId(targetResType)}x{invCount} for {inst.commonInfo.CreateGenericRef()}");
                            inv.RemoveResourcesFromSlot(i, invCount);
                            if(targetResType >= 0)
                            {
                                inv.AddResourcesToSlot(inst.targetRecipe.ingTypes[i].uniqueId, i, out _, invCount);
                            }
                        }
                    }
                }
            }
        }
    }
    public struct AssemblerOverrideSettings
    {
        public float craftingEfficiency;
        public int outputEfficiency;
    }
}
