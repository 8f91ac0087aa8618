/*
 * Describes one power conduit: a box of grid cells, stored by index in PowerState.allConduits,
 * linked by index to neighbouring conduits and to powered machines at or above its top. Init
 * creates the collections and must run before Clear or SetupForMachineRef, which reuse them.
 * SetupForMachineRef fills the node from its machine's grid info, and UpdatePowerNetwork forwards
 * a change of network id to that machine.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[System.Serializable]
public struct PowerConduitNode
{
	public int index;

	public GenericMachineInstanceRef myRef;

	public DiagonalsConnections diagonals;

	public int powerNetwork;

	public Vector3Int minPos;

	public Vector3Int dims;

	/// <summary>
	/// Indices into PowerState.allConduits; SetupForMachineRef adds each link on both nodes.
	/// </summary>
	public HashSet<int> connectedPowerNodes;

	public HashSet<int> diagonalConnections;

	/// <summary>
	/// List copies of the two sets, filled only by RefreshDebugValues.
	/// </summary>
	public List<int> DEBUG_connectedPowerNodes;

	public List<int> DEBUG_diagonalConnections;

	public List<GenericMachineInstanceRef> connectedMachines;

	/// <summary>
	/// Only a real change is forwarded, and only to a valid machine ref.
	/// </summary>
	public void UpdatePowerNetwork(int newNetworkId)
	{
		if (newNetworkId != powerNetwork)
		{
			powerNetwork = newNetworkId;
			if (myRef.IsValid())
			{
				myRef.SetPowerNetwork(powerNetwork, false);
			}
		}
	}

	public void Init(int newIndex)
	{
		index = newIndex;
		powerNetwork = -1;
		myRef = GenericMachineInstanceRef.INVALID_REFERENCE;
		diagonals = DiagonalsConnections.None;
		connectedPowerNodes = new HashSet<int>();
		diagonalConnections = new HashSet<int>();
		connectedMachines = new List<GenericMachineInstanceRef>();
	}

	/// <summary>
	/// Half-open box. Example: minPos (0,0,0) with dims (2,1,1) contains (1,0,0) but not (2,0,0).
	/// </summary>
	public readonly bool ContainsPoint(in Vector3Int pt)
	{
		if (pt.x >= minPos.x && pt.y >= minPos.y && pt.z >= minPos.z && pt.x - minPos.x < dims.x && pt.y - minPos.y < dims.y && pt.z - minPos.z < dims.z)
		{
			return true;
		}
		return false;
	}

	public readonly void CopyTo(ref PowerConduitNode other)
	{
		other.index = index;
		other.myRef = myRef;
		other.diagonals = diagonals;
		other.powerNetwork = powerNetwork;
		other.minPos = minPos;
		other.dims = dims;
		WELVEREL_Utils.CopySimpleStructArray(ref other.connectedPowerNodes, in connectedPowerNodes);
		WELVEREL_Utils.CopySimpleStructArray(ref other.diagonalConnections, in diagonalConnections);
		WELVEREL_Utils.CopySimpleStructArray(ref other.connectedMachines, in connectedMachines);
	}

	/// <summary>
	/// Keeps index, minPos and dims, and empties the collections in place.
	/// </summary>
	public void Clear()
	{
		myRef = GenericMachineInstanceRef.INVALID_REFERENCE;
		diagonals = DiagonalsConnections.None;
		connectedPowerNodes.Clear();
		diagonalConnections.Clear();
		connectedMachines.Clear();
		powerNetwork = -1;
	}

	public void RefreshDebugValues()
	{
		if (DEBUG_diagonalConnections == null)
		{
			DEBUG_diagonalConnections = new List<int>();
		}
		if (DEBUG_connectedPowerNodes == null)
		{
			DEBUG_connectedPowerNodes = new List<int>();
		}
		DEBUG_diagonalConnections.Clear();
		DEBUG_diagonalConnections.AddRange(diagonalConnections);
		DEBUG_connectedPowerNodes.Clear();
		DEBUG_connectedPowerNodes.AddRange(connectedPowerNodes);
	}

	/// <summary>
	/// Stairs, whether a stairs machine or a stairs-type structure, get the two stair edges turned
	/// by the machine's yaw. Each neighbour that is a conduit is linked in both directions once. A
	/// non-conduit powered neighbour whose bottom is at or above this box's top is attached as a
	/// machine.
	/// </summary>
	public void SetupForMachineRef(in GenericMachineInstanceRef machineRef)
	{
		myRef = machineRef;
		ref GridInfo gridInfo = ref machineRef.GetGridInfo();
		minPos = gridInfo.minPos;
		dims = gridInfo.Dimensions;
		connectedPowerNodes.Clear();
		connectedMachines.Clear();
		diagonals = DiagonalsConnections.None;
		if (machineRef._typeIndex == MachineTypeEnum.Stairs)
		{
			diagonals = DiagonalsConnections.Edge_LY_LZ | DiagonalsConnections.Edge_HY_HZ;
		}
		else if (machineRef._typeIndex == MachineTypeEnum.Structure && machineRef.MyBuilderInfo.GetObjectType(machineRef.GetCommonInfo().variationIndex) == BuilderInfo.SnapObjectType.Stairs)
		{
			diagonals = DiagonalsConnections.Edge_LY_LZ | DiagonalsConnections.Edge_HY_HZ;
		}
		if (diagonals != 0)
		{
			diagonals = diagonals.Rotate(gridInfo.yawRot);
		}
		PowerState powerState = PowerState.instance;
		for (int i = 0; i < gridInfo.neighbors.Count; i++)
		{
			GenericMachineInstanceRef neighbor = gridInfo.neighbors[i];
			int conduitIndex = powerState.LookupPowerConduit(in neighbor);
			if (conduitIndex >= 0)
			{
				if (!connectedPowerNodes.Contains(conduitIndex))
				{
					connectedPowerNodes.Add(conduitIndex);
					powerState.allConduits[conduitIndex].connectedPowerNodes.Add(index);
				}
			}
			else if (neighbor.UsesPowerSystem && neighbor.GetGridInfo().minPos.y >= minPos.y + dims.y)
			{
				connectedMachines.Add(neighbor);
				ref PowerInfo powerInfo = ref neighbor.GetPowerInfo();
				// A machine touching several conduits keeps the one whose machine has the lowest
				// instanceId among those set up so far.
				if (powerInfo.connectedConduit == -1 || myRef.instanceId < powerState.allConduits[powerInfo.connectedConduit].myRef.instanceId)
				{
					powerInfo.connectedConduit = index;
				}
			}
		}
		powerState.ValidatePendingDiagonals(in index);
	}
}
