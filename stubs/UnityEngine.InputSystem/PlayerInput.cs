// Stands in for Unity's Input System (UnityEngine.InputSystem.PlayerInput): no device is connected; the control scheme in use is what a test's or try's own call pairs.
namespace UnityEngine.InputSystem
{
	/// <summary>A player's input. No device is paired until a test's or try's own call pairs a control scheme's; no action messages are sent.</summary>
	public class PlayerInput : MonoBehaviour
	{
		string m_CurrentControlScheme;

		/// <summary>The control scheme of the paired devices; null while no device is paired.</summary>
		public string currentControlScheme => m_CurrentControlScheme;

		/// <summary>Pairs the devices of that control scheme (null: none), as a player taking them up would (the device's part; nothing in the program calls it).</summary>
		public void SwitchCurrentControlScheme(string controlScheme) { m_CurrentControlScheme = controlScheme; }
	}
}
