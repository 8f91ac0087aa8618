// Stands in for Unity's UnityEngine.SpriteRenderer (sprite and colour held; nothing is drawn).
namespace UnityEngine
{
	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}
}
