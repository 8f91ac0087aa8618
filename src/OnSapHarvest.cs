/*
 * Archived, obsolete condition that never completes. Evaluate always returns false and Progress
 * always returns 0, so its enabled progress bar stays empty.
 */
using UnityEngine;

[ConditionCategory("Archived")]
[System.Obsolete]
public class OnSapHarvest : ProgressionCondition
{
    public override string name => "On Sap Tap Harvest";

    [SerializeField] private int targetNumber;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return false;
    }

    public override bool showProgressBar => true;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return 0f;
    }
}
