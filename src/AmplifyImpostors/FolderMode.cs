/*
 * Chooses a folder relative to a prefab or a global one; RelativeToPrefab is the default.
 */
namespace AmplifyImpostors
{
	public enum FolderMode
	{
		RelativeToPrefab,
		Global
	}
}
