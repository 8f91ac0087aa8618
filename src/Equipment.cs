/*
 * Base for held player items: Start registers the item with the player's equipment, and each frame
 * Update skips while no Player exists, otherwise it shows mainObj only while isActive and then
 * runs the subclass's OnUpdate.
 */
using UnityEngine;

public abstract class Equipment : MonoBehaviour
{
	[SerializeField]
	protected EquippableResourceInfo _info;

	[SerializeField]
	protected GameObject mainObj;

	protected bool _equippedToToolbar;

	public EquippableResourceInfo info => _info;

	public virtual bool equippedToToolbar
	{
		get { return _equippedToToolbar; }
		set { _equippedToToolbar = value; }
	}
	public virtual bool isActive
	{
		get { return info != null && equippedToToolbar && Player.instance.toolbar.selectedInfo == info;}
	}

	protected virtual void Awake()
	{
		equippedToToolbar = false;
	}

	protected virtual void Start()
	{
		Player.instance.equipment.RegisterEquipment(this);
	}

	protected virtual void Update()
	{
		if (Player.instance == null)
		{
			return;
		}

		mainObj.SetActive(isActive);
		OnUpdate();
	}

	protected abstract void OnUpdate();
}
