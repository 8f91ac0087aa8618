/*
 * Holds the per-stairs data: grid placement, power, common machine info, a definition reference
 * and a snap point bitmask. The accessor methods expose these fields by reference to generic
 * machine code. snapPtState caches which of the definition's snap points currently test as set,
 * and it is refreshed on connection changes and by the definition on build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public struct StairsInstance : IMachineInstance<StairsInstance, StairsDefinition>
{
	public GridInfo gridInfo;
	public PowerInfo powerInfo;

	public CommonMachineInfo commonInfo;
	public StairsDefinition _myDef;

	/// <summary>
	/// Bit i reflects snap point i of _myDef.snapData, as returned by TestSnapPoints.
	/// </summary>
	public byte snapPtState;

	public StairsDefinition myDef
	{
		get { return _myDef; }
		set { _myDef = value; }
	}

	public FunctionContainerForMachineInstance<StairsInstance> funcStruct
	{
		get { return _myDef.funcContainer; }
	}

	public ref CommonMachineInfo GetCommonInfoRef( ref StairsInstance inst )
	{
		return ref inst.commonInfo;
	}

	public ref GridInfo GetGridInfoRef( ref StairsInstance inst )
	{
		return ref inst.gridInfo;
	}

	public ref PowerInfo GetPowerInfoRef( ref StairsInstance inst )
	{
		return ref inst.powerInfo;
	}

	public GridInfo GetMyGridInfo()
	{
		return gridInfo;
	}

	public void SetMyGridInfo( GridInfo newGridInfo )
	{
		gridInfo = newGridInfo;
	}

	public int numInventories => commonInfo.inventories.Length;
	public float curEfficiency => _myDef.funcContainer.getCurEfficiency( ref this );

	public void SetGameObjReference( GameObject obj )
	{
		commonInfo.refGameObj = obj;
	}

	public void CopyFrom( in StairsInstance src )
	{
		CommonMachineInfo.CopyBasicInfoFrom( ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo );
		// snapPtState is copied separately from the shared basic info.
		snapPtState = src.snapPtState;
	}

	public void RefreshSnapPoints()
	{
		var newState = gridInfo.TestSnapPoints( _myDef.snapData );
		if( newState != snapPtState )
		{
			snapPtState = newState;
		}
	}

	/// <summary>
	/// For each snap point that is unset and lies above or below this stairs, rotates its local x
	/// and z offset by this stairs' yaw, adds it to minPos and refreshes the snap state of any
	/// stairs found there, so diagonal neighbours see the change.
	/// </summary>
	public void RefreshSnapPointsForDiagonalNeighboringStairs()
	{
		//@HACK Get behind stairs and refresh any stairs that went from occupied to not snapping because of last setting
		List<SnapPointData> snapPtDat = _myDef.snapData;
		for( int snapPtIndex = 0; snapPtIndex < snapPtDat.Count; snapPtIndex++ )
		{
			if( (snapPtState & (1 << snapPtIndex)) == 0 && snapPtDat[snapPtIndex].snapToLocalPos.y != 0 )
			{
				//Only check diagonals if the target spot is not actively snapping and is vertically non-zero
				SnapPointData thisSnapPt = snapPtDat[snapPtIndex];
				Vector3Int checkPos = gridInfo.minPos;

				int yawInv = gridInfo.yawRot;
				int otherStairOriginOffsetX = thisSnapPt.snapToLocalPos.x;
				int otherStairOriginOffsetZ = thisSnapPt.snapToLocalPos.z;
				WELVEREL_Utils.RotateXZ( yawInv, ref otherStairOriginOffsetX, ref otherStairOriginOffsetZ );

				checkPos.x += otherStairOriginOffsetX;
				checkPos.y += thisSnapPt.snapToLocalPos.y;
				checkPos.z += otherStairOriginOffsetZ;

				if( GridManager.instance.TryGetMachine( in checkPos, out GenericMachineInstanceRef otherRef ) && otherRef._typeIndex == MachineTypeEnum.Stairs )
				{
					//Refresh snap check
					otherRef.Get<StairsInstance>().RefreshSnapPoints();
				}
			}
		}
	}

	public void HandleConnectionChange( in GenericMachineInstanceRef obj, bool isConnecting )
	{
		// Any connection change re-tests all snap points.
		RefreshSnapPoints();
	}

	public void SimUpdate( float dt )
	{
	}
}
