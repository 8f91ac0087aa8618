using UnityEngine;

/// <summary>
/// One particle system of a machine, baked from its prefab: the prefab it is pooled from, the
/// transform it follows and whether that ever moves, and its child systems.
/// </summary>
[System.Serializable]
public struct BakedMachineParticleData
{
	/// <summary>
	/// A child system of the nested prefab. One that collides with a cross reference collides
	/// with the transform of child collisionChildIndex of system collisionSystemIndex.
	/// </summary>
	[System.Serializable]
	public struct ChildParticleData
	{
		public bool useCrossRefCollision;
		public int collisionSystemIndex;
		public int collisionChildIndex;
	}

	public GameObject particleSystemPrefab;
	public NestedParticleSystem nestedParticleSystemPrefab;
	public ChildParticleData[] childParticleData;
	public int matrixIndex;
	public bool isStatic;
}
