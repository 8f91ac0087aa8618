// Stands in for Unity's UnityEngine.Sprite (an image asset, referenced by name; no pixels headless).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
	}
}
