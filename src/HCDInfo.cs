using UnityEngine;

/// <summary>
/// A communicator item. Its HCD equipment lights up with the voice of this item's speaker while
/// that speaker's dialogue is shown, and is held out while the item is selected.
/// </summary>
[CreateAssetMenu(fileName = "HCDInfo_", menuName = "Resources/Equippable/HCD Info")]
public class HCDInfo : EquippableResourceInfo
{
	[Header("HCD")]
	[Tooltip("Whose voice this communicator glows with.")]
	public NarrativeEntryData.Speaker speaker = NarrativeEntryData.Speaker.Sparks;

	private HCD hcd => Player.instance != null ? Player.instance.equipment.GetEquipment<HCD>(this) : null;

	/// <summary>
	/// The communicator has no use action: pressing use only brings it out if it is not out yet.
	/// </summary>
	public override void OnPress()
	{
		TurnOnIfSelected();
	}

	/// <summary>
	/// Nothing to do while use is held; the glow follows the dialogue, not the button.
	/// </summary>
	public override void OnHold()
	{
	}

	public override void OnSelect()
	{
		TurnOnIfSelected();
	}

	public override void OnDeselect()
	{
		HCD h = hcd;
		if (h != null && h.isOn)
		{
			h.TurnOff();
		}
	}

	public override void OnEquip()
	{
		TurnOnIfSelected();
	}

	public override void OnUnequip()
	{
		OnDeselect();
	}

	/// <summary>
	/// Another row or slot selected puts the communicator away.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
		if (!isSelected && Player.instance.toolbar.selectedInfo != this)
		{
			OnDeselect();
		}
	}

	private void TurnOnIfSelected()
	{
		HCD h = hcd;
		if (h != null && !h.isOn && h.equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == this)
		{
			h.TurnOn();
		}
	}
}
