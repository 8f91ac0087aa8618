// Stands in for Unity's Input System (UnityEngine.InputSystem.InputSystem): global settings, and the mouse, whose motion only a
// test's or try's own call sets (MoveMouse); nothing in the program moves it.
namespace UnityEngine.InputSystem
{
	public static class InputSystem
	{
		/// <summary>How often devices are sampled, per second. Held; nothing here is sampled.</summary>
		public static float pollingFrequency = 60f;

		static Vector2 s_MouseDelta;

		/// <summary>
		/// Moves the mouse by delta a frame (pixels, x to the right, y up), kept until moved again; a zero delta stops it (a test's
		/// or try's own call: the device's part). Every active PlayerInput gets the Look action's new value as its object's OnLook
		/// message.
		/// </summary>
		public static void MoveMouse(Vector2 delta)
		{
			s_MouseDelta = delta;
			foreach (PlayerInput player in Object.FindObjectsOfType<PlayerInput>())
				if (player.isActiveAndEnabled) player.SendAction("Look", look);
		}

		/// <summary>
		/// The Look action's value: the mouse's motion with y pointing down, as the game's look code takes it (it adds y to the
		/// view's pitch, which grows downward; its own reading of the pointer subtracts the pointer's y).
		/// </summary>
		internal static Vector2 look => new Vector2(s_MouseDelta.x, -s_MouseDelta.y);

		/// <summary>The mouse still, as when the loop starts.</summary>
		internal static void StopMouse() { s_MouseDelta = Vector2.zero; }
	}
}
