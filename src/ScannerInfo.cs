using UnityEngine;

/// <summary>
/// The scanner item. The Scanner equipment turns itself on while selected; holding use scans the
/// aimed prop (Scanner.Use must be called every frame the button is held, or the scanner stops on
/// its next update), and letting go stops.
/// </summary>
[CreateAssetMenu(fileName = "ScannerInfo_", menuName = "Resources/Equippable/Scanner Info")]
public class ScannerInfo : EquippableResourceInfo
{
	private Scanner scanner => Player.instance != null ? Player.instance.equipment.GetEquipment<Scanner>(this) : null;

	/// <summary>
	/// Makes sure the scanner is on before the hold of the same frame scans with it. It does not
	/// scan itself: the press frame is also a hold frame, so that frame would count twice.
	/// </summary>
	public override void OnPress()
	{
		Scanner s = scanner;
		if (s != null && !s.isOn && s.equippedToToolbar)
		{
			s.TurnOn();
		}
	}

	public override void OnHold()
	{
		Scanner s = scanner;
		if (s != null)
		{
			s.Use();
		}
	}

	public override void OnRelease()
	{
		Scanner s = scanner;
		if (s != null)
		{
			s.StopUsing();
		}
	}

	public override void OnSelect()
	{
		Scanner s = scanner;
		if (s != null && !s.isOn && s.equippedToToolbar)
		{
			s.TurnOn();
		}
	}

	public override void OnDeselect()
	{
		TurnOffScanner();
	}

	/// <summary>
	/// Put on the toolbar the scanner stays off until it is selected.
	/// </summary>
	public override void OnEquip()
	{
		Scanner s = scanner;
		if (s != null && s.isOn && Player.instance.toolbar.selectedInfo != this)
		{
			s.TurnOff();
		}
	}

	public override void OnUnequip()
	{
		TurnOffScanner();
	}

	/// <summary>
	/// A scanner that is no longer the selected item stops scanning at once.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
		if (isSelected || Player.instance.toolbar.selectedInfo == this)
		{
			return;
		}
		TurnOffScanner();
	}

	private void TurnOffScanner()
	{
		Scanner s = scanner;
		if (s != null && s.isOn)
		{
			s.StopUsing();
			s.TurnOff();
		}
	}
}
