using UnityEngine;

/// <summary>
/// The repair kit item, a consumable the RepairKit equipment uses up: one kit repairs one damaged
/// machine (RepairAction), or lets a damaged machine be erased (EraseMachineAction). The kit's use
/// is driven by the arms' animation events (OnRepairKitSwing, OnRepairKitUse), so the item itself
/// does nothing on press or hold.
/// </summary>
[CreateAssetMenu(fileName = "RepairKitInfo_", menuName = "Resources/Equippable/Repair Kit Info")]
public class RepairKitInfo : EquippableResourceInfo
{
	public override void OnPress()
	{
	}

	public override void OnHold()
	{
	}

	public override void OnEquip()
	{
	}

	/// <summary>
	/// Called once the last kit is used up (RepairKit.ConsumeOne, RepairAction.HandleResponse).
	/// </summary>
	public override void OnUnequip()
	{
	}

	public override void OnUpdate(bool isSelected)
	{
	}
}
