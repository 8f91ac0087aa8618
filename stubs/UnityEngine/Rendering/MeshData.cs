// Stands in for Unity's Mesh.MeshData and Mesh.MeshDataArray: a mesh's vertex streams and index buffer in native memory, read from and written back to a Mesh.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>The buffers behind one MeshData: vertex streams laid out by the attribute descriptors, and the index buffer.</summary>
	internal sealed unsafe class MeshDataBuffers
	{
		public VertexAttributeDescriptor[] layout = new VertexAttributeDescriptor[0];
		public int vertexCount;
		public byte*[] streams = new byte*[0];
		public int[] strides = new int[0];
		public byte* indices;
		public int indexCount;
		public IndexFormat indexFormat = IndexFormat.UInt16;
		public List<SubMeshDescriptor> subMeshes = new List<SubMeshDescriptor>();
		public bool disposed;

		public int IndexSize { get { return indexFormat == IndexFormat.UInt32 ? 4 : 2; } }

		public void SetVertexLayout(int count, VertexAttributeDescriptor[] attributes)
		{
			FreeStreams();
			vertexCount = Math.Max(0, count);
			layout = (VertexAttributeDescriptor[])attributes.Clone();
			int streamCount = 0;
			foreach (var a in layout) streamCount = Math.Max(streamCount, a.stream + 1);
			strides = new int[streamCount];
			foreach (var a in layout) strides[a.stream] += a.ByteSize;
			streams = new byte*[streamCount];
			for (int s = 0; s < streamCount; s++)
				streams[s] = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, strides[s] * vertexCount));
		}

		public void SetIndexLayout(int count, IndexFormat format)
		{
			if (indices != null) NativeMemory.Free(indices);
			indexCount = Math.Max(0, count);
			indexFormat = format;
			indices = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, indexCount * IndexSize));
		}

		public int Find(VertexAttribute attr)
		{
			for (int i = 0; i < layout.Length; i++)
				if (layout[i].attribute == attr) return i;
			return -1;
		}

		public int Offset(VertexAttribute attr)
		{
			int i = Find(attr);
			if (i < 0) return -1;
			int off = 0;
			for (int j = 0; j < i; j++)
				if (layout[j].stream == layout[i].stream) off += layout[j].ByteSize;
			return off;
		}

		void FreeStreams()
		{
			foreach (var p in streams)
				if (p != null) NativeMemory.Free(p);
			streams = new byte*[0];
		}

		public void Free()
		{
			if (disposed) return;
			FreeStreams();
			if (indices != null) NativeMemory.Free(indices);
			indices = null;
			disposed = true;
		}

		public void CheckAlive()
		{
			if (disposed) throw new ObjectDisposedException("The MeshData has been disposed.");
		}

		// Reading and writing one attribute value as floats (Float32, Float16 and the normalised byte formats).

		public float[] Read(VertexAttribute attr, int vertex)
		{
			int i = Find(attr);
			var d = layout[i];
			byte* p = streams[d.stream] + vertex * strides[d.stream] + Offset(attr);
			var result = new float[d.dimension];
			for (int c = 0; c < d.dimension; c++)
			{
				switch (d.format)
				{
					case VertexAttributeFormat.Float32: result[c] = ((float*)p)[c]; break;
					case VertexAttributeFormat.Float16: result[c] = (float)((Half*)p)[c]; break;
					case VertexAttributeFormat.UNorm8: result[c] = p[c] / 255f; break;
					case VertexAttributeFormat.SNorm8: result[c] = Math.Max(-1f, ((sbyte*)p)[c] / 127f); break;
					case VertexAttributeFormat.UNorm16: result[c] = ((ushort*)p)[c] / 65535f; break;
					case VertexAttributeFormat.SNorm16: result[c] = Math.Max(-1f, ((short*)p)[c] / 32767f); break;
					case VertexAttributeFormat.UInt8: result[c] = p[c]; break;
					case VertexAttributeFormat.SInt8: result[c] = ((sbyte*)p)[c]; break;
					case VertexAttributeFormat.UInt16: result[c] = ((ushort*)p)[c]; break;
					case VertexAttributeFormat.SInt16: result[c] = ((short*)p)[c]; break;
					case VertexAttributeFormat.UInt32: result[c] = ((uint*)p)[c]; break;
					case VertexAttributeFormat.SInt32: result[c] = ((int*)p)[c]; break;
				}
			}
			return result;
		}

		public void WriteFloats(VertexAttribute attr, int vertex, float a, float b, float c, float d)
		{
			int i = Find(attr);
			var desc = layout[i];
			float* p = (float*)(streams[desc.stream] + vertex * strides[desc.stream] + Offset(attr));
			if (desc.dimension > 0) p[0] = a;
			if (desc.dimension > 1) p[1] = b;
			if (desc.dimension > 2) p[2] = c;
			if (desc.dimension > 3) p[3] = d;
		}

		public int ReadIndex(int i)
		{
			return indexFormat == IndexFormat.UInt32 ? (int)((uint*)indices)[i] : ((ushort*)indices)[i];
		}

		public void WriteIndex(int i, int value)
		{
			if (indexFormat == IndexFormat.UInt32) ((uint*)indices)[i] = (uint)value;
			else ((ushort*)indices)[i] = (ushort)value;
		}
	}

	public sealed partial class Mesh
	{
		/// <summary>One mesh's data: vertex streams and indices, read and written from jobs.</summary>
		public unsafe struct MeshData
		{
			internal MeshDataBuffers m_Buffers;

			internal MeshData(MeshDataBuffers buffers) { m_Buffers = buffers; }

			MeshDataBuffers B { get { m_Buffers.CheckAlive(); return m_Buffers; } }

			public int vertexCount { get { return B.vertexCount; } }
			public int vertexBufferCount { get { return B.streams.Length; } }
			public IndexFormat indexFormat { get { return B.indexFormat; } }

			public int subMeshCount
			{
				get { return B.subMeshes.Count; }
				set
				{
					var list = B.subMeshes;
					while (list.Count > value) list.RemoveAt(list.Count - 1);
					while (list.Count < value) list.Add(new SubMeshDescriptor(0, 0));
				}
			}

			public bool HasVertexAttribute(VertexAttribute attr) { return B.Find(attr) >= 0; }
			public int GetVertexAttributeStream(VertexAttribute attr) { int i = B.Find(attr); return i < 0 ? -1 : B.layout[i].stream; }
			public int GetVertexAttributeOffset(VertexAttribute attr) { return B.Offset(attr); }
			public int GetVertexBufferStride(int stream) { return stream >= 0 && stream < B.strides.Length ? B.strides[stream] : 0; }

			/// <summary>The raw stream as elements of T; writing to it changes the data.</summary>
			public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
			{
				var b = B;
				if (stream < 0 || stream >= b.streams.Length) throw new ArgumentOutOfRangeException(nameof(stream));
				int bytes = b.strides[stream] * b.vertexCount;
				return NativeArray<T>.View(b.streams[stream], bytes / Unsafe.SizeOf<T>());
			}

			public NativeArray<T> GetIndexData<T>() where T : struct
			{
				var b = B;
				int bytes = b.indexCount * b.IndexSize;
				return NativeArray<T>.View(b.indices, bytes / Unsafe.SizeOf<T>());
			}

			public void SetVertexBufferParams(int vertexCount, NativeArray<VertexAttributeDescriptor> attributes)
			{
				var a = new VertexAttributeDescriptor[attributes.Length];
				for (int i = 0; i < a.Length; i++) a[i] = attributes[i];
				// The layout is not checked; Unity throws for an invalid one, such as a repeated
				// attribute.
				B.SetVertexLayout(vertexCount, a);
			}
			public void SetIndexBufferParams(int indexCount, IndexFormat format) { B.SetIndexLayout(indexCount, format); }

			public SubMeshDescriptor GetSubMesh(int index) { return B.subMeshes[index]; }

			/// <summary>
			/// flags is ignored and the descriptor kept as given; Unity by default checks its
			/// indices and computes its bounds and vertex range.
			/// </summary>
			public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
			{
				// Grows the list for an index past subMeshCount; Unity throws for that instead.
				var list = B.subMeshes;
				while (list.Count <= index) list.Add(new SubMeshDescriptor(0, 0));
				list[index] = desc;
			}
		}

		/// <summary>Several meshes' data; must be disposed (ApplyAndDisposeWritableMeshData does it for writable data).</summary>
		public struct MeshDataArray : IDisposable
		{
			internal MeshDataBuffers[] m_Buffers;

			internal MeshDataArray(MeshDataBuffers[] buffers) { m_Buffers = buffers; }

			internal int Length { get { return m_Buffers != null ? m_Buffers.Length : 0; } }

			public MeshData this[int index] { get { return new MeshData(m_Buffers[index]); } }

			public void Dispose()
			{
				if (m_Buffers == null) return;
				foreach (var b in m_Buffers) b.Free();
			}
		}

		public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) { return new MeshDataArray(new[] { mesh.ToBuffers() }); }

		public static MeshDataArray AllocateWritableMeshData(int meshCount)
		{
			var b = new MeshDataBuffers[meshCount];
			for (int i = 0; i < b.Length; i++) b[i] = new MeshDataBuffers();
			return new MeshDataArray(b);
		}

		public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh, MeshUpdateFlags flags = MeshUpdateFlags.Default)
		{
			ApplyAndDisposeWritableMeshData(data, new[] { mesh }, flags);
		}

		public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, List<Mesh> meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
		{
			ApplyAndDisposeWritableMeshData(data, meshes.ToArray(), flags);
		}

		static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh[] meshes, MeshUpdateFlags flags)
		{
			if (meshes.Length != data.Length)
				throw new ArgumentException($"{meshes.Length} meshes given for {data.Length} mesh data");
			try
			{
				for (int i = 0; i < meshes.Length; i++)
					meshes[i].FromBuffers(data.m_Buffers[i], (flags & MeshUpdateFlags.DontRecalculateBounds) == 0);
			}
			finally
			{
				data.Dispose();
			}
		}

		/// <summary>This mesh's data in one Float32 stream: position, normal, tangent, colour, then the UV channels that are set.</summary>
		internal MeshDataBuffers ToBuffers()
		{
			var b = new MeshDataBuffers();
			int n = m_Vertices.Length;
			b.SetVertexLayout(n, GetVertexAttributes());
			for (int v = 0; v < n; v++)
			{
				var p = m_Vertices[v];
				b.WriteFloats(VertexAttribute.Position, v, p.x, p.y, p.z, 0f);
				if (v < m_Normals.Length) b.WriteFloats(VertexAttribute.Normal, v, m_Normals[v].x, m_Normals[v].y, m_Normals[v].z, 0f);
				if (v < m_Tangents.Length) b.WriteFloats(VertexAttribute.Tangent, v, m_Tangents[v].x, m_Tangents[v].y, m_Tangents[v].z, m_Tangents[v].w);
				if (v < m_Colors.Length) b.WriteFloats(VertexAttribute.Color, v, m_Colors[v].r, m_Colors[v].g, m_Colors[v].b, m_Colors[v].a);
				for (int c = 0; c < m_UVs.Length; c++)
					if (v < m_UVs[c].Length) b.WriteFloats(VertexAttribute.TexCoord0 + c, v, m_UVs[c][v].x, m_UVs[c][v].y, 0f, 0f);
			}
			int total = 0;
			foreach (var s in m_SubMeshes) total += s.Length;
			b.SetIndexLayout(total, indexFormat);
			int at = 0;
			foreach (var s in m_SubMeshes)
			{
				b.subMeshes.Add(new SubMeshDescriptor(at, s.Length));
				foreach (int idx in s) b.WriteIndex(at++, idx);
			}
			return b;
		}

		internal void FromBuffers(MeshDataBuffers b, bool recalculateBounds)
		{
			b.CheckAlive();
			int n = b.vertexCount;
			var verts = new Vector3[n];
			var norms = b.Find(VertexAttribute.Normal) >= 0 ? new Vector3[n] : new Vector3[0];
			var tans = b.Find(VertexAttribute.Tangent) >= 0 ? new Vector4[n] : new Vector4[0];
			var cols = b.Find(VertexAttribute.Color) >= 0 ? new Color[n] : new Color[0];
			var uvs = new Vector2[8][];
			for (int c = 0; c < uvs.Length; c++) uvs[c] = b.Find(VertexAttribute.TexCoord0 + c) >= 0 ? new Vector2[n] : new Vector2[0];
			bool hasPos = b.Find(VertexAttribute.Position) >= 0;
			for (int v = 0; v < n; v++)
			{
				if (hasPos) { var f = b.Read(VertexAttribute.Position, v); verts[v] = new Vector3(f[0], f.Length > 1 ? f[1] : 0f, f.Length > 2 ? f[2] : 0f); }
				if (norms.Length > 0) { var f = b.Read(VertexAttribute.Normal, v); norms[v] = new Vector3(f[0], f.Length > 1 ? f[1] : 0f, f.Length > 2 ? f[2] : 0f); }
				if (tans.Length > 0) { var f = b.Read(VertexAttribute.Tangent, v); tans[v] = new Vector4(f[0], f.Length > 1 ? f[1] : 0f, f.Length > 2 ? f[2] : 0f, f.Length > 3 ? f[3] : 1f); }
				if (cols.Length > 0) { var f = b.Read(VertexAttribute.Color, v); cols[v] = new Color(f[0], f.Length > 1 ? f[1] : 0f, f.Length > 2 ? f[2] : 0f, f.Length > 3 ? f[3] : 1f); }
				for (int c = 0; c < uvs.Length; c++)
					if (uvs[c].Length > 0) { var f = b.Read(VertexAttribute.TexCoord0 + c, v); uvs[c][v] = new Vector2(f[0], f.Length > 1 ? f[1] : 0f); }
			}
			var subs = new List<int[]>();
			foreach (var d in b.subMeshes)
			{
				var tris = new int[d.indexCount];
				for (int i = 0; i < tris.Length; i++) tris[i] = b.ReadIndex(d.indexStart + i) + d.baseVertex;
				subs.Add(tris);
			}
			if (subs.Count == 0) subs.Add(new int[0]);
			m_Vertices = verts;
			m_Normals = norms;
			m_Tangents = tans;
			m_Colors = cols;
			m_UVs = uvs;
			m_SubMeshes = subs;
			indexFormat = b.indexFormat;
			if (recalculateBounds) RecalculateBounds();
		}
	}
}
