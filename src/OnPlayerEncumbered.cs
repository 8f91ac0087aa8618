/*
 * Condition that holds while at least one player inventory slot is encumbered, read directly from
 * Player.instance.inventory rather than a quest event. Progress mirrors it as 0 or 1.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Inventory")]
public class OnPlayerEncumbered : ProgressionCondition
{
    public override string name
    {
        get
        {
            return "On Player Encumbered";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => Player.instance.inventory.GetNumEncumberedSlots() > 0;

    public override bool showProgressBar => false;

    public override float Progress(List<ProgressionCondition> otherConditions)
        => Evaluate(otherConditions) ? 1 : 0;
}
