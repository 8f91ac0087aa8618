/*
 * Archived, obsolete condition whose Evaluate always returns false, so any step that depends on it
 * never passes.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("Archived")]
[System.Obsolete]
public class OnPortalConnection : SimpleIfCondition
{
    public override string name => "Connected Portal Belts";

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return false;
    }
}
