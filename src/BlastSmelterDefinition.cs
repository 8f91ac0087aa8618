/*
 * Definition for the blast smelter. It wires the resource delegates to BlastSmelterInstance
 * statics, reads an explosion cooldown override from game-mode settings, and resets instance
 * fields on init. It drives streamed visuals through a small state struct kept as bytes in
 * stateInfo, read and written back each update. The animation replays from the start for each
 * queued blast, then holds at its end. Save and load keep recipe id, fuel type and cooldown as
 * JSON.
 */
using System;
using UnityEngine;

public class BlastSmelterDefinition : MachineDefinition<BlastSmelterInstance, BlastSmelterDefinition>
{
  public float craftingEfficiency;
  /// <summary>
  /// seconds it takes to explode.
  /// </summary>
  public float cooldown = 5.0F;
  public float chunkMaximum = 10.0F;
  /// <summary>
  /// Max fuel slot stack size..  This could upset the UI slightly if it goes too big, so be careful.
  /// </summary>
  public int fuelStackLimit = 20;

  /// <summary>
  /// Ensures we don't serialize these values even if we want to update them.
  /// </summary>
  [NonSerialized]
  public BlastSmelterOverrideSettings runtimeSettings;
  /// <summary>
  /// Idle audio is not tied to the on state. UpdateStreamedVisuals refreshes audio every call for
  /// the ambient sound.
  /// </summary>
  public override bool ShouldTieIdleAudioWithIsOnState() => false;

  protected override FunctionContainerForMachineInstance<BlastSmelterInstance> CreateResourceContainerImplementation()
  {
    // Starts from the default container, then replaces four delegates with BlastSmelterInstance
    // versions.
    var container = CreateDefaultResourceContainerImplementation(0, 1, 2);
    container.addResources = BlastSmelterInstance.AddResources;
    container.validateAddResources = BlastSmelterInstance.ValidateAddResources;
    container.getAllResourcesOnDeconstruct = BlastSmelterInstance.GetAllResourcesOnDeconstruct;
    container.refreshInventoryState = BlastSmelterInstance.RefreshInventoryState;
    return container;
  }

  public override MachineTypeEnum GetInstanceType() => MachineTypeEnum.BlastSmelter;

  public override void InitOverrideSettings()
  {
    base.InitOverrideSettings();
    // The serialized default applies unless game-mode settings override it.
    this.runtimeSettings.cooldown = cooldown;
    if (!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(this.uniqueId, out var fieldSet)) return;
    EGameModeSettingType fieldType;
    if (fieldSet.TryGetValue(EGameModeFieldName.BlastSmelter_ExplosionCooldown, out fieldType))
    {
      // The override is read as an int, so it is always whole seconds.
      this.runtimeSettings.cooldown = GameState.instance.gameModeSettings.GetIntValue(fieldType);
    }
  }

  public override void InitInstance(ref BlastSmelterInstance newInstance)
  {
    base.InitInstance(ref newInstance);
    newInstance.targetRecipe = null;
    newInstance.currentFuelInfo = null;
    newInstance.cooldown = 0.0F;
    newInstance.hasFuel = false;
    // The fuel slot's maximum stack size is fixed to fuelStackLimit, 20 by default.
    newInstance.GetFuelInventory().SetFixedMaxStackSize(this.fuelStackLimit);
  }
  protected override void CacheUpdateDelegates()
  {
    base.CacheUpdateDelegates();
    this.updateStates = BlastSmelterDefinition.UpdateStreamedVisuals;
    // Audio state is refreshed inside UpdateStreamedVisuals instead.
    this.updateAudioStates = null;
  }
  public override void InitStreamingDataFunctions(ref StreamedMachineData<BlastSmelterInstance, BlastSmelterDefinition> streamedData, ref BlastSmelterInstance inst)
  {
    // animTime starts at clipDuration, so a streamed-in smelter rests on the clip's end instead of
    // replaying a blast.
    BlastSmelterVisStateData state = new BlastSmelterVisStateData()
    {
      animTime = streamedData.type.rawBuilderPrefab.animData.animationData.clipDuration,
      lastFrame = streamedData.type.rawBuilderPrefab.animData.animationData.numFrames - 1,
    };
    // dt defaults to 0, so only a queued blast can change the time here.
    BlastSmelterDefinition.UpdateAnims(ref streamedData, ref inst, ref state);
    WELVEREL_Utils.UnsafeCopyToBytes(state, ref streamedData.stateInfo);
    base.InitStreamingDataFunctions(ref streamedData, ref inst);
  }
  /// <summary>
  /// Indices into the particle array and the audio one-shot slots.
  /// </summary>
  const int blastParticles = 0;
  const int idleParticles = 1;
  const int blastAudio = 1;
  public static void UpdateStreamedVisuals(
    ref BlastSmelterInstance inst,
    Span<Matrix4x4> dynamicLocalMatrices,
    ref StreamedMachineData<BlastSmelterInstance, BlastSmelterDefinition> streamedData,
    float dt
    )
  {
    streamedData.RefreshAudioState(); //always refresh audio state - since we constantly are playing an ambient sound.
    WELVEREL_Utils.UnsafeReadFromBytes(out BlastSmelterVisStateData state, in streamedData.stateInfo);
    // Must run before UpdateAnims, which clears queuedBlastAnim.
    if (inst.queuedBlastAnim && streamedData.audioInRange)
    {
      streamedData.SetOneShotAudioOn(blastAudio);
    }
    BlastSmelterDefinition.UpdateAnims(ref streamedData, ref inst, ref state, dt);
    streamedData.type.rawBuilderPrefab.animData.SetToTime(
      dynamicLocalMatrices, ref streamedData.animState.lightProxies, state.animTime,
      1, out state.lastFrame, out _
    );
    streamedData.commonData.particles[idleParticles].UpdateParticleState(true);
    WELVEREL_Utils.UnsafeCopyToBytes(state, ref streamedData.stateInfo);
  }
  public static void UpdateAnims(ref StreamedMachineData<BlastSmelterInstance, BlastSmelterDefinition> streamedData, ref BlastSmelterInstance inst, ref BlastSmelterVisStateData state, float dt = 0.0F)
  {
    var defAnimData = streamedData.type.rawBuilderPrefab.animData.animationData;
    state.animTime += dt;
    // Clamped so the clip holds at its end between blasts.
    if (state.animTime >= defAnimData.clipDuration)
    {
      state.animTime = defAnimData.clipDuration;
    }
    // Consuming the flag here plays each blast's animation and particles once.
    if (inst.queuedBlastAnim)
    {
      inst.queuedBlastAnim = false;
      state.animTime = 0;
      streamedData.commonData.particles[blastParticles].PlayOneShot();
    }
  }

  public override void SaveStateData(ref BlastSmelterInstance inst, ref SaveState.BuildableSaveData saveData)
  {
    base.SaveStateData(ref inst, ref saveData);
    var extraSaveData = new ExtraBlastSmelterSaveData()
    {
      targetRecipeId = inst.targetRecipe == null ? -1 : inst.targetRecipe.uniqueId,
      fuelType = SaveState.GetIdForResInfo(inst.currentFuelInfo),
      cooldown = inst.cooldown,
    };
    saveData.stateJson = JsonUtility.ToJson(extraSaveData);
  }
  public override void LoadStateData(ref BlastSmelterInstance inst, in SaveState.BuildableSaveData saveData)
  {
    base.LoadStateData(ref inst, in saveData);
    var extraSaveData = JsonUtility.FromJson<ExtraBlastSmelterSaveData>(saveData.stateJson);
    // A null result from parsing leaves the instance as it was.
    if (extraSaveData != null)
    {
      if (extraSaveData.targetRecipeId >= 0)
      {
        inst.targetRecipe = GameDefines.instance.GetSchematicsRecipeDataById(extraSaveData.targetRecipeId);
      }
      inst.currentFuelInfo = SaveState.GetResInfoFromId(extraSaveData.fuelType);
      inst.cooldown = extraSaveData.cooldown;
    }
  }

  [Serializable]
  private class ExtraBlastSmelterSaveData
  {
    public float cooldown;
    public bool isCrafting;
    public int targetRecipeId = -1;
    public int fuelType = -1;
  }
  /// <summary>
  /// Runtime cooldown filled by InitOverrideSettings.
  /// </summary>
  public struct BlastSmelterOverrideSettings
  {
    public float cooldown;
  }
  [Serializable]
  public struct BlastSmelterVisStateData
  {
    public float animTime;
    public int lastFrame;
  }
}
