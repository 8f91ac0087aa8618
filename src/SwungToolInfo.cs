using UnityEngine;

/// <summary>
/// A hand tool the arms swing while use is held (pickaxe, shovel). Its animation events make the
/// equipment T strike; armsAnimation names the animator flags "&lt;name&gt;Out" (held out) and
/// "&lt;name&gt;On" (swinging).
/// </summary>
public abstract class SwungToolInfo<T> : EquippableResourceInfo where T : Equipment
{
	protected abstract string armsAnimation { get; }

	private T tool => Player.instance != null ? Player.instance.equipment.GetEquipment<T>(this) : null;

	private Animator armsAnimator => Player.instance.fpcontroller.armsAnimator;

	/// <summary>
	/// A press starts the swing at once; OnHold keeps it going.
	/// </summary>
	public override void OnPress()
	{
		SetSwinging(true);
	}

	/// <summary>
	/// The arms keep swinging while use is held; each swing's animation events hit once.
	/// </summary>
	public override void OnHold()
	{
		SetSwinging(true);
	}

	public override void OnRelease()
	{
		SetSwinging(false);
	}

	/// <summary>
	/// The arms take the tool out when it becomes the selected item.
	/// </summary>
	public override void OnSelect()
	{
		if (tool != null)
		{
			armsAnimator.SetBool(armsAnimation + "Out", true);
		}
	}

	public override void OnDeselect()
	{
		if (Player.instance == null)
		{
			return;
		}
		armsAnimator.SetBool(armsAnimation + "On", false);
		armsAnimator.SetBool(armsAnimation + "Out", false);
	}

	/// <summary>
	/// A tool put on the toolbar starts at rest; the arms take it out once it is selected.
	/// </summary>
	public override void OnEquip()
	{
		SetSwinging(false);
	}

	/// <summary>
	/// Taken off the toolbar: the arms put it away.
	/// </summary>
	public override void OnUnequip()
	{
		OnDeselect();
	}

	/// <summary>
	/// While selected the arms hold the tool out (also when its equipment registered after the
	/// selection), and a release that never reached OnRelease (use let go while a menu or erase
	/// mode held the input) still stops the swinging.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
		if (!isSelected || tool == null)
		{
			return;
		}
		armsAnimator.SetBool(armsAnimation + "Out", true);
		if (!InputHandler.instance.Use)
		{
			SetSwinging(false);
		}
	}

	private void SetSwinging(bool swinging)
	{
		if (tool == null)
		{
			return;
		}
		armsAnimator.SetBool(armsAnimation + "On", swinging);
	}
}
