/*
 * Holds a grid of resource stacks as a value-type inventory and implements adding, removing,
 * querying, sorting and saving over it. Adds flow from AddResourcesWithGrouping or
 * AddResourcesToSlot through AddResourcesToSlotHelper, AddForInventory and AddInternal. Removals
 * go through RemoveResourcesFromSlotHelper and RemoveForInventory. Both paths call MarkTypeChange
 * when an unassigned slot gains a type or an emptied slot loses it, and that call also resets the
 * slot's maxStack according to slotSizeMode. When isPlayer is set, the grid grows by whole rows of
 * myWrapper and each change is reported through the wrapper's OnAddedResource, OnRemovedResource
 * and RefreshUI. Because Inventory is a struct, callers must change the stored instance and not a
 * copy, and myStacks must be allocated by InitData, ReadFromSave or CopyFrom before any slot is
 * touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

[Serializable]
public struct Inventory
{
	/// <summary>The inventory index the menus and grids use for the player's own inventory (the Player = -1 of their index enums).</summary>
	public const int PLAYER_INV_IND = -1;

	/// <summary>
	/// Back-reference to the owning wrapper, assigned by InventoryWrapper.InitWithDefaultSettings
	/// and excluded from serialization. It is read for row counts and UI callbacks on the
	/// player-only paths.
	/// </summary>
	[NonSerialized]
	public InventoryWrapper myWrapper;

	/// <summary>
	/// Cap applied to every slot in FixedOverride mode; CanAddResources also treats it as the size
	/// of an empty slot in that mode.
	/// </summary>
	public int maxStackSize;
	/// <summary>
	/// Enables the player-only behaviour: row expansion when slots run out, consolidated-slot
	/// counting, and wrapper notifications after adds and removes.
	/// </summary>
	public bool isPlayer;

	/// <summary>
	/// Per-slot caps for PerSlotOverride mode, indexed like myStacks; -1 means the slot falls back
	/// to the resource's own maxStackCount.
	/// </summary>
	public int[] customSlotOverrides;
	public ResourceStack[] myStacks;

	public int numSlots;
	
	/// <summary>
	/// How many slots the player's contents would fill if every type were packed into full stacks;
	/// UpdateConsolidatedNumSlots sets it and InventoryWrapper reads it for encumbrance.
	/// </summary>
	public int numConsolidatedSlots;
	
	public SlotSizeSettings slotSizeMode;

	public bool isEmpty => IsEmpty();

	/// <summary>
	/// InitData discards the current stacks first, so the saved stacks are laid into a blank grid
	/// instead of being merged with existing contents.
	/// </summary>
	public void ReadFromSave(in SaveState.InventorySaveInfo saveInfo)
	{
		InitData();
		ReadFromSaveWithoutClear(in saveInfo);
	}

	/// <summary>
	/// Requires customSlotOverrides to be allocated, as in PerSlotOverride mode. If the slot
	/// already holds more than the new cap, an error is logged and the excess is discarded: a slot
	/// of 40 set to 25 keeps 25.
	/// </summary>
	public void SetCustomStackSizeForSlot(int slotNum, int newSlotSetSize)
	{
		customSlotOverrides[slotNum] = newSlotSetSize;
		myStacks[slotNum].maxStack   = newSlotSetSize;
		if (!myStacks[slotNum].isEmpty && myStacks[slotNum].count > newSlotSetSize)
		{
			Debug.LogError(string.Format("Trying to set slot {0} to max size of {1} but already have {2} of {3}", slotNum,
				newSlotSetSize, myStacks[slotNum].count, myStacks[slotNum].info));
			myStacks[slotNum].count = newSlotSetSize;
		}
	}

	public void ReadFromSaveWithoutClear(in SaveState.InventorySaveInfo saveInfo)
	{
		// Player inventories grow a row at a time until every saved index fits. Other inventories
		// keep their size, and AddResourcesToSlotHelper ignores saved stacks whose index lies
		// outside the grid.
		if (isPlayer)
			while (saveInfo.stacks.Count > numSlots)
				ExpandInventoryForPlayer();

		for (int i = 0; i < saveInfo.stacks.Count; i++)
		{
			var oldStackInfo = saveInfo.stacks[i];
			// Each saved stack returns to the slot with the same index, so gaps in the saved list
			// survive the round trip; on a player inventory every restored slot also fires the add
			// callbacks.
			AddResourcesToSlot(oldStackInfo.resourceID, i, out _, oldStackInfo.count, false);
		}
	}

	public SaveState.InventorySaveInfo WriteToSave()
	{
		var inventory = new SaveState.InventorySaveInfo();
		foreach (var stack in myStacks) inventory.stacks.Add(new SaveState.InventorySaveInfo.ResourceStackSaveInfo(stack));

		// Only trailing unassigned entries are trimmed; interior gaps stay so that slot positions
		// can be restored by index.
		while (inventory.stacks.Count > 0 && inventory.stacks[inventory.stacks.Count - 1].resourceID == ResourceInfo.UNASSIGNED)
			inventory.stacks.RemoveAt(inventory.stacks.Count - 1);

		return inventory;
	}

	/// <summary>
	/// Takes the slot size settings, the stack contents and, in PerSlotOverride mode, the per-slot
	/// caps from inv; isPlayer and myWrapper keep their current values. Arrays are resized only
	/// when the slot count differs, so an equal-sized inventory is overwritten in place.
	/// </summary>
	public void CopyFrom(ref Inventory inv)
	{
		bool numSlotsChanged = numSlots != inv.numSlots;

		slotSizeMode     = inv.slotSizeMode;
		maxStackSize     = inv.maxStackSize;

		if (numSlotsChanged)
		{
			numSlots = inv.numSlots;

			if (myStacks == null)
				myStacks = new ResourceStack[numSlots];
			else
				Array.Resize(ref myStacks, numSlots);
		}
			
		// ResourceStack elements are copied by value, so later changes to inv's slots do not
		// appear in this inventory.
		inv.myStacks.CopyTo(myStacks, 0);

		if (slotSizeMode == SlotSizeSettings.PerSlotOverride)
		{
			if (customSlotOverrides == null)
				customSlotOverrides = new int[numSlots];
			else if (numSlotsChanged)
				Array.Resize(ref customSlotOverrides, numSlots);

			inv.customSlotOverrides.CopyTo(customSlotOverrides, 0);
		}
	}

	/// <summary>
	/// Allocates a fresh myStacks of numSlots entries, dropping any previous contents.
	/// </summary>
	public void InitData()
	{
		// For custom slot sizes
		// if PerSlotOverride, but un-initialized
		if (slotSizeMode == SlotSizeSettings.PerSlotOverride && customSlotOverrides == null)
		{
			customSlotOverrides = new int[numSlots];
			// Default to unposessed
			for (int i = 0; i < numSlots; i++)
				customSlotOverrides[i] = -1;
		}

		// FixedOverride stacks get their cap before InitAsEmpty, which receives false for them and
		// true for the other modes. Those other modes get real caps from MarkTypeChange when a
		// type is assigned.
		bool initWithDefaultValues = slotSizeMode != SlotSizeSettings.FixedOverride;

		myStacks = new ResourceStack[numSlots];
		for (int i = 0; i < numSlots; i++)
		{
			if (!initWithDefaultValues)
				myStacks[i].maxStack = maxStackSize;

			myStacks[i].InitAsEmpty(initWithDefaultValues);
		}
	}

	public void SetFixedMaxStackSize(int newStackSize)
	{
		slotSizeMode = SlotSizeSettings.FixedOverride;
		maxStackSize = newStackSize;
		for (int i = 0; i < numSlots; i++) myStacks[i].maxStack = newStackSize;
	}

	/// <summary>
	/// Totals each resource type, then counts how many full stacks it would need: 250 of a type
	/// whose maxStackCount is 100 counts as ceil(2.5) = 3 slots. The sum over all types becomes
	/// numConsolidatedSlots. Non-player inventories skip this work.
	/// </summary>
	public void UpdateConsolidatedNumSlots()
	{
		if (!isPlayer) return;

		var numItemsDic = new Dictionary<int, int>();

		for (int i = 0; i < numSlots; ++i)
		{
			int type = myStacks[i].id;
			if (type >= 0)
			{
				int num;
				if (!numItemsDic.TryGetValue(type, out num))
					num = 0;
				numItemsDic[type] = num + myStacks[i].count;
			}
		}

		// An inventory that was emptied has no consolidated slots.
		if (numItemsDic.Count == 0)
		{
			numConsolidatedSlots = 0;
			return;
		}

		var tempUniqueResources = new List<ResourceInfo>();
		foreach (int type in numItemsDic.Keys)
			tempUniqueResources.Add(SaveState.GetResInfoFromId(type));

		int numConsolidated = 0;
		for (int i = 0; i < tempUniqueResources.Count; ++i)
			numConsolidated +=
				WELVEREL_Utils.CeilToInt((float) numItemsDic[tempUniqueResources[i].uniqueId] /
				                    tempUniqueResources[i].maxStackCount);
		numConsolidatedSlots = numConsolidated;
	}

	/// <summary>
	/// Regroups the contents into as few stacks as possible, ordered by ResourceInfoSorter, with
	/// the empty slots moved to the end. Only Default mode is allowed because the repacking uses
	/// each resource's maxStackCount as the stack size.
	/// </summary>
	public void SortAndConsolidate()
	{
		if (slotSizeMode != SlotSizeSettings.Default)
		{
			Debug.LogError("Can't sort inventory with custom stack sizes!");
			return;
		}

		var numItemsDic = new Dictionary<int, int>();

		for (int i = 0; i < numSlots; ++i)
		{
			int type = myStacks[i].id;
			if (type >= 0)
			{
				int num;
				if (!numItemsDic.TryGetValue(type, out num))
					num = 0;
				numItemsDic[type] = num + myStacks[i].count;
			}
		}

		if (numItemsDic.Count == 0) return;

		var tempUniqueResources = new List<ResourceInfo>();
		foreach (int type in numItemsDic.Keys)
			tempUniqueResources.Add(SaveState.GetResInfoFromId(type));

		// Sort by Y (dex), X (dex), level, name, stack size
		tempUniqueResources.Sort(new ResourceInfo.ResourceInfoSorter());

		// Repacks each type into full stacks plus a remainder: 250 with a stack size of 100 takes
		// numRes through 150, 50 and -50, filling slots with 100, 100 and -50 + 100 = 50.
		int slot = 0;
		for (int inv = 0; inv < tempUniqueResources.Count; ++inv)
		{
			int stackSize             = tempUniqueResources[inv].maxStackCount;
			int resType               = tempUniqueResources[inv].uniqueId;
			int numRes                = numItemsDic[resType];
			while (numRes > 0)
			{
				numRes -= stackSize;
				myStacks[slot++].InitForStack(resType, numRes >= 0 ? stackSize : numRes + stackSize, true);
			}
		}

		// Every slot after the last repacked one is cleared, because all old contents have already
		// been rewritten at the front.
		for (int i = slot; i < numSlots; ++i)
			myStacks[i].InitAsEmpty(true);

		if (isPlayer) myWrapper.RefreshUI();
	}

	// similar to Sort & Consolidate but does NOT sort by card type. mostly used for cards.
	// returns the new number of empty slots
	public int ConsolidateEmptySpace()
	{
		// Moves each non-empty stack down into the lowest free slot, keeping their relative order.
		// The return value is the number of occupied slots, which after compaction is also the
		// index of the first empty slot: stacks in slots 0, 2 and 5 end up in 0, 1 and 2, and the
		// result is 3.
		int emptySlot = 0;

		for (int listInd = 0; listInd < myStacks.Length; ++listInd)
		{
			if (!myStacks[listInd].isEmpty)
			{
				if (emptySlot != listInd)
				{
					// Returns a value, but it's always zero so no need to use (for now)
					if (!myStacks[emptySlot].isEmpty)
						RemoveResourcesFromSlot(emptySlot, SlotTransferMode.All);
					// The move is a full remove followed by an add, so on a player inventory each
					// move also fires the removal and addition callbacks and a UI refresh.
					var resStack = RemoveResourcesFromSlot(listInd, SlotTransferMode.All);
					AddResourcesToSlot(resStack.id, emptySlot, out _, resStack.count);
				}

				++emptySlot;
			}
		}

		return emptySlot;
	}

	/// <summary>
	/// Forwards with allowUnassigned false, so a player inventory is not expanded for the rest;
	/// whatever does not fit stays in remainingCount.
	/// </summary>
	public bool AddResourcesToPreexistingSlots(int resId, out int remainingCount, int count = 1, bool autoEquip = true)
	{
		return AddResources(resId, out remainingCount, count, autoEquip, false);
	}

	/// <summary>
	/// Places count units in up to four passes, each taking what the last one left over. It fills
	/// partial stacks of this type from the type's last occurrence backwards, then the empty slots
	/// directly after that occurrence, then empty slots from the start of the grid, and finally new
	/// rows for a player inventory with allowUnassigned. Returns whether any slot accepted the
	/// resource; remainingCount holds what could not be placed.
	/// </summary>
	public bool AddResourcesWithGrouping(int resId, out int remainingCount, int count = 1, bool autoEquip = true, bool allowUnassigned = true)
	{
		remainingCount = count;
		if (resId < 0 || count <= 0) return false;

		bool addedResource = false;

		// Find last slot of this resource type (or other) and work backwards for partial stacks
		int lastRelevantSlot = -1;
		for (int i = numSlots - 1; i >= 0; i--)
		{
			if (myStacks[i].id != resId)
				continue;

			lastRelevantSlot = i;
			break;
		}

		if (lastRelevantSlot != -1)
		{
			// Try to add to available partial stacks in the same place
			for (int i = lastRelevantSlot; i >= 0; i--)
			{
				if (myStacks[i].id != resId || myStacks[i].isFull)
					continue;

				AddResourcesToSlotHelper(resId, i, out remainingCount, ref addedResource, remainingCount);

				if (remainingCount <= 0)
					break;
			}

			// Add the remainder (if any) to the next empty stacks in order
			for (int i = lastRelevantSlot + 1; i < numSlots && remainingCount > 0; i++)
			{
				// Stops at the first occupied slot, so this pass only fills the gap that directly
				// follows the existing stacks.
				if (!myStacks[i].isEmpty)
					break;

				AddResourcesToSlotHelper(resId, i, out remainingCount, ref addedResource, remainingCount);
			}
		}

		// If this is a new resource, still add to existing slots first
		if (remainingCount > 0)
		{
			// Find first free slot
			for (int i = 0; i < numSlots; i++)
			{
				if (!myStacks[i].isEmpty)
					continue;

				AddResourcesToSlotHelper(resId, i, out remainingCount, ref addedResource, remainingCount);

				if (remainingCount <= 0)
					break;
			}
		}

		if (isPlayer && remainingCount > 0 && allowUnassigned)
		{
			// Each outer round adds one row but scans from the original end, so rows keep being
			// added until the remainder fits.
			int startExpansionIndex = numSlots;

			// Redundant lookup, but ultimately works since we have a max value on our inventory that is never going to be reached.
			while (remainingCount > 0)
			{
				ExpandInventoryForPlayer();
				
				for (int i = startExpansionIndex; i < numSlots; ++i)
				{
					if (!myStacks[i].isEmpty)
						continue;

					AddResourcesToSlotHelper(resId, i, out remainingCount, ref addedResource, remainingCount);

					if (remainingCount <= 0)
						break;
				} 
			}
		}

		// The wrapper is notified once per call, after all passes, not once per slot.
		if (addedResource && isPlayer)
			HandleAddResources(resId);

		return addedResource;
	}

	/// <summary>
	/// Adds one grid row: with 10 columns and 4 rows, numRows becomes 5, numSlots becomes 50, and
	/// slots 40 to 49 are cleared before use.
	/// </summary>
	public void ExpandInventoryForPlayer()
	{
		int prevNumSlots = numSlots;
		myWrapper.numRows++;
		numSlots = myWrapper.tableDimensions.x * myWrapper.numRows;
		Array.Resize(ref myStacks, numSlots);
		for (int i = prevNumSlots; i < numSlots; ++i) myStacks[i].InitAsEmpty(true);
	}

	/// <summary>
	/// Rounds the requested minimum up to whole rows: with 10 columns, asking for 43 slots gives
	/// 50. numRows never decreases, and the UI is refreshed after the new slots are cleared.
	/// </summary>
	public void EnsureMinNumberOfSlotsForPlayer(int minNumberOfSlotsToShow)
	{
		if (!isPlayer) return;
		if (numSlots >= minNumberOfSlotsToShow) return;

		int prevNumSlots    = numSlots;
		int prevNumRowCount = myWrapper.numRows;

		numSlots = Mathf.CeilToInt((float) minNumberOfSlotsToShow / myWrapper.tableDimensions.x) * myWrapper.tableDimensions.x;
		myWrapper.numRows = Mathf.Max(prevNumRowCount, Mathf.CeilToInt(numSlots / myWrapper.tableDimensions.x));

		Array.Resize(ref myStacks, numSlots);
		for (int i = prevNumSlots; i < numSlots; ++i) myStacks[i].InitAsEmpty(true);
		myWrapper.RefreshUI();
	}
	
	/// <summary>
	/// Each AddResources overload funnels into AddResourcesWithGrouping; the two without an out
	/// parameter discard the leftover count.
	/// </summary>
	public bool AddResources(ResourceInfo info, int count = 1, bool autoEquip = true)
	{
		int dummyOutput;
		return AddResourcesWithGrouping(SaveState.GetIdForResInfo(info), out dummyOutput, count, autoEquip);
	}

	public bool AddResources(int resId, int count = 1, bool autoEquip = true)
	{
		int dummyOutput;
		return AddResourcesWithGrouping(resId, out dummyOutput, count, autoEquip);
	}

	public bool AddResources(int resId, out int remainingCount, int count = 1, bool autoEquip = true, bool allowUnassigned = true)
	{
		return AddResourcesWithGrouping(resId, out remainingCount, count, autoEquip, allowUnassigned);
	}

	/// <summary>
	/// Adds to this one slot only; anything beyond the slot's cap comes back in remainingCount and
	/// is not spilled into other slots.
	/// </summary>
	public bool AddResourcesToSlot(int resId, int index, out int remainingCount, int count, bool autoEquip = true)
	{
		bool added = false;
		AddResourcesToSlotHelper(resId, index, out remainingCount, ref added, count);
		if (added && isPlayer) HandleAddResources(resId);

		return added;
	}

	private void HandleAddResources(int resId)
	{
		if (isPlayer)
		{
			myWrapper.OnAddedResource(resId);

			myWrapper.RefreshUI();
		}
	}

	/// <summary>
	/// The slot must be unassigned or already hold resId. A slot of another type, a full slot, a
	/// negative id or an index outside the grid leaves remainingCount equal to count. addedResource
	/// is only ever set to true here and never reset, so callers can accumulate it across slots.
	/// Player inventories first grow until index lies inside the grid.
	/// </summary>
	public void AddResourcesToSlotHelper(int resId, int index, out int remainingCount, ref bool addedResource, int count)
	{
		remainingCount = count;

		if (isPlayer)
		{
			while (index >= numSlots)
				ExpandInventoryForPlayer();
		}

		if (index >= numSlots || index < 0 || resId < 0)
			return;

		var existingStack = myStacks[index];
		if (!existingStack.isUnassigned && existingStack.id != resId)
			return;

		if (existingStack.isUnassigned || !existingStack.isFull)
		{
			remainingCount = AddForInventory(remainingCount, resId, index);
			addedResource  = true;
		}
	}

	

	/// <summary>
	/// Assigning the type first makes MarkTypeChange set the slot's maxStack for resType, so the
	/// clamp in AddInternal uses the new type's cap.
	/// </summary>
	private int AddForInventory(int numResources, int resType, int index)
	{
		if (resType < 0 || numResources <= 0) return 0;

		if (myStacks[index].isUnassigned)
			MarkTypeChange(index, resType);

		return AddInternal(numResources, ref myStacks[index]);
	}

	// I guess this doesn't get help much, but we don't have to run the option checks again
	private static int AddInternal(int numResources, ref ResourceStack stack)
	{
		stack.count += numResources;

		// full or overflow
		if (stack.isFull)
		{
			// Overflow is clipped back to maxStack and returned: a stack of 45 with a cap of 50
			// given 10 reaches 55, keeps 50 and returns 5.
			int remainder = stack.count - stack.maxStack;
			stack.count = stack.maxStack;
			return remainder;
		}

		return 0;
	}

	/// <summary>
	/// Takes from the first non-empty slot only, moving that slot's transfer amount for mode;
	/// returns an empty stack when nothing is held.
	/// </summary>
	public ResourceStack RemoveTopResourceStack(SlotTransferMode mode = SlotTransferMode.Single)
	{
		for (int i = 0; i < numSlots; ++i)
		{
			if (!myStacks[i].isEmpty)
			{
				return RemoveResourcesFromSlot(i, mode);
			}
		}

		return ResourceStack.CreateEmptyStack();
	}

	/// <summary>
	/// Returns true whenever the slot held something, even if fewer than count were taken. The out
	/// stack is a new stack holding only the taken type and amount, and remainder is what could not
	/// be taken. A shortfall is logged as an error unless suppressErrors is set.
	/// </summary>
	public bool RemoveResourcesFromSlot(out ResourceStack stack, int index, out int remainder, int count, bool suppressErrors = false)
	{
		remainder = count;

		// Can't take nothing or non-existent types
		if (count <= 0)
		{
			stack = ResourceStack.CreateEmptyStack();
			return false;
		}

		stack = myStacks[index];

		// Can't take nothing or non-existent types
		if (stack.isEmpty)
			return false;

		int oldCount = stack.count;
		int amountTaken = RemoveResourcesFromSlotHelper(index, count, out var typeTaken);

		if (count != amountTaken && !suppressErrors)
			Debug.LogError($"Took {amountTaken} instead of {count}/{oldCount} from slot {index}");

		if (isPlayer && amountTaken > 0)
			HandleRemoveResource(typeTaken);

		remainder = count - amountTaken;
		stack = new ResourceStack();
		stack.InitForStack(typeTaken, amountTaken, true);

		return true;
	}


	/// <summary>
	/// Same checks and logging as the overload above, but it returns the amount taken instead of a
	/// stack.
	/// </summary>
	public int RemoveResourcesFromSlot(int index, out int remainder, int count, bool suppressErrors = false)
	{
		remainder = count;

		// Can't take nothing or non-existent types
		if (count <= 0)
			return 0;

		ref var slotStack = ref myStacks[index];

		// Can't take nothing or non-existent types
		if (slotStack.isEmpty)
			return 0;

		int oldCount = slotStack.count;
		int amountTaken = RemoveResourcesFromSlotHelper(index, count, out int typeTaken);

		if (count != amountTaken && !suppressErrors)
			Debug.LogError($"Took {amountTaken} instead of {count}/{oldCount} from slot {index}");

		if (isPlayer && amountTaken > 0)
			HandleRemoveResource(typeTaken);

		remainder = count - amountTaken;

		return amountTaken;
	}

	/// <summary>
	/// GetTransferAmount decides how much of the slot's stack mode moves; an empty slot is returned
	/// unchanged and nothing is removed.
	/// </summary>
	public ResourceStack RemoveResourcesFromSlot(int index, SlotTransferMode mode = SlotTransferMode.Single)
	{
		var stack = myStacks[index];
		if (stack.isEmpty) return stack;

		return RemoveResourcesFromSlot(index, stack.GetTransferAmount(mode));
	}

	public ResourceStack RemoveResourcesFromSlot(int index, int count)
	{
		RemoveResourcesFromSlot(out var resStack, index, out _, count);

		return resStack;
	}

	/// <summary>
	/// Returns how many units left the slot: with 30 in the slot and 50 requested,
	/// RemoveForInventory reports 20 unmet, so 30 is returned and the slot is cleared. typeTaken is
	/// the slot's type as read before removal, or UNASSIGNED if count or index is rejected.
	/// </summary>
	private int RemoveResourcesFromSlotHelper(int index, int count, out int typeTaken)
	{
		typeTaken = ResourceInfo.UNASSIGNED;

		if (count <= 0 || index < 0 || index >= myStacks.Length) return 0;

		ref var stack = ref myStacks[index];
		typeTaken = stack.id;

		if (stack.isUnassigned || stack.isEmpty) return 0;

		return count - RemoveForInventory(count, index);
	}

	private int RemoveForInventory(int numResources, int index)
	{
		ref var slotResource = ref myStacks[index];

		//subtract number used and return number of left over
		if (slotResource.count <= numResources)
		{
			// Taking the whole stack or more empties the slot and resets its type, so its cap is
			// recomputed when something new goes in.
			int remainder = numResources - slotResource.count;
			slotResource.count = 0;
			MarkTypeChange(index, ResourceInfo.UNASSIGNED);
			return remainder;
		}

		slotResource.count -= numResources;
		return 0;
	}

	/// <summary>
	/// Removes up to count of id across the slots in order and returns the amount removed; a player
	/// wrapper is notified once if anything was taken.
	/// </summary>
	public int TryRemoveResources(int id, int count)
	{
		int countRemaining = count;

		if (id >= 0 && count > 0)
		{
			for (int i = 0; i < myStacks.Length; ++i)
			{
				var stack = myStacks[i];

				if (stack.id != id || stack.isEmpty) continue;

				countRemaining -= RemoveResourcesFromSlotHelper(i, countRemaining, out _);
				if (countRemaining <= 0) break;
			}
		}
		
		if (isPlayer && count != countRemaining)
			HandleRemoveResource(id);

		return count - countRemaining;
	}

	private void HandleRemoveResource(int resId)
	{
		if (isPlayer)
		{
			myWrapper.OnRemovedResource(resId);
			myWrapper.RefreshUI();
		}
	}

	// goes though the inventory stacks to find the first stack available
	// if specified, will try to find a specific type
	// max count = max number to gather
	public bool TakeAvailableRes(out ResourceStack stack, int filterType = -1, int maxCount = 1)
	{
		if (maxCount <= 0)
		{
			stack = ResourceStack.CreateEmptyStack();
			return false;
		}

		// Only the first matching slot is used, so at most that slot's count comes back even when
		// later slots hold more; a filterType below zero matches any type.
		for (int i = 0; i < myStacks.Length; ++i)
		{
			ref var heldStack = ref myStacks[i];

			if (heldStack.isEmpty || heldStack.isUnassigned)
				continue;

			if (filterType < 0 || heldStack.id == filterType)
			{
				stack = RemoveResourcesFromSlot(i, Math.Min(maxCount, heldStack.count));
				return !stack.isEmpty;
			}
		}

		stack = ResourceStack.CreateEmptyStack();
		return false;
	}

	/// <summary>
	/// True when the slot holds resID with at least count units; prevResID reports what the slot
	/// actually holds either way.
	/// </summary>
	public bool VerifyContentsOfSlot(int index, int resID, int count, out int prevResID)
	{
		prevResID = myStacks[index].id;
		return prevResID == resID && !(myStacks[index].count < count);
	}

	/// <summary>
	/// Sets the slot's type and recomputes its maxStack. In Default mode the cap comes from the
	/// resource's maxStackCount, or is 1 for an unassigned slot. In PerSlotOverride mode it comes
	/// from customSlotOverrides, falling back to the Default rule when that entry is -1.
	/// FixedOverride caps stay as InitData or SetFixedMaxStackSize set them.
	/// </summary>
	private void MarkTypeChange(int index, int newType)
	{
		ref var stack = ref myStacks[index];
		int oldType = stack.id;
		stack.id = newType;

		bool updateMaxStack = slotSizeMode == SlotSizeSettings.Default;
		if (slotSizeMode == SlotSizeSettings.PerSlotOverride)
		{
			stack.maxStack = customSlotOverrides[index];
			updateMaxStack = stack.maxStack == -1; // (-1 == undefined)
		}

		if (updateMaxStack)
			stack.maxStack = stack.isUnassigned ? 1 : stack.info.maxStackCount;

		MarkResourceStackSlotTypeAsChanged(index, oldType, newType);
	}

	public void MarkResourceStackSlotTypeAsChanged(int index, int prevType, int newType)
	{

	}


	public bool IsFull()
	{
		if (HasEmptySlot()) return false; //has an empty slot

		foreach (var stack in myStacks)
		{
			if (!stack.isFull) return false; //stack not full
		}

		return true; //all stacks full
	}

	/// <summary>
	/// Only checks that at least one unit of resId could go in, either into an empty slot or onto a
	/// non-full stack of the same type.
	/// </summary>
	public bool CanAddResources(int resId)
	{
		if (resId < 0) return false;

		for (int i = 0; i < numSlots; ++i)
		{
			if (myStacks[i].isEmpty || (myStacks[i].id == resId && !myStacks[i].isFull))
				return true;
		}

		return false;
	}

	/// <summary>Checks to see if a recipe's output can fit in this container.</summary>
	/// <param name="recipe"></param>
	/// <returns>true if outputs can fit, false otherwise</returns>
	public bool CanAddRecipeOutput(SchematicsRecipeData recipe)
	{
		// Each output is checked separately against the current contents, so two outputs may both
		// count on the same empty slot.
		for (int i = 0; i < recipe.outputQuantities.Length && i < recipe.outputTypes.Length; ++i)
			if (!CanAddResources(recipe.outputTypes[i].uniqueId, recipe.outputQuantities[i]))
				return false;

		return true;
	}

	/// <summary>
	/// Simulates placing count units without changing anything: each empty slot counts as a full
	/// stack at its cap, and each stack of the same type counts as its availableSpace. With a cap
	/// of 100, two empty slots and count 120, it records deltas of 100 and 100 and returns true, so
	/// the deltas can total more than count.
	/// </summary>
	public bool CanAddResources(int resId, int count, List<NetworkInventorySlot> deltas = null)
	{
		if (resId < 0) return false;

		bool sizeOverCustom = slotSizeMode == SlotSizeSettings.PerSlotOverride;
		// FixedOverride uses maxStackSize; the other modes start from the resource's
		// maxStackCount, which PerSlotOverride may replace slot by slot below.
		int defaultStackSize = slotSizeMode == SlotSizeSettings.FixedOverride ? maxStackSize : SaveState.GetResInfoFromId(resId).maxStackCount;

		// iterate over inventory slots
		for (int i = 0; count > 0 && i < myStacks.Length; ++i)
		{
			// uses an empty stack
			if (myStacks[i].isEmpty)
			{
				// check to see if we can use an overridden stack size
				int stackSize = defaultStackSize;
				if (sizeOverCustom)
				{
					int overrideSize = customSlotOverrides[i];
					if (overrideSize != -1)
						stackSize = overrideSize;
				}
				
				count -= stackSize;

				if (deltas != null)
					deltas.Add(new NetworkInventorySlot
					{
						slotIndex = i,
						quantity = stackSize,
						resID = resId
					});

				continue;
			}

			// uses a partially filled stack of the right type
			if (myStacks[i].id == resId) 
			{
				count -= myStacks[i].availableSpace;

				if (deltas != null)
					deltas.Add(new NetworkInventorySlot
					{
						slotIndex = i,
						quantity = myStacks[i].availableSpace,
						resID = resId
					});
			}
				
		}

		return count <= 0;
	}

	public bool IsEmpty()
	{
		for (int i = 0; i < myStacks.Length; ++i)
		{
			if (!myStacks[i].isEmpty) return false; //found something
		}

		return true; //empty
	}

	public bool HasEmptySlot()
	{
		for (int i = 0; i < myStacks.Length; ++i)
		{
			if (myStacks[i].isEmpty) return true; //empty stack
		}

		return false;
	}

	public int GetNumberOfEmptySlots()
	{
		int count = 0;
		for (int i = 0; i < myStacks.Length; ++i)
			if (myStacks[i].isEmpty)
				++count;

		return count;
	}

	public bool HasAnyOfResource(int resId)
	{
		for (int i = 0; i < myStacks.Length; ++i)
			if (myStacks[i].id == resId)
				return true;

		return false;
	}

	/// <summary>
	/// Returns the first slot holding resId together with its count, or -1 with a count of 0.
	/// </summary>
	public int GetFirstSlotWithResource(int resId, out int count)
	{
		for (int i = 0; i < myStacks.Length; ++i)
		{
			if (myStacks[i].id == resId)
			{
				count = myStacks[i].count;
				return i;
			}
		}

		count = 0;
		return -1;
	}

	public bool HasAnyOfResource(ResourceInfo res)
	{
		return HasAnyOfResource(SaveState.GetIdForResInfo(res));
	}

	public int GetResourceCount(ResourceInfo info, bool useRemappedInfo = false)
	{
		if (info == null) return 0;

		return GetResourceCount(info.uniqueId, useRemappedInfo);
	}

	/// <summary>
	/// Ids at or below UNASSIGNED count as zero. With useRemappedInfo the id is first passed
	/// through the player's crafting remaps, so the count is of the remapped resource.
	/// </summary>
	public int GetResourceCount(int resId, bool useRemappedInfo = false)
	{
		if (resId <= ResourceInfo.UNASSIGNED) return 0;

		int remappedResId = useRemappedInfo ? Player.instance.crafting.ApplyRemaps(resId) : resId;

		int count = 0;

		for (int i = 0; i < numSlots; ++i)
			if (myStacks[i].id == remappedResId)
				count += myStacks[i].count;

		return count;
	}

	public bool HasResources(ResourceInfo info, int count)
	{
		return HasResources(SaveState.GetIdForResInfo(info), count);
	}

	/// <summary>
	/// Slots are always matched against the crafting-remapped id, while the deltas record the id as
	/// passed in. Needing 70 from slots of 50 and 40 records -50 and -20 and returns true at the
	/// second slot. When there is not enough, the deltas gathered so far stay in the list.
	/// </summary>
	public bool HasResources(int resId, int count, List<NetworkInventorySlot> deltas = null)
	{
		if (resId < 0) return false;

		var remappedResId = Player.instance.crafting.ApplyRemaps(resId);

		for (int i = 0; i < numSlots; ++i)
		{
			if (myStacks[i].id == remappedResId)
			{
				if (deltas != null)
					// HasResources could actually take multiple stacks due to the numSlots*Max stack check at the bottom,
					// so each NetworkInventorySlot carries its own slotIndex.
					deltas.Add(new NetworkInventorySlot
					{
						slotIndex = i,
						quantity = -Math.Min(myStacks[i].count, count),
						resID = resId
					});

				count -= myStacks[i].count;
				if (count <= 0) return true;
			}
		}

		return count <= 0; //else...? we iterated over all slots and didn't find enough
	}

	public List<ResourceStack> GetResourceStacks(int resUniqueId)
	{
		var foundStacks = new List<ResourceStack>();

		for (int i = 0; i < numSlots; ++i)
			if (myStacks[i].id == resUniqueId)
				foundStacks.Add(myStacks[i]);

		return foundStacks;
	}

	/// <summary>
	/// Seeding the set with UNASSIGNED and removing it at the end drops unassigned slots from the
	/// result; the order follows the set, not the slots.
	/// </summary>
	public List<int> GetAllResourceTypeIds()
	{
		var usedIds = new HashSet<int>();
		usedIds.Add(ResourceInfo.UNASSIGNED);

		for (int i = 0; i < numSlots; ++i)
			usedIds.Add(myStacks[i].id);

		usedIds.Remove(ResourceInfo.UNASSIGNED);

		return new List<int>(usedIds);
	}

	public List<ResourceInfo> GetAllResourceTypes()
	{
		// Here UNASSIGNED stays in the set so that unassigned slots are skipped, and the types
		// come out in order of first appearance.
		var usedIds = new HashSet<int>();
		usedIds.Add(ResourceInfo.UNASSIGNED);
		var usedInfos = new List<ResourceInfo>();

		for (int i = 0; i < numSlots; ++i)
		{
			int id = myStacks[i].id;
			if (!usedIds.Contains(id))
			{
				usedIds.Add(id);
				usedInfos.Add(myStacks[i].info);
			}
		}

		return usedInfos;
	}

	public ResourceStack GetFirstResource()
	{
		// Returns slot 0 as it is, which may be empty.
		return myStacks[0];
	}

	public int GetFirstResourceType()
	{
		if (isEmpty) return ResourceInfo.UNASSIGNED;

		for (int i = 0; i < myStacks.Length; ++i)
		{
			if (!myStacks[i].isEmpty) return myStacks[i].id;
		}

		return ResourceInfo.UNASSIGNED;
	}
	
	public int GetFirstNonEmptySlot()
	{
		for (int i = 0; i < myStacks.Length; ++i)
		{
			if (!myStacks[i].isEmpty) return i;
		}

		return -1;
	}

	/// <summary>
	/// Sums each type over all stacks and returns up to amount synthetic stacks, largest total
	/// first. Each stack's maxStack equals its total so that a single stack holds the whole amount.
	/// Types with equal totals come out in no fixed order.
	/// </summary>
	public List<ResourceStack> GetTopResources(int amount = 3)
	{
		var totalCounts = new Dictionary<int, int>();
		foreach (var stack in myStacks)
		{
			if (stack.isEmpty) continue;

			totalCounts.TryGetValue(stack.id, out int cur);
			totalCounts[stack.id] = cur + stack.count;
		}

		var types = new List<int>(totalCounts.Keys);
		types.Sort((x, y) => totalCounts[y] - totalCounts[x]);

		var stacks = new List<ResourceStack>();
		for (int i = 0; i < amount && i < types.Count; ++i)
		{
			int type  = types[i];
			var stack = new ResourceStack();
			stack.maxStack = totalCounts[type];
			stack.InitForStack(type, totalCounts[type], false);
			stacks.Add(stack);
		}

		return stacks;
	}

	public int GetTotalResourceCount()
	{
		int count = 0;
		if (!isEmpty)
			foreach (var stack in myStacks)
				count += stack.count;

		return count;
	}

	/// <summary>
	/// Moves nothing itself: it works out a quantity and, if it is positive, sends an
	/// ExchangeMachineAction through NetworkMessageRelay, then returns that quantity. For
	/// AllTypeForInventory the quantity becomes the source inventory's whole count of the stack's
	/// type, taken from the player when fromPlayer is true and from the machine otherwise.
	/// </summary>
	public static int TransferResourcesWithPlayer(IMachineInstanceRef machine, bool fromPlayer,
		int machineInventoryIndex,
		int sourceSlotNum, SlotTransferMode mode,
		in ResourceStack stack, int optionalDestinationSlotNum = -1)
	{
		int quantity = stack.GetTransferAmount(mode);

		if (mode == SlotTransferMode.AllTypeForInventory)
		{
			// we only want to transfer the all type for inventory, no matter where we click we should transfer the same amount
			// however, we only want to send a transfer message if the stack is not empty (nothing to transfer)
			if (!stack.isEmpty)
				quantity = fromPlayer
					? Player.instance.inventory.GetResourceCount(stack.id)
					: machine.GetInventory(machineInventoryIndex).GetResourceCount(stack.id);
		}

		if (quantity > 0)
		{
			var machineAction = new ExchangeMachineAction
			{
				mode = mode,
				info = new ExchangeMachineInfo
				{
					addingToMachine = fromPlayer,
					quantity = quantity,
					resID = stack.id,
					sourceInventorySlot = sourceSlotNum,
					destInventorySlot = optionalDestinationSlotNum,
					machineID = machine.instanceId,
					inventoryIndex = machineInventoryIndex
				}
			};

			NetworkMessageRelay.instance.SendNetworkAction(machineAction);
		}
		return quantity;
	}

	/// <summary>
	/// With an empty cursor buffer a click picks up from the slot; with something held it tries to
	/// put that into the slot.
	/// </summary>
	public void OnClickPlayerInventory(int slotNum, SlotTransferMode mode)
	{
		if (MouseCursorBuffer.instance.uiStack.isEmpty)
			MouseCursorBuffer.instance.TryPickUpFromMyInventory(slotNum, mode);
		else
			MouseCursorBuffer.instance.TryTransferToMyInventorySlot(mode, slotNum);
	}

	public void OnClickMachineInventory(GenericMachineInstanceRef machineRef, int inventoryIndex, int slotNum,
		SlotTransferMode mode)
	{
		if (MouseCursorBuffer.instance.uiStack.isEmpty)
			MouseCursorBuffer.instance.TryPickUpFromMachineSlot(machineRef, inventoryIndex, slotNum, mode);
		else
			MouseCursorBuffer.instance.TryTransferToSlot(machineRef, inventoryIndex, slotNum, mode);
	}

	public enum SlotSizeSettings
	{
		Default,
		FixedOverride,
		PerSlotOverride,
	}
}
