/*
 * Drives a build or erase animation on a set of renderers from a progress value. SetupEffect must
 * run first: it creates the shared property block, writes the world start and end points and the
 * erase flag into every material slot, resets the one-shot flags and restarts the plane particles.
 * Each UpdateEffect then remaps progress through progressCurve and pushes it to the shaders. It
 * moves the plane and its light, swaps cross-section textures on the masked emitters, and fires
 * each one-shot effect the first time progress reaches its timing, skipping most of them while
 * erasing.
 */
using System.Collections.Generic;
using UnityEngine;
using static WELVEREL_Utils;
using static AudioManager;

public class DefaultBuildEffect : BuildEffect
{
    /// <summary>
    /// Shared by every renderer and slot; it is created lazily in SetupEffect and reused, so
    /// UpdateEffect relies on it existing and on the erase flag stored in it.
    /// </summary>
    private MaterialPropertyBlock propBlock;

    [Tooltip("Point Light that emits from the rising build effect plane")]
    public Light buildPlaneLight;
    [Tooltip("Color Gradient over lifetime of the Point Light that emits from the rising build effect plane")]
    public Gradient buildPlaneLightColor;
    [Tooltip("Range over lifetime of the Point Light that emits from the rising build effect plane")]
    public AnimationCurve buildPlaneLightRange;

    [Tooltip("Rising build effect plane's particle system")]
    public ParticleSystem buildPlanePS;
    public ParticleSystem fallingCubesPS;
    /// <summary>
    /// Curved progress at which the falling cubes stop emitting; it is also the span of progress
    /// over which the cross-section atlas is stepped through.
    /// </summary>
    [Range(0f, 1f)] public float cubeParticleKillSwitchTiming = 0;

    [Tooltip("Spark burst effect that plays in stage 5")]
    public ParticleSystem buildCompletePS;
    [Tooltip("Timing of Spark burst effect that plays in stage 5")]
    [Range(0f, 1f)] public float buildCompleteTiming = 0;

    [Tooltip("Drop and Smoke effect that plays in stage 6")]
    public ParticleSystem dropPS;
    [Tooltip("Timing of Drop and Smoke effect that plays in stage 6")]
    [Range(0f, 1f)] public float dropTiming = 0;

    [Space(10)]
    public float screenshakeStrength = 0;
    [Range(0f, 1f)] public float screenshakeTiming = 0;

    [Space(10)]
    [Tooltip("Progress Curve for the effect. Linear line means play as normal, but tweak the curve to say prolong the ending of the effect")]
    public AnimationCurve progressCurve;
    [Tooltip("Start point for the rising build plane effect")]
    public Vector3 localStartPos = Vector3.zero;
    [Tooltip("End point for the rising build plane effect")]
    public Vector3 localEndPos = Vector3.zero;

    [Space(10)]
    public ParticleSystem[] maskedParticleSystems;

    /// <summary>
    /// One-shot guards, cleared in SetupEffect so each run fires each event once.
    /// </summary>
    private bool killedCubeParticles;
    private bool playedComplete;
    private bool turnedOffComplete;
    private bool playedDrop;
    private bool triggeredScreenshake;

    public bool useLight = true;
    [Space(10)]
    public bool useParticleSystems = true;
    [Space(10)]
    [Tooltip("Time it takes for the rising build plane effect to go from bottom to top")]
    [Range(0f, 1f)] public float positionLerpDuration = 0.5f;

    /// <summary>
    /// Deactivates the plane, completion and drop objects and skips unassigned ones; the falling
    /// cubes system is not touched here.
    /// </summary>
    public override void DisableAllParticles()
    {
        if (buildPlanePS != null) {
            buildPlanePS.gameObject.SetActive(false);
        }
        if (buildCompletePS != null) {
            buildCompletePS.gameObject.SetActive(false);
        }
        if (dropPS != null) {
            dropPS.gameObject.SetActive(false);
        }
    }

    public override void SetupEffect(List<Renderer> renderers, bool isErasing, BuilderInfo info)
    {
        if (propBlock == null)
        {
            propBlock = new MaterialPropertyBlock();
        }

        killedCubeParticles = false;
        playedComplete = false;
        turnedOffComplete = false;
        playedDrop = false;
        triggeredScreenshake = false;

        // Clears particles left over from a previous run so a restarted effect begins empty.
        if (useParticleSystems)
        {
            buildPlanePS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
            buildCompletePS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
            dropPS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
            buildCompletePS.gameObject.SetActive(false);
            dropPS.gameObject.SetActive(false);
        }
        else
        {
            DisableAllParticles();
        }

        // Points are converted to world space once here, so moving this transform after setup does
        // not move the shader's start and end points.
        propBlock.SetVector(ShaderIDManager.StartPoint, transform.TransformPoint(localStartPos));
        propBlock.SetVector(ShaderIDManager.EndPoint, transform.TransformPoint(localEndPos));
        propBlock.SetFloat(ShaderIDManager.IsErasing, isErasing ? 1 : 0);
        // Writes the block to every material slot by index, so renderers with several materials
        // all receive the values.
        for (int i = 0; i < renderers.Count; i++)
        {
            for (int j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                renderers[i].SetPropertyBlock(propBlock, j);
            }
        }

        // Masked emitters start with the first cross-section; an empty atlas leaves their shapes
        // as they are.
        if (info.crossSectionAtlas.Length > 0)
        {
            foreach (var ps in maskedParticleSystems) 
            {
                var particleSystemShape = ps.shape;
                particleSystemShape.texture = info.crossSectionAtlas[0];
            }
        }

        if (useParticleSystems)
        {
            buildPlanePS.gameObject.SetActive(true);
            buildPlanePS.Play();
        }
    }

    public override void UpdateEffect(float uncurvedProgress, List<Renderer> renderers, BuilderInfo info)
    {
        // Every later timing comparison uses curved progress, not the raw value.
        float curvedProgress = progressCurve.Evaluate(uncurvedProgress);

        propBlock.SetFloat(ShaderIDManager.Progress, curvedProgress);
        // Reads back the flag that SetupEffect stored as 1 or 0.
        bool isErasing = propBlock.GetFloat(ShaderIDManager.IsErasing) > 0.99f;

        for (int i = 0; i < renderers.Count; i++)
        {
            for (int j = 0; j < renderers[i].sharedMaterials.Length; j++)
            {
                renderers[i].SetPropertyBlock(propBlock, j);
            }
        }

        if (useLight)
        {
            buildPlaneLight.color = buildPlaneLightColor.Evaluate(curvedProgress / positionLerpDuration);
            buildPlaneLight.range = buildPlaneLightRange.Evaluate(curvedProgress / positionLerpDuration);
        }

        Vector3 planePlayPos = Vector3.Lerp(localStartPos, localEndPos, (curvedProgress) / positionLerpDuration);

        // While erasing, the plane stays where it is.
        if (useParticleSystems && !isErasing)
        {
            buildPlanePS.transform.localPosition = planePlayPos;
        }

        // Steps through the atlas until cubeParticleKillSwitchTiming: with a timing of 0.5 and
        // four textures, progress 0.25 gives floor(0.5 × 4) = 2, and any progress at or past 0.5
        // gives 4, clamped to index 3.
        int crossSectionAtlasNum = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(curvedProgress / cubeParticleKillSwitchTiming) * info.crossSectionAtlas.Length), 0, info.crossSectionAtlas.Length - 1);
        if (info.crossSectionAtlas.Length > 0 && useParticleSystems)
        {
            foreach (var ps in maskedParticleSystems) 
            {
                var particleSystemShape = ps.shape;
                particleSystemShape.texture = info.crossSectionAtlas[crossSectionAtlasNum];
            }
        }

        if (useParticleSystems && !isErasing && !killedCubeParticles && curvedProgress >= cubeParticleKillSwitchTiming)
        {
            fallingCubesPS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
            killedCubeParticles = true;
        }

        // Starting the completion burst also stops the plane emitting, and its live particles are
        // left to finish.
        if (useParticleSystems && !isErasing && !playedComplete && curvedProgress >= buildCompleteTiming) 
        {
            buildCompletePS.gameObject.SetActive(true);
            buildCompletePS.Play();
            buildPlanePS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
            playedComplete = true;
        }

        // Deactivated once its particles are gone; this check also runs while erasing, once a
        // burst has played.
        if (useParticleSystems && playedComplete && !turnedOffComplete && !buildCompletePS.IsAlive()) 
        {
            buildCompletePS.gameObject.SetActive(false);
            turnedOffComplete = true;
        }

        if (useParticleSystems && !isErasing && !playedDrop && curvedProgress >= dropTiming) 
        {
            dropPS.gameObject.SetActive(true);
            dropPS.Play();
            playedDrop = true;
        }

        // Screenshake ignores useParticleSystems. Its strength scales with distance to the player:
        // 15 or closer gives full strength, 45 or beyond gives none, and at 30 the factor is 1 −
        // (30 − 15) / 30 = 0.5.
        if (!triggeredScreenshake && !isErasing && curvedProgress >= screenshakeTiming)
        {
            float maxScreenshakeDist = 15f;
            float minScreenshakeDist = 45f;
            float distToBuilding = Distance(transform.position, Player.instance.transform.position);
            float distAmount = 1f - Mathf.Clamp01((distToBuilding - maxScreenshakeDist) / (minScreenshakeDist - maxScreenshakeDist));
            PerlinScreenShake.instance.AddTrauma(screenshakeStrength * distAmount, false);
            triggeredScreenshake = true;
        }
    }
}
