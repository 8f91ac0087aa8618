/*
 * Renders smelters with the shared machine visuals and no extra behaviour.
 */
using UnityEngine;

public class SmelterVisuals : MachineVisuals<SmelterInstance, SmelterDefinition>
{
}
