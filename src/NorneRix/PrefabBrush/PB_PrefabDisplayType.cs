/*
 * Prefab display is Icon or List; Icon is 0 and the default.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_PrefabDisplayType
	{
		Icon,
		List
	}
}
