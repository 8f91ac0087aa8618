using UnityEngine;

[System.Serializable]
[ConditionCategory("Scanning")]
public class OnTapWireInserted : SimpleIfCondition
{
	public override string name => "On Tap Wire Inserted";
	[SerializeField] private int tapWireIndex;


	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
	{
		// The index is passed as it is; checking its range is left to the quest system.
		return PlayerQuestSystem.instance.IsTapWireInserted(tapWireIndex);
	}
}
