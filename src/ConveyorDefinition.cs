/*
 * Defines how conveyor belts are created, rotated, switched between belt and hub, saved, loaded,
 * replaced and shown as build holograms. ConveyorDefinition wires ConveyorInstance's static
 * resource functions into the machine container and sets up each instance's belt speed, connection
 * references and resource slot array. It flags the shared ConveyorMachineList for a belt-order
 * refresh whenever rotation or variant changes alter the topology. ConveyorHologramData picks a
 * preview mesh by belt shape, lays out the extra pieces of vertical belts and runs the build
 * animation. The animation moves from BuildAnim to PostBuildAnim to Hidden, with BuildLoop
 * returning true once it has finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using FHG_Utils = RFLib.Utilities;

#region Actual Definition and Interface Functions

public class ConveyorDefinition : MachineDefinition<ConveyorInstance, ConveyorDefinition> {
    [Serializable]
    public class ExtraGridBeltSaveData {
        /// <summary>
        /// Written to JSON in SaveStateData and read back both in OnBuild, to size the slot array,
        /// and in LoadStateData.
        /// </summary>
        public ConveyorInstance.BeltShape shape;
        public ResTransportData[] resources;
        public int takeNum, giveNum;
        public bool inputBottom;
        public int verticalHeight;
        public int topYawRot;
    }

    /// <summary>
    /// Blittable record kept in the streamed data's raw stateInfo bytes, so UpdateStreamedVisuals
    /// can spot a shape change between frames.
    /// </summary>
    [Serializable]
    public struct ConveyorVisStateData {
        public ConveyorInstance.BeltShape lastShape;
    }

    public struct ConveyorOverrideSettings {
        public float beltSpeed;
    }

    /// <summary>
    /// Slot count for every non-vertical belt; vertical belts size their slot array from their
    /// height instead.
    /// </summary>
    private const int DEFAULT_MAX_BELT_RESOURCE_CAPACITY = 6;

    public float beltThroughputPerMinute = 240f;

    [NonSerialized]
    public ConveyorOverrideSettings runtimeSettings;

    public override MachineTypeEnum GetInstanceType() => MachineTypeEnum.Conveyor;

    protected override FunctionContainerForMachineInstance<ConveyorInstance> CreateResourceContainerImplementation()
    {
        // The three -1 arguments are passed to the default container; the conveyor-specific
        // delegates assigned below then replace its add, take, peek, take-all and deconstruct
        // handlers.
        FunctionContainerForMachineInstance<ConveyorInstance> newContainer = CreateDefaultResourceContainerImplementation(-1, -1, -1);
        newContainer.addResources =
            new FunctionContainerForMachineInstance<ConveyorInstance>.AddResourcesDel(ConveyorInstance.AddResources);
        newContainer.takeAvailableRes =
            new FunctionContainerForMachineInstance<ConveyorInstance>.TakeAvailableResDel(ConveyorInstance
                .TakeAvailableRes);
        newContainer.peekResourcesToTake =
            new FunctionContainerForMachineInstance<ConveyorInstance>.PeekResourcesToTakeDel(ConveyorInstance
                .PeekResourcesToTake);
        newContainer.takeAll =
            new FunctionContainerForMachineInstance<ConveyorInstance>.TakeAllDel(ConveyorInstance.TakeAll);
        newContainer.getAllResourcesOnDeconstruct =
            new FunctionContainerForMachineInstance<ConveyorInstance>.GetAllResourcesOnDeconstructDel(ConveyorInstance
                .GetAllResourcesOnDeconstruct);
        
        return newContainer;
    }

    /// <summary>
    /// Creates the hologram and its unbuilt streamed instance as a pair that point at each other,
    /// with no preview mesh yet; GetNewHologramPreview creates the mesh later.
    /// </summary>
    public override StreamedHologramData GenerateUnbuiltHologramData()
    {
        ConveyorHologramData hologramData = new ConveyorHologramData(this);
        DefaultStreamedMachineInstance<ConveyorInstance, ConveyorDefinition> streamedInstance =
            DefaultStreamedMachineInstance<ConveyorInstance, ConveyorDefinition>.GenerateUnbuilt(this, hologramData);
        hologramData.streamedInstanceRef = streamedInstance;
        hologramData.hasHologramPreview = false;
        return hologramData;
    }

    public override void RotateBy(ref ConveyorInstance inst, int amount)
    {
        // A ramp only flips: the amount is forced to 180 whatever was requested, and the shape
        // swaps between Up and Down so the slope still runs the right way after turning.
        if(inst.isRamp) {
            amount = 180;
            inst.beltShape = inst.beltShape == ConveyorInstance.BeltShape.Up ? ConveyorInstance.BeltShape.Down : ConveyorInstance.BeltShape.Up;
        }

        base.RotateBy(ref inst, amount);
        
        // Rotation changes which neighbours feed which belt, so the conveyor list must recompute
        // its belt processing order.
        ConveyorMachineList thisList = MachineManager.instance.GetMachineList<ConveyorInstance, ConveyorDefinition>(MachineTypeEnum.Conveyor) as ConveyorMachineList;
        if (thisList is not null) {
            thisList.needRefreshBeltOrder = true;
        }
        // Orientation is refreshed before the shape, matching the order used in OnBuild,
        // BuildReplace and LoadStateData.
        inst.RefreshOrientation();
        inst.RefreshShape(true);
    }

    /// <summary>
    /// Ramps and vertical belts can never change variant and hubs always can; a plain belt can
    /// become a hub only when no neighbour is already a hub.
    /// </summary>
    public override bool CanChangeVariant(ref ConveyorInstance inst) => inst.isRamp ? false : inst.isVerticalBelt ? false : inst.isHub ? true : !inst.HasAHubNeighbor();
    
    public override void ChangeVariant(ref ConveyorInstance inst, int variationIndex)
    {
        base.ChangeVariant(ref inst, variationIndex);
        // Toggles between the two variants: a non-hub becomes a Hub shape and a hub goes back to
        // Straight.
        if(!inst.isHub) {
            inst.beltShape = ConveyorInstance.BeltShape.Hub;
        }else {
            inst.beltShape = ConveyorInstance.BeltShape.Straight;
        }
        inst.RefreshShape(true);
        ConveyorMachineList thisList = MachineManager.instance.GetMachineList<ConveyorInstance, ConveyorDefinition>(MachineTypeEnum.Conveyor) as ConveyorMachineList;
        if (thisList is not null) {
            thisList.needRefreshBeltOrder = true;
        }
    }
    

    public override void InitOverrideSettings()
    {
        base.InitOverrideSettings();
        // Converts throughput per minute into the speed value stored on each instance, e.g. the
        // default 240 gives 240 * 0.42 / 60 = 1.68.
        runtimeSettings.beltSpeed = (beltThroughputPerMinute * 0.42f) / 60f;
        // Game-mode overrides are looked up by this definition's uniqueId; when there is none, the
        // speed from beltThroughputPerMinute and the base power settings stay in place.
        if (GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var settingsToOverrideDic)) {
            if (settingsToOverrideDic.TryGetValue(EGameModeFieldName.Conveyor_BeltSpeed, out EGameModeSettingType gameModeSettingType)) {
                runtimeSettings.beltSpeed = (GameState.instance.gameModeSettings.GetIntValue(gameModeSettingType) * 0.42f) / 60f; //the setting is actually the number of segments per minute, so we need to convert it.
            }
            if (settingsToOverrideDic.TryGetValue(EGameModeFieldName.Conveyor_PowerConsumption, out gameModeSettingType)) {
                runtimePowerSettings.kWPowerConsumption = GameState.instance.gameModeSettings.GetIntValue(gameModeSettingType);
                // A power override of zero or less marks the conveyor as unpowered.
                runtimePowerSettings.isPowered = runtimePowerSettings.kWPowerConsumption > 0;
            }
        }
    }

    public override void InitInstance(ref ConveyorInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        
        // Instances copy the speed at creation, so InitOverrideSettings must run before instances
        // are set up for them to receive overridden values.
        newInstance.beltSpeed = runtimeSettings.beltSpeed;
        newInstance.myLength = 1.0f;
        newInstance.beltShape = ConveyorInstance.BeltShape.Straight;

        newInstance.curResCount = 0;
        // A new belt starts with no input or output; the canUse flags are cleared along with the
        // references.
        newInstance.mainInputRef = ConveyorConnection.INVALID_REFERENCE;
        newInstance.canUseInputRef = false;
        newInstance.mainOutputRef = ConveyorConnection.INVALID_REFERENCE;
        newInstance.canUseOutputRef = false;

        // One connection and one state per side, four in all, used when the belt is a hub.
        newInstance.hubConns = new ConveyorConnection[4];
        newInstance.hubStates = new ConveyorInstance.HubConnType[4];
    }

    public override void OnStreamIn(ref StreamedMachineData<ConveyorInstance, ConveyorDefinition> streamedData, ref ConveyorInstance inst)
    {
        base.OnStreamIn(ref streamedData, ref inst);
        // The shader property vector carries the definition's belt speed in its x component; the
        // other three are zero.
        streamedData.commonData.materialPropState = new Vector4(runtimeSettings.beltSpeed, 0.0f, 0.0f, 0.0f);
    }

    public override void OnBuild(MachineInstanceRef<ConveyorInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        ref ConveyorInstance inst = ref instRef.Get();
        // Vertical belts get ceil(height / 0.42) slots, e.g. height 5 gives ceil(11.9) = 12; every
        // other shape gets 6.
        int initialVerticalHeightSize = inst.isVerticalBelt ? FHG_Utils.CeilToInt(inst.verticalHeight / 0.42f) : DEFAULT_MAX_BELT_RESOURCE_CAPACITY;
        SaveState.BuildableSaveData work_saveData = saveData;
        // When building from a save, the saved grid size is applied and a saved Vertical shape
        // overrides the slot count, because the instance may not yet carry its saved height.
        if (work_saveData.IsValid()) {
            inst.gridInfo.dims = (Vector3Int)saveData.gridDim;

            ExtraGridBeltSaveData beltSaveData = JsonUtility.FromJson<ExtraGridBeltSaveData>(saveData.stateJson);
            if (beltSaveData.shape == ConveyorInstance.BeltShape.Vertical) {
                initialVerticalHeightSize = FHG_Utils.CeilToInt(beltSaveData.verticalHeight / 0.42f);
            }
        }
        // The array must exist before base.OnBuild runs, since LoadStateData writes resources into
        // it rather than allocating one.
        inst.curResPositions = new ResTransportData[initialVerticalHeightSize];
        inst.RefreshOrientation();
        base.OnBuild(instRef, saveData);
        inst.RefreshShape(true);
    }

    public override void OnDeconstruct(ref ConveyorInstance erasedInstance)
    {
        // Before removal, a depot connector linked to this belt is handed an invalid reference so
        // it stops pointing at a deleted belt; the output side is passed as an intake port and the
        // input side as an outgoing one.
        if (erasedInstance.mainOutputRef.IsPort() && erasedInstance.mainOutputRef.machineRef.Verify()) {
            erasedInstance.mainOutputRef.PropagateConnectionState(true, MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE);
        }

        if (erasedInstance.mainInputRef.IsPort() && erasedInstance.mainInputRef.machineRef.Verify()) {
            erasedInstance.mainInputRef.PropagateConnectionState(false, MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE);
        }
        base.OnDeconstruct(ref erasedInstance);
    }

    public override GenericMachineInstanceRef BuildReplace(
        GenericMachineInstanceRef machineToReplace, BuilderInfo replacementBuilderInfo,
        uint replacementMachineId, int replacementVariationIndex)
    {
        // The old instance and grid info are copied out before Deconstruct, because they can't be
        // read from the reference afterwards.
        ConveyorInstance ogInst = machineToReplace.Get<ConveyorInstance>();
        GridInfo ogGridInfo = machineToReplace.GetGridInfo();
        machineToReplace.Deconstruct(false);

        // The new belt is built with the old shape, chain index, direction, height, top yaw and
        // input side, at the old position and rotation.
        var customInitFunction = ConveyorBuilder.CreateInitFunction(ogInst.beltShape, 0, ogInst.beltIndex, 0, ogInst.buildBackwards, ogInst.verticalHeight, ogInst.topYawRot, ogInst.inputBottom);
        GenericMachineInstanceRef newInstRef = MachineInstanceDefaultBuilder.BuildHelper(
            replacementBuilderInfo as ConveyorDefinition,
            ogGridInfo.yawRot,
            ogGridInfo.minPos,
            replacementMachineId,
            customInitFunction,
            true,
            true,
            replacementVariationIndex).AsGeneric();
        if (newInstRef.IsValid()) {
            newInstRef.GetCommonInfo().buildTick = int.MaxValue; //this starts us off at the finish
            ref ConveyorInstance newInst = ref newInstRef.Get<ConveyorInstance>();
            // Carries the old resources across; the slot array is assigned by reference, so the
            // new instance uses the same array object.
            newInst.curResCount = ogInst.curResCount;
            newInst.curResPositions = ogInst.curResPositions;
            newInst.changedShape = ogInst.changedShape;
            newInst.isRamp = ogInst.isRamp;
            newInst.beltShape = ogInst.beltShape;

            newInst.RefreshOrientation();
            newInst.RefreshShape(true);
        }
        return newInstRef;
    }

    public override MachineInstanceList<ConveyorInstance, ConveyorDefinition> GenerateMachineList()
    {
        ConveyorMachineList myMachineList = new ConveyorMachineList();
        myMachineList.Init(this);
        return myMachineList;
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        // Conveyors use their own state update instead of the one the base class sets up.
        updateStates = UpdateStreamedVisuals;
    }

    /// <summary>
    /// Runs for each streamed conveyor; it works only when the instance's shape differs from the
    /// last shape stored in stateInfo.
    /// </summary>
    public static void UpdateStreamedVisuals(ref ConveyorInstance inst,
            Span<Matrix4x4> dynamicLocalMatrices,
            ref StreamedMachineData<ConveyorInstance, ConveyorDefinition> streamedData, float dt)
    {
        ConveyorDefinition typeDef = streamedData.type;
        streamedData.RefreshAudioState();
        
        ConveyorVisStateData currentSavedState;
        FHG_Utils.UnsafeReadFromBytes(out currentSavedState, in streamedData.stateInfo);
        //we check where our shape has diverged from what we think the lastShape is, we have to reach out to the machine list to tell the others that this spot has changed
        if (inst.beltShape != currentSavedState.lastShape) {
            // The new shape is stored first, so the collision rebuild and preview swap below
            // happen once per change rather than on every frame.
            currentSavedState.lastShape = inst.beltShape;
            FHG_Utils.UnsafeCopyToBytes(currentSavedState, ref streamedData.stateInfo);
            
            //this changes the collision, so we need to tell the navigation tool that
            typeDef.GetMachineList().MarkCollisionForRebuild(streamedData.myInstRef.index);
            if (streamedData.hologramData.hasHologramPreview) {
                streamedData.hologramData.GetNewHologramPreview();
            }
        }
    }

    public override void InitStreamingDataFunctions(ref StreamedMachineData<ConveyorInstance, ConveyorDefinition> streamedData, ref ConveyorInstance inst)
    {
        // Seeds the stored shape with the current one, so the first visual update doesn't report a
        // change that never happened.
        ConveyorVisStateData visStateData = new ConveyorVisStateData{lastShape = inst.beltShape};
        FHG_Utils.UnsafeCopyToBytes(visStateData, ref streamedData.stateInfo);
        base.InitStreamingDataFunctions(ref streamedData, ref inst);
    }

    /// <summary>
    /// Copies only the first curResCount slots; unused slots past the count are left out.
    /// </summary>
    public List<ResTransportData> GetResourceStateList(in ConveyorInstance inst)
    {
        List<ResTransportData> outList = new List<ResTransportData>();
        for (int i = 0; i < inst.curResCount; ++i) {
            outList.Add(inst.curResPositions[i]);
        }
        return outList;
    }

    /// <summary>
    /// Only occupied slots are saved, so a belt holding 2 resources writes a two-element array
    /// whatever the slot array's length.
    /// </summary>
    public override void SaveStateData(ref ConveyorInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        ExtraGridBeltSaveData exGridSaveData = new ExtraGridBeltSaveData
        {
            giveNum = inst.nextGiveIndex,
            takeNum = inst.nextTakeIndex,
            shape = inst.beltShape,
            inputBottom = inst.inputBottom,
            verticalHeight = inst.verticalHeight,
            topYawRot = inst.topYawRot,
            resources = new ResTransportData[inst.curResCount],
        };
        for (int i = 0; i < inst.curResCount; ++i) {
            exGridSaveData.resources[i] = inst.curResPositions[i];
        }

        saveData.stateJson = JsonUtility.ToJson(exGridSaveData);
    }

    public override void LoadStateData(ref ConveyorInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, saveData);
        ExtraGridBeltSaveData exGridSaveData = JsonUtility.FromJson<ExtraGridBeltSaveData>(saveData.stateJson);
        // Nothing is restored if the JSON gives no object.
        if (exGridSaveData != null) {
            inst.nextGiveIndex = exGridSaveData.giveNum;
            inst.nextTakeIndex = exGridSaveData.takeNum;
            // A missing resources array counts as an empty belt.
            inst.curResCount = exGridSaveData.resources == null ? 0 : exGridSaveData.resources.Length;
            inst.beltShape = exGridSaveData.shape;
            // isRamp is not saved; it is rebuilt from the shape, with Up and Down being the ramp
            // shapes.
            inst.isRamp = inst.beltShape == ConveyorInstance.BeltShape.Down || inst.beltShape == ConveyorInstance.BeltShape.Up;
            if (inst.isVerticalBelt) {
                inst.inputBottom = exGridSaveData.inputBottom;
                inst.verticalHeight = exGridSaveData.verticalHeight;
                inst.topYawRot = exGridSaveData.topYawRot;
            }
            
            // Resources are written into the slot array OnBuild already allocated, so that array
            // must be at least as long as the saved list.
            for (int i = 0; i < inst.curResCount; ++i) {
                inst.curResPositions[i] = exGridSaveData.resources[i];
            }
            inst.RefreshOrientation();
            inst.RefreshShape(true);
        }
    }
}

#endregion

#region Hologram Data

/// <summary>
/// Each hologram keeps the shape its current preview was made for and the chain values (belt count,
/// index, height, top yaw) that Build copies from the instance for the animation and vertical
/// layout.
/// </summary>
public class ConveyorHologramData : StreamedHologramData {
    public ConveyorDefinition conveyorDef;
    public ConveyorVisuals conveyorPrefab;

    public ConveyorInstance.BeltShape curShape;
    public int numBelts;
    public int beltIndex;
    public int beltIndexWithHeights;
    public bool buildBackwards;
    public int topYawRot;
    public int verticalHeight;
    /// <summary>
    /// For vertical belts the build effect takes the belt height as the chain segment length.
    /// </summary>
    public int SubchainLength => verticalHeight;
    public bool inputBottom;
    public bool showTopCap;

    public ConveyorHologramData(ConveyorDefinition type) : base(type)
    {
        this.conveyorDef = type;
        this.conveyorPrefab = type.builderPrefab as ConveyorVisuals;
        // NumTypes works as "no shape yet": it forces the first preview request to pick a real
        // shape and cannot be used as a visuals index.
        this.curShape = ConveyorInstance.BeltShape.NumTypes;
        showTopCap = true;
    }

    public ConveyorHologramData(ConveyorDefinition type,
        IStreamedMachineInstance streamedInstanceRef, in GenericMachineInstanceRef instRef) : base(type, streamedInstanceRef, instRef)
    {
        this.conveyorDef = type;
        this.conveyorPrefab = type.builderPrefab as ConveyorVisuals;
        this.curShape = ConveyorInstance.BeltShape.NumTypes;
        showTopCap = true;
    }

    /// <summary>
    /// Swaps the preview mesh only when there is none yet or the shape has changed, and only for
    /// real shapes below NumTypes.
    /// </summary>
    public override void GetNewHologramPreview()
    {
        if (conveyorDef == null) {
            Debug.LogError("Null type found!");
            return;
        }

        ConveyorInstance.BeltShape newShape = curShape;
        if (hasMachineInstance) {
            newShape = instanceRef.Get<ConveyorInstance>().beltShape;
        }
        if ((!hasHologramPreview) || (newShape != curShape)) {
            if (newShape < ConveyorInstance.BeltShape.NumTypes) {
                //if we already had a preview, then dispose of our old one, we'll make a new one in our list
                if (hasHologramPreview) {
                    // Must run before curShape is updated, since it unregisters the preview from
                    // the visuals entry for the old shape.
                    AbandonHologramPreview(false);
                }
                
                this.curShape = newShape;
                HologramPreviewData hologramPreviewData = conveyorPrefab.visuals[(int)newShape].hologramData;
                this.buildEffectData = conveyorPrefab.visuals[(int)newShape].buildEffectData;

                hologramPreviewData.RegisterObject(this);
                hasHologramPreview = true;

                MarkHologramStateChanged();
                SyncHologramTransform(false, true);

                // If the preview is replaced mid-animation, the build effect is recreated so the
                // animation continues on the new mesh.
                if (animState == BuildState.BuildAnim) {
                    SetupBuildEffect(false, numBelts, beltIndexWithHeights, SubchainLength, buildBackwards, instanceRef.Cast<ConveyorInstance>());
                }
            }
        }
    }

    public override void SyncHologramTransform(bool smoothTransition = false, bool updateTransform = true)
    {
        base.SyncHologramTransform(smoothTransition, updateTransform);
        if (curShape == ConveyorInstance.BeltShape.Vertical && hasHologramPreview) {
            // A height of zero means Build has not copied values from the instance yet, so the
            // live instance supplies them.
            if (hasMachineInstance && verticalHeight == 0) {
                ConveyorInstance currentMachineInst = instanceRef.Cast<ConveyorInstance>().Get();
                this.topYawRot = currentMachineInst.topYawRot;
                this.verticalHeight = currentMachineInst.verticalHeight;
            }
            Quaternion topRotation = Quaternion.AngleAxis(topYawRot, Vector3.up);
            // The top cap sits height - 1 units above the base and turns by topYawRot; e.g. height
            // 5 puts the top at +4 with 5 - 2 = 3 middle segments between.
            Matrix4x4 topMatrix = Matrix4x4.Translate(currentHologramPosition + Vector3.up * (verticalHeight - 1)) * Matrix4x4.Rotate(topRotation);
            conveyorPrefab.visuals[(int)curShape].hologramData.SetVerticalBeltBottomTransform(this, currentHologramTRSMatrix, inputBottom);
            conveyorPrefab.visuals[(int)curShape].hologramData.SetVerticalBeltTopTransform(this, topMatrix, inputBottom, showTopCap);
            conveyorPrefab.visuals[(int)curShape].hologramData.SetVerticalBeltMiddleSegments(this, verticalHeight - 2, currentHologramTRSMatrix, inputBottom);
        }
    }

    public override void AbandonHologramPreview(bool immediatelyRecycle = false)
    {
        // The build effect is recycled even when there is no preview.
        RecycleBuildEffect();
        if (hasHologramPreview) {
            conveyorPrefab.visuals[(int)curShape].hologramData.UnregisterObject(this);
            hasHologramPreview = false;
            if (hasMachineInstance) {
                // With the preview gone, the built machine's normal meshes are shown again.
                streamedInstanceRef.GetCommonData().showGPUIMeshes = true;
                MarkHologramStateChanged();
            }
        }
    }

    public void SetupBuildEffect(bool isErasing, int numBelts, int beltIndex, int subchainLength, bool buildBackwards, MachineInstanceRef<ConveyorInstance> myInstRef)
    {
        GetNewBuildEffect();
        if (hasBuildEffect) {
            currentBuildEffect.SetupEffect(isErasing, type, buildEffectData);
            // Only belt-specific effects receive chain placement data; other effect types get just
            // the generic setup.
            if(currentBuildEffect is PoolableBeltBuildEffect beltBuildEffect) {
                beltBuildEffect.AdditionalBeltEffectSetup(numBelts, beltIndex, subchainLength, buildBackwards, myInstRef);
            }
        }
    }

    public override void Build()
    {
        ref var commonData = ref streamedInstanceRef.GetCommonData();

        commonData.machineStatus = (int)MachineStatus.None;
        commonData.isOnState = MachineIsOnState.None;

        // While a save loads or the flow is transitioning, the animation is skipped and the belt
        // goes straight to the post-build phase.
        bool goingStraightToFinish = SaveState.isLoading || FlowManager.isTransitioning;

        ref ConveyorInstance inst = ref instanceRef.Get<ConveyorInstance>();
        numBelts = inst.numBelts;
        beltIndex = inst.beltIndex;
        beltIndexWithHeights = inst.beltIndexWithHeights;
        inputBottom = inst.inputBottom;
        topYawRot = inst.topYawRot;
        verticalHeight = inst.verticalHeight;
        buildBackwards = inst.buildBackwards;

        int startTick = inst.commonInfo.buildTick;
        // Longer chains add a logarithmic amount of time: a single belt gives log(1) = 0, so
        // buildTime equals buildDuration, and the belt count used is capped at 101.
        float buildTime = type.buildDuration + Mathf.Log(1.0f + type.buildDuration * Mathf.Clamp(numBelts - 1, 0, 100), type.buildDurationLog);
        // Dividing by 0.015625 multiplies by 64, so a buildTime of 2 places completion 128 ticks
        // after the start tick.
        buildCompleteTick = startTick + FHG_Utils.RoundToInt(buildTime / 0.015625f);
        
        animState = goingStraightToFinish ? BuildState.Hidden : BuildState.BuildAnim;
        if (!goingStraightToFinish) {
            SetMaterial(MaterialType.BuildEffect, false, false);
            SyncHologramTransform(false, true);
            if(hasHologramPreview)
                SetupBuildEffect(false, numBelts, beltIndexWithHeights, SubchainLength, buildBackwards,
                    instanceRef.Cast<ConveyorInstance>());
        }
        else {
            animState = BuildState.PostBuildAnim;
            SetMaterial(MaterialType.None, true, true);
        }
    }

    public override bool BuildLoop(int startTick, int curTick)
    {
        // Returns true, meaning nothing is left to animate, when the hologram is in neither build
        // phase.
        if (animState is not (BuildState.BuildAnim or BuildState.PostBuildAnim)) {
            return true;
        }

        bool doneWithPreview = curTick >= buildCompleteTick;

        // On completion, the effect is removed and meshes are shown, then control falls through to
        // the post-build check below in the same call.
        if(animState == BuildState.BuildAnim) {
            if (doneWithPreview) {
                SetMaterial(MaterialType.None);
                RecycleBuildEffect();
                streamedInstanceRef.GetCommonData().showGPUIMeshes = true;
                MarkHologramStateChanged(); //we dont' actually want to recycle;  we really just want the streamed data to destruct itself
                animState = BuildState.PostBuildAnim;
                if (eventInstance.isValid()) {
                    eventInstance.setParameterByName(AUDIO_BUILD_PROGRESS_PARAM, 1.0f, false);
                    eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    eventInstance.release();
                }
            }
            else {
                if (hasHologramPreview && hasBuildEffect) {
                    // Fraction of the build done; it can fall outside 0..1, so the audio parameter
                    // is clamped while the effect gets the raw value.
                    float smoothStep = (float)(curTick - startTick) / (buildCompleteTick - startTick);
                    buildEffectData.UpdateBuildEffect(currentBuildEffect, type, smoothStep);
                    //we will try to make a new sound if we don't have one
                    if(eventInstance.isValid() == false) {
                        PlayBuildSound();
                    }
                    if (eventInstance.isValid()) {
                        eventInstance.setParameterByName(AUDIO_BUILD_PROGRESS_PARAM, Mathf.Clamp01(smoothStep));
                    }
                }
            }
        }
        if (animState == BuildState.PostBuildAnim) {
            // The post-build phase lasts 128 ticks past completion before the hologram is hidden
            // and the loop reports it has finished.
            if (curTick - buildCompleteTick >= 128) {
                SetMaterial(MaterialType.None);
                animState = BuildState.Hidden;
                return true;
            }
        }

        return false;
    }

    public override void SetHologramVariation(int variationIndex)
    {
    }
}

#endregion
