using UnityEngine;

[System.Serializable]
[ConditionCategory("Scanning")]
public class OnScannedSpecificObjectEvent : SimpleIfCondition
{
	public override string name => "On Scanned Specific Object Event";

    [QuestMarker]
    [SerializeField] private string scannableObjectTag = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // This is only true in the frame the scan happens, so it must be evaluated every frame or
        // the event is missed.
        return PlayerQuestSystem.instance.HasQuestMarkerBeenTriggeredThisFrame(scannableObjectTag);
    }
}
