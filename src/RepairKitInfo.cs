using UnityEngine;

/// <summary>
/// The repair kit item, a consumable the RepairKit equipment uses up: one kit repairs one damaged
/// machine (RepairAction), or lets a damaged machine be erased (EraseMachineAction). Pressing use
/// swings the arms through the repair kit animation, whose events (OnRepairKitSwing,
/// OnRepairKitUse) make the RepairKit equipment swing and repair the machine it aims at; once the
/// last kit is used up (RepairKit.ConsumeOne, RepairAction.HandleResponse) OnUnequip puts it away.
/// </summary>
[CreateAssetMenu(fileName = "RepairKitInfo_", menuName = "Resources/Equippable/Repair Kit Info")]
public class RepairKitInfo : SwungToolInfo<RepairKit>
{
	protected override string armsAnimation => "repairKit";
}
