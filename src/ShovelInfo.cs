using UnityEngine;

/// <summary>
/// The shovel item. Holding use swings the arms through the shovel animation, whose events
/// (AnimatorEventCallbacks.OnShovelSwing and OnShovelImpact) make the Shovel equipment dig a load
/// or put it back; strength is how hard a voxel it can dig.
/// </summary>
[CreateAssetMenu(fileName = "ShovelInfo_", menuName = "Resources/Equippable/Shovel Info")]
public class ShovelInfo : EquippableResourceInfo
{
	[Header("Shovel")]
	[Tooltip("Strength of each dig, against a voxel's hardness.")]
	public int strength = 1;

	private Shovel shovel => Player.instance != null ? Player.instance.equipment.GetEquipment<Shovel>(this) : null;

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
	/// The arms take the shovel out when it becomes the selected item.
	/// </summary>
	public override void OnSelect()
	{
		if (shovel != null)
		{
			armsAnimator.SetBool("shovelOut", true);
		}
	}

	public override void OnDeselect()
	{
		if (Player.instance == null)
		{
			return;
		}
		armsAnimator.SetBool("shovelOn", false);
		armsAnimator.SetBool("shovelOut", false);
	}

	/// <summary>
	/// A shovel put on the toolbar starts at rest; the arms take it out once it is selected.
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
	/// While selected the arms hold the shovel out (also when its equipment registered after the
	/// selection), and a release that never reached OnRelease (use let go while a menu or erase
	/// mode held the input) still stops the swinging.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
		if (!isSelected || shovel == null)
		{
			return;
		}
		armsAnimator.SetBool("shovelOut", true);
		if (!InputHandler.instance.Use)
		{
			SetSwinging(false);
		}
	}

	private void SetSwinging(bool swinging)
	{
		if (shovel == null)
		{
			return;
		}
		armsAnimator.SetBool("shovelOn", swinging);
	}
}
