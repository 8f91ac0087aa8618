/*
 * Chest visuals with no behavior beyond the generic machine visuals base.
 */
using UnityEngine;

public class ChestVisuals : MachineVisuals<ChestInstance, ChestDefinition>
{
}
