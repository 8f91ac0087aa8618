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
	/// The raw resources one craft of this recipe comes down to: each ingredient that the player
	/// can craft by hand (a known assembler recipe) is broken into its own ingredients, in whole
	/// recipe cycles as hand crafting runs them, until only resources without a hand recipe are
	/// left. Equal resources are added together, in the order they are first met.
	/// </summary>
	public List<ResourceStack> GetRawIngredients()
	{
		var rawIngredients = new List<ResourceStack>();
		float baseDuration = 0f;
		BreakDownToRaw(rawIngredients, ref baseDuration, new HashSet<int>());
		return rawIngredients;
	}

	/// <summary>
	/// Seconds the player takes to hand craft one cycle of this recipe from raw resources: this
	/// recipe's time plus that of every intermediate hand craft counted by GetRawIngredients, at
	/// the player's crafting speed.
	/// </summary>
	public float GetHandCraftDurationFromRaw()
	{
		float baseDuration = duration;
		BreakDownToRaw(new List<ResourceStack>(), ref baseDuration, new HashSet<int>());
		return baseDuration * Player.instance.crafting.playerSlowDown / GameState.instance.playerCraftingSpeed;
	}

	/// <summary>
	/// Adds this recipe's ingredients for one cycle, broken down to raw, to rawIngredients, and the
	/// time of every intermediate craft to baseDuration. expanding holds the resources being broken
	/// down on the current path, so a recipe loop ends by counting the repeated resource as raw.
	/// </summary>
	private void BreakDownToRaw(List<ResourceStack> rawIngredients, ref float baseDuration, HashSet<int> expanding)
	{
		for (int i = 0; i < ingTypes.Length && i < runtimeIngQuantities.Length; i++)
		{
			AddRawIngredient(ingTypes[i], runtimeIngQuantities[i], rawIngredients, ref baseDuration, expanding);
		}
	}

	private static void AddRawIngredient(ResourceInfo resource, int quantity, List<ResourceStack> rawIngredients, ref float baseDuration, HashSet<int> expanding)
	{
		if (resource == null || quantity <= 0)
		{
			return;
		}

		if (!expanding.Contains(resource.uniqueId) &&
		    PlayerCrafting.GetHandcraftingRecipe(resource, out SchematicsRecipeData handRecipe) &&
		    handRecipe.outputQuantities.Length > 0 && handRecipe.outputQuantities[0] > 0)
		{
			// E.g. 5 wanted at 2 per cycle takes 3 cycles of the ingredient's recipe.
			int numCycles = Mathf.CeilToInt(quantity / (float)handRecipe.outputQuantities[0]);
			baseDuration += handRecipe.duration * numCycles;
			expanding.Add(resource.uniqueId);
			for (int i = 0; i < handRecipe.ingTypes.Length && i < handRecipe.runtimeIngQuantities.Length; i++)
			{
				AddRawIngredient(handRecipe.ingTypes[i], handRecipe.runtimeIngQuantities[i] * numCycles, rawIngredients, ref baseDuration, expanding);
			}
			expanding.Remove(resource.uniqueId);
			return;
		}

		for (int i = 0; i < rawIngredients.Count; i++)
		{
			if (rawIngredients[i].id == resource.uniqueId)
			{
				rawIngredients[i] = ResourceStack.CreateSimpleStack(resource.uniqueId, rawIngredients[i].count + quantity);
				return;
			}
		}
		rawIngredients.Add(ResourceStack.CreateSimpleStack(resource.uniqueId, quantity));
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
