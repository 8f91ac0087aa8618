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
		bool m_Readable = true;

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
		public bool isReadable { get { return m_Readable; } }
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

		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { m_Tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public Vector2[] uv { get { return (Vector2[])m_UVs[0].Clone(); } set { SetUVs(0, value); } }
		public Vector2[] uv2 { get { return (Vector2[])m_UVs[1].Clone(); } set { SetUVs(1, value); } }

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
				m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
			}
		}

		public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }
		public int[] GetIndices(int submesh) { return GetTriangles(submesh); }
		public uint GetIndexCount(int submesh) { return (uint)m_SubMeshes[submesh].Length; }

		public uint GetIndexStart(int submesh)
		{
			uint start = 0;
			for (int i = 0; i < submesh; i++) start += (uint)m_SubMeshes[i].Length;
			return start;
		}

		public void SetVertices(Vector3[] inVertices) { vertices = inVertices; }
		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices != null ? inVertices.ToArray() : null; }
		public void SetNormals(Vector3[] inNormals) { normals = inNormals; }
		public void SetNormals(List<Vector3> inNormals) { normals = inNormals != null ? inNormals.ToArray() : null; }
		public void SetTangents(Vector4[] inTangents) { tangents = inTangents; }
		public void SetTangents(List<Vector4> inTangents) { tangents = inTangents != null ? inTangents.ToArray() : null; }
		public void SetColors(Color[] inColors) { colors = inColors; }
		public void SetColors(List<Color> inColors) { colors = inColors != null ? inColors.ToArray() : null; }

		public void SetUVs(int channel, Vector2[] uvs) { m_UVs = (Vector2[][])m_UVs.Clone(); m_UVs[channel] = uvs != null ? (Vector2[])uvs.Clone() : new Vector2[0]; }
		public void SetUVs(int channel, List<Vector2> uvs) { SetUVs(channel, uvs != null ? uvs.ToArray() : null); }

		public void GetUVs(int channel, List<Vector2> uvs)
		{
			uvs.Clear();
			uvs.AddRange(m_UVs[channel]);
		}

		public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
		public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }

		public void SetTriangles(int[] inTriangles, int submesh) { SetTriangles(inTriangles, submesh, true); }

		public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds)
		{
			m_SubMeshes = new List<int[]>(m_SubMeshes);
			if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
			m_SubMeshes[submesh] = inTriangles != null ? (int[])inTriangles.Clone() : new int[0];
			if (calculateBounds) RecalculateBounds();
		}

		public void SetTriangles(List<int> inTriangles, int submesh) { SetTriangles(inTriangles != null ? inTriangles.ToArray() : null, submesh, true); }
		public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds) { SetTriangles(inTriangles != null ? inTriangles.ToArray() : null, submesh, calculateBounds); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetTriangles(indices, submesh, true); }

		public void Clear() { Clear(true); }

		public void Clear(bool keepVertexLayout)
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

		/// <summary>Face normals summed per vertex and normalised.</summary>
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			foreach (var tris in m_SubMeshes)
			{
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
					float ux = b.x - a.x, uy = b.y - a.y, uz = b.z - a.z;
					float vx = c.x - a.x, vy = c.y - a.y, vz = c.z - a.z;
					var f = new Vector3(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
					for (int k = 0; k < 3; k++)
					{
						var p = n[tris[i + k]];
						n[tris[i + k]] = new Vector3(p.x + f.x, p.y + f.y, p.z + f.z);
					}
				}
			}
			for (int i = 0; i < n.Length; i++)
			{
				float len = (float)System.Math.Sqrt(n[i].x * n[i].x + n[i].y * n[i].y + n[i].z * n[i].z);
				n[i] = len > 1e-12f ? new Vector3(n[i].x / len, n[i].y / len, n[i].z / len) : new Vector3(0, 0, 0);
			}
			m_Normals = n;
		}

		public void RecalculateTangents()
		{
			m_Tangents = new Vector4[m_Vertices.Length];
			for (int i = 0; i < m_Tangents.Length; i++) m_Tangents[i] = new Vector4(1f, 0f, 0f, 1f);
		}

		public void MarkDynamic() { }

		/// <summary>Nothing to upload to; with markNoLongerReadable the data can no longer be read from scripts.</summary>
		public void UploadMeshData(bool markNoLongerReadable)
		{
			if (markNoLongerReadable) m_Readable = false;
		}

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

		public bool HasVertexAttribute(VertexAttribute attr)
		{
			foreach (var d in GetVertexAttributes())
				if (d.attribute == attr) return true;
			return false;
		}
	}
}
