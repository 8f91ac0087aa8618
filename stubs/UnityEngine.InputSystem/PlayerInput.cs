// Stands in for Unity's Input System (UnityEngine.InputSystem.PlayerInput): no device is connected, so no control scheme is in use.
namespace UnityEngine.InputSystem
{
	/// <summary>A player's input. No device is paired here, so no control scheme is active and no action messages are sent.</summary>
	public class PlayerInput : MonoBehaviour
	{
		string m_CurrentControlScheme;

		/// <summary>The control scheme of the paired devices; null while no device is paired.</summary>
		public string currentControlScheme => m_CurrentControlScheme;
	}
}
