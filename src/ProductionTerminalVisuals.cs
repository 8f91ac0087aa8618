/*
 * Visuals for production terminals, adding nothing to the generic MachineVisuals.
 */
using UnityEngine;
using NaughtyAttributes;

public class ProductionTerminalVisuals : MachineVisuals<ProductionTerminalInstance, ProductionTerminalDefinition>
{
    
}
