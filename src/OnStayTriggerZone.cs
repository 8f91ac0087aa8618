/*
 * A quest condition that is true while the player quest system reports the player inside the
 * tagged zone, unlike the enter and exit variants.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
[ConditionCategory("Trigger")]
public class OnStayTriggerZone : SimpleIfCondition
{
    [SerializeField]
    [TriggerZoneTag]
    private string tag;

    public override string name => "On Stay Trigger Zone";

    public string Tag => tag;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.InTriggerZone(tag);
    }
}
