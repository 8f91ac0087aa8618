/*
 * Crafting condition comparing PlayerQuestSystem's count of crafts made with recipe against
 * amount. Progress is that count over amount, clamped to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Crafting")]
public class OnProducedWithSchematic : ProgressionCondition
{
    [Tooltip("Which recipe the player must use to complete this condition")]
    [SerializeField]
    private SchematicsRecipeData recipe;
    [Tooltip("How many times must the player craft this specific recipe.\nMust be more than 0.")]
    [SerializeField]
    private int amount = 1;

    public override string name
    {
        get
        {
            return "Has Crafted Schematic X Times";
        }
    }

    /// <summary>
    /// The bar appears only for targets above one; a single required craft goes straight from
    /// incomplete to complete.
    /// </summary>
    public override bool showProgressBar => amount > 1;

    public override int progressMax => amount;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.GetCraftedWithRecipeCount(recipe) >= amount;

    public override float Progress(List<ProgressionCondition> otherConditions)
        => Mathf.Clamp01((float)PlayerQuestSystem.instance.GetCraftedWithRecipeCount(recipe) / (float)amount);
}
