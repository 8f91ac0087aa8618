using UnityEngine;

[System.Serializable]
[ConditionCategory("Inserters")]
public class OnInserterGiveToOrTakeFromType : SimpleIfCondition
{
	public override string name => "On Inserter Give To or Take From Type";

    [Tooltip("OPTIONAL: A target TYPE to give to.")]
    [SerializeField] private MachineTypeEnum givesTo = default(MachineTypeEnum);
    [Tooltip("OPTIONAL: A target TYPE to take from.")]
    [SerializeField] private MachineTypeEnum takesFrom = default(MachineTypeEnum);
    [Tooltip("The specific resource taken or given.")]
    [SerializeField] private ResourceInfo targetResource = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		// Either direction is enough. Each side passes through its own optional type, which may be
		// left at the default.
		return PlayerQuestSystem.instance.HasInserterGivenToType(givesTo, targetResource) || PlayerQuestSystem.instance.HasInserterTakenFromType(takesFrom, targetResource);
	}
}
