using UnityEngine;

/// <summary>
/// The flashlight item. The Flashlight equipment takes itself out while it is the selected item on
/// the toolbar (its own update); pressing use switches its light: the arms flip the switch
/// (animator flag "flashlightOn") and their click event (AnimatorEventCallbacks.OnFlashlightClick
/// → Flashlight.OnClick) turns the light and the lens on or off.
/// </summary>
[CreateAssetMenu(fileName = "FlashlightInfo_", menuName = "Resources/Equippable/Flashlight Info")]
public class FlashlightInfo : EquippableResourceInfo
{
	private Flashlight flashlight => Player.instance != null ? Player.instance.equipment.GetEquipment<Flashlight>(this) : null;

	public override void OnPress()
	{
		Flashlight f = flashlight;
		if (f != null)
		{
			f.ToggleLight();
		}
	}

	// The rest has nothing to do: a switch acts once per press, and taking the flashlight out and
	// putting it away follow the toolbar selection in Flashlight's own update.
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
