/// <summary>
/// A direction in the plane of a menu or a face, or none.
/// </summary>
public enum Direction_4Way
{
	None,
	Left,
	Right,
	Up,
	Down
}
