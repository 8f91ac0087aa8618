/*
 * A key item condition that holds while game state reports the configured key item. Progress is
 * all or nothing, 1 when held and 0 otherwise, and no progress bar is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
[ConditionCategory("Key Item")]
public class RequireKeyItemCondition : ProgressionCondition
{
    [SerializeField]
    private KeyItemData keyItem;

    public override string name => "Require Key Item";

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        return GameState.instance.CheckForKeyItem(keyItem);
    }

    public override bool showProgressBar => false;

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        if (!GameState.instance.CheckForKeyItem(keyItem))
            return 0f;
        else
            return 1f;
    }
}
