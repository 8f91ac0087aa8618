using UnityEngine;

/// <summary>
/// The replace tool item. Each press steps its ReplaceTool: over a machine with other options it
/// starts the selection box, and the next press swaps every machine in the box. The tool follows
/// the aim on its own while selected.
/// </summary>
[CreateAssetMenu(fileName = "ReplaceToolInfo_", menuName = "Resources/Equippable/Replace Tool Info")]
public class ReplaceToolInfo : EquippableResourceInfo
{
	private ReplaceTool replaceTool => Player.instance != null ? Player.instance.equipment.GetEquipment<ReplaceTool>(this) : null;

	public override void OnPress()
	{
		ReplaceTool tool = replaceTool;
		if (tool != null)
		{
			tool.OnPress();
		}
	}

	/// <summary>
	/// The box follows the aim every frame in ReplaceTool's own update; holding adds nothing.
	/// </summary>
	public override void OnHold()
	{
	}

	/// <summary>
	/// A box in progress is dropped when the tool is put away.
	/// </summary>
	public override void OnDeselect()
	{
		CancelReplace();
	}

	/// <summary>
	/// Put on the toolbar the tool starts with no box.
	/// </summary>
	public override void OnEquip()
	{
		CancelReplace();
	}

	public override void OnUnequip()
	{
		CancelReplace();
	}

	/// <summary>
	/// ReplaceTool's own update follows the aim and the selection; nothing more is needed per
	/// frame.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
	}

	private void CancelReplace()
	{
		ReplaceTool tool = replaceTool;
		if (tool != null && tool.State != ReplaceTool.EState.Inactive)
		{
			tool.CancelReplaceMode();
		}
	}
}
