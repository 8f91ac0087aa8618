/*
 * Generic machine visuals bound to the elevator instance and definition, adding nothing.
 */
using UnityEngine;

public class RepairableElevatorVisuals : MachineVisuals<RepairableElevatorInstance, RepairableElevatorDefinition>
{
}
