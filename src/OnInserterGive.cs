using UnityEngine;

[System.Serializable]
[ConditionCategory("Inserters")]
public class OnInserterGive : SimpleIfCondition
{
	public override string name => "On Inserter Give";

    [Tooltip("OPTIONAL: A specific target to give to.")]
    [SerializeField] private BuilderInfo givesTo = null;
    [Tooltip("The specific resource given.")]
    [SerializeField] private ResourceInfo targetResource = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // A null givesTo leaves the target unrestricted, as the OPTIONAL tooltip says; whether
        // that works depends on the quest system.
        return PlayerQuestSystem.instance.HasInserterGiven(givesTo, targetResource);
    }
}
