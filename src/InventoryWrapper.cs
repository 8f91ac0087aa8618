/*
 * Owns the player's Inventory struct and links it back to itself, so the struct's player-only code
 * can read row counts and call the UI and equip hooks. InitWithDefaultSettings must run first: it
 * sizes the grid to the default rows, marks it as the player inventory and allocates the slots.
 * Queries and changes forward to myInv, save and load also carry the set of previously
 * auto-equipped resources, and encumbrance comes from the consolidated slot count.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class InventoryWrapper
{
	public Inventory myInv;

	/// <summary>
	/// The width is fixed by SLOTS_WIDE, and the height follows numRows, which the inventory's
	/// expansion methods raise.
	/// </summary>
	public Vector2Int tableDimensions => new Vector2Int(InventoryUIController.SLOTS_WIDE, numRows);
	public int numRows = InventoryUIController.PLAYER_NUM_ROWS_DEFAULT;
	protected HashSet<int> _previouslyEquippedResources = new HashSet<int>();

	public void InitWithDefaultSettings()
	{
		_previouslyEquippedResources = new HashSet<int>();

		numRows = InventoryUIController.PLAYER_NUM_ROWS_DEFAULT;
		myInv.slotSizeMode = Inventory.SlotSizeSettings.Default;
		myInv.numSlots     = InventoryUIController.SLOTS_WIDE * numRows;
		myInv.isPlayer     = true;
		myInv.myWrapper    = this;
		myInv.InitData();
	}

	/// <summary>
	/// Returns how many consolidated slots exceed the free allowance, never below zero: 12
	/// consolidated slots with 10 allowed gives 2. The cheat flag, or the Player_Encumbrance
	/// setting being true, makes the result 0.
	/// </summary>
	public int GetNumEncumberedSlots()
	{
		if (Player.instance.cheats.disableEncumbrance)
		{
			return 0;
		}
		if (GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.Player_Encumbrance))
		{
			return 0;
		}
		
		return Mathf.Clamp(myInv.numConsolidatedSlots - GameState.instance.nonEncumberedSlotsCount, 0, 999999);
	}

	public virtual void OnAddedResource(int resId)
	{
	}

	public virtual void OnRemovedResource(int resId)
	{
	}

	public virtual void RefreshUI()
	{
	}

	public bool HasResources(ResourceInfo info, int count)
	{
		return myInv.HasResources(info, count);
	}

	public bool HasResources(int resId, int count, List<NetworkInventorySlot> deltas = null)
	{
		return myInv.HasResources(resId, count, deltas);
	}

	public int GetResourceCount(int resId, bool useRemappedInfo = false)
	{
		return myInv.GetResourceCount(resId, useRemappedInfo);
	}

	public int GetResourceCount(ResourceInfo info, bool useRemappedInfo = false)
	{
		return myInv.GetResourceCount(info, useRemappedInfo);
	}

	public int TryRemoveResources(int resId, int count)
	{
		return myInv.TryRemoveResources(resId, count);
	}

	public int TryRemoveResources(ResourceInfo info, int count)
	{
		return myInv.TryRemoveResources(SaveState.GetIdForResInfo(info), count);
	}

	public bool CanAddResources(int resId, int numToAdd, List<NetworkInventorySlot> deltas = null)
	{
		return myInv.CanAddResources(resId, numToAdd, deltas);
	}

	public bool AddResources(int resId, int count)
	{
		return myInv.AddResources(resId, count);
	}

	public bool AddResources(ResourceInfo info, int count)
	{
		return myInv.AddResources(info, count);
	}

	public bool HasAnyOfResource(int resId)
	{
		return myInv.HasAnyOfResource(resId);
	}

	public bool HasAnyOfResource(ResourceInfo info)
	{
		return myInv.HasAnyOfResource(info);
	}

	/// <summary>Returns a list of every type of resource in this inventory</summary>
	/// <returns>List of every type of resource present</returns>
	public List<ResourceInfo> GetAllResourceTypes()
	{
		return myInv.GetAllResourceTypes();
	}

	public void ReadFromSave(in SaveState.PlayerSaveInfo saveInfo)
	{
		// The auto-equipped set is restored before the inventory is loaded, and the load rebuilds
		// the slots from scratch.
		_previouslyEquippedResources.Clear();
		for (var i = 0; i < saveInfo.autoEquippedResources.Count; ++i)
			_previouslyEquippedResources.Add(saveInfo.autoEquippedResources[i]);

		myInv.ReadFromSave(in saveInfo.inventory);
	}

	public void WriteToSave(ref SaveState.PlayerSaveInfo saveInfo)
	{
		saveInfo.autoEquippedResources = new List<int>(_previouslyEquippedResources);
		saveInfo.inventory             = myInv.WriteToSave();
	}

	public void SortAndConsolidate()
	{
		myInv.SortAndConsolidate();
	}
}
