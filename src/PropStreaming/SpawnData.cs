using UnityEngine;

namespace PropStreaming
{
	/// <summary>
	/// Where one streamed prop instance stands: its world matrix, rotation and uniform scale, the
	/// lookup that finds it in its chunk, and the voxels tied to it.
	/// </summary>
	[System.Serializable]
	public struct SpawnData
	{
		public Matrix4x4 matrix;
		public Quaternion rot;
		public float scale;
		public InstanceLookup lookup;
		public VoxelAssociations voxelAssoc;
	}
}
