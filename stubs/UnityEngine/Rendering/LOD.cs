// Stands in for Unity's UnityEngine.LOD and LODGroup (levels and renderers held; no level is switched).
namespace UnityEngine
{
	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public float fadeTransitionWidth;
		public Renderer[] renderers;
	}

	public partial class LODGroup : Component
	{
		LOD[] m_LODs = new LOD[0];

		public float size { get; set; } = 1f;
		public Vector3 localReferencePoint { get; set; }
		public bool enabled { get; set; } = true;

		public LOD[] GetLODs() { return (LOD[])m_LODs.Clone(); }
		public void SetLODs(LOD[] lods) { m_LODs = lods != null ? (LOD[])lods.Clone() : new LOD[0]; }
	}
}
