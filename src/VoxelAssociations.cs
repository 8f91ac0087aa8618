using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// A serializable object that defines terrain/world voxels that are associated with a building
/// </summary>
[System.Serializable]
public struct VoxelAssociations
{
    /// <summary>
    /// default(VoxelAssociations) leaves both arrays null; check before iterating.
    /// </summary>
    [ReadOnly,Tooltip("The voxels upon whose destruction would trigger the destructible's destruction")]
    public Vector3Int[] surfaceVoxels;

    [ReadOnly, Tooltip("The voxels upon when built upon, would trigger the destructible's destruction")]
    public Vector3Int[] buildVoxels;
}
