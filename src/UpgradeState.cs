/*
 * Tracks one upgradeable stat as an int or a float, starting from a base set by Init, along with
 * the set of applied upgrades. The value is the best among the base and all upgrades: the highest
 * int, the lowest when decrementing, or for floats the highest value divided by 100. Removing an
 * upgrade resets to the base and reapplies the rest, so the order of adds does not matter. Because
 * this is a struct, callers must modify the stored element itself, not a copy.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct UpgradeState
{
	public int intVal;

	public int baseIntVal;

	public float baseFloatVal;

	public float floatVal;

	public bool isIntUpgrade;

	public bool isDecrementing;

	public HashSet<UpgradeInfo> activeUpgrades;

	public void Init(int val, bool shouldDecrement = false)
	{
		intVal = val;
		baseIntVal = val;
		isIntUpgrade = true;
		isDecrementing = shouldDecrement;
		activeUpgrades = new HashSet<UpgradeInfo>();
	}

	public void Init(float val)
	{
		floatVal = val;
		baseFloatVal = val;
		isIntUpgrade = false;
		isDecrementing = false;
		activeUpgrades = new HashSet<UpgradeInfo>();
	}

	public void RemoveUpgrade(UpgradeInfo removedUpgrade)
	{
		activeUpgrades.Remove(removedUpgrade);
		// Recomputing from the base is what lets a removed best value be undone.
		intVal = baseIntVal;
		floatVal = baseFloatVal;
		foreach (UpgradeInfo activeUpgrade in activeUpgrades)
		{
			AddUpgradeInternal(activeUpgrade.value);
		}
	}

	public void AddUpgrade(UpgradeInfo newUpgrade)
	{
		if (activeUpgrades != null)
		{
			// Before Init the set is null, and the upgrade is applied without being recorded.
			activeUpgrades.Add(newUpgrade);
		}
		AddUpgradeInternal(newUpgrade.value);
	}

	private void AddUpgradeInternal(int value)
	{
		if (isIntUpgrade)
		{
			SetToMaxVal(value);
		}
		else
		{
			SetToMaxPct(value);
		}
	}

	private void SetToMaxVal(int newVal)
	{
		if ((isDecrementing && newVal < intVal) || (!isDecrementing && newVal > intVal))
		{
			intVal = newVal;
		}
	}

	private void SetToMaxPct(int newVal)
	{
		// Value 150 gives 1.5, which replaces floatVal only if larger; float stats never
		// decrement.
		float num = 0.01f * (float)newVal;
		if (num > floatVal)
		{
			floatVal = num;
		}
	}
}
