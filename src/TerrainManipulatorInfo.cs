using UnityEngine;

/// <summary>
/// The terrain manipulator item. Holding use digs or builds with the TerrainManipulator's current
/// mode (TerrainManipulator.Use must be called every frame the button is held, or it stops on its
/// next update); the menu key opens the mode and size picker, and the current mode reads its own
/// special inputs.
/// </summary>
[CreateAssetMenu(fileName = "TerrainManipulatorInfo_", menuName = "Resources/Equippable/Terrain Manipulator Info")]
public class TerrainManipulatorInfo : EquippableResourceInfo
{
	/// <summary>
	/// The last frame the tool was refreshed, so an item in several slots refreshes once.
	/// </summary>
	[System.NonSerialized]
	private int lastRefreshFrame = -1;

	private TerrainManipulator manipulator => Player.instance != null ? Player.instance.equipment.GetEquipment<TerrainManipulator>(this) : null;

	/// <summary>
	/// Makes sure the tool is on before the hold of the same frame uses it. It does not use it
	/// itself: the press frame is also a hold frame, so that frame would dig twice.
	/// </summary>
	public override void OnPress()
	{
		TerrainManipulator tm = manipulator;
		if (tm != null && !tm.isOn && tm.equippedToToolbar)
		{
			tm.TurnOn();
		}
	}

	public override void OnHold()
	{
		TerrainManipulator tm = manipulator;
		if (tm != null)
		{
			tm.Use();
		}
	}

	public override void OnRelease()
	{
		TerrainManipulator tm = manipulator;
		if (tm != null)
		{
			tm.StopUsing();
		}
	}

	public override void OnSelect()
	{
		TerrainManipulator tm = manipulator;
		if (tm != null && !tm.isOn && tm.equippedToToolbar)
		{
			tm.TurnOn();
		}
	}

	public override void OnDeselect()
	{
		TurnOffManipulator();
	}

	/// <summary>
	/// Put on the toolbar the tool stays off until it is selected.
	/// </summary>
	public override void OnEquip()
	{
		TerrainManipulator tm = manipulator;
		if (tm != null && tm.isOn && Player.instance.toolbar.selectedInfo != this)
		{
			tm.TurnOff();
		}
	}

	public override void OnUnequip()
	{
		TurnOffManipulator();
	}

	/// <summary>
	/// Refreshes the current mode's aim markers and the gears on every frame the tool is on the
	/// active row (the mode hides its markers while the tool is not active). The same item in
	/// several slots is refreshed once a frame.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
		TerrainManipulator tm = manipulator;
		if (tm == null || lastRefreshFrame == Time.frameCount)
		{
			return;
		}
		lastRefreshFrame = Time.frameCount;
		tm.Refresh();
	}

	/// <summary>
	/// The menu key stops the tool and opens the mode and size picker (which refuses, with an
	/// error sound, when there is nothing to pick); other keys go to the current mode. Input taken
	/// here skips this frame's use.
	/// </summary>
	public override bool ProcessSpecialInput()
	{
		TerrainManipulator tm = manipulator;
		if (tm == null || !tm.isActive)
		{
			return false;
		}
		if (InputHandler.instance.TM_OpenMenu && UIManager.instance.moleUI != null)
		{
			tm.StopUsing();
			UIManager.instance.moleUI.Open();
			return true;
		}
		return tm.ProcessSpecialInput();
	}

	private void TurnOffManipulator()
	{
		TerrainManipulator tm = manipulator;
		if (tm != null && tm.isOn)
		{
			tm.StopUsing();
			tm.TurnOff();
		}
	}
}
