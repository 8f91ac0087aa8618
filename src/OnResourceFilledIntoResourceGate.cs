/*
 * Measures how much of one required resource has been put into the machine linked to a door
 * configuration. It passes once that amount reaches the quantity the configuration requires. On
 * first call, GetCurrentCount finds the resource's slot index and required quantity and stores
 * them in non-serialized fields. It then reads that inventory stack from a resource gate or
 * repairable elevator. Evaluate, progressMax and Progress all read those stored values.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("FADs")]
public class OnResourceFilledIntoResourceGate : ProgressionCondition
{
    public override string name => "Resource Filled Into ResourceGate";

    [SerializeField] private GatedDoorConfiguration doorConfig;
    [SerializeField] private ResourceInfo resType;

    /// <summary>
    /// A value of -1 means the slot has not been looked up yet. int.MaxValue marks a failed lookup,
    /// so the search and the error log happen only once.
    /// </summary>
    [System.NonSerialized] private int targetIndex = -1;
    [System.NonSerialized] private int targetCount = 1;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return GetCurrentCount() >= targetCount;
    }

    private int GetCurrentCount()
    {
        if (targetIndex < 0)
        {
            if (doorConfig != null)
            {
                // reqTypes and reqQuantities are read at the same index, and the first entry that
                // matches wins.
                for (int i = 0; i < doorConfig.reqTypes.Length; i++)
                {
                    if (doorConfig.reqTypes[i] == resType)
                    {
                        targetIndex = i;
                        targetCount = doorConfig.reqQuantities[i];
                        break;
                    }
                }
            }

            // A null resource, a resource the config does not list, or a quantity of 0 or less all
            // count as failure. targetCount is reset to 1, so the count of 0 returned from then on
            // keeps Evaluate false.
            if (
                resType == null ||
                targetIndex < 0 ||
                targetCount <= 0
            )
            {
                targetIndex = int.MaxValue;
                targetCount = 1;
                Debug.LogError($"Couldn't find '{resType}' in gate config '{doorConfig}'", doorConfig);
                return 0;
            }
        }

        if (targetIndex == int.MaxValue || !GameState.instance.resourceGateLookupByConfigType.TryGetValue(doorConfig.uniqueId, out var machineRef))
        {
            return 0;
        }

        if (machineRef.typeIndex == MachineTypeEnum.ResourceGate)
        {
            ref var machine = ref machineRef.Get<ResourceGateInstance>();
            // An activated gate counts as full and returns exactly targetCount, whatever is left
            // in its inventory.
            if (machine.beenActivated)
            {
                return targetCount;
            }

            ref var inventory = ref machine.GetInputInventory();

            // If the resolved slot lies past the machine's inventory, the count is 0.
            if (targetIndex >= inventory.myStacks.Length)
            {
                return 0;
            }

            return inventory.myStacks[targetIndex].count;
        }
        else if (machineRef.typeIndex == MachineTypeEnum.RepairableElevator)
        {
            ref var machine = ref machineRef.Get<RepairableElevatorInstance>();
            // The inventory is read only when the elevator is at exactly the configured repair
            // level. With repairLevel 2, state 3 returns targetCount and state 1 returns 0.
            if (machine.interactionState != doorConfig.repairLevel)
            {
                return machine.interactionState >= doorConfig.repairLevel ? targetCount : 0;
            }

            ref var inventory = ref machine.GetInputInventory();

            if (targetIndex >= inventory.myStacks.Length)
            {
                return 0;
            }

            return inventory.myStacks[targetIndex].count;
        }

        return 0;
    }

    public override bool showProgressBar => true;
    /// <summary>
    /// This reads 1 until GetCurrentCount has resolved the real quantity.
    /// </summary>
    public override int progressMax => targetCount;

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // GetCurrentCount runs first because its first call may replace targetCount. The result is
        // not clamped, so a count above the target gives a value above 1.
        var count = GetCurrentCount();
        if (targetCount <= 0)
        {
            return 0;
        }

        return count / (float)targetCount;
    }
}
