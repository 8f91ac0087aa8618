/*
 * Drives the in-world building feedback once per frame: shader globals for the grid cursor, a
 * fading grid, four GPU-instanced cube marker pools around the cursor, wireframe-style boxes for
 * dimensions, snapping, inserters, erasing and replacing, and a deconstruct or replace
 * post-process blend. LateUpdate calls UpdateGrid, which lazily runs Init and then fills the pools
 * in dependency order. Invalid cells come first, then inserter icons that skip invalid cells, then
 * clearance cells that skip both, and last the special cells, which receive the combined invalid
 * set. currentInvalidCoords and each pool's coordinate set are shared between these steps, so
 * reordering them changes which cells are excluded. Every pool is uploaded to the GPU only after
 * all four are computed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GPUInstancer;
using UnityEngine.Rendering.PostProcessing;

public class BuilderUI : MonoBehaviour
{
    [SerializeField] private GameObject dimensionsBox;
    [SerializeField] private GameObject snappingBox;
    [SerializeField] private GameObject eraserBox;
    [SerializeField] private GameObject replacerBox;
    [SerializeField] private GameObject extraSnapFeedbackBox;
    [SerializeField] private GameObject takeInserterBox;
    [SerializeField] private GameObject giveInserterBox;

    [SerializeField] private GPUInstancerPrefab clearanceCubeGpuiPrefab;
    [SerializeField] private GPUInstancerPrefab invalidCubeGpuiPrefab;
    [SerializeField] private GPUInstancerPrefab specialCubeGpuiPrefab;
    [SerializeField] private GPUInstancerPrefab inserterIconCubeGpuiPrefab;

    [SerializeField, Space(10f)]
    private List<LineRenderer> giveInserterLineRenderers;
    [SerializeField] private List<LineRenderer> takeInserterLineRenderers;
    [SerializeField] private List<Renderer> giveInserter3DIcons;
    [SerializeField] private List<Renderer> takeInserter3DIcons;
    
    
    [SerializeField, Space(10f)]
    private Gradient emptyGradient;
    [SerializeField] private Gradient interactGradient;
    [SerializeField] private Gradient errorGradient;

    [SerializeField] private Material emptyMat;
    [SerializeField] private Material interactMat;
    [SerializeField] private Material errorMat;
    
    [SerializeField, Space(10f)]
    private EraseModePostProcess eraseModePostProcess;
    [SerializeField] private ReplaceModePostProcess replaceModePostProcess;
    
    /// <summary>
    /// Whether a builder was active on the previous frame; when false, the grid centre jumps
    /// straight to its target instead of easing.
    /// </summary>
    private bool hadGridAlignment = false;
    /// <summary>
    /// Grid fade from 0 to 1, written to a shader global each frame.
    /// </summary>
    private float gridVisibility = 0f;

    /// <summary>
    /// Set again in each UpdateGridModifiers call before the inserter scan, and read by
    /// GetValidInserterPosition.
    /// </summary>
    private int inserterArmLength = 1;
    public int GetMaxGridHeight() { return maxGridHeight; }
    public int GetMaxGridRadius() { return maxGridRadius; }

    /// <summary>
    /// One pool per marker kind; each holds this frame's cell set and its own GPU instance group
    /// once Init has run.
    /// </summary>
    private CubeMarkerPool clearanceCubePool = new CubeMarkerPool();
    private CubeMarkerPool inserterIconCubePool = new CubeMarkerPool();
    private CubeMarkerPool invalidCubePool = new CubeMarkerPool();
    private CubeMarkerPool specialCubePool = new CubeMarkerPool();
    
    private bool _hasInit = false;
    
    /// <summary>
    /// With the defaults, UpdateCubes visits 7 × 15 × 15 = 1575 cells per pool: heights from -3 to
    /// 3 and x/z from -7 to 7 around the cursor.
    /// </summary>
    [SerializeField] private int maxGridHeight = 3;
    [SerializeField] private int maxGridRadius = 7;

    private Vector3 targetGridCenter = Vector3.zero;
    private Vector3 currentGridCenter = Vector3.zero;

    /// <summary>
    /// Starts each frame as a copy of the invalid cells, then gains the clearance cells; it
    /// excludes cells from the inserter and clearance scans and is passed to the special-coordinate
    /// update.
    /// </summary>
    private HashSet<Vector3Int> currentInvalidCoords = new HashSet<Vector3Int>();
    /// <summary>
    /// Reused buffer that GetNeighboringObjectsFor fills for each cell it checks.
    /// </summary>
    private HashSet<GenericMachineInstanceRef> _cachedNeighbors = new HashSet<GenericMachineInstanceRef>();

    /// <summary>
    /// Written each frame before the invalid scan, so the cached invalid lambda reads the current
    /// footprint dimensions rather than those from when it was created.
    /// </summary>
    private Vector3Int _lastGridDim = new Vector3Int(-1, -1, -1);
    /// <summary>
    /// These delegates are created on first use and then reused on every later frame.
    /// </summary>
    private Func<Vector3Int,bool> _clearanceFunc;
    private Func<Vector3Int,bool> _invalidFunc;
    private Func<Vector3Int,bool> _inserterCubeFunc;

    /// <summary>
    /// Making the boxes root objects means this object's transform no longer moves them, so the
    /// world-space positions set later apply directly; extraSnapFeedbackBox keeps its parent.
    /// </summary>
    private void OnEnable()
    {
        dimensionsBox.transform.parent = null;
        snappingBox.transform.parent = null;
        eraserBox.transform.parent = null;
        replacerBox.transform.parent = null;
        takeInserterBox.transform.parent = null;
        giveInserterBox.transform.parent = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Once detached, the boxes are no longer children of this object, so they are added to the
        // player's cleanup list.
        Player.instance.toCleanupOnExit.Add(dimensionsBox);
        Player.instance.toCleanupOnExit.Add(snappingBox);
        Player.instance.toCleanupOnExit.Add(eraserBox);
        Player.instance.toCleanupOnExit.Add(replacerBox);
        Player.instance.toCleanupOnExit.Add(takeInserterBox);
        Player.instance.toCleanupOnExit.Add(giveInserterBox);

        // Both effects start off; UpdateEraserPostProcess turns them on when needed and off again
        // after the fade ends.
        eraseModePostProcess.enabled = false;
        replaceModePostProcess.enabled = false;
    }

    /// <summary>
    /// Repeated calls return at once, so UpdateGrid can call this every frame and the pools still
    /// get their GPU groups only once, before their first use.
    /// </summary>
    public void Init()
    {
        if(_hasInit) { return; }
        _hasInit = true;

        clearanceCubePool.SetupPool(clearanceCubeGpuiPrefab);
        inserterIconCubePool.SetupPool(inserterIconCubeGpuiPrefab);
        invalidCubePool.SetupPool(invalidCubeGpuiPrefab);
        specialCubePool.SetupPool(specialCubeGpuiPrefab);
    }

    /// <summary>
    /// Smoothed 0–1 strength of the area post-process, and the world point it is centred on.
    /// </summary>
    private float areaPostProcessValue = 0f;
    private Vector3 areaPostProcessTargetCentre = Vector3.zero;
    private void LateUpdate()
    {
        // Nothing updates during a flow transition, so the boxes, pools and shader globals keep
        // their last values.
        if(FlowManager.isTransitioning) { return; }

        // Runs first because it also fills the marker pools and places the dimension, snap and
        // inserter boxes.
        UpdateGrid();
        
        UpdateEraserBox();
        UpdateReplacerBox();

        UpdateEraserPostProcess();
    }
    
    /// <summary>
    /// Lets the components be switched off just once, after the fade-out ends, and not on every
    /// inactive frame.
    /// </summary>
    private bool wasOn = false;
    private void UpdateEraserPostProcess()
    {
        bool isDeconstruct = Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction;
        bool isSingleTargetReplace = !isDeconstruct && ReplaceTool.IsSelected;

        bool isActive = isDeconstruct || isSingleTargetReplace;
        // Eases toward 1 at rate deltaTime*15 or toward 0 at rate deltaTime*20; at 60 fps the
        // fade-out keeps about two thirds of the value each frame.
        areaPostProcessValue = Mathf.Lerp(areaPostProcessValue, isActive ? 1f : 0f, Time.deltaTime * (isActive ? 15f : 20f));
        
        if(isActive)
        {
            areaPostProcessTargetCentre = GetAreaPostProcessCentre();
            // Only one effect is on at a time, because replace mode is excluded while
            // deconstructing.
            eraseModePostProcess.enabled = isDeconstruct;
            replaceModePostProcess.enabled = isSingleTargetReplace;
            wasOn = true;
        }
        else if(wasOn && areaPostProcessValue <= Mathf.Epsilon)
        {
            wasOn = false;
            eraseModePostProcess.enabled = false;
            replaceModePostProcess.enabled = false;
        }
        
        // Written even while inactive so shaders see the fading value; the range is fixed at 7.
        Shader.SetGlobalFloat(ShaderIDManager.GlobalDeconstructOn, areaPostProcessValue);
        Shader.SetGlobalFloat(ShaderIDManager.GlobalDeconstructRange, 7f);
        Shader.SetGlobalVector(ShaderIDManager.GlobalDeconstructPosition, areaPostProcessTargetCentre);
    }

    /// <summary>
    /// Picks a centre in priority order: the eraser box centre while deconstructing, the replace
    /// tool's box centre while it is held, the camera hit point if it is within aim range, or else
    /// the point at aim range along the camera's forward direction.
    /// </summary>
    private Vector3 GetAreaPostProcessCentre()
    {
        PlayerFirstPersonController player = Player.instance.fpcontroller;
        PlayerBuilder builder = Player.instance.builder;
        
        if(Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
        {
            if(builder.UsingEraserBox)
            {
                return builder.EraserBoxBounds.center;
            }
        }
        
        if(ReplaceTool.IsSelected)
        {
            ReplaceTool replaceTool = ReplaceTool.SelectedInstance;
            if(replaceTool.IsHoldActive)
            {
                return replaceTool.BoxBounds.center;
            }
        }

        if(player.hasCamHit)
        {
            if(player.camHit.distance <= builder.InteractionAimRange)
            {
                return player.camHit.point;
            }
        }

        return player.cam.transform.position + player.cam.transform.forward * builder.InteractionAimRange;
    }
    
    private void UpdateGrid()
    {
        if(Player.instance == null || Player.instance.builder == null) { return; }

        Init();
        
        // Grid alignment means a builder is currently active.
        bool hasGridAlignment = Player.instance.builder.HasBuilder;

        if(hasGridAlignment)
        {
            targetGridCenter = Player.instance.builder.CurrentBuilder.GetGridCursorCenter();
            
            // Snapping on the first aligned frame keeps the grid from gliding over from wherever
            // it was when the last builder ended.
            if(hadGridAlignment)
            {
                currentGridCenter = Vector3.Lerp(currentGridCenter, targetGridCenter, Time.deltaTime * 5f);
            }
            else
            {
                currentGridCenter = targetGridCenter;
            }
            
            // The follow position is the smoothed centre, while the object position is the exact
            // target.
            Shader.SetGlobalVector(ShaderIDManager.GlobalFollowPosition, currentGridCenter);
            Shader.SetGlobalVector(ShaderIDManager.GlobalObjectPosition, targetGridCenter);

            StreamedHologramData currHolo = Player.instance.builder.CurrentBuildableHologram;
            // Grid visibility needs resources for just one unit, but validity needs them for
            // currentNumUnits, so a multi-placement can show an error while the grid is still
            // visible.
            bool hasAllResources = Player.instance.cheats.infiniteCrafting 
                                   || Player.instance.inventory.HasResources(currHolo.type, 1);
            bool isValid = currHolo.isValidBuild 
                           && (Player.instance.cheats.infiniteCrafting 
                               ||  Player.instance.inventory.HasResources(currHolo.type, Player.instance.builder.CurrentBuilder.currentNumUnits));
            
            Shader.SetGlobalFloat(ShaderIDManager.GlobalPlacementError, isValid ? 0f : 1f);
             
            // The cursor dimensions get an extra 20 units added on y before they reach the shader.
            Vector3 targetDimensions = Player.instance.builder.CurrentBuilder.GetGridCursorDimensions() 
                                + Vector3Int.up*20;
            Shader.SetGlobalVector(ShaderIDManager.GlobalObjectDimensions, targetDimensions);

            // With resources, the value eases toward 1 at rate deltaTime*8.
            if(hasAllResources)
            {
                gridVisibility = Mathf.Clamp01(Mathf.Lerp(gridVisibility, 1f, Time.deltaTime * 8f));
            }
            else
            {
                // Lerp(1, 0, 1 - v + 2·dt) works out to v - 2·dt clamped at 0, a linear fade over
                // 0.5 s; for example v = 0.5 and dt = 0.02 give 0.46.
                gridVisibility = Mathf.Clamp01(Mathf.Lerp(1f, 0f, 1f - gridVisibility + Time.deltaTime * 2f));
            }
        }
        else
        {
            gridVisibility = Mathf.Clamp01(Mathf.Lerp(1f, 0f, 1f - gridVisibility + Time.deltaTime * 2f));
        }

        // The grid camera also stays on while the cracks manager has active objects, even at zero
        // grid visibility.
        bool gridIsVisible = gridVisibility > 0f || VoxelManager.instance.cracksManager.HasActiveObjs();
        Player.instance.upGradientCam.enabled = gridIsVisible;

        Shader.SetGlobalFloat(ShaderIDManager.GlobalGridVisibility, gridVisibility);
        
        UpdateGridModifiers(hasGridAlignment);
        UpdateDimensionsBox(hasGridAlignment);

        // Updated last, so this frame's modifiers and boxes see the old value and the next frame
        // compares against this one.
        hadGridAlignment = hasGridAlignment;
    }

    /// <summary>
    /// Clears the pool's cells and its rotation map, then tests every cell in the box around the
    /// centre, looping y, then x, then z. The rotation map is cleared before the scan, so a
    /// predicate such as GetValidInserterPosition can refill it during the scan. That predicate
    /// also reads the same pool's currentCoords while it is still being built.
    /// </summary>
    public void UpdateCubes(CubeMarkerPool pool, Vector3Int gridObjIntPosition,
        Func<Vector3Int, bool> func)
    {
        pool.currentCoords.Clear();
        pool.coordToRotation.Clear();

        Vector3Int currentIntPosition = Vector3Int.zero;
        for (int y = -maxGridHeight; y <= maxGridHeight; ++y)
        {
            currentIntPosition.y = gridObjIntPosition.y + y;
            for (int x = -maxGridRadius; x <= maxGridRadius; ++x)
            {
                currentIntPosition.x = gridObjIntPosition.x + x;
                for (int z = -maxGridRadius; z <= maxGridRadius; ++z)
                {
                    currentIntPosition.z = gridObjIntPosition.z + z;

                    if (func(currentIntPosition))
                    {
                        pool.currentCoords.Add(currentIntPosition);
                    }
                }
            }
        }
    }

    private void UpdateGridModifiers(bool hasGridAlignment)
    {
        // Without a builder every pool is emptied and the empty sets are uploaded to the GPU data.
        if (!hasGridAlignment)
        {
            clearanceCubePool.ClearForFrame();
            inserterIconCubePool.ClearForFrame();
            invalidCubePool.ClearForFrame();
            specialCubePool.ClearForFrame();
            clearanceCubePool.UpdateValues();
            inserterIconCubePool.UpdateValues();
            invalidCubePool.UpdateValues();
            specialCubePool.UpdateValues();
            return;
        }

        if(!Player.instance.builder.HasBuilder) { return; }

        GridManager gm = GridManager.instance;
        GridInfo gridInfo = Player.instance.builder.CurrentGridPlacementInfo;

        // Any axis whose absolute value exceeds 0.49 has 0.5 subtracted before rounding; for
        // example, x = 3.5 becomes 3.0 and x = 0.3 is left as it is.
        Vector3 buildableCenter = GridManager.instance.transform.TransformPoint(gridInfo.BottomCenter);
        Vector3 nudgeOffset = new Vector3(buildableCenter.x.Abs() > 0.49f ? 0.5f : 0f,
            buildableCenter.y.Abs() > 0.49f ? 0.5f : 0f,
            buildableCenter.z.Abs() > 0.49f ? 0.5f : 0f);
        
        Vector3 adjustedCenter = buildableCenter - nudgeOffset;
        
        Vector3Int gridObjIntPosition = new Vector3Int(adjustedCenter.x.RoundToInt(),
            adjustedCenter.y.RoundToInt(),
            adjustedCenter.z.RoundToInt());

        var builder = Player.instance.builder.CurrentBuilder;
        var builderInfo = Player.instance.builder.CurrentBuilderInfo;

        _lastGridDim = gridInfo.Dimensions;
        if (_invalidFunc == null)
        {
            // Cached lambdas capture this frame's GridManager on first creation and keep using
            // that reference afterwards; the current builder is read on every call.
            _invalidFunc = (Vector3Int currentIntPosition) =>
            {
                return Player.instance.builder.CurrentBuilder.CheckSingleCoordInvalid(VoxelManager.instance, currentIntPosition, _lastGridDim);
            };
        }

        UpdateCubes(invalidCubePool, gridObjIntPosition, _invalidFunc);

        currentInvalidCoords.Clear();
        // At this point only the invalid cells are in the set; clearance cells are added after the
        // clearance scan.
        currentInvalidCoords.UnionWith(invalidCubePool.currentCoords);
        
        // Non-inserter builders use an arm length of 1.
        inserterArmLength = 1;
        bool hasInserterIcons = builderInfo.GetInstanceType() == MachineTypeEnum.Inserter;
        if (hasInserterIcons)
        {
            inserterArmLength = ((InserterDefinition) builderInfo).armLength;
            hasInserterIcons = true;
        }

        bool hasInserterPorts = false;
        // Looks for at least one Inserter-type port on the builder; if there is one, inserter
        // icons are computed even when the builder is not an inserter.
        for (int portIndex = 0, portsCount = builderInfo.ports.Count; portIndex < portsCount; portIndex++)
        {
            if (builderInfo.ports[portIndex].type == PortType.Inserter)
            {
                hasInserterPorts = true;
                break;
            }
        }

        if (hasInserterIcons || hasInserterPorts)
        {
            if (_inserterCubeFunc == null)
            {
                _inserterCubeFunc = GetValidInserterPosition;
            }

            // Runs after the invalid scan, because the predicate skips cells in
            // currentInvalidCoords.
            UpdateCubes(inserterIconCubePool, gridObjIntPosition, _inserterCubeFunc);
        }
        else
        {
            // Clears both the cells and the rotations, so icons from an earlier builder do not
            // linger.
            inserterIconCubePool.ClearForFrame();
        }

        if (gridInfo.GridClearance > 0)
        {
            if (_clearanceFunc == null)
            {
                // A clearance cell must need clearance and must not already be an invalid cell or
                // an inserter icon.
                _clearanceFunc = (Vector3Int currentIntPosition) =>
                {
                    return gm.IsClearanceRequired(currentIntPosition)
                           && !currentInvalidCoords.Contains(currentIntPosition)
                           && !inserterIconCubePool.currentCoords.Contains(currentIntPosition);
                };
            }

            UpdateCubes(clearanceCubePool, gridObjIntPosition, _clearanceFunc);
            // Adds the scanned clearance cells to the invalid set passed on to the
            // special-coordinate update; the border cells added below are not included.
            currentInvalidCoords.UnionWith(clearanceCubePool.currentCoords);
            

            int gridClearance = gridInfo.GridClearance;
            // Clearance pads the footprint by its full value on x and z, but by at most 1 on y; a
            // clearance of 2 gives (2, 1, 2).
            Vector3Int dimEx = new Vector3Int(gridClearance, Mathf.Min(1, gridClearance), gridClearance);

            // Run across the border
            Vector3Int minInt = gridInfo.MinInt;
            Vector3Int maxInt = gridInfo.MaxInt;
            
            Vector3Int min = minInt - dimEx;
            Vector3Int max = maxInt + dimEx;

            Vector3Int currentIntPosition = Vector3Int.zero;

            // Adds every cell of the padded box that lies outside the footprint, skipping the
            // exclusion checks used above; a 1×1×1 footprint with clearance 1 adds 27 - 1 = 26
            // cells.
            for (int x = min.x; x <= max.x; ++x)
            {
                bool isXInRange = x >= minInt.x && x <= maxInt.x;

                currentIntPosition.x = x;
                for (int y = min.y; y <= max.y; ++y)
                {
                    bool isYInRange = y >= minInt.y && y <= maxInt.y;

                    currentIntPosition.y = y;
                    for (int z = min.z; z <= max.z; ++z)
                    {
                        bool isZInRange = z >= minInt.z && z <= maxInt.z;

                        if (!(isXInRange && isYInRange && isZInRange))
                        {
                            currentIntPosition.z = z;

                            clearanceCubePool.currentCoords.Add(currentIntPosition);
                        }
                    }
                }
            }
        }
        else
        {
            clearanceCubePool.currentCoords.Clear();
        }

        // The builder fills the special pool itself, given the pool by ref and the combined
        // invalid and clearance set.
        if (builder.useSpecialCoords)
        {
            builder.UpdateAllSpecialCoords(this, ref specialCubePool, gridObjIntPosition, gridInfo.Dimensions, 
                currentInvalidCoords);
        }
        else
        {
            specialCubePool.currentCoords.Clear();
        }

        // Uploads happen only after all four sets are final, because the later sets depend on the
        // earlier ones.
        clearanceCubePool.UpdateValues();
        inserterIconCubePool.UpdateValues();
        invalidCubePool.UpdateValues();
        specialCubePool.UpdateValues();
    }

    /// <summary>
    /// Rejects cells that are invalid, already marked, or occupied by a machine. It then accepts a
    /// cell that matches an inserter port of a neighbouring machine, shifted outward for long arms,
    /// or a port of the machine being placed. The first matching port's rotation is the one stored
    /// for that cell.
    /// </summary>
    private bool GetValidInserterPosition(Vector3Int currentIntPosition)
    {
        var gridInfo = Player.instance.builder.CurrentGridPlacementInfo;

        GridManager gm = GridManager.instance;
        if (currentInvalidCoords.Contains(currentIntPosition) 
            || inserterIconCubePool.currentCoords.Contains(currentIntPosition)
            || gm.TryGetMachine(currentIntPosition, out _))
        {
            return false;
        }

        // Handle inserter icons showing in a line around a machine
        if (gm.IsClearanceRequired(currentIntPosition) && inserterArmLength == 1
            || inserterArmLength > 1)
        {
            gm.GetNeighboringObjectsFor(ref _cachedNeighbors, currentIntPosition, inserterArmLength);
            foreach (var item in _cachedNeighbors)
            {
                PortConnection[] neighborPorts = item.MyGridInfo.inserterPorts;
                for (int j = 0; j < neighborPorts.Length; j++)
                {
                    PortConnection port = neighborPorts[j];
                    Vector3Int portPos = port.pos;
                    if (inserterArmLength > 1)
                    {
                        // Moves the port outward by armLength - 1 steps along the direction
                        // DirectionFromBounds returns; for armLength 3 and a direction of (1,0,0),
                        // the port's x grows by 2.
                        portPos +=
                            WELVEREL_Utils.DirectionFromBounds(port.pos, item.MyGridInfo.MinInt, item.MyGridInfo.MaxInt)
                            * (inserterArmLength - 1);
                    }
                    if (currentIntPosition == portPos)
                    {
                        // Keeps the first rotation recorded for a cell; later matches still return
                        // true.
                        if (!inserterIconCubePool.coordToRotation.ContainsKey(currentIntPosition))
                        {
                            inserterIconCubePool.coordToRotation.Add(currentIntPosition, port.rotation);
                        }
                        return true;
                    }
                }
            }
        }

        // Handle placement machine inserters
        if (gridInfo.inserterPorts.Length > 0)
        {
            var info = Player.instance.builder.CurrentBuilderInfo;
            // Port positions are refreshed from the current builder info before they are compared.
            gridInfo.UpdateInserterPortPositions(info);
            for (int j = 0; j < gridInfo.inserterPorts.Length; j++)
            {
                PortConnection port = gridInfo.inserterPorts[j];
                if (port.pos == currentIntPosition)
                {
                    if (!inserterIconCubePool.coordToRotation.ContainsKey(currentIntPosition))
                    {
                        inserterIconCubePool.coordToRotation.Add(currentIntPosition, port.rotation);
                    }
                    return true;
                }
            }
        }

        return false;
    }

    private void UpdateDimensionsBox(bool hasGridAlignment)
    {
        GridManager gm = GridManager.instance;

        dimensionsBox.SetActive(hasGridAlignment);
        snappingBox.SetActive(hasGridAlignment && Player.instance.builder.UsingSnapping);

        takeInserterBox.SetActive(hasGridAlignment && Player.instance.builder.CurrentBuilderInfo is InserterDefinition);
        giveInserterBox.SetActive(hasGridAlignment && Player.instance.builder.CurrentBuilderInfo is InserterDefinition);

        // Set inactive every frame before SetSnapFeedback receives its transform.
        extraSnapFeedbackBox.SetActive(false);

        if ( hasGridAlignment )
        {
            Player.instance.builder.CurrentBuilder.SetGridDimensions(dimensionsBox.transform);
            Player.instance.builder.CurrentBuilder.SetSnapFeedback(extraSnapFeedbackBox.transform);
            if ( Player.instance.builder.UsingSnapping )
            {
                snappingBox.transform.localScale = Player.instance.builder.SnapBoxDimensions;
                snappingBox.transform.position = Player.instance.builder.SnapBoxPosition;
                snappingBox.transform.rotation = Player.instance.builder.SnapBoxRotation;
            }

            if (Player.instance.builder.CurrentBuilderInfo is InserterDefinition inserter)
            {
                var gridInfo = Player.instance.builder.CurrentGridPlacementInfo;

                int armLength = inserter.armLength;
                // The give box sits armLength cells ahead and the take box the same distance
                // behind; for example, arm 2 gives (0,0,2) and (0,0,-2) before the yaw is applied.
                Vector3Int giveOffset = Vector3Int.forward * armLength;    // Forward
                Vector3Int takeOffset = Vector3Int.back * armLength;       // Backward
                
                WELVEREL_Utils.RotateXZ(gridInfo.yawRot, ref giveOffset);
                WELVEREL_Utils.RotateXZ(gridInfo.yawRot, ref takeOffset);
                
                giveInserterBox.transform.localScale = gridInfo.Dimensions;
                giveInserterBox.transform.position = gridInfo.BottomCenter + giveOffset;
                giveInserterBox.transform.rotation = Player.instance.builder.CurrentRotation;

                takeInserterBox.transform.localScale = gridInfo.Dimensions;
                takeInserterBox.transform.position = gridInfo.BottomCenter + takeOffset;
                takeInserterBox.transform.rotation = Player.instance.builder.CurrentRotation;

                // The machine lookup uses minPos plus the offset, while the box itself is placed
                // at BottomCenter plus the offset. A resource container shows the interact
                // colours, any other machine shows the error colours, and an empty cell shows the
                // empty colours.
                if (gm.TryGetMachine(gridInfo.minPos + giveOffset, out GenericMachineInstanceRef giveMachine))
                {
                    if (giveMachine.IsResourceContainer)
                    {
                        SetGiveInserterMats(interactGradient, interactMat);
                    }
                    else
                    {
                        SetGiveInserterMats(errorGradient, errorMat);
                    }
                }
                else
                {
                    SetGiveInserterMats(emptyGradient, emptyMat);
                }

                if (gm.TryGetMachine(gridInfo.minPos + takeOffset, out GenericMachineInstanceRef takeMachine))
                {
                    if (takeMachine.IsResourceContainer)
                    {
                        SetTakeInserterMats(interactGradient, interactMat);
                    }
                    else
                    {
                        SetTakeInserterMats(errorGradient, errorMat);
                    }
                }
                else
                {
                    SetTakeInserterMats(emptyGradient, emptyMat);
                }
            }
        }
    }

    /// <summary>
    /// Applies one gradient to every give line and one material to every give icon.
    /// </summary>
    private void SetGiveInserterMats(Gradient g, Material m)
    {
        foreach (LineRenderer lineRenderer in giveInserterLineRenderers)
        {
            lineRenderer.colorGradient = g;
        }

        foreach (Renderer renderer in giveInserter3DIcons)
        {
            renderer.material = m;
        }
    }
    
    /// <summary>
    /// Applies one gradient to every take line and one material to every take icon, matching the
    /// give side.
    /// </summary>
    private void SetTakeInserterMats(Gradient g, Material m)
    {
        foreach (LineRenderer lineRenderer in takeInserterLineRenderers)
        {
            lineRenderer.colorGradient = g;
        }

        foreach (Renderer renderer in takeInserter3DIcons)
        {
            renderer.material = m;
        }
    }

    private void UpdateEraserBox()
    {
        if(Player.instance == null || Player.instance.builder == null) { return; }

        // The box is placed at the bounds' minimum corner with a scale equal to its size and a
        // fixed identity rotation, and its transform is updated even while it is inactive.
        eraserBox.SetActive(Player.instance.builder.UsingEraserBox);
        eraserBox.transform.localScale = Player.instance.builder.EraserBoxBounds.size;
        eraserBox.transform.position = Player.instance.builder.EraserBoxBounds.min;
        eraserBox.transform.rotation = Quaternion.identity;
    }
    
    private void UpdateReplacerBox()
    {
        if(Player.instance == null || !ReplaceTool.IsSelected) 
        { 
            replacerBox.SetActive(false);
            return;
        };

        ReplaceTool rnR = ReplaceTool.SelectedInstance;
        if(rnR.IsHoldActive)
        {
            var b = rnR.BoxBounds;
            replacerBox.transform.localScale = b.size;
            // Placed the same way as the eraser box, from the minimum corner with an identity
            // rotation.
            replacerBox.transform.SetPositionAndRotation(b.min, Quaternion.identity);
            replacerBox.SetActive(true);
        }
        else
        {
            replacerBox.SetActive(false);
        }
    }

    /// <summary>
    /// One frame's set of marker cells, with an optional yaw per cell, uploaded as instance
    /// matrices to a GPUI group.
    /// </summary>
    public class CubeMarkerPool
    {
        public GPUI_Manager.DataForGPUI gpuiData;
        public Vector3 offset;
            
        public HashSet<Vector3Int> currentCoords = new HashSet<Vector3Int>();
        public Dictionary<Vector3Int, int> coordToRotation = new Dictionary<Vector3Int, int>();

        public void ClearForFrame()
        {
            currentCoords.Clear();
            coordToRotation.Clear();
        }

        public void SetupPool(GPUInstancerPrefab prefab)
        {
            // Shifts each marker to the cell's horizontal centre and just below its vertical
            // middle; the cell (2,0,-1) is drawn at (2.5, 0.47, -0.5).
            offset = new Vector3(0.5f, 0.47f, 0.5f);
            gpuiData = GPUI_Manager.instance.CreateGroupBuilderGrid(prefab.prefabPrototype);
        }

        /// <summary>
        /// Rebuilds the GPU instance list from scratch: the count is reset, one matrix is appended
        /// per cell, and the changes are written out. A missing or zero yaw uses a translation-only
        /// matrix.
        /// </summary>
        public void UpdateValues()
        {
            gpuiData.ResetCount();
            
            Vector3 currPos = Vector3.zero;
            Matrix4x4 tMat;
            foreach (var coord in currentCoords)
            {
                currPos.x = coord.x + offset.x;
                currPos.y = coord.y + offset.y;
                currPos.z = coord.z + offset.z;

                if (coordToRotation.TryGetValue(coord, out int yaw) && yaw != 0)
                {
                    Quaternion rotation = Quaternion.Euler(0f, yaw, 0f);
                    tMat = WELVEREL_Utils.GetTRSMatrixOptimized(in currPos, in rotation);
                }
                else
                {
                    tMat = WELVEREL_Utils.GetTranslationMatrix(in currPos);
                }

                gpuiData.AppendWorldMatrix(tMat);
            }
            gpuiData.WriteOutChanges();
        }
    }
}
