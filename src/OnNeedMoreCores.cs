using UnityEngine;

[System.Serializable]
[ConditionCategory("Research")]
public class OnNeedMoreCores : SimpleIfCondition
{
	public override string name => "On Need More Cores";

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		// Only the quest system decides whether more cores are needed.
		return PlayerQuestSystem.instance.NeedsMoreCores();
	}
}
