/*
 * Six axis directions: Up and Down, Left and Right, Forward and Backward.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_Direction
	{
		Up,
		Down,
		Left,
		Right,
		Forward,
		Backward
	}
}
