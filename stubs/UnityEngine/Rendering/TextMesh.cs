// Stands in for Unity's UnityEngine.TextMesh (text and colour held; nothing is drawn).
namespace UnityEngine
{
	public sealed partial class TextMesh : Component
	{
		public string text { get; set; } = "";
	}
}
