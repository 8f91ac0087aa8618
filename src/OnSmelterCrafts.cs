/*
 * Smelter condition met once PlayerQuestSystem reports targetAmount of targetResource smelted.
 * Progress is the smelted amount over the target, clamped to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Smelter")]
public class OnSmelterCrafts : ProgressionCondition
{
    [SerializeField]
    private ResourceInfo targetResource;
    [SerializeField]
    private int targetAmount = 1;

    public override string name
    {
        get
        {
            return "On Smelter Crafts";
        }
    }

    public override bool showProgressBar => true;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasSmelterCrafted(targetResource, targetAmount);

    public override int progressMax => WELVEREL_Utils.RoundToInt(targetAmount);

    public override float Progress(List<ProgressionCondition> otherConditions)
        => Mathf.Clamp01((float)PlayerQuestSystem.instance.AmountSmelted(targetResource) / (float)targetAmount);
}
