// Stands in for Unity's UnityEngine.Mesh (vertices, indices, sub-meshes and bounds kept as set; nothing is uploaded).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public sealed partial class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Color[] m_Colors = new Color[0];
		Vector2[][] m_UVs = new Vector2[8][];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		Bounds m_Bounds;

		public Mesh() { for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = new Vector2[0]; }

		internal static Mesh Copy(Mesh src)
		{
			var m = new Mesh();
			m.name = src.name;
			m.m_Vertices = (Vector3[])src.m_Vertices.Clone();
			m.m_Normals = (Vector3[])src.m_Normals.Clone();
			m.m_Tangents = (Vector4[])src.m_Tangents.Clone();
			m.m_Colors = (Color[])src.m_Colors.Clone();
			for (int i = 0; i < m.m_UVs.Length; i++) m.m_UVs[i] = (Vector2[])src.m_UVs[i].Clone();
			m.m_SubMeshes = new List<int[]>();
			foreach (var s in src.m_SubMeshes) m.m_SubMeshes.Add((int[])s.Clone());
			m.m_Bounds = src.m_Bounds;
			m.indexFormat = src.indexFormat;
			return m;
		}

		public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
		public int vertexCount { get { return m_Vertices.Length; } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
			set
			{
				m_SubMeshes = new List<int[]>(m_SubMeshes);
				value = System.Math.Max(0, value);
				while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
				while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
			}
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector2[] uv { get { return (Vector2[])m_UVs[0].Clone(); } set { SetUVs(0, value); } }

		/// <summary>All sub-meshes' indices, one after the other.</summary>
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (var s in m_SubMeshes) all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				// Indices are not checked; Unity rejects a count that is not a multiple of three.
				m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
				RecalculateBounds();
			}
		}

		public void SetVertices(Vector3[] inVertices) { vertices = inVertices; }
		public void SetNormals(Vector3[] inNormals) { normals = inNormals; }

		/// <summary>
		/// Array length is not checked; Unity rejects UVs whose count differs from vertexCount.
		/// </summary>
		public void SetUVs(int channel, Vector2[] uvs) { m_UVs = (Vector2[][])m_UVs.Clone(); m_UVs[channel] = uvs != null ? (Vector2[])uvs.Clone() : new Vector2[0]; }

		public void SetTriangles(int[] inTriangles, int submesh)
		{
			m_SubMeshes = new List<int[]>(m_SubMeshes);
			// Grows the sub-mesh list; Unity reports a submesh index past subMeshCount as an
			// error.
			if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
			m_SubMeshes[submesh] = inTriangles != null ? (int[])inTriangles.Clone() : new int[0];
			RecalculateBounds();
		}


		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Colors = new Color[0];
			m_UVs = new Vector2[8][];
			for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = new Vector2[0];
			m_SubMeshes = new List<int[]> { new int[0] };
			m_Bounds = default;
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = default; return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (var v in m_Vertices)
			{
				if (v.x < min.x) min.x = v.x; if (v.y < min.y) min.y = v.y; if (v.z < min.z) min.z = v.z;
				if (v.x > max.x) max.x = v.x; if (v.y > max.y) max.y = v.y; if (v.z > max.z) max.z = v.z;
			}
			m_Bounds = new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, (min.z + max.z) * 0.5f), new Vector3(max.x - min.x, max.y - min.y, max.z - min.z));
		}

		/// <summary>Nothing to upload to: the data stays as it is.</summary>
		public void UploadMeshData(bool markNoLongerReadable) { }

		/// <summary>The layout the mesh's data has: position, then normal, tangent, color and the UV channels that are set, all in stream 0.</summary>
		public VertexAttributeDescriptor[] GetVertexAttributes()
		{
			var list = new List<VertexAttributeDescriptor>();
			list.Add(new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0));
			if (m_Normals.Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 0));
			if (m_Tangents.Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.Tangent, VertexAttributeFormat.Float32, 4, 0));
			if (m_Colors.Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.Float32, 4, 0));
			for (int i = 0; i < m_UVs.Length; i++)
				if (m_UVs[i].Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord0 + i, VertexAttributeFormat.Float32, 2, 0));
			return list.ToArray();
		}
	}
}
