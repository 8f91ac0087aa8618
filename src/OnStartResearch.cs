using UnityEngine;

[System.Serializable]
[ConditionCategory("Research")]
public class OnStartResearch : SimpleIfCondition
{
	public override string name => "On Start Research";

    [SerializeField] private Unlock targetUnlock = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		// A null targetUnlock counts as met right away, so a condition left unset never blocks.
		return targetUnlock == null || TechTreeState.instance.IsUnlockActive(targetUnlock.uniqueId);
	}
}
