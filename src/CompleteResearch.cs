/*
 * Research conditions. One completes when a given Unlock is active. The other completes when
 * TechTreeState reports that all of an Unlock's fragments are scanned, showing scan progress until
 * then.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
[ConditionCategory("Research")]
public class OnCompleteResearch : ProgressionCondition
{
    [SerializeField]
    private Unlock targetUnlock;

    public override string name
    {
        get
        {
            return "On Complete Research";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => targetUnlock == null || targetUnlock.isActive;

    public override bool showProgressBar => true;

    public override int progressMax => 1;

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        if (Evaluate(otherConditions) == false)
            return 0.0f;

        return 1.0f;
    }
}

[System.Serializable]
[ConditionCategory("Research")]
public class OnDiscoverResearch : ProgressionCondition
{
    [SerializeField]
    private Unlock targetUnlock;

    public override string name
    {
        get
        {
            return "On Discover Research";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => TechTreeState.instance.HasScannedAllFragments(targetUnlock);

    public override bool showProgressBar
    {
        get
        {
            // The bar appears only for unlocks needing at least one scan, which also keeps
            // Progress from dividing by zero or dereferencing a null unlock.
            if (targetUnlock != null && targetUnlock.numScansNeeded > 0)
                return true;

            return false;
        }
    }

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        if (Evaluate(otherConditions))
            return 1;
        else if (showProgressBar)
            return (float)targetUnlock.curScanCount / (float)targetUnlock.numScansNeeded;

        return 0.0f;
    }
}
