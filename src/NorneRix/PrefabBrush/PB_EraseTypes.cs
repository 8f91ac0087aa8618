/*
 * Erase targets are PrefabsInBrush or PrefabsInBounds; PrefabsInBrush is the default.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_EraseTypes
	{
		PrefabsInBrush,
		PrefabsInBounds
	}
}
