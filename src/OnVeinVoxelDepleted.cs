/*
 * Mining condition comparing PlayerQuestSystem's depleted vein voxel count for targetOre with
 * voxelsCount. A clamped progress bar is shown only when more than one voxel is required.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[ConditionCategory("Mining")]
public class OnVeinVoxelDepleted : ProgressionCondition
{
    [Tooltip("Which ore type to check.\nCan be left empty, in which case ANY depleted vein voxel will count - if the player dug out 2 iron and 1 copper, condition will use 3.")]
    [SerializeField]
    private ResourceInfo targetOre;
    [Tooltip("How many voxels does the player need to mine out")]
    [SerializeField]
    private int voxelsCount = 1;

    public override string name
    {
        get
        {
            return "On Vein Voxel Depleted";
        }
    }

    public override bool showProgressBar => voxelsCount > 1;

    public override int progressMax => voxelsCount;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.GetVeinDepletedCount(targetOre) >= voxelsCount;

    public override float Progress(List<ProgressionCondition> otherConditions)
        => Mathf.Clamp01((float)PlayerQuestSystem.instance.GetVeinDepletedCount(targetOre) / (float)voxelsCount);
}
