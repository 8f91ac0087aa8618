using UnityEngine;

/// <summary>
/// The meshes of a machine drawn with one outline material: for each mesh, the baked transform it
/// follows and its offset local to that transform.
/// </summary>
[System.Serializable]
public struct OutlineRenderingInfo
{
	public Material outlineMaterial;
	public Mesh[] meshes;
	public int[] matrixIndices;
	public Matrix4x4[] localOffsets;
}
