/*
 * An energy condition that is true when at least two voltage steppers on the same high-voltage
 * network are stepping at the same time. It scans every active stepper. For each one that is
 * stepping and belongs to a network, it searches that network's steppers for another one, told
 * apart by instance id, that is also stepping.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
[ConditionCategory("Energy")]
public class OnVoltageStepped : SimpleIfCondition
{
    public override string name => "On Voltage Stepped";

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        bool voltageBeingStepped = false;
        var instances = MachineManager.instance.GetMachineList<VoltageStepperInstance, VoltageStepperDefinition>(MachineTypeEnum.VoltageStepper);
        if (instances != null)
        {
            instances.RunFunctionOnAllActive((ref VoltageStepperInstance activeInstance, out bool earlyOut) =>
            {
                earlyOut = false;
                // Once a pair is found, the flag skips all further checks and earlyOut ends the
                // scan.
                if (!voltageBeingStepped && activeInstance.isSteppingVoltage)
                {
                    int networkIndex = activeInstance.powerInfo.hvNetwork;
                    // A negative index means the stepper is on no network, so there is nothing to
                    // pair it with.
                    if (networkIndex >= 0)
                    {
                        HighVoltageNetwork network = HighVoltageNetwork.GetNetwork(networkIndex);
                        if (network.voltageSteppers.Count > 1)
                        {
                            for (int j = 0; j < network.voltageSteppers.Count; j++)
                            {
                                // Skips the stepper being examined so it cannot count as its own
                                // partner.
                                if (network.voltageSteppers[j].instanceId != activeInstance.commonInfo.instanceId)
                                {
                                    if (network.voltageSteppers[j].Get().isSteppingVoltage)
                                    {
                                        voltageBeingStepped = true;
                                        earlyOut = true;
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        return voltageBeingStepped;
    }
}
