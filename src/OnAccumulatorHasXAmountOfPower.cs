/*
 * Totals storedEnergy over all active accumulators and compares it with amount. Evaluate stops
 * walking once the target is reached, while Progress sums every accumulator and reports the
 * fraction clamped to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;

[ConditionCategory("Energy")]
public class OnAccumulatorHasXAmountOfPower : ProgressionCondition
{
    [Tooltip("The target amount of power.")]
    [SerializeField]
    private float amount;

    public override string name
    {
        get
        {
            return "On Accumulator Has X Amount Of Power";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        float totalStored = 0f;
        var list = MachineManager.instance.GetMachineList<AccumulatorInstance, AccumulatorDefinition>(MachineTypeEnum.Accumulator);
        // If no list comes back the total stays 0, so the condition is false unless amount is 0 or
        // less.
        if (list != null)
        {
            list.RunFunctionOnAllActive((ref AccumulatorInstance activeInstance, out bool earlyOut) =>
            {
                earlyOut = false;
                totalStored += activeInstance.storedEnergy;
                // earlyOut is set as soon as the running total reaches the target; for a target of
                // 100 with stores of 60, 50 and 30, it is set after the second.
                if (totalStored >= amount)
                    earlyOut = true;
            });
        }

        return totalStored >= amount;
    }

    public override bool showProgressBar => true;

    public override int progressMax => WELVEREL_Utils.RoundToInt(amount);

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        float totalStored = 0f;
        var list = MachineManager.instance.GetMachineList<AccumulatorInstance, AccumulatorDefinition>(MachineTypeEnum.Accumulator);
        if (list != null)
        {
            list.RunFunctionOnAllActive((ref AccumulatorInstance activeInstance) =>
            {
                totalStored += activeInstance.storedEnergy;
            });
        }

        // Reaches 1 at or above the target; 40 stored against 100 gives 0.4.
        return Mathf.Clamp01(totalStored / amount);
    }
}
