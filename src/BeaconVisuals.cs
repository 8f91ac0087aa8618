using UnityEngine;
using FMODUnity;

/// <summary>
/// No beacon-specific visuals; base behaviour only.
/// </summary>
public class BeaconVisuals : MachineVisuals<BeaconInstance, BeaconDefinition>
{
  //Leaving here in case we want to make a beacon Visualization.
}
