// Stands in for Unity's UnityEngine.ColorUtility (colors as HTML hex strings).
namespace UnityEngine
{
	public static partial class ColorUtility
	{
		// "RRGGBB", upper-case hex, no '#'.
		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
		}
	}
}
