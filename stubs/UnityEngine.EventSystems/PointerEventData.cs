// Stands in for Unity's UnityEngine.EventSystems (PointerEventData: which pointer button an event is for).
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem)
		{
		}

		public InputButton button { get; set; }
	}
}
