/*
 * Compares CraftingMethod values directly and hashes each by its integer value.
 */
using System.Collections.Generic;

public struct EnumComparerCraftingMethod : IEqualityComparer<CraftingMethod>
{
	public bool Equals(CraftingMethod x, CraftingMethod y)
	{
		return x == y;
	}

	public int GetHashCode(CraftingMethod obj)
	{
		return (int)obj;
	}
}
