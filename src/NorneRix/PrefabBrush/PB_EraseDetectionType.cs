/*
 * Erase detection works by Collision or Distance; Collision, at 0, is the default.
 */
namespace NorneRix.PrefabBrush {
	public enum PB_EraseDetectionType {
		Collision,
		Distance
	}
}
