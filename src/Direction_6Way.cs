/// <summary>
/// A direction along one of the three axes, or none.
/// </summary>
public enum Direction_6Way
{
	None,
	Forward,
	Back,
	Left,
	Right,
	Up,
	Down
}
