/*
 * Becomes true once the quest system reports that the power network has stayed below powerPercent
 * for at least lowPowerDuration seconds. The timing and the network reading both happen in that
 * call, not here.
 */
using UnityEngine;

[ConditionCategory("Energy")]
public class OnNetworkLowOnPower : SimpleIfCondition
{
    public override string name => "On Network Low On Power";

    [Tooltip("Condition will be TRUE if the grid has less than this percent of power")]
    [SerializeField] private float powerPercent = 0.5f;
    [Tooltip("Low power needs to be maintained for this long (in seconds) for the condition to be true")]
    [SerializeField] private float lowPowerDuration = 1.0f;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasPowerNetworkBeenUnderForDuration(powerPercent, lowPowerDuration);
    }
}
