/*
 * Inventory condition that is true when PlayerQuestSystem reports the player picked up the chosen
 * resource. Progress is 0 or 1 from that check, and the bar is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Inventory")]
public class OnPickupResource : ProgressionCondition
{
    [Tooltip("Which resource to check for")]
    [SerializeField]
    private ResourceInfo resource;

    public override string name
    {
        get
        {
            return "On Pickup Resource";
        }
    }

    public override bool showProgressBar => false;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.DidPlayerPickupResource(resource);

    /// <summary>
    /// Binary progress: no partial pickup amounts are tracked here.
    /// </summary>
    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        if (Evaluate(otherConditions) == false)
            return 0.0f;

        return 1.0f;
    }
}
