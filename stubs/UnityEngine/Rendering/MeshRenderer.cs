// Stands in for Unity's UnityEngine.MeshRenderer (a Renderer whose bounds come from its MeshFilter's mesh; nothing is drawn).
namespace UnityEngine
{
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
}
