using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A recipe: the ingredients it takes and the outputs it gives, how it is crafted and how long it
/// takes, the machine tier it needs and the unlock that teaches it. runtimeIngQuantities are the
/// ingredient counts after the game mode's cost multipliers (GameDefines fills them at load).
/// </summary>
[CreateAssetMenu(fileName = "SchematicsRecipeData_", menuName = "Resources/Schematics Recipe Data")]
public class SchematicsRecipeData : UniqueIdScriptableObject
{
	/// <summary>
	/// Sorts by sortPriority (the recipe's place in GameDefines' list) with nulls last.
	/// </summary>
	public class SchematicsRecipeDataSorter : IComparer<SchematicsRecipeData>
	{
		public int Compare(SchematicsRecipeData a, SchematicsRecipeData b)
		{
			if (a == null)
			{
				return b == null ? 0 : 1;
			}
			if (b == null)
			{
				return -1;
			}
			return a.sortPriority.CompareTo(b.sortPriority);
		}
	}

	public CraftingMethod craftingMethod;

	public ResourceInfo[] ingTypes = new ResourceInfo[0];

	public int[] ingQuantities = new int[0];

	[NonSerialized]
	public int[] runtimeIngQuantities = new int[0];

	public ResourceInfo[] outputTypes = new ResourceInfo[0];

	public int[] outputQuantities = new int[0];

	public float duration;

	public int craftTierRequired;

	public Unlock unlock;

	[NonSerialized]
	public int sortPriority = -1;

	/// <summary>
	/// Assembler recipes are the ones the player can also craft by hand.
	/// </summary>
	public bool IsPlayerCraftable()
	{
		return craftingMethod == CraftingMethod.Assembler;
	}

	/// <summary>
	/// Every recipe that some method crafts is shown in the schematics.
	/// </summary>
	public bool IsDisplayableInSchematics()
	{
		return craftingMethod != CraftingMethod.Uncraftable;
	}

	/// <summary>
	/// The ingredient slot that takes a resource, or -1 when the recipe does not use it.
	/// </summary>
	public int GetIngredientIndex(int resId)
	{
		for (int i = 0; i < ingTypes.Length; i++)
		{
			if (ingTypes[i] != null && ingTypes[i].uniqueId == resId)
			{
				return i;
			}
		}
		return -1;
	}
}
