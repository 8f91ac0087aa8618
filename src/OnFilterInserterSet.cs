using UnityEngine;

[System.Serializable]
[ConditionCategory("Inserters")]
public class OnFilterInserterSet : SimpleIfCondition
{
	public override string name => "On Filter Inserter Set";

    [Tooltip("The specific resource set on the filter.")]
    [SerializeField] private ResourceInfo targetResource = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		// This is true once a filter inserter has been set to targetResource, as reported by the
		// quest system.
		return PlayerQuestSystem.instance.HasFilterInserterBeenSet(targetResource);
	}
}
