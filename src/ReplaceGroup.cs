/*
 * Base asset for a group of machine replacement options. Subclasses supply the options and map a
 * machine plus an option index to a swap entry naming a builder and a variation. A machine belongs
 * to the group when its builder info references this asset.
 */
using System;
using UnityEngine;

public abstract class ReplaceGroup : ScriptableObject
{
	[Serializable]
	public struct SwapInfo
	{
		public BuilderInfo ResourceInfo;

		public int VariationIndex;

		public SwapInfo(BuilderInfo builderInfo, int variationIndex)
		{
			ResourceInfo = builderInfo;
			VariationIndex = variationIndex;
		}

		public override int GetHashCode()
		{
			if (ResourceInfo != null)
			{
				// With uniqueId 12 and variation 3 the hash is 1200003; a missing builder gives
				// -100.
				return ResourceInfo.uniqueId * 100000 + VariationIndex;
			}
			return -100;
		}

		public bool DoesMatchMachine(int machineUniqueId, int variantIndex)
		{
			if (ResourceInfo.uniqueId == machineUniqueId)
			{
				// A variation index of -1 matches any variant of the machine.
				if (VariationIndex != -1)
				{
					return VariationIndex == variantIndex;
				}
				return true;
			}
			return false;
		}

		public bool IsAvailableToPlayer()
		{
			// The checks run in order: an unavailable specific variant fails first, then one held
			// in inventory passes. After that the unlock's active state decides, and with no
			// unlock the entry passes.
			if (VariationIndex != -1 && !TechTreeState.instance.IsVariantAvailable(ResourceInfo, VariationIndex))
			{
				return false;
			}
			if (Player.instance.inventory.HasResources(ResourceInfo.uniqueId, 1))
			{
				return true;
			}
			if (ResourceInfo.unlock != null)
			{
				return ResourceInfo.unlock.isActive;
			}
			return true;
		}
	}

	[Serializable]
	public abstract class ReplaceOption
	{
		[Tooltip("Displayed in the UI (after localisation).\nCan be left empty for Simple replace groups which will use the swap info machine and variant.")]
		public string DisplayName;

		[Tooltip("Displayed in the UI.\nCan be left empty for Simple replace groups which will use the swap info machine and variant.")]
		public Sprite DisplayIcon;

		public virtual string GetDisplayName()
		{
			return DisplayName;
		}

		public virtual Sprite GetDisplayIcon()
		{
			return DisplayIcon;
		}
	}

	public abstract ReplaceOption[] Options { get; }

	public abstract bool GetSwapInfoForMachine(GenericMachineInstanceRef machine, int optionIndex, out SwapInfo swapInfo);

	public bool DoesMatchMachine(GenericMachineInstanceRef machineRef)
	{
		return machineRef.MyBuilderInfo.replaceGroup == this;
	}
}
