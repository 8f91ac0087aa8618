// Stands in for the Voxeland 5 plug-in (MeshWrapper).
using UnityEngine;

namespace Voxeland5
{
	/// <summary>Mesh arrays built away from the main thread, copied into a Mesh by ApplyTo. No chunk mesh is built here, so a wrapper is empty unless filled.</summary>
	public class MeshWrapper
	{
		internal Vector3[] verts = new Vector3[0];
		internal Vector3[] normals = new Vector3[0];
		internal Vector2[] uvs = new Vector2[0];
		internal int[] tris = new int[0];

		public void ApplyTo(Mesh mesh)
		{
			mesh.Clear();
			mesh.vertices = verts;
			if (normals.Length == verts.Length)
				mesh.normals = normals;
			if (uvs.Length == verts.Length)
				mesh.uv = uvs;
			mesh.triangles = tris;
		}
	}
}
