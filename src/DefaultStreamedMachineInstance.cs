/*
 * Ties one slot of a shared StreamedMachineData array to a reusable object that routes visuals,
 * hologram, outline, erase highlighting and material-property updates for that machine. Generate
 * fills a slot in place and reuses any DefaultStreamedMachineInstance already stored there.
 * GenerateUnbuilt builds a standalone instance whose data lives in its own unbuiltData field, with
 * index -1. Every accessor picks between these two storages by the sign of index, so index and
 * arrayRef must stay in step. arrayRef holds the array object itself, so a replacement array must
 * be passed in again through ResetArrayRef.
 */
using System;
using UnityEngine;

#nullable disable
public class DefaultStreamedMachineInstance<T, V> : 
  ITypedStreamedMachineInstance<T, V>,
  IStreamedMachineInstance
  where T : struct, IMachineInstance<T, V>, IMachineInstance<T>
  where V : MachineDefinition<T, V>
{
  /// <summary>
  /// Visuals currently bound to this slot. For unbuilt instances this holds the type's builder
  /// prefab rather than a live object.
  /// </summary>
  public MachineVisuals<T, V> myVisuals;
  /// <summary>
  /// Slot in arrayRef. -1 marks an unbuilt or detached instance, and GetCommonData,
  /// GetStreamedDataRef, SetErasingStatus, SetOutline and RenderOutline all branch on index &lt; 0.
  /// </summary>
  public int index;
  [NonSerialized]
  public StreamedMachineData<T, V>[] arrayRef;
  [NonSerialized]
  public StreamedMachineData<T, V> unbuiltData;

  public static DefaultStreamedMachineInstance<T, V> Generate(
    int myIndex,
    ref StreamedMachineData<T, V>[] myArrayRef,
    V sourceType)
  {
    // Taking a ref makes every write below land in the shared slot; a local copy of the struct
    // would drop them.
    ref StreamedMachineData<T, V> data = ref myArrayRef[myIndex];
    data.type = sourceType;
    // Reuses the instance already in the slot when it has this exact type, avoiding an allocation.
    // A null value or another implementation fails the pattern, and a new instance is created.
    if (!(data.streamedInstance is DefaultStreamedMachineInstance<T, V> defaultStreamedMachineInstance))
      defaultStreamedMachineInstance = new DefaultStreamedMachineInstance<T, V>();
    defaultStreamedMachineInstance.myVisuals = data.machineVisuals;
    defaultStreamedMachineInstance.index = myIndex;
    defaultStreamedMachineInstance.arrayRef = myArrayRef;
    data.streamedInstance = (ITypedStreamedMachineInstance<T, V>) defaultStreamedMachineInstance;
    // Resets per-activation flags. isBuilding is deliberately left untouched, so the value already
    // in the slot decides the build branch further down.
    data.commonData.inEraseHighlight = false;
    data.commonData.type = (BuilderInfo) sourceType;
    data.commonData.markedForDestruction = false;
    data.commonData.meshVisible = false;
    data.commonData.showGPUIMeshes = true;
    // The variation is read from the live machine through myInstRef, so the slot must already
    // reference a valid machine.
    data.commonData.variationIndex = data.myInstRef.GetCommonInfo().variationIndex;
    data.commonData.machineStatus = 0;
    data.commonData.isOnState = MachineIsOnState.All;
    // When pooled visuals are bound, they get a back-reference and produce the hologram. Otherwise
    // the type's builder prefab produces the hologram data, and no back-reference is set.
    if (data.hasMachineVisuals)
    {
      defaultStreamedMachineInstance.myVisuals.streamedInstData = (ITypedStreamedMachineInstance<T, V>) defaultStreamedMachineInstance;
      data.hologramData = defaultStreamedMachineInstance.myVisuals.GenerateHologramData(ref data);
    }
    else
    {
      MachineVisuals<T, V> machineVisuals = sourceType.rawBuilderPrefab as MachineVisuals<T, V>;
      data.hologramData = machineVisuals.GenerateHologramData(ref data);
    }
    data.hologramData.SetHologramVariation(data.commonData.variationIndex);
    // index is already set at this point, so OnEnable takes the InitForNewVisuals path whenever
    // the slot has visuals.
    defaultStreamedMachineInstance.OnEnable(ref data);
    // A machine that is still being built and is not being destroyed shows its build hologram
    // instead of GPU-instanced meshes. StreamedMachineData.UpdateBuildAnimations turns
    // showGPUIMeshes back on once the build completes.
    if (data.commonData.isBuilding && !data.commonData.markedForDestruction)
    {
      data.hologramData.Build();
      data.commonData.showGPUIMeshes = false;
    }
    return defaultStreamedMachineInstance;
  }

  public void ResetArrayRef(ref StreamedMachineData<T, V>[] myArrayRef)
  {
    // Only the array is swapped; index keeps pointing at the same slot position.
    this.arrayRef = myArrayRef;
  }

  public void InitForMachineVisuals(MachineVisuals<T, V> vis, ref T inst)
  {
    // Requires a slot-backed instance; with index -1 and a null arrayRef this access throws.
    ref StreamedMachineData<T, V> visualsData = ref this.arrayRef[this.index];
    this.myVisuals = vis;
    this.myVisuals.streamedInstData = (ITypedStreamedMachineInstance<T, V>) this;
    this.myVisuals.streamedHologram = visualsData.hologramData;
    // Runs OnEnable (the full-visuals path, since index is valid) and then OnBuild. It then
    // re-evaluates audio range from the cached player distance, so audio state matches the new
    // binding straight away.
    this.OnEnable(ref visualsData);
    this.OnBuild(ref visualsData.commonData);
    visualsData.UpdateAudioRange(visualsData.commonData.curPlayerSqrDist);
  }

  public void ClearMachineVisualsReferences()
  {
    // The object cast compares only the reference and skips Unity's overloaded null check, so
    // back-references are cleared even on a destroyed Unity object.
    if ((object) this.myVisuals != null)
    {
      this.myVisuals.streamedInstData = (ITypedStreamedMachineInstance<T, V>) null;
      this.myVisuals.streamedHologram = (StreamedHologramData) null;
    }
    this.myVisuals = (MachineVisuals<T, V>) null;
  }

  public static DefaultStreamedMachineInstance<T, V> GenerateUnbuilt(
    V typeData,
    StreamedHologramData hologramData = null)
  {
    // Not tied to any array slot. index -1 and a null arrayRef send every accessor to unbuiltData.
    DefaultStreamedMachineInstance<T, V> newInstance = new DefaultStreamedMachineInstance<T, V>();
    newInstance.myVisuals = (MachineVisuals<T, V>) null;
    newInstance.unbuiltData = new StreamedMachineData<T, V>();
    newInstance.index = -1;
    newInstance.arrayRef = (StreamedMachineData<T, V>[]) null;
    DefaultStreamedMachineInstance<T, V> instance = newInstance;
    // The prefab stands in as myVisuals so that MyType below and GetLogisticsObject have an
    // object. data.machineVisuals stays null and hasMachineVisuals is false, so OnEnable skips
    // visuals initialisation.
    instance.myVisuals = typeData.rawBuilderPrefab as MachineVisuals<T, V>;
    ref StreamedMachineData<T, V> data = ref instance.unbuiltData;
    data.machineVisuals = (MachineVisuals<T, V>) null;
    data.hasMachineVisuals = false;
    data.myInstRef = MachineInstanceRef<T>.INVALID_REFERENCE;
    data.type = typeData;
    data.streamedInstance = (ITypedStreamedMachineInstance<T, V>) instance;
    data.commonData.inEraseHighlight = false;
    data.commonData.type = (BuilderInfo) typeData;
    data.commonData.markedForDestruction = false;
    data.commonData.isBuilding = false;
    data.commonData.meshVisible = false;
    data.commonData.machineStatus = 0;
    data.commonData.isOnState = MachineIsOnState.All;
    // 0 selects the first variation when the type has variations; -1 otherwise.
    data.commonData.variationIndex = ((BuilderInfo) instance.myVisuals.MyType).hasVariations ? 0 : -1;
    // A caller-supplied hologram is reused as is; otherwise a fresh one is created. Either way it
    // is pointed back at this instance and its preview flag is cleared.
    if (hologramData == null)
      data.hologramData = new StreamedHologramData((BuilderInfo) typeData);
    else
      data.hologramData = hologramData;
    data.hologramData.streamedInstanceRef = data.streamedInstance;
    data.hologramData.hasHologramPreview = false;
    return instance;
  }

  public MachineBasedLogisticsObject GetLogisticsObject() => (MachineBasedLogisticsObject) this.myVisuals;

  public void SetErasingStatus(bool isErasing)
  {
    // Unbuilt instances have no slot and ignore erase highlighting.
    if (this.index < 0)
      return;
    ref StreamedMachineData<T, V> data = ref this.arrayRef[this.index];
    ref StreamedMachineCommonData common = ref data.commonData;
    // No-op when the state is unchanged, which avoids redundant material swaps.
    if (common.inEraseHighlight == isErasing)
      return;
    common.inEraseHighlight = isErasing;
    // Meshes show only when the machine is neither building nor being erased.
    bool showMeshes = !common.isBuilding && !isErasing;
    // Continues when entering erase, or when leaving erase changes the mesh flag. Example: not
    // building, leaving erase, showGPUIMeshes false gives showMeshes true, which differs, so the
    // material is restored to None.
    if (!(isErasing || showMeshes != common.showGPUIMeshes))
      return;
    common.showGPUIMeshes = showMeshes;
    data.hologramData.SetMaterial(isErasing ? StreamedHologramData.MaterialType.Deconstruct : StreamedHologramData.MaterialType.None, false, false, true);
    data.hologramData.SyncHologramTransform(false, true);
    // High-voltage cables also have a separate mesh held by HvcMeshManager, keyed by instance id,
    // so its material is switched as well.
    if (data.myInstRef._typeIndex != MachineTypeEnum.HighVoltageCable)
      return;
    HvcMeshManager.instance.SetMaterialForCableMesh(isErasing, data.myInstRef._instanceId);
  }

  public ref StreamedMachineCommonData GetCommonData()
  {
    // Returns a ref into whichever storage backs this instance, so callers write straight through
    // it.
    return ref this.index < 0 ? ref this.unbuiltData.commonData : ref this.arrayRef[this.index].commonData;
  }

  public ref StreamedMachineData<T, V> GetStreamedDataRef()
  {
    return ref this.index < 0 ? ref this.unbuiltData : ref this.arrayRef[this.index];
  }

  public void OnBuild(ref StreamedMachineCommonData commonData)
  {
    // Uses Unity's null check, so a destroyed visuals object is skipped.
    if (!((UnityEngine.Object) this.myVisuals != (UnityEngine.Object) null))
      return;
    this.myVisuals.OnBuild();
  }

  public void OnDisable(ref StreamedMachineData<T, V> visualsData)
  {
    // The outline is dropped before index is cleared, because SetOutline returns early once index
    // is negative.
    if (visualsData.commonData._usingOutline)
      this.SetOutline(false);
    this.myVisuals = (MachineVisuals<T, V>) null;
    this.index = -1;
    this.arrayRef = (StreamedMachineData<T, V>[]) null;
  }

  public void OnEnable(ref StreamedMachineData<T, V> visualsData)
  {
    if (!visualsData.hasMachineVisuals)
      return;
    // Slot-backed instances get full visuals initialisation; unbuilt ones only set up holograms.
    if (this.index >= 0)
      this.myVisuals.InitForNewVisuals(ref visualsData);
    else
      this.myVisuals.InitForJustHolograms(ref visualsData);
  }

  public void RenderOutline()
  {
    if (this.index < 0)
      return;
    // The slot's RenderOutline sets shouldRenderOutline only when the type has baked outline info.
    this.GetStreamedDataRef().RenderOutline();
  }

  public void SetOutline(bool on)
  {
    if (this.index < 0)
      return;
    ref bool usingOutline = ref this.GetCommonData()._usingOutline;
    // _usingOutline tracks registration, so repeated calls never register or unregister with the
    // outline camera twice.
    if (usingOutline == on)
      return;
    usingOutline = on;
    Player.instance.outlinePrePassCam.SetTargetOutlineable((IStreamedMachineInstance) this, on, false);
  }

  public bool UpdateMaterialPropVariations(ref StreamedMachineCommonData commonData)
  {
    MachineInstanceRef<T> myInstRef = this.GetStreamedDataRef().myInstRef;
    float newW = 0.0f;
    // Computes the material w component per machine type. Conveyors return false without touching
    // the props, and any other type uses 0.
    switch (myInstRef._typeIndex)
    {
      case MachineTypeEnum.Conveyor:
        return false;
      case MachineTypeEnum.TransitDepot:
        ref TransitDepotInstance depot = ref this.GetStreamedDataRef().myInstRef.Cast<TransitDepotInstance>().Get();
        // Encodes both lifts in one value: left and right waiting gives 2, left only gives 3,
        // right only gives 1, neither gives 0.
        bool rightWaiting = depot.liftStateRight == TransitDepotInstance.LiftState.WaitingBottomWithCarts;
        if (depot.liftStateLeft == TransitDepotInstance.LiftState.WaitingBottomWithCarts)
          newW = rightWaiting ? 2f : 3f;
        else
          newW = rightWaiting ? 1f : 0.0f;
        break;
      case MachineTypeEnum.Accumulator:
        ref AccumulatorInstance accumulator = ref this.GetStreamedDataRef().myInstRef.Cast<AccumulatorInstance>().Get();
        // Fill fraction. Example: 250 stored of 1000 capacity gives 0.25.
        newW = accumulator.storedEnergy / (float) accumulator.maxCapacity;
        break;
    }
    return this.UpdateMaterialProps(ref commonData, newW);
  }

  protected bool UpdateMaterialProps(ref StreamedMachineCommonData commonData, float newW = 0.0f)
  {
    this.GetStreamedDataRef().myInstRef.Get();
    ref Vector4 props = ref commonData.materialPropState;
    float isOnMaterialProp = commonData.GetIsOnMaterialProp();
    // Packs x as the is-on material flag (0 or 1), y as machineStatus, z as 0 and w as newW. It
    // writes and flags the type's updatedMaterialProps only when x, y or w differ, and returns
    // whether it did.
    bool changed = (double) props.y != (double) commonData.machineStatus || (double) props.x != (double) isOnMaterialProp || (double) props.w != (double) newW;
    if (changed)
    {
      props.x = commonData.GetIsOnMaterialProp();
      props.y = (float) commonData.machineStatus;
      props.z = 0.0f;
      props.w = newW;
      commonData.materialPropState = props;
      commonData.type.updatedMaterialProps = true;
    }
    return changed;
  }
}
