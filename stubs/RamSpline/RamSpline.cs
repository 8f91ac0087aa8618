// Stands in for NatureManufacture R.A.M.'s river and lake components (global RamSpline, LakePolygon): hold the water voxels they cover.
using System.Collections.Generic;
using UnityEngine;

public class RamSpline : MonoBehaviour
{
	public List<Vector3Int> waterVoxels = new List<Vector3Int>();
}

public class LakePolygon : MonoBehaviour
{
	public List<Vector3Int> waterVoxels = new List<Vector3Int>();
}
