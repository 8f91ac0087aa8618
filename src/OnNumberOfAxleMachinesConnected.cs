/*
 * Checks whether any single axle connection group of unprotected machines has reached a goal count
 * of generators, water wheels or both. It walks the active power generators and then the water
 * wheels, reads each machine's connection group counts, and keeps the largest value seen in each
 * category. The best single group decides the result; counts from different groups are never added
 * together.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("Energy")]
public class OnNumberOfAxleMachinesConnected : SimpleIfCondition
{
    /// <summary>
    /// Selects which of the three tracked maxima is compared with goalCount.
    /// </summary>
    public enum AxleTypes
    {
        Generators,
        Waterwheels,
        WaterwheelsAndGenerators,
    }

    public override string name => "On Number Of Axle Machines Connected";

    public AxleTypes axleType;
    public int goalCount;

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // All maxima start at 0, so a goalCount of 0 or less is met even when there are no
        // machines at all.
        int max_axles_generators = 0;
        int max_axles_waterwheels = 0;
        int max_axles_both = 0;

        var listing = MachineManager.instance.GetMachineList<PowerGeneratorInstance, PowerGeneratorDefinition>(MachineTypeEnum.PowerGenerator);
        if (listing != null)
        {
            // Protected machines are skipped here, so a group is only seen through an unprotected
            // member.
            listing.RunFunctionOnAllActive((ref PowerGeneratorInstance g) =>
            {
                // Protected (pre-built) machines are skipped, so only the player's own count toward
                // the goal.
                if ((g.commonInfo.protectionStatus & ProtectionStatus.Protected) > 0)
                {
                    return;
                }

                int axle_generators = g.axleConnector.connectionGroup.numberOfPowerConverters;
                int axle_waterwheels = g.axleConnector.connectionGroup.numberOfWaterWheels;

                if (axle_generators > max_axles_generators)
                    max_axles_generators = axle_generators;

                if (axle_waterwheels > max_axles_waterwheels)
                    max_axles_waterwheels = axle_waterwheels;

                // The combined maximum is the largest per-group sum, not the two separate maxima
                // added together. For example, one group with 2 generators and 3 wheels plus
                // another group with 4 generators gives 5, not 4 + 3 = 7.
                if (axle_generators + axle_waterwheels > max_axles_both)
                    max_axles_both = axle_generators + axle_waterwheels;
            });
        }
        // Water wheels are walked as well, because a group with no unprotected generator is never
        // reached by the first loop.
        var listing2 = MachineManager.instance.GetMachineList<WaterWheelInstance, WaterWheelDefinition>(MachineTypeEnum.WaterWheel);
        if (listing2 != null)
        {
            listing2.RunFunctionOnAllActive((ref WaterWheelInstance w) =>
            {
                if ((w.commonInfo.protectionStatus & ProtectionStatus.Protected) > 0)
                {
                    return;
                }

                int axle_generators = w.axleConnector.connectionGroup.numberOfPowerConverters;
                int axle_waterwheels = w.axleConnector.connectionGroup.numberOfWaterWheels;

                if (axle_generators > max_axles_generators)
                    max_axles_generators = axle_generators;

                if (axle_waterwheels > max_axles_waterwheels)
                    max_axles_waterwheels = axle_waterwheels;

                if (axle_generators + axle_waterwheels > max_axles_both)
                    max_axles_both = axle_generators + axle_waterwheels;
            });
        }

        // Only the branch that matches axleType can return true.
        if (axleType == AxleTypes.Generators && max_axles_generators >= goalCount)
            return true;

        if (axleType == AxleTypes.Waterwheels && max_axles_waterwheels >= goalCount)
            return true;

        if (axleType == AxleTypes.WaterwheelsAndGenerators && max_axles_both >= goalCount)
            return true;

        return false;
    }
}
