/*
 * Scale modes None, SingleValue and MultiAxis, numbered 0 to 2.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_ScaleType
	{
		None,
		SingleValue,
		MultiAxis
	}
}
