/*
 * Memory tree visuals that add nothing to the generic MachineVisuals base.
 */
using Unity.Collections;
using UnityEngine;

public class MemoryTreeVisuals : MachineVisuals<MemoryTreeInstance, MemoryTreeDefinition>
{

}
