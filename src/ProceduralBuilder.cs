/*
 * Abstract base for placement tools driven by the player's builder. It holds the type being
 * placed, its grid placement and its hologram, and reads aim, rotation and perspective live from
 * the player's builder. Subclasses supply build-press handling, per-frame update, reset and the
 * validity check. This class handles variant cycling, creating and abandoning the hologram,
 * highlighted special coordinates, a map of auto-orientation directions, axle port alignment and
 * sinking into terrain. SetVariationIndex pushes each variant change into the grid footprint and
 * the toolbar.
 */
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public abstract class ProceduralBuilder : MonoBehaviour
{
    public bool recentlyBuilt;

    public MachineBasedLogisticsObject myVisuals;

    public BuilderInfo curBuilderInfo;
    public GridInfo myNewGridInfo;

    public StreamedHologramData myHolo;
    /// <summary>
    /// Created once by UpdateAllSpecialCoords; the two fields below carry the current call's
    /// arguments into it.
    /// </summary>
    protected System.Func<Vector3Int, bool> _CheckSingleCoordSpecialDelegate;
    private Vector3Int _specialCoordsDimensions;
    private HashSet<Vector3Int> _specialCoordsInvalidCoords;

    public int currentVariationIndex;
    /// <summary>
    /// Returns a reference to myNewGridInfo by default. The dimensions box, cursor and protection
    /// checks here all use this property, so a subclass that redirects it moves those checks as
    /// well.
    /// </summary>
    public virtual ref GridInfo curGridPlacement => ref myNewGridInfo;
    /// <summary>
    /// Each of these properties goes through Player.instance.builder on every access, so they need
    /// the player to exist.
    /// </summary>
    protected bool hasCastHit => Player.instance.builder.HasRaycastHit;
    protected bool smartSnapEnabled => SettingsMenu.smartSnapEnabled;
    protected RaycastHit currentAimHit => Player.instance.builder.CurrentRaycastHit;
    protected Vector3 currentAimDir => Player.instance.builder.CameraDirection;
    protected Vector3 currentAimOrigin => Player.instance.builder.CameraOrigin;

    public virtual int currentNumUnits => 1;
    public const bool showExtraSnapFeedback = false;

    protected Vector3 currentAimTarget => Player.instance.builder.CurrentAimTarget;

    protected Quaternion currentRotation => Player.instance.builder.CurrentRotation;
    protected int currentYawRotation => Player.instance.builder.CurrentYawRotation;
    protected PlayerBuilder.Perspective currentPerspective => Player.instance.builder.CurrentPerspective;

    public enum AutoOrientationDirection
    {
        None,
        Left,
        Right,
        Forward,
        Back,
    }

    /// <summary>
    /// Filled by the UpdateAutoOrientationCoords overloads and read by GetAutoOrientationDirection;
    /// coordinates whose direction is None are never stored.
    /// </summary>
    protected Dictionary<Vector3Int, AutoOrientationDirection> currentAutoOrientationCoords = new Dictionary<Vector3Int, AutoOrientationDirection>();

    public abstract bool OnBuildPress();
    public abstract void OnUpdate();

    public abstract void OnReset();

    public abstract bool CheckBuildIsValid(ref GridInfo gridInfo);

    public virtual bool allowSnapping => true;
    public virtual bool canRotate => true;
    public virtual bool showRotatePrompt => canRotate;
    /// <summary>
    /// Is false when no builder info is set.
    /// </summary>
    public virtual bool hasVariations => curBuilderInfo != null && curBuilderInfo.hasVariations;
    public virtual bool allowVariantUI => true;
    public virtual bool showSwapVariationsPrompts => hasVariations;  //Variations are now shown even when not in replacement mode, as to let you preplan replace build operations.
    public virtual bool needsSnapRaycasts => false;
    public virtual bool canHideBuilder => true;

    /// <summary>
    /// Copies the placement by value, scales the box to its dimensions, moves it to the bottom
    /// centre converted from grid space to world space through GridManager's transform, and clears
    /// any rotation.
    /// </summary>
    public virtual void SetGridDimensions(Transform dimensionsBox)
    {
        GridInfo curGridInfo = curGridPlacement;
        var gridManager = GridManager.instance;
        dimensionsBox.localScale = curGridInfo.Dimensions;
        dimensionsBox.position = gridManager.transform.TransformPoint(curGridInfo.BottomCenter);
        dimensionsBox.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Is false without a hologram; otherwise the infinite-crafting cheat passes, or the inventory
    /// must hold currentNumUnits of the hologram's type.
    /// </summary>
    public virtual bool HasSufficientResources()
    {
        if (myHolo == null)
        {
            return false;
        }
        
        return Player.instance.cheats.infiniteCrafting || Player.instance.inventory.HasResources(myHolo.type, currentNumUnits);
    }

    /// <summary>
    /// Uses the flag stored on the hologram and does not recompute the validity of the placement.
    /// </summary>
    public virtual bool HasValidPlacement()
    {
        if (myHolo == null)
        {
            return false;
        }
        return myHolo.isValidBuild;
    }

    public virtual bool CheckOverlapProtectionZone()
    {
        return GridManager.instance.CheckProtectionOverlap(curGridPlacement);
    }

    public virtual Vector3 GetGridCursorCenter()
    {
        return curGridPlacement.BottomCenter;
    }

    public virtual Vector3Int GetGridCursorDimensions()
    {
        return curGridPlacement.Dimensions;
    }

    public virtual void ShowCustomHudPrompts()
    {

    }

    public virtual bool OnBuildHold()
    {
        return false;
    }

    public virtual bool OnBuildRelease()
    {
        return false;
    }

    public virtual bool OnCancel()
    {
        return true;
    }

    public virtual void OnRotate()
    {

    }

    public virtual void OnSwapVariationPress()
    {

    }

    public virtual void OnToggleReplacementModePress()
    {

    }

    public virtual void OnShow()
    {
        recentlyBuilt = false;
    }

    //Simple function for changing the variant of the model and applying the change to all relevant places.
    public void ChangeVariant(int change)
    {
        int numVariations = curBuilderInfo.numVariations;

        int id = currentVariationIndex + change + numVariations;
        for (int i = id, l = id + numVariations; i < l; i++)
        {
            int index = i % curBuilderInfo.numVariations;
            if (curBuilderInfo.IsVariantAvailable(index) && TechTreeState.instance.IsVariantAvailable(curBuilderInfo, index))
            {
                SetVariationIndex(index);
                return;
            }
        }

        SetVariationIndex(TechTreeState.instance.GetFirstAvailableVariationIndex(curBuilderInfo));
    }

    /// <summary>
    /// Turns -1 into the tech tree's first available variation, and falls back to 0 if that is
    /// still -1. It then updates the grid info, refreshes the toolbar slot and, only when builder
    /// info is set, reapplies the voxel footprint for the chosen variation.
    /// </summary>
    public virtual void SetVariationIndex(int variationIndex)
    {
        currentVariationIndex = variationIndex;
        if(currentVariationIndex == -1 && curBuilderInfo != null)
        {
            currentVariationIndex = TechTreeState.instance.GetFirstAvailableVariationIndex(curBuilderInfo);
        }
        if (currentVariationIndex == -1)
        {
            if(hasVariations && curBuilderInfo != null)
            {
                Debug.LogWarning($"No unlocked variant found for: \"{curBuilderInfo.displayName}\"! If you're using Cheats this might be okay, otherwise it sounds like a bug.", curBuilderInfo);
            }
            
            currentVariationIndex = 0;  //Set default variant if no valid variant is ever found. 
        }
        myNewGridInfo.SetVariationIndex(currentVariationIndex);
        Player.instance.toolbar.RefreshSelectedSlot();

        if(curBuilderInfo != null)
        {
            myNewGridInfo.ApplyVoxelFootprint(curBuilderInfo, currentVariationIndex);
        }
    }
        
    /// <summary>
    /// Sets up the grid info for the new type with the current variation, generates a fresh unbuilt
    /// hologram and places it at the current aim target and rotation, which must therefore be up to
    /// date.
    /// </summary>
    public virtual void CreateNewInstance(BuilderInfo newType)
    {
        newType.InitGridInfo(ref myNewGridInfo, currentVariationIndex, true);
        myVisuals = null;
        myHolo = newType.GenerateUnbuiltHologramData();
        myHolo.ShowUnbuilt(false);
        myHolo.SetTransform(currentAimTarget, currentRotation, false);
    }

    /// <summary>
    /// Abandons both the passed hologram and myHolo and sets both references to null; the ref lets
    /// the caller's own field be cleared too.
    /// </summary>
    public virtual void CleanupInstance(ref StreamedHologramData oldHolo)
    {
        if (oldHolo != null)
        {
            oldHolo.AbandonHologramPreview(false);
            oldHolo = null;
        }

        if (myHolo != null)
        {
            myHolo.AbandonHologramPreview(false);
            myHolo = null;
        }
    }

    /// <summary>
    /// The base version only logs an error and returns null; network building works only in
    /// builders that override it.
    /// </summary>
    public virtual BuildMachineAction GenerateNetworkData()
    {
        Debug.LogError("Building network build info with " + name + " not implemented yet!");
        return null;
    }

    public virtual bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
    {
        Debug.LogError($"Building {buildInfo} with {name} not implemented yet!");
        return false;
    }

    /// <summary>
    /// Hiding abandons any existing hologram. Showing creates one only when the caller has none:
    /// the rotation is refreshed first because CreateNewInstance reads it, and the new hologram is
    /// written back to the caller before OnShow runs. Showing with a hologram already present only
    /// updates curBuilderInfo.
    /// </summary>
    public virtual void UpdatePlaceableInstanceVisibility(bool shouldShow, BuilderInfo info, ref StreamedHologramData curHolo)
    {
        curBuilderInfo = info;
        if (!shouldShow)
        {
            if (curHolo != null)
            {
                CleanupInstance(ref curHolo);
            }
        }

        if (shouldShow && curHolo == null)
        {
            Player.instance.builder.RefreshRotationQuaternion();
            CreateNewInstance(info);
            curHolo = myHolo;
            OnShow();
        }
    }

    /// <summary>
    /// The base check is a plain voxel query at coord, and objDimensions is ignored.
    /// </summary>
    public virtual bool CheckSingleCoordInvalid(VoxelManager voxelManager, Vector3Int coord, Vector3 objDimensions)
    {
        return voxelManager.CheckVoxel(coord.x, coord.y, coord.z, false);
    }

    public virtual bool useSpecialCoords => false;

    /// <summary>
    /// Order of steps: refresh the fields, create the delegate if needed, let the UI fill the pool
    /// through it, filter the pool, and then, if enabled, rebuild the orientation map from the
    /// pool's coordinates.
    /// </summary>
    public virtual void UpdateAllSpecialCoords(BuilderUI builderUi, ref BuilderUI.CubeMarkerPool specialCubePool, Vector3Int gridObjIntPosition, Vector3Int objDimensions, HashSet<Vector3Int> invalidCoords)
    {
        // The delegate is built once and reads the current call's objDimensions and
        // invalidCoords from fields refreshed on every call.
        _specialCoordsDimensions = objDimensions;
        _specialCoordsInvalidCoords = invalidCoords;
        if(_CheckSingleCoordSpecialDelegate == null)
        {
            _CheckSingleCoordSpecialDelegate = (Vector3Int currentIntPosition) => CheckSingleCoordSpecial(currentIntPosition, _specialCoordsDimensions, _specialCoordsInvalidCoords);
        }
        builderUi.UpdateCubes(specialCubePool, gridObjIntPosition, _CheckSingleCoordSpecialDelegate);
        FilterSpecialCoords(specialCubePool.currentCoords, in objDimensions);
        
        if(useAutoOrientationCoords)
        {
            UpdateAutoOrientationCoords(specialCubePool.currentCoords);
            // The HashSet overload does not filter by itself, so the filter is applied here; the
            // parameterless overload applies it internally.
            FilterAutoOrientationCoords(ref currentAutoOrientationCoords);
        }
    }

    public virtual bool CheckSingleCoordSpecial(Vector3Int coord, Vector3 objDimensions, HashSet<Vector3Int> invalidCoords)
    {
        return false;
    }

    public virtual void FilterSpecialCoords(HashSet<Vector3Int> specialCoords, in Vector3Int objDimensions)
    {

    }

    public virtual bool useAutoOrientationCoords => false;

    /// <summary>
    /// Scans a box of ±max height by ±max radius voxels around the footprint's bottom centre; the
    /// dictionary is cleared first, so the map is rebuilt from scratch.
    /// </summary>
    public virtual void UpdateAutoOrientationCoords()
    {
        currentAutoOrientationCoords.Clear();
        BuilderUI builderUi = Player.instance.builder.BuilderUI;
        // Despite their names, these hold the maximum height and radius. The scan covers
        // (2r+1)²(2h+1) cells: with radius 2 and height 1, that is 5 × 5 × 3 = 75.
        int minHeight = builderUi.GetMaxGridHeight();
        int minRadius = builderUi.GetMaxGridRadius();
        
        // The scan is centred on the voxel nearest the footprint's bottom centre.
        Vector3Int gridObjIntPosition = WELVEREL_Utils.GetNearestVoxel(myNewGridInfo.BottomCenter);

        Vector3Int currentIntPosition = Vector3Int.zero;
        for (int y = -minHeight; y <= minHeight; ++y)
        {
            currentIntPosition.y = gridObjIntPosition.y + y;

            for (int x = -minRadius; x <= minRadius; ++x)
            {
                currentIntPosition.x = gridObjIntPosition.x + x;

                for (int z = -minRadius; z <= minRadius; ++z)
                {
                    currentIntPosition.z = gridObjIntPosition.z + z;

                    AutoOrientationDirection bestDirection = FindBestDirectionAt(currentIntPosition);

                    if(bestDirection != AutoOrientationDirection.None)
                    {
                        // Each cell is visited once after the Clear, so Add never meets a
                        // duplicate key.
                        currentAutoOrientationCoords.Add(currentIntPosition, bestDirection);
                    }
                }
            }
        }

        FilterAutoOrientationCoords(ref currentAutoOrientationCoords);
    }

    /// <summary>
    /// Only the given coordinates are checked, after clearing the map. A HashSet holds no
    /// duplicates, so Add cannot throw here.
    /// </summary>
    public virtual void UpdateAutoOrientationCoords(HashSet<Vector3Int> coordsToUpdate)
    {
        currentAutoOrientationCoords.Clear();
        
        foreach (Vector3Int currentIntPosition in coordsToUpdate)
        {
            AutoOrientationDirection bestDirection = FindBestDirectionAt(currentIntPosition);

            if (bestDirection != AutoOrientationDirection.None)
            {
                currentAutoOrientationCoords.Add(currentIntPosition, bestDirection);
            }
        }
    }

    /// <summary>
    /// The base version returns None, which leaves the map empty.
    /// </summary>
    protected virtual AutoOrientationDirection FindBestDirectionAt(Vector3Int coord)
    {
        return AutoOrientationDirection.None;
    }

    public virtual void FilterAutoOrientationCoords(ref Dictionary<Vector3Int, AutoOrientationDirection> autoOrientationDirections)
    {

    }

    /// <summary>
    /// Returns None for any coordinate without an entry.
    /// </summary>
    public AutoOrientationDirection GetAutoOrientationDirection(Vector3Int coord)
    {
        return currentAutoOrientationCoords.ContainsKey(coord) ? currentAutoOrientationCoords[coord] : AutoOrientationDirection.None;
    }

    /// <summary>
    /// Scans the inclusive box with x outermost, then y, then z, and returns the first stored entry
    /// it meets, so among several entries the one with the lowest x, then y, then z, wins.
    /// </summary>
    public AutoOrientationDirection GetAutoOrientationDirection(Vector3Int minCoord, Vector3Int maxCoord)
    {
        for(int x = minCoord.x; x <= maxCoord.x; x++)
        {
            for(int y = minCoord.y; y <= maxCoord.y; y++)
            {
                for(int z = minCoord.z; z <= maxCoord.z; z++)
                {
                    Vector3Int coord = new Vector3Int(x, y, z);
                    if (currentAutoOrientationCoords.ContainsKey(coord))
                    {
                        return currentAutoOrientationCoords[coord];
                    }
                }
            }
        }

        return AutoOrientationDirection.None;
    }

    public virtual void SetSnapFeedback(Transform snapBox)
    {
    }

    /// <summary>
    /// For each axle port, this steps outward 0 to 3 voxels from the footprint. At each step it
    /// looks for a machine that has axle ports and passes the optional predicate, and checks
    /// whether one of that machine's ports lies one step back toward this machine. The break leaves
    /// only the inner foreach, so a later port or extension overwrites the outputs: the last match
    /// in loop order is the one reported. Without any match the outputs stay -1, -1 and NONE.
    /// </summary>
    protected virtual bool IsAlignedWithAxlePort(out int portIndex, out int extensionLength, out MachineTypeEnum machineType, System. Func<GenericMachineInstanceRef, int, bool> validMachineToCheck = null)
    {
        extensionLength = portIndex = -1;
        machineType = MachineTypeEnum.NONE;
        ref GridInfo curGridInfo = ref myNewGridInfo;
        GridManager gridManager = GridManager.instance;
        curGridInfo.UpdateAxlePortPositions(in curBuilderInfo);
        const int maxExtensionPerAxle = 3;
        bool foundAligned = false;
        for(int i = 0; i < curGridInfo.axlePorts.Length; i++)
        {
            Vector3Int dir = WELVEREL_Utils.DirectionFromBounds(curGridInfo.axlePorts[i].pos, curGridInfo.MinInt, curGridInfo.MaxInt);
            for(int ext = 0; ext <= maxExtensionPerAxle; ext++)
            {
                // For example, with ext = 2 the other machine must occupy port + 2·dir and have a
                // port at port + dir; with ext = 0 it occupies the port cell and has a port at
                // port - dir.
                Vector3Int pos = curGridInfo.axlePorts[i].pos + dir * ext;
                if(gridManager.TryGetMachine(in pos, out GenericMachineInstanceRef machine) && machine.MyGridInfo.axlePorts.Length > 0)
                {
                    if(validMachineToCheck == null || validMachineToCheck(machine, ext))
                    {
                        foreach(AxlePortConnection curAxlePort in machine.MyGridInfo.axlePorts)
                        {
                            if (pos - dir == curAxlePort.pos)
                            {
                                portIndex = i;
                                extensionLength = ext;
                                foundAligned = true;
                                machineType = machine.typeIndex;
                                break;
                            }
                        }
                    }
                }
            }
        }

        return foundAligned;
    }

    /// <summary>
    /// Returns false unless the type sinks into terrain, the aim normal is within about 18° of
    /// straight up (dot product of at least 0.95), the snap target has no face-snap profile, and no
    /// machine occupies the lowered footprint.
    /// </summary>
    public bool CanSinkIntoTerrain(Vector3Int minInt)
    {
        if(curBuilderInfo.sinkInTerrain)
        {
            if(WELVEREL_Utils.Dot(Player.instance.builder.CurrentAimNormal, Vector3.up) < 0.95f)
            {
                return false;
            }

            GenericMachineInstanceRef snapMachine = Player.instance.builder.TargetSnapAgainstMachineRef;
            if (snapMachine.IsValid() && snapMachine.MyBuilderInfo.GetFaceSnapDataProfile(snapMachine.GetCommonInfo().variationIndex) != null)
            {
                return false;
            }

            GridManager gridManager = GridManager.instance;

            //Move from actual machine pos to bottom of footprint
            Vector3Int machineStart = minInt;
            // Lowers the footprint by its own height: with minInt.y = 10 and dims.y = 3, the check
            // covers y = 7, 8 and 9.
            machineStart.y -= myNewGridInfo.dims.y;
            Vector3Int machineEnd = machineStart + myNewGridInfo.dims;

            Vector3Int coord = Vector3Int.zero;

            for (int x = machineStart.x; x < machineEnd.x; ++x)
            {
                for (int z = machineStart.z; z < machineEnd.z; ++z)
                {
                    for (int y = machineStart.y; y < machineEnd.y; ++y)
                    {
                        coord.x = x;
                        coord.y = y;
                        coord.z = z;
                        if(gridManager.CheckForMachineAt(in coord))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        return false;
    }
}
