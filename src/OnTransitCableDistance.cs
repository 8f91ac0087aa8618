/*
 * A monorail condition that sums the distance of every active transit cable machine and compares
 * the total with a configured target. Evaluate and Progress each walk the machine list on their
 * own. Evaluate can stop as soon as the target is reached. Progress always sums every cable and
 * clamps the ratio to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
[ConditionCategory("Monorail")]
public class OnTransitCableDistance : ProgressionCondition
{
    [Tooltip("The distance amount")]
    [SerializeField]
    private float distanceAmount;

    public override string name => "On Transit Cable Distance";

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        float totalDistance = 0f;
        var instances = MachineManager.instance.GetMachineList<TransitCableInstance, TransitCableDefinition>(MachineTypeEnum.TransitCable);
        if (instances != null)
        {
            instances.RunFunctionOnAllActive((ref TransitCableInstance activeInstance, out bool earlyOut) =>
            {
                earlyOut = false;
                totalDistance += activeInstance.distance;
                // Stopping here is enough because only reaching the target matters, not the exact
                // total.
                if (totalDistance >= distanceAmount)
                {
                    earlyOut = true;
                }
            });
        }
        return totalDistance >= distanceAmount;
    }

    public override bool showProgressBar => true;
    public override int progressMax => distanceAmount.RoundToInt();

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        float totalDistance = 0f;
        var instances = MachineManager.instance.GetMachineList<TransitCableInstance, TransitCableDefinition>(MachineTypeEnum.TransitCable);
        if (instances != null)
        {
            instances.RunFunctionOnAllActive((ref TransitCableInstance activeInstance) =>
            {
                totalDistance += activeInstance.distance;
            });
        }

        // Cables of 40 and 50 against a target of 120 give 90 / 120 = 0.75; totals past the target
        // clamp to 1.
        return Mathf.Clamp01(totalDistance / distanceAmount);
    }
}
