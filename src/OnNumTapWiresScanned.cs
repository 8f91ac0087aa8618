using UnityEngine;

[System.Serializable]
[ConditionCategory("Scanning")]
public class OnNumTapWiresScanned : SimpleIfCondition
{
	public override string name => "On Number of Tap Wires Scanned";
    
	[SerializeField] private int amount = 0;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
	{
		// An amount of 0 or less is met immediately.
		return PlayerQuestSystem.instance.GetNumOfTapWiresScanned() >= amount;
	}
}
