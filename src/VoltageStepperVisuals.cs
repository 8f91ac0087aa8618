/*
 * Binds the generic machine visuals to voltage stepper instance and definition types.
 */
using UnityEngine;

public class VoltageStepperVisuals : MachineVisuals<VoltageStepperInstance, VoltageStepperDefinition>
{
}
