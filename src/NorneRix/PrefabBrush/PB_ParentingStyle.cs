/*
 * Five parenting styles, from None at 0 to RoundRobin at 4; None is the default.
 */
namespace NorneRix.PrefabBrush
{
	public enum PB_ParentingStyle
	{
		None,
		Surface,
		SingleParent,
		ClosestFromList,
		RoundRobin,
	}
}
