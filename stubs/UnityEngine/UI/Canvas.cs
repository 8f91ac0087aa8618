// Stands in for Unity's UnityEngine.Canvas (holds its settings; draws nothing).
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay,
		WorldSpace
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public int sortingOrder;
	}
}
