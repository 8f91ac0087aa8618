/*
 * A progression condition that compares the water-wheel power tracked by the player quest system
 * with a target amount. It reports progress as that ratio, clamped to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
[ConditionCategory("Energy")]
public class OnWaterWheelProducesXAmountOfPower : ProgressionCondition
{
    [Tooltip("The target amount of power.")]
    [SerializeField]
    private float amount;

    public override string name => "On Water Wheel Produces X Amount of Power";

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.waterWheelGeneratedPower >= amount;
    }

    public override bool showProgressBar => true;
    public override int progressMax => amount.RoundToInt();

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        // For example, 250 generated against a target of 1000 gives 0.25.
        return Mathf.Clamp01(PlayerQuestSystem.instance.waterWheelGeneratedPower / amount);
    }
}
