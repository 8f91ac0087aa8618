/*
 * A quest condition that is true when the player quest system reports the tagged trigger zone as
 * exited; the list of other conditions goes unused.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
[ConditionCategory("Trigger")]
public class OnExitedTriggerZone : SimpleIfCondition
{
    [SerializeField]
    [TriggerZoneTag]
    private string tag;

    public override string name => "On Exited Trigger Zone";

    public string Tag => tag;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasExitedTriggerZone(tag);
    }
}
