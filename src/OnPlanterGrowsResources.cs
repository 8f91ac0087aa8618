/*
 * Tracks how much of one plant resource the player has grown against a target amount. The pass
 * test and the grown amount both come from the quest system. Progress is the grown amount divided
 * by the target, clamped to 0..1.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("Planter")]
public class OnPlanterGrowsResources : ProgressionCondition
{
    public override string name => "On Planter Grows Resources";

    [Tooltip("Target plant to check.")]
    [SerializeField] private ResourceInfo targetPlant = null;
    [Tooltip("Target amount of target plant grown.")]
    [SerializeField] private int amount = 0;

	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return PlayerQuestSystem.instance.HasGrownPlant(targetPlant, amount);
    }

    public override bool showProgressBar => true;
	/// <summary>
	/// The progress bar maximum is the raw target amount. For example, 3 grown out of 12 shows
	/// 0.25.
	/// </summary>
	public override int progressMax => amount;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return Mathf.Clamp01((float)PlayerQuestSystem.instance.AmountGrown(targetPlant) / (float)amount);
    }
}
