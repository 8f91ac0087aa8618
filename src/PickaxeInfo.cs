using UnityEngine;

/// <summary>
/// The pickaxe item. Holding use swings the arms through the pickaxe animation, whose events
/// (AnimatorEventCallbacks.OnPickaxeSwing and OnPickaxeImpact) make the Pickaxe equipment swing and
/// strike; digPower and machineTier are how hard and how high a tier it mines.
/// </summary>
[CreateAssetMenu(fileName = "PickaxeInfo_", menuName = "Resources/Equippable/Pickaxe Info")]
public class PickaxeInfo : EquippableResourceInfo
{
	[Header("Pickaxe")]
	[Tooltip("Strength of each hit, against a voxel's or a prop's hardness.")]
	public int digPower = 1;

	[Tooltip("The highest ore mining tier this pickaxe can mine.")]
	public int machineTier = 1;

	private Pickaxe pickaxe => Player.instance != null ? Player.instance.equipment.GetEquipment<Pickaxe>(this) : null;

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
	/// The arms take the pickaxe out when it becomes the selected item.
	/// </summary>
	public override void OnSelect()
	{
		if (pickaxe != null)
		{
			armsAnimator.SetBool("pickaxeOut", true);
		}
	}

	public override void OnDeselect()
	{
		if (Player.instance == null)
		{
			return;
		}
		armsAnimator.SetBool("pickaxeOn", false);
		armsAnimator.SetBool("pickaxeOut", false);
	}

	/// <summary>
	/// A pickaxe put on the toolbar starts at rest; the arms take it out once it is selected.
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
	/// While selected the arms hold the pickaxe out (also when its equipment registered after the
	/// selection), and a release that never reached OnRelease (use let go while a menu or erase
	/// mode held the input) still stops the swinging.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
		if (!isSelected || pickaxe == null)
		{
			return;
		}
		armsAnimator.SetBool("pickaxeOut", true);
		if (!InputHandler.instance.Use)
		{
			SetSwinging(false);
		}
	}

	private void SetSwinging(bool swinging)
	{
		if (pickaxe == null)
		{
			return;
		}
		armsAnimator.SetBool("pickaxeOn", swinging);
	}
}
