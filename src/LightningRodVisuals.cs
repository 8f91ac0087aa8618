/*
 * Lightning rod visuals, adding nothing to the generic MachineVisuals base.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class LightningRodVisuals : MachineVisuals<LightningRodInstance, LightningRodDefinition>
{
}
