/*
 * Places monorail transit poles, depots and the cables between them, and switches the active
 * placement type as the player aims and clicks. Each frame OnUpdate routes to the cable, depot or
 * pole update. That update positions the active hologram, tracks the connection under the cursor
 * and redraws the rail preview from the chain's start connection. OnBuildPress vets a press.
 * GenerateNetworkData then fills a MassTransitBuildInfo through PreBuild and halts input until
 * PostBuild runs, and BuildObjectWithCables builds the object and its cable from that info,
 * writing the ids it used back into it. PostBuild can start a new chain from a given instance id,
 * so rails continue from the object just built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;
using static GridManager;

public class MassTransitBuilder : ProceduralBuilder
{
    public TransitCableDefinition cableDef;
    public TransitPoleDefinition poleDef;
    public TransitDepotDefinition depotDef;

    /// <summary>
    /// Number of pole variations that OnSwapVariationPress cycles through, with indices 0 to 2.
    /// </summary>
    private const int NUM_POLE_VARIATIONS = 3;

    /// <summary>
    /// Depot definition last handed to CreateNewInstance, used to return to depot placement after a
    /// temporary switch to pole or cable mode.
    /// </summary>
    private TransitDepotDefinition currentDepotType;
    /// <summary>
    /// Type being previewed right now. It can move away from originalPlacementType while aiming,
    /// for example to TransitCable when a pole with a free side is under the cursor.
    /// </summary>
    private MachineTypeEnum currentPlacementType;
    /// <summary>
    /// Type the builder was opened or last set for with asOriginal true. RevertToOriginalDef and
    /// OnCancel use it to undo temporary switches.
    /// </summary>
    private MachineTypeEnum originalPlacementType;

    /// <summary>
    /// One hologram per definition uniqueId, created on first use by SetToDef and reused after
    /// that, so switching modes does not regenerate previews.
    /// </summary>
    private readonly Dictionary<int, StreamedHologramData> hologramsByType = new Dictionary<int, StreamedHologramData>();

    /// <summary>
    /// Footprint origin, size, bottom centre and rotation recorded by OnUpdateCable.
    /// SetGridDimensions later reads lastDim and lastBottomCenter to size the grid box.
    /// </summary>
    public Vector3Int lastPos;
    public Vector3Int lastDim;
    public Vector3 lastBottomCenter;
    public int lastRotation;
    /// <summary>
    /// Pole height used for the next pole. SetToDef resets it to poleDef.minHeight when the pole
    /// hologram is first created, and OnSwapVariationPress cycles it up to poleDef.maxHeight.
    /// </summary>
    public int curPoleHeight;

    /// <summary>
    /// Computed by PreBuild from the placed object's footprint. cachedChainWireEndpoint becomes the
    /// rail preview's start in PostBuild when a chain continues.
    /// </summary>
    private Vector3Int cachedChainMachinePos;
    private Vector3Int cachedChainMachineAttachVoxel;
    private Vector3 cachedChainWireEndpoint;
    /// <summary>
    /// True while a chain is in progress, meaning the next placed pole or depot should also get a
    /// cable from startCableConn.
    /// </summary>
    private bool hasCachedChain;
    /// <summary>
    /// First end of the rail being drawn. Empty (Clear) when no cable is started.
    /// </summary>
    private CableEndPoint startCableConn;
    /// <summary>
    /// Pole or depot connection currently under the cursor. useSpecialCoords and
    /// FilterSpecialCoords depend on it.
    /// </summary>
    private CableEndPoint highlightedCableConn;
    /// <summary>
    /// Preview of the rail between startCableConn and the cursor target. It is created once in
    /// OnShow and shown or abandoned as the state changes, never replaced.
    /// </summary>
    public MonorailHologramData prevRailHologram;

    /// <summary>
    /// Source of newBuildInfo.erasedCableId in PreBuild. Every reset point in this class sets it
    /// back to INVALID_REFERENCE.
    /// </summary>
    private MachineInstanceRef<TransitCableInstance> grabbedCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;

    private bool hasInit;

    /// <summary>
    /// Build info filled in over successive frames and by PreBuild. It is cloned into the network
    /// action and then replaced by a fresh instance, so later edits do not touch the sent copy.
    /// </summary>
    private MassTransitBuildInfo newBuildInfo = new MassTransitBuildInfo();
    /// <summary>
    /// x/z footprint tiles of the highlighted object at its minPos height, filled by OnUpdateCable
    /// and handed out by FilterSpecialCoords.
    /// </summary>
    private readonly HashSet<Vector3Int> highlightedObjBase = new HashSet<Vector3Int>();

    public override bool useSpecialCoords
    {
        get
        {
            return highlightedCableConn.IsValid();
        }
    }

    public override bool canRotate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Reports 0 while a temporary placement type is active, for example cable mode entered from
    /// pole mode, and 1 when the current type matches the original.
    /// </summary>
    public override int currentNumUnits
    {
        get
        {
            if (currentPlacementType != originalPlacementType)
            {
                return 0;
            }
            return 1;
        }
    }

    public override bool hasVariations
    {
        get
        {
            return currentPlacementType == MachineTypeEnum.TransitPole;
        }
    }

    public override bool allowVariantUI
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// First-show setup runs only once. Later shows keep the chain state and the existing rail
    /// preview hologram.
    /// </summary>
    public override void OnShow()
    {
        if (!hasInit)
        {
            hasInit = true;
            hasCachedChain = false;
            startCableConn.Clear();
            highlightedCableConn.Clear();

            prevRailHologram = cableDef.GenerateUnbuiltHologramData() as MonorailHologramData;
        }
        base.OnShow();
    }
    /// <summary>
    /// Abandons every preview this builder owns. prevRailHologram is kept rather than nulled so
    /// OnShow does not need to recreate it, while myHolo and the passed-in hologram are dropped.
    /// </summary>
    public override void CleanupInstance(ref StreamedHologramData oldHolo)
    {
        if (oldHolo != null)
        {
            oldHolo.AbandonHologramPreview();
            oldHolo = null;
        }
        if (prevRailHologram != null)
        {
            prevRailHologram.AbandonHologramPreview();
        }
        if (myHolo != null)
        {
            myHolo.AbandonHologramPreview();
            myHolo = null;
        }
    }

    /// <summary>
    /// A depot type is remembered for later reverts. While a chain has temporarily switched the
    /// builder to poles, the pole definition stays active instead of newType.
    /// </summary>
    public override void CreateNewInstance(BuilderInfo newType)
    {
        if (newType is TransitDepotDefinition depotType)
        {
            currentDepotType = depotType;
        }

        SetToDef(currentPlacementType == MachineTypeEnum.TransitPole ? poleDef : newType);
    }
    /// <summary>
    /// Swaps the active hologram to curDef's cached one, creating and caching it on first use. Call
    /// with asOriginal false for temporary switches, so originalPlacementType still names the type
    /// to revert to.
    /// </summary>
    void SetToDef(BuilderInfo curDef, bool asOriginal = true)
    {
        if (myHolo != null)
        {
            myHolo.AbandonHologramPreview();
        }

        if (!hologramsByType.TryGetValue(curDef.uniqueId, out myHolo))
        {
            myHolo = curDef.GenerateUnbuiltHologramData();
            hologramsByType[curDef.uniqueId] = myHolo;

            // A new pole hologram starts at minimum height with the current variation applied.
            // After that the cached pole keeps whatever height and variation it last had.
            if (curDef == poleDef)
            {
                curPoleHeight = poleDef.minHeight;
                myHolo.SetHologramVariation(currentVariationIndex);
            }
        }

        // The grid info is re-initialised from the definition on every switch, so footprint and
        // dimensions always match the active type.
        curDef.InitGridInfo(ref myNewGridInfo);

        Player.instance.builder.SetBuildableInstance(myHolo);
        newBuildInfo.machineType = curDef.uniqueId;
        currentPlacementType = curDef.GetInstanceType();
        if (asOriginal)
        {
            originalPlacementType = curDef.GetInstanceType();
        }

    }

    /// <summary>
    /// Clears the chain, the highlight and the pending build info. prevRailHologram exists only
    /// after OnShow has run once, so hasInit guards the abandon call.
    /// </summary>
    public override void OnReset()
    {
        newBuildInfo.machineType = -1;
        newBuildInfo.erasedCableId = 0;

        grabbedCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
        hasCachedChain = false;
        startCableConn.Clear();
        highlightedCableConn.Clear();
        currentDepotType = null;
        currentPlacementType = MachineTypeEnum.NONE;
        if (hasInit)
        {
            prevRailHologram.AbandonHologramPreview();
        }
    }

    /// <summary>
    /// PreBuild completes newBuildInfo from the chain and highlight state. The clone goes into the
    /// action before WaitForHostResponse replaces newBuildInfo.
    /// </summary>
    public override BuildMachineAction GenerateNetworkData()
    {
        PreBuild();

        var buildAction = new MassTransitBuildAction()
        {
            info = (MassTransitBuildInfo)newBuildInfo.Clone()
        };
        switch (currentPlacementType)
        {
            case MachineTypeEnum.TransitCable:
                break;
            case MachineTypeEnum.TransitDepot:
                break;
            case MachineTypeEnum.TransitPole:
                break;
        }

        WaitForHostResponse();

        return buildAction;
    }

    private bool waitingForHost = false;
    /// <summary>
    /// Halts OnBuildPress and OnUpdate until PostBuild clears waitingForHost, and drops the current
    /// chain so nothing is drawn or sent twice meanwhile.
    /// </summary>
    private void WaitForHostResponse()
    {
        waitingForHost = true;
        grabbedCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
        startCableConn.Clear();
        hasCachedChain = false;
        newBuildInfo = new MassTransitBuildInfo();
    }

    /// <summary>
    /// Only MassTransitBuildInfo is accepted. Any other info type logs an error and builds nothing.
    /// </summary>
    public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
    {
        if(buildInfo is MassTransitBuildInfo mtBuild)
        {
            return BuildObjectWithCables(mtBuild, forceBuild);
        }

        Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
        return false;
    }

    /// <summary>
    /// Returns a callback that applies the requested pole height to the new pole instance,
    /// capturing buildInfo for use during construction.
    /// </summary>
    public MachineInstanceDefaultBuilder.UpdateInstanceFunc<TransitPoleInstance> InitPoleInstance(MassTransitBuildInfo buildInfo)
    {
        return (ref TransitPoleInstance inst) => inst.SetHeight(buildInfo.overrideHeight);
    }
    public MachineInstanceDefaultBuilder.UpdateInstanceFunc<TransitDepotInstance> InitDepotInstance(MassTransitBuildInfo buildInfo)
    {
        return (ref TransitDepotInstance inst) => { };
    }

    /// <summary>
    /// Builds a cable between two end points, placed at the voxel of the midpoint of their attach
    /// points with zero yaw. For example, attach points (0,4,0) and (10,4,0) sum to (10,8,0) and
    /// halve to (5,4,0). machineId is written into the instance before BuildTypedInstance, so
    /// callers can replay a known id.
    /// </summary>
    public static MachineInstanceRef<TransitCableInstance> BuildCableHelper(TransitCableDefinition machineDef, CableEndPoint startPt, CableEndPoint endPt, uint machineId)
    {
        TransitCableInstance baseInstance = machineDef.CreateBaseInstance();
        baseInstance.endPoints[0] = startPt;
        baseInstance.endPoints[1] = endPt;
        var midPoint = 0.5f * (Vector3)(startPt.GetAttachPoint() + endPt.GetAttachPoint());

        ref var gridInfo = ref baseInstance.gridInfo;
        gridInfo.yawRot = 0;
        var voxelPt = midPoint.GetVoxel();
        gridInfo.SetTransformData(in voxelPt);
        baseInstance.commonInfo.instanceId = machineId;
        return machineDef.BuildTypedInstance(ref baseInstance);
    }

    /// <summary>
    /// Points lastConn at the depot or pole with the given id. Depots ignore isFrontConnection. Id
    /// 0 or an id that resolves to nothing leaves lastConn untouched, and other machine types only
    /// log an error.
    /// </summary>
    static void SetCableConnectionFromId(ref CableEndPoint lastConn, uint instanceId, bool isFrontConnection)
    {
        if (instanceId == 0)
        {
            return;
        }

        var genericMachineInstanceRef = MachineManager.instance.GetRefFromId(instanceId, out IMachineInstanceRef genericRef);

        if (!genericMachineInstanceRef)
        {
            return;
        }

        switch (genericRef.typeIndex)
        {
            case MachineTypeEnum.TransitDepot:
                MachineInstanceRef<TransitDepotInstance> depotRef = genericRef.Cast<TransitDepotInstance>();
                lastConn.Set(in depotRef);
                break;
            case MachineTypeEnum.TransitPole:
                MachineInstanceRef<TransitPoleInstance> poleRef = genericRef.Cast<TransitPoleInstance>();
                lastConn.Set(in poleRef, isFrontConnection);
                break;
            default:
                Debug.LogError($"Don't know how to connect a cable to object of type {genericRef.typeIndex} from id: {genericRef.instanceId}, valid: {genericRef.Verify()}");
                break;
        }
    }

    /// <summary>
    /// Keeps isFront if that side of the pole has no cable, or else flips to the other side.
    /// Example: isFront true with frontCable set and backCable free gives isFront false and returns
    /// true. If both sides are taken it returns false, and isFront stays flipped.
    /// </summary>
    bool ValidateCableDirection(ref bool isFront, in TransitPoleInstance poleRef)
    {
        if ((isFront && !poleRef.frontCable.IsValid()) || (!isFront && !poleRef.backCable.IsValid()))
        {
            return true;
        }

        isFront = !isFront;

        if ((isFront && !poleRef.frontCable.IsValid()) || (!isFront && !poleRef.backCable.IsValid()))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds the depot or pole (if any) and a cable to it from buildInfo. The ids it creates are
    /// written back into buildInfo.machineId and buildInfo.cableIds. A later call with the same
    /// info then counts as cached, skips side validation and reuses those ids.
    /// </summary>
    bool BuildObjectWithCables(MassTransitBuildInfo buildInfo, bool forceBuild)
    {
        if (buildInfo.cableIds == null)
        {
            buildInfo.cableIds = new List<uint>();
        }

        // Any recorded machine id or cable id marks the info as already resolved once, so
        // connection sides are trusted as stored.
        bool cachedMachine = buildInfo.machineId != 0 || buildInfo.cableIds.Count > 0;

        if (!cachedMachine)
        {
            // Each connection id must resolve to a machine. Pole sides are moved to a free side,
            // and depots are always stored as front; one pole with no free side fails the whole
            // build.
            for (int i = 0; i < buildInfo.cableConnections.Count; i++)
            {
                if (!MachineManager.instance.GetGenericRefFromId(buildInfo.cableConnections[i], out GenericMachineInstanceRef connRef))
                {
                    Debug.LogError($"No machine found for instance id #{buildInfo.cableConnections[i]}");
                    return false;
                }

                if (connRef.typeIndex == MachineTypeEnum.TransitPole)
                {
                    bool connSide = buildInfo.cableConnectionSides[i];
                    if (!ValidateCableDirection(ref connSide, in connRef.Get<TransitPoleInstance>()))
                    {
                        Debug.LogError($"No valid connection found for {connRef}");
                        return false;
                    }
                    buildInfo.cableConnectionSides[i] = connSide;
                }
                else
                {
                    buildInfo.cableConnectionSides[i] = true;
                }
            }
        }

        // A non-zero erasedCableId that still resolves to a cable is deconstructed before anything
        // new is built.
        if (buildInfo.erasedCableId != 0 && MachineManager.instance.GetRefFromId(buildInfo.erasedCableId, out MachineInstanceRef<TransitCableInstance> deconCableRef))
        {
            deconCableRef.Deconstruct();
        }

        // A cable on its own needs both ends as existing machines, given in cableConnections[0]
        // and [1].
        bool isCable = buildInfo.machineType == cableDef.uniqueId;
        if (isCable && buildInfo.cableConnections.Count != 2)
        {
            Debug.LogError($"Need two connection ends to build a cable: {buildInfo}");
            return false;
        }

        // Any machineType that is neither the cable nor the pole is looked up as a depot
        // definition. An id that does not resolve to TransitDepotDefinition aborts the build.
        bool needToBuildBase = !isCable && buildInfo.machineType != poleDef.uniqueId;
        TransitDepotDefinition baseDef = null;

        if (needToBuildBase)
        {
            if (!(SaveState.GetResInfoFromId(buildInfo.machineType) is TransitDepotDefinition resDef))
            {
                Debug.LogError($"Invalid machine definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
                return false;
            }

            baseDef = resDef;
        }

        CableEndPoint startPt = default;
        CableEndPoint endPt = default;

        startPt.Clear();
        endPt.Clear();

        if (needToBuildBase)
        {
            MachineInstanceRef<TransitDepotInstance> depotRef =
                MachineInstanceDefaultBuilder.BuildHelper<TransitDepotInstance, TransitDepotDefinition>(baseDef,
                    buildInfo.rotation, buildInfo.minGridPos, buildInfo.machineId, InitDepotInstance(buildInfo), forceBuild);
            // The newly built depot or pole becomes the far end of the cable. Poles start on their
            // front side and may be moved below.
            endPt.Set(in depotRef);
        }
        else if (!isCable)
        {
            MachineInstanceRef<TransitPoleInstance> poleRef =
                MachineInstanceDefaultBuilder.BuildHelper<TransitPoleInstance, TransitPoleDefinition>(poleDef,
                    buildInfo.rotation, buildInfo.minGridPos, buildInfo.machineId, InitPoleInstance(buildInfo), forceBuild, false, buildInfo.variationIndex);
            endPt.Set(in poleRef, true);
        }

        // If endPt still has no type after a depot or pole build, nothing was built, so the cable
        // is not attempted either.
        if (endPt.type == MachineTypeEnum.NONE && !isCable)
        {
            return false;
        }

        if (!cachedMachine)
        {
            buildInfo.machineId = endPt.GetSelectedInstanceId();
        }

        // With a single connection, the object just built is appended as the second one. For a
        // pole, the side faces the start point: a pole facing +z with cableStartPoint at z=+5 from
        // its bottom centre gives a dot of 1, so front; at z=-5 it gives back.
        if (buildInfo.cableConnections.Count > 0)
        {
            if (buildInfo.cableConnections.Count == 1)
            {
                var curConnId = endPt.myRef.instanceId;
                buildInfo.cableConnections.Add(curConnId);

                bool isFront = true;
                if (endPt.myRef.typeIndex == MachineTypeEnum.TransitPole)
                {
                    ref var poleRef = ref endPt.myRef.Get<TransitPoleInstance>();

                    var myBotCenter = poleRef.gridInfo.BottomCenter.NoY();
                    var curAimTarget = buildInfo.cableStartPoint.FromVoxel().NoY();
                    isFront = (myBotCenter.DirectionTo(curAimTarget).Dot(poleRef.gridInfo.FwdDir) >= 0);

                    if (!ValidateCableDirection(ref isFront, in poleRef))
                    {
                        Debug.LogError($"Somehow can't connect to the pole we just constructed {endPt.myRef}!");
                    }
                }
                buildInfo.cableConnectionSides.Add(isFront);

                // The end point is re-pointed only when the chosen side differs from the front
                // side it was built with.
                if (isFront != endPt.isFrontConnection)
                {
                    endPt.TrySet(in endPt.myRef, isFront);
                }
            }

            startPt.Clear();
            // startPt is always taken from connection 0. For a cable endPt is taken from
            // connection 1; otherwise endPt stays the newly built object.
            SetCableConnectionFromId(ref startPt, buildInfo.cableConnections[0], buildInfo.cableConnectionSides[0]);

            if (isCable)
            {
                SetCableConnectionFromId(ref endPt, buildInfo.cableConnections[1], buildInfo.cableConnectionSides[1]);
                if (endPt.type == MachineTypeEnum.NONE || startPt.type == MachineTypeEnum.NONE)
                {
                    Debug.LogError($"Invalid connections for cable: {buildInfo.cableConnections[0]}=>{buildInfo.cableConnections[1]}");
                    return false;
                }
            }

            if (startPt.type != MachineTypeEnum.NONE)
            {
                // A cached info reuses its first recorded cable id. Otherwise 0 is passed, and the
                // id the built cable ends up with is recorded in cableIds.
                var finalInstanceId = (cachedMachine) ? buildInfo.cableIds[0] : 0;
                var newTransitCableRef = MassTransitBuilder.BuildCableHelper(cableDef, startPt, endPt, finalInstanceId);

                Debug.Log($"Building Monorail rail {newTransitCableRef} off of {endPt.myRef} using {finalInstanceId}");

                if (!cachedMachine)
                {
                    buildInfo.cableIds.Add(newTransitCableRef.instanceId);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Each check passes when the player holds at least one of that item or infinite crafting is
    /// enabled. No item is removed here.
    /// </summary>
    bool HasPoleInInventory()
    {
        return Player.instance.inventory.HasAnyOfResource(poleDef.uniqueId) || Player.instance.cheats.infiniteCrafting;
    }
    bool HasCableInInventory()
    {
        return Player.instance.inventory.HasAnyOfResource(cableDef.uniqueId) || Player.instance.cheats.infiniteCrafting;
    }
    bool HasDepotInInventory()
    {
        return Player.instance.inventory.HasAnyOfResource(depotDef.uniqueId) || Player.instance.cheats.infiniteCrafting;
    }
    /// <summary>
    /// Returns true only when the press should go on to a network build. A first press on a free
    /// pole or depot connection instead starts a cable chain and returns false, as do presses that
    /// hit an error sound.
    /// </summary>
    public override bool OnBuildPress()
    {
        if (waitingForHost)
        {
            return false;
        }

        // result means a cable start exists, either a pending chain or a start connection whose
        // machine still verifies.
        bool result = hasCachedChain || startCableConn.Verify();
        bool isValidBuild = true;

        bool hasCost = true;
        if (currentPlacementType == MachineTypeEnum.TransitCable)
        {
            isValidBuild = isValidBuild && result && prevRailHologram.isValidBuild && HasCableInInventory();
            hasCost = hasCost && HasCableInInventory();
        }
        // A pole or depot needs its own item and a valid hologram. When a cable start exists it
        // also needs a cable item and a valid rail preview, because the build will add a cable.
        if (currentPlacementType == MachineTypeEnum.TransitPole)
        {
            isValidBuild = isValidBuild && myHolo.isValidBuild && HasPoleInInventory();
            hasCost = hasCost && HasPoleInInventory();
            if (result)
            {
                isValidBuild = isValidBuild && result && prevRailHologram.isValidBuild && HasCableInInventory();
                hasCost = hasCost && HasCableInInventory();
            }
        }
        if (currentPlacementType == MachineTypeEnum.TransitDepot)
        {
            isValidBuild = isValidBuild && myHolo.isValidBuild && HasDepotInInventory();
            hasCost = hasCost && HasDepotInInventory();
            if (result)
            {
                isValidBuild = isValidBuild && result && prevRailHologram.isValidBuild && HasCableInInventory();
                hasCost = hasCost && HasCableInInventory();
            }
        }

        // With a connection under the cursor, an existing start makes the press finish a cable to
        // it, but never to the same connection it starts from. Without a start, the highlighted
        // connection becomes the start if it has a free side.
        if (highlightedCableConn.type != MachineTypeEnum.NONE)
        {
            if(result)
            {
                if (highlightedCableConn.IsSameRef(startCableConn))
                {
                    Player.instance.audio.buildError.PlayRandomClip();
                    return false;
                }
                isValidBuild = isValidBuild && highlightedCableConn.HasFreeConnection();
            }
            else
            {
                if (!highlightedCableConn.HasFreeConnection())
                {
                    Player.instance.audio.buildError.PlayRandomClip();
                    return false;
                }

                if (highlightedCableConn.HasFreeConnection())
                {
                    startCableConn = highlightedCableConn;
                    hasCachedChain = true;
                    prevRailHologram.SetAttachPointA(startCableConn.GetAttachPoint());
                    prevRailHologram.ShowUnbuilt(false, false);
                    Player.instance.audio.buildClick.PlayRandomClip();
                    return false;
                }
                else
                {
                    isValidBuild = false;
                }
            }
        }
        else
        {
            // Without a highlighted connection, cable mode has no end to build to, so only pole or
            // depot placement can be valid.
            isValidBuild = isValidBuild && currentPlacementType != MachineTypeEnum.TransitCable && myHolo.isValidBuild;
        }

        // Missing items are reported before general invalidity, with the recipe name shake on top
        // of the error sound.
        if (!hasCost)
        {
            Player.instance.audio.buildError.PlayRandomClip();
            UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
            return false;
        }

        if (isValidBuild)
        {
            Player.instance.audio.buildClick.PlayRandomClip();
            return true;
        }
        else
        {
            Player.instance.audio.buildError.PlayRandomClip();
            return false;
        }
    }

    /// <summary>
    /// Special coordinates are limited to the highlighted object's base tiles. With no highlight
    /// they are emptied before the base class filters them.
    /// </summary>
    public override void FilterSpecialCoords(HashSet<Vector3Int> specialCoords, in Vector3Int objDimensions)
    {
        if (highlightedCableConn.IsValid())
        {
            specialCoords.Clear();
            specialCoords.UnionWith(highlightedObjBase);
        }
        else
        {
            specialCoords.Clear();
        }
        base.FilterSpecialCoords(specialCoords, in objDimensions);
    }

    /// <summary>
    /// While a cable is started, cancel steps back one level instead of closing the builder. Pole
    /// mode that was entered from depot placement returns to the depot and keeps the start
    /// connection. Any other case drops the cable and, for depot placement, restores the depot.
    /// </summary>
    public override bool OnCancel()
    {
        if (hasCachedChain || startCableConn.IsValid())
        {
            Player.instance.audio.buildGoBack.PlayRandomClip();

            if (currentPlacementType == MachineTypeEnum.TransitPole && originalPlacementType == MachineTypeEnum.TransitDepot)
            {
                SetToDef(currentDepotType);
                return false;
            }

            CancelCable();
            if (originalPlacementType == MachineTypeEnum.TransitDepot)
            {
                SetToDef(currentDepotType);
            }
            return false;
        }
        return base.OnCancel();
    }

    /// <summary>
    /// Variation and height advance together and wrap on their own. Variation runs 0,1,2,0. With
    /// minHeight 2 and maxHeight 4, height runs 2,3,4,2.
    /// </summary>
    public override void OnSwapVariationPress()
    {
        currentVariationIndex++;
        if (currentVariationIndex >= NUM_POLE_VARIATIONS)
            currentVariationIndex = 0;

        curPoleHeight++;
        if(curPoleHeight > poleDef.maxHeight)
        {
            curPoleHeight = poleDef.minHeight;
        }
    }
    public override void SetVariationIndex(int variationIndex)
    {
    }

    /// <summary>
    /// Drops the started cable and its preview, then returns to the original placement type if a
    /// temporary one is active.
    /// </summary>
    void CancelCable()
    {
        hasCachedChain = false;
        startCableConn.Clear();
        prevRailHologram.AbandonHologramPreview();
        grabbedCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
        RevertToOriginalDef();
    }

    /// <summary>
    /// Completes newBuildInfo before sending. The start connection goes in first, and when a cable
    /// start exists the highlighted connection goes in second, which also forces machineType to the
    /// cable. Returns the highlighted connection's id in that case, else 0.
    /// </summary>
    uint PreBuild()
    {
        uint erasedCableId = 0;
        newBuildInfo.cableConnections.Clear();

        newBuildInfo.useCableChain = hasCachedChain;
        if (startCableConn.IsValid())
        {
            newBuildInfo.cableStartPoint = startCableConn.myRef.MyGridInfo.minPos;
            newBuildInfo.cableConnections.Add(startCableConn.GetSelectedInstanceId());
            newBuildInfo.cableConnectionSides.Add(startCableConn.isFrontConnection);
        }

        if (highlightedCableConn.IsValid())
        {
            if (hasCachedChain || startCableConn.IsValid())
            {
                erasedCableId = highlightedCableConn.GetSelectedInstanceId();
                newBuildInfo.cableConnections.Add(erasedCableId);
                newBuildInfo.cableConnectionSides.Add(highlightedCableConn.isFrontConnection);
                newBuildInfo.machineType = cableDef.uniqueId;
            }
        }

        newBuildInfo.machineId = 0;
        newBuildInfo.erasedCableId = (uint)(grabbedCable.IsValid() ? grabbedCable.instanceId : 0);

        // For a pole or depot, the attach voxel is the top corner of the footprint: minGridPos
        // (10,0,10) with dimensions (2,3,2) gives (11,2,11). For a pole the y is replaced by the
        // height, so height 6 gives y 5.
        if (currentPlacementType != MachineTypeEnum.TransitCable)
        {
            newBuildInfo.nextCableChainPoint = newBuildInfo.minGridPos;

            cachedChainMachinePos = newBuildInfo.minGridPos;
            cachedChainMachineAttachVoxel = cachedChainMachinePos;
            cachedChainMachineAttachVoxel += myNewGridInfo.Dimensions - Vector3Int.one;

            if (currentPlacementType == MachineTypeEnum.TransitPole)
            {
                cachedChainMachineAttachVoxel.y = cachedChainMachinePos.y + curPoleHeight - 1;
                newBuildInfo.overrideHeight = curPoleHeight;
                newBuildInfo.variationIndex = currentVariationIndex;
            }
            cachedChainWireEndpoint = cachedChainMachineAttachVoxel.FromVoxel();
        }
        else if (highlightedCableConn.IsValid() && highlightedCableConn.HasFreeConnection())
        {
            newBuildInfo.nextCableChainPoint = highlightedCableConn.myRef.MyGridInfo.MinInt;

            cachedChainMachinePos = highlightedCableConn.myRef.MyGridInfo.MinInt;
            cachedChainMachineAttachVoxel = cachedChainMachinePos;
            cachedChainMachineAttachVoxel = highlightedCableConn.myRef.MyGridInfo.MaxInt;
            cachedChainWireEndpoint = cachedChainMachineAttachVoxel.FromVoxel();
        }

        // A pending chain is resolved here to the machine at cableStartPoint. Its id and aim-based
        // side replace entry 0 of the connection lists, and useCableChain is cleared so the sent
        // info does not ask for it again.
        if (newBuildInfo.useCableChain)
        {
            newBuildInfo.useCableChain = false;
            if (GridManager.instance.TryGetMachine(newBuildInfo.cableStartPoint, out GenericMachineInstanceRef lastBuiltObjRef))
            {
                bool isFront = true;
                uint lastInstId = lastBuiltObjRef.instanceId;

                if (lastBuiltObjRef.typeIndex == MachineTypeEnum.TransitPole)
                {
                    ref var poleRef = ref lastBuiltObjRef.Get<TransitPoleInstance>();

                    var myBotCenter = poleRef.gridInfo.BottomCenter.NoY();
                    var curAimTarget = currentAimHit.point.NoY();
                    isFront = (myBotCenter.DirectionTo(curAimTarget).Dot(poleRef.gridInfo.FwdDir) >= 0);

                    if (!ValidateCableDirection(ref isFront, in poleRef))
                    {
                        Debug.LogError($"Cannot set up chaining cables from last built pole {lastBuiltObjRef}!");
                    }
                }
                if (newBuildInfo.cableConnections.Count <= 0)
                {
                    newBuildInfo.cableConnections.Add(lastInstId);
                }
                else
                {
                    newBuildInfo.cableConnections[0] = lastInstId;
                }

                if (newBuildInfo.cableConnectionSides.Count <= 0)
                {
                    newBuildInfo.cableConnectionSides.Add(isFront);
                }
                else
                {
                    newBuildInfo.cableConnectionSides[0] = isFront;
                }
            }
            else
            {
                Debug.LogError($"Cannot find chained machine reference from last built pole {newBuildInfo.cableStartPoint}!");
            }
        }

        return erasedCableId;
    }

    /// <summary>
    /// Runs after a build has been answered and is what clears waitingForHost. A depot build or
    /// forceNoChain ends the chain. Otherwise the builder moves to pole mode (as a temporary type)
    /// and, when nextCable is non-zero, starts a new chain from that machine if it has a free side.
    /// </summary>
    public void PostBuild(uint nextCable, bool forceNoChain = false)
    {
        grabbedCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
        startCableConn.Clear();
        hasCachedChain = false;
        var tmpNextCableId = nextCable;

        newBuildInfo = new MassTransitBuildInfo();

        // Chaining stops after a depot. A pole, or a cable finished against a target, continues
        // with pole placement.
        bool canContinueAfterCable = currentPlacementType != MachineTypeEnum.TransitDepot;
        canContinueAfterCable = (!forceNoChain && canContinueAfterCable);

        if (currentPlacementType == MachineTypeEnum.TransitPole || canContinueAfterCable)
        {
            SetToDef(poleDef, false);
        }
        else if (currentDepotType != null)
        {
            SetToDef(currentDepotType);
            canContinueAfterCable = false;
        }

        if (canContinueAfterCable && tmpNextCableId != 0)
        {
            // The start side is chosen the same way as elsewhere: front when the aim point lies
            // ahead of the pole's bottom centre, moved to the free side if that side is taken.
            SetCableConnectionFromId(ref startCableConn, tmpNextCableId, true);
            if (startCableConn.HasFreeConnection())
            {
                switch (startCableConn.myRef.typeIndex)
                {
                    case MachineTypeEnum.TransitDepot:
                        startCableConn.TrySet(in startCableConn.myRef, true);
                        break;
                    case MachineTypeEnum.TransitPole:
                        ref var poleRef = ref startCableConn.myRef.Get<TransitPoleInstance>();

                        var myBotCenter = poleRef.gridInfo.BottomCenter.NoY();
                        var curAimTarget = currentAimHit.point.NoY();
                        var isFront = (myBotCenter.DirectionTo(curAimTarget).Dot(poleRef.gridInfo.FwdDir) >= 0);

                        if (ValidateCableDirection(ref isFront, in poleRef))
                        {
                            startCableConn.TrySet(in startCableConn.myRef, isFront);
                        }
                        break;
                }

                hasCachedChain = startCableConn.HasFreeConnection();
                // With a live chain the preview starts from the wire endpoint computed by PreBuild
                // for the object just placed.
                prevRailHologram.SetAttachPointA(hasCachedChain ? cachedChainWireEndpoint : startCableConn.GetAttachPoint());
                prevRailHologram.ShowUnbuilt(false, false);
            }
            else
            {
                hasCachedChain = false;
                startCableConn.Clear();
                prevRailHologram.AbandonHologramPreview();
            }
        }
        else
        {
            hasCachedChain = false;
            startCableConn.Clear();
            prevRailHologram.AbandonHologramPreview();
        }

        // When no chain continues, any temporary pole or cable mode is undone.
        if(!hasCachedChain)
        {
            RevertToOriginalDef();
        }

        waitingForHost = false;
    }

    /// <summary>
    /// Undoes only switches into or out of cable mode. Pole mode entered from depot placement is
    /// left as it is; OnCancel handles that case.
    /// </summary>
    private void RevertToOriginalDef()
    {
        if (currentPlacementType == MachineTypeEnum.TransitCable && originalPlacementType != MachineTypeEnum.TransitCable)
        {
            switch (originalPlacementType)
            {
                case MachineTypeEnum.TransitDepot:
                    SetToDef(currentDepotType);
                    break;
                case MachineTypeEnum.TransitPole:
                    SetToDef(poleDef);
                    break;
            }
        }
        else if (currentPlacementType != MachineTypeEnum.TransitCable && originalPlacementType == MachineTypeEnum.TransitCable)
        {
            SetToDef(cableDef);
        }
    }

    /// <summary>
    /// The box uses the footprint size and bottom centre recorded by OnUpdateCable, with the
    /// builder's current rotation.
    /// </summary>
    public override void SetGridDimensions(Transform dimensionsBox)
    {
        dimensionsBox.localScale = lastDim;
        dimensionsBox.position = lastBottomCenter;
        dimensionsBox.rotation = Player.instance.builder.CurrentRotation;
    }
    /// <summary>
    /// Nothing updates while a build waits for the host. A start connection whose machine no longer
    /// verifies is dropped before the per-type update uses it.
    /// </summary>
    public override void OnUpdate()
    {
        if(waitingForHost)
        {
            return;
        }

        if (startCableConn.IsValid() && !startCableConn.myRef.Verify())
        {
            startCableConn.Clear();
        }

        switch (currentPlacementType)
        {
            case MachineTypeEnum.TransitCable:
                OnUpdateCable();
                break;
            case MachineTypeEnum.TransitDepot:
                OnUpdateDepot();
                break;
            case MachineTypeEnum.TransitPole:
                OnUpdatePole();
                break;
        }
    }

    /// <summary>
    /// Tracks the pole or depot under the cursor and draws the rail from startCableConn to it. If
    /// the target is missing or has no free side, the cable start hands off to pole placement,
    /// which continues the chain.
    /// </summary>
    private void OnUpdateCable()
    {
        if (myHolo == null)
            return;

        var buildMachineDest = Player.instance.builder.TargetSnapAgainstMachineRef;
        if (hasCastHit && buildMachineDest.IsValid())
        {
            // A pole's side is picked from where the aim hit lies relative to its bottom centre
            // and forward direction. If neither side is free, the highlight is not updated for
            // that pole.
            if (buildMachineDest.typeIndex == MachineTypeEnum.TransitPole || buildMachineDest.typeIndex == MachineTypeEnum.TransitDepot)
            {
                var gridInfo = buildMachineDest.GetGridInfo();
                switch (buildMachineDest.typeIndex)
                {
                    case MachineTypeEnum.TransitDepot:
                        highlightedCableConn.TrySet(in buildMachineDest);
                        break;
                    case MachineTypeEnum.TransitPole:
                        ref var poleRef = ref buildMachineDest.Get<TransitPoleInstance>();

                        var myBotCenter = gridInfo.BottomCenter.NoY();
                        var curAimTarget = currentAimHit.point.NoY();
                        var isFront = (myBotCenter.DirectionTo(curAimTarget).Dot(gridInfo.FwdDir) >= 0);

                        if (ValidateCableDirection(ref isFront, in poleRef))
                        {
                            highlightedCableConn.TrySet(in buildMachineDest, isFront);
                        }
                        break;
                }


                // Collects the x/z footprint tiles at the object's base height. Dimensions (2,3,2)
                // at minPos (4,0,7) give (4,0,7), (4,0,8), (5,0,7) and (5,0,8).
                highlightedObjBase.Clear();
                var minPt = gridInfo.minPos;
                var curBaseTile = minPt;
                for (int x = 0; x < gridInfo.Dimensions.x; ++x)
                {
                    curBaseTile.x = minPt.x + x;
                    for (int z = 0; z < gridInfo.Dimensions.z; ++z)
                    {
                        curBaseTile.z = minPt.z + z;

                        highlightedObjBase.Add(curBaseTile);
                    }
                }
            }
        }
        else
        {
            highlightedCableConn.Clear();
        }

        // Aiming at anything other than a pole or depot clears the highlight. A temporary cable
        // mode then reverts and skips the rest of the frame.
        if (buildMachineDest.typeIndex != MachineTypeEnum.TransitDepot && buildMachineDest.typeIndex != MachineTypeEnum.TransitPole)
        {
            highlightedCableConn.Clear();
            if (originalPlacementType != currentPlacementType)
            {
                RevertToOriginalDef();
                return;
            }
        }

        var curAimTargetVec = currentAimTarget;
        var cableValidTarget = curAimTargetVec.GetVoxel();

        if (myHolo != null && currentPlacementType != MachineTypeEnum.TransitCable)
        {
            myHolo.SetTransform(curAimTargetVec, currentRotation, false);
            if (currentPlacementType == MachineTypeEnum.TransitDepot)
            {
                lastDim = currentDepotType.dimensions;
            }
            else
            {
                lastDim = poleDef.dimensions;
                lastDim.y = curPoleHeight;
            }

            float halfX = lastDim.x * 0.5f;
            float halfZ = lastDim.z * 0.5f;

            // The footprint is centred on the aim point. Aim x 10.0 with a width of 2 gives
            // lastPos.x = 9, and cableValidTarget is the footprint's top corner, lastPos + lastDim
            // - 1.
            lastPos = new Vector3Int(Mathf.RoundToInt(curAimTargetVec.x - halfX), Mathf.RoundToInt(curAimTargetVec.y), Mathf.RoundToInt(curAimTargetVec.z - halfZ));
            cableValidTarget = lastPos + lastDim - Vector3Int.one;

            lastBottomCenter = curAimTargetVec;
            lastRotation = Mathf.RoundToInt(currentYawRotation);

            ref var newGridInfo = ref myNewGridInfo;
            newGridInfo.SetBottomCenter(in curAimTargetVec);
            newGridInfo.SetYawRotation(in lastRotation);
            if (currentPlacementType == MachineTypeEnum.TransitPole)
            {
                newGridInfo.dims.y = this.curPoleHeight;
            }

            newBuildInfo.minGridPos = lastPos;
            newBuildInfo.rotation = lastRotation;
            newBuildInfo.overrideHeight = curPoleHeight;

            if (highlightedCableConn.type != MachineTypeEnum.NONE)
            {
                myHolo.AbandonHologramPreview();
            }
            else
            {
                myHolo.ShowUnbuilt(false, false);
            }
            myHolo.isValidBuild = true;
        }

        // The rail preview is visible whenever there is a start or a highlighted connection, and
        // hidden otherwise.
        if (startCableConn.IsValid() || highlightedCableConn.IsValid())
        {
            prevRailHologram.ShowUnbuilt(false, false);
        }
        else if(!startCableConn.IsValid() && !highlightedCableConn.IsValid())
        {
            prevRailHologram.AbandonHologramPreview();
        }

        if (startCableConn.IsValid())
        {
            // With no free target under the cursor, the chain moves on to pole placement.
            // OnUpdatePole runs at once so the frame still shows an up-to-date preview.
            if (!highlightedCableConn.IsValid() || !highlightedCableConn.HasFreeConnection())
            {
                hasCachedChain = true;
                newBuildInfo = new MassTransitBuildInfo();
                SetToDef(poleDef, false);
                OnUpdatePole();
                return;
            }

            if (startCableConn.Verify())
            {
                var curAttachPoint = startCableConn.GetAttachPoint();
                var curAttachPt = curAttachPoint;

                var cableTarget = cableValidTarget;
                var startCablePt = startCableConn.GetCablePt();

                prevRailHologram.isValidBuild = true;

                Vector3 endCablePt;
                Vector3 endControlPt;
                if (highlightedCableConn.type != MachineTypeEnum.NONE)
                {
                    cableTarget = highlightedCableConn.GetAttachPoint();

                    endCablePt = highlightedCableConn.GetCablePt();
                    endControlPt = highlightedCableConn.GetControlPoint();

                    prevRailHologram.isValidBuild = highlightedCableConn.HasFreeConnection();
                }
                else
                {
                    endCablePt = curAimTargetVec;
                    var diff = Mathf.Abs(currentAimDir.x) > Mathf.Abs(currentAimDir.z) ? Vector3.right * currentAimDir.x.Sign() : Vector3.forward * currentAimDir.z.Sign();
                    endControlPt = endCablePt - diff;
                }

                // Rail length limit is the larger of the base length and the upgrade. With 20 and
                // 0 it is 20, so attach points (0,5,0) and (12,5,16), 20 apart, still pass.
                float maxRailDist = Mathf.Max(GameDefines.instance.baseMonorailCableLength, GameState.instance.cableLengthUpgrade);

                prevRailHologram.isValidBuild = prevRailHologram.isValidBuild &&
                                                startCableConn.HasFreeConnection() &&
                                                Vector3Int.Distance(curAttachPt, cableTarget) <= maxRailDist;

                // The start side is re-chosen every frame from the aim point, so a pole's cable
                // follows the side the player is aiming toward whenever that side is free.
                switch (startCableConn.myRef.typeIndex)
                {
                    case MachineTypeEnum.TransitDepot:
                        startCableConn.TrySet(in startCableConn.myRef, true);
                        break;
                    case MachineTypeEnum.TransitPole:
                        ref var poleRef = ref startCableConn.myRef.Get<TransitPoleInstance>();

                        var myBotCenter = poleRef.gridInfo.BottomCenter.NoY();
                        var curAimTarget = currentAimHit.point.NoY();
                        var isFront = (myBotCenter.DirectionTo(curAimTarget).Dot(poleRef.gridInfo.FwdDir) >= 0);

                        if (ValidateCableDirection(ref isFront, in poleRef))
                        {
                            startCableConn.TrySet(in startCableConn.myRef, isFront);
                        }
                        break;
                }

                var startCableControlPt = startCableConn.GetControlPoint();

                prevRailHologram.isValidBuild = prevRailHologram.isValidBuild && HasCableInInventory();

                // The rail is drawn through the start point, its control point, the end control
                // point and the end point, and coloured by the combined validity.
                prevRailHologram.RefreshWires(startCablePt, startCableControlPt, endControlPt, endCablePt, prevRailHologram.isValidBuild);
            }
            else
            {
                CancelCable();
            }
        }
        else if (highlightedCableConn.IsValid())
        {
            prevRailHologram.isValidBuild = highlightedCableConn.HasFreeConnection() && HasCableInInventory();

            prevRailHologram.RefreshWires(highlightedCableConn.GetCablePt(), highlightedCableConn.GetControlPoint(), prevRailHologram.isValidBuild);
        }
    }

    /// <summary>
    /// Aligns the depot grid info with the aim point and yaw, stores its minimum corner and
    /// rotation for the build, and takes validity from CheckBuildIsValid.
    /// </summary>
    private void OnUpdateDepot()
    {
        var curAimTarget = currentAimTarget;
        myHolo.SetTransform(curAimTarget, currentRotation);

        var gridMgr = GridManager.instance;
        ref var newGridInfo = ref myNewGridInfo;
        {
            newGridInfo.SetYawRotation(currentYawRotation);
            newGridInfo.SetBottomCenter(curAimTarget);
            newBuildInfo.minGridPos = newGridInfo.MinInt;
            newBuildInfo.rotation = newGridInfo.yawRot;
        }
        myHolo.SetTransform(curAimTarget, GridInfo.GetRotation(currentYawRotation));
        myHolo.isValidBuild = this.CheckBuildIsValid(ref newGridInfo);
    }

    private void OnUpdatePole()
    {
        // Aiming at a pole or depot with a free side switches temporarily to cable mode and runs
        // the cable update this frame instead.
        var buildMachineDest = Player.instance.builder.TargetSnapAgainstMachineRef;
        if (hasCastHit && buildMachineDest.IsValid())
        {
            if (buildMachineDest.typeIndex == MachineTypeEnum.TransitDepot || buildMachineDest.typeIndex == MachineTypeEnum.TransitPole)
            {
                highlightedCableConn.TrySet(in buildMachineDest);

                if (highlightedCableConn.HasFreeConnection())
                {
                    SetToDef(cableDef, false);
                    OnUpdateCable();
                    return;
                }
            }
        }
        else
        {
            highlightedCableConn.Clear();
        }

        var curAimTarget = currentAimTarget;
        ref var newGridInfo = ref myNewGridInfo;

        {
            newGridInfo.SetYawRotation(currentYawRotation);
            newGridInfo.SetBottomCenter(curAimTarget);
            // The pole's grid height is set to curPoleHeight, so build checks cover the full
            // chosen height.
            var poleDims = newGridInfo.dims;
            poleDims.y = curPoleHeight;
            newGridInfo.dims = poleDims;
            newBuildInfo.overrideHeight = curPoleHeight;
            newBuildInfo.minGridPos = newGridInfo.MinInt;
            newBuildInfo.rotation = newGridInfo.yawRot;
        }
        myHolo.SetTransform(curAimTarget, GridInfo.GetRotation(currentYawRotation));

        myHolo.SetHologramVariation(currentVariationIndex);

        var cableLegal = true;
        if (startCableConn.IsValid())
        {
            float maxRailDist = Mathf.Max(GameDefines.instance.baseMonorailCableLength, GameState.instance.cableLengthUpgrade);

            // The distance from the start attach point to the pole's minimum corner may exceed the
            // rail limit by one, unlike the cable-mode check.
            cableLegal = Vector3Int.Distance(startCableConn.GetAttachPoint(), newGridInfo.MinInt) <= (maxRailDist + 1);
        }
        myHolo.isValidBuild = cableLegal && this.CheckBuildIsValid(ref newGridInfo);

        if (hasCachedChain && startCableConn.IsValid())
        {
            prevRailHologram.ShowUnbuilt(false, false);
        }
        else if (!hasCachedChain)
        {
            prevRailHologram.AbandonHologramPreview();
        }

        if (hasCachedChain && startCableConn.IsValid())
        {
            var startPoint = startCableConn.GetCablePt();

            // The rail end sits one unit beyond the pole's max corner plus the pole pivot offset.
            var version = (Vector3)newGridInfo.MaxInt + Vector3.one + poleDef.polePivotOffset;
            switch (startCableConn.myRef.typeIndex)
            {
                case MachineTypeEnum.TransitDepot:
                    startCableConn.TrySet(in startCableConn.myRef, true);
                    break;
                case MachineTypeEnum.TransitPole:
                    ref var poleRef = ref startCableConn.myRef.Get<TransitPoleInstance>();

                    var myBotCenter = startPoint.NoY();
                    var poleAimTarget = version.NoY();
                    var isFront = (myBotCenter.DirectionTo(poleAimTarget).Dot(poleRef.gridInfo.FwdDir) >= 0);

                    if (ValidateCableDirection(ref isFront, in poleRef))
                    {
                        startCableConn.TrySet(in startCableConn.myRef, isFront);
                    }
                    break;
            }
            var startCableControlPt = startCableConn.GetControlPoint();

            var endPoint = version.NoY();
            var otherControlPt = startPoint.NoY();
            // The end control point lies one unit along the new pole's forward axis on the side
            // facing the start. With FwdDir (0,0,1) and the start at larger z, the dot is positive
            // and the control point is end + (0,0,1).
            var digitPt = endPoint.DirectionTo(otherControlPt).Dot(newGridInfo.FwdDir) >= 0;
            var endControlPt = version + (digitPt ? 1 : -1) * newGridInfo.FwdDir;
            prevRailHologram.RefreshWires(startPoint, startCableControlPt, endControlPt, version, myHolo.isValidBuild);
        }
    }

    /// <summary>
    /// Cable mode defers to the rail preview. A depot is checked with CheckOptions.ALL, while a
    /// pole uses CheckOptions.WATER_PLACEABLE. Both need a buildable surface below, and any other
    /// type is invalid.
    /// </summary>
    public override bool CheckBuildIsValid(ref GridInfo gridInfo)
    {
        var gridMgr = GridManager.instance;
        switch (currentPlacementType)
        {
            case MachineTypeEnum.TransitCable:
                return prevRailHologram.isValidBuild;
            case MachineTypeEnum.TransitDepot:
                return gridMgr.CheckBuildableAt(ref gridInfo, CheckOptions.ALL, false) &&
                       gridMgr.CheckBuildableSurfaceBelow(gridInfo);
            case MachineTypeEnum.TransitPole:
                return gridMgr.CheckBuildableAt(ref gridInfo, CheckOptions.WATER_PLACEABLE, false) &&
                       gridMgr.CheckBuildableSurfaceBelow(gridInfo);
        }
        return false;
    }
}
