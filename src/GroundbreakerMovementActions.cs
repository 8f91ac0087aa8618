using UnityEngine.InputSystem;

/// <summary>
/// The movement input actions of the game, as the Input System generates them from the game's
/// action asset: the Player map with its Look action, read while the map is enabled.
/// </summary>
public class GroundbreakerMovementActions
{
	public class PlayerActions
	{
		private readonly InputActionMap m_Map = new InputActionMap("Player");

		public PlayerActions()
		{
			Look = m_Map.AddAction("Look");
		}

		public InputAction Look { get; }

		public void Enable()
		{
			m_Map.Enable();
		}
	}

	public PlayerActions Player { get; } = new PlayerActions();
}
