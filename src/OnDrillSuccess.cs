/*
 * Mining condition met once PlayerQuestSystem reports at least targetAmt of targetResource
 * drilled. Progress is the drilled amount over targetAmt, clamped to 0..1. DrillStats holds one
 * resource's running drill count.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Mining")]
public class OnDrillSuccess : ProgressionCondition
{
    [SerializeField]
    private ResourceInfo targetResource;
    [SerializeField]
    private int targetAmt = 1;

    public override string name
    {
        get
        {
            return "On Drill Success";
        }
    }

    public override bool showProgressBar => true;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasDrillSuccess(targetResource, targetAmt);

    public override int progressMax => targetAmt;

    public override float Progress(List<ProgressionCondition> otherConditions)
        => Mathf.Clamp01((float)PlayerQuestSystem.instance.AmountDrilled(targetResource) / (float)targetAmt);
}

public class DrillStats
{
    public ResourceInfo resource;
    public int amountDrilled;

    public DrillStats(ResourceInfo res, int amount = 1)
    {
        resource = res;
        amountDrilled = amount;
    }
    /// <summary>
    /// Always adds exactly one, unlike AssemblerStats, which takes an increment; a new DrillStats
    /// starts at 1 by default.
    /// </summary>
    public void IncrementDrilled()
    {
        amountDrilled++;
    }
}
