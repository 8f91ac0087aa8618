/// <summary>
/// Converts a research tier flag to the index of its lowest set bit. ALL_TIERS gives 16, and NONE
/// or a value with no set bit logs an error and gives -1.
/// </summary>
public static class Extension_TechTree
{
	public static int ToIndex(this TechTreeState.ResearchTier tier)
	{
		if (tier == TechTreeState.ResearchTier.ALL_TIERS)
		{
			return 16;
		}
		if (tier != TechTreeState.ResearchTier.NONE)
		{
			for (int i = 0; i < 32; i++)
			{
				// When several bits are set the lowest one wins, so a value of 6 (binary 110)
				// gives 1.
				if ((1 << i & (int)tier) > 0)
				{
					return i;
				}
			}
		}
		UnityEngine.Debug.LogError(string.Format("Couldn't find tier index for {0}({1})", tier, (int)tier));
		return -1;
	}
}
