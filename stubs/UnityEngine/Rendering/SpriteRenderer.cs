// Stands in for Unity's UnityEngine.SpriteRenderer (sprite and colour held; nothing is drawn).
namespace UnityEngine
{
	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}
}
