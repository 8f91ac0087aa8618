// Stands in for Unity's UnityEngine.Renderer (materials, property blocks and flags held; nothing is drawn).
namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool[] m_Instanced = new bool[0];
		MaterialPropertyBlock[] m_Blocks = new MaterialPropertyBlock[1];
		bool m_Enabled = true;
		int m_OwnerId; // the instance id of the object these tables belong to (a field-by-field clone carries the original's)

		/// <summary>A renderer cloned field by field shares its arrays with the original: take copies before changing them.</summary>
		void Own()
		{
			if (m_OwnerId == GetInstanceID()) return;
			bool cloned = m_OwnerId != 0;
			m_OwnerId = GetInstanceID();
			m_Materials = (Material[])m_Materials.Clone();
			m_Instanced = cloned ? new bool[m_Materials.Length] : (bool[])m_Instanced.Clone();
			m_Blocks = (MaterialPropertyBlock[])m_Blocks.Clone();
		}

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isVisible { get { return false; } }
		public int sortingOrder { get; set; }
		internal Bounds localBounds;

		/// <summary>World bounds; the mesh's bounds moved to the object's position when a mesh is known.</summary>
		public virtual Bounds bounds
		{
			get
			{
				var t = transform;
				var local = localBounds;
				if (t == null) return local;
				return TransformBounds(local, t.localToWorldMatrix);
			}
		}

		internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
		{
			Vector3 c = m.MultiplyPoint3x4(b.center);
			Vector3 e = b.extents;
			Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0, 0));
			Vector3 ay = m.MultiplyVector(new Vector3(0, e.y, 0));
			Vector3 az = m.MultiplyVector(new Vector3(0, 0, e.z));
			Vector3 ext = new Vector3(
				System.Math.Abs(ax.x) + System.Math.Abs(ay.x) + System.Math.Abs(az.x),
				System.Math.Abs(ax.y) + System.Math.Abs(ay.y) + System.Math.Abs(az.y),
				System.Math.Abs(ax.z) + System.Math.Abs(ay.z) + System.Math.Abs(az.z));
			return new Bounds(c, ext * 2f);
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				Own();
				if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
				m_Materials[0] = value;
				m_Instanced[0] = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set
			{
				Own();
				m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
				m_Instanced = new bool[m_Materials.Length];
			}
		}

		/// <summary>This renderer's own copy of its first material, made on first use.</summary>
		public Material material
		{
			get { return m_Materials.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; if (m_Instanced.Length > 0) m_Instanced[0] = true; }
		}

		/// <summary>This renderer's own copies of its materials (the array is a fresh copy; assign it back to change slots).</summary>
		public Material[] materials
		{
			get
			{
				var result = new Material[m_Materials.Length];
				for (int i = 0; i < result.Length; i++)
					result[i] = Instance(i);
				return result;
			}
			set
			{
				Own();
				m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
				m_Instanced = new bool[m_Materials.Length];
				for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
			}
		}

		Material Instance(int index)
		{
			Own();
			var src = m_Materials[index];
			if (src == null || m_Instanced[index]) return src;
			var copy = new Material(src);
			copy.name = src.name + " (Instance)";
			m_Materials[index] = copy;
			m_Instanced[index] = true;
			return copy;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) { SetBlock(-1, properties); }
		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { SetBlock(materialIndex, properties); }
		public void GetPropertyBlock(MaterialPropertyBlock dest) { GetBlock(-1, dest); }
		public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) { GetBlock(materialIndex, dest); }

		void SetBlock(int materialIndex, MaterialPropertyBlock properties)
		{
			Own();
			int slot = materialIndex + 1;
			if (slot >= m_Blocks.Length) System.Array.Resize(ref m_Blocks, slot + 1);
			if (properties == null) { m_Blocks[slot] = null; return; }
			var copy = new MaterialPropertyBlock();
			copy.props.CopyFrom(properties.props);
			m_Blocks[slot] = copy;
		}

		void GetBlock(int materialIndex, MaterialPropertyBlock dest)
		{
			if (dest == null) return;
			int slot = materialIndex + 1;
			if (slot < m_Blocks.Length && m_Blocks[slot] != null)
				dest.props.CopyFrom(m_Blocks[slot].props);
			else
				dest.Clear();
		}
	}

	public partial class MeshFilter : Component
	{
		Mesh m_Mesh;
		int m_InstancedFor; // the instance id of the filter whose own copy m_Mesh is (0: shared asset)

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_InstancedFor = 0; } }

		/// <summary>This filter's own copy of its mesh, made on first use.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && m_InstancedFor != GetInstanceID())
				{
					var copy = Mesh.Copy(m_Mesh);
					copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
					m_InstancedFor = GetInstanceID();
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_InstancedFor = GetInstanceID(); }
		}
	}

	public partial class MeshRenderer : Renderer
	{

		public override Bounds bounds
		{
			get
			{
				var mf = GetComponent<MeshFilter>();
				if (mf != null && mf.sharedMesh != null && transform != null)
					return TransformBounds(mf.sharedMesh.bounds, transform.localToWorldMatrix);
				return base.bounds;
			}
		}
	}

	public partial class SkinnedMeshRenderer : Renderer
	{
	}

	public partial class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public partial class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		int m_OwnerId; // the instance id of the object these tables belong to (a field-by-field clone carries the original's)

		Vector3[] Positions
		{
			get
			{
				if (m_OwnerId != GetInstanceID()) { m_OwnerId = GetInstanceID(); m_Positions = (Vector3[])m_Positions.Clone(); }
				return m_Positions;
			}
		}

		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public Gradient colorGradient { get; set; }

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, System.Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position) { Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }

		public void SetPositions(Vector3[] positions)
		{
			if (positions == null) return;
			int n = System.Math.Min(positions.Length, m_Positions.Length);
			System.Array.Copy(positions, Positions, n);
		}

	}

	public sealed partial class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public int fontSize { get; set; }
	}
}
