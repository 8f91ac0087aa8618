/*
 * Drives placement of a drill hologram: each frame OnUpdate snaps the footprint to the aim point,
 * may turn it toward nearby ore, and marks it valid or invalid, and OnBuildPress accepts a press
 * only for a valid, affordable spot. The candidate hooks (CheckSingleCoordSpecial,
 * FilterSpecialCoords, FindBestDirectionAt, FilterAutoOrientationCoords) find empty cells on solid
 * ground within three cells of ore and thin them out. newBuildInfo collects type, position and
 * rotation; GenerateNetworkData clones it into a build action and starts a fresh one, and
 * BuildFromNetworkData turns received info into a placed machine through the static Build.
 */
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;
using static GridManager;

/// <summary>
/// This handles calculating if a build is valid or not and provides the necessary data to build the object
/// Drill
/// </summary>
public class DrillBuilder : ProceduralBuilder
{
    /// <summary>
    /// A machineType of -1 marks the builder as idle, so OnUpdate and OnBuildPress do nothing.
    /// </summary>
    public SimpleBuildInfo    newBuildInfo = new SimpleBuildInfo();
    /// <summary>
    /// Scratch set shared by both filter methods, which each clear it first; removals are deferred
    /// because a collection cannot be changed while it is being enumerated.
    /// </summary>
    private HashSet<Vector3Int> _cachedCoordToRemove = new HashSet<Vector3Int>();

    /// <summary>
    /// At an equal distance the earlier entry wins: Forward, then Back, Right, Left.
    /// </summary>
    AutoOrientationDirection[] _orderedDirectionsToTest = new AutoOrientationDirection[]
    {
        AutoOrientationDirection.Forward,
        AutoOrientationDirection.Back,
        AutoOrientationDirection.Right,
        AutoOrientationDirection.Left
    };

    /// <summary>
    /// A manual rotation clears this so OnUpdate stops overriding the player's yaw; OnReset
    /// restores it, and so does OnUpdate once no ore direction is found while snapping is off.
    /// </summary>
    private bool     isAutoOrientationAllowed = true;

    public override void OnShow()
    {
        base.OnShow();
        newBuildInfo.machineType = curBuilderInfo.uniqueId;
    }

    public override void OnReset()
    {
        newBuildInfo.machineType = -1;
        isAutoOrientationAllowed = true;
    }

    public override bool OnBuildPress()
    {
        // The resource check runs first, so an unaffordable drill shakes the recipe name even on a
        // valid spot; only a valid, affordable placement returns true.
        if (myHolo != null && newBuildInfo.machineType != -1)
        {
            if (!Player.instance.cheats.infiniteCrafting &&
                !Player.instance.inventory.HasResources((ResourceInfo)curBuilderInfo, currentNumUnits))
            {
                Player.instance.audio.buildError.PlayRandomClip(true);
                UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
            }
            else if (myHolo.isValidBuild)
            {
                Player.instance.audio.buildClick.PlayRandomClip(true);
                return true;
            }
            else
            {
                Player.instance.audio.buildError.PlayRandomClip(true);
            }
        }

        return false;
    }

    public override void OnRotate()
    {
        base.OnRotate();
        if (isAutoOrientationAllowed)
        {
            isAutoOrientationAllowed = false;
        }
    }

    #region SpecialBuilder - Drill

    public override bool useSpecialCoords => true;
    
    /// <summary>
    /// A coordinate qualifies when it is not already known to be invalid, holds no voxel, has a
    /// voxel directly below it, and has ore within three cells horizontally at its level or one
    /// above. Example: an air cell at (5,10,5) over ground at (5,9,5) with ore at (7,10,5) passes,
    /// with Right found at distance 2.
    /// </summary>
    public override bool CheckSingleCoordSpecial(Vector3Int coord, Vector3 objDimensions,
            HashSet<Vector3Int> invalidCoords)
    {
        //don't process confirmed invalid coords
        if (invalidCoords.Contains(coord))
            return false;

        if (VoxelManager.instance.GetVoxelType(in coord) != null || VoxelManager.instance.GetVoxelType(coord.x, coord.y - 1, coord.z) == null)
            return false;

        return FindBestDirectionAt(coord) != AutoOrientationDirection.None;
    }

    /// <summary>
    /// For footprints wider than one cell in x or z, a coordinate is kept only if it completes a
    /// filled 2x2 square in x and z: two side neighbours on different axes plus the diagonal cell
    /// between them, tried as +x+z, +x-z, -x+z, then -x-z. An isolated cell or a straight row is
    /// removed, while every cell of a 2x2 block stays.
    /// </summary>
    public override void FilterSpecialCoords(HashSet<Vector3Int> specialCoords, in Vector3Int objDimensions)
    {
        if (objDimensions.x == 1 && objDimensions.z == 1)
            return;

        Vector3Int check;
        bool       pxCheck, pzCheck, nxCheck, nzCheck;

        _cachedCoordToRemove.Clear();

        foreach (Vector3Int coord in specialCoords)
        {
            check   = coord;
            check.x = coord.x + 1;

            pxCheck = specialCoords.Contains(check);

            check.x = coord.x;
            check.z = coord.z + 1;

            pzCheck = specialCoords.Contains(check);

            if (pxCheck && pzCheck)
            {
                check.x = coord.x + 1;
                if (specialCoords.Contains(check))
                    continue;
                check.x = coord.x;
            }

            check.z = coord.z - 1;

            nzCheck = specialCoords.Contains(check);

            if (pxCheck && nzCheck)
            {
                check.x = coord.x + 1;
                if (specialCoords.Contains(check))
                    continue;
            }

            check.z = coord.z;

            check.x = coord.x - 1;

            nxCheck = specialCoords.Contains(check);

            if (nxCheck && pzCheck)
            {
                check.z = coord.z + 1;
                if (specialCoords.Contains(check))
                    continue;
            }

            if (nxCheck && nzCheck)
            {
                check.z = coord.z - 1;
                if (specialCoords.Contains(check))
                    continue;
            }

            _cachedCoordToRemove.Add(coord);
        }

        foreach (Vector3Int coord in _cachedCoordToRemove)
        {
            specialCoords.Remove(coord);
        }
    }
    #endregion

    #region ProceduralBuilder
    
    public override bool useAutoOrientationCoords => true;

    /// <summary>
    /// Searches outward in rings: distance 1 in all four directions, then 2, then 3, each at the
    /// coordinate's layer and the one above. It returns the first direction that hits an ore voxel,
    /// so a nearer ore always beats direction order. Example: ore 1 cell to the right and 2 cells
    /// forward gives Right. With no ore within three cells it returns None.
    /// </summary>
    protected override AutoOrientationDirection FindBestDirectionAt(Vector3Int coord)
    {
        //test boundaries 1 - 3
        for (var distanceToCheck = 1; distanceToCheck < 4; ++distanceToCheck)
        {
            //test each direction at current boundary
            for (var i = 0; i < _orderedDirectionsToTest.Length; ++i)
            {
                var    checkDir = _orderedDirectionsToTest[i];
                int    newX     = coord.x;
                int    newZ     = coord.z;

                switch (checkDir)
                {
                    case AutoOrientationDirection.Forward:
                        newZ += distanceToCheck;
                        break;
                    case AutoOrientationDirection.Back:
                        newZ -= distanceToCheck;
                        break;
                    case AutoOrientationDirection.Right:
                        newX += distanceToCheck;
                        break;
                    case AutoOrientationDirection.Left:
                        newX -= distanceToCheck;
                        break;
                }

                //test on current layer and above
                for (int distYFromCurrentLayer = 0; distYFromCurrentLayer < 2; distYFromCurrentLayer++)
                {
                    VoxelMaterial vm = VoxelManager.instance.GetVoxelType(newX, coord.y + distYFromCurrentLayer, newZ);

                    //test if ore voxel
                    if (vm != null && vm.isOre)
                    {
                        return checkDir;
                    }
                }
            }
        }

        return AutoOrientationDirection.None;
    }
    
    /// <summary>
    /// Drops every coordinate whose neighbour one step in its own facing direction is also a key,
    /// so along a line of cells facing the same way only the last one remains. Example: (0,0,0) and
    /// (1,0,0) both facing Right: (0,0,0) goes because (1,0,0) exists, and (1,0,0) stays if (2,0,0)
    /// is absent. The neighbour's direction is not compared.
    /// </summary>
    public override void FilterAutoOrientationCoords(ref Dictionary<Vector3Int, AutoOrientationDirection> autoOrientationDirections)
    {
        //remove redundant coords
        _cachedCoordToRemove.Clear();

        foreach (KeyValuePair<Vector3Int, AutoOrientationDirection> kvp in autoOrientationDirections)
        {
            //calculate key in direction of dir
            //e.g. when drilling left, the direction away is to the right of the ore, where the -x coords all orient right
            Vector3Int check = kvp.Key;
            AutoOrientationDirection dir = kvp.Value;
            switch (dir)
            {
                case AutoOrientationDirection.Forward:
                    check.z++;
                    break;
                    
                case AutoOrientationDirection.Back:
                    check.z--;
                    break;
                    
                case AutoOrientationDirection.Right:
                    check.x++;
                    break;
                    
                case AutoOrientationDirection.Left:
                    check.x--;
                    break;
            }

            if (autoOrientationDirections.ContainsKey(check))
            {
                _cachedCoordToRemove.Add(kvp.Key);
            }
        }

        foreach (Vector3Int coord in _cachedCoordToRemove)
        {
            autoOrientationDirections.Remove(coord);
        }
    }
    #endregion
        

    #region ConstructableBuilder

    /// <summary>
    /// PreBuild zeroes machineId before cloning, so the action carries 0, which Build replaces with
    /// the instance id it gets back. The clone is taken before PostBuild swaps in a fresh info
    /// object, so the action keeps this placement's position and rotation.
    /// </summary>
    public override BuildMachineAction GenerateNetworkData()
    {
        PreBuild();

        SimpleBuildAction bldAct = new SimpleBuildAction();
        bldAct.info = (SimpleBuildInfo)newBuildInfo.Clone();

        PostBuild();
        return bldAct;
    }

    private void PreBuild()
    {
        newBuildInfo.machineId = 0;
    }

    private void PostBuild()
    {
        // The new object keeps its default position and rotation until the next OnUpdate writes
        // them.
        newBuildInfo = new SimpleBuildInfo();
        // Only a DrillDefinition keeps the builder active; any other type sets -1, which idles
        // OnUpdate and OnBuildPress.
        if (curBuilderInfo is DrillDefinition)
        {
            newBuildInfo.machineType = curBuilderInfo.uniqueId;
        }
        else
        {
            Debug.LogError($"Invalid machine type used: {curBuilderInfo}");
            newBuildInfo.machineType = -1;
        }
    }
    
    public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
    {
        if (buildInfo is SimpleBuildInfo simpleInfo)
        {
            return Build(simpleInfo, false, forceBuild);
        }
        else
        {
            Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
            return false;
        }
    }

    /// <summary>
    /// Resolves the drill definition from machineType, requires its prefab to be DrillVisuals, and
    /// places the machine through BuildHelper, returning false if any step fails. On success, when
    /// removeResources is set and infinite crafting is off, one unit of the drill item is taken
    /// from the inventory.
    /// </summary>
    private static bool Build(SimpleBuildInfo buildInfo, bool removeResources, bool forceBuild, DrillVisuals logObj = null)
    {
        if (!(SaveState.GetResInfoFromId(buildInfo.machineType) is DrillDefinition def))
        {
            Debug.LogError($"Invalid machine definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
            return false;
        }

        if (!(def.builderPrefab is DrillVisuals))
        {
            Debug.LogError($"Invalid visuals prefab for: {def}=>{def.builderPrefab}");
            return false;
        }

        MachineInstanceRef<DrillInstance> instRef = MachineInstanceDefaultBuilder.BuildHelper(def, logObj, buildInfo.rotation, buildInfo.minGridPos,
            buildInfo.machineId, null, forceBuild);

        if (!instRef.IsValid())
            return false;

        if (buildInfo.machineId == 0)
            buildInfo.machineId = instRef.instanceId; //re-cache computed id so each time this is serialized into net data it doesn't need recomputing
        
        if (removeResources && !Player.instance.cheats.infiniteCrafting)
        {
            Player.instance.data.inventory.TryRemoveResources(buildInfo.machineType, count: 1);
        }

        return true;
    }

    public override void SetGridDimensions(Transform dimensionsBox)
    {
        //Set Green Cube
        if (myHolo != null)
        {
            dimensionsBox.localScale = myNewGridInfo.dims;
            dimensionsBox.position   = myNewGridInfo.BottomCenter;
            dimensionsBox.rotation   = currentRotation;
        }
    }

    public override void OnUpdate()
    {
        if (myHolo == null || newBuildInfo.machineType == -1) return;

        Vector3 targetPos = currentAimTarget;
        WELVEREL_Utils.SetBottomCenter(ref myNewGridInfo, in targetPos);

        int yawRot = currentYawRotation;

        if (smartSnapEnabled) //player wants snapping - test snapping orientation 
        {
            AutoOrientationDirection bestDir = GetAutoOrientationDirection(myNewGridInfo.MinInt, myNewGridInfo.MaxInt);
            bool bestFound = bestDir != AutoOrientationDirection.None;

            //if best orientation was found and is required, use it
            if (isAutoOrientationAllowed && bestFound)
            {
                yawRot = WELVEREL_Utils.OrientationEnumToRotation(bestDir);
            }
            else if (!bestFound && !isAutoOrientationAllowed && !Player.instance.builder.UsingSnapping) // as soon as best orientation is un-found, automatic orientation is enabled again
            {
                isAutoOrientationAllowed = true;
            }
        }

        // The yaw is applied before minPos and yawRot are copied, so newBuildInfo matches the
        // rotated footprint.
        WELVEREL_Utils.SetYawRotation(ref myNewGridInfo, in yawRot);

        // Create SimpleBuildInfo for the structure to be built
        newBuildInfo.minGridPos = myNewGridInfo.minPos;
        newBuildInfo.rotation = myNewGridInfo.yawRot;

        // Give our Hologram data to the holo (Still considered OnUpdate)
        myHolo.SetTransform(in targetPos, GridInfo.GetRotation(yawRot), true);
        myHolo.isValidBuild = CheckBuildIsValid(ref myNewGridInfo);
    }

    public override bool CheckBuildIsValid(ref GridInfo gridInfo)
    {
        GridManager gridMgr = GridManager.instance;

        // Both checks always run; a spot needs free grid space and a buildable surface beneath it.
        bool standardCheckResult = gridMgr.CheckBuildableAt(ref gridInfo, CheckOptions.ALL);

        bool surfaceCheckResult = gridMgr.CheckBuildableSurfaceBelow(gridInfo);
        
        return standardCheckResult && surfaceCheckResult;
    }

    #endregion
}
