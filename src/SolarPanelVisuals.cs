/*
 * Plays the solar panel's animations only while the panel reports negative power consumption, that
 * is, while it is generating.
 */
using System;
using UnityEngine;

public class SolarPanelVisuals : MachineVisuals<SolarPanelInstance, SolarPanelDefinition>
{
    public override void UpdateVisuals(ref SolarPanelInstance machineInstance, float dt, Span<Matrix4x4> dynamicLocalMatrices)
    {
        base.UpdateVisuals(ref machineInstance, dt, dynamicLocalMatrices);
        UpdateAnims(dt, myInstRef.Get().powerInfo.curPowerConsumption < 0f, dynamicLocalMatrices);
    }
}
