/*
 * Compares the skyhook distance recorded by the quest system with a configured amount. Progress is
 * that distance divided by the amount, clamped to 0..1, and progressMax shows the amount rounded
 * to an int.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("Monorail")]
public class OnSkyhookDistanceTraveled : ProgressionCondition
{
    public override string name => "On Skyhook Distance Travelled";

    [Tooltip("The distance travelled on skyhook.")]
    [SerializeField] private float distanceAmount = 0;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // With an amount of 250 and 100 travelled this returns false, and Progress reports 0.4.
        return PlayerQuestSystem.instance.skyhookDistanceTravelled >= distanceAmount;
    }

    public override bool showProgressBar => true;
    public override int progressMax => distanceAmount.RoundToInt();

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return Mathf.Clamp01(PlayerQuestSystem.instance.skyhookDistanceTravelled / distanceAmount);
    }
}
