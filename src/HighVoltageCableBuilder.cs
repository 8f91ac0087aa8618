/*
 * Drives a two-click placement of a high-voltage cable. The first valid click fixes the start
 * connection and the second fixes the end. When special coordinates are refreshed,
 * UpdateAllSpecialCoords gathers available, unobstructed ports on nearby machines and maps each of
 * their footprint cells to the port. OnUpdate then snaps the cursor to a port whose cells overlap
 * the grid box, or places a free-standing connection at the aimed voxel, checks validity and
 * redraws the hologram wires. newBuildInfo is the shared state across these steps.
 * GenerateNetworkData snapshots it into a network action and resets it, and Build constructs the
 * cable instance from such a snapshot.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using static WELVEREL_Utils;
using Multiplayer.Actions.NetworkActions;
using HighVoltageCable = MachineInstanceRef<HighVoltageCableInstance>;

public class HighVoltageCableBuilder : ProceduralBuilder
{
    /// <summary>
    /// Definition used by OnShow to create the hologram instance the first time the builder is
    /// shown without one.
    /// </summary>
    public HighVoltageCableDefinition cableDef;
    /// <summary>
    /// Cable hologram cached from myHolo by CreateNewInstance. OnShow, OnCancel and
    /// UpdatePreBuiltState dereference it, so it must be set before they run.
    /// </summary>
    public HighVoltageCableHologramData prevCableHologram;

    /// <summary>
    /// Pending cable being placed. A machineType of -1 marks the builder as inactive, and OnUpdate
    /// and OnBuildPress then do nothing. PostBuild replaces this object after each generated build.
    /// </summary>
    public HvcBuildInfo newBuildInfo = new HvcBuildInfo();
    /// <summary>
    /// True while the start connection is being chosen. A valid first click in OnBuildPress clears
    /// it, and OnCancel and PostBuild set it back.
    /// </summary>
    public bool isPlacingStart = true;
    
    //for detecting ports to plug into:
    private readonly HashSet<GenericMachineInstanceRef> _nearbyMachinesSet = new HashSet<GenericMachineInstanceRef>();
    /// <summary>
    /// Ports that passed both the bounds check and the obstruction check in the last
    /// UpdateAllSpecialCoords pass.
    /// </summary>
    public List<HVCPortConnection> _nearbyPortsList = new List<HVCPortConnection>();
    /// <summary>
    /// Maps every in-range cell of a port's 2x2 footprint to that port. OnUpdate indexes it with
    /// the overlap coordinate when auto-orientation applies.
    /// </summary>
    public Dictionary<Vector3Int,HVCPortConnection> _nearbyPortsLookup = new Dictionary<Vector3Int, HVCPortConnection>();
    /// <summary>
    /// Cells listed here count as invalid in CheckSingleCoordInvalid. UpdateAllSpecialCoords clears
    /// it on every pass.
    /// </summary>
    public List<Vector3Int> DEBUG_specialCoords = new List<Vector3Int>();
    public List<Vector3Int> DEBUG_arrowCoords = new List<Vector3Int>();
    public List<AutoOrientationDirection> DEBUG_arrowDirs = new List<AutoOrientationDirection>();
    public List<GenericMachineInstanceRef> DEBUG_machinesWithPorts = new List<GenericMachineInstanceRef>();
    /// <summary>
    /// One record per available port seen in the last UpdateAllSpecialCoords pass, whether or not
    /// the port was accepted.
    /// </summary>
    public List<PortDebugState> DEBUG_portStates = new List<PortDebugState>();

    [Serializable]
    public class PortDebugState
    {
        public HVCPortConnection port;
        /// <summary>
        /// Result of the same bounds test that decides whether the port is accepted.
        /// </summary>
        public bool inBounds;
        public bool unobstructed;
        /// <summary>
        /// The eight cells spanned from the port's cable attach position, filled in
        /// UpdateAllSpecialCoords.
        /// </summary>
        public List<Vector3Int> spaces = new List<Vector3Int>();
    }
    
    /// <summary>
    /// Set by CreateNewInstance. OnShow uses it to create the instance lazily, and OnReset uses it
    /// to avoid touching a hologram that was never created.
    /// </summary>
    private bool hasInit;

    /// <summary>
    /// Reports rotation as allowed, but OnRotate ignores input. Yaw instead comes from
    /// auto-orientation or from the end-step setup in OnBuildPress.
    /// </summary>
    public override bool canRotate
    {
        get
        {
            return true;
        }
    }

    public override bool useSpecialCoords
    {
        get
        {
            return true;
        }
    }
    
    public override bool useAutoOrientationCoords
    {
        get
        {
            return true;
        }
    }
    
    /// <summary>
    /// After the base creates the hologram, it is cached as the cable hologram type. The cast
    /// yields null if the base made some other hologram type.
    /// </summary>
    public override void CreateNewInstance(BuilderInfo newType)
    {
        base.CreateNewInstance(newType);
        prevCableHologram = myHolo as HighVoltageCableHologramData;
        hasInit = true;
    }
    
    public override void OnShow()
    {
        // Covers the case where the builder is shown before any instance has been created.
        if (!hasInit)
        {
            hasInit = true;
            CreateNewInstance(cableDef);
        }

        // Requests a fresh preview before the base show logic runs.
        prevCableHologram.GetNewHologramPreview();
        // Re-enables OnUpdate and OnBuildPress by replacing the -1 sentinel with the current
        // definition's id.
        this.newBuildInfo.machineType = this.curBuilderInfo.uniqueId;
        
        //normal show stuff
        base.OnShow();

    }

    /// <summary>
    /// Returns to the start step with the builder disabled. The preview is only abandoned if a
    /// hologram was ever created.
    /// </summary>
    public override void OnReset()
    {
        this.newBuildInfo.machineType = -1;
        this.isPlacingStart = true;
        if (hasInit)
        {
            prevCableHologram.AbandonHologramPreview(false);
        }
    }

    /// <summary>
    /// Returns true only for a valid click while the end is being placed. A valid first click
    /// switches to the end step and returns false. A resource shortfall or an invalid placement
    /// plays the error sound and also returns false.
    /// </summary>
    public override bool OnBuildPress()
    {
        if (this.myHolo != null && this.newBuildInfo.machineType != -1)
        {
            bool cheats = Player.instance.cheats.infiniteCrafting;
            PlayerInventory inventory = Player.instance.inventory;
            ResourceInfo myResourceCost = this.curBuilderInfo;
            int resourceCost = this.currentNumUnits;
            if (!cheats && !inventory.HasResources(myResourceCost, resourceCost))
            {
                Player.instance.audio.buildError.PlayRandomClip(true);
                UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
                return false;
            }

            if (this.myHolo.isValidBuild)
            {
                Player.instance.audio.buildClick.PlayRandomClip(true);
                if (!isPlacingStart) return true;
                
                //handle end placement setup
                this.newBuildInfo.endConnection.rotation = (this.newBuildInfo.startConnection.rotation + 180) % 360;
                // The player's builder yaw and this grid info are both updated, so the next
                // OnUpdate begins from the flipped rotation.
                PlayerBuilder builder = Player.instance.builder;
                builder.CurrentYawRotation = this.newBuildInfo.endConnection.rotation;
                builder.RefreshRotationQuaternion();
                this.myNewGridInfo.SetYawRotation(this.currentYawRotation);
                this.isPlacingStart = false;
                return false;
            }
            else
            {
                Player.instance.audio.buildError.PlayRandomClip(true);
            }
        }
        return false;
    }
    /// <summary>
    /// During the end step, steps back to the start. It restores the start rotation and reruns
    /// OnUpdate so the preview redraws, then returns false. During the start step, it disables the
    /// builder, drops the preview and returns true.
    /// </summary>
    public override bool OnCancel()
    {
        if (!this.isPlacingStart)
        {
            isPlacingStart = true;
            this.myNewGridInfo.SetYawRotation(this.newBuildInfo.startConnection.rotation);
            OnUpdate();
            return false;   
        }
        this.newBuildInfo.machineType = -1;
        prevCableHologram.AbandonHologramPreview(false);
        return true;  
    }
    
    /// <summary>
    /// A port-owned connection centres the cursor on its 2x2 footprint at minPos + (1,0,1).
    /// Otherwise the centre lies halfway between minSplitterPos and minPos. For example, (0,0,0)
    /// and (0,0,2) lerp to (0,0,1), which becomes (1,0,2) after the offset.
    /// </summary>
    public override Vector3 GetGridCursorCenter()
    {
        if (this.isPlacingStart)
        {
            if (this.prevCableHologram != null)
            {
                if (newBuildInfo.startConnection.hasOwnerRef)
                {
                    return newBuildInfo.startConnection.minPos + new Vector3Int(1, 0, 1);
                }

                Vector3 gridCursorCenter = newBuildInfo.startConnection.minSplitterPos.ToVector3();
                return Vector3.Lerp(gridCursorCenter, newBuildInfo.startConnection.minPos, 0.5f) + new Vector3Int(1,0,1);
            }
        }
        else
        {
            if (this.prevCableHologram != null)
            {
                if (newBuildInfo.endConnection.hasOwnerRef)
                {
                    return newBuildInfo.endConnection.minPos + new Vector3Int(1, 0, 1);
                }

                Vector3 gridCursorCenter = newBuildInfo.endConnection.minSplitterPos.ToVector3();
                return Vector3.Lerp(gridCursorCenter, newBuildInfo.endConnection.minPos, 0.5f) + new Vector3Int(1,0,1);
            }
        }

        return base.GetGridCursorCenter();
    }
    
    /// <summary>
    /// A free-standing connection spans 4 cells along its facing axis. Rotations of 90 or 270 give
    /// 4 along x, while 0 or 180 give 4 along z. Port-owned connections keep the base dimensions.
    /// </summary>
    public override Vector3Int GetGridCursorDimensions()
    {
        if (this.isPlacingStart)
        {
            if (this.prevCableHologram != null)
            {
                if (newBuildInfo.startConnection.hasOwnerRef)
                {
                    return base.GetGridCursorDimensions();
                }
                
                if (newBuildInfo.startConnection.rotation % 180 != 0)
                { 
                    return new Vector3Int(4, 2, 2);
                }
                return new Vector3Int(2, 2, 4);
            }
        }
        else
        {
            if (this.prevCableHologram != null)
            {
                if (newBuildInfo.endConnection.hasOwnerRef)
                {
                    return base.GetGridCursorDimensions();
                }
                
                if (newBuildInfo.endConnection.rotation % 180 != 0)
                { 
                    return new Vector3Int(4, 2, 2);
                }
                return new Vector3Int(2, 2, 4);
            }
        }

        return base.GetGridCursorDimensions();
    }
    
    public override void OnRotate()
    {
        //no-op
    }

    /// <summary>
    /// Besides the base test, any cell in DEBUG_specialCoords is treated as blocked.
    /// </summary>
    public override bool CheckSingleCoordInvalid(VoxelManager voxelManager, Vector3Int coord, Vector3 objDimensions)
    {
        return DEBUG_specialCoords.Contains(coord) || base.CheckSingleCoordInvalid(voxelManager, coord, objDimensions);
    }
    
    /// <summary>
    /// The passed gridObjPos is replaced. During the start step the search is centred on the voxel
    /// nearest the aim point, and during the end step on the end connection's attach position set
    /// by the last OnUpdate.
    /// </summary>
    public override void UpdateAllSpecialCoords(BuilderUI builderUi, ref BuilderUI.CubeMarkerPool specialCubePool, Vector3Int gridObjPos, Vector3Int objDimensions, HashSet<Vector3Int> invalidCoords)
    {
        int maxGridHeight = builderUi.GetMaxGridHeight();
        int maxGridRadius = builderUi.GetMaxGridRadius();
        specialCubePool.currentCoords.Clear();
        specialCubePool.coordToRotation.Clear();
        currentAutoOrientationCoords.Clear();
        
        //use the position of player mouse when placing the start of the cable, otherwise use the already set position to have a preview of the end pos
        if (isPlacingStart)
        {
            gridObjPos = WELVEREL_Utils.GetNearestVoxel(this.currentAimHit.point);
        }
        else
        {
            gridObjPos = newBuildInfo.endConnection.cableAttachPos;
        }

        // The search box extends maxGridHeight vertically and maxGridRadius horizontally,
        // inclusive. For example, height 3 and radius 5 around (10,4,10) give x 5..15, y 1..7 and
        // z 5..15.
        int minY = gridObjPos.y - maxGridHeight;
        int maxY = gridObjPos.y + maxGridHeight;
        int minX = gridObjPos.x - maxGridRadius;
        int maxX = gridObjPos.x + maxGridRadius;
        int minZ = gridObjPos.z - maxGridRadius;
        int maxZ = gridObjPos.z + maxGridRadius;

        // All port caches are rebuilt from scratch on each pass, so ports that are no longer
        // nearby or available drop out.
        _nearbyMachinesSet.Clear();
        _nearbyPortsList.Clear();
        _nearbyPortsLookup.Clear();
        
        //DEBUG:
        DEBUG_specialCoords.Clear();
        DEBUG_arrowCoords.Clear();
        DEBUG_arrowDirs.Clear();
        DEBUG_machinesWithPorts.Clear();
        DEBUG_portStates.Clear();
        
        // The set collapses duplicate machine references returned for the area.
        GridManager.instance.GetMachinesInArea(_nearbyMachinesSet, minX, minY, minZ, maxX, maxY, maxZ);
        
        foreach(GenericMachineInstanceRef machine in _nearbyMachinesSet)
        {
            HVCPortConnection[] ports = machine.MyGridInfo.hvcPorts;
            if (ports.Length > 0)
            {
                DEBUG_machinesWithPorts.Add(machine);
            }
            for (int i = 0; i < ports.Length; i++)
            {
                HVCPortConnection port = ports[i];
                // Only ports whose status is Available are considered.
                if (port.status != HVCPortStatus.Available) continue;
                
                {
                    //DEBUG:
                    PortDebugState debugState = new PortDebugState()
                    {
                        port = port,
                        inBounds = port.IsInBounds(minX, minY, minZ, maxX, maxY, maxZ),
                        unobstructed = port.IsUnobstructed(), 
                    };
                    // Each index from 0 to 7 picks one corner. Bit 0 adds xOffset, bit 2 adds 1 to
                    // y, and bit 1 adds zOffset. For example, index 5 (binary 101) offsets x and y
                    // but not z.
                    for (int spaceIndex = 0; spaceIndex < 2 * 2 * 2; spaceIndex++)
                    {

                        Vector3Int spacePos = port.cableAttachPos;
                        bool isXOffset = (spaceIndex & (1 << 0)) == (1 << 0);
                        bool isYOffset = (spaceIndex & (1 << 2)) == (1 << 2);
                        bool isZOffset = (spaceIndex & (1 << 1)) == (1 << 1);
                        spacePos.x += isXOffset ? port.xOffset : 0;
                        spacePos.y += isYOffset ? 1 : 0;
                        spacePos.z += isZOffset ? port.zOffset : 0;
                        debugState.spaces.Add(spacePos);
                    }
                    DEBUG_portStates.Add(debugState);
                }

                // The port's footprint is the 2x2 x/z square starting at minPos, on the same y.
                Vector3Int attachStartPos = port.minPos;
                // A port is accepted only if it passes both the bounds test and the obstruction
                // test.
                if (port.IsInBounds(minX, minY, minZ, maxX, maxY, maxZ) && 
                    port.IsUnobstructed())
                {
                    _nearbyPortsList.Add(port);
                    Vector3Int attachCoord = attachStartPos;
                    for (int wj = 0; wj < 2; wj++)
                    {
                        attachCoord.x = attachStartPos.x + wj;
                        for (int wk = 0; wk < 2; wk++)
                        {
                            attachCoord.z = attachStartPos.z + wk;
                            // Each footprint cell is kept only if it lies inside the search box,
                            // so ports on the edge may register fewer than four cells.
                            if (attachCoord.x >= minX &&
                                attachCoord.x <= maxX &&
                                attachCoord.y >= minY &&
                                attachCoord.y <= maxY &&
                                attachCoord.z >= minZ &&
                                attachCoord.z <= maxZ)
                            {
                                specialCubePool.currentCoords.Add(attachCoord);
                                // The cell's orientation is taken from the port's rotation, so the
                                // cursor turns to face the port when it overlaps it.
                                currentAutoOrientationCoords[attachCoord] = WELVEREL_Utils.RotationToOrientationEnum(port.rotation);
                                // If two ports share a cell, the one processed later overwrites
                                // the earlier entry.
                                _nearbyPortsLookup[attachCoord] = port;
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// PreBuild clears machineId so that Build assigns a new id. The action receives a clone, so
    /// the fresh HvcBuildInfo created by PostBuild does not replace the object the action carries.
    /// </summary>
    public override BuildMachineAction GenerateNetworkData()
    {
        PreBuild();
        HvcBuildInfo buildInfo = (HvcBuildInfo)newBuildInfo.Clone();
        HVCBuildAction generateAction = new HVCBuildAction
        {
            info = buildInfo
        };
        PostBuild();
        return generateAction;
    }

    /// <summary>
    /// Network builds call Build with removeResources set to false. Any other build info type is
    /// logged and rejected.
    /// </summary>
    public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
    {
        if (buildInfo is HvcBuildInfo hvcBuildInfo)
        {
            return Build(hvcBuildInfo, false, forceBuild);
        }
        Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
        return false;
    }
    
    /// <summary>
    /// Looks up the definition from machineType and requires its builder prefab to be cable
    /// visuals. It then builds at the start connection's rotation and minPos and configures the
    /// instance from the build info. Returns false, after logging, at any failed step.
    /// </summary>
    private static bool Build(HvcBuildInfo buildInfo, bool removeResources, bool forceBuild, HighVoltageCableVisuals logObj = null)
    {
        HighVoltageCableDefinition def = SaveState.GetResInfoFromId(buildInfo.machineType) as HighVoltageCableDefinition;
        if (def == null)
        {
            Debug.LogError($"Invalid machine definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
            return false;
        }
        if (!(def.builderPrefab is HighVoltageCableVisuals))
        {
            Debug.LogError($"Invalid visuals prefab for: {def}=>{def.builderPrefab}");
            return false;
        }
        HighVoltageCable newHvcRef = MachineInstanceDefaultBuilder.BuildHelper(
            def,
            logObj,
            buildInfo.startConnection.rotation,
            buildInfo.startConnection.minPos,
            buildInfo.machineId,
            (ref HighVoltageCableInstance inst) => inst.ConfigureFromBuildInfo(ref buildInfo, false, false),
            forceBuild);
        if (!newHvcRef.IsValid())
        {
            Debug.LogError($"New Ref is not valid! Built at minGridPos {buildInfo.startConnection.minPos}");
            return false;
        }

        // A machineId of 0 means "assign one". The new instance id is written back into the shared
        // build info object.
        if (buildInfo.machineId == 0)
        {
            buildInfo.machineId = newHvcRef.instanceId;
        }

        if (removeResources && !Player.instance.cheats.infiniteCrafting)
        {
            // Removes one unit of the cable item, and only when requested and infinite crafting is
            // off.
            Player.instance.data.inventory.TryRemoveResources(buildInfo.machineType, 1);
        }

        return true;
    }
    
    private void PreBuild()
    {
        this.newBuildInfo.machineId = 0u;
    }

    /// <summary>
    /// Returns to the start step with an empty build info. machineType is restored only if the
    /// current definition is a cable; otherwise -1 disables the builder.
    /// </summary>
    private void PostBuild()
    {
        this.isPlacingStart = true;
        this.newBuildInfo = new HvcBuildInfo();
        if (this.curBuilderInfo is HighVoltageCableDefinition)
        {
            this.newBuildInfo.machineType = this.curBuilderInfo.uniqueId;
            return;
        }
        Debug.LogError("Invalid machine type used: " + this.curBuilderInfo);
        this.newBuildInfo.machineType = -1;
    }
    
    /// <summary>
    /// The box is sized and placed from the grid info, but takes its rotation from the player's
    /// builder.
    /// </summary>
    public override void SetGridDimensions(Transform dimensionsBox)
    {
        dimensionsBox.localScale = myNewGridInfo.dims;
        dimensionsBox.position = myNewGridInfo.BottomCenter;
        dimensionsBox.rotation = Player.instance.builder.CurrentRotation;
    }

    /// <summary>
    /// Runs the following sequence: bail out when inactive, snap to a splitter port of an aimed
    /// cable, pick the orientation, set the connection from a port or from the aim point, validate,
    /// then redraw.
    /// </summary>
    public override void OnUpdate()
    {
        if (this.myHolo == null || this.newBuildInfo.machineType == -1)
        {
            Debug.Log("Ending Early, no holo:" + (this.myHolo == null) + ", machineType negative " + (this.newBuildInfo.machineType == -1));
            return;
        }
        
        GridManager gridManager = GridManager.instance;
        ref GridInfo gridInfo = ref this.myNewGridInfo;

        // When aiming at an existing cable, the grid is snapped to its nearest available splitter
        // port whose attach position is within 5 units of the hit point.
        if (this.currentAimHit.collider != null)
        {
            GenericMachineInstanceRef genericMachineInstanceRef = WELVEREL_Utils.FindMachineRef(this.currentAimHit.collider.gameObject);
            if (genericMachineInstanceRef._typeIndex == MachineTypeEnum.HighVoltageCable)
            {
                ref HighVoltageCableInstance hvc = ref genericMachineInstanceRef.Get<HighVoltageCableInstance>();
                int closestIndex = -1;
                
                //check for start splitter:
                float closestSplitterDist = 5.0f; 
                if (hvc.hasStartSplitter)
                {
                    for (int i = 0; i < hvc.startSplitter.portConns.Length; i++)
                    {
                        Vector3 splitterPlacement = hvc.startSplitter.portConns[i].cableAttachPos.ToVector3();
                        var dist = WELVEREL_Utils.Distance(splitterPlacement, currentAimHit.point);
                        if (hvc.startSplitter.portConns[i].status == HVCPortStatus.Available && dist < closestSplitterDist)
                        {
                            closestSplitterDist = dist;
                            closestIndex = i;
                        }
                    }

                    if (closestIndex >= 0)
                    {
                        gridInfo.SetBottomCenter(hvc.startSplitter.portConns[closestIndex].minPos + new Vector3Int(1, 0, 1));    
                    }
                }
                
                //check for end splitter:
                closestIndex = -1;
                if (hvc.hasEndSplitter)
                {
                    for (int i = 0; i < hvc.endSplitter.portConns.Length; i++)
                    {
                        Vector3 splitterPlacement = hvc.endSplitter.portConns[i].cableAttachPos.ToVector3();
                        float dist = WELVEREL_Utils.Distance(splitterPlacement, currentAimHit.point);
                        if (hvc.endSplitter.portConns[i].status == HVCPortStatus.Available && dist < closestSplitterDist)
                        {
                            closestSplitterDist = dist;
                            closestIndex = i;
                        }
                    }
                
                    if (closestIndex >= 0)
                    {
                        gridInfo.SetBottomCenter(hvc.endSplitter.portConns[closestIndex].minPos + new Vector3Int(1, 0, 1));    
                    }
                }
            }
        }
        
        int orientationToUse = currentYawRotation;
        // A result other than None means the grid box overlaps a cell registered by a nearby port.
        AutoOrientationDirection dir = GetAutoOrientationDirection(gridInfo.MinInt, gridInfo.MaxInt);
        //override the orientation and pos if needed
        bool usingOrientation = dir != AutoOrientationDirection.None;
        if (usingOrientation)
        {
            // The port's orientation replaces the player's yaw.
            orientationToUse = dir.OrientationEnumToRotation();
        }
        
        //update the yaw rotation before checking position, since hvc grid pos is affected by yaw rotation, its important to have it pre-computed
        myNewGridInfo.SetYawRotation(orientationToUse);

        if (usingOrientation)
        {
            // The lookup key is the first registered port cell found inside the grid box.
            HVCPortConnection port = _nearbyPortsLookup[GetNearbyPortCoordOverlap()];
            if (!port.owner.IsValid())
            {
                Debug.LogError("Port has no owner!");
            }
            if (isPlacingStart)
            {
                // The whole connection is replaced by the port's data and owner, and the grid is
                // centred on the port's footprint.
                newBuildInfo.SetStartConnection(port);
            }
            else
            {
                newBuildInfo.SetEndConnection(port);
            }//use port grid pos
            myNewGridInfo.SetBottomCenter(port.minPos + new Vector3Int(1, 0, 1));
        }
        else
        {
            // A free-standing attach point lies one voxel forward along the chosen yaw and one
            // voxel up from the aimed voxel. For example, aim (3,0,3) at yaw 0 gives (3,1,4).
            Vector3Int worldVoxelPos = currentAimTarget.GetNearestVoxel();
            Vector3 direction = Vector3.forward;
            WELVEREL_Utils.RotateVectorXZ(orientationToUse, ref direction);
            worldVoxelPos = direction.GetNearestVoxel() + worldVoxelPos + Vector3Int.up;
            
            if (isPlacingStart)
            {
                newBuildInfo.SetStartConnection(worldVoxelPos, orientationToUse);
            }
            else
            {
                newBuildInfo.SetEndConnection(worldVoxelPos, orientationToUse);
            }//use aim point
            myNewGridInfo.SetBottomCenter(currentAimTarget.GetNearestVoxel());
        }
        
        bool validBuild;
        //check if this is the start of the cable or the end
        if (isPlacingStart)
        {
            // Both steps require free voxels, and a free-standing connection also needs a
            // buildable surface below. A port-attached connection skips the surface test.
            validBuild = gridManager.CheckBuildableIncludingVoxelsAt(gridInfo);
            //check if we are attaching to a port, if not attach to the ground
            validBuild = validBuild && ((!usingOrientation && gridManager.CheckBuildableSurfaceBelow(gridInfo)) || usingOrientation);
        }
        else
        {
            validBuild = gridManager.CheckBuildableIncludingVoxelsAt(gridInfo);
            //check if we are attaching to a port, if not attach to the ground
            validBuild = validBuild && ((!usingOrientation && gridManager.CheckBuildableSurfaceBelow(gridInfo)) || usingOrientation);
            
            //too close check
            bool isTooClose = Abs(newBuildInfo.minGridPos.x - gridInfo.MinInt.x) < gridInfo.dims.x &&
                              Abs(newBuildInfo.minGridPos.z - gridInfo.MinInt.z) < gridInfo.dims.z;
            //region check
            float maxLength = Mathf.Max(GameDefines.instance.baseHVCLength, GameState.instance.hvcLength);
            bool checkRegion = Distance(newBuildInfo.startConnection.GetCableAttachPoint(), newBuildInfo.endConnection.GetCableAttachPoint()) <= maxLength;
            bool checkMinLength = Distance(newBuildInfo.startConnection.GetCableAttachPoint(), newBuildInfo.endConnection.GetCableAttachPoint()) >= 2;
            // At each end, the angle between the direction toward the other end and the direction
            // toward that end's own control point must stay below the definition's maximum.
            float dot = Vector3.Angle(DirectionTo(newBuildInfo.startConnection.GetCableAttachPoint(), newBuildInfo.endConnection.GetCableAttachPoint()), DirectionTo(newBuildInfo.startConnection.GetCableAttachPoint(), newBuildInfo.startConnection.GetControlPoint()));
            bool checkAngle = dot < ((HighVoltageCableDefinition)curBuilderInfo).maxAngleBetweenConnections;
            dot = Vector3.Angle(DirectionTo(newBuildInfo.endConnection.GetCableAttachPoint(), newBuildInfo.startConnection.GetCableAttachPoint()), DirectionTo(newBuildInfo.endConnection.GetCableAttachPoint(), newBuildInfo.endConnection.GetControlPoint()));
            checkAngle = checkAngle && dot < ((HighVoltageCableDefinition)curBuilderInfo).maxAngleBetweenConnections;
            
            //if it is too close, it cannot build
            validBuild = validBuild && !isTooClose;

            // The final result also requires the attach points to be between 2 and maxLength
            // apart.
            validBuild &= checkRegion;
            validBuild &= checkMinLength;
            validBuild &= checkAngle;
            gridInfo.SetTransformData(newBuildInfo.minGridPos);
        }
        
        UpdatePreBuiltState(newBuildInfo, isPlacingStart, validBuild);
    }

    /// <summary>
    /// Scans the inclusive grid box, x first, then y, then z, and returns the first coordinate
    /// present in the port lookup. If none matches, it returns the last coordinate visited, which
    /// is the box's max corner.
    /// </summary>
    private Vector3Int GetNearbyPortCoordOverlap()
    {
        Vector3Int selectedPortsCoord = Vector3Int.zero;
        Vector3Int minPos = myNewGridInfo.MinInt;
        Vector3Int maxPos = myNewGridInfo.MaxInt;

        //loop thru all coords and stop when we find a valid port
        for (int wx = minPos.x; wx <= maxPos.x; wx++)
        {
            for (int wy = minPos.y; wy <= maxPos.y; wy++)
            {
                for (int wz = minPos.z; wz <= maxPos.z; wz++)
                {
                    selectedPortsCoord = new Vector3Int(wx, wy, wz);
                    if (_nearbyPortsLookup.ContainsKey(selectedPortsCoord))
                    {
                        return selectedPortsCoord;
                    }
                }
            }
        }
        return selectedPortsCoord;
    }
    
    /// <summary>
    /// Places the hologram at minGridPos + (1,0,1) with the build info's yaw and chooses the valid
    /// or invalid material. The start step draws the single start segment, and the end step draws
    /// the full cable between both ends. The boolean arguments tell the wires which ends are
    /// free-standing rather than port-owned.
    /// </summary>
    public void UpdatePreBuiltState(HvcBuildInfo buildInfo, bool isPlacingStart, bool validBuild)
    {
        prevCableHologram.isValidBuild = validBuild;
        HighVoltageCableHologramData cableHologramData = prevCableHologram;
        Vector3 gridPos = new Vector3(buildInfo.minGridPos.x, buildInfo.minGridPos.y, buildInfo.minGridPos.z) + new Vector3(1, 0, 1);
        Quaternion yawQ = Quaternion.Euler(0.0f, buildInfo.rotation, 0.0f);
        cableHologramData.SetTransform(gridPos, yawQ, false);
        StreamedHologramData.MaterialType mat = validBuild ? StreamedHologramData.MaterialType.Default : StreamedHologramData.MaterialType.Invalid;

        if (isPlacingStart)
        {
            Vector3 cableAttachPos = buildInfo.startConnection.GetCableAttachPoint();
            var cp = buildInfo.startConnection.GetControlPoint();
            prevCableHologram.RefreshWires(cableAttachPos, cp, !buildInfo.startConnection.hasOwnerRef, mat);
        }
        else
        {
            Vector3 cableAttachPos0 = buildInfo.startConnection.GetCableAttachPoint();
            Vector3 cp0 = buildInfo.startConnection.GetControlPoint();
            Vector3 cableAttachPos1 = buildInfo.endConnection.GetCableAttachPoint();
            Vector3 cp1 = buildInfo.endConnection.GetControlPoint();
            prevCableHologram.RefreshWires(cableAttachPos0, cp0, cp1, cableAttachPos1, !buildInfo.startConnection.hasOwnerRef, !buildInfo.endConnection.hasOwnerRef, mat);
        }
    }

    /// <summary>
    /// Returns the flag cached by the last UpdatePreBuiltState rather than testing the passed grid
    /// info.
    /// </summary>
    public override bool CheckBuildIsValid(ref GridInfo gridInfo)
    {
        return prevCableHologram.isValidBuild;
    }
}
/// <summary>
/// Build data sent for a cable. It carries the start and end connections on top of the simple build
/// fields.
/// </summary>
[Serializable]
public class HvcBuildInfo : SimpleBuildInfo
{
    public override BuilderInfo.BuilderType builderType => BuilderInfo.BuilderType.HighVoltageCableBuilder;

    public MessagableHVCPortConnection startConnection;
    public MessagableHVCPortConnection endConnection;

    /// <summary>
    /// minGridPos is rebuilt as a new vector, and the two connections are assigned as they are.
    /// </summary>
    public override NetworkBuildInfo Clone()
    {
        return new HvcBuildInfo()
        {
            machineType = machineType,
            minGridPos = new Vector3Int(minGridPos.x, minGridPos.y, minGridPos.z),
            variationIndex = variationIndex,
            startConnection = startConnection,
            endConnection = endConnection,
            machineId = machineId
        };
    }
    
    /// <summary>
    /// Marks the start as free-standing at the given attach position and yaw, and leaves the
    /// connection's other fields as they were.
    /// </summary>
    public void SetStartConnection(Vector3Int cableAttachPos, int yawRot)
    {
        this.startConnection.cableAttachPos = cableAttachPos;
        this.startConnection.rotation = yawRot;
        this.startConnection.hasOwnerRef = false;
    }
    
    /// <summary>
    /// Replaces the entire start connection with the port's messagable form, including its owner.
    /// </summary>
    public void SetStartConnection(HVCPortConnection targetPort)
    {
        this.startConnection = targetPort.ToMessagable();
    }

    public void SetEndConnection(Vector3Int cableAttachPos, int yawRot)
    {
        this.endConnection.cableAttachPos = cableAttachPos;
        this.endConnection.rotation = yawRot;
        this.endConnection.hasOwnerRef = false;
    }

    public void SetEndConnection(HVCPortConnection targetPort)
    {
        this.endConnection = targetPort.ToMessagable();
    }
    
    
    public override string ToString()
    {
        return base.ToString() + "HvcBuildInfo: tick:" + tick + ", minGridPos: " + minGridPos + ", rotation: " + rotation + ", machineID: " + machineId;
    }
}
