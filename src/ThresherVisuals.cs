/*
 * Binds the generic machine visuals to thresher instance and definition types.
 */
using UnityEngine;

public class ThresherVisuals : MachineVisuals<ThresherInstance, ThresherDefinition>
{
}
