/*
 * Quest condition that completes once PlayerQuestSystem reports the assembler has produced at
 * least targetAmount of targetResource. Its progress is the crafted amount divided by that target.
 * AssemblerStats is a plain holder pairing one resource with its running assembled count.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("Assembler")]
public class OnAssemblerCrafts : ProgressionCondition
{
    [SerializeField]
    private ResourceInfo targetResource;
    [SerializeField]
    private int targetAmount = 1;

    public override string name
    {
        get
        {
            return "On Assembler Crafts";
        }
    }

    public override bool showProgressBar => true;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasAssemblerCrafted(targetResource, targetAmount);

    public override int progressMax => targetAmount;

    public override float Progress(List<ProgressionCondition> otherConditions)
        => Mathf.Clamp01((float)PlayerQuestSystem.instance.AmountCrafted(targetResource) / (float)targetAmount);
}

public class AssemblerStats
{
    public ResourceInfo resource;
    public int amountAssembled;

    public AssemblerStats(ResourceInfo res, int amount = 1) {
        resource = res;
        amountAssembled = amount;
    }
    /// <summary>
    /// A new AssemblerStats already counts 1 by default, so the first increment after construction
    /// brings the total to 2.
    /// </summary>
    public void IncrementAssembled(int increment = 1) {
        amountAssembled += increment;
    }
}
