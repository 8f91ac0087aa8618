/*
 * Drives placement of a machine hologram and turns a confirmed placement into a machine. OnShow
 * prepares grid info for the chosen definition and variation. OnUpdate moves the hologram each
 * frame and re-validates the spot, and OnBuildPress accepts only when resources and placement both
 * pass. GenerateNetworkData sends a copy of the pending build info and then starts a fresh one. On
 * the receiving side, BuildFromNetworkData goes through Build, BuildGenericHelper and BuildHelper
 * to reach the definition's BuildTypedInstance.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using TMPro;
using Multiplayer.Actions.NetworkActions;
using static GridManager;

public class MachineInstanceDefaultBuilder : ProceduralBuilder
{
    /// <summary>
    /// Replaced with a new object after each GenerateNetworkData, so the sent action keeps its own
    /// values.
    /// </summary>
    public SimpleBuildInfo newBuildInfo = new SimpleBuildInfo();
    /// <summary>
    /// Guards OnUpdate and OnBuildPress until OnShow or PostBuild has prepared grid info.
    /// </summary>
    private bool hasInstance; 

    public override ref GridInfo curGridPlacement => ref myNewGridInfo;

    public override void OnShow()
    {
        base.OnShow();

        newBuildInfo.machineType = myHolo.type.uniqueId;
        hasInstance = true;
        myHolo.type.InitGridInfo(ref myNewGridInfo, currentVariationIndex);
    }

    public override void OnReset()
    {
        hasInstance = false;
        newBuildInfo.machineType = -1;
    }

    public override bool OnBuildPress()
    {
        if (hasInstance && myHolo != null)
        {
            // Unless infinite crafting is on, the player must hold currentNumUnits of this machine
            // type.
            bool canBuild = Player.instance.cheats.infiniteCrafting || Player.instance.inventory.HasResources((ResourceInfo)myHolo.type, currentNumUnits);

            // Missing resources also shake the recipe name, while an invalid placement only plays
            // the error sound. True is returned only when both checks pass.
            if (!canBuild)
            {
                Player.instance.audio.buildError.PlayRandomClip();
                UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
            }
            else if (myHolo.isValidBuild)
            {
                Player.instance.audio.buildClick.PlayRandomClip();
                return true;
            }
            else
            {
                Player.instance.audio.buildError.PlayRandomClip();
            }
        }
        return false;
    }

    public override void OnUpdate()
    {
        var position = currentAimTarget;
        var rotation = currentRotation;

        // The hologram follows the aim even before grid info exists. The grid position, build info
        // and validity are updated only once an instance is set up.
        myHolo.SetTransform(position, rotation, true);
     
        if (hasInstance)
        {
            myNewGridInfo.SetYawRotation(currentYawRotation);
            myNewGridInfo.SetBottomCenter(position);
            newBuildInfo.minGridPos = myNewGridInfo.MinInt;
            newBuildInfo.rotation = myNewGridInfo.yawRot;
            myHolo.isValidBuild = CheckBuildIsValid(ref myNewGridInfo);
        }

    }

    public override bool CheckBuildIsValid(ref GridInfo gridInfo)
    {
        var gridManager = GridManager.instance;
        // Placement needs both a clear footprint and a buildable surface underneath.
        var canBuildAtPos = gridManager.CheckBuildableAt(ref gridInfo, CheckOptions.ALL, false);

        var canBuildOnBelowSurface = gridManager.CheckBuildableSurfaceBelow(gridInfo);

        return canBuildAtPos && canBuildOnBelowSurface;
    }

    public override BuildMachineAction GenerateNetworkData()
    {
        // PreBuild clears the machine id so Build assigns one, and records the variation only for
        // definitions that have variations. The info is cloned before PostBuild swaps in a new
        // object.
        PreBuild();

        SimpleBuildAction resp = new SimpleBuildAction();
        resp.info = (SimpleBuildInfo)newBuildInfo.Clone();
        
        PostBuild();
        return resp;
    }

    private void PreBuild()
    {
        newBuildInfo.machineId = 0;
        newBuildInfo.variationIndex = curBuilderInfo.hasVariations ? currentVariationIndex : -1;
    }

    private void PostBuild()
    {
        // The fresh info carries only the machine type; position and rotation are filled by the
        // next OnUpdate.
        newBuildInfo = new SimpleBuildInfo()
        {
            machineType = myHolo.type.uniqueId,
        };
        myHolo.type.InitGridInfo(ref myNewGridInfo, currentVariationIndex);
        hasInstance = true;
    }

    /// <summary>
    /// Builds without taking resources. A recipeId other than -1 becomes the recipe for an
    /// Assembler or the filter for an Inserter, and other machine types ignore it. Build info of
    /// any other class is logged and rejected.
    /// </summary>
    public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
    {
        if (buildInfo is SimpleBuildInfo simpleBuildInfo)
        {
            if (!Build(simpleBuildInfo, false, out var newInst, forceBuild))
            {
                return false;
            }
            if (simpleBuildInfo.recipeId != -1)
            {
                if (newInst.typeIndex == MachineTypeEnum.Assembler)
                {
                    if (MachineManager.instance.GetRefFromId<AssemblerInstance>(newInst.instanceId, out var assemInstRef))
                    {
                        assemInstRef.Get().SetRecipe(GameDefines.instance.GetSchematicsRecipeDataById(simpleBuildInfo.recipeId));
                    }
                }
                if (newInst.typeIndex == MachineTypeEnum.Inserter)
                {
                    if (MachineManager.instance.GetRefFromId<InserterInstance>(newInst.instanceId, out var inserterRef))
                    {
                        inserterRef.Get().SetFilter(simpleBuildInfo.recipeId);
                    }
                }
            }
            return true;
        }
        Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
        return false;
    }

    public delegate void UpdateInstanceFunc<T>(ref T inst) where T : struct, IMachineInstance<T>;

    /// <summary>
    /// This overload forwards to the full BuildHelper with no visuals.
    /// </summary>
    public static MachineInstanceRef<T> BuildHelper<T, V>(MachineDefinition<T, V> machineDef, int rotation, Vector3Int gridMinInt, uint machineId,
        UpdateInstanceFunc<T> initFunc,
        bool forceBuild = false, bool ignoreVoxels = false, int variationIndex = -1
    ) where T : struct, IMachineInstance<T,V>
        where V : MachineDefinition<T,V>
    {
        return BuildHelper(machineDef, null, rotation, gridMinInt, machineId, initFunc, forceBuild, ignoreVoxels, variationIndex);
    }

    /// <summary>
    /// Returns INVALID_REFERENCE when placement fails. On success the instance is built and
    /// registered through BuildTypedInstance.
    /// </summary>
    public static MachineInstanceRef<T> BuildHelper<T,V>(MachineDefinition<T,V> machineDef, MachineVisuals<T,V> visuals, int rotation, Vector3Int gridMinInt, uint machineId, 
        UpdateInstanceFunc<T> initFunc,
        bool forceBuild = false, bool ignoreVoxels = false, int variationIndex = -1
        ) where T : struct, IMachineInstance<T,V>
        where V : MachineDefinition<T, V>
    {
        var newInst = machineDef.CreateBaseInstance();
        ref var gridInfo = ref newInst.GetGridInfoRef(ref newInst);
        gridInfo.dims = machineDef.dimensions;
        gridInfo.SetTransformData(gridMinInt, rotation);

        ref var commonInfo = ref newInst.GetCommonInfoRef(ref newInst);
        commonInfo.instanceId = machineId;
        // -1 means default, which is 0 when variations exist. An out-of-range index is logged and
        // reset to 0; for example, index 5 with 3 variations becomes 0.
        commonInfo.variationIndex = variationIndex == -1 && machineDef.hasVariations ? 0 : variationIndex;
        var numVariations = machineDef.numVariations;
        if (machineDef.hasVariations && commonInfo.variationIndex >= numVariations)
        {
            Debug.LogError($"Error trying to set variation to {variationIndex}/{numVariations} for {machineDef.name}: {commonInfo.CreateGenericRef()}", machineDef);
            commonInfo.variationIndex = 0;
        }
        gridInfo.SetVariationIndex(commonInfo.variationIndex);
        gridInfo.ApplyVoxelFootprint(machineDef, commonInfo.variationIndex);

        bool canBuildAtPos = true;
        // Voxel overlap is ignored when requested, for terrain-sinking definitions, or when the
        // overlap count is within the limit. For example, a limit of 4 with 3 overlapping voxels
        // lets the build through.
        bool needIgnoreFromVoxelCount = ignoreVoxels || machineDef.sinkInTerrain;
        if (!needIgnoreFromVoxelCount && machineDef.maxNumOverlappingVoxels > 0)
        {
            if (gridInfo.HasCustomVoxelFootprint)
            {
                var allCoords = new List<Vector3Int>();
                gridInfo.GetAllCoordsNonAlloc(ref allCoords);
                needIgnoreFromVoxelCount = (VoxelManager.instance.GetVoxelCountInSpace(allCoords) <= machineDef.maxNumOverlappingVoxels);
            }
            else
            {
                needIgnoreFromVoxelCount = (VoxelManager.instance.GetVoxelCountInSpace(gridInfo.MinInt, gridInfo.MaxInt) <= machineDef.maxNumOverlappingVoxels);
            }
        }
        if (!forceBuild)
        {
            var baseOptions = CheckOptions.WATER_PLACEABLE;
            if (needIgnoreFromVoxelCount)
            {
                // XOR flips the CheckVoxels bit in the water-placeable options, so the grid check
                // skips voxel tests when overlap is allowed.
                baseOptions ^= CheckOptions.CheckVoxels;
            }
            canBuildAtPos = GridManager.instance.CheckBuildableAt(ref gridInfo, baseOptions, false);
        }

        // Even with forceBuild, an existing machine at the minimum grid cell blocks the build
        // unless voxel overlap was allowed.
        if (!canBuildAtPos ||
            (!needIgnoreFromVoxelCount && GridManager.instance.TryGetMachine(gridMinInt, out var existingMachineRef))
        )
        {
            return MachineInstanceRef<T>.INVALID_REFERENCE;
        }

        // The init callback changes the instance before it is registered, so its changes are in
        // place when OnBuild runs.
        if (initFunc != null) initFunc(ref newInst);
        var newInstRef = machineDef.BuildTypedInstance(ref newInst);
        return newInstRef;
    }

    static bool Build(SimpleBuildInfo buildInfo, bool removeResources, out GenericMachineInstanceRef retRef, bool forceBuild, bool ignoreVoxels = false)
    {
        retRef = GenericMachineInstanceRef.INVALID_REFERENCE;
        // The id must resolve to a type that is both a machine definition and a BuilderInfo, and
        // that type needs a builder prefab. Otherwise the error is logged and retRef stays
        // invalid.
        if (SaveState.GetResInfoFromId(buildInfo.machineType) is not IMachineDefinition machineDef || machineDef is not BuilderInfo myBuilderInfo)
        {
            Debug.LogError($"Invalid machine definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
            return false;
        }

        if (myBuilderInfo.builderPrefab == null)
        {
            Debug.LogError($"Invalid visuals prefab for: {myBuilderInfo}=>{myBuilderInfo.builderPrefab}");
            return false;
        }

        retRef = myBuilderInfo.BuildGenericHelper(buildInfo.rotation, buildInfo.minGridPos, buildInfo.machineId, forceBuild, ignoreVoxels, buildInfo.variationIndex);

        if (!retRef.IsValid())
        {
            return false;
        }

        // A request with id 0 learns the id chosen at build time, so the caller's build info
        // records it.
        if (buildInfo.machineId == 0) buildInfo.machineId = retRef.instanceId;

        if (removeResources && !Player.instance.cheats.infiniteCrafting)
        {
            // Exactly one unit of the machine type is removed, and only when asked to and infinite
            // crafting is off.
            Player.instance.data.inventory.TryRemoveResources(buildInfo.machineType, 1);
        }

        return true;
    }

    /// <summary>
    /// Builds without removing resources or forcing placement, but ignoring voxels. Failure yields
    /// the invalid reference Build starts with.
    /// </summary>
    public static GenericMachineInstanceRef BuildImmediate(SimpleBuildInfo buildInfo)
    {
        Build(buildInfo, false, out var newRef, false, true);
        return newRef;
    }

    /// <summary>
    /// Sizes the box to the footprint, places it at the bottom centre and uses the player builder's
    /// current rotation.
    /// </summary>
    public override void SetGridDimensions(Transform dimensionsBox)
    {
        dimensionsBox.localScale = myNewGridInfo.dims;
        dimensionsBox.position = myNewGridInfo.BottomCenter;
        dimensionsBox.rotation = Player.instance.builder.CurrentRotation;
    }
}
