/*
 * Streams pooled particle-system proxies onto machines that are drawn through instancing, with
 * separate bookkeeping for each machine type. Each frame, PrepMachineParticleInstances swaps two
 * index buffers. UpdateMachineParticles is then called once for each in-range machine, in a stable
 * order, and either reuses the particle instance that machine had last frame or takes a new one
 * from the pools. ClearUsedMachineParticleInstances runs last: it releases the slots from last
 * frame that no machine claimed again and returns their proxies to the pools. All state is static
 * and is keyed by the integer value of MachineTypeEnum, and Shutdown discards it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

namespace PropStreaming
{
    /// <summary>
    /// Holds no per-object state, because every member is static, so all callers share one set of
    /// trackers and pools until Shutdown resets them.
    /// </summary>
    public class MachineParticleManager
    {
        private const int MACHINE_PARTICLE_POOL_COUNT = 1024;
        /// <summary>
        /// Number of proxies each nested pool instantiates up front when a particle type is first
        /// set up.
        /// </summary>
        private const int MACHINE_CUSTOM_PARTICLE_POOL_COUNT = 32;

        /// <summary>
        /// Starting length of both index buffers and of the truth array, and also the number of
        /// free ids pushed at setup (0 through 31).
        /// </summary>
        private const int INITIAL_INSTANCE_ARRAY_COUNT = 32;

        /// <summary>
        /// Guards the lazy allocation of the two per-type arrays below; Shutdown clears it so that
        /// the next call allocates them again.
        /// </summary>
        private static bool setup;
        /// <summary>
        /// One entry per machine type, indexed by (int)machineType. The entries are structs, so the
        /// code always reaches them by ref so that changes persist in the array.
        /// </summary>
        private static CustomParticleProxyPools[] customParticlePools;
        private static ParticleSystem particleTemplate;
        /// <summary>
        /// Per machine type frame-to-frame bookkeeping, a struct that is likewise accessed by ref.
        /// </summary>
        private static InstanceTracker[] trackers;

        private static Vector3 oneVector = Vector3.one;
        private static Vector3 zeroVector = Vector3.zero;
        private static Quaternion identityRot = Quaternion.identity;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SetupPoolIfNeeded()
        {
            if (setup)
                return;
            setup = true;

            // Only the arrays are allocated here; each tracker and pool entry stays default (setup
            // == false) until a machine of that type first needs particles.
            trackers = new InstanceTracker[34];
            customParticlePools = new CustomParticleProxyPools[34];
        }

        /// <summary>
        /// Tears down all pooled particle objects and bookkeeping. After this, any Update call
        /// starts from a fresh lazy setup.
        /// </summary>
        public static void Shutdown()
        {
            trackers = null;
            if (customParticlePools != null)
            {
                for (var i = 0; i < customParticlePools.Length; i++)
                {
                    if (customParticlePools[i].setup)
                    {
                        for (var j = 0; j < customParticlePools[i].pools.Length; j++)
                        {
                            // Destroying each pool's parent GameObject also destroys every proxy
                            // instantiated under it.
                            if (customParticlePools[i].pools[j].parentXfm != null)
                                Object.Destroy(customParticlePools[i].pools[j].parentXfm.gameObject);
                        }
                    }
                }
            }
            customParticlePools = null;
            setup = false;
        }

        /// <summary>
        /// First of the three per-frame calls for a machine type. It turns this frame's counts and
        /// buffer into last frame's, so that UpdateMachineParticles can compare against them.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void PrepMachineParticleInstances(GPUI_Manager.MachineGpuiUpdateType updateMode, MachineTypeEnum machineType)
        {
            SetupPoolIfNeeded();

            //Check our setup, if somehow not setup then we need to pass back to have the instanced machines init particle stuff instead which will setup their specific builder
            var typeInt = (int)machineType;
            ref var tracker = ref trackers[typeInt];
            if (!tracker.setup)
                return;

            // prevCount records how many slots last frame filled; ClearUsed bulk-frees everything
            // above the point this frame reaches in the previous buffer.
            tracker.prevCount = tracker.currentCount;
            tracker.currentCount = 0;
            tracker.addedMachineCount = 0;

            //Buffer swap
            tracker.currToPrevOffset = 0;
            // The buffer that becomes current held the data from two frames ago. It is overwritten
            // from index 0 as machines are processed, so it needs no clearing.
            var tempBufferIndex = tracker.prevBufferIndex;
            tracker.prevBufferIndex = tracker.currentBufferIndex;
            tracker.currentBufferIndex = tempBufferIndex;
        }

        /// <summary>
        /// Last per-frame call. It frees truth ids whose previous-buffer slots no machine claimed
        /// again this frame, either because they were marked explicitly during Update or because
        /// they lie past the last matched slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ClearUsedMachineParticleInstances(GPUI_Manager.MachineGpuiUpdateType clearMode, MachineTypeEnum machineType)
        {
            SetupPoolIfNeeded();
            var typeInt = (int)machineType;
            ref var tracker = ref trackers[typeInt];
            if (!tracker.setup)
                return;

            //Check if the totals are correct or that we have specific indices to clean up, requiring more cleanup
            if (tracker.currentCount + tracker.currToPrevOffset < tracker.prevCount || tracker.indicesToCleanup.Count > 0)
            {
                //Clean up the last buffer set
                ref var bakedData = ref tracker.builderInfo.bakedData.particleData;
                // The previous buffer is read because the slots being freed are positions in last
                // frame's layout, and they map to truth ids that are still live there.
                ref var prevBuffer = ref tracker.instancesBuffer[tracker.prevBufferIndex];
                ref var curBuffer = ref tracker.instancesBuffer[tracker.currentBufferIndex];
                ref var truth = ref tracker.instancesTruth;

                //Specific indices to cleanup
                for (var i = 0; i < tracker.indicesToCleanup.Count; i++)
                {
                    var indexToCleanup = tracker.indicesToCleanup[i];
                    ClearIndex(in indexToCleanup, in typeInt, in machineType, ref tracker, ref prevBuffer, ref truth, ref bakedData);
                }

                //Bulk cleanup
                for (var i = tracker.currentCount + tracker.currToPrevOffset; i < tracker.prevCount; i++)
                {
                    //Cleanup and push ids back to our free id stack
                    ClearIndex(in i, in typeInt, in machineType, ref tracker, ref prevBuffer, ref truth, ref bakedData);
                }
            }
            // Marks are cleared unconditionally so that they apply to exactly one frame, even when
            // the cleanup block was skipped.
            tracker.indicesToCleanup.Clear();
        }

        /// <summary>
        /// Frees one slot of the given buffer. It returns the slot's truth id to the free stack,
        /// stops each particle type's proxy and returns it to its pool, and unlinks the owning
        /// machine so that it is treated as new if it comes back into range.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ClearIndex(in int indexToCleanup, in int machineTypeIndex, in MachineTypeEnum machineType, ref InstanceTracker instanceTracker, ref int[] buffer, ref ParticleProxyInstance[][][] truth, ref BakedMachineParticleData[] particleData)
        {
            //Cleanup and push ids back to our free id stack
            instanceTracker.freeIndices.Push(buffer[indexToCleanup]);
            // One pass per baked particle type; j indexes both the truth entry and the matching
            // custom pool.
            for (var j = 0; j < particleData.Length; j++)
            {
                // instance is the array of proxies for one nested system, and only element 0
                // carries the machine reference and the transform that gets driven.
                ref var instance = ref truth[buffer[indexToCleanup]][j];

                //Kill off particle system and recycle the particle if any
                if (instance.Length > 0)
                {
                    instance[0].ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    // The machine is reached through the proxy's stored reference, so its common
                    // data can be reset even though that machine was never passed to Update this
                    // frame.
                    if (instance[0].instRef.IsValid() && instance[0].instRef.GetStreamedMachineInstance(out var streamedMachineInstance))
                    {
                        ref var commonData = ref streamedMachineInstance.GetCommonData();
                        if (particleData[j].childParticleData.Length > 0)
                            commonData.particles[j].ForgetParticleSystem();
                        // Setting both indices to -1 makes the next UpdateMachineParticles call
                        // take the new-machine branch and allocate a fresh truth id, instead of
                        // reading this freed slot.
                        commonData.prevParticleStreamingIndex = -1; //Additional safety orange onions
                        commonData.particleStreamingTruthIndex = -1; //Additional safety orange onions
                    }
                    // Returns the proxy to the pool for this type and particle index, where it is
                    // queued for reuse.
                    customParticlePools[machineTypeIndex].pools[j].CleanupObjects(ref instance[0]);
                }
            }
        }

        /// <summary>
        /// Called once for each visible machine of a type, between Prep and ClearUsed. currentCount
        /// is this machine's slot in this frame's buffer. currentCount + currToPrevOffset is the
        /// slot it is expected to have held last frame, and comparing the two decides whether it is
        /// new, stationary, or has skipped over machines that have dropped out.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UpdateMachineParticles(GPUI_Manager.MachineGpuiUpdateType updateMode, MachineTypeEnum machineType, in GenericMachineInstanceRef machineRef, BuilderInfo builderInfo, Span<Matrix4x4> worldMatrices, ref StreamedMachineCommonData commonData)
        {
            //Distance check + particle data check
            var curPlayerSqrDist = commonData.curPlayerSqrDist;
            // Range is compared squared against the squared distance. For example, a range of 20
            // gives 400, so a player at squared distance 400 or more gets no particles. Such a
            // machine takes no slot, and its old slot is freed later by the skip or bulk cleanup.
            if (!builderInfo.bakedData.hasParticleData || builderInfo.bakedData.maxParticleRange * builderInfo.bakedData.maxParticleRange <= curPlayerSqrDist)
                return;

            SetupPoolIfNeeded();
            var typeInt = (int)machineType;
            ref var tracker = ref trackers[typeInt];
            if (!tracker.setup)
                tracker.Setup(builderInfo);
            ref var customParticlePool = ref customParticlePools[typeInt];
            if (!customParticlePool.setup)
                customParticlePool.Setup(builderInfo);

            // These refs point at the array slots, not at copies, so the resizing inside
            // CreateNestedParticleInstance is seen through curBuffer and truth.
            ref var prevBuffer = ref tracker.instancesBuffer[tracker.prevBufferIndex];
            ref var curBuffer = ref tracker.instancesBuffer[tracker.currentBufferIndex];
            ref var truth = ref tracker.instancesTruth;
            ref var bakedData = ref builderInfo.bakedData.particleData;

            // Negative means the machine has no live truth entry, either because it is new or
            // because ClearIndex reset it.
            if (commonData.prevParticleStreamingIndex < 0)
            {
                tracker.currToPrevOffset--; //If we have a full respawn of this ID (from being ignored by previous culling setup) we are going to create new particles instead

                //Create and populate our nested particle instance
                CreateNestedParticleInstance(ref bakedData, ref tracker, ref curBuffer, ref truth, ref customParticlePool, ref commonData, in machineRef);

                // Counts the machines that received new ids this frame.
                tracker.addedMachineCount++;
            }
            else if (commonData.prevParticleStreamingIndex != tracker.currentCount + tracker.currToPrevOffset)
            {
                //We've had some machines be dropped out of being processed from useful distance culling (or already handled by respawn) and need to mark the last buffer as invalid particles that need cleanup
                var numIndicesToResolve = commonData.prevParticleStreamingIndex - (tracker.currentCount + tracker.currToPrevOffset);
                // Worked case: currentCount 1, offset 0, and the machine held slot 3 last frame.
                // Then 2 indices (1 and 2) are marked and the offset becomes 2, so the next
                // expected previous slot is 4.
                for (var i = tracker.currentCount + tracker.currToPrevOffset; i < tracker.currentCount + tracker.currToPrevOffset + numIndicesToResolve; i++)
                {
                    //Mark as needed index to clear later
                    tracker.indicesToCleanup.Add(i);
                }
                // Each later machine in this frame is then compared against previous slots shifted
                // past the skipped ones.
                tracker.currToPrevOffset += numIndicesToResolve;

                //We're stationary, so just overwrite our index (Remember. This is instance base subtraction world speak, we are affected by the offset below)
                curBuffer[tracker.currentCount] = commonData.particleStreamingTruthIndex;
            }
            else
            {
                //We're stationary, so just overwrite our index
                curBuffer[tracker.currentCount] = commonData.particleStreamingTruthIndex;
            }

            //Check our update mode and modify our update block appropriately so that we don't move any mesh based particles that are a static type
            var updateStatics = (updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) != 0;
            // Statics are moved only when the update mode includes StaticMeshes; non-static
            // particle types are moved on every call.
            UpdateParticleTransform(ref bakedData, ref tracker, ref truth[curBuffer[tracker.currentCount]], builderInfo, in updateStatics, worldMatrices);

            // Stores the slot used this frame, which next frame's Update compares against to
            // detect a stationary machine or skipped machines.
            commonData.prevParticleStreamingIndex = tracker.currentCount; //Finish by updating our prev tracking index
            tracker.currentCount++;
        }

        /// <summary>
        /// Allocates a truth id for a machine that has none. It pulls one proxy set per particle
        /// type from the pools and then wires collision planes between them. Planes are wired in a
        /// second loop because a child may refer to a transform that belongs to a particle type
        /// created later in the first loop.
        /// </summary>
        private static void CreateNestedParticleInstance(ref BakedMachineParticleData[] bakedData, ref InstanceTracker instanceTracker, ref int[] currentBuffer, ref ParticleProxyInstance[][][] truth, ref CustomParticleProxyPools customPools, ref StreamedMachineCommonData commonData, in GenericMachineInstanceRef machineRef)
        {
            //First ensure we have space and a free index
            while (instanceTracker.currentCount >= currentBuffer.Length || instanceTracker.freeIndices.Count <= 0)
            {
                //Resize
                instanceTracker.ResizeBuffers(truth.Length * 2);
            }
            // The loop above ensures both room in the current buffer and a free id; each resize
            // doubles the truth length (32 becomes 64) and pushes ids 32 to 63.
            currentBuffer[instanceTracker.currentCount] = instanceTracker.freeIndices.Pop(); //Pop our free indice off of the index stack
            // Stored on the machine so that, next frame, the stationary branches can copy this id
            // into their slot without allocating.
            commonData.particleStreamingTruthIndex = currentBuffer[instanceTracker.currentCount];

            //Instantiate all particles
            truth[currentBuffer[instanceTracker.currentCount]] = new ParticleProxyInstance[bakedData.Length][];
            for (var i = 0; i < bakedData.Length; i++)
            {
                CreateParticleProxyInstances(ref customPools.pools[i], in i, ref bakedData, ref truth[currentBuffer[instanceTracker.currentCount]][i], ref commonData, in machineRef);
            }

            //Now handle backchecking our collision cross references
            for (var i             = 0; i < bakedData.Length; i++)
            {
                // For each child flagged for cross-reference collision, plane 0 is pointed at
                // another system's transform within this same machine's instance, located by
                // collisionSystemIndex and collisionChildIndex.
                var childLength = bakedData[i].childParticleData.Length;
                ref var particleInstance = ref truth[currentBuffer[instanceTracker.currentCount]][i];
                for (var j = 0; j < childLength; j++)
                {
                    ref var childRef = ref bakedData[i].childParticleData[j];
                    if (childRef.useCrossRefCollision)
                    {
                        //If we are collision type cross ref, add our transform to the collision module child ref
                        var col = particleInstance[j].ps.collision;
                        // A pooled proxy may already have planes from its prefab or an earlier
                        // use. Plane 0 is replaced and the rest are removed, from the top down, so
                        // that exactly one plane remains.
                        if (col.planeCount > 0)
                        {
                            col.SetPlane(0, truth[currentBuffer[instanceTracker.currentCount]][childRef.collisionSystemIndex][childRef.collisionChildIndex].xfm);
                            for (var k = col.planeCount - 1; k >= 1; k--)
                            {
                                col.RemovePlane(k);
                            }
                        }
                        else
                        {
                            col.AddPlane(truth[currentBuffer[instanceTracker.currentCount]][childRef.collisionSystemIndex][childRef.collisionChildIndex].xfm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills one particle type's entry in the truth array with a proxy set taken from the pool,
        /// and records the machine on element 0 so that ClearIndex can find the machine later.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CreateParticleProxyInstances(ref NestedParticleProxyPool proxyPool, in int particleType, ref BakedMachineParticleData[] bakedData, ref ParticleProxyInstance[] instancedProxies, ref StreamedMachineCommonData commonData, in GenericMachineInstanceRef machineRef)
        {
            // The returned array is the pool's own stored array, so the instRef written below
            // stays with that pooled proxy set until it is reused.
            proxyPool.InstantiateObjects(out instancedProxies);
            if (instancedProxies.Length > 0)
                instancedProxies[0].instRef = machineRef;
            if (bakedData[particleType].childParticleData.Length > 0)
            {
                // Only the first proxy is bound to the machine's particle system, and only when
                // child data exists; ClearIndex reads instRef from this same element.
                commonData.particles[particleType].AssignParticleSystem(instancedProxies[0].ps);
            }
        }

        /// <summary>
        /// Moves each particle type's first proxy transform to its world matrix. worldMatrices is
        /// indexed by the type's baked matrixIndex, and the matrix is reapplied only when it
        /// differs from cachedMatrix. A static type is skipped entirely unless updateStatics is
        /// set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateParticleTransform(ref BakedMachineParticleData[] bakedData, ref InstanceTracker instanceTracker, ref ParticleProxyInstance[][] truth, BuilderInfo builderInfo, in bool updateStatics,Span<Matrix4x4> worldMatrices)
        {
            for (var i = 0; i < bakedData.Length; i++)
            {
                ref var particleData = ref bakedData[i];
                //If we are a mesh and we want to update statics, grab our static
                if (updateStatics && particleData.isStatic)
                {
                    ref var worldMatrix = ref worldMatrices[particleData.matrixIndex];

                    ref var proxy = ref truth[i];
                    // Comparing against the cached matrix avoids writing to the Transform when the
                    // machine has not moved; cachedMatrix is updated only after a write.
                    if(proxy.Length > 0 && !WELVEREL_Utils.EqualsFast(proxy[0].cachedMatrix, in worldMatrix))
                    {
                        var scale = WELVEREL_Utils.GetScaleFromMatrix(in worldMatrix);
                        proxy[0].xfm.position = WELVEREL_Utils.GetPositionFast(worldMatrix);
                        proxy[0].xfm.localScale = scale;
                        proxy[0].xfm.rotation = worldMatrix.rotation;
                        proxy[0].cachedMatrix = worldMatrix;
                    }
                }
                else if (!particleData.isStatic) //Only update non-statics, just set the info
                {
                    //Grab our world matrix using our baked matrix index max
                    ref var worldMatrix = ref worldMatrices[particleData.matrixIndex];

                    ref var proxy = ref truth[i];
                    if(proxy.Length > 0 && !WELVEREL_Utils.EqualsFast(proxy[0].cachedMatrix, in worldMatrix))
                    {
                        var scale = WELVEREL_Utils.GetScaleFromMatrix(in worldMatrix);
                        proxy[0].xfm.position = WELVEREL_Utils.GetPositionFast(worldMatrix);
                        proxy[0].xfm.localScale = scale;
                        proxy[0].xfm.rotation = worldMatrix.rotation;
                        proxy[0].cachedMatrix = worldMatrix;
                    }
                }
            }
        }

        private static HashSet<int> cleanedUpIndices = new HashSet<int>();

        /// <summary>
        /// Pool of instantiated copies of one nested particle prefab. Each item is an array of
        /// proxies, one per sub particle system, and is keyed by the instance id of its first
        /// transform.
        /// </summary>
        private class NestedParticleProxyPool
        {
            public NestedParticleSystem template;
            public Transform parentXfm;

            /// <summary>
            /// True when every item is in use, so the next InstantiateObjects call will expand the
            /// pool first.
            /// </summary>
            public bool isFull => unusedItems.Count == 0;

            /// <summary>
            /// Creates a parent object at the origin with identity rotation and unit scale, then
            /// pre-instantiates count items under it.
            /// </summary>
            public void Setup(NestedParticleSystem particleSystem, int count)
            {
                //Spawn in and parent our pool
                var parent = new GameObject("Machine Particle Proxy Pool (" + particleSystem.name + ")");
                parentXfm = parent.transform;
                // Items are parented under the shared pools group, which is the parent object
                // Shutdown destroys to remove them.
                parentXfm.SetParent(ObjectPool.poolsGroup);
                parentXfm.position = Vector3.zero;
                parentXfm.rotation = Quaternion.identity;
                parentXfm.localScale = Vector3.one;

                //Assign memory and populate with given count
                this.template = particleSystem;
                
                if (template.particleSystems.Length == 0)
                {
                    Debug.LogError($"{template} has no recorded particle systems!! This will be an issue!");
                }

                for (var i = 0; i < count; i++)
                {
                    AddItem();
                }
            }

            /// <summary>
            /// Instantiates one copy of the template, wraps each of its particle systems and
            /// transforms in a proxy, and queues the copy as unused with its root system stopped
            /// and cleared.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void AddItem()
            {
                var obj = Object.Instantiate(template, parentXfm);
                var subInstances = new ParticleProxyInstance[obj.particleSystems.Length];
                for (var i = 0; i < obj.particleSystems.Length; i++)
                {
                    subInstances[i] = new ParticleProxyInstance()
                    {
                        ps = obj.particleSystems[i],
                        xfm = obj.xfms[i],
                        id = obj.xfms[i].GetInstanceID()
                    };
                }

                allItems.Add(subInstances);
                // The first transform's instance id is the pool key. usedItems, unusedItems and
                // objLookup all refer to an item only by this id.
                int id = subInstances[0].id;
                objLookup[id] = subInstances;

                obj.rootPS.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

                unusedItems.Enqueue(id);
            }

            /// <summary>
            /// Grows by 20% of the current size, rounded up and capped at 50. For example, 32 items
            /// grow by 7 and 300 items grow by 50.
            /// </summary>
            public void ExpandPool()
            {
                //Max expansion limited
                var expansionCount = Mathf.Min(50, Mathf.CeilToInt(allItems.Count * 0.2f));
                ExpandPool(expansionCount);
            }

            /// <summary>
            /// Adds only the shortfall, so a target at or below the current size does nothing.
            /// </summary>
            public void ExpandPoolToTotal(int newPoolTotal)
            {
                var expansionAmount = newPoolTotal - allItems.Count;
                if (expansionAmount > 0)
                    ExpandPool(expansionAmount);
            }

            public void ExpandPool(int amountToExpand)
            {
                for (var i = 0; i < amountToExpand; i++)
                {
                    AddItem();
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void CleanupObjects(ref ParticleProxyInstance obj)
            {
                // The item is queued again only if it was actually in use, so returning the same
                // proxy twice cannot put its id into the queue twice.
                if (usedItems.Remove(obj.id))
                    unusedItems.Enqueue(obj.id);

                obj.ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            /// <summary>
            /// Returns every in-use item at once, stopping the root-level system of each one.
            /// </summary>
            public void CleanupAll()
            {
                foreach (var obj in usedItems)
                {
                    objLookup[obj][0].ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                    unusedItems.Enqueue(obj);
                }
                usedItems.Clear();
            }

            /// <summary>
            /// Hands out an unused item and marks it used, expanding the pool first when nothing is
            /// free.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void InstantiateObjects(out ParticleProxyInstance[] output)
            {
                if (unusedItems.Count == 0)
                    ExpandPool();

                var id = unusedItems.Dequeue();
                output = objLookup[id];
                usedItems.Add(id);
            }

            /// <summary>
            /// Ids available for handing out, in first-in, first-out order.
            /// </summary>
            private readonly Queue<int> unusedItems = new Queue<int>();
            private readonly HashSet<int> usedItems = new HashSet<int>();
            /// <summary>
            /// Every item ever created; its count drives the expansion size.
            /// </summary>
            private readonly List<ParticleProxyInstance[]> allItems = new List<ParticleProxyInstance[]>();
            private readonly Dictionary<int, ParticleProxyInstance[]> objLookup = new Dictionary<int, ParticleProxyInstance[]>();

            private static Vector3 oneVector = Vector3.one;
            private static Vector3 zeroVector = Vector3.one;
            private static Quaternion identityRot = Quaternion.identity;
        }

        /// <summary>
        /// One nested pool per baked particle type of a machine type, indexed the same way as
        /// bakedData.particleData.
        /// </summary>
        private struct CustomParticleProxyPools
        {
            public bool setup;
            public NestedParticleProxyPool[] pools;

            public void Setup(BuilderInfo builderInfo)
            {
                setup = true;
                pools = new NestedParticleProxyPool[builderInfo.bakedData.particleData.Length];
                for (int i = 0, length = builderInfo.bakedData.particleData.Length; i < length; i++)
                {
                    // A type without a nested prefab gets only an error log, and its pool slot
                    // stays null.
                    if (builderInfo.bakedData.particleData[i].nestedParticleSystemPrefab != null)
                    {
                        pools[i] = new NestedParticleProxyPool();
                        pools[i].Setup(builderInfo.bakedData.particleData[i].nestedParticleSystemPrefab, MACHINE_CUSTOM_PARTICLE_POOL_COUNT);
                    }
                    else
                    {
                        Debug.LogError($"FAILED to setup custom pool for {builderInfo.bakedData.particleData[i].particleSystemPrefab.name} in builder info {builderInfo.displayName}");
                    }
                }
            }
        }

        /// <summary>
        /// Double-buffered mapping for one machine type, from this frame's slot order to truth ids,
        /// plus the free-id stack and the cleanup marks used to reconcile one frame with the next.
        /// </summary>
        private struct InstanceTracker
        {
            public bool setup;
            public int prevCount;
            public int currentCount;
            public int addedMachineCount; //Id's added that didn't previously exist
            public List<int> indicesToCleanup; //Explicitly given indices that need cleanup in the current array
            public int currToPrevOffset; //To allow us to skip cleaning up values that we know are invalid on second pass due to full respawning
            public int prevBufferIndex;
            public int currentBufferIndex;
            public BuilderInfo builderInfo;
            public int[][] instancesBuffer; //gpui indices that we are using this frame
            public ParticleProxyInstance[][][] instancesTruth; //Actual instance stored here
            /// <summary>
            /// Truth ids not owned by any machine. ClearIndex pushes ids back, and
            /// CreateNestedParticleInstance pops them.
            /// </summary>
            public Stack<int> freeIndices;

            /// <summary>
            /// Buffer 0 starts as previous and buffer 1 as current, but the first Prep call swaps
            /// them before anything is written.
            /// </summary>
            public void Setup(BuilderInfo builderInfo)
            {
                setup                = true;
                prevCount            = 0;
                currentCount         = 0;
                currToPrevOffset     = 0;
                instancesBuffer      = new int[2][];
                instancesTruth       = new ParticleProxyInstance[INITIAL_INSTANCE_ARRAY_COUNT][][];
                freeIndices          = new Stack<int>();
                prevBufferIndex      = 0;
                currentBufferIndex   = 1;
                indicesToCleanup     = new List<int>();
                this.builderInfo     = builderInfo;
                for (var i = 0; i < 2; i++)
                {
                    instancesBuffer[i] = new int[INITIAL_INSTANCE_ARRAY_COUNT];
                }
                // The ids are pushed in ascending order, so the first machine pops 31, then 30,
                // and so on.
                for (var i = 0; i < INITIAL_INSTANCE_ARRAY_COUNT; i++)
                {
                    freeIndices.Push(i);
                }
            }

            /// <summary>
            /// Grows both index buffers and the truth array to newSize while keeping their
            /// contents, and makes the new truth ids available. A newSize at or below the old size
            /// pushes no ids.
            /// </summary>
            public void ResizeBuffers(int newSize)
            {
                var oldSize = instancesTruth.Length;
                for (var i = 0; i < 2; i++)
                {
                    Array.Resize(ref instancesBuffer[i], newSize);
                }
                Array.Resize(ref instancesTruth, newSize);
                for (var i = oldSize; i < newSize; i++)
                {
                    freeIndices.Push(i);
                }
            }
        }

        /// <summary>
        /// One sub particle system of a pooled nested proxy. cachedMatrix is the last world matrix
        /// applied to xfm, and instRef is the owning machine, which is set on element 0 only.
        /// </summary>
        private struct ParticleProxyInstance
        {
            public Transform xfm;
            public Matrix4x4 cachedMatrix;
            public ParticleSystem ps;
            public int id;
            public MachineBasedLogisticsObject logObj;
            public GenericMachineInstanceRef instRef;
            public bool isNested;
        }
    }
}
