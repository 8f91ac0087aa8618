// Stands in for Unity's UnityEngine.RectTransformUtility (screen point tests against a RectTransform).
namespace UnityEngine
{
	public sealed class RectTransformUtility
	{
		// Screen space is taken as world space (an overlay canvas); nothing is drawn headless, so a
		// camera adds no projection. offset insets the rect (x left, y bottom, z right, w top);
		// negative values widen it.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
		{
			if (rect == null) return false;
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			Rect r = rect.rect;
			return local.x >= r.xMin + offset.x && local.x <= r.xMax - offset.z
				&& local.y >= r.yMin + offset.y && local.y <= r.yMax - offset.w;
		}
	}
}
