/*
 * Structure visuals use the generic machine visuals unchanged and add no members.
 */
using UnityEngine;

public class StructureVisuals : MachineVisuals<StructureInstance, StructureDefinition>
{
}
