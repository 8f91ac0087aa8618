using UnityEngine;

[System.Serializable]
[ConditionCategory("Inserters")]
public class OnInserterTake : SimpleIfCondition
{
	public override string name => "On Inserter Take";

    [Tooltip("OPTIONAL: A specific target to take from.")]
    [SerializeField] private BuilderInfo takeFrom = null;
    [Tooltip("The specific resource taken.")]
    [SerializeField] private ResourceInfo targetResource = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // A null takeFrom is passed through unchanged, and the quest system decides whether it
        // matches any source.
        return PlayerQuestSystem.instance.HasInserterTaken(takeFrom, targetResource);
	}
}
