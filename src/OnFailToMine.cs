/*
 * Conditions met when the player fails to mine, one per tool: pickaxe, drill, MOLE and charge. The
 * abstract base holds the optional VoxelMaterial filter. Each subclass supplies only a display
 * name and forwards that material to its own PlayerQuestSystem failure query.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Mining")]
public abstract class OnFailToMineMaterial : SimpleIfCondition
{
    [Tooltip("Can be left empty, in which case condition will be met when the player fails to mine ANY ore")]
    [SerializeField]
    protected VoxelMaterial materialType;
}

[System.Serializable]
[ConditionCategory("Mining")]
public class OnFailToMineWithPickaxe : OnFailToMineMaterial
{
    public override string name
    {
        get
        {
            return "On Fail To Mine With Pickaxe";
        }
    }

    /// <summary>
    /// The subclasses differ only in which PlayerQuestSystem query they call with the shared
    /// material.
    /// </summary>
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasFailedToMineMaterialWithPickaxe(materialType);
}

[System.Serializable]
[ConditionCategory("Mining")]
public class OnFailToMineWithDrill : OnFailToMineMaterial
{
    public override string name
    {
        get
        {
            return "On Fail To Mine With Drill";
        }
    }

    /// <summary>
    /// Same filter as its siblings, forwarded to the drill-specific failure query.
    /// </summary>
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasFailedToDrillMaterial(materialType);
}

[System.Serializable]
[ConditionCategory("Mining")]
public class OnFailToMineWithMOLE : OnFailToMineMaterial
{
    public override string name
    {
        get
        {
            return "On Fail To Mine With Mole";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasFailedToMineMaterialWithMOLE(materialType);
}

[System.Serializable]
[ConditionCategory("Mining")]
public class OnFailToMineWithCharge : OnFailToMineMaterial
{
    public override string name
    {
        get
        {
            return "On Fail To Mine With Charge";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasFailedToMineMaterialWithCharge(materialType);
}
