using UnityEngine;

/// <summary>
/// Water wheels have no visuals of their own beyond the generic machine visuals.
/// </summary>
public class WaterWheelVisuals : MachineVisuals<WaterWheelInstance, WaterWheelDefinition>
{

}
