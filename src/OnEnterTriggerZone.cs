/*
 * A quest condition that is true once the player quest system reports the zone with the configured
 * tag as entered; otherConditions is ignored.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
[ConditionCategory("Trigger")]
public class OnEnterTriggerZone : SimpleIfCondition
{
    [SerializeField]
    [TriggerZoneTag]
    private string tag;

    public override string name => "On Enter Trigger Zone";

    public string Tag => tag;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasEnteredTriggerZone(tag);
    }
}
