using UnityEngine;

/// <summary>
/// The personal vehicle item. While it is on the toolbar (PlayerToolbar marks its PersonalVehicle
/// equipped) a long press of interact gets the player into the vehicle and a long press of cancel
/// out of it (PlayerFirstPersonController.ToggleVehicle); selected, the vehicle is held out.
/// </summary>
[CreateAssetMenu(fileName = "PersonalVehicleInfo_", menuName = "Resources/Equippable/Personal Vehicle Info")]
public class PersonalVehicleInfo : EquippableResourceInfo
{
	// Nothing to do here: getting in and out is the controller's, on interact and cancel, and being
	// on the toolbar is marked on the equipment by the toolbar itself.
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
