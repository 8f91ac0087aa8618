// Stands in for Unity's UnityEngine.SkinnedMeshRenderer (a Renderer; no skinning is done).
namespace UnityEngine
{
	public partial class SkinnedMeshRenderer : Renderer
	{
	}
}
