/*
 * A drag modifies Position, Rotation or Scale; Position is the default.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_DragModType
	{
		Position,
		Rotation,
		Scale
	}
}
