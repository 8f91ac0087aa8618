/*
 * Abstract base for resources the player can equip. It exposes inspector-set flags and duration
 * settings as read-only properties and keeps a writable remaining duration. Subclasses must supply
 * the press, hold, equip, unequip and per-update hooks, while release, select, deselect and
 * special input default to doing nothing.
 */
using UnityEngine;

public abstract class EquippableResourceInfo : ResourceInfo
{
	[Header("Equippable Vars")]
	[SerializeField]
	private bool _consumable;

	[SerializeField]
	protected bool _placeable;

	[SerializeField]
	protected bool _useLastHit;

	[SerializeField]
	protected bool _powered;

	[SerializeField]
	protected bool _usable;

	[SerializeField]
	protected bool _hasDuration;

	[SerializeField]
	protected float _duration;

	/// <summary>
	/// Not serialized and not set here; callers read and write it through durationLeft.
	/// </summary>
	protected float _durationLeft;

	public virtual bool isPassiveEquipment => false;

	/// <summary>
	/// True when the concrete subclass also implements IVariationsResourceInfo.
	/// </summary>
	public bool hasVariations => this is IVariationsResourceInfo;

	public override bool equippable => true;

	public bool consumable => _consumable;

	public bool placeable => _placeable;

	public bool useLastHit => _useLastHit;

	public bool powered => _powered;

	public bool usable => _usable;

	public bool hasDuration => _hasDuration;

	public float duration => _duration;

	public float durationLeft
	{
		get
		{
			return _durationLeft;
		}
		set
		{
			_durationLeft = value;
		}
	}

	public abstract void OnPress();

	public abstract void OnHold();

	public abstract void OnEquip();

	public abstract void OnUnequip();

	public abstract void OnUpdate(bool isSelected);

	public virtual void OnRelease()
	{
	}

	public virtual void OnSelect()
	{
	}

	public virtual void OnDeselect()
	{
	}

	public virtual bool ProcessSpecialInput()
	{
		return false;
	}
}
