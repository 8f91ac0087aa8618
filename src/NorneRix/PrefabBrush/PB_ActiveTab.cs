/*
 * Five tool tabs, from About at 0 to PrefabErase at 4; About is the default.
 */
namespace NorneRix.PrefabBrush {
	public enum PB_ActiveTab {
		About,
		PrefabPaint,
		Settings,
		Saves,
		PrefabErase
	}
}
