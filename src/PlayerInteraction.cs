using System;
using System.Collections.Generic;
using PropStreaming;
using UnityEngine;

public class PlayerInteraction : MonoBehaviour
{
    public float interactionRange { get { return _interactionRange; } }
    [SerializeField] float _interactionRange = 8f;
    [SerializeField] float takeResourcesRange = 10f;

    [Space(10)]
    [SerializeField] GameObject takeResourcesBox = null;

    [SerializeField] LayerMask defaultMask;
    [SerializeField] LayerMask buildableMask;

    List<IMachineInstanceRef> targetTakeResourceSources = new List<IMachineInstanceRef>();

    enum TakeResourceMode
    {
        None,
        MachineMultiCollect,
        FrobbableMultiGather,
    }
    TakeResourceMode currentTakeResourceMode = TakeResourceMode.None;
    [NonSerialized]
    public bool wasUsingTakeResourcesBox = false;

    Vector3 takeResourcesBoxOrigin;
    GenericMachineInstanceRef takeResourcesBoxOriginGridObj;
    Bounds _takeResourcesBounds;

    ResourceInfo lastResourceTypeTaken;
    [NonSerialized]
    public int resourcesTakenStreak;
    float lastTimeResourceTaken;
    const float STREAK_DURATION = 1f;// The duration where additional resources taken extends the streak. In seconds

    float lastTimeFrobbableTaken;
    const float MULTI_GATHER_COOLDOWN_TIME = 0.25f;
    public bool usingTakeResourcesBox { get { return currentTakeResourceMode == TakeResourceMode.MachineMultiCollect; } }
    public Bounds takeResourcesBounds { get { return _takeResourcesBounds; } }


    [NonSerialized]
    public GenericMachineInstanceRef targetResourceTakeable = GenericMachineInstanceRef.INVALID_REFERENCE;
    GenericMachineInstanceRef targetMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    public GenericMachineInstanceRef TargetMachineRef { get { return targetMachineRef; } }
    IInteractable targetInteractable;
    GenericMachineInstanceRef lastInspectedMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    GenericMachineInstanceRef lastInspectedPowerableMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    Collider _targetMachineCollider;

    protected Transform DEBUG_testHitObj;
    bool cancelTakeResources;
    public bool canChangeVariantsOfInteractable { get { if(ReplaceTool.IsSelectedAndActive) { return false; } return true; } }
    public bool canRotateInteractable { get { if (ReplaceTool.IsSelectedAndActive) { return false; } return true; } }
    public bool canTakeResources { get { if (ReplaceTool.IsSelectedAndActive) { return false; } return true; } }
    public bool canEnterEraseMode { get { if (ReplaceTool.IsSelectedAndActive || GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_Permabuild)) { return false; } return true; } }

    #region PlayerTokens
    public const string TOK_INTERACT = "Interact";
    public const string TOK_INSPECT = "Inspect";
    public const string TOK_GATHER = "Gather";
    public const string TOK_PICKUP = "Pickup";
    public const string TOK_DETONATE = "Detonate";
    #endregion

    public GenericMachineInstanceRef GetLastInspectedPowerableMachine() { return lastInspectedPowerableMachineRef; }

    /// <summary>
    /// The box is detached from the player so it can be placed in world space without following the
    /// player's transform.
    /// </summary>
    private void OnEnable()
    {
        takeResourcesBox.transform.parent = null;
    }

    private void Start()
    {
        // Because it is detached, the box is registered for cleanup, as it would not go away with
        // the player.
        Player.instance.toCleanupOnExit.Add(takeResourcesBox);
    }

    /// <summary>
    /// The order matters: targets, then input, then the box that uses input state, then prompts
    /// that read all of them.
    /// </summary>
    private void LateUpdate()
    {
        UpdateRaycastTarget();
        ProcessInput();
        UpdateTakeResourcesBox();
        UpdateUI();
    }

    void ProcessInput()
    {
        // A short release acts in one of two ways: a normal interact when no take mode is active,
        // or finishing a machine drag by sending every collected ID in one TakeAllAction.
        if (InputHandler.instance.InteractShortUp)
        {
            if (currentTakeResourceMode == TakeResourceMode.None && canTakeResources)
            {
                if (targetInteractable != null)
                {
                    targetInteractable.Interact();
                }
                // Extra code for Conveyors because they don't actually have IResourceTakeable components (the components are on the TravelNodes)
                if(targetResourceTakeable.IsValid() && (targetResourceTakeable.typeIndex == MachineTypeEnum.Conveyor || targetResourceTakeable.typeIndex == MachineTypeEnum.Inserter))
                {
                    NetworkMessageRelay.instance.SendNetworkAction(new TakeAllAction()
                    {
                        info = new TakeAllInfo()
                        {
                            machineIDs = new uint[] { targetResourceTakeable.instanceId }
                        }
                    });
                }
            }
            else if(currentTakeResourceMode == TakeResourceMode.MachineMultiCollect)
            {
                List<uint> targetIDs = new List<uint>();
                foreach (IMachineInstanceRef targetReference in targetTakeResourceSources)
                {
                    targetIDs.Add(targetReference.instanceId);
                }
                // The action is sent even with an empty ID list; only the sound depends on there
                // being targets.
                NetworkMessageRelay.instance.SendNetworkAction(new TakeAllAction()
                    {
                        info = new TakeAllInfo()
                        {
                            machineIDs = targetIDs.ToArray()
                        }
                    });
                if(targetTakeResourceSources.Count > 0)
                {
                    Player.instance.audio.takeAllResources.PlayRandomClip(true);
                }
                targetTakeResourceSources.Clear();
                currentTakeResourceMode = TakeResourceMode.None;
            }

        }

        if(InputHandler.instance.PutAwayPressed || InputHandler.instance.EraseToggle)
        {
            // Escape out of any multi-mode modes
            if(currentTakeResourceMode != TakeResourceMode.None)
            {
                currentTakeResourceMode = TakeResourceMode.None;
                // cancelTakeResources stays set until the long press is released, so the same hold
                // cannot start a new drag straight away.
                cancelTakeResources = true;
                targetTakeResourceSources.Clear();
            }
        }

        if (InputHandler.instance.InteractLongHeld)
        {
            bool noCurrentTakeMode = currentTakeResourceMode == TakeResourceMode.None;
            bool hasMassCollection = GameState.instance.massCollectSize > 0;
            bool isInErase = Player.instance.builder.InEraseMode;
            // A frobbable target takes priority over a machine drag, and the drag needs
            // massCollectSize above 0.
            if (noCurrentTakeMode && canTakeResources && !cancelTakeResources && !isInErase)
            {
                Frobbable asFrobbable = targetInteractable as Frobbable;
                if(asFrobbable != null)
                {
                    currentTakeResourceMode = TakeResourceMode.FrobbableMultiGather;
                    asFrobbable.Interact();
                    // This records the first gather so UpdateRaycastTarget waits
                    // MULTI_GATHER_COOLDOWN_TIME (0.25s) before the next automatic gather while
                    // the button is held.
                    lastTimeFrobbableTaken = Time.time;
                }
                else if (hasMassCollection)
                {
                    currentTakeResourceMode = TakeResourceMode.MachineMultiCollect;
                }
            }
        }
        if(InputHandler.instance.InteractLongUp)
        {
            if(currentTakeResourceMode == TakeResourceMode.FrobbableMultiGather)
            {
                currentTakeResourceMode = TakeResourceMode.None;
            }
        }
        if(InputHandler.instance.InteractLongDown)
        {
            if(currentTakeResourceMode == TakeResourceMode.MachineMultiCollect)
            {
                UpdateTakeResourcesBox();
            }
        }

        // The cancel flag clears only once the long press is no longer held.
        if(!InputHandler.instance.InteractLongHeld && cancelTakeResources)
        {
            cancelTakeResources = false;
        }
    }

    public GenericMachineInstanceRef GetTargetResourceTakeable() { return targetResourceTakeable; }
    public IInteractable GetTargetInteractable() { return targetInteractable; }

    /// <summary>
    /// Runs first in LateUpdate; ProcessInput and UpdateUI read the targets it sets this frame. All
    /// targets are reset each frame, so a missed hit clears them.
    /// </summary>
    void UpdateRaycastTarget()
    {
        targetInteractable = null;
        // The outline flag from the last frame is kept so the outline pass is turned off only
        // once, when targeting stops.
        bool hadSomethingTargeted = hasOutlineOn;
        hasOutlineOn = false; // Reset target no matter what.
        if(Player.instance.fpcontroller.hasCamHit)
        {
            if (Player.instance.fpcontroller.camHit.collider != null)
            {
                RaycastHit hit = Player.instance.fpcontroller.camHit;
                if (hit.collider != null)
                {
                    if (hit.collider.CompareTag("IInteractable") || hit.collider.CompareTag("Destructible") || hit.collider.CompareTag("Frobbable"))
                    {
                        // Range is measured to the collider's closest point, not to the ray hit.
                        if(WELVEREL_Utils.Distance(hit.collider.ClosestPoint(Player.instance.cam.transform.position), Player.instance.cam.transform.position) <= interactionRange)
                        {
                            IInteractable lookAtInteractable = CheckForInteraction(hit);
                            Frobbable frob = lookAtInteractable as Frobbable;
                            if(frob != null)
                            {
                                targetInteractable = frob;
                                bool isRenderingStream = frob.streamData != null;
                                bool canInteract = frob.interactable;
                                bool isInteractText = frob.interactButtonPromptOverride == TOK_GATHER;
                                // Go through interactables we can highlight.
                                if(!usingTakeResourcesBox && isRenderingStream && canInteract && isInteractText)
                                {
                                    PropManager.instance.RenderOutline(frob.lookup);
                                    Player.instance.outlinePrePassCam.SetTargetOutlineable(true);
                                    hasOutlineOn = true;
                                }
                                // Holding the button over frobbables gathers one every 0.25s while
                                // the view sweeps across them.
                                if(currentTakeResourceMode == TakeResourceMode.FrobbableMultiGather && (Time.time - lastTimeFrobbableTaken) >= MULTI_GATHER_COOLDOWN_TIME)
                                {
                                    frob.Interact();
                                    lastTimeFrobbableTaken = Time.time;
                                }
                            }
                            else if(targetInteractable == null)
                            {
                                targetInteractable = lookAtInteractable;
                            }
                        }
                    }
                }
            }
        }
        // Turn off the outline pass if nothing was targeted.
        if(hadSomethingTargeted && !hasOutlineOn)
        {
            Player.instance.outlinePrePassCam.SetTargetOutlineable(false);
        }

        targetResourceTakeable = GenericMachineInstanceRef.INVALID_REFERENCE;
        targetMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
        _targetMachineCollider = null;
        DEBUG_testHitObj = null;

        if (Player.instance.fpcontroller.hasCamHit)
        {
            if (Player.instance.fpcontroller.camHit.collider != null)
            {
                RaycastHit hit = Player.instance.fpcontroller.camHit;
                Transform hitTransform = hit.collider != null ? hit.collider.transform : null;
                DEBUG_testHitObj = hitTransform;

                // With the redo of physics colliders this works and differs from FindMachineRelatedMachineScript.
                // First, try to find the ref by the object we clicked on.
                targetMachineRef = hit.collider.gameObject.FindMachineRef();
                // We previously used FindMachineRelatedScript to get the machine we're looking at.
                // They may have clicked on a boat Transform or a conveyor Transform, we can then look up the
                // respective CoreObject and have whatever we want to use it for
                if(!targetMachineRef.IsValid())
                {
                    MachineBasedLogisticsObject rootmostBasedLogisticsObject = hitTransform.FindRootmostMachineBasedLogisticsObject();

                    // For this frame we may actually be targeting an object, but based on our obtuse raycasting we won't actually get it from above
                    // because it's possible our raycast shot into a boat or something and hit it first, so we can check targetInteractable from above.
                    // Ideally we don't replicate this functionality in the future.
                    if (rootmostBasedLogisticsObject == null && targetInteractable != null)
                    {
                        rootmostBasedLogisticsObject = targetInteractable.transform.FindRootmostMachineBasedLogisticsObject();
                        // Note; We could try to grab info from targetInteractable after this, but their MachineRef ID doesn't correspond to their 
                        // MachineInstanceReference through the logistics system...
                    }
                    if (rootmostBasedLogisticsObject != null)
                    {
                        targetMachineRef = rootmostBasedLogisticsObject.MyCoreObject.AsGeneric();
                    }
                }
                // Get the raycast position at the voxel level in case we're targeting a floor or something.
                if(!targetMachineRef.IsValid())
                {
                    RaycastHit hitInfo = Player.instance.fpcontroller.camHit;
                    Vector3 camTransformPosition = Player.instance.cam.transform.position;
                    // Falls back to the machine in the struck voxel, for example a floor tile
                    // without its own machine reference.
                    VoxelManager.instance.GetStruckVoxelPoint(new Ray(camTransformPosition, (hitInfo.point - camTransformPosition).normalized), out Vector3Int worldPos);
                    GridManager.instance.TryGetMachine(worldPos, out targetMachineRef);
                }
                
                // We want to use the closest point here if we're not using a convex mesh collider, or else the entire mesh's bounds are considered.
                float distToPlayer = WELVEREL_Utils.Distance(hit.point, Player.instance.cam.transform.position);
                // Non-convex MeshCollider does not support ClosestPoint, so the ray hit distance
                // is kept for those colliders.
                if (!(hit.collider is MeshCollider) || ((MeshCollider)hit.collider).convex)
                {
                    distToPlayer = WELVEREL_Utils.Distance(hit.collider.ClosestPoint(Player.instance.cam.transform.position), Player.instance.cam.transform.position);
                }

                if (targetMachineRef.IsValid())
                {
                    _targetMachineCollider = hit.collider;
                    // Need to check distance to make sure they aren't hitting it
                    if (distToPlayer <= interactionRange) // Using outer max
                    {
                        if (targetMachineRef.IsResourceTakeable)
                        {
                            // We found a resource-takeable object that is in our range.
                            targetResourceTakeable = targetMachineRef;
                        }
                    }
                    else
                    {
                        // Too far away, reset reference.
                        targetMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
                    }

                }
            }
        }
        if(!targetMachineRef.IsValid() && targetInteractable != null)
        {
            ProductionTerminalCallbacks targetedTerminalCallback = targetInteractable as ProductionTerminalCallbacks;
            if(targetedTerminalCallback != null)
            {
                // A terminal callback resolves to its primary terminal, so any part of the
                // terminal counts as that one machine.
                targetMachineRef = targetedTerminalCallback.myMachineRef.Get<ProductionTerminalInstance>().primary.AsGeneric();
            }
        }
        // The powered-machine check runs only when the inspected machine changes, not every frame.
        if (targetMachineRef.IsValid() && !lastInspectedMachineRef.Equals(targetMachineRef))
        {
            lastInspectedMachineRef = targetMachineRef;
            // Depending on the machine type, we may get powered entities and should record this machine as being inspected for last-powered.
            if(targetMachineRef.typeIndex == MachineTypeEnum.ProductionTerminal)
            {
                List<MachineInstanceRef<ProductionTerminalInstance>> hvcModules = targetMachineRef.Get<ProductionTerminalInstance>().hvcModules;
                if(hvcModules != null && hvcModules.Count > 0)
                {
                    lastInspectedPowerableMachineRef = targetMachineRef;                    
                }
            }
            else
            {
                if(targetMachineRef.typeIndex == MachineTypeEnum.HighVoltageCable)
                {
                    lastInspectedPowerableMachineRef = targetMachineRef;
                }
                else
                {
                    // A machine counts as last powerable only when its top-level network has at
                    // least one powered object. High-voltage IDs are first mapped to their parent
                    // network.
                    ref PowerInfo powerRef = ref targetMachineRef.GetPowerInfo();
                    if (powerRef.hasPowerConnection)
                    {
                        // High voltage networks have certain numbers that correspond to the power network at the top level, get that network
                        PowerNetwork powerNetworkTopLevel;
                        if (powerRef.hvNetwork >= 0)
                        {
                            int powerNet = PowerState.instance.GetParentPowerNetworkForHighVoltage(powerRef.hvNetwork);
                            powerNetworkTopLevel = PowerNetwork.GetTopLevelParentNetwork(powerNet);
                        }
                        else
                        {
                            powerNetworkTopLevel = PowerNetwork.GetTopLevelParentNetwork(powerRef.powerNetwork);
                        }

                        if (powerNetworkTopLevel != null && powerNetworkTopLevel.myPoweredObjects.Count > 0)
                        {
                            // If we're in a network that has powered entities, return true!
                            lastInspectedPowerableMachineRef = targetMachineRef;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns -1 when no machine or collider is targeted.
    /// </summary>
    public int GetTargetMachineColliderIndex()
    {
        // If we don't have this information then return '-1', an invalid number, which would imply a mouse-out refresh.
        if (targetMachineRef.IsValid() && _targetMachineCollider != null)
        {
            return MachineColliderManager.LookUpIndexNumberForCollider(targetMachineRef, _targetMachineCollider);
        }
        else
        {
            return -1;
        }
    }

    private IInteractable CheckForInteraction(RaycastHit hit)
    {
        Collider collider = hit.collider;
        // Order matters: a Frobbable component wins, then collider-manager data with a non-None
        // interaction type, and a plain IInteractable component last.
        Frobbable frobbable = collider.GetComponent<Frobbable>();
        // Make sure our standard frobbable code comes FIRST before the PropManager code.
        if (frobbable != null)
        {
            return frobbable;
        }
        // Because we don't want to instantiate a prefab in the PropManager and because this check
        // literally CANNOT be a macro I've relegated it to fire AFTER the Frobbable checks.
        else if (MachineColliderManager.gameObjectToColliderInformation.TryGetValue(collider.gameObject, out var colliderInfo) 
            && colliderInfo.InteractionType != InteractableType.None)
        {
            // This allocates a new wrapper each time the check runs.
            return new NoMonoBehaviourInteraction(colliderInfo.InteractionType, collider.gameObject, colliderInfo.MachineInstanceRef);
        }
        // First attempt to use the direct component on the target.
        else if (collider.GetComponent<IInteractable>() != null)
        {
            return collider.GetComponent<IInteractable>();
        }
        return null;
    }

    /// <summary>
    /// The streak resets to count when the resource type changes or more than STREAK_DURATION (1s)
    /// has passed since the last take; otherwise it adds to the current streak.
    /// </summary>
    public void RecordStreak(ResourceInfo ri, int count = 1)
    {
        if(lastResourceTypeTaken != ri || WELVEREL_Utils.TimeElapsed(lastTimeResourceTaken, STREAK_DURATION) > STREAK_DURATION)
        {
            lastResourceTypeTaken = ri;
            resourcesTakenStreak = count;
        }
        else
        {
            resourcesTakenStreak += count;
        }
        lastTimeResourceTaken = Time.time;
    }

    void UpdateUI()
    {
        if(UIManager.instance == null)
        {
            return;
        }
        // Every prompt is hidden first, then the ones that apply are shown again, so a prompt from
        // an earlier target never lingers.
        takeResourcesBox.SetActive(usingTakeResourcesBox);
        UIManager.instance.hud.SetButtonSetVisible("X Button_Take", false);
        UIManager.instance.hud.SetButtonSetVisible("X Button_Craft", false);
        UIManager.instance.hud.SetButtonSetVisible("X Button_Open", false);
        UIManager.instance.hud.SetButtonSetVisible("X Button_Sleep", false);
        UIManager.instance.hud.SetButtonSetVisible("X Button_Inspect", false);
        UIManager.instance.hud.SetButtonSetVisible("Pickaxe", false);
        UIManager.instance.hud.SetButtonSetVisible("Pickaxe_Resource", false);
        UIManager.instance.hud.SetButtonSetVisible("View Eraseable", false);
        UIManager.instance.hud.SetButtonSetVisible("View Grid Object", false);
        UIManager.instance.hud.SetButtonSetVisible("View Resource Takeable", false);
        UIManager.instance.hud.SetButtonSetVisible("Resource Take Mode", false);
        UIManager.instance.hud.SetButtonSetVisible("X Button_Inspect", false);
        UIManager.instance.hud.SetButtonSetVisible("Change Variant", false);

        bool is_hidden = Player.instance.builder.IsEyedropperHidden;
        UIManager.instance.hud.SetButtonSetVisible("Copy", Player.instance.builder.CanEyeDrop);
        UIManager.instance.hud.SetButtonSetVisible("Paste Recipe", Player.instance.builder.CanPasteEyeDropRecipe);
        UIManager.instance.hud.SetButtonSetVisible("Copy - Clear Schematic", !is_hidden && Player.instance.builder.IsHoldingEyedropperSchematic);
        UIManager.instance.hud.SetButtonSetVisible("Copy - Clear Filter", !is_hidden && Player.instance.builder.IsHoldingEyedropperFilter);
        UIManager.instance.hud.SetButtonSetVisible("Copy - Quit", !is_hidden && Player.instance.builder.IsEyeDropping && !Player.instance.builder.IsHoldingEyeDropRecipe && Player.instance.builder.CanHideBuilder);
        UIManager.instance.hud.SetButtonSetVisible("Copy - Back to Copy", is_hidden && Player.instance.builder.CanHideBuilder);

        UIManager.instance.hud.SetOverrideButtonSetVisible(false, "");
        if (usingTakeResourcesBox)
        {
            UIManager.instance.hud.SetButtonSetVisible("Resource Take Mode", true);
        }
        else
        {
            if(targetInteractable != null)
            {
                if(targetInteractable.interactable && targetInteractable.showHudPrompt)
                {
                    // The literal "None" override counts as no override and falls back to the
                    // Inspect prompt.
                    if(!string.IsNullOrEmpty(targetInteractable.interactButtonPromptOverride) && targetInteractable.interactButtonPromptOverride != "None")
                    {
                        UIManager.instance.hud.SetOverrideButtonSetVisible(true, targetInteractable.interactButtonPromptOverride);
                    }
                    else
                    {
                        UIManager.instance.hud.SetButtonSetVisible("X Button_Inspect", true);
                    }
                }
                // Special case for ProductionTerminalCallback
                if (targetInteractable.myMachineRef.IsValid() && !Player.instance.builder.InAContructionMode)
                {
                    if (targetInteractable.myMachineRef.CanErase() && !Player.instance.builder.InEraseMode && canEnterEraseMode)
                    {
                        UIManager.instance.hud.SetButtonSetVisible("View Eraseable", true);
                    }
                    if (canRotateInteractable)
                    {
                        if (targetInteractable.myMachineRef.CanRotate())
                        {
                            UIManager.instance.hud.SetButtonSetVisible("View Grid Object", true);
                        }
                    }
                    if (canChangeVariantsOfInteractable)
                    {
                        if (targetInteractable.myMachineRef.CanChangeVariant())
                        {
                            UIManager.instance.hud.SetButtonSetVisible("Change Variant", true);
                        }
                    }
                }
            }
            if(targetResourceTakeable.IsValid() && !Player.instance.builder.InAContructionMode)
            {
                UIManager.instance.hud.SetButtonSetVisible("View Resource Takeable", canTakeResources && GameState.instance.massCollectSize > 0); // Use to control visibility with machine takeable
                if (targetResourceTakeable.CanErase() && !Player.instance.builder.InEraseMode && canEnterEraseMode)
                {
                    // Production terminals never show the erase prompt through the
                    // resource-takeable path.
                    UIManager.instance.hud.SetButtonSetVisible("View Eraseable", targetResourceTakeable._typeIndex != MachineTypeEnum.ProductionTerminal);
                }
                if (canRotateInteractable && targetResourceTakeable.CanRotate())
                {
                    UIManager.instance.hud.SetButtonSetVisible("View Grid Object", true);
                }
                if (canChangeVariantsOfInteractable && targetResourceTakeable.CanChangeVariant())
                {
                    UIManager.instance.hud.SetButtonSetVisible("Change Variant", true);
                }
            }
            // Erase is offered for plain machine targets that have neither an interactable nor a
            // takeable.
            if(targetInteractable == null && !targetResourceTakeable.IsValid() && targetMachineRef.IsValid() && targetMachineRef.CanErase() && !Player.instance.builder.InEraseMode)
            {
                UIManager.instance.hud.SetButtonSetVisible("View Eraseable", true);
            }
        }
        UIManager.instance.hud.RefreshButtonMappingVisibility();
    }

    void UpdateMachineTakeResourcesBox(Vector3 targetPos)
    {
        Camera camRef = Player.instance.cam;
        RaycastHit hitInfo;
        GenericMachineInstanceRef boundsWithMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
        if(Physics.Raycast(camRef.transform.position, camRef.transform.forward, out hitInfo, takeResourcesRange, buildableMask, QueryTriggerInteraction.Ignore))
        {
            // We want to know if we'll grab a machine when we click, in which case take the entire machine's origin and use that to the min/max of the target
            boundsWithMachine = hitInfo.collider.gameObject.FindMachineRef();
        }

        // The origin is fixed only on the first frame of a drag; wasUsingTakeResourcesBox is set
        // at the end of UpdateTakeResourcesBox, so later frames only move the target point.
        if (!wasUsingTakeResourcesBox)
        {
            // If we're grabbing a game object, have the box be centered at its origin.
            if(targetMachineRef.IsValid())
            {
                takeResourcesBoxOriginGridObj = targetMachineRef;
                // A machine origin uses its grid center, so the box starts from the whole machine
                // and not from the exact hit point.
                takeResourcesBoxOrigin = takeResourcesBoxOriginGridObj.MyGridInfo.Center;
            }
            else
            {
                takeResourcesBoxOriginGridObj = GenericMachineInstanceRef.INVALID_REFERENCE;
                takeResourcesBoxOrigin = targetPos;
            }
        }
        // If we create the origin bounds from the start point, a bounds that is at the target point and otherwise no size
        // then this will always have its min/max encapsulate the structure we're clicking on
        _takeResourcesBounds = new Bounds(takeResourcesBoxOrigin, Vector3.zero);


        // Do some initial bounds checking incase the structure we've discovered is part of our starting point.
        if (takeResourcesBoxOriginGridObj.IsValid())
        {
            _takeResourcesBounds.EncapsulateMachine(takeResourcesBoxOriginGridObj);
        }
        else
        {
            _takeResourcesBounds.Encapsulate(takeResourcesBoxOrigin);
        }
        // Always encapsulate the target point to be within the bounds
        _takeResourcesBounds.Encapsulate(targetPos);


        // Point in the direction of the target from the source and multiply appropriately
        Vector3 minimumSize = new Vector3(_takeResourcesBounds.size.x, 0, _takeResourcesBounds.size.z);
        // We want to abide by mass collect size; if we surpass the mass collection size, then reduce our square area size by the difference between our area size and the max mass collect size.
        // The formula is effectively Size / (SquareRoot (Area / MassCollectSize)) or in English we take our current area size and reduce it by how many
        // times the current area fits into max mass collect size, which is our cutoff for objects we'd like to mass pick up.
        // ex. if we are at 18 blocks area, and have mass collect size of 6, we'd have
        // Size / (SquareRoot (18 / 6)) or Size / (SquareRoot (3)) or Size / 1.732 (44% reduction)
        if(_takeResourcesBounds.size.x * _takeResourcesBounds.size.z > GameState.instance.massCollectSize)
        {
            // Shrinks both horizontal sides by the same factor so x*z lands exactly on
            // massCollectSize. Example: a 6x3 footprint (area 18) with massCollectSize 6 divides
            // each side by sqrt(3), about 1.732, giving roughly 3.46x1.73, whose area is 6.
            minimumSize = minimumSize / Mathf.Sqrt((_takeResourcesBounds.size.x * _takeResourcesBounds.size.z) / GameState.instance.massCollectSize);
        }
        // For the Y axis everything gets to go full extents from the origin, but min size is 0.9f as a rough estimate of how tall a player is.
        minimumSize.y = Mathf.Max(_takeResourcesBounds.size.y, 0.9f);

        // We want to pick up all blocks from the direction we click, so start the box based on the left-bottom-forward (state of no end bounds)
        _takeResourcesBounds = new Bounds(takeResourcesBoxOrigin, Vector3.zero);
        // Potentially flip the start of min/max bounds based on the target/player position
        Vector3 initialBounds = takeResourcesBoxOrigin;
        // The signs of this vector choose which corner the box grows from, so the selection always
        // reaches away from the origin toward where the player is looking.
        Vector3 directionToTarget = targetPos - takeResourcesBoxOrigin;
        if (directionToTarget.x < 0)
        {
            minimumSize.x = -minimumSize.x;
        }
        // Y only flips below -0.25, so a target slightly lower than the origin still grows the box
        // upward.
        if (directionToTarget.y < -0.25f)
        {
            minimumSize.y = -minimumSize.y; // Use a threshold because the player falls onto the target object, not looks up at it.
        }
        if (directionToTarget.z < 0)
        {
            minimumSize.z = -minimumSize.z;
        }
        // Keep below sanity check if possible..
        if (takeResourcesBoxOriginGridObj.IsValid())
        {
            // With a machine origin, the growth starts from the machine's own bounds corner
            // nearest the target side, so the whole origin machine stays inside the box.
            _takeResourcesBounds.EncapsulateMachine(takeResourcesBoxOriginGridObj);
            // Make sure to flip the start of min/max bounds based on the target/player position
            initialBounds = _takeResourcesBounds.min;
            if (directionToTarget.x < 0)
            {
                initialBounds.x = _takeResourcesBounds.max.x;
            }
            if (directionToTarget.y < -0.25f)
            {
                initialBounds.y = _takeResourcesBounds.max.y;
            }
            if (directionToTarget.z < 0)
            {
                initialBounds.z = _takeResourcesBounds.max.z;
            }
        }

        // Grab the whole area we will have selected
        _takeResourcesBounds.Encapsulate(initialBounds + minimumSize);

        // Only encapsulate machines, and keep within maximum mass collect area
        if(boundsWithMachine.IsValid())
        {
            // Stretching the bounds to cover a whole machine can push the area past
            // massCollectSize, so the box before stretching is kept and restored in that case.
            Bounds lastValidBounds = _takeResourcesBounds;
            // This encapsulates targetMachineRef, not boundsWithMachine; boundsWithMachine is only
            // checked for validity here.
            _takeResourcesBounds.EncapsulateMachine(targetMachineRef);
            if(_takeResourcesBounds.size.x * _takeResourcesBounds.size.z > GameState.instance.massCollectSize)
            {
                _takeResourcesBounds = lastValidBounds;
            }
        }


        // Create the HashSet to find all entities in our overlap box.
        HashSet<IMachineInstanceRef> newTargetObjects = new HashSet<IMachineInstanceRef>();
        // OverlapBox takes half-sizes, so extents is passed rather than size. Several colliders of
        // one machine collapse into one entry in the HashSet.
        Collider[] overlapTempInfo = Physics.OverlapBox(_takeResourcesBounds.center, _takeResourcesBounds.extents, Quaternion.identity, buildableMask);
        for (int i = 0; i < overlapTempInfo.Length; i++)
        {
            GenericMachineInstanceRef machineRef = overlapTempInfo[i].gameObject.FindMachineRef();
            if(machineRef.IsValid())
            {
                newTargetObjects.Add(machineRef.CastToInterface());
            }
        }
        int oldTargetCount = targetTakeResourceSources.Count;
        targetTakeResourceSources.Clear();
        foreach(IMachineInstanceRef nextStruct in newTargetObjects)
        {
            // Only sources that allow both inventory changes and mass collection are kept, so the
            // list can end up smaller than the number of machines overlapped.
            if(nextStruct.GetCommonInfo().canModifyInventory && nextStruct.GetCommonInfo().canMassCollect)
            {
                targetTakeResourceSources.Add(nextStruct);
            }
        }
        // The sound is tied to a change in count only, so swapping one machine for another with
        // the same total plays nothing.
        if(targetTakeResourceSources.Count != oldTargetCount)
        {
            Player.instance.audio.moveBuildingOnGrid.PlayRandomClip(true);
        }
    }

    /// <summary>
    /// Runs from LateUpdate and again from ProcessInput when the long press begins, so the first
    /// drag frame already has a box and targets.
    /// </summary>
    void UpdateTakeResourcesBox()
    {
        Camera camRef = Player.instance.cam;
        RaycastHit hitInfo;
        if(!cancelTakeResources && currentTakeResourceMode == TakeResourceMode.MachineMultiCollect)
        {
            // If the ray hits nothing, the target is the point at full takeResourcesRange along
            // the view.
            Vector3 targetPos = camRef.transform.position + camRef.transform.forward * takeResourcesRange;
            if (Physics.Raycast(camRef.transform.position, camRef.transform.forward, out hitInfo, takeResourcesRange, defaultMask, QueryTriggerInteraction.Ignore))
            {
                targetPos = hitInfo.point;
            }

            if (currentTakeResourceMode == TakeResourceMode.MachineMultiCollect)
            {
                UpdateMachineTakeResourcesBox(targetPos);
            }
        }
        else if(!cancelTakeResources && Physics.Raycast(camRef.transform.position, camRef.transform.forward, out hitInfo, takeResourcesRange, buildableMask, QueryTriggerInteraction.Ignore))
        {
            // not in multi-collect drag mode but hovering on our default buildable mask, allow for single item collection regardless of 'mass collection' gamemode settings.
            MachineBasedLogisticsObject hitScript = hitInfo.collider.transform.FindRootmostMachineBasedLogisticsObject();
            if(hitScript != null && hitScript.MyCoreObject != null && hitScript.MyCoreObject.IsValid() && hitScript.MyCoreObject.GetCommonInfo().canModifyInventory)
            {
                IMachineInstanceRef foundObject = hitScript.MyCoreObject;
                // The hover sound plays only when the hovered object changes, and never for
                // conveyors, floors or stairs.
                if(targetTakeResourceSources.Count == 0 || !foundObject.Equals(targetTakeResourceSources[targetTakeResourceSources.Count-1]))
                {
                    if(foundObject.typeIndex != MachineTypeEnum.Conveyor && foundObject.typeIndex != MachineTypeEnum.Floor && foundObject.typeIndex != MachineTypeEnum.Stairs)
                    {
                        Player.instance.audio.moveBuildingOnGrid.PlayRandomClip(true);
                    }
                }
                targetTakeResourceSources.Clear();
                targetTakeResourceSources.Add(foundObject);
            }
            else if(targetTakeResourceSources.Count > 0)
            {
                targetTakeResourceSources.Clear();
            }
        }
        else
        {
            targetTakeResourceSources.Clear();
        }

        

        // Must come after the box update; on the next frame it tells UpdateMachineTakeResourcesBox
        // whether the origin is already fixed.
        wasUsingTakeResourcesBox = usingTakeResourcesBox;
        // Transform the box gameObject to match.
        takeResourcesBox.transform.localScale = takeResourcesBounds.size;
        // The box is placed at bounds.min with the full size as scale, so its mesh is expected to
        // span 0..1 from its pivot.
        takeResourcesBox.transform.position = takeResourcesBounds.min;
        takeResourcesBox.transform.rotation = Quaternion.identity;
    }

    #region Resource Take Helpful Methods
    List<ResourceStack> GetAllResourcesToTake()
    {
        // Make a list of Resource Stacks.
        Dictionary<ResourceInfo, int> resourcesTaken = new Dictionary<ResourceInfo, int>();

        // Go through all valid sources to take from, which are pre-recorded.
        for(int i = 0; i < targetTakeResourceSources.Count; i++)
        {
            // Just get a 'peek' at the resources, no modifications.
            List<ResourceStack> foundResources = ((IResourceTakeable)targetTakeResourceSources[i]).PeekResourcesToTake();
            for(int j = 0; j < foundResources.Count; j++)
            {
                ResourceStack foundResource = foundResources[j];
                if(!foundResource.isEmpty)
                {
                    if(!resourcesTaken.ContainsKey(foundResource.info))
                    {
                        resourcesTaken.Add(foundResource.info, 0);
                    }
                    // Counts of the same resource from different sources are added together; empty
                    // stacks are skipped.
                    resourcesTaken[foundResource.info] += foundResource.count;
                }
            }
        }
        return ResourceStack.MakeResourceStacks(resourcesTaken);
    }
    /// <summary>
    /// Grab all resources that would be taken; then return a list of them, limited to the top selected; along with a bool for if we should show 'and more' text
    /// </summary>
    /// <param name="numTopPlaces"></param>
    /// <returns></returns>
    public List<ResourceStack> GetTopResources(int numTopPlaces, out bool showMoreText)
    {
        List<ResourceStack> resourcesToReturn = new List<ResourceStack>();
        // Sort by total resources to find top numTopPlaces resources to take.
        List<ResourceStack> foundResources = GetAllResourcesToTake();
        // Sorted by count, largest first. The subtraction comparer relies on counts being small
        // enough not to overflow.
        foundResources.Sort(new Comparison<ResourceStack>((x, y) => y.count - x.count));

        // Go through and limit to desired size.
        for (int i = 0; i < numTopPlaces; i++)
        {
            if (i >= foundResources.Count)
            {
                showMoreText = false;
                return resourcesToReturn;
            }
            resourcesToReturn.Add(foundResources[i]);
        }
        showMoreText = foundResources.Count > numTopPlaces;
        return resourcesToReturn;
    }
    #endregion

    bool hasOutlineOn;
}
