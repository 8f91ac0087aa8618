using UnityEngine;

[System.Serializable]
[ConditionCategory("Inserters")]
public class OnInserterGiveOrTake : SimpleIfCondition
{
	public override string name => "On Inserter Give or Take";

    [Tooltip("OPTIONAL: A specific target to give to.")]
    [SerializeField] private BuilderInfo givesTo = null;
    [Tooltip("OPTIONAL: A specific target to take from.")]
    [SerializeField] private BuilderInfo takesFrom = null;
    [Tooltip("The specific resource taken or given.")]
    [SerializeField] private ResourceInfo targetResource = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		// Either direction is enough. Give is checked first, so take is only checked when give
		// fails.
		return PlayerQuestSystem.instance.HasInserterGiven(givesTo, targetResource) || PlayerQuestSystem.instance.HasInserterTaken(takesFrom, targetResource);
	}
}
