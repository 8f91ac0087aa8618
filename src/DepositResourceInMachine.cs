/*
 * Condition asking PlayerQuestSystem whether the player has deposited a resource into a machine
 * type the required number of times. ResourceAmountPair holds a resource id with a count, and its
 * comparer treats pairs as equal by id alone.
 */
using System.Collections.Generic;

[System.Serializable]
[ConditionCategory("Crafting")]
public class OnMachineResourceDesposit : SimpleIfCondition
{
    [UnityEngine.SerializeField]
    private MachineTypeEnum type;

    [UnityEngine.SerializeField]
    private ResourceInfo info;

    [UnityEngine.SerializeField]
    private int amount;

    public override string name { get { return "Number of Times Desposited Resources in Machine"; } }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasDepositedNumberOfResourcesIntoMachine(type, info, amount);
}

public class ResourceAmountPair : IEqualityComparer<ResourceAmountPair>
{
    public int resourceId;
    public int amount;

    public ResourceAmountPair(ResourceInfo info, int amount = 0)
    {
        resourceId = info.uniqueId;
        this.amount = amount;
    }

    public ResourceAmountPair(int resourceId = -1, int amount = 0)
    {
        this.resourceId = resourceId;
        this.amount = amount;
    }

    /// <summary>
    /// Equality ignores amount, so pairs with the same resourceId and amounts 3 and 7 match; using
    /// the id as the hash keeps hashing consistent with that.
    /// </summary>
    public bool Equals(ResourceAmountPair x, ResourceAmountPair y)
    {
        return x.resourceId == y.resourceId;
    }
    public int GetHashCode(ResourceAmountPair obj)
    {
        return obj.resourceId;
    }

    public void Increment(int amount = 1)
    {
        this.amount += amount;
    }
}
