/*
 * Declares the stairs visuals type, adding nothing to its generic base.
 */
using UnityEngine;

public class StairsVisuals : MachineVisuals<StairsInstance, StairsDefinition>
{
}
