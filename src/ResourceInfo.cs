/*
 * Base resource definition asset holding display, stack, ore, fuel and recipe settings, with
 * virtual accessors for subclasses. Its ingredient methods flatten the handcrafting recipe into
 * base ingredient counts by walking nested recipes. A nested comparer orders resources by sort
 * priority.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "ResourceInfo_", menuName = "Resources/Resource Info")]
public class ResourceInfo : UniqueIdScriptableObject
{
	public class ResourceInfoSorter : IComparer<ResourceInfo>
	{
		/// <summary>
		/// Orders by ascending sortPriority and places null entries after all non-null ones.
		/// </summary>
		public int Compare(ResourceInfo a, ResourceInfo b)
		{
			if (a == null)
			{
				if (b == null)
				{
					return 0;
				}
				return 1;
			}
			if (b == null)
			{
				return -1;
			}
			return a.sortPriority.CompareTo(b.sortPriority);
		}
	}

	/// <summary>
	/// The resource id of an unassigned (empty) stack or slot; every real id is above it.
	/// </summary>
	public const int UNASSIGNED = -1;

	[NonSerialized]
	public GameObject model3D;

	public GameObject rawConveyorResourcePrefab;

	[Space(10f)]
	public Sprite rawSprite;

	public string rawName;

	[TextArea]
	public string description;

	[Space(10f)]
	public SchematicsSubHeader headerType;

	[NonSerialized]
	public int definesIndex;

	/// <summary>
	/// Runtime only; starts at -1 and is not saved with the asset.
	/// </summary>
	[NonSerialized]
	public int sortPriority = -1;

	public Unlock unlock;

	[Space(10f)]
	public int maxStackCount;

	public bool radarDetectable;

	[Header("Ore settings")]
	public int miningTierRequired;

	[Header("Fuel settings")]
	public float fuelAmount;

	[Header("Recipe")]
	[FormerlySerializedAs("craftMethod")]
	public CraftingMethod craftingMethod;

	public int craftTierRequired;

	[Space(10f)]
	public int frequency;

	[Space(10f)]
	public bool redacted;

	public virtual GameObject conveyorResourcePrefab => rawConveyorResourcePrefab;

	public virtual Sprite sprite => rawSprite;

	public virtual string displayName => rawName;

	public string filterTag => headerType.filterTag.title;

	public SchematicsHeader headerFilterType => headerType.filterTag;

	public string headerTag => headerType.title;

	public int headerPriority => headerType.priority;

	public virtual bool equippable => false;

	public virtual bool buildable => false;

	public List<IngredientInfo> GetKnownIngredients()
	{
		List<IngredientInfo> list = new List<IngredientInfo>();
		// With no recipe found, the item counts as its own single ingredient.
		if (!PlayerCrafting.GetHandcraftingRecipe(this, out var recipeToUse) && recipeToUse == null)
		{
			list.Add(new IngredientInfo(this, 1));
			return list;
		}
		// Counts are gathered per resource id, so every id reached must be below
		// GameDefines.GetMaxResId().
		int[] resUsageArray = new int[GameDefines.GetMaxResId()];
		GetKnownIngredientsHelper(recipeToUse, resUsageArray);
		for (int i = 0; i < resUsageArray.Length; i++)
		{
			if (resUsageArray[i] > 0)
			{
				list.Add(new IngredientInfo(SaveState.GetResInfoFromId(i), resUsageArray[i]));
			}
		}
		return list;
	}

	public static void GetKnownIngredientsHelper(SchematicsRecipeData recipe, int[] resUsageArray, int quantity = 1)
	{
		// Only the first output quantity is used to scale ingredient counts per craft.
		int num = recipe.outputQuantities[0];
		for (int i = 0; i < recipe.ingTypes.Length; i++)
		{
			ResourceInfo resourceInfo = recipe.ingTypes[i];
			int num2 = quantity * recipe.runtimeIngQuantities[i];
			// The needed amount is divided by the output per craft, rounding up, with a minimum of
			// 1. For example, output 2 and 3 needed rounds up to 4, giving 2.
			if (num > 1)
			{
				if (num2 % num > 0)
				{
					num2 += num - num2 % num;
				}
				num2 /= num;
				if (num2 <= 0)
				{
					num2 = 1;
				}
			}
			// An ingredient is counted directly when the lookup reports true or finds no recipe;
			// otherwise its own recipe is expanded with the scaled amount.
			if (PlayerCrafting.GetHandcraftingRecipe(resourceInfo, out var recipeToUse) || recipeToUse == null)
			{
				resUsageArray[resourceInfo.uniqueId] += num2;
			}
			else
			{
				GetKnownIngredientsHelper(recipeToUse, resUsageArray, num2);
			}
		}
	}

	public float GetCraftDurationFromRaw()
	{
		PlayerCrafting.GetHandcraftingRecipe(this, out var recipeToUse);
		// Returns 0 when there is no recipe or the recipe is not player-craftable.
		if (!(recipeToUse == null) && recipeToUse.IsPlayerCraftable())
		{
			return recipeToUse.GetHandCraftDurationFromRaw();
		}
		return 0f;
	}
}
