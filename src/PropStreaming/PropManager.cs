/*
 * Streams world props in and out by chunk around the player. Collections of spawn data are
 * registered up front and spread into one ChunkData per chunk. Each frame, the in-range and
 * visible chunk sets are recomputed, and these drive the renderer, GPU-instancing groups, collider
 * (frob), light and audio source managers. Init must run once, after all
 * RegisterStreamableCollection calls, before LateUpdate does any work. Removing a prop flags its
 * chunk and GPUI group, so the next LateUpdate reloads that chunk in every manager and only then
 * clears the flags. Most other public methods turn an InstanceLookup into a chunk index, check its
 * bounds and forward to the ChunkData or per-type data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static GridManager;

namespace PropStreaming
{
    /// <summary>
    /// Manages the streaming and culling of all props according to the player's position in the world
    /// </summary>
    public class PropManager : MonoBehaviour
    {
        /// <summary>
        /// Static access point, set in Awake and cleared by ResetForGameClose.
        /// </summary>
        public static PropManager instance;

        /// <summary>
        /// Holds one ChunkData per chunk column index, as returned by
        /// VoxelManager.ConvertChunkIdToColumnArrayIndex. Init resizes it to
        /// VoxelManager.GetNumChunks() and fills every slot before any registration.
        /// </summary>
        [NonSerialized]
        public ChunkData[] chunkDataArray = new ChunkData[841];
        /// <summary>
        /// Per-chunk flag set by RemovePropFromGroups. Each update method reloads flagged chunks
        /// that are in its range, and LateUpdate clears the array only after all of them have run.
        /// </summary>
        private bool[] chunksToUpdate = new bool[841];

        /// <summary>
        /// Maps a prop type ID to its index in gpuiGroups. The index is the group's position when
        /// it was added during registration, so the map and the array must be rebuilt together.
        /// </summary>
        private Dictionary<int, int> gpuiGroupLookup = new Dictionary<int, int>();
        private GPUIGroup[] gpuiGroups = new GPUIGroup[0];
        /// <summary>
        /// True when any chunksToUpdate entry is set, so the update methods walk their chunks even
        /// in frames where the in-range set did not change.
        /// </summary>
        private bool hasChunkToUpdate;

        public RendererManager rendererManager;
        public FrobManager frobManager;
        public LightManager lightManager;
        public AudioSourceManager audioSourceManager;

        public static Matrix4x4 zeroMatrix =
            new Matrix4x4(Vector4.zero, Vector4.zero, Vector4.zero, Vector4.zero);

        public static Vector3 vector3one = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Distance for GPUI props and renderers, measured from the camera like the light and frob
        /// ranges; audioRange is measured from the player's transform instead.
        /// </summary>
        public float rendererRange = 150f;
        public float lightRange = 100f;
        public float frobRange = 10f;
        public float audioRange = 50f;
        [Space(10f)]
        public int forceNoGPUIThreshold = 50;
        [Space(10f)]
        public int startBoxPoolCount = 6400;
        public int startCapsulePoolCount = 6400;
        public int startSpherePoolCount = 200;
        public int startLightPoolCount = 200;
        public int startFastGIPoolCount = 16000;
        public int startRendererPoolCount = 5000;
        public int startAudioSourcePoolCount = 200;

        [NonSerialized]
        public Dictionary<int, int> maxCountInGivenChunk = new Dictionary<int, int>();

        /// <summary>
        /// Shared StreamableData per prop type ID. When several collections carry the same type ID,
        /// the first one registered in sorted-ID order is kept.
        /// </summary>
        [NonSerialized]
        public Dictionary<int, StreamableData> propDataLookup = new Dictionary<int, StreamableData>();


        /// <summary>
        /// Collections added by RegisterStreamableCollection and not yet consumed by Init.
        /// </summary>
        [NonSerialized]
        private List<SpawnDataCollection> tempRegisteredSpawnDataCollections = new List<SpawnDataCollection>();

        /// <summary>
        /// Array form of the pending list, alive only during InitAllFrillboxes and set to null
        /// afterwards.
        /// </summary>
        private SpawnDataCollection[] registeredSpawnDataCollections = new SpawnDataCollection[0];

        /// <summary>
        /// Pairs each pending collection with its registration ID. collectionIndex equals the
        /// collection's position in tempRegisteredSpawnDataCollections, because both lists grow by
        /// one entry per collection and are reset together in InitAllFrillboxes.
        /// </summary>
        private List<(string id, int collectionIndex)> registeredSpawnDataCollectionIDs =
            new List<(string id, int collectionIndex)>();

        /// <summary>
        /// GPUI groups collected while registering; they are copied into gpuiGroups at the end of
        /// InitAllFrillboxes.
        /// </summary>
        private List<GPUIGroup> tempGpuiGroups = new List<GPUIGroup>();
        [NonSerialized]
        private bool hasInit;

        /// <summary>
        /// Light flag sets written each frame by VoxelChunkOcclusionManager: chunks in range now,
        /// chunks entering or leaving range, and chunks that are visible, newly shown or newly
        /// hidden. The frob, audio and GPUI sets below follow the same pattern, but frob and audio
        /// track range only.
        /// </summary>
        private bool[] currentLightChunksInRange = new bool[841];
        private bool[] lightChunksToLoad = new bool[841];
        private bool[] lightChunksToUnload = new bool[841];
        private bool[] lightVisibleChunks = new bool[841];
        private bool[] lightChunksToShow = new bool[841];
        private bool[] lightChunksToHide = new bool[841];

        private bool[] currentFrobChunksInRange = new bool[841];
        private bool[] frobChunksToLoad = new bool[841];
        private bool[] frobChunksToUnload = new bool[841];

        private bool[] currentAudioSourceChunksInRange = new bool[841];
        private bool[] audioSourceChunksToLoad = new bool[841];
        private bool[] audioSourceChunksToUnload = new bool[841];

        private bool[] currentGpuiChunksInRange = new bool[841];
        private bool[] gpuiChunksToLoad = new bool[841];
        private bool[] gpuiChunksToUnload = new bool[841];
        private bool[] gpuiVisibleChunks = new bool[841];
        private bool[] gpuiChunksToShow = new bool[841];
        private bool[] gpuiChunksToHide = new bool[841];
        /// <summary>
        /// Chunks whose renderers must be reloaded because a GPUI group switched them into or out
        /// of force-no-GPUI mode. Each flag is cleared only when the renderer manager loads that
        /// chunk.
        /// </summary>
        private bool[] rendererChunksToForceReload = new bool[841];
        /// <summary>
        /// Set alongside those flags so UpdateRendererManager runs its reload pass even without a
        /// range change or a removed prop.
        /// </summary>
        private bool shouldRecomputeRenderers;

        private void Awake()
        {
            instance = this;
        }

        private void LateUpdate()
        {
            // Nothing streams until Init finishes, because the chunk data, groups and managers are
            // not set up before then.
            if (!this.hasInit)
            {
                return;
            }

            // Keeps the flag array as long as the chunk count reported by VoxelManager;
            // Array.Resize keeps existing entries and pads new ones with false.
            if (chunksToUpdate.Length != VoxelManager.GetNumChunks())
            {
                Array.Resize(ref chunksToUpdate, VoxelManager.GetNumChunks());
            }

            // GPUI runs first and also drives the renderer manager. All four updates read
            // chunksToUpdate and hasChunkToUpdate, so both are cleared only after the last one;
            // clearing earlier would let some managers miss a removed prop's chunk reload.
            UpdateGPUIArrays();
            UpdateFrobManager();
            UpdateLightManager();
            UpdateAudioSourceManager();

            Array.Fill(chunksToUpdate, false);
            hasChunkToUpdate = false;
        }

        /// <summary>
        ///     Uses the list of SpawnDataCollection to pass prop data to individual chunks
        /// </summary>
        public void Init()
        {
            // A second call returns without registering again. After ResetForGameClose clears
            // hasInit, a new call rebuilds all chunk data.
            if (hasInit)
            {
                return;
            }

            // Create all the chunk data storages
            if (chunkDataArray.Length != VoxelManager.GetNumChunks())
            {
                Array.Resize(ref chunkDataArray, VoxelManager.GetNumChunks());
            }

            if (chunksToUpdate.Length != VoxelManager.GetNumChunks())
            {
                Array.Resize(ref chunksToUpdate, VoxelManager.GetNumChunks());
            }

            // Creates a fresh ChunkData for every index, so data from an earlier session is
            // dropped before the pending collections are registered into it.
            for (int i = 0; i < chunkDataArray.Length; i++)
            {
                chunkDataArray[i] = new ChunkData(i);
            }

            // The grid and the prop/voxel association are set up before registration, which
            // converts chunk IDs to array indices through VoxelManager.
            GridManager.instance.Init();
            VoxelManager.instance.InitPropVoxAssoc();

            // Order matters here. Collections are registered into chunks first, then each chunk
            // finishes its own setup, and only then can the GPUI groups count instances per chunk.
            InitAllFrillboxes();
            InitChunkData();
            InitGPUIGroups();

            InitRendererManager();
            InitFrobManager();
            InitLightManager();
            InitAudioSourceManager();

            // One update pass runs before hasInit is set, so whatever is already in range loads;
            // LateUpdate skips every frame until then.
            UpdateGPUIArrays();
            UpdateFrobManager();
            UpdateLightManager();
            UpdateAudioSourceManager();

            hasInit = true;
        }

        public void ResetForGameClose()
        {
            // The static instance stays null until Awake runs again. Chunk data is kept until a
            // later Init replaces it.
            hasInit = false;
            instance = null;
        }

        public int GetNumTypes()
        {
            // Counts only types with a GPU-instanced renderable, since only those get a GPUIGroup
            // during registration.
            return gpuiGroups.Length;
        }

        private void InitChunkData()
        {
            for (int c = 0; c < chunkDataArray.Length; c++)
            {
                // Called after registration, so each chunk sees every prop registered into it.
                chunkDataArray[c].Init();
            }
        }

        private void InitRendererManager()
        {
            rendererManager.Init(startRendererPoolCount);
        }

        private void InitGPUIGroups()
        {
            // Seeds each group's per-chunk alive and total counts from the chunks' total counts,
            // so at start every registered instance counts as alive. The group is initialised with
            // five times its largest single-chunk count: counts of 3, 12 and 0 give Init(60).
            for (int n = 0; n < gpuiGroups.Length; n++)
            {
                int maxCount = 0;
                ref var group = ref gpuiGroups[n];
                int typeID = group.typeID;

                long totalCountForPrefab = 0;
                // Sizes the group's per-chunk arrays before the loop below indexes them by chunk.
                group.EnsureSupplementalChunkArraySize();
                for (int i = 0; i < chunkDataArray.Length; i++)
                {
                    group.aliveCounts[i] = chunkDataArray[i].GetTotalCountForPrefab(typeID);
                    group.totalCounts[i] = group.aliveCounts[i];

                    totalCountForPrefab += group.aliveCounts[i];

                    maxCount = Mathf.Max(maxCount, group.aliveCounts[i]);
                }

                group.Init(maxCount * 5);
            }

            // Every chunk starts marked visible in the GPUI culling state that
            // CheckForChunkChanges compares against.
            for (int i = 0; i < gpuiVisibleChunks.Length; i++)
            {
                gpuiVisibleChunks[i] = true;
            }
        }

        private void InitFrobManager()
        {
            frobManager.Init(startBoxPoolCount, startSpherePoolCount, startCapsulePoolCount);
        }

        private void InitLightManager()
        {
            lightManager.Init(startLightPoolCount, startFastGIPoolCount);

            // Light culling starts from the same all-visible state.
            for (int i = 0; i < lightVisibleChunks.Length; i++)
            {
                lightVisibleChunks[i] = true;
            }
        }

        private void InitAudioSourceManager()
        {
            audioSourceManager.Init(startAudioSourcePoolCount);
        }

        /// <summary>
        /// Must be called before Init. InitAllFrillboxes turns the pending list into an array and
        /// then starts a new empty list, so a later call is used by the next Init.
        /// </summary>
        public void RegisterStreamableCollection(in SpawnDataCollection[] spawnDataCollections, in string registeredID)
        {
            // Each collection is appended with an ID entry whose collectionIndex is the list count
            // before the add; this matches the collection's own index in the pending list.
            for (int i = 0; i < spawnDataCollections.Length; i++)
            {
                tempRegisteredSpawnDataCollections.Add(spawnDataCollections[i]);
                registeredSpawnDataCollectionIDs.Add((registeredID, registeredSpawnDataCollectionIDs.Count));
            }
        }

        public static bool ValidateCollider(in StreamableData.ColliderData data)
        {
            // Returns true when a collider is faulty, not when it passes. Only collider type 0 is
            // checked, and any negative scale axis flags it. A type 0 collider with scale (1, -1,
            // 1) returns true; any other type returns false whatever its scale.
            if (data.colliderType == 0)
            {
                if (data.scale.x < 0 || data.scale.y < 0 || data.scale.z < 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static void TestAllSpawnData(in SpawnDataCollection[] spawnDataCollections, in string registeredID, UnityEngine.Object context=null)
        {
            // Development-only check: production builds skip it entirely.
            if (FlowManager.instance.versionSetting.buildType == BuildVersionSetting.BuildType.Production)
            {
                return;
            }

            int issues = 0;
            for (int i = 0; i < spawnDataCollections.Length; i++)
            {
                ref var spawnDataCollection = ref spawnDataCollections[i];

                // A null collisionData array starts the loop at -1, so it runs no iterations.
                // Flagged colliders across every collection add to one count, logged once.
                for (int c = (spawnDataCollection.collisionData == null ? 0 : spawnDataCollection.collisionData.Length) - 1; c >= 0; c--)
                {
                    if (ValidateCollider(spawnDataCollection.collisionData[c]))
                    {
                        issues++;
                    }
                }
            }

            if (issues > 0)
            {
                Debug.LogError($"{issues} negative scale found for {registeredID}", context);
            }
        }
        private void InitAllFrillboxes()
        {
            // Consumes the pending list. The fresh list lets later RegisterStreamableCollection
            // calls queue up for the next Init.
            registeredSpawnDataCollections = tempRegisteredSpawnDataCollections.ToArray();
            tempRegisteredSpawnDataCollections = new List<SpawnDataCollection>();

            // Registration runs in ID order, not call order, which fixes each type's GPUI group
            // index and which StreamableData propDataLookup keeps. List.Sort is not stable, so
            // collections sharing an ID have no guaranteed order among themselves; string
            // CompareTo uses the current culture.
            registeredSpawnDataCollectionIDs.Sort((a, b) => a.id.CompareTo(b.id));

            gpuiGroupLookup.Clear();
            propDataLookup.Clear();

            tempGpuiGroups.Clear();
            for (int i = 0; i < registeredSpawnDataCollectionIDs.Count; i++)
            {
                // collectionIndex maps each sorted entry back to its collection in the array.
                Register(registeredSpawnDataCollections[registeredSpawnDataCollectionIDs[i].collectionIndex]);
            }
            registeredSpawnDataCollectionIDs.Clear();

            // Groups exist only for types with GPU-instanced renderables, in the order they were
            // first met; gpuiGroupLookup holds the same indices.
            gpuiGroups = tempGpuiGroups.ToArray();
            registeredSpawnDataCollections = null;
        }


        /// <summary>
        /// Spreads one collection across chunks in two ways. Light, collider and audio data go to
        /// every chunk in chunkIDs, while each spawn entry goes to the chunk named by its own
        /// lookup. The type ID comes from the first spawn entry, or is 0 when there is none, and
        /// keys the renderer type, GPUI group and propDataLookup entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(in SpawnDataCollection spawnDataCollection)
        {
            int typeId = 0;

            int spawnDataCount = spawnDataCollection.spawnData.Length;
            if (spawnDataCount > 0)
            {
                typeId = spawnDataCollection.spawnData[0].lookup.typeID;
            }

            if (spawnDataCollection.chunkIDs.Length > 0)
            {
                int chunkArrayIndex;
                for (int i = 0; i < spawnDataCollection.chunkIDs.Length; i++)
                {
                    // The same converted index serves all three data kinds below.
                    chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(spawnDataCollection.chunkIDs[i]);

                    if (spawnDataCollection.lightData != null && spawnDataCollection.lightData.Length > 0)
                    {
                        // These chunk index guards check both bounds. On an out-of-range
                        // index, `continue` also skips the collider and audio data for that chunk
                        // ID.
                        if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
                        {
                            Debug.LogWarning($"Trying To Register {spawnDataCollection.lightData.Length} Lights at Chunk Index {chunkArrayIndex}/{VoxelManager.GetNumChunks()}");
                            continue;
                        }

                        chunkDataArray[chunkArrayIndex].Register(spawnDataCollection.lightData);
                    }

                    if (spawnDataCollection.collisionData != null && spawnDataCollection.collisionData.Length > 0)
                    {
                        if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
                        {
                            Debug.LogWarning($"Trying To Register {spawnDataCollection.collisionData.Length} Colliders at Chunk Index {chunkArrayIndex}/{VoxelManager.GetNumChunks()}");
                            continue;
                        }
                        chunkDataArray[chunkArrayIndex].Register(spawnDataCollection.collisionData);
                    }

                    if (spawnDataCollection.audioSourceData != null && spawnDataCollection.audioSourceData.Length > 0)
                    {
                        if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
                        {
                            Debug.LogWarning($"Trying To Register {spawnDataCollection.audioSourceData.Length} Audio Sources at Chunk Index {chunkArrayIndex}/{VoxelManager.GetNumChunks()}");
                            continue;
                        }

                        chunkDataArray[chunkArrayIndex].Register(spawnDataCollection.audioSourceData);
                    }
                }
            }

            // Collections without StreamableData register only their per-chunk light, collider and
            // audio data.
            if (spawnDataCollection.streamableData != null)
            {
                // Props with no destructible data get a break strength of 0.
                int totalStrengthNeededToBreak = spawnDataCollection.streamableData.destructibleData != null
                    ? spawnDataCollection.streamableData.destructibleData.minBreakStrength : 0;

                // Only props flagged as GPU-instanced renderables can join a GPUI group. The flag
                // is handed to each chunk along with the spawn entry.
                bool allowGPUI = spawnDataCollection.streamableData.hasRenderable &&
                                 spawnDataCollection.streamableData.renderable != null &&
                                 spawnDataCollection.streamableData.renderable.isGPUInstanced;

                int i = 0;
                try
                {
                    // propStates is read at the same index as spawnData, so the two arrays are
                    // parallel.
                    for (i = 0; i < spawnDataCount; i++)
                    {
                        chunkDataArray[VoxelManager.ConvertChunkIdToColumnArrayIndex(spawnDataCollection.spawnData[i].lookup.chunkID)]
                            .Register(ref spawnDataCollection.spawnData[i], spawnDataCollection.propStates[i],
                                allowGPUI, totalStrengthNeededToBreak);
                    }
                }
                catch (Exception e)
                {
                    // An exception stops registration of this collection's remaining spawn
                    // entries, but the type-level registration below still runs. The log reports
                    // the failing index i and its converted chunk index.
                    UnityEngine.Debug.LogException(e);

                    var chunkId = spawnDataCollection.spawnData[i].lookup.chunkID;
                    var columnIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(chunkId);
                    ref var spawnData = ref spawnDataCollection.spawnData[i];
                    UnityEngine.Debug.LogError($"Error Processing for {spawnDataCollection.streamableData} at chunk {chunkId}, array{columnIndex}/{chunkDataArray.Length} at index {i}, pos: {spawnData.matrix.GetPosition()}");
                }



                if (spawnDataCollection.streamableData.hasRenderable &&
                    spawnDataCollection.streamableData.renderable != null)
                {
                    // The renderer manager receives the type ID once for each collection carrying
                    // a renderable of that type.
                    rendererManager.RegisterRendererType(spawnDataCollection.streamableData.renderable, typeId);
                }

                if (spawnDataCollection.streamableData.hasFrobbable && spawnDataCollection.streamableData.isScannable &&
                    spawnDataCollection.streamableData.scannableData != null && spawnDataCollection.streamableData.scannableData.isRecipeFragment)
                {
                    // Each spawned instance of a scannable recipe-fragment prop registers its
                    // lookup with the shared scannable data.
                    for (int k = 0; k < spawnDataCount; k++)
                    {
                        spawnDataCollection.streamableData.scannableData.Register(spawnDataCollection.spawnData[k].lookup);
                    }
                }

                if (allowGPUI)
                {
                    // Creates one GPUI group per type ID, indexed by its position in
                    // tempGpuiGroups at creation; later collections of the same type reuse it.
                    if (!gpuiGroupLookup.ContainsKey(typeId))
                    {
                        gpuiGroupLookup.Add(typeId, tempGpuiGroups.Count);
                        tempGpuiGroups.Add(new GPUIGroup(
                            spawnDataCollection.streamableData.renderable.prototype, typeId));
                    }
                }

                // The first StreamableData registered for a type ID wins; later ones are ignored.
                if (!propDataLookup.ContainsKey(typeId))
                {
                    propDataLookup.Add(typeId, spawnDataCollection.streamableData);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemovePropFromGroups(InstanceLookup lookup)
        {
            // Marks the type's GPUI group so the next UpdateGPUIArrays re-reads its per-chunk
            // alive counts.
            if (gpuiGroupLookup.TryGetValue(lookup.typeID, out int groupIndex))
            {
                gpuiGroups[groupIndex].needToUpdate = true;
            }

            // Flagging the chunk makes each manager unload and reload it in LateUpdate if the
            // chunk is in that manager's range. An out-of-range index flags nothing.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex >= 0 && chunkArrayIndex < VoxelManager.GetNumChunks())
            {
                chunksToUpdate[chunkArrayIndex] = true;
                hasChunkToUpdate = true;
            }

            // The prop is also removed from the four managers straight away, before the next chunk
            // reload.
            rendererManager.RemoveProp(lookup);
            frobManager.RemoveProp(lookup);
            lightManager.RemoveLight(lookup);
            audioSourceManager.RemoveAudioSource(lookup);
        }

        private void UpdateLightManager()
        {
            bool hasChange = false;
            bool cullingChange = false;

            Vector3 cameraPosition = Player.instance.cam.transform.position;

            if (!Player.instance.cheats.disableStreamedLights)
            {
                // Uses the camera position and lightRange to work out which chunks are in range,
                // and which changed range or visibility since the last call. The results go into
                // the light flag arrays.
                hasChange = VoxelChunkOcclusionManager.instance.CheckForChunkChanges(ref currentLightChunksInRange,
                    ref lightChunksToUnload, ref lightChunksToLoad, ref lightVisibleChunks, ref lightChunksToShow,
                    ref lightChunksToHide, out cullingChange, cameraPosition, lightRange);
            }
            else
            {
                // With the cheat on, MarkAllChunksAsHidden fills the same arrays instead, and the
                // loop below acts on whatever it reports.
                hasChange = VoxelChunkOcclusionManager.instance.MarkAllChunksAsHidden(
                    ref currentLightChunksInRange, ref lightChunksToUnload, ref lightChunksToLoad,
                    ref lightVisibleChunks, ref lightChunksToShow,
                    ref lightChunksToHide, cameraPosition, lightRange);
            }

            // The loop also runs when only a prop was removed, so flagged chunks reload even
            // without a range change.
            if (hasChange || hasChunkToUpdate)
            {
                for (int n = 0; n < chunkDataArray.Length; n++)
                {
                    // A flagged chunk still in range is both unloaded and loaded. Within each
                    // iteration the unload always comes before the load.
                    bool shouldUnloadAndReload = currentLightChunksInRange[n] && chunksToUpdate[n];
                    if (shouldUnloadAndReload || lightChunksToUnload[n])
                    {
                        lightManager.UnloadChunk(n);
                    }
                    if (shouldUnloadAndReload || lightChunksToLoad[n])
                    {
                        ref ChunkData chunk = ref chunkDataArray[n];
                        lightManager.LoadChunk(chunk);
                    }
                }
            }
        }

        private void UpdateFrobManager()
        {
            bool hasChange = false;

            Vector3 cameraPosition = Player.instance.cam.transform.position;

            if (!Player.instance.cheats.disableStreamedColliders)
            {
                // Frob (collider) streaming uses the camera position and frobRange, and tracks
                // range only, without visibility culling.
                hasChange = VoxelChunkOcclusionManager.instance.CheckForChunkChanges(ref currentFrobChunksInRange,
                    ref frobChunksToUnload, ref frobChunksToLoad, cameraPosition, frobRange);
            }
            else
            {
                hasChange = VoxelChunkOcclusionManager.instance.MarkAllChunksAsHidden(ref currentFrobChunksInRange,
                    ref frobChunksToUnload, ref frobChunksToLoad, cameraPosition, frobRange);
            }

            if (hasChange || hasChunkToUpdate)
            {
                for (int n = 0; n < chunkDataArray.Length; n++)
                {
                    // Uses the same unload-then-load rule as lights.
                    bool shouldUnloadAndReload = currentFrobChunksInRange[n] && chunksToUpdate[n];
                    if (shouldUnloadAndReload || frobChunksToUnload[n])
                    {
                        frobManager.UnloadChunk(n);
                    }
                    if (shouldUnloadAndReload || frobChunksToLoad[n])
                    {
                        ref ChunkData chunk = ref chunkDataArray[n];
                        frobManager.LoadChunk(chunk);
                    }
                }
            }
        }

        private void UpdateAudioSourceManager()
        {
            bool hasChange = false;

            if (!Player.instance.cheats.disableStreamedColliders)
            {
                // Audio range is measured from the player's transform rather than the camera.
                // Whether it checks chunks or marks them all hidden follows the
                // disableStreamedColliders cheat flag.
                hasChange = VoxelChunkOcclusionManager.instance.CheckForChunkChanges(
                    ref currentAudioSourceChunksInRange,
                    ref audioSourceChunksToUnload, ref audioSourceChunksToLoad, Player.instance.transform.position,
                    audioRange);
            }
            else
            {
                hasChange = VoxelChunkOcclusionManager.instance.MarkAllChunksAsHidden(
                    ref currentAudioSourceChunksInRange,
                    ref audioSourceChunksToUnload, ref audioSourceChunksToLoad, Player.instance.transform.position,
                    audioRange);
            }

            if (hasChange || hasChunkToUpdate)
            {
                for (int n = 0; n < chunkDataArray.Length; n++)
                {
                    bool shouldUnloadAndReload = currentAudioSourceChunksInRange[n] && chunksToUpdate[n];
                    if (shouldUnloadAndReload || audioSourceChunksToUnload[n])
                    {
                        audioSourceManager.UnloadChunk(n);
                    }
                    if (shouldUnloadAndReload || audioSourceChunksToLoad[n])
                    {
                        ref ChunkData chunk = ref chunkDataArray[n];
                        audioSourceManager.LoadChunk(chunk);
                    }
                }
            }
        }

        private void UpdateGPUIArrays()
        {
            // Handles each GPUI group that needs work this frame. It recounts alive instances in
            // range, chooses between GPU instancing and regular renderers, rebuilds the matrix
            // buffer on load changes and applies show/hide on culling changes. It then passes the
            // same change flags to UpdateRendererManager.
            bool hasChange = false;
            bool cullingChange = false;

            Vector3 cameraPosition = Player.instance.cam.transform.position;
            
            if (!Player.instance.cheats.disableStreamedGpuiProps)
            {
                hasChange = VoxelChunkOcclusionManager.instance.CheckForChunkChanges(ref currentGpuiChunksInRange,
                    ref gpuiChunksToUnload, ref gpuiChunksToLoad, ref gpuiVisibleChunks, ref gpuiChunksToShow,
                    ref gpuiChunksToHide, out cullingChange, cameraPosition, rendererRange);
            }
            else
            {
                hasChange = VoxelChunkOcclusionManager.instance.MarkAllChunksAsHidden(ref currentGpuiChunksInRange,
                    ref gpuiChunksToUnload, ref gpuiChunksToLoad, ref gpuiVisibleChunks, ref gpuiChunksToShow,
                    ref gpuiChunksToHide, cameraPosition, rendererRange);
            }

            Matrix4x4[] matrices;
            bool foundAny;

            int typeID;
            int totalAliveCount;
            int totalCount;
            // Check Chunk
            bool loadOrUnloadChange = false;
            bool visibilityChange = false;
            // Keeps the force-reload flags the same length as the in-range array, since both are
            // indexed by chunk together.
            if (rendererChunksToForceReload.Length != currentGpuiChunksInRange.Length)
            {
                Array.Resize(ref rendererChunksToForceReload, currentGpuiChunksInRange.Length);
            }
            for (int t = gpuiGroups.Length - 1; t >= 0; t--)
            {
                // Groups with no range change, no culling change and no pending removal are
                // skipped entirely.
                if (hasChange || cullingChange || gpuiGroups[t].needToUpdate)
                {
                    loadOrUnloadChange = false;
                    visibilityChange = false;

                    ref var group = ref gpuiGroups[t];
                    typeID = group.typeID;
                    if (hasChange || group.needToUpdate)
                    {
                        totalAliveCount = 0;
                        totalCount = 0;

                        // Check for no GPUI change
                        for (int i = chunkDataArray.Length - 1; i >= 0; i--)
                        {
                            // Marks a load change only when this group has alive instances in a
                            // chunk that loaded, unloaded or is being recounted. The check reads
                            // the count from before this frame's recount.
                            if (!loadOrUnloadChange && group.aliveCounts[i] > 0)
                            {
                                if (group.needToUpdate || gpuiChunksToLoad[i] || gpuiChunksToUnload[i])
                                {
                                    loadOrUnloadChange = true;
                                }
                            }

                            if (group.needToUpdate)
                            {
                                // A pending removal refreshes this chunk's alive count from the
                                // chunk data; otherwise the stored count is kept.
                                group.aliveCounts[i] = this.chunkDataArray[i].GetAliveCountForPrefab(typeID);
                            }

                            // Sums only in-range chunks. The alive sum drives the mode choice, and
                            // the total sum sizes the matrix buffer.
                            if (currentGpuiChunksInRange[i])
                            {
                                totalAliveCount += group.aliveCounts[i];
                                totalCount += group.totalCounts[i];
                            }
                        }
                        group.totalAliveCount = totalAliveCount;

                        if (loadOrUnloadChange)
                        {
                            // With a threshold of 50, 50 alive in range selects GPU instancing and
                            // 49 selects regular renderers, unless forceGPUIAlways is set.
                            if (totalAliveCount >= forceNoGPUIThreshold || propDataLookup[typeID].forceGPUIAlways)
                            {
                                group.SetTargetArraySize(totalCount);
                                group.usingForceNoGPUI = false;
                                for (int i = 0; i < chunkDataArray.Length; i++)
                                {
                                    // Each chunk records the group's lastIndex before its own
                                    // matrices are appended. A chunk that appends nothing shares
                                    // its start with the next chunk.
                                    group.chunkLookups[i] = group.lastIndex;
                                    if (currentGpuiChunksInRange[i] && this.chunkDataArray[i]
                                        .GetPrefabData(typeID, out matrices, out foundAny))
                                    {
                                        // ForceNoGPUI returning true means the chunk changed mode,
                                        // so that chunk's renderers are queued for reload this
                                        // frame.
                                        if (this.chunkDataArray[i].ForceNoGPUI(typeID, false))
                                        {
                                            shouldRecomputeRenderers = true;
                                            rendererChunksToForceReload[i] = true;
                                        }
                                        group.AppendPrefabData(matrices);
                                    }
                                }

                                group.CacheMatrixData();
                            }
                            else
                            {
                                // Below the threshold, the buffer target is set to zero and every
                                // chunk, in range or not, is switched to regular renderers. Chunks
                                // that changed are queued for renderer reload.
                                group.SetTargetArraySize(0);
                                group.usingForceNoGPUI = true;

                                for (int i = 0; i < chunkDataArray.Length; i++)
                                {
                                    if (this.chunkDataArray[i].ForceNoGPUI(typeID, true))
                                    {
                                        shouldRecomputeRenderers = true;
                                        rendererChunksToForceReload[i] = true;
                                    }
                                }
                            }
                        }
                    }

                    // Show/hide is applied only in GPUI mode with alive instances, and only to
                    // chunks holding this type.
                    if ((loadOrUnloadChange || cullingChange) && !group.usingForceNoGPUI && group.totalAliveCount > 0)
                    {
                        // Check for any visibility change
                        for (int i = 0; i < chunkDataArray.Length; i++)
                        {
                            if (group.aliveCounts[i] > 0)
                            {
                                if (gpuiChunksToShow[i])
                                {
                                    group.ShowChunk(i);
                                    visibilityChange = true;
                                }
                                else if (gpuiChunksToHide[i])
                                {
                                    group.HideChunk(i);
                                    visibilityChange = true;
                                }
                            }
                        }
                    }

                    // Rebuild runs after a load change or any show/hide, with the load flag passed
                    // through.
                    if (loadOrUnloadChange || visibilityChange)
                    {
                        group.Rebuild(loadOrUnloadChange);
                    }
                }
            }

            // Renderer updates reuse the GPUI range and culling results. They run after the groups
            // have queued any forced reloads.
            UpdateRendererManager(hasChange, cullingChange);
        }

        private void UpdateRendererManager(bool changeInLoadRange, bool changeInVisibility)
        {
            // The reload pass runs on a range change, a GPUI mode switch or a removed prop.
            if ((changeInLoadRange || shouldRecomputeRenderers || hasChunkToUpdate))
            {
                for (int n = 0; n < chunkDataArray.Length; n++)
                {
                    // In-range chunks reload when flagged by a removal or a mode switch. A
                    // mode-switch flag on an out-of-range chunk stays set until that chunk next
                    // loads.
                    bool shouldUnloadAndReload = currentGpuiChunksInRange[n] && (chunksToUpdate[n] || rendererChunksToForceReload[n]);
                    if (shouldUnloadAndReload || gpuiChunksToUnload[n])
                    {
                        rendererManager.UnloadChunk(n);
                    }
                    if (shouldUnloadAndReload || gpuiChunksToLoad[n])
                    {
                        ref ChunkData chunk = ref chunkDataArray[n];
                        rendererManager.LoadChunk(chunk);
                        rendererChunksToForceReload[n] = false;
                    }
                }

                shouldRecomputeRenderers = false;
            }

            if (changeInVisibility)
            {
                // Show/hide comes straight from the GPUI occlusion arrays computed this frame.
                for (int n = 0; n < chunkDataArray.Length; n++)
                {
                    if (gpuiChunksToShow[n])
                    {
                        rendererManager.ShowChunk(n);
                    }
                    if (gpuiChunksToHide[n])
                    {
                        rendererManager.HideChunk(n);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetPropData(in InstanceLookup lookup, out SpawnData spawnData)        {
            // Resolves the lookup's chunk and reads the instance data; an out-of-range chunk
            // returns false with default outputs. The three overloads differ only in which outputs
            // they return.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                spawnData = default;
                return false;
            }

            PropState propState;
            return chunkDataArray[chunkArrayIndex].GetPrefabData(lookup.typeID,
                lookup.instanceIndex, out spawnData, out propState);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetPropData(in InstanceLookup lookup, out PropState propState)
        {
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                propState = default;
                return false;
            }

            SpawnData spawnData;
            return chunkDataArray[chunkArrayIndex].GetPrefabData(lookup.typeID,
                lookup.instanceIndex, out spawnData, out propState);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetPropData(in InstanceLookup lookup, out SpawnData spawnData, out PropState propState)
        {
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                spawnData = default;
                propState = default;
                return false;
            }

            return chunkDataArray[chunkArrayIndex].GetPrefabData(lookup.typeID,
                lookup.instanceIndex, out spawnData, out propState);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ValidateProp(in InstanceLookup lookup)
        {
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                return false;
            }

            // The prop is valid when instanceIndex is below the chunk's total count for the type:
            // with a total of 5, index 4 passes and 5 fails. This uses the total count, not the
            // alive count.
            return chunkDataArray[chunkArrayIndex].GetTotalCountForPrefab(lookup.typeID) > lookup.instanceIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool DamageProp(in InstanceLookup lookup, int hitStrength, float impactRadius, Vector3 impactPos, bool showImpactFX=false, bool forceDestroy = false)
        {
            // Returns false for a chunk index outside the array; otherwise it returns the chunk's
            // own result.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                return false;
            }

            return chunkDataArray[chunkArrayIndex].DamageProp(lookup, hitStrength, impactRadius, impactPos, showImpactFX, forceDestroy);
        }

        public bool UpdatePropScanProgress(in InstanceLookup lookup, float scanProgress)
        {
            // Returns false for a chunk index outside the array, otherwise the chunk's result.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                return false;
            }

            return chunkDataArray[chunkArrayIndex].UpdatePropScanProgress(lookup.typeID, lookup.instanceIndex, scanProgress);
        }

        public bool MarkPropDetected(in InstanceLookup lookup)
        {
            // Returns false for a chunk index outside the array, otherwise the chunk's result.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                return false;
            }

            return chunkDataArray[chunkArrayIndex].MarkDetected(lookup.typeID, lookup.instanceIndex);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetPropState(in InstanceLookup lookup, out PropState propState)
        {
            // Same lookup as the PropState overload of GetPropData.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                propState = default;
                return false;
            }

            SpawnData spawnData;
            return chunkDataArray[chunkArrayIndex].GetPrefabData(lookup.typeID,
                lookup.instanceIndex, out spawnData, out propState);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetDestructibleData(in ushort typeID, out DestructibleData destructibleData)
        {
            // Returns false both for an unknown type and for a type without destructible data. The
            // ushort type ID widens to the int dictionary key.
            if (propDataLookup.TryGetValue(typeID, out var data))
            {
                destructibleData = data.destructibleData;
                return destructibleData != null;
            }

            destructibleData = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetDestructibleData(in InstanceLookup lookup, out DestructibleData destructibleData)
        {
            // Same as the type ID overload, keyed by the lookup's type ID.
            if (propDataLookup.TryGetValue(lookup.typeID, out var data))
            {
                destructibleData = data.destructibleData;
                return destructibleData != null;
            }

            destructibleData = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetFrobbableData(in ushort typeID, out StreamableData frobbableData)
        {
            // The data is returned even when the type has no frobbable part; the return value
            // tells callers whether to use it.
            if (propDataLookup.TryGetValue(typeID, out var data))
            {
                if (data.hasFrobbable && data == null)
                {
                    UnityEngine.Debug.LogError($"Missing {typeID}");
                }

                frobbableData = data;
                return data.hasFrobbable;
            }

            frobbableData = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetScannableData(in ushort typeID, out ScannableData scanData)
        {
            // Returns true only for a known frobbable, scannable type that has scannable data.
            if (propDataLookup.TryGetValue(typeID, out var data) && data.hasFrobbable && data.isScannable &&
                data.scannableData != null)
            {
                scanData = data.scannableData;
                return true;
            }

            scanData = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetLightData(in ushort typeID, out StreamableLight.LightData[] lightData)
        {
            // On a miss the output is a new empty array rather than null, so each miss allocates
            // one.
            if (propDataLookup.TryGetValue(typeID, out var data) && data.hasLights)
            {
                lightData = data.lights.lightData;
                return true;
            }

            lightData = new StreamableLight.LightData[0];
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetAudioSourceData(in ushort typeID, out StreamableAudio.AudioSourceData[] audioSourceData)
        {
            // On a miss the output is a new empty array rather than null.
            if (propDataLookup.TryGetValue(typeID, out var data) && data.hasAudioSource)
            {
                audioSourceData = data.audioSources.audioSourceData;
                return true;
            }

            audioSourceData = new StreamableAudio.AudioSourceData[0];
            return false;
        }

        /// <summary>
        /// Gets the Name of the Prop.
        /// </summary>
        /// <param name="lookup">The lookup object.</param>
        /// <returns>Name of the Prop</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetPropName(in InstanceLookup lookup)
        {
            // Unknown types get a fixed placeholder name rather than null.
            if (propDataLookup.TryGetValue(lookup.typeID, out StreamableData data))
            {
                return data.name;
            }

            return "<Can't Find Prop>";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UnregisterProp(in InstanceLookup lookup, in bool isLoading = false)
        {
            // Out-of-range chunks are ignored silently; isLoading is passed to the chunk
            // unchanged.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex < 0 || chunkArrayIndex >= VoxelManager.GetNumChunks())
            {
                return;
            }

            chunkDataArray[chunkArrayIndex].Unregister(lookup, isLoading);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetChunkData(in int chunkID, out ChunkData chunk)
        {
            // On a miss the output chunk is null.
            var index = VoxelManager.ConvertChunkIdToColumnArrayIndex(chunkID);
            if (index >= 0 && index < VoxelManager.GetNumChunks())
            {
                chunk = chunkDataArray[index];
                return true;
            }

            chunk = null;
            return false;
        }

        public void RenderOutline(InstanceLookup lookup)
        {
            // Draws an outline only when the chunk index is valid and the chunk has data for the
            // instance.
            var chunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(lookup.chunkID);
            if (chunkArrayIndex >= 0 && chunkArrayIndex < VoxelManager.GetNumChunks())
            {
                SpawnData spawnData;
                PropState state;
                if (chunkDataArray[chunkArrayIndex].GetPrefabData(lookup.typeID, lookup.instanceIndex, out spawnData, out state))
                {
                    rendererManager.RenderOutline(lookup, spawnData);
                }
            }
        }
    }
}
