/*
 * Keeps pools of reusable renderer and LOD group GameObjects and places them for the props of
 * loaded chunks, skipping props that use GPUI unless forceNOGPUI is set. RegisterRendererType
 * turns each prop type into per-mesh records. LoadChunk then pops free pool indices and records
 * each one in three maps: by chunk, by prop instance, and a reverse map from index to instance.
 * UnloadChunk walks the chunk map, disables those objects and pushes their indices back onto the
 * free stacks. Init must run first to create the parent transforms and seed the renderer pool, and
 * a type must be registered before its props load, or they are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.CompilerServices;

namespace PropStreaming
{
    [System.Serializable]
    public class RendererManager
    {
        /// <summary>
        /// A pooled renderer's ID is its position in this list; entries are only ever appended, so
        /// IDs stay valid for the life of the manager.
        /// </summary>
        private List<TempRenderer> rendererPool = new List<TempRenderer>();
        /// <summary>
        /// Maps a chunk index to the renderer IDs placed for it. Placement adds under
        /// VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID), so that value must equal
        /// the chunkIndex LoadChunk created the key with, or the indexer throws.
        /// </summary>
        private Dictionary<int, List<int>> rendererPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        /// <summary>
        /// A prop made of several meshes owns several renderer IDs, so each instance maps to a
        /// list.
        /// </summary>
        private Dictionary<InstanceLookup, List<int>> rendererPoolInstanceLookup = new Dictionary<InstanceLookup, List<int>>();
		/// <summary>
		/// Lets UnloadChunk find the instance key from a renderer ID alone so it can drop the
		/// forward entry.
		/// </summary>
		private Dictionary<int, InstanceLookup> rendererPoolReverseInstanceLookup = new Dictionary<int, InstanceLookup>();
        /// <summary>
        /// Free renderer IDs; popped on placement and pushed back on unload or pool growth.
        /// </summary>
        private Stack<int> rendererUnusedPoolInstances = new Stack<int>();
        /// <summary>
        /// Type ID to index into tempRendererData; the index is the list position at registration
        /// time.
        /// </summary>
        private Dictionary<int, int> tempRendererDataLookup = new Dictionary<int, int>();
        /// <summary>
        /// One array per registered type, with one entry per mesh of that type.
        /// </summary>
        private List<ConfiguredTempRendererData[]> tempRendererData = new List<ConfiguredTempRendererData[]>();

        [SerializeField]
        private Material outlineMaterial;
        public TempRenderer tempRendererPrefab;
        private Transform rendererPoolXfm;

        /// <summary>
        /// Pooled LOD groups; as with rendererPool, the ID is the list position.
        /// </summary>
        private List<TempLODGroup> lodPool = new List<TempLODGroup>();
        private Dictionary<int, List<int>> lodPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        private Dictionary<InstanceLookup, List<int>> lodPoolInstanceLookup = new Dictionary<InstanceLookup, List<int>>();
		private Dictionary<int, InstanceLookup> lodPoolReverseInstanceLookup = new Dictionary<int, InstanceLookup>();
        /// <summary>
        /// Free LOD group IDs, kept per LOD data index, because each group's LOD array is sized for
        /// a single type and cannot serve another.
        /// </summary>
        private Dictionary<int, Stack<int>> lodUnusedPoolInstances = new Dictionary<int, Stack<int>>();
        /// <summary>
        /// Separate from tempRendererDataLookup because only LOD types get an entry here, so the
        /// two indices for one type can differ.
        /// </summary>
        private Dictionary<int, int> tempLODDataLookup = new Dictionary<int, int>();
        private List<StreamableRenderable.LODData> tempLODData = new List<StreamableRenderable.LODData>();
        public TempLODGroup tempLODPrefab;
        private Transform lodPoolXfm;

        /// <summary>
        /// Guards Load, Unload, Show and Hide so each acts only on the right side of the loaded
        /// state.
        /// </summary>
        private HashSet<int> loadedChunks = new HashSet<int>();
        /// <summary>
        /// Created on first RenderOutline call and reused for every draw after that.
        /// </summary>
        private MaterialPropertyBlock outlinePropBlock;

        //functions to handle loading and unloading
        public void Init(int startSize)
        {
            // These two objects parent every pooled instance, so the hierarchy stays grouped.
            rendererPoolXfm = new GameObject("Renderer Pools").transform;
            lodPoolXfm = new GameObject("LOD Pool").transform;
            ExpandRendererPool(startSize);
        }

        public void RegisterRendererType(StreamableRenderable streamable, int typeID)
        {
            // A repeat registration of the same typeID is ignored and keeps the first data.
            if (!tempRendererDataLookup.ContainsKey(typeID))
            {
                // The current Count is taken before the Add below, so it equals the index the new
                // array will occupy.
                tempRendererDataLookup.Add(typeID, tempRendererData.Count);
                ConfiguredTempRendererData[] configuredRenderers;
                StreamableRenderable.LODData configuredLOD;
                ConfigureTempRendererData(streamable, typeID, out configuredRenderers, out configuredLOD);
                tempRendererData.Add(configuredRenderers);
                // Non-LOD types get no LOD entry, so LoadChunk's TryGetValue on tempLODDataLookup
                // fails for them and they take the plain path.
                if (streamable.useLOD)
                {
                    tempLODDataLookup.Add(typeID, tempLODData.Count);
                    tempLODData.Add(configuredLOD);
                }
            }
        }

        //unpacks the data we need into usable format by the manager
        void ConfigureTempRendererData(StreamableRenderable streamable, int typeID, out ConfiguredTempRendererData[] configuredRenderers, out StreamableRenderable.LODData configuredLOD)
        {
            // Copies each renderable entry into parallel lists, which are then zipped into one
            // record per mesh.
            List<Mesh> meshes = new List<Mesh>();
            List<Material[]> materials = new List<Material[]>();
            List<Matrix4x4> matrices = new List<Matrix4x4>();
            List<Quaternion> rots = new List<Quaternion>();
            List<Vector3> scales = new List<Vector3>();
            for (int i = 0; i < streamable.renderableData.Length; i++)
            {
                var mesh = streamable.renderableData[i].mesh;
                var mats = streamable.renderableData[i].mats;
                meshes.Add(mesh);
                matrices.Add(streamable.renderableData[i].matrix);
                rots.Add(streamable.renderableData[i].rot);
                scales.Add(streamable.renderableData[i].scale);
                materials.Add(mats);
            }
            configuredRenderers = new ConfiguredTempRendererData[meshes.Count];
            if (streamable.useLOD)
            {
                for (int i = 0; i < meshes.Count; i++)
                {
                    // lodAssignment[i] is the LOD level this mesh belongs to, and
                    // lodAssignmentRendNum[i] is its slot in that level's renderer array;
                    // PlaceRendererWithLODGroup writes the renderer into exactly that slot.
                    configuredRenderers[i] = new ConfiguredTempRendererData()
					{
						mesh = meshes[i], materials = materials[i],
						matrix = matrices[i], rot = rots[i], scale = scales[i],
						lod = streamable.lodData.lodAssignment[i],
						lodAssignmentIndex = streamable.lodData.lodAssignmentRendNum[i],
						useLOD = true,
					};
                }
            }
            else
            {
                // Non-LOD meshes get -1 markers and useLOD false, which makes RenderOutline treat
                // every one of them as visible.
                for (int i = 0; i < meshes.Count; i++)
                {
                    configuredRenderers[i] = new ConfiguredTempRendererData()
					{
						mesh = meshes[i], materials = materials[i],
						matrix = matrices[i], rot = rots[i], scale = scales[i],
						lod = -1,
						lodAssignmentIndex = -1,
						useLOD = false,
					};
                }
            }
            // Assigned even for non-LOD types because out parameters must be set; the caller
            // stores it only when useLOD is true.
            configuredLOD = streamable.lodData;
        }

        

        /// <summary>
        /// Per-mesh record of one registered type, holding mesh, materials, local transform and LOD
        /// slot.
        /// </summary>
        private class ConfiguredTempRendererData
        {
            public Mesh mesh;
            public Material[] materials;
            public Matrix4x4 matrix;
            public Quaternion rot;
            public Vector3 scale;

            public bool useLOD;
            public int lod;
            public int lodAssignmentIndex;
        }

        /// <summary>
        /// Places every live, non-GPUI prop of the chunk once; a second call for an already loaded
        /// chunk returns at once.
        /// </summary>
        public void LoadChunk(in ChunkData chunkData)
        {
            if (loadedChunks.Contains(chunkData.chunkIndex))
                return;

            loadedChunks.Add(chunkData.chunkIndex);
            // Chunk lists are cleared on unload rather than removed, so a reloaded chunk reuses
            // its existing lists.
            if (!rendererPoolChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
            {
                rendererPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
                lodPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            }
            for (int i = 0; i < chunkData.prefabData.Count; i++)
            {
                PrefabData prefab = chunkData.prefabData[i];
                if (prefab.shouldSkip)
                    continue;
                if (prefab.useGPUI && !prefab.forceNOGPUI)
                    continue;
                // Props whose type was never registered are silently skipped.
                if (tempRendererDataLookup.TryGetValue((int)prefab.typeID, out var rendererDataIndex))
                {
                    // ConfigureTempRendererData gives all entries of a type the same useLOD, so
                    // the first entry stands for the whole type.
                    if (tempRendererData[rendererDataIndex][0].useLOD && tempLODDataLookup.TryGetValue((int)prefab.typeID, out var lodDataIndex))
                    {
                        for (int j = 0; j < prefab.totalCount; j++)
                        {
                            // Dead props get no pooled objects, and RemoveProp has nothing to
                            // disable for them.
                            if (!prefab.propStates[j].isAlive)
                                continue;
                            PlaceRendererWithLODGroup(in prefab.lookups[j], in prefab.spawnData[j], in rendererDataIndex, in lodDataIndex);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < prefab.totalCount; j++)
                        {
                            if (!prefab.propStates[j].isAlive)
                                continue;
                            PlaceRenderer(in prefab.lookups[j], in prefab.spawnData[j], in rendererDataIndex);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns every renderer and LOD group of the chunk to the free stacks and forgets their
        /// instance mappings; the objects stay instantiated but are disabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UnloadChunk(in int chunkIndex)
        {
            if (!loadedChunks.Contains(chunkIndex))
                return;
            loadedChunks.Remove(chunkIndex);
            if (rendererPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexes = rendererPoolChunkIndexLookup[chunkIndex];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    rendererPool[instanceID].mr.enabled = false;
                    rendererUnusedPoolInstances.Push(instanceID);
					// Several IDs can share one instance key; after the first removes the forward
					// entry, the later Remove calls simply return false.
					rendererPoolInstanceLookup.Remove(rendererPoolReverseInstanceLookup[instanceID]);
					rendererPoolReverseInstanceLookup.Remove(instanceID);
                }
                indexes.Clear();
            }
            if (lodPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexes = lodPoolChunkIndexLookup[chunkIndex];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    lodPool[instanceID].lodGroup.enabled = false;
                    // The group goes back onto the stack for its own type, read from lodType, so
                    // it is only reused for that type.
                    lodUnusedPoolInstances[lodPool[instanceID].lodType].Push(instanceID);
					lodPoolInstanceLookup.Remove(lodPoolReverseInstanceLookup[instanceID]);
					lodPoolReverseInstanceLookup.Remove(instanceID);
                }
                indexes.Clear();
            }
        }

        /// <summary>
        /// Re-enables everything already placed for a loaded chunk without changing pool ownership;
        /// unloaded chunks are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ShowChunk(in int chunkIndex)
        {
            if (!loadedChunks.Contains(chunkIndex))
                return;
            if (rendererPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexes = rendererPoolChunkIndexLookup[chunkIndex];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    rendererPool[instanceID].mr.enabled = true;
                }
            }
            if (lodPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexes = lodPoolChunkIndexLookup[chunkIndex];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    lodPool[instanceID].lodGroup.enabled = true;
                }
            }
        }

        /// <summary>
        /// The reverse of ShowChunk: it disables the objects but keeps their IDs assigned to the
        /// chunk.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void HideChunk(in int chunkIndex)
        {
            if (!loadedChunks.Contains(chunkIndex))
                return;
            if (rendererPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexes = rendererPoolChunkIndexLookup[chunkIndex];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    rendererPool[instanceID].mr.enabled = false;
                }
            }
            if (lodPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexes = lodPoolChunkIndexLookup[chunkIndex];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    lodPool[instanceID].lodGroup.enabled = false;
                }
            }
        }

        /// <summary>
        /// Only disables the prop's renderers and LOD group. The IDs stay in the chunk and instance
        /// maps and return to the free stacks only when the chunk unloads.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveProp(in InstanceLookup lookup)
        {
            if (rendererPoolInstanceLookup.ContainsKey(lookup))
            {
                List<int> indexes = rendererPoolInstanceLookup[lookup];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    rendererPool[instanceID].mr.enabled = false;
                }
            }
            if (lodPoolInstanceLookup.ContainsKey(lookup))
            {
                List<int> indexes = lodPoolInstanceLookup[lookup];
                for (int i = indexes.Count - 1; i >= 0; i--)
                {
                    int instanceID = indexes[i];
                    lodPool[instanceID].lodGroup.enabled = false;
                }
            }
        }

        /// <summary>
        /// Uses one pooled renderer per mesh of the type and records each ID in all three maps
        /// before setting its mesh, materials and transform.
        /// </summary>
        void PlaceRenderer(in InstanceLookup lookup, in SpawnData spawnData, in int rendererDataIndex)
        {
            //basically, for each mesh that comprises the instance, spawn a renderer with the attached data
            for (int i = 0; i < tempRendererData[rendererDataIndex].Length; i++)
            {
                // Grows the pool by its current size, doubling it; for example, 64 renderers
                // become 128.
                if (rendererUnusedPoolInstances.Count == 0)
                    ExpandRendererPool(rendererPool.Count);
                int newID = rendererUnusedPoolInstances.Pop();
				rendererPoolChunkIndexLookup[VoxelManager.ConvertChunkIdToColumnArrayIndex(in lookup.chunkID)].Add(newID);
				if (!rendererPoolInstanceLookup.ContainsKey(lookup))
                    rendererPoolInstanceLookup.Add(lookup, new List<int>());
                rendererPoolInstanceLookup[lookup].Add(newID);
                rendererPoolReverseInstanceLookup.Add(newID, lookup);
                rendererPool[newID].mr.sharedMaterials = (tempRendererData[rendererDataIndex][i].materials);
                rendererPool[newID].mf.sharedMesh = (tempRendererData[rendererDataIndex][i].mesh);
                var xfm = rendererPool[newID].transform;
                var parentMatrix = spawnData.matrix;
                // The mesh's local translation column goes through the spawn matrix, and its
                // rotation is composed after the spawn rotation. For example, a spawn at (10,0,5)
                // with no rotation or scaling and a local offset of (0,2,0) gives a world position
                // of (10,2,5).
                xfm.SetPositionAndRotation(parentMatrix.MultiplyPoint3x4(tempRendererData[rendererDataIndex][i].matrix.GetColumn(3)), spawnData.rot * tempRendererData[rendererDataIndex][i].rot);
                xfm.localScale = spawnData.scale * tempRendererData[rendererDataIndex][i].scale;
                rendererPool[newID].mr.enabled = true;
            }
        }

        /// <summary>
        /// Takes one LOD group of this type from its own pool, places the type's meshes as in
        /// PlaceRenderer, and writes each renderer into its assigned LOD slot before applying the
        /// LODs to the group.
        /// </summary>
        void PlaceRendererWithLODGroup(in InstanceLookup lookup, in SpawnData spawnData, in int rendererDataIndex, in int lodDataIndex)
        {
            // The first placement of a type creates its stack through ExpandLODPool, and later
            // shortages add 30 groups at a time.
            if (!lodUnusedPoolInstances.ContainsKey(lodDataIndex) || lodUnusedPoolInstances[lodDataIndex].Count == 0)
                ExpandLODPool(30, lodDataIndex);
            int newID = lodUnusedPoolInstances[lodDataIndex].Pop();
            lodPoolChunkIndexLookup[VoxelManager.ConvertChunkIdToColumnArrayIndex(in lookup.chunkID)].Add(newID);
            if (!lodPoolInstanceLookup.ContainsKey(lookup))
                lodPoolInstanceLookup.Add(lookup, new List<int>());
            lodPoolInstanceLookup[lookup].Add(newID);
            lodPoolReverseInstanceLookup.Add(newID, lookup);
            // This is the pooled group's own array, so each slot is overwritten with this
            // placement's renderers.
            LOD[] lods = lodPool[newID].lods;
            int[] lodAssignment = tempLODData[lodDataIndex].lodAssignment;
            int[] lodAssignmentRendNum = tempLODData[lodDataIndex].lodAssignmentRendNum;
            //basically, for each mesh that comprises the instance, spawn a renderer with the attached data
            for (int i = 0; i < tempRendererData[rendererDataIndex].Length; i++)
            {
                if (rendererUnusedPoolInstances.Count == 0)
                    ExpandRendererPool(rendererPool.Count);
                int newRenderID = rendererUnusedPoolInstances.Pop();
                rendererPoolChunkIndexLookup[VoxelManager.ConvertChunkIdToColumnArrayIndex(in lookup.chunkID)].Add(newRenderID);
                if (!rendererPoolInstanceLookup.ContainsKey(lookup))
                    rendererPoolInstanceLookup.Add(lookup, new List<int>());
                rendererPoolInstanceLookup[lookup].Add(newRenderID);
                rendererPoolReverseInstanceLookup.Add(newRenderID, lookup);
                rendererPool[newRenderID].mr.sharedMaterials = (tempRendererData[rendererDataIndex][i].materials);
                rendererPool[newRenderID].mf.sharedMesh = (tempRendererData[rendererDataIndex][i].mesh);
                var xfm = rendererPool[newRenderID].transform;
                var parentMatrix = spawnData.matrix;
                xfm.SetPositionAndRotation(parentMatrix.MultiplyPoint3x4(tempRendererData[rendererDataIndex][i].matrix.GetColumn(3)), spawnData.rot * tempRendererData[rendererDataIndex][i].rot);
                xfm.localScale = spawnData.scale * tempRendererData[rendererDataIndex][i].scale;
                rendererPool[newRenderID].mr.enabled = true;
                // For example, lodAssignment[i] = 1 and lodAssignmentRendNum[i] = 0 put this
                // renderer in lods[1].renderers[0].
                lods[lodAssignment[i]].renderers[lodAssignmentRendNum[i]] = (rendererPool[newRenderID].mr);
            }

            LODGroup lodGroup = lodPool[newID].lodGroup;
            lodGroup.SetLODs(lods);
            // Sets the group's reference point from the translation column of the spawn matrix.
            lodGroup.localReferencePoint = spawnData.matrix.GetColumn(3);
            lodGroup.enabled = true;
        }

        //renderer part
        void ExpandRendererPool(int amountToAdd)
        {
            // New IDs run from lastCount upward and match the list positions, because each push is
            // paired with an Add.
            int lastCount = rendererPool.Count;
            for (int i = lastCount; i < lastCount + amountToAdd; i++)
            {
                TempRenderer newRenderer = GameObject.Instantiate(tempRendererPrefab, rendererPoolXfm);
                newRenderer.mr.enabled = false;
                rendererPool.Add(newRenderer);
                rendererUnusedPoolInstances.Push(i);
            }

            Debug.LogFormat("Expanded Temp Renderer Pool to {0}", rendererPool.Count);
        }

        //LOD part

        void ExpandLODPool(int amountToAdd, int lodDataIndex)
        {
            // Creates the type's free stack on first use so the Push below has somewhere to go.
            if (!lodUnusedPoolInstances.ContainsKey(lodDataIndex))
                lodUnusedPoolInstances.Add(lodDataIndex, new Stack<int>());
            int lastCount = lodPool.Count;
            for (int i = lastCount; i < lastCount + amountToAdd; i++)
            {
                TempLODGroup newLODPool = GameObject.Instantiate(tempLODPrefab, lodPoolXfm);
                newLODPool.lodGroup.enabled = false;
                // LOD count, renderer slots per level, size and transition values all come from
                // the type's registered LODData, which ties this group to lodDataIndex through
                // lodType.
                newLODPool.lods = new LOD[tempLODData[lodDataIndex].numLODs];
                newLODPool.lodGroup.size = (tempLODData[lodDataIndex].size);
                newLODPool.lodType = lodDataIndex;
                for (int j = 0; j < newLODPool.lods.Length; j++)
                {
                    newLODPool.lods[j].renderers = new Renderer[tempLODData[lodDataIndex].numRenderersPerLOD[j]];
                    newLODPool.lods[j].screenRelativeTransitionHeight = tempLODData[lodDataIndex].transitionRanges[j];
                    // The same transitionRanges value is used for both the screen height threshold
                    // and the fade width.
                    newLODPool.lods[j].fadeTransitionWidth = tempLODData[lodDataIndex].transitionRanges[j];
                }
                lodPool.Add(newLODPool);
                lodUnusedPoolInstances[lodDataIndex].Push(i);
            }

            Debug.LogFormat("Expanded Temp LOD Pool to {0}", lodPool.Count);
        }

        /// <summary>
        /// Draws the registered meshes of one prop with outlineMaterial for the current frame only,
        /// on layer 14, through the player's outline camera. It copies each source material's
        /// values into the property block.
        /// </summary>
        public void RenderOutline(in InstanceLookup lookup, in SpawnData spawnData)
        {
            if (tempRendererDataLookup.TryGetValue((int)lookup.typeID, out var rendererDataIndex))
            {
                int[] propertiesToFetch = 
                {
					ShaderIDManager.MotionMask,
					ShaderIDManager.VariationMask,
					ShaderIDManager.DetailMask,
					ShaderIDManager.BoundsHeight,
					ShaderIDManager.BoundsRadius,
					ShaderIDManager.WindSwayStrength,
					ShaderIDManager.MotionSpeed_10,
					ShaderIDManager.MotionScale_10,
					ShaderIDManager.MotionVariation_10,
					ShaderIDManager.MotionAmplitude_20,
					ShaderIDManager.MotionAmplitude_21,
					ShaderIDManager.MotionSpeed_21,
					ShaderIDManager.MotionScale_21,
					ShaderIDManager.MotionVariation_20,
					ShaderIDManager.MotionAmplitude_32,
					ShaderIDManager.MotionSpeed_32,
					ShaderIDManager.MotionScale_32,
					ShaderIDManager.MotionVariation_32,
					ShaderIDManager.LayerReactValue,
					ShaderIDManager.InteractionAmplitude,
					ShaderIDManager.UseRolling,
					ShaderIDManager.UseFlutter,
					ShaderIDManager.UseSwaying,
					ShaderIDManager.Cutoff,
					ShaderIDManager.CameraDitherFade
				};

				// One block is shared across all draws, and every property set below is written
				// for each material, so no value carries over from a previous material.
				if (outlinePropBlock == null)
                    outlinePropBlock = new MaterialPropertyBlock();
				for (int i = 0; i < tempRendererData[rendererDataIndex].Length; i++)
                {
                    // Only LOD 0 meshes and non-LOD meshes are outlined, so lower-detail LOD
                    // meshes do not draw duplicate shapes.
                    if (tempRendererData[rendererDataIndex][i].useLOD && tempRendererData[rendererDataIndex][i].lod > 0)
                        continue;
                    Mesh mesh = tempRendererData[rendererDataIndex][i].mesh;
                    for (int j = 0; j < tempRendererData[rendererDataIndex][i].materials.Length; j++)
                    {
                        Material mat = tempRendererData[rendererDataIndex][i].materials[j];
                        // Properties the material lacks are set to 0 rather than left unset.
                        for (int j2 = 0; j2 < propertiesToFetch.Length; j2++)
                        {
                            if (mat.HasProperty(propertiesToFetch[j2]))
                                outlinePropBlock.SetFloat(propertiesToFetch[j2], mat.GetFloat(propertiesToFetch[j2]));
                            else
                                outlinePropBlock.SetFloat(propertiesToFetch[j2], 0);
                        }
                        // A material without FaceCulling gets 2 instead.
                        if (mat.HasProperty(ShaderIDManager.FaceCulling))
                            outlinePropBlock.SetFloat(ShaderIDManager.FaceCulling, mat.GetFloat(ShaderIDManager.FaceCulling));
                        else
                            outlinePropBlock.SetFloat(ShaderIDManager.FaceCulling, 2);
                        // The Unity object's truth test treats a missing texture as false, and the
                        // default white texture is used in that case.
                        if (mat.GetTexture(ShaderIDManager.MainTex))
                            outlinePropBlock.SetTexture(ShaderIDManager.MainTex, mat.GetTexture(ShaderIDManager.MainTex));
                        else
                            outlinePropBlock.SetTexture(ShaderIDManager.MainTex, GameDefines.instance.defaultWhiteTexture);
                        var parentMatrix = spawnData.matrix;
                        var position = parentMatrix.MultiplyPoint3x4(tempRendererData[rendererDataIndex][i].matrix.GetColumn(3));
                        var rot = spawnData.rot * tempRendererData[rendererDataIndex][i].rot;
                        var scale = spawnData.scale * tempRendererData[rendererDataIndex][i].scale;
                        // Submesh j pairs each material with its submesh; the three false flags
                        // turn off shadow casting, shadow receiving and light probes for the
                        // outline.
                        Graphics.DrawMesh(mesh, WELVEREL_Utils.GetTRSMatrixOptimized(in position, in rot, in scale), outlineMaterial, 14, Player.instance.outlineCam, j, outlinePropBlock, false, false, false);
                    }
                }
            }
        }
    }

    
}
