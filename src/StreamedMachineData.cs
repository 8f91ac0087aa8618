/*
 * Per-slot streaming record for one machine. It links the live machine through myInstRef with its
 * definition, optional pooled visuals, hologram, audio and animation state. Init fills it from a
 * machine instance, and InitState then sets up particles, audio and the definition's update
 * delegates. Reset tears it down, calling streamedInstance.OnDisable before clearing references.
 * Overlay billboards and the isOn bit set feed material props through
 * streamedInstance.UpdateMaterialPropVariations.
 */
#nullable disable
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

#nullable disable
public struct StreamedMachineData<MachineType, MachineDef> where MachineType : struct, IMachineInstance<MachineType, MachineDef>, IMachineInstance<MachineType> where MachineDef : MachineDefinition<MachineType, MachineDef>
{
  public MachineDef type;
  public ITypedStreamedMachineInstance<MachineType, MachineDef> streamedInstance;
  public StreamedAnimStateForMachines animState;
  public MachineAudioInstance[] audioInstances;
  public UpdateAudioStateFunction<MachineType, MachineDef> updateAudioState;
  public UpdateStateFunction<MachineType, MachineDef> updateState;
  public UpdateTransformFunction<MachineType, MachineDef> updateXfms;
  public MachineVisuals<MachineType, MachineDef> machineVisuals;
  public byte[] stateInfo;
  public StreamedHologramData hologramData;
  public StreamedMachineCommonData commonData;
  public MachineInstanceRef<MachineType> myInstRef;
  /// <summary>
  /// Squared range, compared against the squared player distance in UpdateAudioRange so no square
  /// root is needed.
  /// </summary>
  public float audioRangeSqr;
  public int myIndex;
  public bool usesOverlays;
  public bool audioInRange;
  public bool hasActiveAudio;
  public bool setAudioIdleFromIsOn;
  public bool hasAudioUpdateFunction;
  public bool hasStateUpdateFunction;
  public bool shouldRenderOutline;
  public bool hasMachineVisuals;

  public void Init(ref MachineType newInst)
  {
    this.type = newInst.myDef;
    ref CommonMachineInfo commonInfo = ref newInst.GetCommonInfoRef(ref newInst);
    // Overlays are used only when the prefab enables overlay mode and the machine has no
    // protection status.
    this.usesOverlays = this.type.rawBuilderPrefab.useOverlayMode && commonInfo.protectionStatus == ProtectionStatus.None;
    this.myInstRef = newInst.CreateRef<MachineType>();
    // Common data is reset first, so the writes below are not undone.
    this.commonData.Reset();
    // The billboard sits above the grid's bottom center, raised by overlayBillboardHeight, with
    // uniform scale overlayBillboardScale and no rotation.
    this.commonData.billboardTRSMatrix = WELVEREL_Utils.GetTRSMatrixOptimized(newInst.GetMyGridInfo().BottomCenter + Vector3.up * this.type.rawBuilderPrefab.overlayBillboardHeight, Quaternion.identity, Vector3.one * this.type.rawBuilderPrefab.overlayBillboardScale);
    this.animState.Init(in this.type.rawBuilderPrefab);
    int ticksSinceBuild = MachineManager.instance.curTick - commonInfo.buildTick;
    // Example: buildDuration 1.5 gives 1.5 / 0.015625 = 96, plus 128, so 224 ticks. A machine
    // built 100 ticks ago is still building; a negative elapsed count is not.
    int buildTicks = WELVEREL_Utils.RoundToInt(this.type.buildDuration / 0.015625f) + 128;
    this.commonData.isBuilding = ticksSinceBuild >= 0 && ticksSinceBuild < buildTicks;
    this.commonData.variationIndex = commonInfo.variationIndex;
  }

  public void Reset()
  {
    // Teardown order: clear the overlay, drop the hologram preview, stop and clear particles, hide
    // cable meshes, then call OnDisable while references are still set, and only then null them.
    this.RefreshOverlayMode(MachineStatus.None);
    if (this.hologramData != null)
    {
      // Removing a slot while its deconstruct loop runs is logged as an error but still proceeds.
      if (this.hologramData.useDeconstructLoop)
        Debug.LogError(string.Format("Removing {0} in middle of erase animations", this.myInstRef));
      this.hologramData.AbandonHologramPreview(true);
    }
    if (this.commonData.particles != null)
      this.commonData.ToggleAllParticles(false, this.commonData.particles.Length, ParticleSystemStopBehavior.StopEmittingAndClear);
    if (this.myInstRef._typeIndex == MachineTypeEnum.TransitCable)
      MonorailTrackMeshManager.instance.HideMesh(this.myInstRef.instanceId);
    else if (this.myInstRef._typeIndex == MachineTypeEnum.HighVoltageCable)
      HvcMeshManager.instance.HideMesh(this.myInstRef.instanceId);
    if (this.streamedInstance != null)
    {
      // OnDisable receives this struct by ref while its fields are still populated.
      this.streamedInstance.OnDisable(ref this);
      this.streamedInstance = (ITypedStreamedMachineInstance<MachineType, MachineDef>) null;
    }
    this.myInstRef = MachineInstanceRef<MachineType>.INVALID_REFERENCE;
    this.hologramData = (StreamedHologramData) null;
    this.machineVisuals = (MachineVisuals<MachineType, MachineDef>) null;
    this.hasMachineVisuals = false;
  }

  public void RenderOutline()
  {
    // Only types with baked outline info are flagged for outline rendering.
    if (this.type.bakedData.outlineInfo.Count <= 0)
      return;
    this.shouldRenderOutline = true;
  }

  public void RefreshOverlayMode(MachineStatus newStatus, ResourceInfo resourceInfo = null)
  {
    if (!this.usesOverlays)
      return;
    bool useIcon = this.type.rawBuilderPrefab.useOverlayIcon;
    ref MachineStatus status = ref this.commonData.status;
    ref int lastResourceID = ref this.commonData.lastDisplayedResourceID;
    Matrix4x4 trsMatrix = this.commonData.billboardTRSMatrix;
    ref Vector4 billboardProps = ref this.commonData.billboardMatPropState;
    // These statuses read resourceInfo.uniqueId, so callers must pass resourceInfo with them. A
    // different resource counts as a change even when the status is the same.
    bool resourceChanged = (newStatus == MachineStatus.MakingResource || newStatus == MachineStatus.Filtering) && lastResourceID != resourceInfo.uniqueId;
    bool pausedResourceChanged = newStatus == MachineStatus.Paused && lastResourceID != resourceInfo.uniqueId;
    // Unchanged status: the billboard is resubmitted with the zero matrix for Working or None,
    // which hides it, or with the stored matrix and props otherwise. The buffer-update flag is not
    // raised.
    if (status == newStatus && !resourceChanged && !pausedResourceChanged)
    {
      if (!useIcon)
        return;
      GPUIOverlayBillboardManager.instance.SetNextBuffers(newStatus == MachineStatus.Working || (int) newStatus == 0 ? GPUIOverlayBillboardManager.zeroMatrix : trsMatrix, billboardProps);
    }
    else
    {
      GPUIOverlayBillboardManager.instance.needToUpdateBuffers = true;
      status = newStatus;
      int iconMode = 0;
      int resourceIndex = 0;
      int errorIcon = 0;
      int colorState = 0;
      // With useIcon false, every branch leaves this at 0. With icons, Paused yields 2 and error
      // statuses yield 1.
      int newMachineStatus = 0;
      if (status == MachineStatus.MakingResource)
      {
        if (useIcon)
        {
          resourceIndex = resourceInfo.definesIndex;
          iconMode = 0;
          colorState = 1;
          lastResourceID = resourceInfo.uniqueId;
        }
      }
      else if (status == MachineStatus.Filtering)
      {
        if (useIcon)
        {
          resourceIndex = resourceInfo.definesIndex;
          iconMode = 1;
          colorState = 1;
          lastResourceID = resourceInfo.uniqueId;
        }
      }
      else if (status == MachineStatus.Working || (int) status == 0)
      {
        if (useIcon)
          GPUIOverlayBillboardManager.instance.SetNextBuffers(GPUIOverlayBillboardManager.zeroMatrix, billboardProps);
      }
      else if (status == MachineStatus.Paused)
      {
        if (useIcon)
        {
          resourceIndex = resourceInfo.definesIndex;
          errorIcon = 0;
          iconMode = 2;
          newMachineStatus = 2;
          colorState = 2;
          lastResourceID = resourceInfo.uniqueId;
        }
      }
      else if (useIcon)
      {
        // Error statuses use icon mode 3 and map each status to an errorIcon index; unlisted
        // statuses share the default.
        iconMode = 3;
        newMachineStatus = 1;
        colorState = 0;
        switch (status)
        {
          case MachineStatus.OutOfIngredients:
            errorIcon = 4;
            break;
          case MachineStatus.OutOfFuel:
            errorIcon = 1;
            break;
          case MachineStatus.NeedAccumEnergy:
            errorIcon = 6;
            break;
          case MachineStatus.OutOfPower:
            errorIcon = 2;
            break;
          case MachineStatus.Damaged:
            errorIcon = 4;
            break;
          case MachineStatus.NoRecipeSet:
            errorIcon = 3;
            break;
          case MachineStatus.NeedCranking:
            errorIcon = 5;
            break;
          case MachineStatus.GenericError:
            errorIcon = 4;
            break;
          default:
            errorIcon = 4;
            break;
        }
      }
      // A change is pushed into the material props, so streamedInstance must be set here.
      if (newMachineStatus != this.commonData.machineStatus)
      {
        this.commonData.machineStatus = newMachineStatus;
        this.streamedInstance.UpdateMaterialPropVariations(ref this.commonData);
      }
      // Working and None stop here; their zero-matrix submission has already been made above.
      if (!useIcon || (int) newStatus == 0 || newStatus == MachineStatus.Working)
        return;
      billboardProps.x = (float) errorIcon;
      billboardProps.y = (float) resourceIndex;
      billboardProps.z = (float) iconMode;
      billboardProps.w = (float) colorState;
      GPUIOverlayBillboardManager.instance.SetNextBuffers(trsMatrix, billboardProps);
    }
  }

  public void UpdateBuildAnimations(ref MachineType inst)
  {
    // Runs only while building. BuildLoop advances the hologram and returns true once the build
    // finishes.
    if (!this.commonData.isBuilding)
      return;
    int buildTick = inst.GetCommonInfoRef(ref inst).buildTick;
    int curTick = MachineManager.instance.curTick;
    int buildCompleteTick = this.hologramData.buildCompleteTick;
    // Meshes show once curTick reaches buildCompleteTick, even before BuildLoop reports
    // completion. Example: buildCompleteTick 500 keeps meshes hidden at tick 480 and shows them at
    // tick 500.
    bool buildComplete = curTick >= buildCompleteTick;
    if (this.hologramData.BuildLoop(buildTick, curTick))
    {
      this.commonData.isBuilding = false;
      buildComplete = true;
    }
    // The hologram is marked changed only when the mesh flag actually flips.
    if (buildComplete == this.commonData.showGPUIMeshes)
      return;
    this.commonData.showGPUIMeshes = buildComplete;
    this.hologramData.MarkHologramStateChanged();
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public void UpdateMachineVisuals(
    ref MachineType inst,
    Span<Matrix4x4> dynamicLocalMatrices,
    in float dt,
    in bool isVisible)
  {
    // A type-specific update delegate takes priority. Otherwise bound visuals are updated, and
    // with neither, an error is logged.
    if (this.hasStateUpdateFunction)
    {
      this.updateState(ref inst, dynamicLocalMatrices, ref this, dt);
    }
    else
    {
      if (this.hasMachineVisuals)
      {
        this.machineVisuals.UpdateVisuals(ref inst, dt, dynamicLocalMatrices);
        return;
      }
      Debug.LogError(string.Format("Can't update {0} from {1}", this.myInstRef, inst.CreateGenericRef<MachineType>()));
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public void ToggleSpecificIsOnState(MachineIsOnState toggledStates)
  {
    // XOR flips only the listed bits. Example: toggling Audio on a fully-on state clears just the
    // Audio bit.
    this.SetIsOnState(toggledStates ^ this.commonData.isOnState);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public void SetIsOnState(MachineIsOnState newState)
  {
    // Only the bit with value 1 is checked; material props are refreshed only when it flips.
    bool materialStateChanged = (((int) this.commonData.isOnState ^ (int) newState) & 1) != 0;
    this.commonData.isOnState = newState;
    if (!materialStateChanged)
      return;
    this.streamedInstance.UpdateMaterialPropVariations(ref this.commonData);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public void ToggleOnOff(bool isOn)
  {
    this.SetIsOnState(isOn ? MachineIsOnState.All : MachineIsOnState.None);
  }

  public void UpdateTransforms(ref MachineType inst)
  {
    if (this.updateXfms == null)
      return;
    this.updateXfms(ref inst, ref this);
  }

  public void InitState(ref MachineType inst)
  {
    this.commonData.InitParticles(this.type.bakedData.particleData.Length);
    this.hasActiveAudio = false;
    // The array is reallocated when missing or when its length differs from the definition's audio
    // source count.
    if (this.audioInstances == null || this.audioInstances.Length != this.type.audioSources.Length)
      this.audioInstances = new MachineAudioInstance[this.type.audioSources.Length];
    this.setAudioIdleFromIsOn = this.type.ShouldTieIdleAudioWithIsOnState();
    // The definition installs its update delegates and stream-in hooks before audio is set up.
    this.type.InitStreamingDataFunctions(ref this, ref inst);
    this.type.OnStreamIn(ref this, ref inst);
    Vector3 center = this.myInstRef.GetGridInfo().Center;
    for (int index = 0; index < this.audioInstances.Length; ++index)
    {
      if (index < this.type.audioSources.Length)
      {
        // Event GUIDs are compared. On a mismatch, the old event is destroyed immediately and the
        // definition's source is adopted, with its copied handle cleared so the slot does not
        // share the definition's event instance.
        if (this.audioInstances[index].activeAudio.eventReference.Guid != this.type.audioSources[index].fmod.eventReference.Guid)
        {
          this.audioInstances[index].activeAudio.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
          this.audioInstances[index].isOneShot = this.type.audioSources[index].isOneShot;
          this.audioInstances[index].activeAudio = this.type.audioSources[index].fmod;
          this.audioInstances[index].activeAudio.eventInstance.clearHandle();
        }
        this.audioInstances[index].isCurrentlyPlayingLoop = false;
        // Only slot 0 plays by default, and only as a loop. When idle audio is tied to the is-on
        // state, it also needs the Audio bit.
        this.audioInstances[index].shouldPlay = index == 0 && !this.audioInstances[index].isOneShot && (!this.setAudioIdleFromIsOn || this.commonData.TestIsOnState(MachineIsOnState.Audio));
        this.audioInstances[index].activeAudio.SetPosition(center);
        this.hasActiveAudio = true;
      }
      else
      {
        this.audioInstances[index].activeAudio.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
        this.audioInstances[index].activeAudio.eventInstance.clearHandle();
      }
    }
    // Without any audio source, nothing can follow the is-on state, so the tie is dropped.
    if (this.setAudioIdleFromIsOn && !this.hasActiveAudio)
      this.setAudioIdleFromIsOn = false;
    this.audioRangeSqr = this.type.audioRange * this.type.audioRange;
    if (this.hasActiveAudio)
      return;
    // With no audio, the machine is never in audio range.
    this.audioInRange = false;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public void UpdateAudioRange(in float curPlayerSqrDist)
  {
    // Example: audioRange 20 gives audioRangeSqr 400, so a squared distance of 350 is in range.
    bool inRange = this.hasActiveAudio && (double) curPlayerSqrDist <= (double) this.audioRangeSqr;
    // An update runs on a range change, or every call when a custom audio function or the is-on
    // tie needs per-call evaluation.
    bool needsUpdate = this.hasAudioUpdateFunction || this.setAudioIdleFromIsOn;
    if (this.audioInRange != inRange)
    {
      this.audioInRange = inRange;
      needsUpdate = true;
    }
    if (!needsUpdate)
      return;
    this.UpdateAudio();
  }

  public void RefreshAudioState()
  {
    if (!this.audioInRange)
      return;
    this.UpdateAudio();
  }

  public void SetOneShotAudioOn(int audioIndex)
  {
    for (int index = 0; index < this.audioInstances.Length; ++index)
    {
      // Marks only the requested one-shot to play and clears the others; nothing is marked while
      // out of range. Playback happens on the next UpdateAudio.
      if (this.audioInstances[index].isOneShot)
        this.audioInstances[index].UpdateShouldPlay(this.audioInRange && index == audioIndex);
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public void UpdateAudio()
  {
    if (this.audioInRange)
    {
      // Index 0 is valid here because InitState clears setAudioIdleFromIsOn when there is no
      // active audio.
      if (this.setAudioIdleFromIsOn)
        this.audioInstances[0].shouldPlay = this.commonData.TestIsOnState(MachineIsOnState.Audio);
      // The custom delegate runs after the idle flag is set, so it can override shouldPlay.
      if (this.hasAudioUpdateFunction)
        this.updateAudioState?.Invoke(ref this.myInstRef.Get(), ref this);
      for (int index = 0; index < this.audioInstances.Length; ++index)
      {
        if (this.audioInstances[index].isOneShot)
        {
          // One-shots restart from the beginning and their request is consumed. Loops below only
          // start or stop when their playing state differs from shouldPlay.
          if (this.audioInstances[index].shouldPlay)
          {
            if (this.audioInstances[index].activeAudio.IsPlaying)
              this.audioInstances[index].activeAudio.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            this.audioInstances[index].activeAudio.Play();
            this.audioInstances[index].shouldPlay = false;
          }
        }
        else if (this.audioInstances[index].activeAudio.IsPlaying != this.audioInstances[index].shouldPlay)
        {
          if (this.audioInstances[index].shouldPlay)
          {
            this.audioInstances[index].activeAudio.Play();
            this.audioInstances[index].isCurrentlyPlayingLoop = true;
          }
          else
          {
            this.audioInstances[index].activeAudio.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            this.audioInstances[index].isCurrentlyPlayingLoop = false;
          }
        }
      }
    }
    else
    {
      // Out of range, every playing sound is destroyed with fade-out rather than kept alive.
      for (int index = 0; index < this.audioInstances.Length; ++index)
      {
        if (this.audioInstances[index].activeAudio.IsPlaying)
          this.audioInstances[index].activeAudio.Destroy(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        this.audioInstances[index].isCurrentlyPlayingLoop = false;
      }
    }
  }

  public void ReleaseAudio()
  {
    for (int index = 0; index < this.audioInstances.Length; ++index)
    {
      this.audioInstances[index].shouldPlay = false;
      this.audioInstances[index].isCurrentlyPlayingLoop = false;
      // Only valid event instances are destroyed. Clearing audioInRange lets the next
      // UpdateAudioRange see a range change and rebuild playback.
      if (this.audioInstances[index].activeAudio.eventInstance.isValid())
        this.audioInstances[index].activeAudio.Destroy(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
    this.audioInRange = false;
  }

  public bool IsAnyAudioPlaying()
  {
    // Reports from flags, not from FMOD's actual playing state.
    return this.commonData.TestIsOnState(MachineIsOnState.Audio) && this.audioInRange;
  }

  public void RunAnims(
    MachineAnimComponent anims,
    float dt,
    bool isAnimsOn,
    Span<Matrix4x4> localDynamicMatrices)
  {
    if ((object) anims == null)
      return;
    ref bool wasOn = ref this.animState.wasOn;
    ref float pendingTime = ref this.animState.pendingAnimTime;
    // On an on/off switch, leftover pending time is first run under the new state, then cleared.
    if (isAnimsOn != wasOn)
    {
      if ((double) pendingTime > 0.0)
      {
        anims.RunAnim(pendingTime, isAnimsOn, ref this.animState);
        pendingTime = 0.0f;
      }
      wasOn = isAnimsOn;
    }
    // Otherwise pending time is folded into this step. Example: 0.2 pending with dt 0.016 runs
    // 0.216 once.
    if ((double) pendingTime > 0.0)
    {
      dt += pendingTime;
      pendingTime = 0.0f;
    }
    anims.RunAnim(dt, isAnimsOn, ref this.animState);
    // Writes the animated local matrices and the override material props after the time step.
    anims.RefreshAnim(localDynamicMatrices, ref this.commonData.overrideMaterialPropState, ref this.animState);
  }
}
