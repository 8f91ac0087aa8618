/*
 * Holds stilt tuning values and an on or off flag for other code to read. ActivateStilts and
 * DeactivateStilts flip the flag and only log when it is already in the requested state. The
 * per-frame update does nothing.
 */
using UnityEngine;

public class Stilts : Equipment
{
	public float stiltHeight
	{
		get
		{
			return this._stiltHeight;
		}
	}

	public float raiseSpeed
	{
		get
		{
			return this._raiseSpeed;
		}
	}

	public float stiltThresholdClose
	{
		get
		{
			return this._stiltThresholdClose;
		}
	}

	public float stiltThresholdFar
	{
		get
		{
			return this._stiltThresholdFar;
		}
	}

	public bool active
	{
		get
		{
			return this._active;
		}
	}

	public bool hasInInventory
	{
		get
		{
			// Checks the player's inventory for this equipment's own info resource.
			return Player.instance.inventory.HasAnyOfResource(this.info);
		}
	}

	protected override void OnUpdate()
	{
	}

	public void ActivateStilts()
	{
		if (!this.active)
		{
			this._active = true;
			return;
		}
		Debug.Log("Stilts are already active");
	}

	public void DeactivateStilts()
	{
		if (this.active)
		{
			this._active = false;
			return;
		}
		Debug.Log("Stilts are already inactive");
	}

	[SerializeField]
	private float _stiltHeight = 3f;

	[SerializeField]
	private float _raiseSpeed = 5f;

	[SerializeField]
	private float _stiltThresholdClose = 0.2f;

	[SerializeField]
	private float _stiltThresholdFar = 2.2f;

	private bool _active;
}
