/*
 * Spawns pooled particle-system prefabs as a group and adjusts each instance before it plays. A
 * PooledParticleData asset holds an array of SubparticleData entries and forwards SetupPool, Play,
 * Stop and TryKillParticles to each of them. Play returns one instance per entry, in entry order.
 * Each entry keeps an ObjectPool fetched in SetupPool, so SetupPool has to run before Play. Play
 * takes an instance from the pool, then may recolor it, fit it to bounds, rescale it and rescale
 * its emission before starting it. One-shot instances, and stopped ones that are not cleared at
 * once, wait in a list until TryKillParticles finds them dead and returns them to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using NaughtyAttributes;
using Unity.Burst;
using Unity.Jobs;

/// <summary>
/// Each asset of this type describes one effect made of several parts that are played, stopped and
/// cleaned up together.
/// </summary>
[CreateAssetMenu(fileName = "PooledParticle_", menuName = "Pooled Particle Data")]
public class PooledParticleData : ScriptableObject
{
    /// <summary>
    /// Every entry has its own prefab, pool and settings. The order here fixes the order of the
    /// arrays that Play returns and that Stop expects.
    /// </summary>
    public SubparticleData[] subparticleData;
    /// <summary>
    /// Passes the same poolSize to every entry. This must run before any Play call, because each
    /// entry's Play draws from the pool fetched here.
    /// </summary>
    public void SetupPool(int poolSize)
    {
        for(int i=0;i<subparticleData.Length;i++)
        {
            subparticleData[i].SetupPool(poolSize);
        }
    }

    /// <summary>
    /// Plays every entry at the same pose, and element i of the result is the instance from
    /// subparticleData[i]. No bounds are given, so FitToBounds is skipped even for entries with
    /// fitToBounds set.
    /// </summary>
    public PoolableParticleSystem[] Play(Vector3 pos, Quaternion rot)
    {
        PoolableParticleSystem[] pps = new PoolableParticleSystem[subparticleData.Length];
        for(int i=0;i<subparticleData.Length;i++)
        {
            pps[i] = subparticleData[i].Play(pos, rot);
        }
        return pps;
    }
    /// <summary>
    /// Same as the overload above, but it passes bounds on, so entries with fitToBounds set are
    /// resized and moved to them.
    /// </summary>
    public PoolableParticleSystem[] Play(Vector3 pos, Quaternion rot, Bounds bounds)
    {
        PoolableParticleSystem[] pps = new PoolableParticleSystem[subparticleData.Length];
        for(int i=0;i<subparticleData.Length;i++)
        {
            pps[i] = subparticleData[i].Play(pos, rot, bounds);
        }
        return pps;
    }
    /// <summary>
    /// Gives every entry both poses. Each entry's spawnAtOrigin decides which pose it spawns at, so
    /// the parts of one effect can start in different places.
    /// </summary>
    public PoolableParticleSystem[] Play(Vector3 originPos, Quaternion originRot, Vector3 appliedPos, Quaternion appliedRot)
    {
        PoolableParticleSystem[] pps = new PoolableParticleSystem[subparticleData.Length];
        for(int i=0;i<subparticleData.Length;i++)
        {
            pps[i] = subparticleData[i].Play(originPos, originRot, appliedPos, appliedRot);
        }
        return pps;
    }
    /// <summary>
    /// Combines both options: each entry picks its pose with spawnAtOrigin, and entries with
    /// fitToBounds set are fitted to the bounds.
    /// </summary>
    public PoolableParticleSystem[] Play(Vector3 originPos, Quaternion originRot, Vector3 appliedPos, Quaternion appliedRot, Bounds bounds)
    {
        PoolableParticleSystem[] pps = new PoolableParticleSystem[subparticleData.Length];
        for(int i=0;i<subparticleData.Length;i++)
        {
            pps[i] = subparticleData[i].Play(originPos, originRot, appliedPos, appliedRot, bounds);
        }
        return pps;
    }

    /// <summary>
    /// Pairs instances with entries by index, so pps should be the array returned by an earlier
    /// Play on this same asset. Each entry then stops its instance and either frees it at once or
    /// queues it, depending on its stopBehavior.
    /// </summary>
    public void Stop(PoolableParticleSystem[] pps)
    {
        for(int i=0;i<Mathf.Max(subparticleData.Length, pps.Length);i++)
        {
            subparticleData[i].Stop(pps[i]);
        }
    }
    
    /// <summary>
    /// The manager calls this once per frame. Each entry returns its finished instances to its own
    /// pool.
    /// </summary>
    public void TryKillParticles()
    {
        foreach(SubparticleData subparticle in subparticleData)
        {
            subparticle.TryKillParticles();
        }
    }

    /// <summary>
    /// Serializable so the entries can be edited inside the asset's inspector. The ShowIf
    /// attributes only hide fields in that inspector until the named flag is on.
    /// </summary>
    [System.Serializable]
    public class SubparticleData
    {
        //List of particles to track so we can clean them up after they are done.
        private List<PoolableParticleSystem> particlesToKill = new List<PoolableParticleSystem>();

        public PoolableParticleSystem ppsPrefab;
        /// <summary>
        /// Filled by SetupPool and null until then. Play, Stop and TryKillParticles all use it, so
        /// they depend on SetupPool having run.
        /// </summary>
        ObjectPool pool;

        /// <summary>
        /// When set, every played instance is queued at once, and TryKillParticles returns it to
        /// the pool when its root system is no longer alive. No Stop call is needed.
        /// </summary>
        [Space(10f)]
        public bool isOneShot;
        /// <summary>
        /// Chooses the origin pose over the applied pose in the Play overloads that take both. The
        /// other overloads ignore it.
        /// </summary>
        [Space(10f)]
        public bool spawnAtOrigin = true;
        /// <summary>
        /// When set, Play overwrites startColor on the root system only, or on every system if
        /// affectAllStartColors is set.
        /// </summary>
        [Space(10f)]
        public bool modifyStartColors;
        [ShowIf("modifyStartColors")]
        public bool affectAllStartColors;
        [ShowIf("modifyStartColors")]
        public ParticleSystem.MinMaxGradient startColor;
        /// <summary>
        /// When set, Play scales the instance's emission by how its shape and transform volume
        /// compares with the prefab's. The fields below choose between bursts and rate over time
        /// and add optional clamps.
        /// </summary>
        [Space(10f)]
        public bool scaleEmitRateWithSize;
        [ShowIf("scaleEmitRateWithSize")]
        public bool affectAllEmitRates;
        [ShowIf("scaleEmitRateWithSize")]
        public bool useBurstModifyEmitRate;
        [ShowIf("scaleEmitRateWithSize")]
        public bool useMinEmission;
        /// <summary>
        /// Only constant, constantMin and constantMax of minEmission and maxEmission are read. They
        /// act as lower and upper clamps on the matching scaled values.
        /// </summary>
        [ShowIf("scaleEmitRateWithSize")]
        public ParticleSystem.MinMaxCurve minEmission;
        [ShowIf("scaleEmitRateWithSize")]
        public bool useMaxEmission;
        [ShowIf("scaleEmitRateWithSize")]
        public ParticleSystem.MinMaxCurve maxEmission;
        /// <summary>
        /// Only honored by the Play overloads that receive bounds.
        /// </summary>
        [Space(10f)]
        public bool fitToBounds;
        [ShowIf("fitToBounds")]
        public bool affectAllBounds;
        [ShowIf("fitToBounds")]
        public bool useShapeFitToBounds;
        [ShowIf("fitToBounds")]
        public bool forceUniformScale;
        [ShowIf("fitToBounds")]
        public bool useMinScale;
        /// <summary>
        /// Lower limit applied to each axis, or to the single uniform size when forceUniformScale
        /// is set.
        /// </summary>
        [ShowIf("fitToBounds")]
        public float minScale;
        /// <summary>
        /// Applied after FitToBounds, so the multiplier and the added amount act on the fitted size
        /// instead of being overwritten by it.
        /// </summary>
        [Space(10f)]
        public bool modifyScale;
        /// <summary>
        /// The default of 1, together with a scaleAddModifier of 0, leaves the scale unchanged.
        /// </summary>
        [ShowIf("modifyScale")]
        public float scaleMultiplyModifier = 1.0f;
        [ShowIf("modifyScale")]
        public bool affectAllScales;
        [ShowIf("modifyScale")]
        public bool useShapeModifyScale;
        [ShowIf("modifyScale")]
        public float scaleAddModifier;
        /// <summary>
        /// With StopEmittingAndClear, Stop returns the instance to the pool at once. Any other
        /// value lets live particles finish and queues the instance for TryKillParticles.
        /// </summary>
        [Space(10f)]
        public ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting;

        /// <summary>
        /// Registers the prefab with ObjectPool, then keeps the pool looked up by the prefab's
        /// GameObject for later Play and cleanup calls.
        /// </summary>
        public void SetupPool(int poolSize)
        {
            ObjectPool.SetupPool(ppsPrefab, poolSize);
            pool = ObjectPool.GetPool(ppsPrefab.gameObject);
        }

        /// <summary>
        /// Writes the same startColor gradient either to the root system alone or to each system in
        /// allParticleSystems.
        /// </summary>
        private void ModifyStartColors(PoolableParticleSystem pps)
        {
            if(affectAllStartColors)
            {
                foreach(ParticleSystem ps in pps.allParticleSystems)
                {
                    // main is a module handle, so setting startColor on this local writes through
                    // to the particle system. No assignment back is needed.
                    var main = ps.main;
                    main.startColor = startColor;
                }
            }
            else
            {
                var main = pps.rootParticleSystem.main;
                main.startColor = startColor;
            }
        }
        /// <summary>
        /// Multiplies first and then adds, so each axis s becomes s × scaleMultiplyModifier +
        /// scaleAddModifier. For example, 2 with 1.5 and 0.1 gives 3.1. Shape mode edits the
        /// emitter shape's scale; otherwise the transform's localScale is changed.
        /// </summary>
        private void ModifyScale(PoolableParticleSystem pps)
        {
            if(affectAllScales)
            {
                foreach(ParticleSystem ps in pps.allParticleSystems)
                {
                    if(useShapeModifyScale)
                    {
                        var shape = ps.shape;
                        shape.scale *= scaleMultiplyModifier;
                        shape.scale += scaleAddModifier * Vector3.one;
                    }
                    else
                    {
                        // This targets each system's own transform, once per child system.
                        ps.transform.localScale *= scaleMultiplyModifier;
                        ps.transform.localScale += scaleAddModifier * Vector3.one;
                    }
                }
            }
            else if(useShapeModifyScale)
            {
                var shape = pps.rootParticleSystem.shape;
                shape.scale *= scaleMultiplyModifier;
                shape.scale += scaleAddModifier * Vector3.one;
            }
            else
            {
                // Here the PoolableParticleSystem's own transform is scaled, not the root system's
                // transform that FitToBounds uses.
                pps.transform.localScale *= scaleMultiplyModifier;
                pps.transform.localScale += scaleAddModifier * Vector3.one;
            }
        }
        /// <summary>
        /// First derives a target size from the bounds. It then writes that size as shape scale or
        /// transform localScale and moves the shape or transform to the bounds center.
        /// </summary>
        private void FitToBounds(PoolableParticleSystem pps, Bounds bounds)
        {
            Vector3 boundsSize;
            // Uniform mode uses the largest axis on all three axes. Size (1, 4, 2) gives (4, 4,
            // 4), or (5, 5, 5) when useMinScale is set and minScale is 5.
            if(forceUniformScale)
            {
                if(useMinScale)
                    boundsSize = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z, minScale) * Vector3.one;
                else
                    boundsSize = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z) * Vector3.one;
            }
            else
            {
                // Per-axis mode keeps the bounds' proportions and raises each axis to at least
                // minScale when useMinScale is set. Size (1, 4, 2) with minScale 3 gives (3, 4,
                // 3).
                if(useMinScale)
                {
                    boundsSize.x = Mathf.Max(bounds.size.x, minScale);
                    boundsSize.y = Mathf.Max(bounds.size.y, minScale);
                    boundsSize.z = Mathf.Max(bounds.size.z, minScale);
                }
                else
                    boundsSize = bounds.size;
            }

            if(affectAllBounds)
            {
                foreach(ParticleSystem ps in pps.allParticleSystems)
                {
                    if(useShapeFitToBounds)
                    {
                        var shape = ps.shape;
                        shape.scale = boundsSize;
                        // A cone shape is placed half the bounds height above the center, because
                        // bounds.size.y × down × 0.5 is subtracted. Center (0, 1, 0) with height 2
                        // gives (0, 2, 0). Other shape types sit at the center.
                        shape.position = shape.shapeType == ParticleSystemShapeType.Cone ? bounds.center - bounds.size.y * Vector3.down * 0.5f : bounds.center;
                    }
                    else
                    {
                        ps.transform.localScale = boundsSize;
                        // Transform mode sets the world position, so every system in the group is
                        // moved to bounds.center, not only the root.
                        ps.transform.position = bounds.center;
                    }
                }
            }
            else
            {
                if(useShapeFitToBounds)
                {
                    var shape = pps.rootParticleSystem.shape;
                    shape.scale = boundsSize;
                    shape.position = shape.shapeType == ParticleSystemShapeType.Cone ? bounds.center - bounds.size.y * Vector3.down * 0.5f : bounds.center;
                }
                else
                {
                    pps.rootParticleSystem.transform.localScale = boundsSize;
                    pps.rootParticleSystem.transform.position = bounds.center;
                }
            }
        }

        /// <summary>
        /// refPPS is the prefab, so the ratio compares this instance, after any fitting and
        /// scaling, with the unchanged prefab. Play calls this last for that reason. With
        /// affectAllEmitRates, each system is paired with the prefab system at the same index, so
        /// both lists must match element by element.
        /// </summary>
        private void ModifyEmitRate(PoolableParticleSystem pps, PoolableParticleSystem refPPS)
        {
            if(affectAllEmitRates)
            {
                for(int i=0;i<refPPS.allParticleSystems.Length;i++)
                {
                    //Get Active PPS
                    float refVolume;
                    var refShape = refPPS.allParticleSystems[i].shape;
                    
                    float actVolume;
                    var actShape = pps.allParticleSystems[i].shape;

                    //Get particle volume
                    var refMain = refPPS.allParticleSystems[i].main;
                    // The volume starts from the shape scale. It is then multiplied by the
                    // transform scale that the system's scaling mode uses: lossyScale for
                    // Hierarchy and Shape, localScale for Local. Any other mode keeps the shape
                    // volume alone.
                    refVolume = WELVEREL_Utils.GetVolume(refShape.scale);
                    switch(refMain.scalingMode)
                    {
                        case ParticleSystemScalingMode.Hierarchy:
                        case ParticleSystemScalingMode.Shape:
                            refVolume *= WELVEREL_Utils.GetVolume(refPPS.allParticleSystems[i].transform.lossyScale);
                            break;
                        case ParticleSystemScalingMode.Local:
                            refVolume *= WELVEREL_Utils.GetVolume(refPPS.allParticleSystems[i].transform.localScale);
                            break;
                    }

                    //Do again for active particle (lol)
                    var actMain = pps.allParticleSystems[i].main;
                    actVolume = WELVEREL_Utils.GetVolume(actShape.scale);
                    switch(actMain.scalingMode)
                    {
                        case ParticleSystemScalingMode.Hierarchy:
                        case ParticleSystemScalingMode.Shape:
                            actVolume *= WELVEREL_Utils.GetVolume(pps.allParticleSystems[i].transform.lossyScale);
                            break;
                        case ParticleSystemScalingMode.Local:
                            actVolume *= WELVEREL_Utils.GetVolume(pps.allParticleSystems[i].transform.localScale);
                            break;
                    }
                    // Ratio of instance volume to prefab volume. If GetVolume gives 1 for the
                    // prefab and 8 for the instance, every count below is scaled by 8. A prefab
                    // volume of zero gives no finite ratio.
                    float emitRateModifier = actVolume / refVolume;
                    // Burst mode rewrites the count of every burst; rate mode rewrites only
                    // rateOverTime. Both read the prefab's values, so playing a reused instance
                    // again does not compound the scaling.
                    if(useBurstModifyEmitRate)
                    {
                        var refEmit = refPPS.allParticleSystems[i].emission;
                        var refEmitBursts = new ParticleSystem.Burst[refEmit.burstCount];
                        refEmit.GetBursts(refEmitBursts);
                        var emit = pps.allParticleSystems[i].emission;
                        var emitBursts = new ParticleSystem.Burst[emit.burstCount];
                        emit.GetBursts(emitBursts);
                        // Walks the instance's bursts and reads the prefab burst at the same
                        // index, so both need the same burst count.
                        for(int j=0;j<emit.burstCount;j++)
                        {
                            var emitBurstCount = emitBursts[j].count;
                            // With both limits set, each scaled value is clamped into [min, max].
                            // With min 10 and max 30, a scaled 40 becomes 30 and a scaled 4
                            // becomes 10. constantMin and constantMax use the matching fields of
                            // the limit curves.
                            if(useMinEmission && useMaxEmission)
                            {
                                emitBurstCount.constant = Mathf.Min(maxEmission.constant, 
                                    Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constant * emitRateModifier)));
                                emitBurstCount.constantMin = Mathf.Min(maxEmission.constantMin, 
                                    Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMin * emitRateModifier)));
                                emitBurstCount.constantMax = Mathf.Min(maxEmission.constantMax, 
                                    Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMax * emitRateModifier)));
                            }
                            else if(useMaxEmission)
                            {
                                emitBurstCount.constant = Mathf.Min(maxEmission.constant, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constant * emitRateModifier));
                                emitBurstCount.constantMin = Mathf.Min(maxEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMin * emitRateModifier));
                                emitBurstCount.constantMax = Mathf.Min(maxEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMax * emitRateModifier));
                            }
                            else if(useMinEmission)
                            {
                                emitBurstCount.constant = Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constant * emitRateModifier));
                                emitBurstCount.constantMin = Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMin * emitRateModifier));
                                emitBurstCount.constantMax = Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMax * emitRateModifier));
                            }
                            else
                            {
                                emitBurstCount.constant = WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constant * emitRateModifier);
                                emitBurstCount.constantMin = WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMin * emitRateModifier);
                                emitBurstCount.constantMax = WELVEREL_Utils.CeilToInt(refEmitBursts[j].count.constantMax * emitRateModifier);
                            }
                            // Burst and MinMaxCurve are structs, so the edited count must be
                            // copied back into the array, and the array back through SetBursts.
                            // Without those writes nothing changes.
                            emitBursts[j].count = emitBurstCount;
                        }
                        emit.SetBursts(emitBursts);
                    }
                    else
                    {
                        var refEmit = refPPS.allParticleSystems[i].emission;
                        var emit = pps.allParticleSystems[i].emission;
                        // rot holds a copy of the rateOverTime curve, so it must be assigned back
                        // to emission once it has been edited.
                        var rot = emit.rateOverTime;
                        if(useMinEmission && useMaxEmission)
                        {
                            rot.constant = Mathf.Min(maxEmission.constant, 
                                Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier)));
                            rot.constantMin = Mathf.Min(maxEmission.constantMin, 
                                Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier)));
                            rot.constantMax = Mathf.Min(maxEmission.constantMax, 
                                Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier)));
                        }
                        else if(useMaxEmission)
                        {
                            rot.constant = Mathf.Min(maxEmission.constant, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier));
                            rot.constantMin = Mathf.Min(maxEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier));
                            rot.constantMax = Mathf.Min(maxEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier));
                        }
                        else if(useMinEmission)
                        {
                            rot.constant = Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier));
                            rot.constantMin = Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier));
                            rot.constantMax = Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier));
                        }
                        else
                        {
                            rot.constant = WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier);
                            rot.constantMin = WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier);
                            rot.constantMax = WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier);
                        }
                        emit.rateOverTime = rot;
                    }
                }
            }
            else
            {
                //Get Reference PPS
                float refVolume;
                // Without affectAllEmitRates, only the root systems of the instance and the prefab
                // are compared, and only the root's emission changes. The steps mirror the
                // per-system branch above.
                var refShape = refPPS.rootParticleSystem.shape;
                    
                float actVolume;
                var actShape = pps.rootParticleSystem.shape;

                //Get particle volume
                var refMain = refPPS.rootParticleSystem.main;
                refVolume = WELVEREL_Utils.GetVolume(refShape.scale);
                switch(refMain.scalingMode)
                {
                    case ParticleSystemScalingMode.Hierarchy:
                    case ParticleSystemScalingMode.Shape:
                        refVolume *= WELVEREL_Utils.GetVolume(refPPS.rootParticleSystem.transform.lossyScale);
                        break;
                    case ParticleSystemScalingMode.Local:
                        refVolume *= WELVEREL_Utils.GetVolume(refPPS.rootParticleSystem.transform.localScale);
                        break;
                }

                //Do again for active particle (lol)
                var actMain = pps.rootParticleSystem.main;
                actVolume = WELVEREL_Utils.GetVolume(actShape.scale);
                switch(actMain.scalingMode)
                {
                    case ParticleSystemScalingMode.Hierarchy:
                    case ParticleSystemScalingMode.Shape:
                        actVolume *= WELVEREL_Utils.GetVolume(pps.rootParticleSystem.transform.lossyScale);
                        break;
                    case ParticleSystemScalingMode.Local:
                        actVolume *= WELVEREL_Utils.GetVolume(pps.rootParticleSystem.transform.localScale);
                        break;
                }
               
                float emitRateModifier = actVolume / refVolume;
                if(useBurstModifyEmitRate)
                {
                    var refEmit = refPPS.rootParticleSystem.emission;
                    var refEmitBursts = new ParticleSystem.Burst[refEmit.burstCount];
                    refEmit.GetBursts(refEmitBursts);
                    var emit = pps.rootParticleSystem.emission;
                    var emitBursts = new ParticleSystem.Burst[emit.burstCount];
                    emit.GetBursts(emitBursts);
                    // Pairs instance and prefab bursts by index in the same way as the per-system
                    // branch.
                    for(int i=0;i<emit.burstCount;i++)
                    {
                        var emitBurstCount = emitBursts[i].count;
                        if(useMinEmission && useMaxEmission)
                        {
                            emitBurstCount.constant = Mathf.Min(maxEmission.constant, 
                                Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constant * emitRateModifier)));
                            emitBurstCount.constantMin = Mathf.Min(maxEmission.constantMin, 
                                Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMin * emitRateModifier)));
                            emitBurstCount.constantMax = Mathf.Min(maxEmission.constantMax, 
                                Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMax * emitRateModifier)));
                        }
                        else if(useMaxEmission)
                        {
                            emitBurstCount.constant = Mathf.Min(maxEmission.constant, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constant * emitRateModifier));
                            emitBurstCount.constantMin = Mathf.Min(maxEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMin * emitRateModifier));
                            emitBurstCount.constantMax = Mathf.Min(maxEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMax * emitRateModifier));
                        }
                        else if(useMinEmission)
                        {
                            emitBurstCount.constant = Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constant * emitRateModifier));
                            emitBurstCount.constantMin = Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMin * emitRateModifier));
                            emitBurstCount.constantMax = Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMax * emitRateModifier));
                        }
                        else
                        {
                            emitBurstCount.constant = WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constant * emitRateModifier);
                            emitBurstCount.constantMin = WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMin * emitRateModifier);
                            emitBurstCount.constantMax = WELVEREL_Utils.CeilToInt(refEmitBursts[i].count.constantMax * emitRateModifier);
                        }
                        emitBursts[i].count = emitBurstCount;
                    }
                    emit.SetBursts(emitBursts);
                }
                else
                {
                    var refEmit = refPPS.rootParticleSystem.emission;
                    var emit = pps.rootParticleSystem.emission;
                    var rot = emit.rateOverTime;
                    if(useMinEmission && useMaxEmission)
                    {
                        rot.constant = Mathf.Min(maxEmission.constant, 
                            Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier)));
                        rot.constantMin = Mathf.Min(maxEmission.constantMin, 
                            Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier)));
                        rot.constantMax = Mathf.Min(maxEmission.constantMax, 
                            Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier)));
                    }
                    else if(useMaxEmission)
                    {
                        rot.constant = Mathf.Min(maxEmission.constant, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier));
                        rot.constantMin = Mathf.Min(maxEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier));
                        rot.constantMax = Mathf.Min(maxEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier));
                    }
                    else if(useMinEmission)
                    {
                        rot.constant = Mathf.Max(minEmission.constant, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier));
                        rot.constantMin = Mathf.Max(minEmission.constantMin, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier));
                        rot.constantMax = Mathf.Max(minEmission.constantMax, WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier));
                    }
                    else
                    {
                        rot.constant = WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constant * emitRateModifier);
                        rot.constantMin = WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMin * emitRateModifier);
                        rot.constantMax = WELVEREL_Utils.CeilToInt(refEmit.rateOverTime.constantMax * emitRateModifier);
                    }
                    emit.rateOverTime = rot;
                }
                    
            }
        }

        /// <summary>
        /// Runs in a fixed order: take from the pool, recolor, rescale, adjust emission to the new
        /// size, then start the root. Emission must come after scaling because it measures the
        /// scaled volume. Play() with no argument also plays child systems.
        /// </summary>
        public PoolableParticleSystem Play(Vector3 pos, Quaternion rot)
        {
            var go = pool.InstantiateObject(pos, rot);
            var pps = go.GetComponent<PoolableParticleSystem>();
            if(modifyStartColors)
            {
                ModifyStartColors(pps);
            }
            if(modifyScale)
            {
                ModifyScale(pps);
            }
            if(scaleEmitRateWithSize)
            {
                ModifyEmitRate(pps, ppsPrefab);
            }
            pps.rootParticleSystem.Play();
            // One-shot instances are queued here, so TryKillParticles returns them once their
            // particles die, without a Stop call.
            if(isOneShot)
            {
                particlesToKill.Add(pps);
            }
            return pps;
        }
        /// <summary>
        /// Inserts FitToBounds before ModifyScale, so scaling multiplies the fitted size rather
        /// than being replaced by it.
        /// </summary>
        public PoolableParticleSystem Play(Vector3 pos, Quaternion rot, Bounds bounds)
        {
            var go = pool.InstantiateObject(pos, rot);
            var pps = go.GetComponent<PoolableParticleSystem>();
            if(modifyStartColors)
            {
                ModifyStartColors(pps);
            }
            if(fitToBounds)
            {
                FitToBounds(pps, bounds);
            }
            if(modifyScale)
            {
                ModifyScale(pps);
            }
            if(scaleEmitRateWithSize)
            {
                ModifyEmitRate(pps, ppsPrefab);
            }
            pps.rootParticleSystem.Play();
            if(isOneShot)
            {
                particlesToKill.Add(pps);
            }
            return pps;
        }
        /// <summary>
        /// Identical to the two-argument Play, except that spawnAtOrigin chooses which pose the
        /// pool object is taken at.
        /// </summary>
        public PoolableParticleSystem Play(Vector3 originPos, Quaternion originRot, Vector3 appliedPos, Quaternion appliedRot)
        {
            var go = pool.InstantiateObject(spawnAtOrigin ? originPos : appliedPos, spawnAtOrigin ? originRot : appliedRot);
            var pps = go.GetComponent<PoolableParticleSystem>();
            if(modifyStartColors)
            {
                ModifyStartColors(pps);
            }
            if(modifyScale)
            {
                ModifyScale(pps);
            }
            if(scaleEmitRateWithSize)
            {
                ModifyEmitRate(pps, ppsPrefab);
            }
            pps.rootParticleSystem.Play();
            if(isOneShot)
            {
                particlesToKill.Add(pps);
            }
            return pps;
        }
        /// <summary>
        /// Combines the pose choice by spawnAtOrigin with fitting to the given bounds, in the same
        /// step order as the other overloads.
        /// </summary>
        public PoolableParticleSystem Play(Vector3 originPos, Quaternion originRot, Vector3 appliedPos, Quaternion appliedRot, Bounds bounds)
        {
            var go = pool.InstantiateObject(spawnAtOrigin ? originPos : appliedPos, spawnAtOrigin ? originRot : appliedRot);
            var pps = go.GetComponent<PoolableParticleSystem>();
            if(modifyStartColors)
            {
                ModifyStartColors(pps);
            }
            if(fitToBounds)
            {
                FitToBounds(pps, bounds);
            }
            if(modifyScale)
            {
                ModifyScale(pps);
            }
            if(scaleEmitRateWithSize)
            {
                ModifyEmitRate(pps, ppsPrefab);
            }
            pps.rootParticleSystem.Play();
            if(isOneShot)
            {
                particlesToKill.Add(pps);
            }
            return pps;
        }

        /// <summary>
        /// The true argument also stops child systems. StopEmittingAndClear removes live particles
        /// at once, so the object goes straight back to the pool. Any other behavior lets particles
        /// finish, so the instance is queued instead.
        /// </summary>
        public void Stop(PoolableParticleSystem instance)
        {
            instance.rootParticleSystem.Stop(true, stopBehavior);
            if(stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                pool.CleanupObject(instance.gameObject);
            }
            else
            {
                particlesToKill.Add(instance);
            }
        }
        
        /// <summary>
        /// Walks the list from the end, so RemoveAt does not shift entries that have not been
        /// visited yet.
        /// </summary>
        public void TryKillParticles()
        {
            for(int i=particlesToKill.Count-1;i>=0;i--)
            {
                // Unity's == treats destroyed objects as null, so instances destroyed elsewhere
                // are dropped without touching the pool.
                if(particlesToKill[i] == null)
                {
                    particlesToKill.RemoveAt(i);
                }
                else if(!particlesToKill[i].rootParticleSystem.IsAlive())
                {
                    // IsAlive() with no argument also checks child systems, so the instance goes
                    // back only once the whole group has stopped.
                    pool.CleanupObject(particlesToKill[i].gameObject);
                    particlesToKill.RemoveAt(i);
                }
            }
        }
    }
}
