/*
 * Shows a particle effect while the scanner's power warning is active and stops it once the
 * warning clears.
 */
using System;
using UnityEngine;

public class SonarScannerVisuals : MachineVisuals<SonarScannerInstance, SonarScannerDefinition>
{

    [SerializeField]
    ParticleSystem needPowerEffect;
    private bool needPowerEffectIsPlaying = false;

    public override void UpdateVisuals(ref SonarScannerInstance machineInstance, float dt, Span<Matrix4x4> dynamicLocalMatrices)
    {
        base.UpdateVisuals(ref machineInstance, dt, dynamicLocalMatrices);

        // The playing flag is passed by ref so the helper can tell whether the effect must be
        // started or stopped.
        WELVEREL_Utils.UpdateParticleSystem(needPowerEffect, ref needPowerEffectIsPlaying, cachedInstance.powerInfo.showPowerWarning);
    }
}
