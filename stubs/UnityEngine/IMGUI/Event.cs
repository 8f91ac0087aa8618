// Stands in for Unity's UnityEngine.Event: the IMGUI event being processed; outside IMGUI (always, here) there is none.
namespace UnityEngine
{
	public class Event
	{
		/// <summary>The event being processed, or null when no IMGUI event is.</summary>
		public static Event current { get; private set; }

		public bool shift;
	}
}
