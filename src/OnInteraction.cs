using UnityEngine;

[System.Serializable]
[ConditionCategory("Trigger")]
public class OnInteraction : SimpleIfCondition
{
    public override string name => "On Interaction";

    [QuestMarker]
    [SerializeField] private string _questMarker = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // This is true once the marker has been triggered, so it stays satisfied on later checks.
        return PlayerQuestSystem.instance.HasQuestMarkerBeenTriggered(_questMarker);
    }
}
