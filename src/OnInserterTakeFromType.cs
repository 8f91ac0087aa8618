using UnityEngine;

[System.Serializable]
[ConditionCategory("Inserters")]
public class OnInserterTakeFromType : SimpleIfCondition
{
	public override string name => "On Inserter Take From Type";

    [Tooltip("OPTIONAL: A specific target TYPE to take from.")]
    [SerializeField] private MachineTypeEnum takeFrom = default(MachineTypeEnum);
    [Tooltip("The specific resource given.")]
    [SerializeField] private ResourceInfo targetResource = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		// The default enum value means an unset takeFrom; how it matches is left to the quest
		// system.
		return PlayerQuestSystem.instance.HasInserterTakenFromType(takeFrom, targetResource);
	}
}
