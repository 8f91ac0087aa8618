using UnityEngine;

[System.Serializable]
[ConditionCategory("Planter")]
public class OnPlanterStartGrowing : SimpleIfCondition
{
    public override string name => "On Planter Start Growing";

    [Tooltip("Target plant to check.")]
    [SerializeField] private ResourceInfo targetPlant = null;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // This is true while targetPlant is growing in any planter, as reported by the quest
        // system.
        return PlayerQuestSystem.instance.IsPlanterGrowing(targetPlant);
    }
}
