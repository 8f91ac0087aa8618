/*
 * Save application is Set or Multiply; Set, at 0, is the default.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_SaveApplicationType
	{
		Set,
		Multiply
	}
}
