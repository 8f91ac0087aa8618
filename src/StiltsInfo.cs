using UnityEngine;

/// <summary>
/// The hover pack item (the Stilts equipment). Worn, not held: while it is in the inventory
/// (Stilts.hasInInventory, GameState.CanUseHoverPack) a jump in the air raises the player to the
/// stilt height and holds them there, and a jump again lets go; so it is not put on the toolbar.
/// </summary>
[CreateAssetMenu(fileName = "StiltsInfo_", menuName = "Resources/Equippable/Stilts Info")]
public class StiltsInfo : EquippableResourceInfo
{
	public override bool isPassiveEquipment => true;

	// Nothing to do here: the pack is worked by the jump key in the player's controller, not by use.
	public override void OnPress()
	{
	}

	public override void OnHold()
	{
	}

	public override void OnEquip()
	{
	}

	public override void OnUnequip()
	{
	}

	public override void OnUpdate(bool isSelected)
	{
	}
}
