/*
 * An energy quest condition that hands the whole check to the player quest system, passing the
 * configured trigger zone tag and ignoring the other conditions it receives.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
[ConditionCategory("Energy")]
public class OnHasPowerWithinTriggerBox : SimpleIfCondition
{
    [TriggerZoneTag]
    [SerializeField]
    private string triggerZoneTag;

    public override string name => "On Has Power Within Trigger Box";
    public string Tag => triggerZoneTag;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasPowerWithinTriggerBox(triggerZoneTag);
    }
}
