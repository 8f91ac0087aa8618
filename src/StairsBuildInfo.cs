/*
 * Holds a networked stairs build request: a start cell, the drag offset to the far corner and a
 * yaw, plus the machine type and per-cell ids from its base. Clone makes a separate copy of the
 * vectors and the id list for sending. GetQuantityToBuild walks the same grid of cells that
 * StairsBuilder.Build places and counts only the cells that pass the buildable check.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class StairsBuildInfo : MultiBuildInfo
{
	public Vector3Int startCorner;
	public Vector3Int dragDiff;
	public int rotation;

	public override BuilderInfo.BuilderType builderType
	{
		get { return BuilderInfo.BuilderType.StairsBuilder; }
	}

	public override NetworkBuildInfo Clone()
	{
		return new StairsBuildInfo()
		{
			machineType = machineType,
			startCorner = new Vector3Int( startCorner.x, startCorner.y, startCorner.z ),
			dragDiff = new Vector3Int( dragDiff.x, dragDiff.y, dragDiff.z ),
			rotation = rotation,
			machineIds = new List<uint>( machineIds )
		};
	}

	public override string ToString()
	{
		return base.ToString() + $"StairsBuildInfo: tick:{tick}, startCorner: {startCorner}, dragDiff: {dragDiff}, rotation: {rotation}";
	}

	public override int GetQuantityToBuild()
	{
		if( !(SaveState.GetResInfoFromId( machineType ) is StairsDefinition machineDef) )
		{
			Debug.LogError( $"Invalid floor definition given: {machineType}=>{SaveState.GetResInfoFromId( machineType )}" );
			return 0;
		}

		StairsBuilder.GetOffsetDirections( rotation, dragDiff, out Vector3Int offsetDir, out Vector3Int sideOffsetDir, out int numX, out int numZ );

		Vector3Int start = startCorner;
		int num = numX * numZ;

		int quantityToBuild = 0;

		GridManager gm = GridManager.instance;

		for( int i = 0; i < num; i++ )
		{
			// Cell i maps to column i % numX and row i / numX, the same order Build uses, so
			// counts and machineIds line up; e.g. with numX 3, i 4 is column 1, row 1, which is
			// one step up the run.
			Vector3Int gridPos = start + (i % numX) * sideOffsetDir + (i / numX) * offsetDir;

			GridInfo tempGridInfo = new GridInfo()
			{
				dims = machineDef.dimensions,
				myGridClearance = machineDef.gridClearance,
				yawRot = rotation,
				minPos = gridPos
			};
			tempGridInfo.SetTransformData();

			if( gm.CheckBuildableIncludingVoxelsAt( tempGridInfo ) )
			{
				quantityToBuild++;
			}
		}

		return quantityToBuild;
	}
}
