// Stands in for Unity's UnityEngine.TextMesh (text and colour held; nothing is drawn).
namespace UnityEngine
{
	public sealed partial class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public int fontSize { get; set; }
	}
}
