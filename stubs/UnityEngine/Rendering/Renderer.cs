// Stands in for Unity's UnityEngine.Renderer (materials and property blocks held, per-renderer material copies on use; nothing is drawn).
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
				dest.props.Clear();
		}
	}
}
