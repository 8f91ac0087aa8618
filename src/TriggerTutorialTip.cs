using UnityEngine;

[System.Serializable]
[ConditionCategory("Trigger")]
public class TriggerTutorialTip : SimpleIfCondition
{
    public override string name => "Trigger Tutorial Tip";

    [SerializeField] private MachineTypeEnum _lastBuiltMachineType = default(MachineTypeEnum);
    [SerializeField] private TutorialTip _tutorialTipPrefab = null;
    [SerializeField] private Vector3 _offsetPosition = Vector3.zero;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // Evaluating this condition shows the tip, so the tip appears when the condition is
        // checked. The result depends on whether the tip was triggered.
        return PlayerQuestSystem.instance.TriggerTutorialTip(_lastBuiltMachineType, _tutorialTipPrefab, _offsetPosition);
    }
}
