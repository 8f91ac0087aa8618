/*
 * Replace group whose options each list several swap entries, one per machine or variant.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Resources/Nested Replace Group")]
public class NestedReplaceGroup : ReplaceGroup
{
	[Serializable]
	public class NestedReplaceOption : ReplaceOption
	{
		public SwapInfo[] SwapInfo;
	}

	public NestedReplaceOption[] ReplaceOptions;

	public override ReplaceOption[] Options => ReplaceOptions;

	public override bool GetSwapInfoForMachine(GenericMachineInstanceRef machine, int optionIndex, out SwapInfo swapInfo)
	{
		int uniqueId = machine.MyBuilderInfo.uniqueId;
		int variationIndex = machine.MyGridInfo.variationIndex;
		// Finds the position j of an entry matching the machine's id and variation in any option,
		// then returns the entry at j in the option at optionIndex. If nothing matches, it returns
		// false with a default entry.
		for (int i = 0; i < ReplaceOptions.Length; i++)
		{
			for (int j = 0; j < ReplaceOptions[i].SwapInfo.Length; j++)
			{
				if (ReplaceOptions[i].SwapInfo[j].DoesMatchMachine(uniqueId, variationIndex))
				{
					swapInfo = ReplaceOptions[optionIndex].SwapInfo[j];
					return true;
				}
			}
		}
		swapInfo = default(SwapInfo);
		return false;
	}
}
