/*
 * Runs a staged build animation for one belt segment in a run that is built in sequence. Each
 * segment owns an equal slice of the overall progress range, and its shader gets that slice as a
 * UV offset and scale. SetupEffect must run before AdditionalBeltEffectSetup, because it creates
 * the property block the latter writes into. It must also run before each reuse, because it clears
 * the one-shot flags and stops leftover particles. UpdateEffect is then called with rising
 * progress: it remaps progress through a curve, pushes it to every material slot, and starts,
 * moves or stops each particle system the first time progress crosses that system's threshold.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeltBuildEffect : BuildEffect
{
    [Tooltip("Time it takes for the rising build plane effect to go from bottom to top")]
    [Space(10)]
    [Range(0.0f, 1.0f)]
    public float positionLerpDuration = 0.5f;

    [Tooltip("Point Light that emits from the rising build effect plane")]
    public Light buildPlaneLight;
    [Tooltip("Color Gradient over lifetime of the Point Light that emits from the rising build effect plane")]
    public Gradient buildPlaneLightColor;
    [Tooltip("Range over lifetime of the Point Light that emits from the rising build effect plane")]
    public AnimationCurve buildPlaneLightRange;

    [Tooltip("Rising build effect plane's particle system")]
    [Space(10)]
    public ParticleSystem buildPlanePS;
    public ParticleSystem fallingCubesPS;

    /// <summary>
    /// The two kill switch timings scale this belt's progress window: with start 0.5, end 0.75 and
    /// timing 0.8, the system starts at 0.4 and stops at 0.6.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float buildPlaneParticleKillSwitchTiming;
    [Range(0.0f, 1.0f)]
    public float cubeParticleKillSwitchTiming;

    [Tooltip("Spark burst effect that plays in stage 5")]
    public ParticleSystem buildCompletePS;
    [Tooltip("Timing of Spark burst effect that plays in stage 5")]
    [Range(0.0f, 1.0f)]
    public float buildCompleteTiming;

    [Tooltip("Drop and Smoke effect that plays in stage 6")]
    public ParticleSystem dropPS;
    [Tooltip("Timing of Drop and Smoke effect that plays in stage 6")]
    [Range(0.0f, 1.0f)]
    public float dropTiming;

    [Space(10)]
    public float screenshakeStrength;
    [Range(0.0f, 1.0f)]
    public float screenshakeTiming;

    [Tooltip("Progress Curve for the effect. Linear line means play as normal, but tweak the curve to say prolong the ending of the effect")]
    [Space(10)]
    public AnimationCurve progressCurve;

    private MaterialPropertyBlock propBlock;

    /// <summary>
    /// One-shot flags: each stage fires only on the first update that crosses its threshold, and
    /// SetupEffect resets them all.
    /// </summary>
    private bool startedCubeParticles;
    private bool killedCubeParticles;
    private bool turnedOffCubeParticles;

    private bool startedBuildPlaneParticles;
    private bool killedBuildPlaneParticles;
    private bool turnedOffBuildPlaneParticles;

    private bool playedComplete;
    private bool turnedOffCompleteParticles;

    private bool playedDrop;
    private bool triggeredScreenshake;

    private bool buildBackwards;

    /// <summary>
    /// This belt's share of progress, set in AdditionalBeltEffectSetup; on a fresh instance both
    /// stay 0 if it is never called.
    /// </summary>
    private float startProgress;
    private float endProgress;

    private MachineInstanceRef<ConveyorInstance> instRef;

    public void AdditionalBeltEffectSetup(List<Renderer> renderers, int numBelts, int beltIndex, bool buildBackwards, MachineInstanceRef<ConveyorInstance> instRef)
    {
        // Rescale and offset place this belt's UVs within the combined run of numBelts belts; with
        // numBelts 4 and beltIndex 2 the scale is 4 and the offset is 0.5.
        propBlock.SetFloat(ShaderIDManager.BuildEffectUVRescale, numBelts);
        propBlock.SetFloat(ShaderIDManager.BuildEffectUVOffset, (float)beltIndex / numBelts);
        propBlock.SetFloat(ShaderIDManager.BuildEffectUVBackwards, buildBackwards ? 1f : 0f);
        // The same example gives startProgress 0.5 and endProgress 0.75, a quarter of the progress
        // for each belt. With numBelts of 0 these float divisions give infinity or NaN.
        startProgress = 1f / numBelts * beltIndex;
        endProgress = startProgress + (1f / numBelts);
        this.buildBackwards = buildBackwards;
        this.instRef = instRef;

        foreach (Renderer renderer in renderers)
        {
            // Sets the block on the whole renderer, whereas SetupEffect and UpdateEffect set it
            // for each material slot.
            renderer.SetPropertyBlock(propBlock);
        }
    }

    public override void DisableAllParticles()
    {
        // Each system is null-checked here, unlike in SetupEffect, and the build plane light is
        // left as it is.
        if (buildPlanePS != null)
        {
            buildPlanePS.gameObject.SetActive(false);
        }

        if (buildCompletePS != null)
        {
            buildCompletePS.gameObject.SetActive(false);
        }

        if (dropPS != null)
        {
            dropPS.gameObject.SetActive(false);
        }

        if (fallingCubesPS != null)
        {
            fallingCubesPS.gameObject.SetActive(false);
        }
    }

    public override void SetupEffect(List<Renderer> renderers, bool isErasing, BuilderInfo info)
    {
        // The block is created once and kept across reuse, so earlier values such as the UV
        // settings remain until they are overwritten.
        if (propBlock == null)
        {
            propBlock = new MaterialPropertyBlock();
        }

        startedCubeParticles = false;
        killedCubeParticles = false;
        turnedOffCubeParticles = false;
        startedBuildPlaneParticles = false;
        killedBuildPlaneParticles = false;
        turnedOffBuildPlaneParticles = false;
        playedComplete = false;
        turnedOffCompleteParticles = false;
        playedDrop = false;
        triggeredScreenshake = false;


        // Stop the particle systems in case they were left over from the previous time one of these was spawned
        buildCompletePS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        dropPS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        fallingCubesPS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        buildPlanePS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        buildPlaneLight.gameObject.SetActive(false);

        // Turn these off until needed
        buildCompletePS.gameObject.SetActive(false);
        dropPS.gameObject.SetActive(false);
        buildPlanePS.gameObject.SetActive(false);
        fallingCubesPS.gameObject.SetActive(false);

        propBlock.SetFloat(ShaderIDManager.IsErasing, isErasing ? 1f : 0f);

        for (int i = 0; i < renderers.Count; i++)
        {
            // Setting the block for each material index covers renderers that have several
            // material slots.
            for (int j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                renderers[i].SetPropertyBlock(propBlock, j);
            }
        }
    }

    public override void UpdateEffect(float uncurvedProgress, List<Renderer> renderers, BuilderInfo info)
    {
        // All thresholds below compare against this curved value, not the raw input.
        float progress = progressCurve.Evaluate(uncurvedProgress);

        propBlock.SetFloat(ShaderIDManager.Progress, progress);

        for (int i = 0; i < renderers.Count; i++)
        {
            for (int j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                renderers[i].SetPropertyBlock(propBlock, j);
            }
        }

        // Turn on the cubes particle system for the current belt if we passed the start progress
        if (!startedCubeParticles && progress >= startProgress * cubeParticleKillSwitchTiming)
        {
            ConveyorInstance conveyorInst = instRef.Get();
            // Maps progress within the scaled window to 0..1 along the belt; with a window of 0.4
            // to 0.6, progress 0.5 gives 0.5. RunBezier turns that value into a position and
            // rotation on the belt.
            float particleProgress = Mathf.Clamp01((progress - (cubeParticleKillSwitchTiming * startProgress)) / (cubeParticleKillSwitchTiming * (endProgress - startProgress)));
            conveyorInst.RunBezier(particleProgress, out Vector3 particlePos, out Quaternion particleRot);

            fallingCubesPS.transform.position = particlePos;
            fallingCubesPS.transform.rotation = particleRot;

            fallingCubesPS.gameObject.SetActive(true);
            fallingCubesPS.Play();
            startedCubeParticles = true;
        }

        // Turn off the cubes particle system if we passed the start progress and pass the end progress
        if (startedCubeParticles && !killedCubeParticles && progress >= endProgress * cubeParticleKillSwitchTiming)
        {
            fallingCubesPS.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            killedCubeParticles = true;
        }

        // There is no IsAlive wait here, so the cube system is deactivated in the same call that
        // stops its emission.
        if (killedCubeParticles && !turnedOffCubeParticles)
        {
            fallingCubesPS.gameObject.SetActive(false);
            turnedOffCubeParticles = true;
        }

        // Run the cubes effect on the current belt, but also make sure that the cube system is still at the current belt's position
        if (startedCubeParticles && !killedCubeParticles)
        {
            ConveyorInstance conveyorInst = instRef.Get();
            float particleProgress = Mathf.Clamp01((progress - (cubeParticleKillSwitchTiming * startProgress)) / (cubeParticleKillSwitchTiming * (endProgress - startProgress)));
            conveyorInst.RunBezier(particleProgress, out Vector3 particlePos, out Quaternion particleRot);

            fallingCubesPS.transform.position = particlePos;
            fallingCubesPS.transform.rotation = particleRot;
        }

        // Turn on the build plane particle system and run the build effect if we passed the starting position
        if (!startedBuildPlaneParticles && progress >= startProgress * buildPlaneParticleKillSwitchTiming)
        {
            buildPlanePS.gameObject.SetActive(true);
            buildPlanePS.Play();
            buildPlaneLight.gameObject.SetActive(true);

            startedBuildPlaneParticles = true;
            // Flags TheVegetationEngine's global volume to rebuild its instanced elements; the
            // build-complete stage sets the same flag.
            TheVegetationEngine.TVEManager.Instance.globalVolume.rebuildInstancedElements = true;
        }

        // Turn off the build plane particle system at the end of turning on this belt
        if (startedBuildPlaneParticles && !killedBuildPlaneParticles && progress >= endProgress * buildPlaneParticleKillSwitchTiming)
        {
            buildPlanePS.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            buildPlaneLight.gameObject.SetActive(false);
            killedBuildPlaneParticles = true;
        }

        // Deactivation waits until the remaining particles have died out, so particles already
        // emitted can finish.
        if (killedBuildPlaneParticles && !turnedOffBuildPlaneParticles && !buildPlanePS.IsAlive())
        {
            buildPlanePS.gameObject.SetActive(false);
            turnedOffBuildPlaneParticles = true;
        }

        // Run the build plane effect on the current belt, but also make sure that the build plane system is still at the current belt's position
        if (startedCubeParticles && !killedBuildPlaneParticles)
        {
            ConveyorInstance conveyorInst = instRef.Get();
            // Uses the same window mapping as the cubes, with the build plane timing.
            float particleProgress = Mathf.Clamp01((progress - (buildPlaneParticleKillSwitchTiming * startProgress)) / (buildPlaneParticleKillSwitchTiming * (endProgress - startProgress)));
            conveyorInst.RunBezier(particleProgress, out Vector3 particlePos, out Quaternion particleRot);

            buildPlanePS.transform.position = particlePos;
            buildPlanePS.transform.rotation = particleRot;

            if (buildBackwards)
            {
                // When building backwards, the emitter is turned an extra 180 degrees about its Y
                // axis.
                buildPlanePS.transform.rotation *= Quaternion.Euler(0f, 180f, 0f);
            }

            // Colour and range are sampled at progress divided by positionLerpDuration; with a
            // duration of 0.5, progress 0.25 samples position 0.5 of the gradient and the curve.
            buildPlaneLight.color = buildPlaneLightColor.Evaluate(progress / positionLerpDuration);
            buildPlaneLight.range = buildPlaneLightRange.Evaluate(progress / positionLerpDuration);
        }

        // Turn and run the build complete effect if we passed the start position
        if (!playedComplete && progress >= buildCompleteTiming)
        {
            // buildCompleteTiming, dropTiming and screenshakeTiming are compared with overall
            // progress rather than this belt's window, so every belt segment fires them at the
            // same progress.
            buildCompletePS.gameObject.SetActive(true);
            buildCompletePS.Play();

            playedComplete = true;
            TheVegetationEngine.TVEManager.Instance.globalVolume.rebuildInstancedElements = true;
        }

        // Turn off the build complete effect at the end of its duration
        if (playedComplete && !turnedOffCompleteParticles && !buildCompletePS.IsAlive())
        {
            buildCompletePS.gameObject.SetActive(false);
            turnedOffCompleteParticles = true;
        }

        // Turn on the drop effect if we passed its starting position
        if (!playedDrop && progress >= dropTiming)
        {
            // The drop system is not deactivated during updates; only SetupEffect or
            // DisableAllParticles turns it off.
            dropPS.gameObject.SetActive(true);
            dropPS.Play();

            playedDrop = true;
        }

        // Perform a screen shake if the player is close to the drop effect
        if (!triggeredScreenshake && progress >= screenshakeTiming)
        {
            // Shake falls off with distance to the player: full within 15 units and none beyond
            // 45. At 30 units the factor is 1 - (30 - 15) / 30 = 0.5.
            float playerPenalty = 1.0f - Mathf.Clamp01((WELVEREL_Utils.Distance(transform.position, Player.instance.transform.position) - 15f) / (30f));
            PerlinScreenShake.instance.AddTrauma(screenshakeStrength * playerPenalty, false);
            triggeredScreenshake = true;
        }
    }
}
