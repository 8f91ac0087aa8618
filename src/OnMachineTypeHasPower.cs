using UnityEngine;

[ConditionCategory("Energy")]
public class OnMachineTypeHasPower : SimpleIfCondition
{
    public override string name => "On Machine Type Has Power";

    [SerializeField] private MachineTypeEnum machineType;

    /// <summary>
    /// Check the specified condition. Return true if the condition is allowed.
    /// </summary>
    /// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // This is true when at least one machine of the chosen type is powered. The list is used
        // without a null check.
        return MachineManager.instance.GetMachineList(machineType).IsAnyPowered();
    }
}
