using UnityEngine;

[System.Serializable]
[ConditionCategory("Scanning")]
public class OnScannedSpecificObject : SimpleIfCondition
{
	public override string name => "On Scanned Specific Object";

    [QuestMarker]
    [SerializeField] private string scannableObjectTag = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // This works the same as OnInteraction: the tag is read as a quest marker and stays true
        // once triggered.
        return PlayerQuestSystem.instance.HasQuestMarkerBeenTriggered(scannableObjectTag);
    }
}
