/*
 * Thresher condition met once PlayerQuestSystem reports targetAmount of targetPlant threshed.
 * Progress is the threshed amount over targetAmount, clamped to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Thresher")]
public class OnThreshPlant : ProgressionCondition
{
    [SerializeField]
    private ResourceInfo targetPlant;
    [SerializeField]
    private int targetAmount = 1;

    public override string name
    {
        get
        {
            return "On Thresh Plants";
        }
    }

    public override bool showProgressBar => true;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasThreshedPlant(targetPlant, targetAmount);

    public override int progressMax => targetAmount;

    public override float Progress(List<ProgressionCondition> otherConditions)
        => Mathf.Clamp01((float)PlayerQuestSystem.instance.AmountThreshed(targetPlant) / (float)targetAmount);
}
