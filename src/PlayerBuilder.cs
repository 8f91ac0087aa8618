/*
 * Runs the player's construction tool every frame. It casts rays from the camera to find an aim
 * point and the machine under the crosshair. It places the active builder's hologram on the voxel
 * grid using several snapping strategies, keeps a highlighted set of machines to erase, and turns
 * input into rotate, build, erase and eyedropper actions. Update calls UpdateRaycasts,
 * UpdatePlacement and ProcessInput in that order, so placement reads this frame's hit data and
 * input acts on the placement just computed. Builds and erases leave this class as network actions
 * sent through NetworkMessageRelay. Eyedropper state can replace the toolbar's BuilderInfo as the
 * active one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using FMODUnity;
using UnityEngine;
using static WELVEREL_Utils;
using UnityEngine.Serialization;
using UnityEngine.Windows;
using Multiplayer.Actions.NetworkActions;

/// <summary>
/// Central MonoBehaviour for placing and erasing. Each concrete builder is wired in the inspector.
/// The class keeps per-frame aim, snap and erase state in fields that the properties below expose
/// to other systems.
/// </summary>
public class PlayerBuilder : MonoBehaviour {

  /// <summary>
  /// Builder components assigned in the inspector. GetBuilderForType maps a BuilderInfo.BuilderType
  /// onto these fields, so an empty slot makes that lookup return null for its type.
  /// </summary>
  [HeaderAttribute("Builders")] [SerializeField] ConveyorBuilder _conveyorBuilder;
  [SerializeField] DrillBuilder _drillBuilder;
  [SerializeField] ResearchCoreBuilder _researchCoreBuilderBuilder;
  [SerializeField] HighVoltageCableBuilder _hvcBuilder;
  [Space(10)][SerializeField] private Camera cam;
  [SerializeField] MachineInstanceDefaultBuilder _machineInstanceDefaultBuilder;
  [SerializeField] StairsBuilder _stairBuilder;
  [SerializeField] MassTransitBuilder _massTransitBuilder;

  /// <summary>
  /// Mask for the main aim raycast and for the downward ground cast in AlignToGround.
  /// </summary>
  [HeaderAttribute("Masks")] [SerializeField] LayerMask _defaultMask;
  [SerializeField] WaterWheelBuilder _waterWheelBuilder;
  /// <summary>
  /// Colliders of snap points. UpdateRaycasts collects every hit on this mask, but only while the
  /// current builder reports needsSnapRaycasts.
  /// </summary>
  [SerializeField] LayerMask _snapMask;
  [SerializeField] PowerGeneratorBuilder _powerGeneratorBuilder;

  public LayerMask defaultMask => _defaultMask;
  [SerializeField] ThirdPersonCameraController _overheadController;
  [SerializeField] ExplosiveBuilder _explosiveBuilder;
  [SerializeField] StructureBuilder _structureBuilder;
  [SerializeField] MultiPlaceBuilder _multiPlaceBuilder;
  public ThirdPersonCameraController overheadController => _overheadController;
  public LayerMask snapMask => _snapMask;
  /// <summary>
  /// Switched to Deconstruction by the erase toggle. It returns to Construction through
  /// ExitEraseMode or whenever Update sees a different BuilderInfo.
  /// </summary>
  ConstructionMode _constructionMode = ConstructionMode.Construction;
  public enum ConstructionMode { Construction, Deconstruction }
  public ConstructionMode CurrentConstructionMode => _constructionMode;
  /// <summary>
  /// Used by CheckTargetLogisticsObject with triggers included, and by HasTargetDeconstructable
  /// with triggers ignored, to find the machine being looked at.
  /// </summary>
  [SerializeField] LayerMask buildableMask;
  [SerializeField] LayerMask _buildingIntersectionMask;
  public LayerMask BuildingIntersectionMask => _buildingIntersectionMask;
  /// <summary>
  /// TogglePerspective in ProcessInput only flips between FirstPerson and OverheadDrone. Code paths
  /// that test ThirdPerson treat it the same as FirstPerson.
  /// </summary>
  Perspective _currentPerspective = Perspective.FirstPerson;
  public enum Perspective { FirstPerson, ThirdPerson, OverheadDrone }
  public Perspective CurrentPerspective => _currentPerspective;

  [HeaderAttribute("UI")] [SerializeField] BuilderUI _builderUI;
  private Vector3 _cameraDirection;
  private Vector3 _cameraOrigin;
  private RaycastHit _raycastHit;
  public Vector3 CameraDirection => _cameraDirection;
  public Vector3 CameraOrigin => _cameraOrigin;
  public RaycastHit CurrentRaycastHit => _raycastHit;
  public ConstructableCursorUI CursorUI => UIManager.instance.hud.constructableCursor;
  public BuilderUI BuilderUI => _builderUI;
  bool _hasRaycastHit;

  /// <summary>
  /// Also the length of the main aim ray. When nothing is hit, the aim point is placed exactly this
  /// far along the view direction.
  /// </summary>
  [HeaderAttribute("Ranges")] [SerializeField] float _buildAimRange; // aka, increase this value to build further
  [SerializeField] float _defaultBuildingInteractionRange;
  public bool HasRaycastHit => _hasRaycastHit;
  public float BuildAimRange => _buildAimRange;
  /// <summary>
  /// Chooses the longer erase-style reach when the hologram is a transit cable, when the replace
  /// tool is selected, or in any mode other than Construction. Otherwise it returns the default
  /// interaction range. The checks return early, so their order only matters for readability.
  /// </summary>
  public float InteractionAimRange {
    get {
      if (_currentBuildableHologram != null && _currentBuildableHologram.type.GetInstanceType() == MachineTypeEnum.TransitCable)
        return _eraseModeInteractionRange;
      
      if (ReplaceTool.IsSelected)
        return _eraseModeInteractionRange;


      if (CurrentConstructionMode != ConstructionMode.Construction )
        return _eraseModeInteractionRange;

      return _defaultBuildingInteractionRange;
    }
  }

  /// <summary>
  /// Filled by RaycastAll only on frames when the builder needs snap raycasts. On other frames it
  /// keeps the previous array, which the GetNearestSnapHit methods then read.
  /// </summary>
  RaycastHit[] _allSnapRaycastHits;
  [SerializeField] float _eraseModeInteractionRange;
  /// <summary>
  /// Compared against a squared distance in DeconstructionUpdate. The default 0.15 means the hit
  /// point must move about 0.39 world units (the square root of 0.15) before a drag becomes an
  /// erase box.
  /// </summary>
  [SerializeField] float _eraseBoxDragAmountToStart = 0.15f;
  bool _hasSnapRaycastHit;
  bool _usingSnapping;
  public bool HasSnapRaycastHit => _hasSnapRaycastHit;
  public Vector3 SnapBoxDimensions => _snapBoximensions;
  public Vector3 SnapBoxPosition => _snapBoxPosition;
  public Quaternion SnapBoxRotation => _snapBoxRotation;
  public bool UsingSnapping => _usingSnapping;
  /// <summary>
  /// True while the drag-to-erase box is active. It is set in DeconstructionUpdate once the drag
  /// threshold is passed, and cleared by ProcessInput on release, cancel or leaving erase mode.
  /// </summary>
  bool _usingEraserBox;
  public bool UsingEraserBox => _usingEraserBox;
  Bounds _eraserBoxBounds;
  /// <summary>
  /// Set when the player cancels an active erase box. It blocks all erase highlighting until the
  /// erase input is released, at which point ProcessInput clears it.
  /// </summary>
  bool _cancelErase;
  /// <summary>
  /// Previous-frame copy of _usingEraserBox. It lets DeconstructionUpdate fix the box origin only
  /// on the first frame of a drag.
  /// </summary>
  bool _wasUsingEraserBox;
  Vector3 _eraserBoxOrigin;
  /// <summary>
  /// Set by ProcessInput while erase is held and mass erasing is allowed. It starts the wait for
  /// the drag threshold.
  /// </summary>
  bool _beginUsingEraserBox;
  /// <summary>
  /// A world-space hit point despite its name. It records where the press began on a machine so the
  /// drag distance can be measured from there.
  /// </summary>
  Vector3 _eraseBoxStartingVoxel;
  bool _wasBeginningToUseEraserBox;
  /// <summary>
  /// True when the press started on a machine. That machine then stays the box origin instead of
  /// being replaced by whatever is under the crosshair on the first box frame.
  /// </summary>
  bool _eraserBoxCapturedStartingMachine;
  /// <summary>
  /// Position, size and rotation of the machine currently snapped against. They are rewritten each
  /// time a snap branch in SnapPlacement chooses a target, and are exposed for visuals.
  /// </summary>
  Vector3 _snapBoximensions = Vector3.one;
  Vector3 _snapBoxPosition = Vector3.zero;
  Quaternion _snapBoxRotation = Quaternion.identity;
  public Bounds EraserBoxBounds => _eraserBoxBounds;
  /// <summary>
  /// Machine whose footprint anchors the erase box. When it is invalid, the box is anchored at a
  /// bare point instead.
  /// </summary>
  GenericMachineInstanceRef _eraserBoxOriginGridObj = GenericMachineInstanceRef.INVALID_REFERENCE;
  Vector3 _raycastHitPos = Vector3.zero;
  public Vector3 raycastHitPos => _raycastHitPos;
  Vector3 playerCastSource = Vector3.zero;
  /// <summary>
  /// Aim target recorded just before and just after the snapping logic in SnapPlacement runs.
  /// </summary>
  Vector3 originalSnapLocation = Vector3.zero;
  Vector3 newSnapLocation = Vector3.zero;
 StreamedHologramData _currentBuildableHologram;
  public StreamedHologramData CurrentBuildableHologram => _currentBuildableHologram;
  /// <summary>
  /// Returns a reference into the current builder's own placement, so SetBottomCenter and
  /// SetTransformData calls through it move the builder's placement directly. Callers must have a
  /// builder; check HasBuilder before use.
  /// </summary>
  public ref GridInfo CurrentGridPlacementInfo => ref _currentBuilder.curGridPlacement;
  /// <summary>
  /// Machines currently highlighted for erasing, in the order they will be sent. ProcessInput
  /// inserts tracked cables at the front before sending.
  /// </summary>
  List<GenericMachineInstanceRef> targetDeconstructables = new List<GenericMachineInstanceRef>();
  /// <summary>
  /// Transit cables highlighted because a depot or pole in the selection connects to them. They are
  /// kept apart so the highlight diff can treat them separately.
  /// </summary>
  readonly HashSet<MachineInstanceRef<TransitCableInstance>> targetDeconstructableCables = new HashSet<MachineInstanceRef<TransitCableInstance>>();
  readonly HashSet<GenericMachineInstanceRef> targetDeconstructableDependencies = new HashSet<GenericMachineInstanceRef>();

  /// <summary>
  /// Scratch sets rebuilt each frame with this frame's erase candidates. ReplaceMaterialHighlights
  /// compares them against the current targets and then copies them in.
  /// </summary>
  readonly HashSet<GenericMachineInstanceRef> _newOverlapSet = new HashSet<GenericMachineInstanceRef>();
  readonly HashSet<MachineInstanceRef<TransitCableInstance>> _newCableSet = new HashSet<MachineInstanceRef<TransitCableInstance>>();


  /// <summary>
  /// The interaction ref is reset at the start of every CheckTargetLogisticsObject. The
  /// snap-against ref is only replaced on a hit, or cleared on a miss in first-person or
  /// third-person view, so in overhead view it keeps its last value.
  /// </summary>
  GenericMachineInstanceRef _targetInteractionMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
  GenericMachineInstanceRef _targetSnapAgainstMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
  public GenericMachineInstanceRef TargetSnapAgainstMachineRef => _targetSnapAgainstMachineRef;
  public GenericMachineInstanceRef TargetInteractionMachineRef => _targetInteractionMachineRef;
  /// <summary>
  /// BuilderInfo seen on the previous frame, taken from the toolbar or the eyedropper. Update
  /// compares it by reference to detect a switch and rebuild the builder.
  /// </summary>
  BuilderInfo _lastBuilderInfo;
  public BuilderInfo CurrentBuilderInfo => _lastBuilderInfo;

  ProceduralBuilder _currentBuilder;
  public ProceduralBuilder CurrentBuilder => _currentBuilder;

  /// <summary>
  /// Grid minimum of the last placement sent by OnBuild. The hologram stays hidden while the cursor
  /// is near it and the new spot is invalid.
  /// </summary>
  Vector3Int _lastBuildPos;

  public Quaternion CurrentRotation => _currentRotation;
  Quaternion _currentRotation = Quaternion.identity;

  /// <summary>
  /// Yaw in degrees. ProcessInput keeps it at 0, 90, 180 or 270 by adding 90 or 270 modulo 360.
  /// </summary>
  int _yawRotation = 0;
  public Vector3 CurrentAimTarget { get => _currentAimTarget; set => _currentAimTarget = value; }
  public Vector3 CurrentAimNormal => _currentAimNormal;
  Vector3 _currentAimTarget = Vector3.zero;
  Vector3 _currentAimNormal = Vector3.up;

  FaceSnapping _faceSnapping;

  bool SmartSnapEnabled => SettingsMenu.smartSnapEnabled;

  [HeaderAttribute("Debug")][SerializeField] bool DEBUG_drawFaceSnapBoxOriginal;
  [SerializeField] bool DEBUG_drawFaceSnapBoxRotated;
  [SerializeField] bool DEBUG_drawFaceSnapBoxRayOriginal;
  [SerializeField] bool DEBUG_drawFaceSnapBoxRayRotated;
  public int CurrentYawRotation { get => _yawRotation; set => _yawRotation = value; }
  /// <summary>
  /// True when a builder is active or the player is erasing. Plain construction mode with nothing
  /// in hand is excluded.
  /// </summary>
  public bool InAContructionMode => HasBuilder || CurrentConstructionMode == ConstructionMode.Deconstruction;
  public bool InEraseMode => CurrentConstructionMode == ConstructionMode.Deconstruction;
  /// <summary>
  /// Needs both a builder and its hologram. A builder whose hologram was cleaned up does not count
  /// as active.
  /// </summary>
  public bool HasBuilder => _currentBuilder != null && _currentBuildableHologram != null;
  public bool CanHideBuilder => !HasBuilder || _currentBuilder.canHideBuilder;

  BuilderInfo.BuildMode _currentBuildMode = BuilderInfo.BuildMode.Default;
  public BuilderInfo.BuildMode CurrentBuildMode => _currentBuildMode;
  /// <summary>
  /// True when the aim ray hit a surface whose normal is within about 18 degrees of straight up (a
  /// dot product above 0.95), no machine is targeted for snapping or interaction, and
  /// VoxelManager's check succeeds for the voxel at the hit point. AlignToGrid passes the negation
  /// of this into GetNearestBottomCenter.
  /// </summary>
  public bool HitTerrain =>
    HasRaycastHit
    && Vector3.Dot(_currentAimNormal, Vector3.up) > 0.95f
    && !_targetSnapAgainstMachineRef.IsValid()
    && !_targetInteractionMachineRef.IsValid()
    && VoxelManager.instance.CheckVoxel(GetVoxel(raycastHitPos));

  public int MassTransitCableId => _massTransitBuilder.cableDef.uniqueId;

  /// <summary>
  /// FaceSnapping holds the smart-snap logic that SnapPlacement tries before regular grid snapping.
  /// </summary>
  void Awake() {
    _faceSnapping = new FaceSnapping();
  }

  /// <summary>
  /// Makes a change to the multi-place setting cycle the build mode at once. The callback is
  /// removed in OnDestroy.
  /// </summary>
  private void OnEnable() {
    SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.MultiPlaceEnabled, ToggleBuildMode);
  }


  /// <summary>
  /// Does nothing during flow transitions. Otherwise it picks the active BuilderInfo, then runs
  /// raycasts, placement and input in the order they depend on each other.
  /// </summary>
  protected void Update() {
    if (FlowManager.isTransitioning)
      return;

    BuilderInfo morph;
    // While the eyedropper holds a building, its copied BuilderInfo overrides the toolbar
    // selection. In every other eyedropper state the toolbar's selection is used.
    morph = (_currentEyeDropState == EEyeDropState.Building) ?
      morph = CurrentEyeDropContent.BuilderInfo
      : (morph = Player.instance.toolbar.selectedBuildableInfo);

    // ResetCurrentBuilder must run before _lastBuilderInfo is replaced, because it cleans up the
    // old builder's hologram. RefreshBuildMode then reads the new info to choose the next builder.
    if (morph != _lastBuilderInfo)
    {
      ResetCurrentBuilder();
      _lastBuilderInfo = morph;
      RefreshBuildMode();
      // switching builders will always go back to build mode
      // in case player was in the middle of erasing
      if (_constructionMode == ConstructionMode.Deconstruction) {
        _constructionMode = ConstructionMode.Construction;
      }
      UIManager.instance.variantsUI.Hide();
    }
    else if (_currentBuilder != null && _currentBuilder.hasVariations && !IsEyeDropping)
    {
      int varIndex = Player.instance.toolbar.selectedInfoVariation;
      if (_currentBuilder.currentVariationIndex != varIndex) {
        _currentBuilder.SetVariationIndex(varIndex);
      }
    }
    

    // Placement depends on this frame's raycasts, and input acts on the placement just computed,
    // so these three calls must stay in this order.
    UpdateRaycasts();
    UpdatePlacement();
    ProcessInput();

    if (Player.instance == null) {
      return;
    }
    Player.instance.builder.CursorUI.Refresh(false);
    
    // The two idle loops follow the mode. The build loop is also muted when no builder is active.
    Player.instance.audio.buildModeIdle.Mute = CurrentConstructionMode != ConstructionMode.Construction || _currentBuilder == null;
    Player.instance.audio.eraseModeIdle.Mute = CurrentConstructionMode != ConstructionMode.Deconstruction;
  }

  /// <summary>
  /// Releases the hologram in the same way ResetCurrentBuilder does, then removes the settings
  /// callback added in OnEnable.
  /// </summary>
  public void OnDestroy() {
    if (_currentBuilder != null) {
      _currentBuilder.CleanupInstance(ref _currentBuildableHologram);
      if (_currentBuildableHologram != null) {
        _currentBuildableHologram.AbandonHologramPreview();
        _currentBuildableHologram = null;
      }
    }
    SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.MultiPlaceEnabled, ToggleBuildMode);
  }

  #region CalcAim
  /// <summary>
  /// Refreshes the camera ray each frame. On a miss, the hit point becomes the far end of the ray,
  /// so placement always has a target point.
  /// </summary>
  void UpdateRaycasts() {
    _cameraDirection = cam.transform.forward;
    _cameraOrigin = cam.transform.position;

    if (Physics.Raycast(CameraOrigin, CameraDirection, out _raycastHit, _buildAimRange, defaultMask, QueryTriggerInteraction.Ignore)) {
      _hasRaycastHit = true;
      _raycastHitPos = _raycastHit.point;
    } else {
      _raycastHit = new RaycastHit();
      _hasRaycastHit = false;
      _raycastHitPos = CameraOrigin + _buildAimRange * CameraDirection;
    }

    if (HasBuilder && _currentBuilder.needsSnapRaycasts) {
      // AddAll is called on the snap cube pool right before the snapMask cast. The
      // GetNearestSnapHit methods later map these hits back to pool entries by collider instance
      // ID.
      FactorySimManager.instance.snapCubePool.AddAll();
      _allSnapRaycastHits = Physics.RaycastAll(CameraOrigin, CameraDirection, _buildAimRange, snapMask, QueryTriggerInteraction.Ignore);
      _hasSnapRaycastHit = _allSnapRaycastHits.Length > 0;
    }
    else {
      _hasSnapRaycastHit = false;
    }

    // Runs last because it can overwrite _raycastHit with a hit on a machine that has a face-snap
    // profile.
    CheckTargetLogisticsObject();
  }

  /// <summary>
  /// Resolves which machine is being interacted with and which one placement should snap against.
  /// The ray is the longer of twice the build range or the interaction range. For example, with a
  /// build range of 5 and an interaction range of 8, a machine hit at 7 becomes the interaction
  /// target. It keeps the snap target only if it has a face-snap profile; otherwise the snap ref is
  /// cleared because 7 exceeds 5.
  /// </summary>
  void CheckTargetLogisticsObject() {

    _targetInteractionMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;

    if (CurrentPerspective == Perspective.FirstPerson
        || CurrentPerspective == Perspective.ThirdPerson) {

      RaycastHit hitInfo;
      float rayDist = Max(_buildAimRange * 2f, InteractionAimRange);

      // Buildable colliders, triggers included, are tried first. The snapMask cast runs only if
      // that misses and the builder needs snap raycasts.
      if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hitInfo, rayDist, buildableMask, QueryTriggerInteraction.Collide)
        || _currentBuilder != null && _currentBuilder.needsSnapRaycasts && Physics.Raycast(cam.transform.position, cam.transform.forward, out hitInfo, rayDist, snapMask, QueryTriggerInteraction.Ignore)) {
        _targetSnapAgainstMachineRef = FindMachineRef(hitInfo.collider.gameObject);
        // When the collider is not directly a machine, the rootmost logistics object above it in
        // the transform hierarchy is used. Interaction and snap each take it only within their own
        // range.
        if (!_targetSnapAgainstMachineRef.IsValid()) {
          MachineBasedLogisticsObject mblo = FindRootmostMachineBasedLogisticsObject(hitInfo.collider.transform);
          if (hitInfo.distance <= InteractionAimRange) {
            _targetInteractionMachineRef = mblo != null ? mblo.MyGenericInstRef : GenericMachineInstanceRef.INVALID_REFERENCE;
          } else if (_targetInteractionMachineRef.IsValid()) {
            _targetInteractionMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
          }
          if (hitInfo.distance <= _buildAimRange) {
            _targetSnapAgainstMachineRef = mblo != null ? mblo.MyGenericInstRef : GenericMachineInstanceRef.INVALID_REFERENCE;
          }
        }
        if (_targetSnapAgainstMachineRef.IsValid()) {
          if (hitInfo.distance <= InteractionAimRange) {
            _targetInteractionMachineRef = _targetSnapAgainstMachineRef;
          }

          // Machines with a face-snap profile take over the main hit, even beyond build range.
          // SnapPlacement then works from the point on that machine, and the method returns with
          // the snap ref kept.
          if (_targetSnapAgainstMachineRef.MyBuilderInfo.GetFaceSnapDataProfile(_targetSnapAgainstMachineRef.GetCommonInfo().variationIndex) != null) {
            _raycastHit = hitInfo;
            _hasRaycastHit = true;
            _raycastHitPos = _raycastHit.point;
            return;
          }

          // Without a face-snap profile, a target beyond build range can still be interacted with
          // but is not snapped against.
          if (hitInfo.distance > _buildAimRange) {
            _targetSnapAgainstMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
            return;
          }
        }
      } else {
        // On a miss, a stale snap target is dropped. The interaction ref is already invalid from
        // the reset above.
        if (_targetSnapAgainstMachineRef.IsValid()) {
          _targetSnapAgainstMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
          return;
        }
      }
    }

    // In drone view there is no ray. The interaction target is whatever machine occupies the voxel
    // under the drone, and the snap target keeps its previous value.
    if (CurrentPerspective == Perspective.OverheadDrone) {
      GridManager grid = GridManager.instance;
      Vector3Int playerVoxel = GetVoxel(_overheadController.transform.position);

      grid.TryGetMachine(playerVoxel, out _targetInteractionMachineRef);
    }

  }
  #endregion
  #region UpdatePlacement

  /// <summary>
  /// The hologram may be hidden while erasing or while the take-resources box is in use. The
  /// placement's old grid minimum is captured first so a move of the hologram can trigger a sound
  /// after the builder updates.
  /// </summary>
  void UpdatePlacement() {
    bool permitHide = CurrentConstructionMode != ConstructionMode.Construction || Player.instance.interaction.usingTakeResourcesBox;

    // update ghost will hide/show hologram if player enters/exits ereasing mode
    // use old snap position for this
    Vector3Int oldSnapPosition = HasBuilder ? CurrentGridPlacementInfo.MinInt : Vector3Int.zero;

    if (_currentBuilder != null) {
      // Visibility is updated before placement so entering or leaving erase mode hides or shows
      // the hologram at its old spot.
      _currentBuilder.UpdatePlaceableInstanceVisibility(!permitHide, _lastBuilderInfo, ref _currentBuildableHologram);

    }

    switch (CurrentConstructionMode) {
      case ConstructionMode.Construction:
      if (HasBuilder) {
        GridAlignedUpdatePlacement();
      } else {
        FreeformUpdatePlacement();
      }
      // Any erase highlights left from deconstruction are cleared every construction frame.
      ClearOldMaterialHighlights();
      break;
      case ConstructionMode.Deconstruction:
      DeconstructionUpdate();
      break;
    }

    if (HasBuilder) {
      _currentBuilder.OnUpdate();
      // The hologram is read back after OnUpdate because the builder owns it and may have replaced
      // it.
      _currentBuildableHologram = _currentBuilder.myHolo;

      if (_currentBuildableHologram != null) {
        Vector3Int currSnapPosition = CurrentGridPlacementInfo.MinInt;
        // Once true after a build, recentlyBuilt stays true only while the hologram is invalid and
        // within a grid distance of 5 of the last build. When either condition fails it becomes
        // false and stays false until the next OnBuild, so the hologram reappears.
        if (_currentBuilder.recentlyBuilt) {
          _currentBuilder.recentlyBuilt = (!_currentBuildableHologram.isValidBuild && GridDistance(currSnapPosition, _lastBuildPos) < 5);
        }
        _currentBuildableHologram.ShowUnbuilt(false, false);
        _currentBuildableHologram.SetHologramVisibility(!_currentBuilder.recentlyBuilt);

        if (GridDistance(currSnapPosition, oldSnapPosition) > 0)
          Player.instance.audio.moveBuildingOnGrid.PlayRandomClip(true);
      }
    }
  }

  /// <summary>
  /// Used when no builder is active. It aims at the hit point and normal, or at the far end of the
  /// ray with an up normal. In drone view it aims at the voxel under the drone, rounded to the grid
  /// through GetVoxel and FromVoxel.
  /// </summary>
  void FreeformUpdatePlacement() {
    if (CurrentPerspective == Perspective.FirstPerson
        || CurrentPerspective == Perspective.ThirdPerson) {
      Vector3 pos = cam.transform.forward * _buildAimRange + cam.transform.position;
      Vector3 normal = Vector3.up;
      if (HasRaycastHit) {
        if (CurrentRaycastHit.collider != null) {
          pos = CurrentRaycastHit.point;
          normal = CurrentRaycastHit.normal;
        }
      }
      _currentAimTarget = pos;
      _currentAimNormal = normal;
    }
    else {
      _currentAimTarget = FromVoxel(GetVoxel(_overheadController.transform.position));
      _currentAimNormal = Vector3.up;
    }
  }

  /// <summary>
  /// Only first-person and third-person views refresh the aim normal from the hit; drone view keeps
  /// the previous normal. _usingSnapping is reset here and set again only by a snap branch that
  /// finds a target.
  /// </summary>
  void GridAlignedUpdatePlacement() {
    Vector3 normal = Vector3.up;

    if (CurrentPerspective == Perspective.FirstPerson
        || CurrentPerspective == Perspective.ThirdPerson) {
      if (HasRaycastHit) {
        if (CurrentRaycastHit.collider != null) {
          normal = CurrentRaycastHit.normal;
        }
      }
      _currentAimNormal = normal;
    }

    _usingSnapping = false;
    if (HasBuilder) {
      AlignToGrid();
      SnapPlacement();
    }
  }

  /// <summary>
  /// When the aim ray hit nothing, ground alignment is tried from the ray's far end first.
  /// Otherwise the aim target becomes the grid bottom centre nearest the origin, where the last
  /// argument is the negation of HitTerrain.
  /// </summary>
  void AlignToGrid() {
    Vector3 origin;
    if (CurrentPerspective == Perspective.FirstPerson || CurrentPerspective == Perspective.ThirdPerson) {
      origin = _raycastHitPos;
    } else {
      origin = _overheadController.transform.position;
    }
    if (!HasRaycastHit && AlignToGround(_raycastHitPos)) {
      return;
    }
    _currentAimTarget = GetNearestBottomCenter(CurrentGridPlacementInfo, origin, !HitTerrain);
  }

  /// <summary>
  /// Casts down from the point for twice the build range. It accepts the ground only if a point
  /// half the placement's height above it lands above the bottom of the main camera's viewport. For
  /// example, a placement 3 voxels tall tests the ground point raised by 1.5. It returns false when
  /// smart snap or the BuilderInfo's alignToTerrain flag is off.
  /// </summary>
  bool AlignToGround(Vector3 origin) {
    bool rc = false;
    
    if (SmartSnapEnabled && _lastBuilderInfo.alignToTerrain) {
      RaycastHit hit;
      if (Physics.Raycast(origin, Vector3.down, out hit, _buildAimRange * 2.0f, defaultMask, QueryTriggerInteraction.Ignore)) {
        Vector3 hitPoint = Camera.main.WorldToViewportPoint(hit.point + CurrentGridPlacementInfo.Dimensions.y * 0.5f * Vector3.up);
        if (hitPoint.y > 0.0f) {
          _currentAimTarget = GetNearestBottomCenter(CurrentGridPlacementInfo, hit.point, false);
          rc = true;
        }
      }
    }
    return rc;
  }

  /// <summary>
  /// Turns the grid-aligned aim into a snapped placement. It follows one of three paths: snap to
  /// the targeted machine (face snap first, then SnapToTarget); if the placement is blocked, snap
  /// to the machine at the hit voxel, the nearest machine on the hit layer, or the raw voxel face;
  /// or leave the placement as it is when it is already buildable. It only runs in first-person and
  /// third-person views and only when the builder allows snapping.
  /// </summary>
  void SnapPlacement() {
    if (!_currentBuilder.allowSnapping)
      return;

    if (CurrentPerspective == Perspective.FirstPerson || CurrentPerspective == Perspective.ThirdPerson) {
      ref GridInfo curGridInfo = ref CurrentGridPlacementInfo;
      Vector3Int curDimensions = curGridInfo.Dimensions;
      GridManager grid = GridManager.instance;

      originalSnapLocation = _currentAimTarget;

      // The BuilderInfo's rotated offset is removed so the placement's own bottom centre, not its
      // pivot, lines up with the aim.
      _currentAimTarget -= CurrentBuilderInfo.GetRotatedOffsetFromBottomCenter(ref curGridInfo);

      // When the normal points downward, for example on a ceiling, the placement's top is put at
      // the aim so it hangs below the surface.
      if (_currentAimNormal.y >= 0.0f) {
        SetBottomCenter(ref curGridInfo, _currentAimTarget);
      } else {
        SetTopCenter(ref curGridInfo, _currentAimTarget);
      }

      _currentAimTarget = curGridInfo.BottomCenter;

      if (HasRaycastHit && _targetSnapAgainstMachineRef.IsValid()) {
        GridInfo hitGridInfo = _targetSnapAgainstMachineRef.MyGridInfo;

        _usingSnapping = true;
        _snapBoxPosition = hitGridInfo.BottomCenter;
        _snapBoximensions = hitGridInfo.Dimensions;
        _snapBoxRotation = Quaternion.identity;
        bool regularSnap = true;

        // SMARTSNAP
        if (SmartSnapEnabled && 
              _targetSnapAgainstMachineRef.MyBuilderInfo.GetFaceSnapDataProfile(_targetSnapAgainstMachineRef.GetCommonInfo().variationIndex) != null 
              && CurrentBuilderInfo.GetObjectType(CurrentBuilder.currentVariationIndex) != BuilderInfo.SnapObjectType.None) {
          if (_faceSnapping.FaceSnap()) {
            regularSnap = false;
          }
        }

        if (regularSnap) {

          // Equal sizes with a square footprint can snap straight along the hit normal.
          if (hitGridInfo.Dimensions == curDimensions && curDimensions.x == curDimensions.z) {
            Vector3 snapDirection = _currentAimNormal;
            SnapToTarget(ref curGridInfo, ref hitGridInfo, _targetSnapAgainstMachineRef, snapDirection, SmartSnapEnabled);
          }

          // If Stacking 1x1 objects on larger ones
          else {
            // This only runs when the candidate placement is blocked. The voxels that
            // CheckBuildableAt reports are then searched for a better machine to snap against.
            if (!grid.CheckBuildableAt(curGridInfo, out List<Vector3Int> toCheck)) {

              // if you are hovering over a smaller voxel then the get and send the dir data
              Vector3 snapDirection = _currentAimNormal;

              // On a top face, the machine on the hit's layer whose bottom centre is closest to
              // the hit point becomes the snap target. The snap direction then points from that
              // machine to the hit. The layer is the hit's y rounded to the nearest integer, so a
              // hit at 2.4 matches voxels with y = 2.
              if (_currentAimNormal == Vector3.up) {

                GenericMachineInstanceRef nearestBottomMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
                float nearestBottomMachineSqrDistance = float.MaxValue;

                foreach (Vector3Int checkCoord in toCheck) {
                  if (!Mathf.Approximately(checkCoord.y, Mathf.RoundToInt(raycastHitPos.y))) {
                    continue;
                  }
                  GenericMachineInstanceRef checkMachine;
                  if (grid.TryGetMachine(checkCoord, out checkMachine)) {
                    float checkSqrDistance = SqrDistance(raycastHitPos, checkMachine.MyGridInfo.BottomCenter);
                    if (checkSqrDistance < nearestBottomMachineSqrDistance) {
                      nearestBottomMachine = checkMachine;
                      nearestBottomMachineSqrDistance = checkSqrDistance;
                    }
                  }
                }

                if (nearestBottomMachine.Verify()) {
                  hitGridInfo = nearestBottomMachine.MyGridInfo;
                  _snapBoxPosition = hitGridInfo.BottomCenter;
                  _snapBoximensions = hitGridInfo.Dimensions;
                  _snapBoxRotation = Quaternion.identity;

                  snapDirection = (raycastHitPos - _snapBoxPosition).normalized;
                }
              }

              SnapToTarget(ref curGridInfo, ref hitGridInfo, _targetSnapAgainstMachineRef, snapDirection, SmartSnapEnabled);
            } else if (SmartSnapEnabled && CurrentBuilderInfo.snapToBottomWhenNoGroundBelow && !grid.CheckBuildableSurfaceBelow(curGridInfo)) {
              SetBottomCenter(ref curGridInfo, new Vector3(_currentAimTarget.x, hitGridInfo.BottomCenter.y, _currentAimTarget.z));
              _currentAimTarget = curGridInfo.BottomCenter;
            }
          }
        }
      }
      // If you are not snapping to a buildable, then was your raycast hit a different valid object?
      else if (!grid.CheckBuildableAt(curGridInfo, out List<Vector3Int> validVoxels)) {

        // First, check if your hit object can snap -- then being close to an edge will snap you to it
        if (grid.TryGetMachine(GetVoxel(this._raycastHitPos), out GenericMachineInstanceRef snapToMachine)) {
          GridInfo hitGridInfo = snapToMachine.MyGridInfo;
          _usingSnapping = true;
          _snapBoxPosition = hitGridInfo.BottomCenter;
          _snapBoximensions = (Vector3)hitGridInfo.Dimensions;
          _snapBoxRotation = Quaternion.identity;

          Vector3 hitCenter = hitGridInfo.Center;
          Vector3Int hitGridDimensions = hitGridInfo.Dimensions;
          Bounds machineBounds = new Bounds(hitCenter, new Vector3(hitGridDimensions.x, hitGridDimensions.y, hitGridDimensions.z));
          Vector3 snapDirection = (raycastHitPos - snapToMachine.MyGridInfo.BottomCenter).normalized;

          Vector3 rayTargetDir = Player.instance.cam.transform.forward;
          playerCastSource = _cameraOrigin;
          if (machineBounds.IntersectRay(new Ray(playerCastSource, rayTargetDir), out float rayTargetDist)) {
            Vector3 rayTargetIntersection = playerCastSource + (rayTargetDir * rayTargetDist);
            snapDirection = (rayTargetIntersection - snapToMachine.MyGridInfo.Center).normalized;
          }
          SnapToTarget(ref curGridInfo, ref hitGridInfo, snapToMachine, snapDirection, SmartSnapEnabled);

        } else {
          // Same nearest-on-layer search as above, but over the voxels reported for the blocked
          // placement.
          GenericMachineInstanceRef nearestBottomMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
          float nearestBottomMachineSqrDistance = float.MaxValue;
          for (int checkIndex = 0; checkIndex < validVoxels.Count; checkIndex++) {
            Vector3Int checkPos = validVoxels[checkIndex];
            if (!Mathf.Approximately(checkPos.y, Mathf.RoundToInt(raycastHitPos.y))) {
              continue;
            }
            if (grid.TryGetMachine(checkPos, out snapToMachine)) {
              float checkSqrDistance = SqrDistance(raycastHitPos, snapToMachine.MyGridInfo.BottomCenter);
              if (checkSqrDistance < nearestBottomMachineSqrDistance) {
                nearestBottomMachine = snapToMachine;
                nearestBottomMachineSqrDistance = checkSqrDistance;
              }
            }
          }

          if (nearestBottomMachine.Verify()) {
            _usingSnapping = true;
            GridInfo hitGridInfo = nearestBottomMachine.MyGridInfo;
            _snapBoxPosition = hitGridInfo.BottomCenter;
            _snapBoximensions = hitGridInfo.Dimensions;
            _snapBoxRotation = Quaternion.identity;

            Vector3 snapDirection = (raycastHitPos - _snapBoxPosition).normalized;
            SnapToTarget(ref curGridInfo, ref hitGridInfo, nearestBottomMachine, snapDirection, SmartSnapEnabled);
          } else {
            // The corner is the voxel just behind the surface, 0.1 units against the normal.
            // FaceCheckCastBox refines the hit point and face normal for that one-voxel box. If it
            // fails, the original hit data is used.
            Vector3Int corner = GetVoxel(_raycastHitPos + (-_currentAimNormal)*0.1f);
            Vector3 dir = _currentAimNormal;
            Vector3 point = _raycastHitPos;
            if (!FaceCheckCastBox(corner, corner+Vector3Int.one, _cameraOrigin, _cameraDirection*_buildAimRange, out point, out dir)) {
              dir = _currentAimNormal;
              point = _raycastHitPos;
            }
            SnapToVolume(ref curGridInfo, corner, corner, dir, point);

            // After snapping to a bare voxel, builders that align to terrain are pulled down onto
            // the ground below the new target.
            if (_lastBuilderInfo.alignToTerrain) {
              AlignToGround(_currentAimTarget);
            }
          }
        }
      }

      newSnapLocation = _currentAimTarget;
    }
  }

  /// <summary>
  /// Places the current placement next to the inclusive voxel volume from minInt to maxInt, on the
  /// face selected by snapDirection. For example, min (2,0,3) and max (2,0,3) give hitDims (1,1,1).
  /// An upward y component of at least 0.5 picks the top. Otherwise the dominant horizontal axis
  /// picks right, left, front or back at ±0.5, then the bottom, and anything else falls back to the
  /// top rules.
  /// </summary>
  void SnapToVolume(ref GridInfo curGridInfo, Vector3Int minInt, Vector3Int maxInt, Vector3 snapDirection, Vector3 hitPos) {
    int offset = 0;
    Vector3Int newPos = minInt;
    bool offsetRootVolume = true;
    bool snappingAs1x1 = false;
    bool snappingRightLeft = false;
    bool snappingUpDown = false;
    Vector3Int hitDims = Vector3Int.one;
    hitDims += new Vector3Int(Mathf.Abs(maxInt.x - minInt.x), Mathf.Abs(maxInt.y - minInt.y), Mathf.Abs(maxInt.z - minInt.z));
    // Axes that the snapped direction does not run along are centred on the hit point. For
    // example, with a width of 3, newPos.x = 2 and hit.x = 5.2, RoundToInt(5.2 - 3.5) = 2, which
    // moves newPos.x to 4.
    Vector3 snapDirectionAxis = SnapToWorldAxis(snapDirection);
    bool alignZ = snapDirectionAxis.z == 0f;
    bool alignX = snapDirectionAxis.x == 0f;

    // x
    if (Abs(snapDirection.x) > Abs(snapDirection.z)) {
      snappingRightLeft = true;
    }
    // z
    else if (Abs(snapDirection.x) < Abs(snapDirection.z)) {
      snappingUpDown = true;
    }

    if (snapDirection.y >= 0.5f) {
      if (alignX) {
        newPos.x += RoundToInt(hitPos.x - (newPos.x + curGridInfo.Dimensions.x / 2f));
      }
      if (alignZ) {
        newPos.z += RoundToInt(hitPos.z - (newPos.z + curGridInfo.Dimensions.z / 2f));
      }

      // reset offset to 1 only if root gives us more than we need)
      if (offset > 1) {
        offset = 1;
      }

      // Whichever branch is taken, this equals hitDims.y, so the placement's minimum sits directly
      // on top of the volume.
      offset += hitDims.y > curGridInfo.Dimensions.y ? Mathf.Max(hitDims.y, curGridInfo.Dimensions.y) : Mathf.Min(hitDims.y, curGridInfo.Dimensions.y);
      if (!offsetRootVolume) {
        newPos.y += (offset + (minInt.y - curGridInfo.MinInt.y));
      }
      else {
        newPos.y += offset;
      }
    }
    // right
    else if (snapDirection.x >= 0.5f && snappingRightLeft) {
      if (alignZ) {
        newPos.z += RoundToInt(hitPos.z - (newPos.z + curGridInfo.Dimensions.z / 2f));
      }
      // Both branches give hitDims.x, so the placement starts just past the volume's maximum x
      // face.
      offset += hitDims.x > curGridInfo.Dimensions.x ? Mathf.Max(hitDims.x, curGridInfo.Dimensions.x) : Mathf.Min(hitDims.x, curGridInfo.Dimensions.x);
      if (!offsetRootVolume) {
        newPos.x += (offset + (minInt.x - curGridInfo.MinInt.x));
      }
      else {
        if (curGridInfo.Dimensions.z < hitDims.z) {
          // A placement narrower than the volume is clamped to stay within the volume's z span.
          newPos.z = Mathf.Clamp(curGridInfo.minPos.z, minInt.z, maxInt.z - curGridInfo.Dimensions.z + 1);
        }
        newPos.x += offset;
      }
    }
    // left
    else if (snapDirection.x <= -0.5f && snappingRightLeft) {
      if (alignZ) {
        newPos.z += RoundToInt(hitPos.z - (newPos.z + curGridInfo.Dimensions.z / 2f));
      }
      // Both branches give the placement's own width. For example, with a width of 2 and minInt.x
      // = 10, newPos.x becomes 8, so the placement spans 8 and 9, next to the volume.
      offset += hitDims.x > curGridInfo.Dimensions.x ? Mathf.Min(hitDims.x, curGridInfo.Dimensions.x) : Mathf.Max(hitDims.x, curGridInfo.Dimensions.x);

      if (!offsetRootVolume) {
        newPos.x -= (offset - (minInt.x - curGridInfo.MinInt.x));
      }
      else {
        if (curGridInfo.Dimensions.z < hitDims.z) {
          newPos.z = Mathf.Clamp(curGridInfo.minPos.z, minInt.z, maxInt.z - curGridInfo.Dimensions.z + 1);
        }
        newPos.x -= offset;
      }
    }
    // front
    else if (snapDirection.z >= 0.5f && snappingUpDown) {
      if (alignX) {
        newPos.x += RoundToInt(hitPos.x - (newPos.x + curGridInfo.Dimensions.x / 2f));
      }
      offset += hitDims.z > curGridInfo.Dimensions.z ? Mathf.Max(hitDims.z, curGridInfo.Dimensions.z) : Mathf.Min(hitDims.z, curGridInfo.Dimensions.z);
      if (!offsetRootVolume) {
        newPos.z += (offset + (minInt.z - curGridInfo.MinInt.z));
      }
      else {
        if (curGridInfo.Dimensions.x < hitDims.x) {
          newPos.x = Mathf.Clamp(curGridInfo.minPos.x, minInt.x, maxInt.x - curGridInfo.Dimensions.x + 1);
        }
        newPos.z += offset;
      }
    }
    // back
    else if (snapDirection.z <= -0.5f && snappingUpDown) {
      if (alignX) {
        newPos.x += RoundToInt(hitPos.x - (newPos.x + curGridInfo.Dimensions.x / 2f));
      }
      offset += hitDims.z > curGridInfo.Dimensions.z ? Mathf.Min(hitDims.z, curGridInfo.Dimensions.z) : Mathf.Max(hitDims.z, curGridInfo.Dimensions.z);
      if (!offsetRootVolume) {
        newPos.z -= (offset - (minInt.z - curGridInfo.MinInt.z));
      }
      else {
        if (curGridInfo.Dimensions.x < hitDims.x) {
          newPos.x = Mathf.Clamp(curGridInfo.minPos.x, minInt.x, maxInt.x - curGridInfo.Dimensions.x + 1);
        }
        newPos.z -= offset;
      }
    }
    else if (snapDirection.y <= -0.5f) {
      if (alignX) {
        newPos.x += RoundToInt(hitPos.x - (newPos.x + curGridInfo.Dimensions.x / 2f));
      }
      if (alignZ) {
        newPos.z += RoundToInt(hitPos.z - (newPos.z + curGridInfo.Dimensions.z / 2f));
      }
      if (offset > 1) {
        offset = 1;
      }
      // Both branches give the placement's own height, so its top touches the volume's bottom
      // face.
      offset += hitDims.y > curGridInfo.Dimensions.y ? Mathf.Min(hitDims.y, curGridInfo.Dimensions.y) : Mathf.Max(hitDims.y, curGridInfo.Dimensions.y);
      if (!offsetRootVolume) {
        newPos.y -= (offset - (minInt.y - curGridInfo.MinInt.y));
      }
      else {
        newPos.y -= offset;
      }
    }
    else {
      if (alignX) {
        newPos.x += RoundToInt(hitPos.x - (newPos.x + curGridInfo.Dimensions.x / 2f));
      }
      if (alignZ) {
        newPos.z += RoundToInt(hitPos.z - (newPos.z + curGridInfo.Dimensions.z / 2f));
      }
      if (offset > 1) {
        offset = 1;
      }
      offset += hitDims.y > curGridInfo.Dimensions.y ? Mathf.Max(hitDims.y, curGridInfo.Dimensions.y) : Mathf.Min(hitDims.y, curGridInfo.Dimensions.y);
      if (!offsetRootVolume) {
        newPos.y += (offset + (minInt.y - curGridInfo.MinInt.y));
      }
      else {
        newPos.y += offset;
      }
    }

    // The min corner is applied first, and the aim target is then read back as the new bottom
    // centre.
    curGridInfo.SetTransformData(newPos);
    _currentAimTarget = curGridInfo.BottomCenter;
  }

  // if you're going to improve machine snapping, it shall be in here
  void SnapToTarget(ref GridInfo curGridInfo, ref GridInfo hitGridInfo, in GenericMachineInstanceRef hitMachineRef, Vector3 snapDirection, bool tryAlignWithTarget = true) {

    // Vertical is tested first so horizontal X and Z exclude steep directions. Downward directions
    // are added to vertical afterwards. snappingRightLeft is true for any direction with a
    // non-zero x or z component.
    bool vertical = snapDirection.y >= 0.5f;
    bool horizontalX = !vertical && Abs(snapDirection.x) >= 0.5f;
    bool horizontalZ = !vertical && !horizontalX && Abs(snapDirection.z) >= 0.5f;
    vertical = vertical || snapDirection.y <= -0.5f;

    bool snappingRightLeft = snapDirection.x != 0f || !(snapDirection.z == 0f);

    bool sizeMatch = false;
    // When the touching faces are the same size, the placement starts from the target's minimum
    // corner and lines up flush with it. Otherwise it keeps its own minPos, and the difference
    // between the two minimums is added along the snap axis.
    if (tryAlignWithTarget) {
      if (vertical) {
        sizeMatch = curGridInfo.Dimensions.x == hitGridInfo.Dimensions.x && curGridInfo.Dimensions.z == hitGridInfo.Dimensions.z;
      } else if (horizontalX) {
        sizeMatch = curGridInfo.Dimensions.y == hitGridInfo.Dimensions.y && curGridInfo.Dimensions.z == hitGridInfo.Dimensions.z;
      } else if (horizontalZ)  {
        sizeMatch = curGridInfo.Dimensions.y == hitGridInfo.Dimensions.y && curGridInfo.Dimensions.x == hitGridInfo.Dimensions.x;
      }
    }

    Vector3Int newPos = hitGridInfo.MinInt;

    if (!sizeMatch) {
      newPos = curGridInfo.minPos;
    }

    int offset;

    // A gap equal to the larger clearance is kept only when both machines have one. The search for
    // a valid spot runs only when there is no such gap.
    int hitClearance = hitGridInfo.GridClearance;
    int ourClearance = curGridInfo.GridClearance;
    offset = (hitClearance > 0 && ourClearance > 0) ? Mathf.Max(hitClearance, ourClearance) : 0;
    bool canSnapMultipleUnits = offset == 0;

    if (snapDirection.y >= 0.5f) {

      // limit clearance only to vertical direction, +y; and not in mid air
      if (offset > 1) {
        offset = 1;
      }

      if (!sizeMatch) {
        // Without a size match, newPos.y ends at hit.min.y + hit height whatever the placement's
        // own y was. For example, a target at y = 4 with height 2 puts the placement at y = 6.
        offset += (hitGridInfo.MinInt.y - curGridInfo.MinInt.y);
      }

      offset += hitGridInfo.Dimensions.y;

      // apply a new, viable offset if max clearance leaves no space for us to snap
      if (canSnapMultipleUnits) {
        // With no clearance, the lowest step from 1 up to the full offset that passes
        // CheckBuildIsValid is used instead.
        offset = FindValidSnapAlongDirection(newPos, Vector3Int.up, offset, ref curGridInfo);
      }

      newPos.y += offset;

    }
    else if (snapDirection.x >= 0.5f ) {
      if (sizeMatch) {
        if (curGridInfo.Dimensions.z < hitGridInfo.Dimensions.z) {
          // The placement is clamped along z so a narrower placement stays within the target's
          // span.
          newPos.z = Mathf.Clamp(curGridInfo.minPos.z, hitGridInfo.MinInt.z, hitGridInfo.MaxInt.z - curGridInfo.Dimensions.z + 1);
        }
      }

      if (!sizeMatch) {
        offset += (hitGridInfo.MinInt.x - curGridInfo.MinInt.x);
      }

      offset += hitGridInfo.Dimensions.x;

      // apply a new, viable offset if max clearance leaves no space for us to snap
      if (canSnapMultipleUnits) {
        offset = FindValidSnapAlongDirection(newPos, Vector3Int.right, offset, ref curGridInfo);
      }

      newPos.x += offset;
    }
    else if (snapDirection.x <= -0.5f ) {
      if (sizeMatch) {
        if (curGridInfo.Dimensions.z < hitGridInfo.Dimensions.z) {
          newPos.z = Mathf.Clamp(curGridInfo.minPos.z, hitGridInfo.MinInt.z, hitGridInfo.MaxInt.z - curGridInfo.Dimensions.z + 1);
        }
      }

      if (!sizeMatch) {
        // Without a size match this works out to hit.min.x minus the placement's width. The
        // placement's max face then sits against the target's min face. Any clearance widens the
        // gap by that amount.
        offset -= (hitGridInfo.MinInt.x - curGridInfo.MinInt.x);
      } 

      offset += curGridInfo.Dimensions.x;

      // apply a new, viable offset if max clearance leaves no space for us to snap
      if (canSnapMultipleUnits) {
        offset = FindValidSnapAlongDirection(newPos, Vector3Int.left, offset, ref curGridInfo);
      }

      newPos.x -= offset;
    }
    else if (snapDirection.z >= 0.5f) {
      if (sizeMatch) {
        if (curGridInfo.Dimensions.x < hitGridInfo.Dimensions.x) {
          newPos.x = Mathf.Clamp(curGridInfo.minPos.x, hitGridInfo.MinInt.x, hitGridInfo.MaxInt.x - curGridInfo.Dimensions.x + 1);
        }
      }

      if (!sizeMatch) {
        offset += (hitGridInfo.MinInt.z - curGridInfo.MinInt.z);
      }

      offset += hitGridInfo.Dimensions.z;

      // apply a new, viable offset if max clearance leaves no space for us to snap
      if (canSnapMultipleUnits) {
        offset = FindValidSnapAlongDirection(newPos, Vector3Int.forward, offset, ref curGridInfo);
      }

      newPos.z += offset;
    }
    else if (snapDirection.z <= -0.5f) {
      if (sizeMatch) {
        if (curGridInfo.Dimensions.x < hitGridInfo.Dimensions.x) {
          newPos.x = Mathf.Clamp(curGridInfo.minPos.x, hitGridInfo.MinInt.x, hitGridInfo.MaxInt.x - curGridInfo.Dimensions.x + 1);
        }
      }

      if (!sizeMatch) {
        offset -= (hitGridInfo.MinInt.z - curGridInfo.MinInt.z);
      }

      offset += curGridInfo.Dimensions.z;

      // apply a new, viable offset if max clearance leaves no space for us to snap
      if (canSnapMultipleUnits) {
        offset = FindValidSnapAlongDirection(newPos, Vector3Int.back, offset, ref curGridInfo);
      }

      newPos.z -= offset;
    }
    else if (snapDirection.y <= -0.5f) {
      if (offset > 1) {
        offset = 1;
      }

      if (!sizeMatch) {
        offset -= (hitGridInfo.MinInt.y - curGridInfo.MinInt.y);
      }


      offset += curGridInfo.Dimensions.y;

      // apply a new, viable offset if max clearance leaves no space for us to snap
      if (canSnapMultipleUnits) {
        offset = FindValidSnapAlongDirection(newPos, Vector3Int.down, offset, ref curGridInfo);
      }

      newPos.y -= offset;
    }
    else {
      if (offset > 1) {
        offset = 1;
      }

      if (!sizeMatch) {
        offset += (hitGridInfo.MinInt.y - curGridInfo.MinInt.y);
      }

      offset += hitGridInfo.Dimensions.y;

      // apply a new, viable offset if max clearance leaves no space for us to snap
      if (canSnapMultipleUnits) {
        offset = FindValidSnapAlongDirection(newPos, Vector3Int.up, offset, ref curGridInfo);
      }

      newPos.y += offset;
    }

    // custom snap override
    // called after we calculate our proper offset and "new pos", to give us the ability to fine tune it every time
    if (snappingRightLeft) {
      // Per-type corrections run after the offset math, and only for directions with a horizontal
      // component.
      ApplyCustomSnappingOffset(ref curGridInfo, ref hitGridInfo, in hitMachineRef, ref newPos);
    }

    curGridInfo.SetTransformData(newPos);
    _currentAimTarget = curGridInfo.BottomCenter;
  }

  /// <summary>
  /// Moves the placement temporarily to each step along the direction and restores its original
  /// minimum before returning. It returns 0 when maxOffset is 0, the first valid step from 1 to
  /// maxOffset, or maxOffset + 1 when no step is valid.
  /// </summary>
  int FindValidSnapAlongDirection(Vector3Int startPos, Vector3Int direction, int maxOffset, ref GridInfo curGridInfo) {
    if (maxOffset == 0)
      return 0;

    Vector3Int originalPos = curGridInfo.MinInt;
    int dirOffset = 1;
    for (dirOffset = 1; dirOffset <= maxOffset; dirOffset++) {
      Vector3Int checkPos = startPos + (direction * dirOffset);
      curGridInfo.SetTransformData(checkPos);
      if (CurrentBuilder.CheckBuildIsValid(ref curGridInfo)) {
          break;
      }
    }

    curGridInfo.SetTransformData(originalPos);
    return dirOffset;
  }

  /// <summary>
  /// Adjusts one voxel up when snapping a non-water-wheel to a water wheel, and one voxel down in
  /// the reverse case. Against a high-voltage cable, an offset of two voxels along z is rotated by
  /// the target's yaw and subtracted.
  /// </summary>
  void ApplyCustomSnappingOffset(ref GridInfo curGridInfo, ref GridInfo hitGridInfo, in GenericMachineInstanceRef hitMachineRef, ref Vector3Int snapPosition) {

    // waterwheel snapping adjustments
    if (hitMachineRef.typeIndex == MachineTypeEnum.WaterWheel
        && _currentBuilder.curBuilderInfo.GetInstanceType() != MachineTypeEnum.WaterWheel) {
      snapPosition.y += 1;
    }
    else if (_currentBuilder.curBuilderInfo.GetInstanceType() == MachineTypeEnum.WaterWheel
        && hitMachineRef.typeIndex != MachineTypeEnum.WaterWheel) {
      snapPosition.y -= 1;
    }

    // default hvc offset
    if (hitMachineRef.typeIndex == MachineTypeEnum.HighVoltageCable) {
      Vector3Int unrotatedOffset = new Vector3Int(0,0,2);
      WELVEREL_Utils.RotateXZ(hitGridInfo.yawRot, ref unrotatedOffset);
      snapPosition -= unrotatedOffset;
    }
  }

  /// <summary>
  /// Counts damaged targets among the tracked cables and the highlighted machines. It returns 0
  /// outside deconstruction. The dependency set is cleared before and after, and is not filled
  /// here.
  /// </summary>
  public int NumDamagedInEraseBox() {
    targetDeconstructableDependencies.Clear();

    int numDamagedInErase = 0;
    if (CurrentConstructionMode == ConstructionMode.Deconstruction) {
      foreach (MachineInstanceRef<TransitCableInstance> tci in targetDeconstructableCables) {
        if (tci.GetCommonInfo().isDamaged) {
          numDamagedInErase += 1;
        }
      }
      foreach (GenericMachineInstanceRef mi in targetDeconstructables) {
        if (mi.IsDamaged) {
          numDamagedInErase += 1;
        }
      }
    }

    targetDeconstructableDependencies.Clear();

    return numDamagedInErase;
  }
  #endregion

  public bool HasTargetDeconstructables() {
    return targetDeconstructables.Count > 0;
  }
  
  /// <summary>
  /// Uses its own raycast at interaction range with triggers ignored, unlike the per-frame
  /// targeting. Production terminals never count as erasable targets. For any other target,
  /// isProtected reports whether CanErase refused it.
  /// </summary>
  public bool HasTargetDeconstructable(out bool isProtected) {
    RaycastHit hitInfo;
    if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hitInfo, InteractionAimRange, buildableMask, QueryTriggerInteraction.Ignore)) {
      GenericMachineInstanceRef targetMachineRef = FindMachineRef(hitInfo.collider.gameObject);
      if (!targetMachineRef.IsValid()) {
        MachineBasedLogisticsObject mblo = FindRootmostMachineBasedLogisticsObject(hitInfo.collider.transform);
        targetMachineRef = mblo == null ? GenericMachineInstanceRef.INVALID_REFERENCE : mblo.MyGenericInstRef;
      }
      if (targetMachineRef.IsValid() && targetMachineRef._typeIndex != MachineTypeEnum.ProductionTerminal) {
        isProtected = !targetMachineRef.CanErase();
        return true;
      } else {
        isProtected = false;
        return false;
      }
    } else {
      isProtected = false;
      return false;
    }
  }

  /// <summary>
  /// Builds this frame's erase selection. A cancelled box shows nothing. An active box selects
  /// everything in a bounded area anchored at its origin. Otherwise only the machine under the
  /// crosshair is selected, along with machines in its grid bounds and connected cables.
  /// </summary>
  void DeconstructionUpdate() {
    if (_cancelErase) {
      ClearOldMaterialHighlights();
      return;
    }

    // Before the box starts: if the press began on a machine, that point and machine are recorded
    // and the box waits for the drag threshold. If it began on empty space, the box starts at
    // once.
    if (!_usingEraserBox && _beginUsingEraserBox) {
      if (_wasBeginningToUseEraserBox) {
        if (SqrDistance(_eraseBoxStartingVoxel, raycastHitPos) > _eraseBoxDragAmountToStart) {
          _usingEraserBox = true;
        }
      } else {
        if (_targetInteractionMachineRef.IsValid()) {
          _eraseBoxStartingVoxel = raycastHitPos;
          _eraserBoxOriginGridObj = _targetInteractionMachineRef;
          _eraserBoxCapturedStartingMachine = true;
        } else {
          _usingEraserBox = true;
        }
      }
    }

    if (_usingEraserBox) {
      Vector3 targetPos = Vector3.zero;
      GenericMachineInstanceRef raycastHitMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
      // The box target is the hit point, or the point at interaction range when nothing was hit.
      if (CurrentPerspective == Perspective.FirstPerson
          || CurrentPerspective == Perspective.ThirdPerson) {
        targetPos = CameraOrigin + (CameraDirection * InteractionAimRange);
        if (_hasRaycastHit) {
          targetPos = raycastHitPos;
          raycastHitMachine = _targetInteractionMachineRef;
        }
        // If no machine was captured at press time, the origin machine is whatever is targeted on
        // the first box frame. On later frames it is invalid.
        if (!_eraserBoxCapturedStartingMachine) {
          if (!_wasUsingEraserBox && _targetInteractionMachineRef.IsValid()) {
            _eraserBoxOriginGridObj = _targetInteractionMachineRef;
          } else {
            _eraserBoxOriginGridObj = GenericMachineInstanceRef.INVALID_REFERENCE;
          }
        }
      }
      else if (CurrentPerspective == Perspective.OverheadDrone) {
        targetPos = FromVoxel(GetVoxel(_overheadController.transform.position));

        GridManager grid = GridManager.instance;
        Vector3Int targetVoxel = GetVoxel(targetPos);
        GenericMachineInstanceRef machineAtTargetPos;
        if (grid.TryGetMachine(targetVoxel, out machineAtTargetPos)) {
          raycastHitMachine = machineAtTargetPos;
          if (!_wasUsingEraserBox) {
            _eraserBoxOriginGridObj = machineAtTargetPos;
          }
        } else if (!_wasUsingEraserBox) {
          _eraserBoxOriginGridObj = GenericMachineInstanceRef.INVALID_REFERENCE;
        }
      }

      // The origin is fixed only on the first box frame. A stale origin machine is logged and
      // replaced by the target point.
      if (!_wasUsingEraserBox) {
        if (_eraserBoxOriginGridObj.IsValid()) {
          try {
            _eraserBoxOrigin = _eraserBoxOriginGridObj.MyGridInfo.Center;
          }
          catch (Exception e) {
            Debug.LogException(e);
            Debug.LogError($"Stale reference from deconstruct target {_eraserBoxOriginGridObj}");
            _eraserBoxOriginGridObj = GenericMachineInstanceRef.INVALID_REFERENCE;
            _eraserBoxOrigin = targetPos;
          }
        } else {
          _eraserBoxOrigin = targetPos;
        }
      }

      // encapsulte the targetposition every frame, with the boxcollider rooted at the origin
      _eraserBoxBounds = new Bounds(_eraserBoxOrigin, Vector3.zero);

      // encapuslate the pivot, because we need this to be the smallest valid erase area we can get
      if (_eraserBoxOriginGridObj.IsValid()) {
        // invalid refs means the box doesn't care about having its origin encapsulated
        if (!_eraserBoxOriginGridObj.GetGridInfo().HasCustomVoxelFootprint) {
          EncapsulateMachine(ref _eraserBoxBounds, _eraserBoxOriginGridObj);
        }
      }

      // encapsulate this now to broaden box (after retaining original)
      _eraserBoxBounds.Encapsulate(targetPos);

      // Apply maximum size restrictions to boxcollider
      Vector3 maxSize = new Vector3(_eraserBoxBounds.size.x, 0, _eraserBoxBounds.size.z);

      // calculate whether the limiting factor is volume or horizontal dist
      if (_eraserBoxBounds.size.x*_eraserBoxBounds.size.z > GameState.instance.massEraseSize) {
        maxSize /= Mathf.Sqrt(_eraserBoxBounds.size.x*_eraserBoxBounds.size.z / GameState.instance.massEraseSize);
      }
      maxSize.y = Mathf.Max(_eraserBoxBounds.size.y, 0.9f);
      _eraserBoxBounds = new Bounds(_eraserBoxOrigin, Vector3.zero);

      Vector3 maxCorner = _eraserBoxOrigin;
      // negate the correct axis if target direction is negative
      Vector3 dirFromOrigin = targetPos - _eraserBoxOrigin;
      // Each axis grows toward the target. The y axis flips only below -0.25, so slightly downward
      // aims still grow upward.
      if (dirFromOrigin.x < 0.0f) {
        maxSize.x = -maxSize.x;
      }
      if (dirFromOrigin.y < -0.25f) {
        maxSize.y = -maxSize.y;
      }
      if (dirFromOrigin.z < 0.0f) {
        maxSize.z = -maxSize.z;
      }

      // further constrain the erase box so it only goes within a machine floorprint, not the height of the machine (for tall objects like transit depots)
      if (_eraserBoxOriginGridObj.IsValid()) {
        EncapsulateMachine(ref _eraserBoxBounds, _eraserBoxOriginGridObj);
        maxCorner = _eraserBoxBounds.min;
        if (dirFromOrigin.x < 0.0f) {
          maxCorner.x = _eraserBoxBounds.max.x;
        }
        if (dirFromOrigin.y < -0.25f) {
          maxCorner.y = _eraserBoxBounds.max.y;
        }
        if (dirFromOrigin.z < 0.0f) {
          maxCorner.z = _eraserBoxBounds.max.z;
        }
      }

      _eraserBoxBounds.Encapsulate(maxCorner + maxSize);

      // The machine under the crosshair is included whole, unless that pushes the area past the
      // limit, in which case the bounds go back to what they were.
      if (raycastHitMachine.IsValid()) {
        Bounds preHitBounds = _eraserBoxBounds;
        EncapsulateMachine(ref _eraserBoxBounds, raycastHitMachine);

        if (_eraserBoxBounds.size.x * _eraserBoxBounds.size.z > GameState.instance.massEraseSize) {
          _eraserBoxBounds = preHitBounds;
        }
      }

      int previousNumMachines = targetDeconstructables.Count;
      // Selection uses the clamped bounds. The bounds are then grown to cover each selected
      // machine, except high-voltage cables, for display only.
      GetOverlapNew(GetVoxel(_eraserBoxBounds.min), GetVoxel(_eraserBoxBounds.max));
      foreach (var newOverlap in _newOverlapSet) {
        if (newOverlap.typeIndex != MachineTypeEnum.HighVoltageCable) {
          EncapsulateMachine(ref _eraserBoxBounds, newOverlap);
        }
      }

      TrackCables(_newOverlapSet);
      ReplaceMaterialHighlights();
      // A tick plays whenever the number of selected machines changes while dragging.
      if (targetDeconstructables.Count != previousNumMachines) {
        Player.instance.audio.moveBuildingOnGrid.PlayRandomClip(true);
      }
    }
    else if (_targetInteractionMachineRef.IsValid() && _targetInteractionMachineRef.CanErase()) {
      // The tick plays when the target differs from the last selected entry or nothing was
      // selected.
      if ((targetDeconstructables.Count > 0 && !_targetInteractionMachineRef.Equals(targetDeconstructables[targetDeconstructables.Count - 1])) || targetDeconstructables.Count <= 0) {
        Player.instance.audio.moveBuildingOnGrid.PlayRandomClip(true);
      }

      ClearOldMaterialHighlights();
      // This entry only lasts until ReplaceMaterialHighlights rebuilds the list from the overlap
      // set. The overlap is just the target for custom footprints and cables, and otherwise every
      // erasable machine in its grid bounds.
      targetDeconstructables.Add(_targetInteractionMachineRef);
      IStreamedMachineInstance si;
      if (_targetInteractionMachineRef.GetStreamedMachineInstance(out si)) {
        si.SetErasingStatus(true);
      }
      if (_targetInteractionMachineRef.GetGridInfo().HasCustomVoxelFootprint
          || _targetInteractionMachineRef.typeIndex == MachineTypeEnum.TransitCable) {
        _newOverlapSet.Clear();
        _newOverlapSet.Add(_targetInteractionMachineRef);
      }
      else {
        GetOverlapNew(_targetInteractionMachineRef.GetGridInfo().MinInt, _targetInteractionMachineRef.GetGridInfo().MaxInt);
      }

      TrackCables(_newOverlapSet);
      ReplaceMaterialHighlights();
    }
    else {
      if (targetDeconstructables.Count > 0) {
        ClearOldMaterialHighlights();
      }
    }

    _wasUsingEraserBox = _usingEraserBox;
    _wasBeginningToUseEraserBox = _beginUsingEraserBox;
  }

  /// <summary>
  /// Turns off erase highlighting on every tracked machine and cable that still verifies, then
  /// empties both collections.
  /// </summary>
  void ClearOldMaterialHighlights() {
    foreach (GenericMachineInstanceRef mir in targetDeconstructables) {
      IStreamedMachineInstance si;
      if (mir.Verify() && mir.GetStreamedMachineInstance(out si)) {
        si.SetErasingStatus(false);
      }
    }
    foreach (MachineInstanceRef<TransitCableInstance> tci in targetDeconstructableCables) {
      IStreamedMachineInstance si;
      if (tci.Verify() && tci.GetStreamedMachineInstance(out si)) {
        si.SetErasingStatus(false);
      }
    }
    targetDeconstructables.Clear();
    targetDeconstructableCables.Clear();
  }

  /// <summary>
  /// Unhighlights only targets missing from the new sets, which avoids flicker on machines that
  /// stay selected. It then adds erasable machines from the overlap set and every cable in
  /// _newCableSet as they are, highlighting each one.
  /// </summary>
  void ReplaceMaterialHighlights() {
    // don't clear new overlap here
    foreach (GenericMachineInstanceRef mir in targetDeconstructables) {
      IStreamedMachineInstance si;
      if (!_newOverlapSet.Contains(mir) && mir.GetStreamedMachineInstance(out si)) {
        si.SetErasingStatus(false);
      }
    }
    foreach (MachineInstanceRef<TransitCableInstance> tci in targetDeconstructableCables) {
      IStreamedMachineInstance si;
      if (!_newCableSet.Contains(tci) && !_newOverlapSet.Contains(tci.AsGeneric()) && tci.GetStreamedMachineInstance(out si)) {
        si.SetErasingStatus(false);
      }
    }
    targetDeconstructables.Clear();
    targetDeconstructableCables.Clear();

    foreach (GenericMachineInstanceRef mir in _newOverlapSet) {
      if (mir.CanErase()) {
        targetDeconstructables.Add(mir);
        IStreamedMachineInstance si;
        if (mir.GetStreamedMachineInstance(out si)) {
          si.SetErasingStatus(true);
        }
      }
    }
    foreach (MachineInstanceRef<TransitCableInstance> mir in _newCableSet) {
      targetDeconstructableCables.Add(mir);
      IStreamedMachineInstance si;
      if (mir.GetStreamedMachineInstance(out si)) {
        si.SetErasingStatus(true);
      }
    }
  }

  /// <summary>
  /// Depots contribute their single cable connection and poles contribute their upstream and
  /// downstream cables. Other machine types contribute nothing.
  /// </summary>
  void TrackCables(HashSet<GenericMachineInstanceRef> toMarkDeconstructable) {
    _newCableSet.Clear();
    foreach (GenericMachineInstanceRef miref in toMarkDeconstructable) {
      switch (miref._typeIndex) {
        case MachineTypeEnum.TransitDepot: {
          ref TransitDepotInstance tdi = ref miref.Get<TransitDepotInstance>();
          if (tdi.cableConn.IsValid()) {
            _newCableSet.Add(tdi.cableConn);
          }
          break;
        }
        case MachineTypeEnum.TransitPole: {
          ref TransitPoleInstance tpi = ref miref.Get<TransitPoleInstance>();
          if (tpi.upstreamCable.IsValid()) {
            _newCableSet.Add(tpi.upstreamCable);
          }
          if (tpi.downstreamCable.IsValid()) {
            _newCableSet.Add(tpi.downstreamCable);
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// Scans the inclusive voxel box and gathers each erasable machine once, since the set removes
  /// repeats for multi-voxel machines. For example, min (0,0,0) and max (9,2,9) means 10 × 3 × 10 =
  /// 300 lookups. The optional predicate is applied before CanErase. If min exceeds max on any
  /// axis, the result is empty.
  /// </summary>
  public static void GetEditableMachinesInRange(HashSet<GenericMachineInstanceRef> machines, Vector3Int min, Vector3Int max, Func<GenericMachineInstanceRef, bool> predicate = null) {
    machines.Clear();
    GridManager grid = GridManager.instance;
    bool hasCustomPredicate = predicate != null;

    for (int x = min.x; x <= max.x; x++) {
      for (int y = min.y; y <= max.y; y++) {
        for (int z = min.z; z <= max.z; z++) {
          GenericMachineInstanceRef mblo;
          if (grid.TryGetMachine(x, y, z, out mblo)) {
            if (hasCustomPredicate && !predicate(mblo)) {
              continue;
            }
            if (mblo.CanErase()) {
              machines.Add(mblo);
            }
          }
        }
      }
    }
  }

  void GetOverlapNew(Vector3Int min, Vector3Int max) {
    GetEditableMachinesInRange(_newOverlapSet, min, max);
  }

  /// <summary>
  /// GridInfo.GetRotation turns the yaw angle into the quaternion exposed as CurrentRotation.
  /// </summary>
  public void RefreshRotationQuaternion() {
    _currentRotation = GridInfo.GetRotation(_yawRotation);
  }

  #region UserInput
  /// <summary>
  /// Eyedropper gestures are checked first, and each returns early so a single input triggers one
  /// action. A long press copies a recipe, a release copies a building and a press pastes. The long
  /// press is tested before the release.
  /// </summary>
  void ProcessInput() {
    if (CanEyeDropRecipe && InputHandler.instance.UseLongPressed) {
      SetEyeDropperRecipe(EyeDropperInteractionTarget);
      return;
    }
    if (CanEyeDrop && InputHandler.instance.UseReleased) {
      SetEyeDropperBuilding(EyeDropperInteractionTarget);
      return;
    }
    if (CanPasteEyeDropRecipe && InputHandler.instance.UsePressed) {
      PasteEyeDropperRecipe(EyeDropperInteractionTarget);
      return;
    }
    // Put-away while eyedropping leaves hidden mode, or drops only the held recipe when holding a
    // building with one, or otherwise exits the eyedropper.
    if (IsEyeDropping && CurrentConstructionMode == ConstructionMode.Construction && CanHideBuilder && InputHandler.instance.PutAwayPressed) {
      if (Player.instance.builder.IsEyedropperHidden) { // this will only be true if eye dropping and holding, otherwise think about the ~80 places that try to unhide eyedropper
        Player.instance.builder.LeaveHiddenEyedropMode();
      }
      else if (_currentEyeDropState == EEyeDropState.Building && IsHoldingEyeDropRecipe) {
        RemoveEyeDropperRecipe();
      }
      else {
        ExitEyeDropperMode();
      }
      return;
    }

      // Ignored while a replace-tool hold is active. Entering erase mode needs Construction mode,
      // permabuild off and the interaction system's permission. In any other case, erase mode is
      // left if it was active.
      if (InputHandler.instance.EraseToggle) {
        if ((!ReplaceTool.IsSelected || !ReplaceTool.SelectedInstance.IsHoldActive)) {
          if (CurrentConstructionMode == ConstructionMode.Construction && !GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_Permabuild)) {
            if (Player.instance.interaction.canEnterEraseMode) {
              Player.instance.audio.enterEraseMode.PlayRandomClip(true);
              Player.instance.audio.eraseModeIdle.Play();
              _constructionMode = ConstructionMode.Deconstruction;
            }
          } else {
            if (_constructionMode == ConstructionMode.Deconstruction) {
              ExitEraseMode();
            }
          }
          UIManager.instance.variantsUI.Hide();
        }
      }

      if (InputHandler.instance.InteractShortUp
          && CurrentConstructionMode == ConstructionMode.Deconstruction) {
        ExitEraseMode();
      }

    // Put-away order: cancel a replace hold first; then, in Construction, toggle the toolbar if
    // the builder's OnCancel allows it and the take-resources box is not in use this frame or the
    // last; otherwise leave erase mode.
    if (InputHandler.instance.PutAwayPressed) {
      ReplaceTool replaceTool = ReplaceTool.SelectedInstance;
      if (replaceTool != null && replaceTool.IsHoldActive) {
        replaceTool.CancelReplaceMode();
      }
      else if (CurrentConstructionMode == ConstructionMode.Construction && !Player.instance.interaction.usingTakeResourcesBox && !Player.instance.interaction.wasUsingTakeResourcesBox) {
        if (_currentBuilder == null || _currentBuilder.OnCancel()) {
          Player.instance.toolbar.TogglePutAway();
        }
      }
      else if (CurrentConstructionMode == ConstructionMode.Deconstruction) {
        ExitEraseMode();
      }
      UIManager.instance.variantsUI.Hide();
    }

    if (InputHandler.instance.TogglePerspective) {
      // The filter call receives whether the drone view is being left, read before the perspective
      // flips.
      InputHandler.instance.ApplyFilter(InputHandler.FilterMacro.OverheadView, CurrentPerspective == Perspective.OverheadDrone);
      _currentPerspective = CurrentPerspective == Perspective.OverheadDrone ? Perspective.FirstPerson : Perspective.OverheadDrone;
    }
    switch(CurrentConstructionMode) {
      case ConstructionMode.Construction:
        if (HasBuilder) {
          if (InputHandler.instance.RotateLeftPressed) {
            if (_currentBuilder.canRotate) {
              // Adding 270 modulo 360 rotates 90 degrees the other way. For example, 0 becomes 270
              // and 90 becomes 0. OnRotate and the sound fire even when the builder cannot rotate.
              _yawRotation = (_yawRotation + 270) % 360;
              RefreshRotationQuaternion();
            }
            _currentBuilder.OnRotate();
            Player.instance.audio.rotateBuildingOnGrid.PlayRandomClip(true);
          }
          if (InputHandler.instance.RotateRightPressed) {
            if (_currentBuilder.canRotate) {
              _yawRotation = (_yawRotation + 90) % 360;
              RefreshRotationQuaternion();
            }
            _currentBuilder.OnRotate();
            Player.instance.audio.rotateBuildingOnGrid.PlayRandomClip(true);
          }

          // Builders with variations and variant UI show the picker. Others handle the swap
          // themselves.
          if (InputHandler.instance.SwapVariation) {
            if (_currentBuilder.hasVariations && _currentBuilder.allowVariantUI) {
              if (!UIManager.instance.variantsUI.IsVisible)  {
                UIManager.instance.variantsUI.ShowVariants(_currentBuilder);
              }
            }
            else {
              _currentBuilder.OnSwapVariationPress();
            }
          }

          // Press, hold and release are exclusive in a frame. Each builder decides whether its
          // gesture places something, and OnBuild then sends it.
          if (InputHandler.instance.UsePressed) {
            if (_currentBuilder.OnBuildPress()) {
              // set last build pos
              OnBuild();
            }
          } else if (InputHandler.instance.UseLongPressed) { // this is predicated on builder behaviors - an item might not have a long pressed/hold press behavior in the future
            if (_currentBuilder.OnBuildHold()) {
              OnBuild();
            }
          }
          else if (InputHandler.instance.UseReleased) {
            if (_currentBuilder.OnBuildRelease()) {
              OnBuild();
            }
          }
        }
        else if (_targetInteractionMachineRef.Verify()) {
          if (Player.instance.interaction.canRotateInteractable && _targetInteractionMachineRef.CanRotate()) {
            int tmci = Player.instance.interaction.GetTargetMachineColliderIndex();
            if (InputHandler.instance.RotateLeftPressed) {
              _targetInteractionMachineRef.IssueRotateCommand(false, tmci);
            }

            if (InputHandler.instance.RotateRightPressed) {
              _targetInteractionMachineRef.IssueRotateCommand(true, tmci);
            }
          }

          if (Player.instance.interaction.canChangeVariantsOfInteractable && _targetInteractionMachineRef.CanChangeVariant()) {
            if (InputHandler.instance.SwapVariation) {
              // For non-conveyors the grid info is updated locally first for immediate feedback,
              // and the resulting index is sent. Conveyors send their current index unchanged.
              var variationIndex = _targetInteractionMachineRef.MyGridInfo.variationIndex;
              if (_targetInteractionMachineRef.typeIndex != MachineTypeEnum.Conveyor) {
                ref GridInfo gi = ref _targetInteractionMachineRef.GetGridInfo();

                // client side incrementation visual update
                gi.SetVariationIndex(variationIndex + 1);
                variationIndex = gi.variationIndex;
              }
              _targetInteractionMachineRef.IssueSwapVariationCommand(variationIndex);
            }
          }

          if (InputHandler.instance.SwapVariation && _targetInteractionMachineRef.typeIndex == MachineTypeEnum.Conveyor)
          {
            ref ConveyorInstance c = ref _targetInteractionMachineRef.Get<ConveyorInstance>();
            if (!c.isHub && c.HasAHubNeighbor())
                UIManager.instance.systemLog.FlashWarning(WarningSystemMessage.WarningType.HubAdjacent);
          }
        }
        _usingEraserBox = false;

        break;
      case ConstructionMode.Deconstruction:
        // Cables are inserted at the front so their IDs come first in the single erase action. The
        // erase is sent even when there are more damaged machines than repair kits; that case only
        // changes the sound played.
        if (InputHandler.instance.EraseUp && targetDeconstructables.Count > 0) {
          foreach (MachineInstanceRef<TransitCableInstance> targetCable in targetDeconstructableCables) {
            targetDeconstructables.Insert(0, targetCable.AsGeneric());
          }
          targetDeconstructableCables.Clear();

          int numDamageable = 0;
          int numberOfRepairKits = Player.instance.equipment.numRepairKits;
          List<uint> machineHandles = new List<uint>();
          foreach (GenericMachineInstanceRef mir in targetDeconstructables) {
            if (mir.CanErase()) {
              machineHandles.Add(mir._instanceId);
              if (mir.IsDamaged) {
                numDamageable += 1;
              }
            }
          }
          if (machineHandles.Count > 0) {
            EraseMachineAction eMachine = new EraseMachineAction();
            var info = new EraseMachineInfo() {
              machineIDs = machineHandles.ToArray()
            };
            eMachine.info = info;
            NetworkMessageRelay.instance.SendNetworkAction(eMachine);
          }
          if (numDamageable > numberOfRepairKits) {
            Player.instance.audio.buildError.PlayRandomClip(true);
          } else {
            Player.instance.audio.eraseClick.PlayRandomClip(true);
          }
          targetDeconstructables.Clear();
          _usingEraserBox = false;
          _beginUsingEraserBox = false;
          _eraserBoxCapturedStartingMachine = false;
        } else {
          // player did a normal cancel erase
          if (_usingEraserBox && (InputHandler.instance.PutAwayPressed || InputHandler.instance.InteractLongDown )) {
            _usingEraserBox = false;
            _cancelErase = true;
            ClearOldMaterialHighlights();
          } else if (InputHandler.instance.EraseHeld && !_cancelErase && GameState.instance.massEraseSize > 0) {
            _beginUsingEraserBox = true;
          } else {
            _usingEraserBox = false;
            _beginUsingEraserBox = false;
            _eraserBoxCapturedStartingMachine = false;
          }
        }
        break;
    }

    // Once erase is released, the cancel lock is lifted so the next hold can start a box.
    if (!InputHandler.instance.EraseHeld && _cancelErase) {
      _cancelErase = false;
    }
  }
  #endregion
  /// <summary>
  /// Plays the exit sound and stops the idle loop right away. The next UpdatePlacement clears the
  /// highlights through the Construction branch.
  /// </summary>
  public void ExitEraseMode() {
    Player.instance.audio.exitEraseMode.PlayRandomClip(true);
    Player.instance.audio.eraseModeIdle.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    _constructionMode = ConstructionMode.Construction;
  }

  public void SetBuildableInstance( StreamedHologramData newHolo) {
    _currentBuildableHologram = newHolo;
  }

  /// <summary>
  /// Dispatches incoming build data to the builder for its type, passing forceBuild through.
  /// </summary>
  public bool BuildFromNetworkData(NetworkBuildInfo buildData, bool forceBuild) {
    return GetBuilderForType(buildData.builderType).BuildFromNetworkData(buildData, forceBuild);
  }

  #region Building

  /// <summary>
  /// CleanupInstance may null the hologram through the ref. Anything left is abandoned before
  /// OnReset. _currentBuilder itself is kept until RefreshBuildMode replaces it.
  /// </summary>
  void ResetCurrentBuilder() {
    if (this._currentBuilder != null) {
      _currentBuilder.CleanupInstance(ref _currentBuildableHologram);
      if (_currentBuildableHologram != null) {
        _currentBuildableHologram.AbandonHologramPreview();
        _currentBuildableHologram = null;
      }
      _currentBuilder.OnReset();
    }
  }

  // used for network messages
  public ProceduralBuilder GetBuilderForType(BuilderInfo.BuilderType builderType) {
    switch (builderType) {
      case (BuilderInfo.BuilderType.ConveyorBuilder):
        return _conveyorBuilder;
      case (BuilderInfo.BuilderType.MachineInstanceDefaultBuilder):
        return _machineInstanceDefaultBuilder;
      case (BuilderInfo.BuilderType.DrillBuilder):
        return _drillBuilder;
      case (BuilderInfo.BuilderType.HighVoltageCableBuilder):
        return _hvcBuilder;
      case (BuilderInfo.BuilderType.MassTransitBuilder):
        return _massTransitBuilder;
      case (BuilderInfo.BuilderType.ResearchCoreBuilder):
        return _researchCoreBuilderBuilder;
      case (BuilderInfo.BuilderType.StairsBuilder):
        return _stairBuilder;
      case (BuilderInfo.BuilderType.WaterWheelBuilder):
        return _waterWheelBuilder;
      case (BuilderInfo.BuilderType.PowerGeneratorBuilder):
        return _powerGeneratorBuilder;
      case (BuilderInfo.BuilderType.ExplosiveBuilder):
        return _explosiveBuilder;
      case (BuilderInfo.BuilderType.StructureBuilder):
        return _structureBuilder;
      case (BuilderInfo.BuilderType.MultiPlaceBuilder):
        return _multiPlaceBuilder;
      default:
        Debug.LogErrorFormat($"Couldn't find builder for type {builderType}");
        return null;
    }
  }

  /// <summary>
  /// With the multi-place toggle on, picks the lowest set mode bit above Default in the
  /// BuilderInfo's mask. For example, if Default has index 0 and only bit 2 is set, i = 1 fails and
  /// i = 2 gives mode 1 &lt;&lt; 2. Otherwise it stays Default.
  /// </summary>
  void RefreshBuildMode() {
    _currentBuildMode = BuilderInfo.BuildMode.Default;
    if (SettingsMenu.multiPlaceToggle && _lastBuilderInfo != null) {
      for (int i = BuildModeExtensions.ToIndex(_currentBuildMode) + 1; i < Enum.GetValues(typeof(BuilderInfo.BuildMode)).Length; i++) {
        if ((_lastBuilderInfo.buildModes & (BuilderInfo.BuildModeMask)(1 << i)) == (BuilderInfo.BuildModeMask)(1 << i)) {
          _currentBuildMode = (BuilderInfo.BuildMode)(1 << i);
          break;
        }
      }
    }
    _currentBuilder = _lastBuilderInfo?.GetBuilder(_currentBuildMode);

    // use the currently selected variation index to get the unit spawn args for the instance
    if (_currentBuilder != null && _currentBuilder.hasVariations) {
      if (_currentEyeDropState == EEyeDropState.Building) {
        _currentBuilder.SetVariationIndex(_currentEyeDropContent.VariantIndex);
      }
      else {
        _currentBuilder.SetVariationIndex(Player.instance.toolbar.selectedInfoVariation);
      }
    }

    // An eyedropped building also restores the copied yaw when the builder can rotate. OnRotate is
    // called so the builder refreshes its orientation.
    if (_currentEyeDropState == EEyeDropState.Building) {
      if (_currentBuilder.canRotate) {
        _yawRotation = CurrentEyeDropContent.YawRotation;
        RefreshRotationQuaternion();
      }

      _currentBuilder.OnRotate();
    }
  }
  #endregion Building

  #region SnapPointStuff
  /// <summary>
  /// One snap-point candidate resolved from a raycast hit, together with the machine that owns the
  /// snap point.
  /// </summary>
  public struct SnapPointHitData
  {
    public float distance;
    public SnapPointData snapData;
    public Vector3 point;
    public Vector3 normal;
    public GenericMachineInstanceRef instRef;
  }

  /// <summary>
  /// Accepts a floor snap hit at most 0.85 above the player's position, or any stairs-to-floors
  /// hit, when there is no main hit or the snap hit lies no more than 0.5 beyond it. A hit up to
  /// 1.0 beyond is also accepted if the camera looks upward or the snap point is at most 2.5 above
  /// the player. For example, with a main hit at 4.0: 4.3 passes, 4.8 passes only under those extra
  /// conditions, and 5.2 fails.
  /// </summary>
  bool TestFloorSnapPointsHelper(in RaycastHit hitA, in SnapPointData sp, in GenericMachineInstanceRef instRef) {
    Player player = Player.instance;
    if (hitA.point.y <= player.transform.position.y + 0.85f || sp.snapLayer == SnapPointData.SnapLayers.StairsToFloors) {
      if (!player.builder.HasRaycastHit) {
        return true;
      }

      float baseHit = player.builder.CurrentRaycastHit.distance;
      float closestEnoughExtend = baseHit + 0.5f;
      if (closestEnoughExtend > hitA.distance) {
        return true;
      }

      float forwardExtend = baseHit + 1f;
      if (forwardExtend > hitA.distance) {
        if (player.cam.transform.forward.y > 0.0f) {
          return true;
        }

        if (sp.GetSnapToWorldPosition(in instRef).y <= player.transform.position.y + 2.5f) {
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Keeps hits past minDistance whose collider tag is in filters and that pass validateFunction.
  /// It returns the closest one, with the tie-breaks below.
  /// </summary>
  [Obsolete]
  public bool GetNearestSnapHitForResearchCores(out RaycastHit nearestHit, HashSet<string> filters, Func<RaycastHit, bool> validateFunction, float minDistance = 0f) {
    List<RaycastHit> validHits = new List<RaycastHit>();
    foreach (RaycastHit s in _allSnapRaycastHits) {
      if (s.distance < minDistance) {
        continue;
      }
      if (filters.Contains(s.collider.tag) && validateFunction(s)) {
        validHits.Add(s);
      }
    }

    if (validHits.Count <= 0) {
      nearestHit = new RaycastHit();
      return false;
    }

    nearestHit = validHits[0];
    float minDist = 0.01f;

    MachineBasedLogisticsObject mblo = null;
    if (HasRaycastHit) {
      mblo = FindRootmostMachineBasedLogisticsObject(CurrentRaycastHit.collider.transform);
    }
    bool hasMBLO = mblo != null;

    // already found the object underneath crosshair
    if (hasMBLO && nearestHit.collider.GetComponent<SnapPoint>().snapToTarget == mblo) {
      return true;
    }

    // A candidate more than 0.01 closer replaces the current pick. Within 0.01, the crosshair
    // machine wins, and otherwise the machine nearer the horizontal screen centre wins. Note that
    // checkDist measures the current pick and nearDist measures the candidate.
    for (int i = 1; i < validHits.Count; i++) {
      if (nearestHit.distance + minDist > validHits[i].distance) {
        if (Abs(nearestHit.distance - validHits[i].distance) <= minDist) {
          SnapPoint checkLogisticsObject = validHits[i].collider.GetComponent<SnapPoint>();
          if (hasMBLO && mblo == checkLogisticsObject.snapToTarget) {
            nearestHit = validHits[i];
            return true;
          }

          SnapPoint nearestObject = nearestHit.collider.GetComponent<SnapPoint>();
          float checkDist = Abs(Player.instance.cam.WorldToViewportPoint(nearestObject.snapToTarget.transform.position).x - 0.5f);
          float nearDist = Abs(Player.instance.cam.WorldToViewportPoint(checkLogisticsObject.snapToTarget.transform.position).x - 0.5f);
          if (checkDist > nearDist) {
            nearestHit = validHits[i];
          }
        }
        else {
          nearestHit = validHits[i];
        }
      }
    }

    return true;
  }
  /// <summary>
  /// Resolves each snap hit through the pool by collider ID and keeps floor and stairs-to-floors
  /// points that pass TestFloorSnapPointsHelper. A crosshair match only counts when the main ray
  /// hit something.
  /// </summary>
  public bool GetNearestSnapHitForFloor(out SnapPointHitData nearestHit, float minDistance) {
    List<SnapPointHitData> validHits = new List<SnapPointHitData>();
    SnapPointPool pool = FactorySimManager.instance.snapCubePool;

    foreach (RaycastHit s in _allSnapRaycastHits) {
      if (s.distance < minDistance) {
        continue;
      }
      GenericMachineInstanceRef checkInstRef;
      SnapPointData snapD;
      if (!pool.GetInstanceAndData(s.colliderInstanceID, out checkInstRef, out snapD)) {
        continue;
      }
      if (snapD.snapLayer != SnapPointData.SnapLayers.Floor && snapD.snapLayer != SnapPointData.SnapLayers.StairsToFloors) {
        continue;
      }
      if (TestFloorSnapPointsHelper(in s, in snapD, checkInstRef)) {
        validHits.Add(new SnapPointHitData() {
          instRef = checkInstRef,
          snapData = snapD,
          point = s.point,
          normal = s.normal,
          distance = s.distance
        });
      }
    }

    if (validHits.Count <= 0) {
      nearestHit = new SnapPointHitData();
      return false;
    }

    nearestHit = validHits[0];
    float minDist = 0.01f;
    
    GenericMachineInstanceRef mblo = GenericMachineInstanceRef.INVALID_REFERENCE;
    if (_targetSnapAgainstMachineRef.IsValid() && HasRaycastHit) {
      mblo = _targetSnapAgainstMachineRef;
    }
    bool hasMBLO = mblo.IsValid();

    if (hasMBLO && nearestHit.instRef.Equals(mblo)) {
      return true;
    }

    // The chosen index and its distance advance together. The screen-centre comparison still uses
    // validHits[0]'s machine, because nearestHit is only reassigned after the loop.
    int checkIndex = 0;
    float nearestDistance = nearestHit.distance;
    Camera cam = Player.instance.cam;
    for (int i = 1; i < validHits.Count; i++) {
      float checkNearestDistance = validHits[i].distance;
      if (nearestDistance + minDist > validHits[i].distance) {
        if (Abs(nearestDistance - validHits[i].distance) <= minDist) {
          if (hasMBLO && mblo.Equals(validHits[i].instRef)) {
            checkIndex = i;
            break;
          }

          Vector3 nearestObject = nearestHit.instRef.GetGridInfo().BottomCenter;
          Vector3 checkLogisticsObject = validHits[i].instRef.GetGridInfo().BottomCenter;
          float checkDist = Abs(cam.WorldToViewportPoint(nearestObject).x - 0.5f);
          float nearDist = Abs(cam.WorldToViewportPoint(checkLogisticsObject).x - 0.5f);
          if (checkDist > nearDist) {
            checkIndex = i;
            nearestDistance = checkNearestDistance;
          }
        }
        else {
          checkIndex = i;
          nearestDistance = checkNearestDistance;
        }
      }
    }

    nearestHit = validHits[checkIndex];

    return true;
  }
  /// <summary>
  /// Keeps only snap points on the requested layer, with customDistLeeway as the tie tolerance. A
  /// tie on the crosshair machine returns at once.
  /// </summary>
  public bool GetNearestSnapHitForStairs(out SnapPointHitData nearestHit, SnapPointData.SnapLayers filter, float minDistance = 0f, float customDistLeeway = 0.01f) {
    List<SnapPointHitData> validHits = new List<SnapPointHitData>();
    SnapPointPool pool = FactorySimManager.instance.snapCubePool;

    foreach (RaycastHit s in _allSnapRaycastHits) {
      if (s.distance < minDistance) {
        continue;
      }
      GenericMachineInstanceRef checkInstRef;
      SnapPointData snapD;
      if (!pool.GetInstanceAndData(s.colliderInstanceID, out checkInstRef, out snapD)) {
        continue;
      }
      if (snapD.snapLayer == filter) {
        validHits.Add(new SnapPointHitData() {
          instRef = checkInstRef,
          snapData = snapD,
          point = s.point,
          normal = s.normal,
          distance = s.distance
        });
      }
    }

    if (validHits.Count <= 0) {
      nearestHit = new SnapPointHitData();
      return false;
    }

    nearestHit = validHits[0];
    float minDist = customDistLeeway;

    GenericMachineInstanceRef mblo = GenericMachineInstanceRef.INVALID_REFERENCE;
    if (HasRaycastHit) {
      mblo = _targetSnapAgainstMachineRef;
    }

    bool hasMBLO = mblo.IsValid();

    // already found the object underneath crosshair
    if (hasMBLO && nearestHit.instRef.Equals(mblo)) {
      return true;
    }

    Camera cam = Player.instance.cam;
    for (int i = 1; i < validHits.Count; i++) {
      if (nearestHit.distance + minDist > validHits[i].distance) {
        if (Abs(nearestHit.distance - validHits[i].distance) <= minDist) {
          if (hasMBLO && mblo.Equals(validHits[i].instRef)) {
            nearestHit = validHits[i];
            return true;
          }

          Vector3 nearestObject = nearestHit.instRef.GetGridInfo().BottomCenter;
          Vector3 checkLogisticsObject = validHits[i].instRef.GetGridInfo().BottomCenter;
          float checkDist = Abs(cam.WorldToViewportPoint(nearestObject).x - 0.5f);
          float nearDist = Abs(cam.WorldToViewportPoint(checkLogisticsObject).x - 0.5f);
          if (checkDist > nearDist) {
            nearestHit = validHits[i];
          }
        }
        else {
          nearestHit = validHits[i];
        }
      }
    }

    return true;
  }
  #endregion

  #region Networking
  /// <summary>
  /// Marks the builder as recently built so its hologram hides near this spot. It then sends the
  /// builder's network data with the resource cost, unit count and eyedropped recipe ID, which is
  /// -1 when none is held.
  /// </summary>
  void OnBuild() {
    _currentBuilder.recentlyBuilt = true;
    _lastBuildPos = _currentBuilder.curGridPlacement.MinInt;
    // send network here off last build;
    BuildMachineAction buildMachine = _currentBuilder.GenerateNetworkData();
    buildMachine.resourceCostID = _lastBuilderInfo.uniqueId;
    buildMachine.resourceCostAmount = _currentBuilder.currentNumUnits;
    buildMachine.recipeId = _currentEyeDropContent.CurrentRecipeId;
    NetworkMessageRelay.instance.SendNetworkAction(buildMachine);
    UIManager.instance.variantsUI.Hide();
  }

  #endregion

  #region MultiPlaceBuildMode
  /// <summary>
  /// Cycles to the next supported build mode, going back to Default after the last one. For
  /// example, with modes at indexes 1 and 2 set: Default, then 1, then 2, then Default. The
  /// hologram's pose is captured before the swap and reapplied to the new builder's hologram, so it
  /// does not jump. A hologram must exist.
  /// </summary>
  public void ToggleBuildMode() {
    if (this._lastBuilderInfo == null || this._lastBuilderInfo.buildModes == BuilderInfo.BuildModeMask.None) {
      return;
    }
    BuilderInfo.BuildMode lastBuildMode = _currentBuildMode;
    _currentBuildableHologram.SyncHologramTransform(false, true);
    Vector3 hologramPosition = _currentBuildableHologram.currentHologramPosition;
    Quaternion hologramRotation = _currentBuildableHologram.currentHologramRotation;

    for (int i = BuildModeExtensions.ToIndex(_currentBuildMode) + 1; i < Enum.GetValues(typeof(BuilderInfo.BuildMode)).Length; i++) {
      if ((_lastBuilderInfo.buildModes & (BuilderInfo.BuildModeMask)(1 << i)) == (BuilderInfo.BuildModeMask)(1 << i)) {
        _currentBuildMode = (BuilderInfo.BuildMode)(1 << i);
        break;
      }
    }

    if (_currentBuildMode == lastBuildMode) {
      _currentBuildMode = BuilderInfo.BuildMode.Default;
    }

    ResetCurrentBuilder();
    _currentBuilder = _lastBuilderInfo?.GetBuilder(_currentBuildMode);
    _currentBuilder.UpdatePlaceableInstanceVisibility(true, _lastBuilderInfo, ref _currentBuildableHologram);
    _currentBuildableHologram.SetTransform(hologramPosition, hologramRotation);
  }
  #endregion MultiPlaceMode

  #region EyeDrop
  public bool IsEyeDropping => _currentEyeDropState != EEyeDropState.None;
  public bool IsEyeDropperInRecipeMode => _currentEyeDropState == EEyeDropState.Recipe;
  public GenericMachineInstanceRef EyeDropperInteractionTarget => Player.instance.interaction.TargetMachineRef;

  /// <summary>
  /// Copying a building is allowed only in Construction mode, with no eyedropper active and an
  /// empty toolbar slot, on a valid unprotected machine whose resource exists and is not unlocked
  /// by debug tech.
  /// </summary>
  public bool CanEyeDrop {
    get {
      if (_currentEyeDropState != EEyeDropState.None || CurrentConstructionMode != ConstructionMode.Construction || Player.instance.toolbar.selectedInfo != null) {
        return false;
      }
      if (!EyeDropperInteractionTarget.IsValid())
        return false;
      if (EyeDropperInteractionTarget.GetCommonInfo().protectionStatus != ProtectionStatus.None)
        return false;

      ResourceInfo curRes = SaveState.GetResInfoFromId(EyeDropperInteractionTarget.GetCommonInfo().resId);
      return curRes != null && (curRes.unlock == null || !curRes.unlock.isDebugTech);
    }
  }

  public bool CanEyeDropRecipe => CanEyeDrop && CanCopyRecipeFromMachine(EyeDropperInteractionTarget);

  /// <summary>
  /// A held recipe pastes only onto assemblers that can craft it. A held filter pastes only onto
  /// inserters in filter mode when the resource is known. Holding neither returns true.
  /// </summary>
  public bool CanPasteEyeDropRecipe {
    get {
      if (_currentEyeDropState != EEyeDropState.Recipe) {
        return false;
      }
      if (!EyeDropperInteractionTarget.IsValid()) {
        return false;
      }
      if (_currentEyeDropContent.Recipe != null) {
        if (EyeDropperInteractionTarget.typeIndex != MachineTypeEnum.Assembler) {
          return false;
        }
        var ai = EyeDropperInteractionTarget.Get<AssemblerInstance>();
        return ai.CanCraftRecipe(_currentEyeDropContent.Recipe);
      }
      else if (_currentEyeDropContent.Filter != null) {
        if (EyeDropperInteractionTarget.typeIndex != MachineTypeEnum.Inserter) { //only inserters can have filters
          return false;
        }
        var ii = EyeDropperInteractionTarget.Get<InserterInstance>();
        if (!ii.isFilter) { //need to only be able to paste to inserters in filter mode
          return false;
        }
        if (!TechTreeState.instance.IsResourceKnown(_currentEyeDropContent.Filter)) {
          return false;
        }
        return true;
      }
      return true;
    }
  }

  public bool IsHoldingEyedropperSchematic => IsEyeDropping && _currentEyeDropContent.Recipe != null;
  public bool IsHoldingEyedropperFilter => IsEyeDropping && _currentEyeDropContent.Filter != null;
  public bool IsHoldingEyeDropRecipe => IsHoldingEyedropperSchematic || IsHoldingEyedropperFilter;
  public bool IsEyedropperHidden => _currentEyeDropState == EEyeDropState.Hidden;

  /// <summary>
  /// Hidden stores the state it replaced in _previousEyeDropState so LeaveHiddenEyedropMode can
  /// restore it.
  /// </summary>
  EEyeDropState _currentEyeDropState = EEyeDropState.None;
  EEyeDropState _previousEyeDropState = EEyeDropState.None;
  enum EEyeDropState {
    None, Building, Recipe, Hidden
  }

  EyeDropContent _currentEyeDropContent;
  /// <summary>
  /// A value type, so CurrentEyeDropContent hands out copies. Changes must go through
  /// _currentEyeDropContent.
  /// </summary>
  public struct EyeDropContent
  {
    public BuilderInfo BuilderInfo;
    public int YawRotation;
    public int VariantIndex;
    public ResourceInfo[] RecipeInput { get; private set; }
    public ResourceInfo RecipeOutput { get; private set; }
    public SchematicsRecipeData Recipe;
    public ResourceInfo Filter;

    /// <summary>
    /// Recipe takes precedence over Filter. With neither set, including a default-constructed
    /// struct, it is -1.
    /// </summary>
    public int CurrentRecipeId => Recipe != null ? Recipe.uniqueId : (Filter != null ? Filter.uniqueId : -1);
    
    /// <summary>
    /// Takes the first output type as the displayed output, so the recipe needs at least one
    /// output.
    /// </summary>
    public void SetRecipe(SchematicsRecipeData recipe) {
      Recipe = recipe;
      Filter = null;
      RecipeInput = Recipe.ingTypes;
      RecipeOutput = Recipe.outputTypes[0];
    }
    /// <summary>
    /// A filter is stored as a one-item input with no output, and any recipe is cleared.
    /// </summary>
    public void SetRecipe(ResourceInfo filterItem) {
      Recipe = null;
      Filter = filterItem;
      RecipeInput = new ResourceInfo[1] { Filter };
      RecipeOutput = null;
    }
    public void ResetRecipe() {
      Recipe = null;
      Filter = null;
      RecipeInput = null;
      RecipeOutput = null;
    }
  }
  
  public void EnterTemporaryHiddenEyedropMode() {
    _previousEyeDropState = _currentEyeDropState;
    _currentEyeDropState = EEyeDropState.Hidden;
  }

  /// <summary>
  /// Restores the previous state, puts the building cursor back if the eyedropper held a building,
  /// and toggles the toolbar when it is showing.
  /// </summary>
  public void LeaveHiddenEyedropMode() {
    _currentEyeDropState = _previousEyeDropState;
    if (_currentEyeDropState == EEyeDropState.Building) {
      Player.instance.builder.CursorUI.Set(SaveState.GetResInfoFromId(_currentEyeDropContent.BuilderInfo.uniqueId));
    }
    if (!Player.instance.toolbar.IsToolbarHidden) {
      Player.instance.toolbar.TogglePutAway();
    }
  }

  /// <summary>
  /// On the next Update, the changed BuilderInfo triggers a builder reset. RefreshBuildMode then
  /// applies this variant and yaw.
  /// </summary>
  void SetEyeDropperBuilding(GenericMachineInstanceRef machineInstanceRef) {
    _currentEyeDropState = EEyeDropState.Building;
    _currentEyeDropContent.BuilderInfo = machineInstanceRef.MyBuilderInfo;
    _currentEyeDropContent.VariantIndex = machineInstanceRef.GetCommonInfo().variationIndex;
    _currentEyeDropContent.YawRotation = machineInstanceRef.GetGridInfo().yawRot;
    SharedEyeDroppingStartLogic(ref machineInstanceRef);
    Player.instance.builder.CursorUI.Set(SaveState.GetResInfoFromId(machineInstanceRef.GetCommonInfo().resId));
  }

  /// <summary>
  /// Recipe mode carries no BuilderInfo, so Update keeps using the toolbar's selection.
  /// </summary>
  void SetEyeDropperRecipe(GenericMachineInstanceRef machineInstanceRef) {
    _currentEyeDropState = EEyeDropState.Recipe;
    _currentEyeDropContent.BuilderInfo = null;
    _currentEyeDropContent.VariantIndex = -1;
    _currentEyeDropContent.YawRotation = 0;
    SharedEyeDroppingStartLogic(ref machineInstanceRef);
  }

  /// <summary>
  /// Pasting only sends a filter-change network action. The target machine is not changed locally.
  /// </summary>
  void PasteEyeDropperRecipe(GenericMachineInstanceRef machineInstanceRef) {
    if (_currentEyeDropContent.Recipe != null && machineInstanceRef.typeIndex == MachineTypeEnum.Assembler) {
      ref AssemblerInstance instanceRef = ref machineInstanceRef.Get<AssemblerInstance>();
      ChangeFilterAction.SendSetFilterNetworkAction(machineInstanceRef, _currentEyeDropContent.Recipe.uniqueId);
    } else if (_currentEyeDropContent.Filter != null && machineInstanceRef.typeIndex == MachineTypeEnum.Inserter) {
      ref InserterInstance instanceRef = ref machineInstanceRef.Get<InserterInstance>();
      if (instanceRef.isFilter) {
        ChangeFilterAction.SendSetFilterNetworkAction(machineInstanceRef, _currentEyeDropContent.Filter.uniqueId);
      }
    }
  }

  /// <summary>
  /// Assemblers qualify with a target recipe set. Inserters qualify with a filter type other than
  /// -1.
  /// </summary>
  bool CanCopyRecipeFromMachine(GenericMachineInstanceRef machineInstanceRef) {
    return machineInstanceRef.IsValid() && (
      (machineInstanceRef.typeIndex == MachineTypeEnum.Assembler && machineInstanceRef.Get<AssemblerInstance>().targetRecipe != null) || 
      (machineInstanceRef.typeIndex == MachineTypeEnum.Inserter && machineInstanceRef.Get<InserterInstance>().filterType != -1)
      );
  }

  /// <summary>
  /// Clears only the recipe and filter, so the state stays Building with the copied building.
  /// </summary>
  void RemoveEyeDropperRecipe() {
    _currentEyeDropContent.Recipe = null;
    _currentEyeDropContent.Filter = null;
  }
  // stuff that happens after we check new eye drop content
  void SharedEyeDroppingStartLogic(ref GenericMachineInstanceRef machineInstanceRef) {
    // Hides the toolbar, clears any previous recipe, then copies an assembler's target recipe or a
    // filtering inserter's filter resource if present.
    if (!Player.instance.toolbar.IsToolbarHidden) {
      Player.instance.toolbar.TogglePutAway();
    }
    _currentEyeDropContent.ResetRecipe();
    if (machineInstanceRef.typeIndex == MachineTypeEnum.Assembler) {
      ref AssemblerInstance instanceRef = ref machineInstanceRef.Get<AssemblerInstance>();
      if (instanceRef.targetRecipe != null) {
        _currentEyeDropContent.SetRecipe(instanceRef.targetRecipe);
      }
    }
    else if (machineInstanceRef.typeIndex == MachineTypeEnum.Inserter) {
      ref InserterInstance instanceRef = ref machineInstanceRef.Get<InserterInstance>();
      if (instanceRef.isFilter && instanceRef.filterType != -1) {
        _currentEyeDropContent.SetRecipe(SaveState.GetResInfoFromId(instanceRef.filterType));
      }
    }
  }

  /// <summary>
  /// Clears all copied content and sets the cursor back to the toolbar's selection.
  /// </summary>
  void ExitEyeDropperMode() {
    _currentEyeDropState = EEyeDropState.None;
    _currentEyeDropContent = new EyeDropContent();
    Player.instance.builder.CursorUI.Set(Player.instance.toolbar.selectedInfo);
  }

  public EyeDropContent CurrentEyeDropContent => _currentEyeDropContent;

  #endregion

  #region DEBUG
  /// <summary>
  /// Editor-only drawing of the face-snap box and camera ray for the snap target. It exits unless a
  /// ray flag is on and the target has a face-snap profile.
  /// </summary>
  void OnDrawGizmos() {
    if (!(DEBUG_drawFaceSnapBoxRayRotated || DEBUG_drawFaceSnapBoxRayOriginal) | !_targetSnapAgainstMachineRef.IsValid() || _targetSnapAgainstMachineRef.MyBuilderInfo.GetFaceSnapDataProfile(_targetSnapAgainstMachineRef.GetCommonInfo().variationIndex) == null) {
      return;
    }

    Gizmos.color = Color.cyan;

    // The debug ray starts 20 units behind the camera and runs 120 units forward so it crosses the
    // whole box.
    Vector3 cameraDebugVecSource = CameraOrigin + (-CameraDirection)*20;
    Vector3 cameraDebugVecDir = cameraDebugVecSource + (CameraDirection*120);
    Quaternion curRotation = _targetSnapAgainstMachineRef.MyGridInfo.Rotation;
    Vector3 botPoint = _targetSnapAgainstMachineRef.MyGridInfo.BottomCenter;

    if (DEBUG_drawFaceSnapBoxRayOriginal) {
      Gizmos.DrawSphere(cameraDebugVecSource, 0.2f);
      Gizmos.DrawLine(cameraDebugVecSource, cameraDebugVecDir);
    }

    // The eight baked snap-box vertices are offsets from the target's bottom centre, drawn as
    // twelve edges.
    ref Vector3[] cubeVectors = ref _targetSnapAgainstMachineRef.MyBuilderInfo.bakedData.snapBoxData.vertices;
    if (DEBUG_drawFaceSnapBoxOriginal) {
      if (!_targetSnapAgainstMachineRef.MyBuilderInfo.bakedData.snapBoxData.IsRamp(_targetSnapAgainstMachineRef.GetCommonInfo().variationIndex)) {

        Gizmos.DrawLine(botPoint + cubeVectors[0], botPoint + cubeVectors[1]);
        Gizmos.DrawLine(botPoint + cubeVectors[0], botPoint + cubeVectors[2]);
        Gizmos.DrawLine(botPoint + cubeVectors[1], botPoint + cubeVectors[3]);
        Gizmos.DrawLine(botPoint + cubeVectors[2], botPoint + cubeVectors[3]);

        Gizmos.DrawLine(botPoint + cubeVectors[4], botPoint + cubeVectors[5]);
        Gizmos.DrawLine(botPoint + cubeVectors[4], botPoint + cubeVectors[6]);
        Gizmos.DrawLine(botPoint + cubeVectors[5], botPoint + cubeVectors[7]);
        Gizmos.DrawLine(botPoint + cubeVectors[6], botPoint + cubeVectors[7]);

        Gizmos.DrawLine(botPoint + cubeVectors[0], botPoint + cubeVectors[4]);
        Gizmos.DrawLine(botPoint + cubeVectors[1], botPoint + cubeVectors[5]);
        Gizmos.DrawLine(botPoint + cubeVectors[2], botPoint + cubeVectors[6]);
        Gizmos.DrawLine(botPoint + cubeVectors[3], botPoint + cubeVectors[7]);
      }
      else {
        // Ramps draw only the BackTop layout. Here the removed edge is looked up with the current
        // placement's variation index.
        switch(_targetSnapAgainstMachineRef.MyBuilderInfo.bakedData.snapBoxData.GetRampRemovedEdge(CurrentGridPlacementInfo.variationIndex)) {
          case SnapBoxEdge.BackTop: {
            Gizmos.DrawLine(botPoint + cubeVectors[0], botPoint + cubeVectors[1]);
            Gizmos.DrawLine(botPoint + cubeVectors[0], botPoint + cubeVectors[2]);
            Gizmos.DrawLine(botPoint + cubeVectors[1], botPoint + cubeVectors[3]);
            Gizmos.DrawLine(botPoint + cubeVectors[2], botPoint + cubeVectors[3]);

            Gizmos.DrawLine(botPoint + cubeVectors[6], botPoint + cubeVectors[7]);

            Gizmos.DrawLine(botPoint + cubeVectors[0], botPoint + cubeVectors[6]);
            Gizmos.DrawLine(botPoint + cubeVectors[1], botPoint + cubeVectors[7]);
            Gizmos.DrawLine(botPoint + cubeVectors[2], botPoint + cubeVectors[6]);
            Gizmos.DrawLine(botPoint + cubeVectors[3], botPoint + cubeVectors[7]);
          }
          break;
        }
      }
    }

    Gizmos.color = Color.red;
    Vector3 rotationOrigin = botPoint;

    // The rotated versions turn each point around the target's bottom centre by the target's
    // rotation.
    if (DEBUG_drawFaceSnapBoxRayRotated) {
      Gizmos.DrawSphere(curRotation*(cameraDebugVecSource - rotationOrigin) + rotationOrigin, 0.2f);
      Gizmos.DrawLine(curRotation*(cameraDebugVecSource - rotationOrigin) + rotationOrigin, curRotation*(cameraDebugVecDir - rotationOrigin) + rotationOrigin);
    }

    if (DEBUG_drawFaceSnapBoxRotated && !_targetSnapAgainstMachineRef.MyBuilderInfo.bakedData.snapBoxData.IsRamp(_targetSnapAgainstMachineRef.GetCommonInfo().variationIndex)) {
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[0] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[1] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[0] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[2] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[1] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[3] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[2] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[3] - rotationOrigin) + rotationOrigin);

      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[4] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[5] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[4] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[6] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[5] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[7] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[6] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[7] - rotationOrigin) + rotationOrigin);

      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[0] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[4] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[1] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[5] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[2] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[6] - rotationOrigin) + rotationOrigin);
      Gizmos.DrawLine(curRotation*(botPoint + cubeVectors[3] - rotationOrigin) + rotationOrigin, curRotation*(botPoint + cubeVectors[7] - rotationOrigin) + rotationOrigin);
    }
  }
  #endregion
}
