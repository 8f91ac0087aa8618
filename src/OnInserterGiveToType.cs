using UnityEngine;

[System.Serializable]
[ConditionCategory("Inserters")]
public class OnInserterGiveToType : SimpleIfCondition
{
	public override string name => "On Inserter Give To Type";

    [Tooltip("OPTIONAL: A specific target TYPE to give to.")]
    [SerializeField] private MachineTypeEnum givesTo = default(MachineTypeEnum);
    [Tooltip("The specific resource given.")]
    [SerializeField] private ResourceInfo targetResource = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		// The default enum value is passed through as it is; the quest system decides whether it
		// means any type.
		return PlayerQuestSystem.instance.HasInserterGivenToType(givesTo, targetResource);
	}
}
