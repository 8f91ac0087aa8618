// Stands in for Unity's Input System (UnityEngine.InputSystem.PlayerInput): a player's input that sends its actions' values as
// messages to its object; the keyboard and mouse are its control scheme once the mouse has moved.
namespace UnityEngine.InputSystem
{
	/// <summary>A player's input. No device is paired until the mouse moves (InputSystem.MoveMouse): then the scheme is the keyboard and mouse.</summary>
	public class PlayerInput : MonoBehaviour
	{
		string m_CurrentControlScheme;

		/// <summary>The control scheme of the paired devices; null while no device is paired.</summary>
		public string currentControlScheme => m_CurrentControlScheme;

		/// <summary>An action's new value from the mouse, sent to this object as On[action] (as a PlayerInput that sends messages does).</summary>
		internal void SendAction(string action, Vector2 value)
		{
			m_CurrentControlScheme = "KeyboardMouse";
			gameObject.SendMessage("On" + action, new InputValue(value), SendMessageOptions.DontRequireReceiver);
		}
	}
}
