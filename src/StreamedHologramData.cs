/*
 * Drives the hologram preview and the build and deconstruct animations for one machine. That
 * machine is either a placement preview of a BuilderInfo type or an existing streamed instance.
 * The preview is registered with the type's hologramData, which reads material, matrix and
 * build-effect data back through the getter methods, and MarkHologramStateChanged tells the
 * machine list when that state changes. Build sets a completion tick, and BuildLoop is then polled
 * with tick values, moving from BuildAnim to PostBuildAnim to Hidden. Deconstruct starts a
 * time-based effect that DeconstructLoop runs until it returns true.
 */
using System.Collections.Generic;
using UnityEngine;

public class StreamedHologramData : IHologramRenderable
{
    /// <summary>
    /// Returned by GetBuildEffectPropBlockData whenever no build effect is active.
    /// </summary>
    private static PoolableBuildEffect.BuildEffectPropBlockData emptyPropBlockData = new PoolableBuildEffect.BuildEffectPropBlockData { };

    /// <summary>
    /// Shared by all instances. Ids are added by SkipScreenshakeForMachineInstance and checked in
    /// Build. They are removed only by ClearScreenshakeSkipData, not each time they are used.
    /// </summary>
    private static HashSet<uint> _skipScreenshakeForMachines = new HashSet<uint>();

    public enum MaterialType
    {
        None,
        Default,
        Invalid,
        Deconstruct,
        OutOfInventory,
        BuildEffect
    }

    public enum BuildState
    {
        Hidden,
        BuildAnim,
        PostBuildAnim,
        EraseHighlight,
        DeconstructLoop
    }

    public BuilderInfo type;
    /// <summary>
    /// Stays INVALID_REFERENCE for pure previews, so the Verify check in MarkHologramStateChanged
    /// fails and nothing is sent to the machine list.
    /// </summary>
    public GenericMachineInstanceRef instanceRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    public PooledBuildEffectData buildEffectData;
    public bool hasMachineInstance;
    public IStreamedMachineInstance streamedInstanceRef;

    public bool hasHologramPreview;
    public MaterialType currentMaterialType;

    public bool isValidBuild = true;

    public Vector3 currentHologramPosition = Vector3.zero;
    public Quaternion currentHologramRotation = Quaternion.identity;
    public Matrix4x4 currentHologramTRSMatrix = Matrix4x4.identity;

    /// <summary>
    /// Target transform; SyncHologramTransform moves the current values toward it.
    /// </summary>
    protected Vector3 lastPosition = Vector3.zero;
    protected Quaternion lastRotation = Quaternion.identity;

    public BuildState animState;
    /// <summary>
    /// Tick at which BuildAnim turns into PostBuildAnim; set by Build.
    /// </summary>
    public int buildCompleteTick;

    public bool useDeconstructLoop;
    public float deconstructStartTime;

    public bool hasBuildEffect;
    public PoolableBuildEffect currentBuildEffect;

    public FMOD.Studio.EventInstance eventInstance;

    public const string AUDIO_BUILD_PROGRESS_PARAM = "Build Progress";

    /// <summary>
    /// -1 means no variation. A stored value is applied again whenever a new preview is registered.
    /// </summary>
    public int variationNum = -1;

    public StreamedHologramData(BuilderInfo type)
    {
        this.type = type;
        this.buildEffectData = type.buildEffectData;
        this.hasMachineInstance = false;
    }

    //Constructor for existing machine instances
    public StreamedHologramData(BuilderInfo type, IStreamedMachineInstance streamedInstanceRef, in GenericMachineInstanceRef instRef) {
        this.type = type;
        this.buildEffectData = type.buildEffectData;
        this.streamedInstanceRef = streamedInstanceRef;
        this.instanceRef = instRef;
        this.hasMachineInstance = true;
        Quaternion rotation;
        Matrix4x4 rootMatrix;
        Vector3 position;
        // Explosives take their rotation from the yaw times their visual orientation, and their
        // position from the visual offset through the root matrix. Other machines sit at their
        // grid's bottom centre with the yaw rotation. Both snap into place without smoothing.
        if (instRef._typeIndex == MachineTypeEnum.Explosive) {
            ref ExplosiveInstance explosiveInstance = ref instRef.Get<ExplosiveInstance>();
            rotation = GridInfo.GetRotation(explosiveInstance.gridInfo.yawRot) * Quaternion.Euler(explosiveInstance.visualOrientation);
            rootMatrix = explosiveInstance.gridInfo.ComputeRootMatrix();
            position = rootMatrix.MultiplyPoint(explosiveInstance.visualPositionOffset);
            this.SetTransform(in position, in rotation, smoothHologramFollow: false);
            return;
        }
        ref GridInfo myGridInfo = ref instRef.GetGridInfo();
        this.SetTransform(myGridInfo.BottomCenter, rotation: GridInfo.GetRotation(myGridInfo.yawRot), smoothHologramFollow: false);
    }

    public virtual void GetHologramMaterial(out MaterialType material) {
        material = this.currentMaterialType;
    }

    public virtual void GetHologramTRSMatrix(out Matrix4x4 matrix) {
        matrix = this.currentHologramTRSMatrix;
    }

    /// <summary>
    /// Registers at most once, with hasHologramPreview guarding against a second registration. The
    /// transform is synced right after, so the new preview starts at the current target, and a
    /// stored variation is pushed to the new registration.
    /// </summary>
    public virtual void GetNewHologramPreview() {
        if (this.type == null) 
        {
            Debug.LogError("Null type found!");
            return;
        }
        if (this.type.hologramData == null) {
            Debug.LogError("Null hologram data found!");
            return;
        }
        if (!this.hasHologramPreview) {
            
            this.type.hologramData.RegisterObject(this);
            this.hasHologramPreview = true;
            this.MarkHologramStateChanged();
            
            this.SyncHologramTransform(false, true);

            if (this.variationNum >= 0) {
                this.type.hologramData.SetVariation(this, this.variationNum);
            }
        }
    }

    public void SetHologramPreview(MaterialType newMat) {
        // None removes the preview. Any other type is stored before registering, so the new
        // preview reads it.
        if (newMat == MaterialType.None) {
            this.AbandonHologramPreview(false);
            return;
        }

        this.currentMaterialType = newMat;
        if (!this.hasHologramPreview) {
            this.GetNewHologramPreview();
        }
    }

    public virtual void AbandonHologramPreview(bool immediatelyRecycle = false) {
        // The effect is recycled and the sound destroyed even when no preview is registered.
        this.RecycleBuildEffect();

        if (this.hasHologramPreview) {
            this.type.hologramData.UnregisterObject(this);            
            this.hasHologramPreview = false;

            // Only a real instance gets its GPUI meshes back, so the built mesh reappears when the
            // hologram goes away.
            if (this.hasMachineInstance) 
            {
                this.streamedInstanceRef.GetCommonData().showGPUIMeshes = true;
                this.MarkHologramStateChanged();
            }
        }
        FMODAudioSource.DestroyInstance(ref this.eventInstance, FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public virtual void SetMaterial(StreamedHologramData.MaterialType newType, bool forceNoSkips = false, bool forceKeepHologram = false, bool cancelBuildLoop = true) {
        // Needs streamedInstanceRef, so only holograms backed by an instance may call this; after
        // Deconstruct it is null.
        ref StreamedMachineCommonData commonData = ref this.streamedInstanceRef.GetCommonData();
        // Once a machine is marked for destruction, material changes are ignored.
        if (commonData.markedForDestruction) {
            return;
        }
        if (newType == StreamedHologramData.MaterialType.None) {
            // Both branches drop an existing preview. With forceKeepHologram and no preview, the
            // build effect and sound are left untouched instead of being cleaned up by
            // AbandonHologramPreview.
            if (!forceKeepHologram) {
                this.AbandonHologramPreview(false);
            }
            else if(hasHologramPreview) {
                this.SetHologramPreview(StreamedHologramData.MaterialType.None);
            }
            commonData.showGPUIMeshes = true;
            this.MarkHologramStateChanged();
            // Either way, meshVisible ends up true.
            if (forceNoSkips || !commonData.meshVisible) {
                commonData.meshVisible = true;
                return;
            }
            return;
        }
        else 
        {
            // Build and BuildLoop pass false here, so their own material changes do not clear the
            // building flag.
            if (cancelBuildLoop) {
                if (commonData.isBuilding) {
                    commonData.isBuilding = false;
                }
            }
            this.SetHologramPreview(newType);
            // The real mesh is hidden while a hologram material is shown.
            commonData.meshVisible = false;
            commonData.showGPUIMeshes = false;
            this.MarkHologramStateChanged();
        }
    }

    public virtual void ShowUnbuilt(bool overrideIsValid = false, bool overrideIsValidValue = false) {
        bool isInInventory;
        if (overrideIsValid) 
        {
            isInInventory = overrideIsValidValue;
        }
        else 
        {
            // Needs the full currentNumUnits of the active builder; infinite crafting counts as
            // having it.
            isInInventory = this.isValidBuild && (Player.instance.cheats.infiniteCrafting || Player.instance.inventory.HasResources(this.type, Player.instance.builder.CurrentBuilder.currentNumUnits));
        }
        bool isOnePieceInInventory = Player.instance.cheats.infiniteCrafting || Player.instance.inventory.HasResources(this.type, 1);
        // Having no single unit gives OutOfInventory. Having a unit but too few for the batch, or
        // an invalid build, gives Invalid, and anything else gives Default. Example: a batch of 5
        // with 3 in inventory gives Invalid. The override replaces only the batch check.
        ShowUnbuiltWithMode(isOnePieceInInventory ? (isInInventory ? MaterialType.Default : MaterialType.Invalid) : MaterialType.OutOfInventory);
    }

    public virtual void ShowUnbuiltWithMode(MaterialType materialType) {
        this.SetMaterial(materialType, false, false, true);
    }

    public virtual void SetHologramVisibility(bool isVisible) {
        // Hiding unregisters the preview entirely. Showing registers a new one with the stored
        // material and variation.
        if (this.hasHologramPreview && !isVisible) 
        {
            this.AbandonHologramPreview(true);
            return;
        }
        if (!this.hasHologramPreview & isVisible) {
            this.GetNewHologramPreview();
        }
    }

    public void MarkHologramStateChanged() {
        // Nothing is reported during flow transitions.
        if (FlowManager.isTransitioning) {
            return;
        }
        if (this.instanceRef.Verify()) {
            this.type.GetMachineList().MarkHologramChange(in this.instanceRef);
            return;
        }
        // A missing reference is logged only when an instance was expected; pure previews stay
        // silent.
        if (this.hasMachineInstance) {
            Debug.LogError(string.Format("No valid instance for {0}", this.instanceRef));
        }
    }

    public virtual void SetHologramVariation(int variationIndex) {
        // A negative index falls back to 0 for types with variations and is ignored for others.
        if (variationIndex < 0) {
            if (this.type.hasVariations) {
                variationIndex = 0;
            }
            else 
            {
                return;
            }
        }
        // Stored before the null checks, so a later GetNewHologramPreview can still apply it.
        variationNum = variationIndex;

        if (this.type == null) 
        {
            Debug.LogError("Null type found!");
            return;
        }
        if (this.type.hologramData == null) {
            Debug.LogError("Null hologram data found for " + this.type.name + "!", this.type);
            return;
        }

        if (variationNum >= 0)
        {
            this.type.hologramData.SetVariation(this, variationNum);
        }
    }

    public virtual void SetTransform(in Vector3 position, in Quaternion rotation, bool smoothHologramFollow = false) {
        // Only a changed target sets updateTransform. An unchanged one skips recomputing position
        // and matrix, though smooth mode still eases the rotation.
        bool newTransformData = position != lastPosition || rotation != lastRotation;
        if (newTransformData) 
        {
            lastPosition = position;
            lastRotation = rotation;
        }
        this.SyncHologramTransform(smoothHologramFollow, newTransformData);
    }

    public virtual void SyncHologramTransform(bool smoothTransition = false, bool updateTransform = true) {
        if (smoothTransition) {

            Quaternion newRotation = this.lastRotation;
            if (updateTransform) {
                this.currentHologramPosition = this.lastPosition;
            }
            // Rotation eases toward the target by deltaTime * 15 per call. Example: at 0.02 s per
            // frame it covers 30% of the remaining angle. Position is not smoothed.
            this.currentHologramRotation = Quaternion.Lerp(this.currentHologramRotation, newRotation, Time.deltaTime * 15f);
            this.currentHologramTRSMatrix = WELVEREL_Utils.GetTRSMatrixOptimized(in currentHologramPosition, in currentHologramRotation);
        }
        else if (updateTransform) {
            this.currentHologramPosition = this.lastPosition;
            this.currentHologramRotation = this.lastRotation;
            this.currentHologramTRSMatrix = WELVEREL_Utils.GetTRSMatrixOptimized(in currentHologramPosition, in currentHologramRotation);
        }
        // Connector visibility depends on neighbours, so it is refreshed on every sync for
        // instances whose type has ports.
        if (this.hasMachineInstance && this.type.ports.Count > 0) {
            this.UpdateAxlePortVisibility();
        }
    }

    public virtual void Build() {
        ref StreamedMachineCommonData commonData = ref this.streamedInstanceRef.GetCommonData();
        commonData.machineStatus = 0;
        bool loading = SaveState.isLoading || FlowManager.isTransitioning;
        // Completion is counted from the instance's recorded buildTick, not from the moment Build
        // runs.
        int curTick = this.instanceRef.GetCommonInfo().buildTick;
        // Dividing by 0.015625 is the same as multiplying by 64. Example: a buildDuration of 2
        // puts completion 128 ticks after the build tick.
        this.buildCompleteTick = curTick + WELVEREL_Utils.RoundToInt(this.type.buildDuration / 0.015625f);
        this.animState = loading ? BuildState.Hidden : BuildState.BuildAnim;
        // While loading or transitioning, the animation is skipped. The hologram is cleared and
        // the state goes straight to PostBuildAnim, overwriting the Hidden set above.
        if (!loading) {
            this.SetMaterial(StreamedHologramData.MaterialType.BuildEffect, false, false, false);
            // Synced before GetNewBuildEffect, which spawns the effect at the current hologram
            // transform.
            this.SyncHologramTransform(false, true);
            if (this.hasHologramPreview) 
            {
                this.GetNewBuildEffect();
                this.buildEffectData.SetupBuildEffect(in this.currentBuildEffect, this.type, false);
                // Ids stay in the set after use, so each later Build of the same id also skips
                // shake until the set is cleared.
                if (_skipScreenshakeForMachines.Contains(this.instanceRef.instanceId)) {
                    this.currentBuildEffect.PreventScreenShake();
                }
            }
        } else {
            this.animState = BuildState.PostBuildAnim;            
            this.SetMaterial(StreamedHologramData.MaterialType.None, true, true, false);
        }

        this.streamedInstanceRef.UpdateMaterialPropVariations(ref commonData);
        this.streamedInstanceRef.OnBuild(ref commonData);
    }

    public virtual bool BuildLoop(int startTick, int curTick) {
        // Returns true when no build animation is running.
        if (this.animState != BuildState.BuildAnim && this.animState != BuildState.PostBuildAnim) {
            return true;
        }
        bool isDone = curTick >= this.buildCompleteTick;
        if (this.animState == BuildState.BuildAnim) {
            if (isDone) {
                // On completion the hologram is replaced by the real mesh and the effect is
                // killed. The sound gets full progress and fades out.
                this.SetMaterial(StreamedHologramData.MaterialType.None, true, true, false);
                this.RecycleBuildEffect();                
                this.streamedInstanceRef.GetCommonData().showGPUIMeshes = true;
                this.MarkHologramStateChanged();
                this.animState = BuildState.PostBuildAnim;
                
                if (this.eventInstance.isValid()) {
                    this.eventInstance.setParameterByName(AUDIO_BUILD_PROGRESS_PARAM, 1.0f);
                    this.eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    this.eventInstance.release();
                }
            }
            else if (this.hasHologramPreview && this.hasBuildEffect) {
                // Example: a start of 100, a completion of 228 and a current tick of 164 give 0.5.
                // The effect gets the raw value, and the audio parameter gets it clamped to 0..1.
                float progress = (float)(curTick - startTick) / (float)(this.buildCompleteTick - startTick);
                this.buildEffectData.UpdateBuildEffect(in this.currentBuildEffect, this.type, progress);
                // A missing sound is started again on the next poll; PlayBuildSound does nothing
                // during transitions.
                if (!this.eventInstance.isValid()) {
                    this.PlayBuildSound();
                }
                if (this.eventInstance.isValid()) {
                    this.eventInstance.setParameterByName(AUDIO_BUILD_PROGRESS_PARAM, Mathf.Clamp01(progress));
                }
            }
        }
        // 128 ticks after completion the hologram is cleared and true is returned. If BuildLoop is
        // first polled that late, both transitions happen in the same call.
        if (this.animState == BuildState.PostBuildAnim && curTick - this.buildCompleteTick >= 128) 
        {
            this.SetMaterial(StreamedHologramData.MaterialType.None, true, false, false);
            this.animState = BuildState.Hidden;
            return true;
        }
        return false;
    }

    public virtual void Deconstruct() {
        ref StreamedMachineCommonData commonData = ref this.streamedInstanceRef.GetCommonData();
        // The material is set before markedForDestruction, because SetMaterial ignores marked
        // machines.
        this.SetMaterial(StreamedHologramData.MaterialType.BuildEffect, false, false, true);
        commonData.markedForDestruction = true;
        this.PlayDestroySound();
        // Colliders are turned off at once while the effect plays.
        commonData.ToggleAllColliders(false, true);
        this.useDeconstructLoop = true;
        this.deconstructStartTime = Time.time;
        if (this.hasHologramPreview) 
        {
            this.GetNewBuildEffect();
            this.buildEffectData.SetupBuildEffect(in this.currentBuildEffect, this.type, true);
        }
        // The instance link is dropped last, after every use of commonData. Because of this, later
        // AbandonHologramPreview calls no longer restore GPUI meshes.
        this.hasMachineInstance = false;
        this.streamedInstanceRef = null;
    }

    public virtual bool DeconstructLoop() {
        // The loop runs while WELVEREL_Utils.TimeElapsed over buildDuration * 0.66 is at most 1.
        // The same value is passed to the effect as its progress.
        this.useDeconstructLoop = WELVEREL_Utils.TimeElapsed(this.deconstructStartTime, this.type.buildDuration * 0.66f) <= 1.0f;
        if (this.useDeconstructLoop) 
        {
            float time = WELVEREL_Utils.TimeElapsed(this.deconstructStartTime, this.type.buildDuration * 0.66f);
            if (this.hasHologramPreview && this.hasBuildEffect) {
                this.buildEffectData.UpdateBuildEffect(in currentBuildEffect, this.type, time);
            }
        }
        else 
        {
            // When the loop is finished, the effect and preview are released and true is returned.
            this.RecycleBuildEffect();
            this.AbandonHologramPreview(true);
            return true;
        }
        return false;
    }

    public void GetNewBuildEffect() {
        // A new pooled effect is taken when none is held or the held reference is null, and it is
        // placed at the current hologram transform.
        if (!this.hasBuildEffect || (this.hasBuildEffect && this.currentBuildEffect == null)) {
            this.currentBuildEffect = this.buildEffectData.GetNewInstance(this.currentHologramPosition, this.currentHologramRotation);
            this.hasBuildEffect = true;
        }
    }

    public void RecycleBuildEffect() {
        if (this.hasBuildEffect) {
            // The effect is marked for the pool to kill, and the reference is then cleared so
            // GetBuildEffectPropBlockData falls back to the empty data.
            this.buildEffectData.MarkToKill(in this.currentBuildEffect);
            this.currentBuildEffect = null;
            this.hasBuildEffect = false;
        }
    }

    public virtual void GetBuildEffectPropBlockData(out PoolableBuildEffect.BuildEffectPropBlockData data) {
        if (this.hasBuildEffect) 
        {
            data = this.currentBuildEffect.propBlockData;
        }
        else 
        {
            data = emptyPropBlockData;
        }
    }

    public static void SkipScreenshakeForMachineInstance(uint instanceId) {
        _skipScreenshakeForMachines.Add(instanceId);
    }

    public static void ClearScreenshakeSkipData() {
        _skipScreenshakeForMachines.Clear();
    }

    public void PlayBuildSound() {
        if (!FlowManager.isTransitioning) {
            // The build and destroy sounds write into the same eventInstance slot.
            Player.instance.audio.buildSmall.PlayNewInstanceAtPosition(ref this.eventInstance, this.currentHologramPosition);
        }
    }

    public void PlayDestroySound() {
        if (!FlowManager.isTransitioning) {
            Player.instance.audio.eraseObject.PlayNewInstanceAtPosition(ref this.eventInstance, this.currentHologramPosition);
        }
    }

    public void UpdateAxlePortVisibility() {
        if (!this.hasMachineInstance) {
            return;
        }

        ref GridInfo myGridInfo = ref this.instanceRef.GetGridInfo();
        // Connectors are only handled for grids with axle ports. A match on port index 0 sets
        // xLength and any other port sets zLength, and -1 hides a connector.
        if (myGridInfo.axlePorts.Length != 0) {
            int xLength = -1;
            int zLength = -1;

            int portIndex;
            int length;
            MachineTypeEnum machineType;

            bool alignedWithAxlePort = IsAlignedWithAxlePort(in myGridInfo, out portIndex, out length, out machineType);

            if (alignedWithAxlePort) {
                bool isConnectionVisible;

                // When the neighbour is a power generator, the connector shows if this machine is
                // not a generator. It also shows if crank connection is enabled and the gap is at
                // most 1.
                if (machineType != MachineTypeEnum.PowerGenerator) {
                    isConnectionVisible = true;
                }
                else {
                    isConnectionVisible = 
                        ((this.instanceRef._typeIndex != MachineTypeEnum.PowerGenerator) || (GameState.instance.crankConnectEnabled && length <= 1));
                }

                if (isConnectionVisible) {
                    if (portIndex == 0) {
                        xLength = length;
                    }
                    else {
                        zLength = length;
                    }
                }
            }
            this.type.hologramData.SetConnectorVisibility(this, 0, xLength >= 0);
            if (xLength >= 0) {
                this.type.hologramData.SetConnectorLength(this, 0, xLength);
            }
            this.type.hologramData.SetConnectorVisibility(this, 1, zLength >= 0);
            if (zLength >= 0) {
                this.type.hologramData.SetConnectorLength(this, 1, zLength);
            }
        }
    }

    private bool IsAlignedWithAxlePort(in GridInfo gridInfo, out int portIndex, out int length, out MachineTypeEnum machineType) {

        length = -1;
        portIndex = length;
        machineType = MachineTypeEnum.NONE;
        GridManager instance = GridManager.instance;
        bool alignedWithAxle = false;
        for (int i = 0; i < gridInfo.axlePorts.Length; i++) {

            Vector3Int axlePos = gridInfo.axlePorts[i].pos;
            // Each port is probed outward from the grid bounds for j = 0 to 3, which covers four
            // cells.
            Vector3Int directionFromBounds = WELVEREL_Utils.DirectionFromBounds(axlePos, gridInfo.MinInt, gridInfo.MaxInt);

            for (int j = 0; j <= 3; j++) {
                Vector3Int checkPos = gridInfo.axlePorts[i].pos + directionFromBounds * j;
                GenericMachineInstanceRef foundMachine;

                if (!instance.TryGetMachine(in checkPos, out foundMachine)) {
                    continue;
                }
                if (foundMachine.MyGridInfo.axlePorts.Length != 0) {
                    AxlePortConnection[] axlePorts = foundMachine.MyGridInfo.axlePorts;
                    for (int k = 0; k < axlePorts.Length; k++) {
                        AxlePortConnection axlePortConnection = axlePorts[k];
                        // A match is found when the cell one step back toward this machine is one
                        // of the found machine's axle ports.
                        if (checkPos - directionFromBounds == axlePortConnection.pos) {
                            portIndex = i;
                            length = j;
                            alignedWithAxle = true;
                            machineType = foundMachine.typeIndex;
                            // break leaves only the port loop, so farther cells and later ports
                            // keep searching and the last match wins. Example: port 0 matching at
                            // j = 1 and port 1 at j = 2 give portIndex 1 and length 2.
                            break;
                        }
                    }
                }
            }
        }
        return alignedWithAxle;
    }
}
