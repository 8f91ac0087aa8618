/*
 * Streams lights in and out with world chunks using two pools: Unity Light components and a
 * FastGIInstance struct array. LoadChunk takes a chunk's standalone light entries and the light
 * data of its alive props and assigns a free pool slot to each. Each slot index is recorded under
 * its chunk index, and prop-spawned slots also under the prop's InstanceLookup, with a reverse map
 * from slot to instance. UnloadChunk uses these maps to disable the slots, return them to the free
 * stacks and drop the lookups. GenerateAllRenderData walks the whole fast GI array on each call
 * and submits active entries to UL_Renderer with a distance fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.CompilerServices;
using GPUInstancer;
using Unity.Collections;

namespace PropStreaming
{
    [Serializable]
    public class LightManager
    {
        /// <summary>
        /// One prefab is instantiated for every light in the pool, so all pooled lights start from
        /// the same component settings.
        /// </summary>
        public Light lightPrefab; // share single prefab

        private Transform lightPoolXfm;
        /// <summary>
        /// A light's position in this list is its slot id, and that id is what all the lookup
        /// dictionaries and the free stack store.
        /// </summary>
        private List<Light> lightPool = new List<Light>();

        /// <summary>
        /// Maps a chunk index to every light slot in use there, both standalone and prop-spawned;
        /// UnloadChunk frees slots through this map.
        /// </summary>
        private Dictionary<int, List<int>> lightChunkIndexLookup = new Dictionary<int, List<int>>();
        private Dictionary<InstanceLookup, List<int>> lightInstanceLookup = new Dictionary<InstanceLookup, List<int>>();
        /// <summary>
        /// Only prop-spawned slots get an entry here; UnloadChunk uses it to find and remove the
        /// matching forward entry in lightInstanceLookup.
        /// </summary>
        private Dictionary<int, InstanceLookup> lightReverseInstanceLookup = new Dictionary<int, InstanceLookup>();
        private Stack<int> lightUnusedPoolInstances = new Stack<int>();

        /// <summary>
        /// An intensity of zero or less marks an entry as free or hidden, and GenerateAllRenderData
        /// skips such entries; color is stored already multiplied by intensity.
        /// </summary>
        public struct FastGIInstance
        {
            public float range;
            public float intensity;
            public Color color;
            public float minRange;
            public float maxRange;
            public Vector3 position;
        }
        private FastGIInstance[] fastGIPool = new FastGIInstance[0];
        private Dictionary<int, List<int>> fastGIChunkIndexLookup = new Dictionary<int, List<int>>();
        private Dictionary<InstanceLookup, List<int>> fastGIInstanceLookup = new Dictionary<InstanceLookup, List<int>>();
        private Dictionary<int, InstanceLookup> fastGIReverseInstanceLookup = new Dictionary<int, InstanceLookup>();
        private Stack<int> fastGIUnusedPoolInstances = new Stack<int>();

        /// <summary>
        /// Chunks currently loaded; LoadChunk returns early for a chunk already in this set, so a
        /// repeated load places no duplicate lights.
        /// </summary>
        private HashSet<int> loadedChunks = new HashSet<int>();

        public bool forceLightsOff;

        /// <summary>
        /// The fade is linear in squared distance, not in distance. Example: minRange 10 and
        /// maxRange 20 at distance 15 give 1 - (225 - 100) / (400 - 100) ≈ 0.583, and cubing it
        /// gives about 0.198 of the color.
        /// </summary>
        internal void GenerateAllRenderData()
        {
            Vector3 currentCameraPosition = UL_Renderer.currentCameraPosition;
            FastGIInstance fastGI;
            float sqrDist, minSqr, maxSqr, percentage;

            for (int i = 0; i < fastGIPool.Length; i++)
            {
                fastGI = fastGIPool[i];

                if (fastGI.intensity <= 0)
                    continue;

                sqrDist = WELVEREL_Utils.SqrDistance(currentCameraPosition, fastGI.position);
                minSqr = fastGI.minRange * fastGI.minRange;

                // Inside minRange the light is submitted at full color with no fade.
                if (sqrDist < minSqr)
                {
                    UL_Renderer.Add(fastGI.position, fastGI.range, fastGI.color, false);
                    continue;
                }

                maxSqr = fastGI.maxRange * fastGI.maxRange;
                if (sqrDist > maxSqr)
                    continue;

                percentage = 1f - ((sqrDist - minSqr) / (maxSqr - minSqr));
                UL_Renderer.Add(fastGI.position, fastGI.range, percentage * percentage * percentage * fastGI.color, false);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Init(int lightStartSize, int fastGIStartSize)
        {
            // The pool parent has to exist before ExpandLightPool, because every pooled light is
            // instantiated under it.
            lightPoolXfm = new GameObject("Light Pool").transform;
            ExpandLightPool(lightStartSize);
            ExpandFastGIPool(fastGIStartSize);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LoadChunk(in ChunkData chunkData)
        {
            if (loadedChunks.Contains(chunkData.chunkIndex))
                return;
            loadedChunks.Add(chunkData.chunkIndex);

            // Chunk lists are created once and only cleared on unload, so a reloaded chunk reuses
            // its existing list.
            if (!lightChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
            {
                lightChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            }
            if (!fastGIChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
            {
                fastGIChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            }

            // For standalone entries the fast GI and the main light are placed separately,
            // controlled by useFastGI and mainLightEnabled.
            for (int i = 0; i < chunkData.lightData.Length; i++)
            {
                if (chunkData.lightData[i].useFastGI)
                    PlaceStandaloneFastGI(chunkData.chunkIndex, chunkData.lightData[i]);
                
                if (chunkData.lightData[i].mainLightEnabled)
                    PlaceStandaloneLight(chunkData.chunkIndex, chunkData.lightData[i]);
            }

            PrefabData data;
            for (int i = 0; i < chunkData.prefabData.Count; ++i)
            {
                data = chunkData.prefabData[i];
                // Props whose type has no light data, and props marked to skip, add no lights.
                if (data.shouldSkip || !PropManager.instance.GetLightData(data.typeID, out var lightData))
                    continue;

                for (int j = 0; j < data.totalCount; j++)
                {
                    if (!data.propStates[j].isAlive)
                        continue;
                    // For prop lights a fast GI entry is placed for every light data entry without
                    // checking useFastGI; only the main light depends on mainLightEnabled.
                    for (int k = 0; k < lightData.Length; k++)
                    {
                        PlaceFastGI(data.lookups[j], data.spawnData[j], lightData[k]);
                        if (lightData[k].mainLightEnabled)
                            PlaceLight(data.lookups[j], data.spawnData[j], lightData[k]);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UnloadChunk(in int chunkIndex)
        {
            loadedChunks.Remove(chunkIndex);

            if (lightChunkIndexLookup.ContainsKey(chunkIndex))
            {
                var p = lightChunkIndexLookup[chunkIndex];
                // Each slot goes back onto the free stack and its light is disabled. Standalone
                // slots have no reverse entry, so the instance lookup step is skipped for them.
                for (int i = p.Count - 1; i >= 0; i--)
                {
                    int index = p[i];
                    lightPool[index].enabled = false;
                    lightUnusedPoolInstances.Push(index);
                    if (lightReverseInstanceLookup.ContainsKey(index))
                    {
                        lightInstanceLookup.Remove(lightReverseInstanceLookup[index]);
                        lightReverseInstanceLookup.Remove(index);
                    }
                }
                // The list is cleared rather than removed from the dictionary, so a later
                // LoadChunk finds the key already present.
                p.Clear();
            }
            
            if (fastGIChunkIndexLookup.ContainsKey(chunkIndex))
            {
                var p = fastGIChunkIndexLookup[chunkIndex];
                for (int i = p.Count - 1; i >= 0; i--)
                {
                    int index = p[i];
                    fastGIPool[index].intensity = 0;
                    fastGIUnusedPoolInstances.Push(index);
                    if (fastGIReverseInstanceLookup.ContainsKey(index))
                    {
                        fastGIInstanceLookup.Remove(fastGIReverseInstanceLookup[index]);
                        fastGIReverseInstanceLookup.Remove(index);
                    }
                }
                p.Clear();
            }
        }

        // Removes lights spawned by props
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveLight(in InstanceLookup lookup)
        {
            // Lights are only disabled, and fast GI intensity is set to zero. Slots and lookups
            // stay allocated until the owning chunk unloads, which is when they return to the free
            // stacks.
            if (lightInstanceLookup.ContainsKey(lookup))
            {
                var p = lightInstanceLookup[lookup];
                for (int i = p.Count - 1; i >= 0; i--)
                {
                    lightPool[p[i]].enabled = false;
                }
            }

            if (fastGIInstanceLookup.ContainsKey(lookup))
            {
                var p = fastGIInstanceLookup[lookup];
                for (int i = p.Count - 1; i >= 0; i--)
                {
                    fastGIPool[p[i]].intensity = 0;
                }
            }
        }

        private void PlaceStandaloneLight(
            int chunk,
            in StreamableLight.LightData lightData)
        {
            // When no slot is free the pool doubles in size; for example, 16 lights become 32.
            if (lightUnusedPoolInstances.Count == 0)
            {
                ExpandLightPool(lightPool.Count);
            }

            int index = lightUnusedPoolInstances.Pop();
            // The chunk's list must already exist, and LoadChunk creates it before placing
            // anything.
            lightChunkIndexLookup[chunk].Add(index);

            Light light = lightPool[index];
            light.type = lightData.lightType;
            light.intensity = lightData.intensity;
            light.range = lightData.range;
            light.color = lightData.color;
            if (lightData.lightType == LightType.Spot)
            {
                light.spotAngle = lightData.angle;
            }
            // The offset is used directly as the world position, unlike PlaceLight, which moves it
            // by the prop's matrix.
            light.transform.position = lightData.offset;
            light.transform.rotation = lightData.rotation;
            light.enabled = true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlaceLight(in InstanceLookup lookup,
            in SpawnData spawnData,
            in StreamableLight.LightData lightData)
        {
            if (lightUnusedPoolInstances.Count == 0)
            {
                ExpandLightPool(lightPool.Count);
            }

            int index = lightUnusedPoolInstances.Pop();
            // The slot is filed under the chunk taken from the prop's own chunkID, so UnloadChunk
            // of that chunk frees it; that chunk's list must already exist in the dictionary.
            lightChunkIndexLookup[VoxelManager.ConvertChunkIdToColumnArrayIndex(in lookup.chunkID)].Add(index);

            if (!lightInstanceLookup.ContainsKey(lookup))
            {
                lightInstanceLookup.Add(lookup, new List<int>());
            }
            lightInstanceLookup[lookup].Add(index);
            // The reverse entry lets UnloadChunk find this prop's forward lookup from just the
            // slot index.
            lightReverseInstanceLookup.Add(index, lookup);

            Light light = lightPool[index];
            light.type = lightData.lightType;
            light.intensity = lightData.intensity;
            light.range = lightData.range;
            light.color = lightData.color;
            if (lightData.lightType == LightType.Spot)
            {
                light.spotAngle = lightData.angle;
            }
            // Only the position is moved by the instance matrix, so prop translation, rotation and
            // scale shift the offset. The light's rotation is taken from the light data unchanged.
            light.transform.position = spawnData.matrix.MultiplyPoint3x4(lightData.offset);
            light.transform.rotation = lightData.rotation;
            light.enabled = true;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlaceStandaloneFastGI(
            int chunk,
            in StreamableLight.LightData lightData)
        {
            if (fastGIUnusedPoolInstances.Count == 0)
            {
                // The fast GI pool also doubles its length when no slot is free.
                ExpandFastGIPool(fastGIPool.Length);
            }

            int index = fastGIUnusedPoolInstances.Pop();
            fastGIChunkIndexLookup[chunk].Add(index);

            ref FastGIInstance fastGI = ref fastGIPool[index];
            // Range is scaled by the multiplier, and color is premultiplied by both intensity
            // factors, so GenerateAllRenderData only has to scale it by the fade.
            fastGI.range = lightData.range * lightData.rangeMultiplier;
            fastGI.color = lightData.color * lightData.intensity * lightData.intensityMultiplier;
            fastGI.intensity = lightData.intensity * lightData.intensityMultiplier;
            fastGI.minRange = lightData.minRange;
            fastGI.maxRange = lightData.maxRange;
            fastGI.position = lightData.offset;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlaceFastGI(in InstanceLookup lookup,
            in SpawnData spawnData,
            in StreamableLight.LightData lightData)
        {
            if (fastGIUnusedPoolInstances.Count == 0)
            {
                ExpandFastGIPool(fastGIPool.Length);
            }

            int index = fastGIUnusedPoolInstances.Pop();
            fastGIChunkIndexLookup[VoxelManager.ConvertChunkIdToColumnArrayIndex(in lookup.chunkID)].Add(index);

            if (!fastGIInstanceLookup.ContainsKey(lookup))
            {
                fastGIInstanceLookup.Add(lookup, new List<int>());
            }
            fastGIInstanceLookup[lookup].Add(index);
            fastGIReverseInstanceLookup.Add(index, lookup);

            ref FastGIInstance fastGI = ref fastGIPool[index];
            // Prop fast GI range is also scaled by the instance scale; for example, range 4 with
            // multiplier 1.5 and scale 2 gives 12.
            fastGI.range = lightData.range * lightData.rangeMultiplier * spawnData.scale;
            fastGI.color = lightData.color * lightData.intensity * lightData.intensityMultiplier;
            fastGI.intensity = lightData.intensity * lightData.intensityMultiplier;
            fastGI.minRange = lightData.minRange;
            fastGI.maxRange = lightData.maxRange;
            // The offset is moved into world space by the instance matrix, in the same way as
            // PlaceLight.
            fastGI.position = spawnData.matrix.MultiplyPoint3x4(lightData.offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ExpandLightPool(int amountToAdd)
        {
            // New lights start disabled, and their indices are pushed in ascending order, so the
            // highest new index is popped first.
            int startValue = lightPool.Count;
            int endValue = startValue + amountToAdd;
            for (int i = startValue; i < endValue; i++)
            {
                Light l = GameObject.Instantiate(lightPrefab, lightPoolXfm);
                l.enabled = false;
                lightPool.Add(l);
                lightUnusedPoolInstances.Push(i);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ExpandFastGIPool(int amountToAdd)
        {
            int startIndex = fastGIPool.Length;
            int numLights = startIndex + amountToAdd;
            // Array.Resize keeps the existing entries, so live fast GI data survives the growth.
            Array.Resize(ref fastGIPool, numLights);

            for (int i = startIndex; i < numLights; i++)
            {
                // Zero intensity marks the new entries as free, so GenerateAllRenderData skips
                // them until a Place method fills them.
                fastGIPool[i].intensity = 0;
                fastGIUnusedPoolInstances.Push(i);
            }
        }
    }
}
