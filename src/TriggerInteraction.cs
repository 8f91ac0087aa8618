using UnityEngine;

[System.Serializable]
[ConditionCategory("Trigger")]
public class TriggerInteraction : SimpleIfCondition
{
    public override string name => "Trigger Interaction";

    [QuestMarker]
    [SerializeField] private string _questMarker = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // Evaluating this condition fires the interaction itself, so each call to Evaluate has a
        // side effect, and the result comes from the trigger call.
        return PlayerQuestSystem.instance.TriggerQuestDrivenInteraction(_questMarker);
    }
}
