using UnityEngine;

[System.Serializable]
[ConditionCategory("Mining")]
public class OnMiningChargeDetonated : ProgressionCondition
{
	public override string name => "On Mining Charge Detonated X Times";

    [Tooltip("How many times should the player detonate charges for this condition to return TRUE")]
    [SerializeField] private int numberOfDetonations = 1;

    public override bool showProgressBar => false;

    /// <summary>
    /// Check the specified condition. Return true if the condition is allowed.
    /// </summary>
    /// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // The detonation count comes from the quest system, so it is a running total and not a
        // per-quest count.
        if (PlayerQuestSystem.instance.ChargesDetonated >= numberOfDetonations)
        {
            return true;
        }
        return false;
    }

	public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
	{
        // The bar is hidden, so Progress only reports 0 or 1.
        return Evaluate(otherConditions) ? 1 : 0;
	}

}
