/*
 * Previews and validates placement of a single structure. Each update places the grid box
 * bottom-centred at the aim point, lowering it by its own height when the terrain there allows
 * sinking. It then copies the minimum cell and yaw into newBuildInfo and moves the hologram.
 * Validity combines the grid manager's structure checks with a limit on overlapping voxels.
 */
using System.Collections.Generic;
using UnityEngine;
using static GridManager;

public class StructureBuilder : MachineInstanceDefaultBuilder
{
	public override bool needsSnapRaycasts
	{
		get { return true; }
	}

	public override void OnUpdate()
	{
		if( myHolo == null || newBuildInfo.machineType == -1 )
			return;

		Vector3 placementPosition = currentAimTarget;

		// A scratch box at the unmodified aim point decides sinking, so the real grid info is
		// positioned only once.
		GridInfo gridInfo = new GridInfo();
		gridInfo.dims = curBuilderInfo.dimensions;
		WELVEREL_Utils.SetBottomCenter( ref gridInfo, placementPosition );
		if( CanSinkIntoTerrain( gridInfo.minPos ) )
		{
			placementPosition.y -= myNewGridInfo.dims.y;
		}

		WELVEREL_Utils.SetYawRotation( ref myNewGridInfo, currentYawRotation );
		WELVEREL_Utils.SetBottomCenter( ref myNewGridInfo, placementPosition );
		myNewGridInfo.SetVariationIndex( currentVariationIndex );

		//Set the structure's grid position
		newBuildInfo.minGridPos = myNewGridInfo.MinInt;

		//set the structure's rotation
		newBuildInfo.rotation = myNewGridInfo.yawRot;

		myHolo.SetTransform( placementPosition, currentRotation, true );
		myHolo.SetHologramVariation( currentVariationIndex );

		//and check whether the machine can be placed in the game world
		myHolo.isValidBuild = CheckBuildIsValid( ref myNewGridInfo );
	}

	public override bool CheckBuildIsValid( ref GridInfo gridInfo )
	{
		var gm = GridManager.instance;
		var vm = VoxelManager.instance;

		gridInfo.SetVariationIndex( currentVariationIndex );
		int toVox;
		// A custom footprint counts voxels only in its listed cells; otherwise the whole
		// min-to-max box is counted.
		if( gridInfo.HasCustomVoxelFootprint )
		{
			gridInfo.ApplyVoxelFootprint( curBuilderInfo, currentVariationIndex );
			List<Vector3Int> coords = new List<Vector3Int>();
			WELVEREL_Utils.GetAllCoordsNonAlloc( in gridInfo, ref coords );
			toVox = vm.GetVoxelCountInSpace( coords );
		}
		else
		{
			toVox = vm.GetVoxelCountInSpace( gridInfo.MinInt, gridInfo.MaxInt );
		}

		// Structures that sink into terrain skip the voxel limit; others may overlap at most
		// maxNumOverlappingVoxels, e.g. 3 voxels against a limit of 2 fails.
		bool voxOk = curBuilderInfo.sinkInTerrain || toVox <= curBuilderInfo.maxNumOverlappingVoxels;

		return gm.CheckBuildableAt( ref gridInfo, CheckOptions.STRUCTURE_DEFAULT ) && voxOk;
	}

	/// <summary>
	/// Passes when the box overlaps no more than the given voxel count and the structure grid check
	/// with its extra flag returns false; it counts the whole box, even for custom footprints.
	/// </summary>
	public bool CheckBuildHasLEqualVoxelOverlapAndNoAABBGridOverlap( ref GridInfo gridInfo, int thresholdVoxelCount )
	{
		var gm = GridManager.instance;
		bool voxOk = VoxelManager.instance.GetVoxelCountInSpace( gridInfo.MinInt, gridInfo.MaxInt ) <= thresholdVoxelCount;

		return gm.CheckBuildableAt( ref gridInfo, CheckOptions.STRUCTURE_DEFAULT, true ) == false && voxOk;
	}

	public override void UpdatePlaceableInstanceVisibility( bool shouldShow, BuilderInfo info, ref StreamedHologramData curHolo )
	{
		base.UpdatePlaceableInstanceVisibility( shouldShow, info, ref curHolo );
	}
}
