using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MessagePack;
using UnityEngine;

namespace PropStreaming {
    /// <summary>
    /// MessagePack keys 0 to 2 define the serialized layout. Changing or reusing a key breaks
    /// previously saved data.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public struct InstanceLookup : IEquatable<InstanceLookup> {
        /// <summary>
        /// Index of the chunk which this instance belongs to inside the chunkIndexes array
        /// </summary>
        [Key(0)]
        public int chunkID;

        /// <summary>
        /// Prop index corresponding to the instance's type, with which it belongs inside the prefab data array
        /// </summary>
        [Key(1)]
        public ushort typeID;

        /// <summary>
        /// Index inside the Prop's PrefabData instance data array
        /// </summary>
        [Key(2)]
        public ushort instanceIndex;

        public override bool Equals(object obj) {
            if (obj is InstanceLookup other) {
                return Equals(other);
            }

            return false;
        }

        public bool Equals(InstanceLookup other) {
            return other.instanceIndex.Equals(instanceIndex) && other.typeID.Equals(typeID) && other.chunkID.Equals(chunkID);
        }

        public override int GetHashCode() {
            // Hash combine with a multiplier of 29. Example: chunk 5, type 2, index 3 gives 5 + (2
            // + 87) * 29 = 2586. Overflow wraps silently in an unchecked context.
            return chunkID + (typeID + instanceIndex * 29) * 29;
        }

        public override string ToString() {
            // The chunk array index is looked up through VoxelManager, so this call needs that
            // instance to exist.
            return String.Format("type: {0}, #{1} chunk:{2}@index{3}", typeID, instanceIndex, chunkID, VoxelManager.instance.compressedVoxData.GetChunkArrayIndexFromId(in chunkID));
        }
    }

    /// <summary>
    /// Holds spawn data for all props / buildings in this chunk
    /// </summary>
    public class ChunkData {
        /// <summary>
        /// Index of the chunk based on the grid. Only a runtime field meant for consistency
        /// </summary>
        public int chunkIndex;

        /// <summary>
        /// Contains the actual data about the instances to spawn
        /// </summary>
        public List<PrefabData> prefabData = new List<PrefabData>();

        /// <summary>
        /// Dictionary which maps the prefab ID to the index in prefabData array.
        /// </summary>
        [NonSerialized] public Dictionary<int, int> prefabLookup = new Dictionary<int, int>();

        /// <summary>
        /// These arrays start empty and are grown only by the Register overloads, which each copy
        /// the old and new data into a fresh array.
        /// </summary>
        public StreamableLight.LightData[] lightData = new StreamableLight.LightData[0];
        public StreamableData.ColliderData[] colliderData = new StreamableData.ColliderData[0];
        public StreamableAudio.AudioSourceData[] audioSourceData = new StreamableAudio.AudioSourceData[0];

        public ChunkData(int index) {
            this.chunkIndex = index;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Init() {
            for (int i = 0; i < prefabData.Count; i++) {
                prefabData[i].Init();
            }
        }


        /// <summary>
        /// Registers an instance
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int Register(ref SpawnData spawnData, in PropState propState, in bool useGPUI, in int hardnessLevel) {
            // The first instance of a type creates its PrefabData and maps typeID to its position
            // in prefabData.
            if (!prefabLookup.ContainsKey(spawnData.lookup.typeID)) {
                prefabLookup.Add(spawnData.lookup.typeID, prefabData.Count);
                // PrefabData stores the column array index converted from the chunk id, not the
                // raw id.
                int chunkIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(in spawnData.lookup.chunkID);
                prefabData.Add(new PrefabData(in chunkIndex, in spawnData.lookup.typeID, in useGPUI));
                return prefabData[prefabData.Count - 1].Register(ref spawnData, in propState, in hardnessLevel);
            }

            return prefabData[prefabLookup[spawnData.lookup.typeID]].Register(ref spawnData, in propState, in hardnessLevel);
        }

        /// <summary>
        /// Registers light data
        /// </summary>
        /// <param name="newLightData"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(in StreamableLight.LightData[] newLightData) {
            // The array is rebuilt on every call, so the cost grows with the existing length. A
            // null argument makes AddRange throw.
            List<StreamableLight.LightData> oldList = new List<StreamableLight.LightData>(lightData);
            oldList.AddRange(newLightData);
            lightData = oldList.ToArray();
        }

        /// <summary>
        /// Registers colliders
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(in StreamableData.ColliderData[] newColliderData) {
            List<StreamableData.ColliderData> oldList = new List<StreamableData.ColliderData>(colliderData);
            oldList.AddRange(newColliderData);
            colliderData = oldList.ToArray();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(in StreamableAudio.AudioSourceData[] newAudioSourceData) {
            List<StreamableAudio.AudioSourceData> oldList = new List<StreamableAudio.AudioSourceData>(audioSourceData);
            oldList.AddRange(newAudioSourceData);
            audioSourceData = oldList.ToArray();
        }

        /// <summary>
        /// Decreases the health of the instance
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool DamageProp(in InstanceLookup lookup, int hitStrength, float impactRadius, Vector3 impactPos, bool showImpactFX = false, bool forceDestroy = false) {
            if (!prefabLookup.TryGetValue(lookup.typeID, out int plutIdx)) {
                return false;
            }

            return prefabData[plutIdx].DamageProp(in lookup, hitStrength, impactRadius, impactPos, showImpactFX, forceDestroy);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool UpdatePropScanProgress(int typeID, int index, float scanProgress) {
            if (!prefabLookup.TryGetValue(typeID, out int plutIdx)) {
                return false;
            }

            return prefabData[plutIdx].UpdatePropScanProgress(index, scanProgress);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool MarkDetected(in ushort typeID, in ushort index) {
            if (!prefabLookup.TryGetValue(typeID, out int plutIdx)) {
                return false;
            }

            return prefabData[plutIdx].MarkDetected(in index);
        }

        /// <summary>
        /// Broken instances will have their matrices set as zero
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(in InstanceLookup lookup, in bool isLoading = false) {
            if (!prefabLookup.TryGetValue(lookup.typeID, out int idx)) {
                return;
            }

            prefabData[idx].Unregister(in lookup, in isLoading);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort GetTotalCountForPrefab(int id) {
            if (!prefabLookup.TryGetValue(id, out int idx)) {
                return 0;
            }

            return prefabData[idx].totalCount;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort GetAliveCountForPrefab(int id) {
            if (!prefabLookup.TryGetValue(id, out int idx)) {
                return 0;
            }

            return prefabData[idx].aliveCount;
        }

        /// <summary>
        /// Returns prefab data for requested prefab ID
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetPrefabData(int id, out Matrix4x4[] matrices, out bool shouldSkip) {
            if (prefabLookup.TryGetValue(id, out int idx)) {
                matrices = prefabData[idx].realtimeMatrices;
                shouldSkip = prefabData[idx].shouldSkip;
                return true;
            }

            matrices = null;
            shouldSkip = true;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetForceNoGPUI(in int id) {
            return prefabLookup.TryGetValue(id, out int idx) && prefabData[idx].forceNOGPUI;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ForceNoGPUI(int id, bool forceNoGPUI) {
            if (prefabLookup.TryGetValue(id, out int idx)) {
                bool changed = prefabData[idx].forceNOGPUI != forceNoGPUI;
                prefabData[idx].forceNOGPUI = forceNoGPUI;
                return changed;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetPrefabData(int id, int index, out SpawnData spawnData, out PropState propState) {
            // The index is checked only against totalCount. Negative indexes are not rejected.
            if (prefabLookup.TryGetValue(id, out int idx) && prefabData[idx].totalCount > index) {
                spawnData = prefabData[idx].spawnData[index];
                propState = prefabData[idx].propStates[index];
                return true;
            }

            spawnData = default;
            propState = default;
            return false;
        }
    }

    /// <summary>
    /// Holds instances for a specific Prop(defined by ID)
    /// </summary>
    public class PrefabData {
        /// <summary>
        /// Contains prefab which should be spawned. On spawn it will be set to their combined parent.
        /// </summary>
        public GameObject prefab;

        /// <summary>
        /// Index of the chunk to which this instance belongs to. Used for event calls
        /// </summary>
        public int chunkIndex;

        /// <summary>
        /// Provides a mapping to the item with the corresponding type in the StaticScatterer instance
        /// </summary>
        public ushort typeID;

        public bool useGPUI;

        public bool forceNOGPUI;

        /// <summary>
        /// Holds data about instances for this prefab
        /// </summary>
        public SpawnData[] spawnData;

        public PropState[] propStates;


        /// <summary>
        /// Lookup structures for instances. They make breaks and similar operations faster by using array accesss instead of scanning
        /// </summary>
        public InstanceLookup[] lookups;

        /// <summary>
        /// A matrix collection containing trs data about the instances which is used for rendering
        /// </summary>
        public Matrix4x4[] realtimeMatrices;

        /// <summary>
        /// The counts are ushort, so one prefab per chunk holds at most 65535 instances before the
        /// ids wrap.
        /// </summary>
        [NonSerialized] public ushort aliveCount;

        [NonSerialized] public ushort totalCount;

        /// <summary>
        /// Set to true if there are no instances to be spawned for this prefab (aliveCount <= 0)
        /// </summary>
        [NonSerialized] public bool shouldSkip;

        private List<SpawnData> tempSpawnData = new List<SpawnData>();
        private List<PropState> tempPropStates = new List<PropState>();
        private List<InstanceLookup> tempLookups = new List<InstanceLookup>();

        public PrefabData(in int chunkIndex, in ushort typeID, in bool useGPUI) {
            this.useGPUI = useGPUI;
            this.chunkIndex = chunkIndex;
            this.typeID = typeID;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Init() {
            spawnData = tempSpawnData.ToArray();
            propStates = tempPropStates.ToArray();
            lookups = tempLookups.ToArray();
            // Dead instances render with the zero matrix, which keeps the array index equal to the
            // instance index.
            realtimeMatrices = new Matrix4x4[spawnData.Length];

            for (int i = spawnData.Length - 1; i >= 0; i--) {
                realtimeMatrices[i] = propStates[i].isAlive ? spawnData[i].matrix : PropManager.zeroMatrix;
            }

            tempSpawnData = null;
            tempPropStates = null;
            tempLookups = null;
        }

        /// <summary>
        /// Registers an instance
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int Register(ref SpawnData spawnData, in PropState propState, in int hardnessLevel) {
            ushort newID = totalCount;
            // unstuck code which calls this method
            shouldSkip = false;
            aliveCount++;
            totalCount++;
            // The instance index is written back into the caller's spawnData through ref, and the
            // stored lookup carries it too.
            spawnData.lookup.instanceIndex = newID;
            tempSpawnData.Add(spawnData);
            tempPropStates.Add(propState);
            tempLookups.Add(spawnData.lookup);

            // When surfaceVoxels is non-null, buildVoxels is iterated as well and must also be
            // non-null.
            if (spawnData.voxelAssoc.surfaceVoxels != null) {
                RegisterVoxelAssociations(in spawnData.voxelAssoc, in spawnData.lookup, in hardnessLevel);
            }

            return newID;
        }

        /// <summary>
        /// Broken instances will have their matrices set as zero
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(in InstanceLookup lookup, in bool isLoading = false) {
            // Unregister is idempotent. An out-of-range or already dead instance is ignored.
            if (lookup.instanceIndex >= totalCount || !propStates[lookup.instanceIndex].isAlive) {
                return;
            }

            // The hardness comes from the destructible data's minBreakStrength, or 0 when there is
            // none. It has to be passed back to the obstruction voxel unregister.
            int hardnessLevel = PropManager.instance.GetDestructibleData(in lookup, out var breakData) ? breakData.minBreakStrength : 0;
            UnregisterVoxelAssociations(lookup.instanceIndex, hardnessLevel);

            // Load-time replays of destroyed props skip MarkPropDestroyed, so the save is not
            // written again.
            if (!isLoading) {
                SaveState.instance.MarkPropDestroyed(lookup);
            }

            PropManager.instance.RemovePropFromGroups(lookup);


            propStates[lookup.instanceIndex].isAlive = false;
            realtimeMatrices[lookup.instanceIndex] = PropManager.zeroMatrix;
            aliveCount--;
            if (aliveCount <= 0) {
                shouldSkip = true;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RegisterVoxelAssociations(in VoxelAssociations voxelAssoc, in InstanceLookup lookup, in int hardnessLevel) {
            for (int i = 0; i < voxelAssoc.surfaceVoxels.Length; i++) {
                VoxelManager.instance.RegisterAssociatedFrillSurfaceVoxel(in voxelAssoc.surfaceVoxels[i], in lookup, in hardnessLevel);
            }

            for (int i = 0; i < voxelAssoc.buildVoxels.Length; i++) {
                GridManager.instance.RegisterAssociatedFrillObstructionVoxel(in voxelAssoc.buildVoxels[i], in lookup, in hardnessLevel);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UnregisterVoxelAssociations(int index, int hardnessLevel) {
            if (spawnData[index].voxelAssoc.surfaceVoxels == null) {
                return;
            }

            for (int i = 0; i < spawnData[index].voxelAssoc.surfaceVoxels.Length; i++) {
                VoxelManager.instance.UnregisterAssociatedFrillSurfaceVoxel(
                    in spawnData[index].voxelAssoc.surfaceVoxels[i],
                    in spawnData[index].lookup);
            }

            for (int i = 0; i < spawnData[index].voxelAssoc.buildVoxels.Length; i++) {
                GridManager.instance.UnregisterAssociatedFrillObstructionVoxel(
                    in spawnData[index].voxelAssoc.buildVoxels[i],
                    in spawnData[index].lookup, hardnessLevel);
            }
        }

        /// <summary>
        /// Decreases the health of the instance. Returns true if the health crossed a certain threshold, leading the instance to break. 
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool DamageProp(in InstanceLookup lookup, int hitStrength, float impactRadius, Vector3 impactPos, bool showImpactFX = false, bool forceDestroy = false) {
            if (lookup.instanceIndex >= totalCount || !propStates[lookup.instanceIndex].isAlive || !PropManager.instance.GetDestructibleData(in lookup, out var dd)) {
                return false;
            }

            // Hits below minBreakStrength do no damage at all, unless the prop is force-destroyed.
            if (forceDestroy || hitStrength >= dd.minBreakStrength) {
                // Damage is clamped to the current health so the byte cannot wrap. Example: a hit
                // of 10 on 4 health takes off 4 and leaves 0.
                byte hpDec = (byte) Mathf.Min(hitStrength, propStates[lookup.instanceIndex].currentHealth);
                propStates[lookup.instanceIndex].currentHealth -= hpDec;
                if (forceDestroy || propStates[lookup.instanceIndex].currentHealth <= 0) {
                    // OnBreak runs before Unregister, while the instance is still alive and
                    // registered.
                    dd.OnBreak(in lookup, in impactRadius, hitStrength * 1000f, in impactPos, in showImpactFX);
                    Unregister(in lookup);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the scanning progress of an instance.
        /// Returns true if the instance has been scanned completely.
        /// </summary>
        public bool UpdatePropScanProgress(int index, float scanProgress) {
            if (index >= totalCount || !propStates[index].isAlive) {
                return false;
            }

            propStates[index].scanProgress = scanProgress;
            // The progress is stored as given. Only the return value reports completion at 1 or
            // more.
            return scanProgress >= 1f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool MarkDetected(in ushort index) {
            if (index >= totalCount || !propStates[index].isAlive) {
                return false;
            }

            propStates[index].isDetected = true;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetDamageState(int index, out PropState propState) {
            // Dead instances are returned too, so callers can read their final state. Negative
            // indexes are not rejected.
            if (index < totalCount) {
                propState = propStates[index];
                return true;
            }

            propState = default;
            return false;
        }
    }
}
