// Stands in for Unity's Input System (UnityEngine.InputSystem.InputSystem): global settings; no device to poll.
namespace UnityEngine.InputSystem
{
	public static class InputSystem
	{
		/// <summary>How often devices are sampled, per second. Held; there is no device to sample.</summary>
		public static float pollingFrequency = 60f;
	}
}
