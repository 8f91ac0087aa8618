/*
 * A UI condition that is true once the quest marker named by the tag field has been triggered in
 * the player quest system.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
[ConditionCategory("UI")]
public class OnUIButtonPressed : SimpleIfCondition
{
    [QuestMarker]
    [SerializeField]
    private string tag;

    public override string name => "On UI Button Pressed";

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasQuestMarkerBeenTriggered(tag);
    }
}
