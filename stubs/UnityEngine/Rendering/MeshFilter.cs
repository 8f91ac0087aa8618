// Stands in for Unity's UnityEngine.MeshFilter (the mesh it holds; its own copy made on first use of .mesh).
namespace UnityEngine
{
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
}
