// Stands in for Unity's UnityEngine.Rendering.VertexAttributeDescriptor (one vertex attribute's layout).
namespace UnityEngine.Rendering
{
	public struct VertexAttributeDescriptor
	{
		public VertexAttribute attribute { get; set; }
		public VertexAttributeFormat format { get; set; }
		public int dimension { get; set; }
		public int stream { get; set; }

		public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
		{
			this.attribute = attribute;
			this.format = format;
			this.dimension = dimension;
			this.stream = stream;
		}

		/// <summary>Bytes one value of this attribute takes in its stream.</summary>
		internal int ByteSize
		{
			get
			{
				switch (format)
				{
					case VertexAttributeFormat.Float32:
					case VertexAttributeFormat.UInt32:
					case VertexAttributeFormat.SInt32: return 4 * dimension;
					case VertexAttributeFormat.Float16:
					case VertexAttributeFormat.UNorm16:
					case VertexAttributeFormat.SNorm16:
					case VertexAttributeFormat.UInt16:
					case VertexAttributeFormat.SInt16: return 2 * dimension;
					default: return dimension;
				}
			}
		}

		public override string ToString() { return $"(attr={attribute} fmt={format} dim={dimension} stream={stream})"; }
	}

	public struct SubMeshDescriptor
	{
		public int indexStart { get; set; }
		public int indexCount { get; set; }
		public int baseVertex { get; set; }

		public SubMeshDescriptor(int indexStart, int indexCount)
		{
			this.indexStart = indexStart;
			this.indexCount = indexCount;
			baseVertex = 0;
		}
	}
}
