/*
 * Replace group where each option holds one swap entry. When no display text or icon is set, an
 * option falls back to that entry's builder name and icon.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Resources/Simple Replace Group")]
public class SimpleReplaceGroup : ReplaceGroup
{
	[Serializable]
	public class SimpleReplaceOption : ReplaceOption
	{
		public SwapInfo SwapInfo;

		public override string GetDisplayName()
		{
			if (!string.IsNullOrEmpty(DisplayName))
			{
				return DisplayName;
			}
			return SwapInfo.ResourceInfo.GetDisplayName(SwapInfo.VariationIndex);
		}

		public override Sprite GetDisplayIcon()
		{
			if (!(DisplayIcon == null))
			{
				return DisplayIcon;
			}
			return SwapInfo.ResourceInfo.GetIcon(SwapInfo.VariationIndex);
		}
	}

	public SimpleReplaceOption[] ReplaceOptions;

	public override ReplaceOption[] Options => ReplaceOptions;

	public override bool GetSwapInfoForMachine(GenericMachineInstanceRef machine, int optionIndex, out SwapInfo swapInfo)
	{
		// The machine is ignored: the option at optionIndex always supplies the entry, and the
		// call always returns true.
		swapInfo = ReplaceOptions[optionIndex].SwapInfo;
		return true;
	}
}
