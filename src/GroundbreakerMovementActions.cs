/// <summary>
/// The movement input actions of the game, as the Input System generates them from the game's
/// action asset: the Player map, which is read while enabled.
/// </summary>
public class GroundbreakerMovementActions
{
	public class PlayerActions
	{
		public bool enabled { get; private set; }

		public void Enable()
		{
			enabled = true;
		}
	}

	public PlayerActions Player { get; } = new PlayerActions();
}
