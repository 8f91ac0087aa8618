// Stands in for Unity's UnityEngine.MeshRenderer (a Renderer for the mesh in the object's MeshFilter; nothing is drawn).
namespace UnityEngine
{
	public partial class MeshRenderer : Renderer
	{
	}
}
