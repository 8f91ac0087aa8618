/*
 * Owns the voxel world for the current level as a scene singleton: it pairs each Biome with a
 * Voxeland, holds the packed chunk data in compressedVoxData, and answers voxel queries and edits.
 * A world voxel coordinate maps to a chunk id, which packs three 8-bit chunk indices biased by
 * 128, and to an index in 0..26999 inside a 30³ chunk. The static helpers convert between these
 * forms. Setup runs FindAllVoxelands, ResetVoxeland and LoadLevelData, then optionally the voxel
 * actions and border filling, and ends in FinishedInitCallback, which sets finishedInit so the
 * lightning precalculation can start. Type reads go through PendingVoxelChanges and
 * AppliedVoxelChanges, while ModifyVoxelAt writes the cached chunk arrays and the Voxeland
 * directly, and frill props registered on surface voxels can raise the hardness needed to break
 * them.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Voxeland5;
using System.IO.Compression;
using static BiomeBounds;
using NaughtyAttributes;
using System.Collections;
using System.Runtime.CompilerServices;
using Voxels.Occlusion;

public class VoxelManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first VoxelManager to be enabled and cleared when that one is disabled; while it
    /// is set, later instances never replace it.
    /// </summary>
    private static VoxelManager _instance;

    /// <summary>
    /// Edge length of a cubic chunk in voxels. 30³ = 27000 voxels per chunk, so a local index fits
    /// in a ushort, and 900 (30×30) is the z stride.
    /// </summary>
    public const int CHUNK_SIZE = 30;
    public static bool finishedInit
    {
        get
        {
            // False whenever no instance is registered, so callers can poll it before the manager
            // exists.
            return instance != null && instance._finishedInit;
        }
    }

    [SerializeField]
    private Voxeland _prefabVoxeland;
    /// <summary>
    /// Keyed by chunk id. InitCsgMeshes clears it before running the voxel action components and
    /// afterwards writes every entry into compressedVoxData with ApplyMatData.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public Dictionary<int, Matrix3<byte>> sharedMatData = new Dictionary<int, Matrix3<byte>>();

    public readonly List<Biome> allBiomes = new List<Biome>();
    public readonly List<BiomeBounds> biomeBounds = new List<BiomeBounds>();
    public readonly List<FogOverrideBox> fogBoxes = new List<FogOverrideBox>();
    /// <summary>
    /// Set at the start of a play-mode ResetAndInit to block a second run; _finishedInit only turns
    /// true at the end, in FinishedInitCallback. ClearAllVoxelands and DestroyAllVoxelands clear
    /// both.
    /// </summary>
    private bool hasInit = false;
    [System.NonSerialized]
    private bool _finishedInit = false;
    /// <summary>
    /// One-shot request: FinishedInitCallback sets Time.timeScale back to 1 and clears the flag.
    /// </summary>
    public static bool _unpauseOnCompleteGeneration = false;

    [NonSerialized]
    public bool useFog = true;

    [SerializeField]
    VoxelCracksManager cracks;
    [SerializeField]
    private VoxelActionUIManager _actionUIManager;

    /// <summary>
    /// Maps surface voxel coordinates to the frill prop instances registered on them. The hardness
    /// recalculation and GetAssociatedFrillsFromSurfaceVoxel read it.
    /// </summary>
    private PropStreaming.PropInstanceVoxelLookup surfaceCoordToFrill;

    private Biome _mainBiome;
    /// <summary>
    /// Subtracted from world voxel coordinates to get Voxeland-local ones. FindAllVoxelands keeps
    /// only the main biome's y and zeroes x and z, while FillBiomeBorders overwrites it with the
    /// full position.
    /// </summary>
    private Vector3Int _voxOffset;
    private Vector3Int _voxBoundsMin;
    private Vector3Int _voxBoundsMax;
    /// <summary>
    /// World-space minimum corner of compressedVoxData.startingChunk, set at the end of
    /// FindAllVoxelands. ConvertColumnArrayIndexToCenterWorldPos adds it to column positions.
    /// </summary>
    private Vector3Int _startingChunkOffset;
    public Vector3 generateCenter;
    public SavedVoxelDataCollection compressedVoxData;
    public OcclusionCalculation occlusionData;
        
    [Header("Lightning Manager")]
    public LightningManager lightningManager = new LightningManager();

    public static VoxelManager instance
    {
        get
        {
            return _instance;
        }
    }
    public VoxelCracksManager cracksManager
    {
        get
        {
            return cracks;
        }
    }

    public VoxelActionUIManager actionUIManager
    {
        get
        {
            return _actionUIManager;
        }
    }

    public Biome mainBiome
    {
        get
        {
            return _mainBiome;
        }
    }

    public Vector3Int voxOffset
    {
        get
        {
            return _voxOffset;
        }
    }

    public Vector3Int voxBoundsMin
    {
        get
        {
            return _voxBoundsMin;
        }
    }

    public Vector3Int voxBoundsMax
    {
        get
        {
            return _voxBoundsMax;
        }
    }

    public Vector3Int startingChunkOffset
    {
        get
        {
            return _startingChunkOffset;
        }
    }

    /// <summary>
    /// This class only adds to this set. CanModifyVoxelAt checks it together with GridManager.
    /// </summary>
    private HashSet<Vector3Int> protectedVoxels = new HashSet<Vector3Int>();

    /// <summary>
    /// Starts at float.MaxValue so OnCompleteGenerate can lower it to the smallest biome min.y.
    /// FindAllVoxelands sets it to the main biome's voxel y instead, and DestroyAllVoxelands
    /// restores the MaxValue start.
    /// </summary>
    public float bottomBoundaryYPos = float.MaxValue;

    /// <summary>
    /// Scratch set used only inside RecalculateHardnessThreshold, so each frill type is looked up
    /// once per recalculation.
    /// </summary>
    private readonly HashSet<ushort> _cachedTestedTypes = new HashSet<ushort>();
    /// <summary>
    /// Frill type ids registered with a hardness level above zero; only these types can raise a
    /// voxel's break threshold.
    /// </summary>
    private readonly HashSet<ushort> _cachedFrillTypesWithHardness = new HashSet<ushort>();
    /// <summary>
    /// Has an entry only where a frill makes a voxel harder than its material's minBreakStrength. A
    /// missing entry means the base hardness applies.
    /// </summary>
    private readonly Dictionary<Vector3Int, int> _adjustedHardness = new Dictionary<Vector3Int, int>();

    #region Statics
    /// <summary>
    /// Adding 3840 (128 chunks × 30) makes coordinates from -3840 upward non-negative, so integer
    /// division floors and the origin falls in chunk 128. The local index is lx + (ly + lz·30)·30,
    /// and the id packs the x, y and z chunk indices into bits 0-7, 8-15 and 16-23. Example (5, -1,
    /// 31): chunks 128, 127, 129; locals 5, 29, 1; index 5 + (29 + 30)·30 = 1775. Unlike
    /// GetChunkId(int,int,int), the indices are not masked to 255, so coordinates must stay within
    /// -3840..3839.
    /// </summary>
    public static void GetChunkAndIndex(in int x, in int y, in int z, out int chunkId, out int coordIndex)
    {
        int xChunk = (x + 3840) / CHUNK_SIZE;
        int yChunk = (y + 3840) / CHUNK_SIZE;
        int zChunk = (z + 3840) / CHUNK_SIZE;

        coordIndex = (x - (xChunk - 128) * CHUNK_SIZE) + ((y - (yChunk - 128) * CHUNK_SIZE) + (z - (zChunk - 128) * CHUNK_SIZE) * CHUNK_SIZE) * CHUNK_SIZE;
        chunkId = xChunk + (yChunk << 8) + (zChunk << 16);
    }
    /// <summary>
    /// Same arithmetic as the int overload. The narrowing cast loses nothing because the largest
    /// index is 26999.
    /// </summary>
    public static void GetChunkAndIndex(in int x, in int y, in int z, out int chunkId, out ushort coordIndex)
    {
        int xChunk = (x + 3840) / CHUNK_SIZE;
        int yChunk = (y + 3840) / CHUNK_SIZE;
        int zChunk = (z + 3840) / CHUNK_SIZE;

        coordIndex = (ushort)((x - (xChunk - 128) * CHUNK_SIZE) + ((y - (yChunk - 128) * CHUNK_SIZE) + (z - (zChunk - 128) * CHUNK_SIZE) * CHUNK_SIZE) * CHUNK_SIZE);
        chunkId = xChunk + (yChunk << 8) + (zChunk << 16);
    }
    public static void GetChunkIndex(in Vector3 pos, out int x, out int y)
    {
        // Returns the 2D column position of pos: x comes from pos.x and y from pos.z, each biased
        // by 128 and wrapped to 0..255 by the mask.
        x = (128 + WELVEREL_Utils.FloorToInt(pos.x / CHUNK_SIZE) & 255);
        y = (128 + WELVEREL_Utils.FloorToInt(pos.z / CHUNK_SIZE) & 255);
    }
    /// <summary>
    /// Inverse of GetChunkAndIndex. It starts from the chunk's world min corner and adds index %
    /// 30, (index / 30) % 30 and index / 900; index 1775 gives offsets 5, 29, 1.
    /// </summary>
    public static void GetCoord(in int chunkIndex, in int index, out int x, out int y, out int z)
    {
        GetChunkPosFromId(chunkIndex, out x, out y, out z);
        x = x + (index % CHUNK_SIZE);
        y = y + (index / CHUNK_SIZE % CHUNK_SIZE);
        z = z + (index / 900);
    }
    public static int GetChunkId(in Vector3 pos)
    {
        // Flooring pos/30 puts negative positions in the chunk below: -0.5 floors to -1, which
        // becomes index 127. The & 255 mask wraps indices outside 0..255 instead of letting them
        // spill into the next byte.
        int xChunk = (128 + WELVEREL_Utils.FloorToInt(pos.x / CHUNK_SIZE) & 255),
            yChunk = (128 + WELVEREL_Utils.FloorToInt(pos.y / CHUNK_SIZE) & 255),
            zChunk = (128 + WELVEREL_Utils.FloorToInt(pos.z / CHUNK_SIZE) & 255);

        return xChunk + (yChunk << 8) + (zChunk << 16);
    }
    /// <summary>
    /// Gives the same id as GetChunkId(Vector3) and also hands back the three unpacked chunk
    /// indices through the ref parameters.
    /// </summary>
    public static int GetChunkId(ref int x, ref int y, ref int z, in Vector3 pos)
    {
        x = (128 + WELVEREL_Utils.FloorToInt(pos.x / CHUNK_SIZE) & 255);
        y = (128 + WELVEREL_Utils.FloorToInt(pos.y / CHUNK_SIZE) & 255);
        z = (128 + WELVEREL_Utils.FloorToInt(pos.z / CHUNK_SIZE) & 255);

        return x + (y << 8) + (z << 16);
    }
    public static List<int> GetChunkIdsInRange(in Vector3 pos, in float range)
    {
        Vector3 posCopy = pos;
        // Samples pos shifted by whole chunk steps on each axis, so the result is a cube of
        // (2n+1)³ ids with n = ceil(range/30), not a sphere; range 45 gives n = 2 and 125 ids.
        // Each step moves exactly one chunk, so the ids are distinct unless the 255 wrap is
        // reached.
        int iterations = WELVEREL_Utils.CeilToInt(range / CHUNK_SIZE);
        List<int> chunkIds = new List<int>();
        Vector3 c;
        int col = 0, y = 0, z = 0;
        for (int i = -iterations; i <= iterations; ++i)
        for (int j = -iterations; j <= iterations; ++j)
        for (int k = -iterations; k <= iterations; ++k)
        {
            c.x = posCopy.x + (i * CHUNK_SIZE);
            c.y = posCopy.y + (j * CHUNK_SIZE);
            c.z = posCopy.z + (k * CHUNK_SIZE);
            chunkIds.Add(GetChunkId(ref col, ref y, ref z, c));
        }
        return chunkIds;
    }
    public static List<int> GetChunkIdsInRange(in Vector3 min, in Vector3 max)
    {
        // Floors both corners to chunk indices and lists every chunk in the inclusive box,
        // sampling each chunk at its own world min corner. Example: min.x 10 and max.x 65 give
        // chunk x indices 0..2.
        Vector3Int minT = new Vector3Int(WELVEREL_Utils.FloorToInt(min.x / CHUNK_SIZE), WELVEREL_Utils.FloorToInt(min.y / CHUNK_SIZE), WELVEREL_Utils.FloorToInt(min.z / CHUNK_SIZE));
        Vector3Int maxT = new Vector3Int(WELVEREL_Utils.FloorToInt(max.x / CHUNK_SIZE), WELVEREL_Utils.FloorToInt(max.y / CHUNK_SIZE), WELVEREL_Utils.FloorToInt(max.z / CHUNK_SIZE));
        List<int> chunkIds = new List<int>();
        Vector3 c;
        int col = 0, y = 0, z = 0;
        for (int i = minT.x; i <= maxT.x; ++i)
            for (int j = minT.y; j <= maxT.y; ++j)
                for (int k = minT.z; k <= maxT.z; ++k)
                {
                    c.x = i * CHUNK_SIZE;
                    c.y = j * CHUNK_SIZE;
                    c.z = k * CHUNK_SIZE;
                    chunkIds.Add(GetChunkId(ref col, ref y, ref z, c));
                }
        return chunkIds;
    }
    public static int GetNumChunks()
    {
        // Number of chunk columns in the saved grid (x count × z count). Needs a registered
        // instance with compressedVoxData loaded.
        return _instance.compressedVoxData.xNum * _instance.compressedVoxData.zNum;
    }


    /// <summary>
    /// Uses the same cube sampling as the list overload, but adds into the caller's set without
    /// clearing it, so repeated calls build up a union of ids.
    /// </summary>
    public static void GetChunkIdsInRange(ref HashSet<int> chunksInRange, in Vector3 pos, in float range)
    {
        Vector3 posCopy = pos;
        int iterations = WELVEREL_Utils.CeilToInt(range / CHUNK_SIZE);

        Vector3 c;
        int col = 0, y = 0, z = 0;
        for (int i = -iterations; i <= iterations; ++i)
        for (int j = -iterations; j <= iterations; ++j)
        for (int k = -iterations; k <= iterations; ++k)
        {
            c.x = posCopy.x + (i * CHUNK_SIZE);
            c.y = posCopy.y + (j * CHUNK_SIZE);
            c.z = posCopy.z + (k * CHUNK_SIZE);
            chunksInRange.Add(GetChunkId(ref col, ref y, ref z, c));
        }
    }
    /// <summary>
    /// Updates per-column load state for one frame. Each column's centre is compared by squared
    /// distance against range, so range acts as a squared radius. A column goes into
    /// loadedThisFrame only when it comes into range and into unloadedThisFrame only when it
    /// leaves. chunksInRange then takes the new state, and all three arrays must be at least as
    /// long as chunksInRange.
    /// </summary>
    public static void GetChunkIdsInRange(ref bool[] chunksInRange, ref bool[] unloadedThisFrame, ref bool[] loadedThisFrame, in int chunksPerRow, in Vector3 pos, in float range)
    {
        // To start to calculate everything that changes, I need to find the positions of each chunk
        for (int i = 0; i < chunksInRange.Length; ++i)
        {
            var isInRange = WELVEREL_Utils.SqrDistance(ConvertColumnArrayIndexToCenterWorldPos(i), pos) < range;
            unloadedThisFrame[i] = !isInRange && chunksInRange[i];
            loadedThisFrame[i] = isInRange && !chunksInRange[i];
            chunksInRange[i] = isInRange;
        }
    }
    public static int GetChunkId(in Vector3Int pos)
    {
        // Copies the in parameter to a local before delegating to the integer overload.
        Vector3Int posCopy = pos;
        return GetChunkId(posCopy.x, posCopy.y, posCopy.z);
    }
    public static int GetChunkId(in int posX, in int posY, in int posZ)
    {
        // Integer variant: the +3840 bias floors coordinates down to -3840, and the mask wraps
        // each chunk index into one byte. Example: posX -1 gives 3839/30 = 127.
        int xChunk = (posX + 3840) / CHUNK_SIZE & 255,
            yChunk = (posY + 3840) / CHUNK_SIZE & 255,
            zChunk = (posZ + 3840) / CHUNK_SIZE & 255;

        return xChunk + (yChunk << 8) + (zChunk << 16);
    }
    public static int ConvertChunkIdToColumnArrayIndex(in int chunkId)
    {
        return _instance.compressedVoxData.ConvertChunkIdToColumnArrayIndex(chunkId);
    }
    public static int ConvertColumnArrayIndexToChunkId(in int chunkIndex)
    {
        return _instance.compressedVoxData.ConvertColumnArrayIndexToChunkId(chunkIndex);
    }
    /// <summary>
    /// Turns a column index into the world centre of that column. x comes from index % xNum and z
    /// from index / zNum, each shifted half a chunk to the centre, and y sits at half the full grid
    /// height. Example with xNum = zNum = 4 and index 6: x = 2.5·30 = 75 and z = 1.5·30 = 45, both
    /// plus _startingChunkOffset.
    /// </summary>
    public static Vector3 ConvertColumnArrayIndexToCenterWorldPos(in int index)
    {
        Vector3 pos;
        pos.x = ((index % _instance.compressedVoxData.xNum) + 0.5f) * CHUNK_SIZE + _instance._startingChunkOffset.x;
        pos.y = (_instance.compressedVoxData.yNum * 0.5f) * CHUNK_SIZE + _instance._startingChunkOffset.y;
        pos.z = ((index / _instance.compressedVoxData.zNum) + 0.5f) * CHUNK_SIZE + _instance._startingChunkOffset.z;
        return pos;
    }
    public static Vector3Int GetChunkPosFromId(in int id)
    {
        int x, y, z;
        GetChunkPosFromId(id, out x, out y, out z);
        return new Vector3Int(x, y, z);
    }
    public static void GetChunkPosFromId(in int id, out int x, out int y, out int z)
    {
        // Unpacks each byte of the id, removes the 128 bias and multiplies by 30 to get the
        // chunk's world min corner; an x byte of 129 gives x = 30.
        x = ((id & 255) - 128) * CHUNK_SIZE;
        y = (((id >> 8) & 255) - 128) * CHUNK_SIZE;
        z = (((id >> 16) & 255) - 128) * CHUNK_SIZE;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static VoxelMaterial GetVoxMatFromBiomeIndex(in int index)
    {
        // A negative index means no material and returns null; any other index is resolved by the
        // current level's biome.
        if (index < 0)
        {
            return null;
        }
        return FlowManager.instance.curLevel.biome.GetMaterialForIndex(index);
    }

    #endregion //Statics

    void OnEnable()
    {
        // Only claims the singleton when none is set, so a second manager enabled later is not
        // reachable through instance.
        if (_instance == null)
        {
            _instance = this;
        }
    }
    void OnDisable()
    {
        // Only the registered instance tears down. Pending ThreadWorker operations are cleared
        // with a no-op callback, and any due callback is processed before the singleton reference
        // is released.
        if (_instance == this)
        {
            ThreadWorker.ClearCurrentOperationsWithCallback(() =>
            {
            });
            ThreadWorker.CheckForCallback();
            _instance = null;
        }
    }

    void Start()
    {
        StartCoroutine(LateStart());
    }
    private IEnumerator LateStart()
    {
        // Waits one frame before starting the lightning coroutine, which then waits until
        // finishedInit is true.
        yield return null;
        StartCoroutine(InitLightningCoroutine());
    }

    void Update()
    {
        // The lightning probability advances every frame, including before initialisation
        // finishes.
        lightningManager.CalculateLightningProbability(Time.deltaTime);
    }

    [ContextMenu("Find All Voxelands")]
    public bool FindAllVoxelands()
    {
        // Rebuilds allBiomes and biomeBounds from the scene, and the first biome after sorting
        // becomes the main biome that defines the voxel bounds and the y offset. LoadLevelData
        // runs before any Voxeland is created because it needs _mainBiome. The method returns true
        // only when at least one new Voxeland had to be instantiated.
        bool foundAVoxeland = false;
        biomeBounds.Clear();
        allBiomes.Clear();

        allBiomes.AddRange(FindObjectsOfType<Biome>());
        allBiomes.Sort();

        _mainBiome = allBiomes.First();
        _voxBoundsMin = _mainBiome.transform.position.GetVoxel();
        _voxBoundsMax = _voxBoundsMin + new Vector3Int(_mainBiome.terrainSize, _mainBiome.terrainHeight, _mainBiome.terrainSize);

        // Only the main biome's y is kept, and every Voxeland is placed at this offset. So all
        // Voxelands share an x/z origin of 0, while BiomeBounds.min/max keep each biome's real
        // position.
        _voxOffset = _mainBiome.transform.position.GetVoxel();
        _voxOffset.x = 0;
        _voxOffset.z = 0;
        bottomBoundaryYPos = _voxOffset.y;
        bool editorMode = false;

        LoadLevelData();

        foreach (Biome biome in allBiomes)
        {
            Vector3Int realVoxCoords = biome.transform.position.GetVoxel();
            Vector3Int voxCoords = _voxOffset;
            // A biome needs a new Voxeland when it has none or when its Voxeland links back to a
            // different biome. The link is then set in both directions, so this test passes on the
            // next call.
            if ((biome.voxeland == null || biome.voxeland.biome != biome))
            {
                Voxeland curV = GameObject.Instantiate(_prefabVoxeland);
                curV.transform.position = voxCoords;
                curV.name = biome.name + " Voxeland";
                curV.isEditorMode = editorMode;

                biome.voxeland = curV;
                curV.biome = biome;
                biome.ApplyMaterialsToVoxeland();
                biome.ApplyVoxelandSettings();

                foundAVoxeland = true;
            }
            else
            {
                biome.voxeland.transform.position = voxCoords;
                biome.ApplyMaterialsToVoxeland();
            }

            // voxMin/voxMax describe the region at the shared Voxeland placement and min/max the
            // region at the biome's own position. Both span terrainSize × terrainHeight ×
            // terrainSize.
            Vector3Int voxMax = voxCoords + new Vector3Int(biome.terrainSize, biome.terrainHeight, biome.terrainSize);
            Vector3Int realMax = realVoxCoords + new Vector3Int(biome.terrainSize, biome.terrainHeight, biome.terrainSize);
            BiomeBounds bounds = new BiomeBounds
            {
                biome = biome,
                biomeName = biome.name,
                min = realVoxCoords,
                max = realMax,
                voxMin = voxCoords,
                voxMax = voxMax
            };
            biomeBounds.Add(bounds);
        }

        // A Voxeland whose biome does not point back at it has no owner here. Such Voxelands are
        // collected first and destroyed in a second loop rather than while Voxeland.instances is
        // being enumerated.
        List<GameObject> voxelandToDelete = new List<GameObject>();
        foreach (Voxeland v in Voxeland.instances)
        {
            GetBiome(v);
            if (v.biome == null || v.biome.voxeland != v)
            {
                voxelandToDelete.Add(v.gameObject);
            }
        }
        foreach (GameObject hangingVoxeland in voxelandToDelete)
        {
            Destroy(hangingVoxeland);
        }

        // Relies on compressedVoxData already being loaded, which LoadLevelData above provides
        // when the main biome has saved data.
        _startingChunkOffset = GetChunkPosFromId(compressedVoxData.startingChunk);
        return foundAVoxeland;
    }
    /// <summary>
    /// First pads each biome's Voxeland data with empty voxels up to whole chunks. It then splits
    /// the bounds into border pieces, cuts overlapping pieces and finally reverses the list.
    /// Entries can be inserted or replaced during the loops, which is why the helpers take loop
    /// indices by ref and b1 is re-read after each call.
    /// </summary>
    public void CutDuplicateVoxelsForBiomes()
    {
        // First fit terrain to chunk sizes
        foreach (var b in biomeBounds)
        {
            var chunkSize = b.voxeland.chunkSize;
            // Both start as the extent voxMax - voxMin, so the fill regions below begin just past
            // the original terrain edge.
            var bMin = b.voxMax - b.voxMin;
            var bMax = b.voxMax - b.voxMin;

            // expand to make dimensions equal an exact number of chunks
            if (b.biome.terrainSize % chunkSize != 0)
            {
                // Pads to the next multiple: terrainSize 100 with chunkSize 30 leaves 10, so xzAdd
                // = 20 and the padded size is 120. The first fill covers an x slab of that width
                // past the terrain, the second a z slab, both through the full height, so the
                // added voxels read as empty.
                var xzAdd = chunkSize - (b.biome.terrainSize % chunkSize);
                bMax.x += xzAdd;
                bMax.z += xzAdd;

                var fillM = new Matrix3<byte>(bMin.x + 1, 0, 0, bMax.x - bMin.x, 1 + bMax.y, 1 + bMax.z);
                fillM.Fill(Data.emptyByte);
                b.voxeland.data.SetMatrix(fillM, false);

                fillM = new Matrix3<byte>(0, 0, bMin.z + 1, 1 + bMax.x, 1 + bMax.y, bMax.z - bMin.z);
                fillM.Fill(Data.emptyByte);
                b.voxeland.data.SetMatrix(fillM, false);
            }
            if (b.biome.terrainHeight % chunkSize != 0)
            {
                // Same padding along y, filling a slab across the whole padded x/z area.
                var yAdd = chunkSize - (b.biome.terrainHeight % chunkSize);
                bMax.y += yAdd;

                var fillM = new Matrix3<byte>(0, bMin.y + 1, 0, 1 + bMax.x, bMax.y - bMin.y, 1 + bMax.z);
                fillM.Fill(Data.emptyByte);
                b.voxeland.data.SetMatrix(fillM, false);
            }
        }

        // SplitIntoBorders may add entries and move i, so the loop re-reads the count on each
        // pass.
        for (var i = 0; i < biomeBounds.Count; ++i)
        {
            BiomeBounds.SplitIntoBorders(biomeBounds, ref i);
        }

        // Later entries that overlap entry i are cut against it. An external-border entry is also
        // checked against every earlier entry, and there the overlap is marked rather than cut.
        for (var i = 0; i < biomeBounds.Count; ++i)
        {
            var b1 = biomeBounds[i];

            for (var j = i + 1; j < biomeBounds.Count; ++j)
            {
                var b2 = biomeBounds[j];
                if (b1.Overlaps(b2))
                {
                    BiomeBounds.CutAndSplit(biomeBounds, ref i, ref j);
                    b1 = biomeBounds[i];
                }
            }
            if (b1.borderType == BorderType.ExternalBorder)
            {
                for (var j = 0; j < i; ++j)
                {
                    var b2 = biomeBounds[j];

                    if (b1.Overlaps(b2))
                    {
                        BiomeBounds.MarkBorderOverlap(biomeBounds, ref i, ref j);
                        b1 = biomeBounds[i];
                    }
                }
            }
        }
        // After reversal, an entry that was at index k sits at len - k - 1. Stored linkedBiomes
        // indices are remapped the same way, so with 5 entries, 1 becomes 3.
        biomeBounds.Reverse();

        var len = biomeBounds.Count;
        foreach (var bb in biomeBounds)
        {
            for (int i = 0; i < bb.linkedBiomes.Count; ++i)
            {
                bb.linkedBiomes[i] = (len - bb.linkedBiomes[i]) - 1;
            }
        }
    }
    public void FillBiomeBorders()
    {
        // Paints the unbreakable border material into two slabs of the main biome: one starting at
        // its voxel position and one offset by terrainHeight - 2 in y. Each chunk a slab touches
        // is rewritten in compressedVoxData, copied into the Voxeland and refreshed.
        Voxeland voxeland = mainBiome.voxeland;
        BiomeDefinition definition = mainBiome.biome;

        // Overwrites _voxOffset with the full position, x and z included, unlike FindAllVoxelands,
        // which zeroes them.
        _voxOffset = mainBiome.transform.position.GetVoxel();
        Vector3Int min = _voxOffset;
        // max is one voxel above min, and GetChunksForRegion treats both bounds inclusively.
        Vector3Int max = min + new Vector3Int(mainBiome.terrainSize, 1, mainBiome.terrainSize);
        Vector3Int bottomMin = min + new Vector3Int(0, (mainBiome.terrainHeight - 2));
        Vector3Int bottomMax = max + new Vector3Int(0, (mainBiome.terrainHeight - 2));

        for (int i = 0; i < 2; ++i)
        {
            //0 top
            //1 bottom
            bool isTop = i == 0;

            byte borderByte = definition.GetByteForMaterial(definition.unbreakableBorderMaterial);
            // A missing border material is only logged; the loop still writes whatever byte was
            // returned.
            if (borderByte >= Data.maxByte)
            {
                Debug.LogError($"Couldn't find border material for Biome {definition}!");
            }

            Vector3Int curMin = isTop ? min : bottomMin;
            Vector3Int curMax = isTop ? max : bottomMax;

            List<int> chunkIds;
            GetChunksForRegion(curMin, curMax, out chunkIds);

            for (int j = 0; j < chunkIds.Count; ++j)
            {
                int chunkId = chunkIds[j];
                GetChunkPosFromId(chunkId, out int x, out int y, out int z);
                Vector3Int minOfChunk = new Vector3Int(x, y, z),
                    maxOfChunk = minOfChunk + (CHUNK_SIZE - 1) * Vector3Int.one;

                // The whole chunk is painted in x and z, while y is clamped to the slab and made
                // Voxeland-local by subtracting voxOffset.y.
                minOfChunk.y = Math.Max(curMin.y, minOfChunk.y) - voxOffset.y;
                maxOfChunk.y = Math.Min(curMax.y, maxOfChunk.y) - voxOffset.y;

                var chunkData = compressedVoxData.GetMatData(chunkId);
                if (chunkData != null)
                {
                    for (var x1 = minOfChunk.x; x1 <= maxOfChunk.x; ++x1)
                        for (var y1 = minOfChunk.y; y1 <= maxOfChunk.y; ++y1)
                            for (var z1 = minOfChunk.z; z1 <= maxOfChunk.z; ++z1)
                                chunkData[x1, y1, z1] = borderByte;
                    voxeland.data.SetMatrix(chunkData, false);
                }
                compressedVoxData.ApplyMatData(chunkId, chunkData);

                voxeland.RefreshWithinBounds(minOfChunk, maxOfChunk);
            }
        }
    }
    public Biome GetBiome(Voxeland v)
    {
        // Uses the Voxeland's own link when it has one; otherwise it searches allBiomes for a
        // biome pointing at it and returns null when none matches.
        if (v.biome != null) return v.biome;
        foreach (Biome b in allBiomes)
        {
            if (b.voxeland == v)
                return b;
        }
        return null;
    }
    [ContextMenu("Clear All Voxelands")]
    public void ClearAllVoxelands()
    {
        // Re-runs discovery, then drops each Voxeland's data and rebuilds it. Clearing both init
        // flags lets a later play-mode ResetAndInit run again.
        FindAllVoxelands();
        foreach (Biome b in allBiomes)
        {
            Voxeland v = b.voxeland;
            v.data = null;
            v.Rebuild();
        }
        hasInit = false;
        _finishedInit = false;
    }
    public void DestroyAllVoxelands()
    {
        // Copies the instances to a separate list before destroying them. It then resets the
        // bounds, the bottom-boundary start value and both init flags, but keeps allBiomes.
        List<GameObject> alreadyDestroyed = new List<GameObject>();
        foreach (Voxeland v in Voxeland.instances)
        {
            alreadyDestroyed.Add(v.gameObject);
        }
        foreach (GameObject go in alreadyDestroyed)
        {
            Destroy(go);
        }
        biomeBounds.Clear();
        bottomBoundaryYPos = float.MaxValue;
        hasInit = false;
        _finishedInit = false;
    }
    [ContextMenu("Reset All Voxelands")]
    public void ResetAndInit()
    {
        ResetAndInit(true);
    }
    public void ResetAndInit(bool searchForVoxelands)
    {
        // In play mode, a second call returns early once hasInit is set; in edit mode the method
        // always runs. ResetVoxeland may replace compressedVoxData with a filled-in default, so
        // LoadLevelData must come after it for saved level data to win. The Voxeland is then
        // rebuilt and FinishedInitCallback runs directly.
        if (searchForVoxelands)
        {
            FindAllVoxelands();
        }

        // Without a main biome there is nothing to initialise, and both init flags stay as they
        // were.
        if (_mainBiome == null)
        {
            Debug.LogError("Couldn't find any biomes to Initialize!");
            return;
        }

        if (Application.isPlaying)
        {
            if (hasInit)
            {
                return;
            }
            hasInit = true;
            _finishedInit = false;
            foreach (Biome biome in allBiomes)
            {
                if (biome.voxeland.highlight != null)
                {
                    biome.voxeland.highlight.Clear();
                }
            }
        }
        ResetVoxeland(_mainBiome);

        LoadLevelData();
        _mainBiome.voxeland.Rebuild();

        FinishedInitCallback();
    }
    public bool InitCsgMeshes(bool forcePrep)
    {
        // Cleared first so entries from an earlier run are not applied again. Only when at least
        // one VoxelActionComponent exists does the rest run: duplicates are cut, each component
        // acts in sorted order and cleans up, and then the results, borders and rebuild follow.
        // Both return paths give false, so OnCompleteGenerate always calls FinishedInitCallback
        // itself.
        sharedMatData.Clear();
        List<VoxelActionComponent> voxelActionCompos = new List<VoxelActionComponent>(FindObjectsOfType<VoxelActionComponent>());

        if (voxelActionCompos.Count == 0)
        {
            return false;
        }
        CutDuplicateVoxelsForBiomes();
        voxelActionCompos.Sort();
        for (var i = 0; i < voxelActionCompos.Count; ++i)
        {
            voxelActionCompos[i].PerformAction(forcePrep);
            voxelActionCompos[i].Cleanup();
        }
        foreach (var matData in sharedMatData)
        {
            compressedVoxData.ApplyMatData(matData.Key, matData.Value);
        }

        _mainBiome.voxeland.RefreshWithinBounds(_voxBoundsMin, _voxBoundsMax);

        FillBiomeBorders();

        _mainBiome.voxeland.Rebuild();

        return false;
    }
    public bool ResetVoxeland(Biome biome, byte fillValue = 1)
    {
        // Creates Voxeland data only when it is null and returns whether it did. fillValue becomes
        // the byte of the biome's first material when one exists. It and level are used only by
        // the planar branches, which isVoxel = true skips.
        Voxeland voxeland = biome.voxeland;
        bool wasReset = voxeland.data == null;
        if (biome.biome != null && biome.biome.materials.Count > 0)
        {
            fillValue = biome.biome.GetByteForMaterial(biome.biome.materials.First());
        }
        byte level = (byte)biome.terrainHeight;
        float areaSize = biome.terrainSize;

        //flip this bool to decide if an area is going to be voxel land and if it's going to be static
        bool isVoxel = true;
        if (wasReset)
        {
            voxeland.data = ScriptableObject.CreateInstance<Data>();
            if (isVoxel)
            {
                // Streams from the compressed cache in chunk-sized areas around the player.
                // Generation reaches 200 and removal starts beyond 300, the detail, collision and
                // voxel ranges follow the removal range, and guiDistancesMax is raised to at least
                // 300.
                voxeland.playmodeSizeMode = Voxeland.SizeMode.DynamicInfinite;
                voxeland.data.generator.generatorType = Generator.GeneratorType.CompressedCache;
                voxeland.data.areaSize = CHUNK_SIZE;
                voxeland.terrainSize = areaSize;
                voxeland.data.generator.compressedGen.isEditor = false;

                // SETTING RANGES!
                voxeland.guiDistancesFullControl = true;
                voxeland.guiDistancesMax = Mathf.Max(voxeland.guiDistancesMax, 300);
                voxeland.areaGenerateRange = 200;
                voxeland.areaRemoveRange = 300;
                voxeland.createRange = 200;
                voxeland.removeRange = 300;
                voxeland.voxelHiRange = voxeland.removeRange;
                voxeland.collisionRange = voxeland.removeRange;
                voxeland.voxelRemoveRange = voxeland.removeRange;
                voxeland.voxelLoRange = voxeland.removeRange;
                voxeland.genAroundPlayer = true;
                // Replaces the shared compressedVoxData with a filled-in default; ResetAndInit
                // then calls LoadLevelData to overwrite it with saved data when there is any.
                compressedVoxData = SavedVoxelDataCollection.InitForFilledInVox();
            }
            else
            {
                voxeland.playmodeSizeMode = Voxeland.SizeMode.Static;
                voxeland.data.generator.generatorType = Generator.GeneratorType.Planar;
                voxeland.terrainSize = areaSize;
                voxeland.data.generator.planarGen.level = level;
                voxeland.data.generator.planarGen.blockType = fillValue;
            }
        }
        if (!isVoxel)
        {
            voxeland.data.FillPlanar(level, fillValue);
        }

        return wasReset;
    }
    public void GetVoxelandOffset(Voxeland v, out int x, out int y, out int z)
    {
        // Rounds each axis of the Voxeland's transform to the nearest integer.
        x = Mathf.RoundToInt(v.transform.position.x);
        y = Mathf.RoundToInt(v.transform.position.y);
        z = Mathf.RoundToInt(v.transform.position.z);
    }
    public CoordDir PointOut(Ray ray, out BiomeBounds biomeBounds)
    {
        // Only colliders on the Default layer can be hit.
        return PointOut(ray, LayerMask.GetMask("Default"), out biomeBounds);
    }
    public VoxelMaterial GetStruckVoxelPoint(Ray ray, out Vector3Int hitPoint)
    {
        int layerMask = LayerMask.GetMask("Default", "Destructible", "Player Ignored Destructible", "Constructable");
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, float.MaxValue, layerMask, QueryTriggerInteraction.Ignore))
        {
            // Steps 0.4 units back along the surface normal so the voxel conversion lands inside
            // the struck voxel rather than the empty one in front of it. A miss returns null with
            // hitPoint zero, and a voxel that reads as empty also gives null.
            Vector3 cornerPos = hitInfo.point - hitInfo.normal * 0.4f;
            hitPoint = cornerPos.GetVoxel();
            return GetVoxelType(hitPoint);
        }
        hitPoint = Vector3Int.zero;
        return null;
    }
    public bool GetOppositeVoxelPoint(Ray ray, out Vector3Int oppositePoint)
    {
        CoordDir dir = PointOutForFH(ray);
        // A dir above 5 is treated as no valid face, which yields false and the voxel at the
        // origin.
        if (dir.dir > 5)
        {
            oppositePoint = Vector3.zero.GetVoxel();
            return false;
        }
        oppositePoint = dir.opposite.pos.GetVoxel();
        return true;
    }

    public CoordDir PointOutForFH(Ray ray)
    {
        return PointOutForFH(ray, out _);
    }
    public CoordDir PointOutForFH(Ray ray, out BiomeBounds bb)
    {
        int layerMask = LayerMask.GetMask("Default", "Destructible", "Player Ignored Destructible", "Constructable");//Mask = default & destructible & player ignored destructible & constructable
        return PointOut(ray, layerMask, out bb);
    }
    private CoordDir PointOut(Ray ray, int layerMask, out BiomeBounds bb)
    {
        RaycastHit hitInfo;
        // Physics is used only to find which biome bounds contain the rounded hit point; that
        // biome's Voxeland then resolves the face with the same ray and mask. A miss or a point
        // outside every biome returns CoordDir(false) with bb null.
        if (!Physics.Raycast(ray, out hitInfo, float.MaxValue, layerMask, QueryTriggerInteraction.Ignore))
        {
            bb = null;
            return new CoordDir(false);
        }
        Vector3 point = hitInfo.point;
        if (!GetBiomeForPoint(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y), Mathf.RoundToInt(point.z), out bb))
        {
            return new CoordDir(false);
        }
        return bb.voxeland.PointOut(ray, layerMask);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VoxelMaterial GetVoxelType(in Vector3 pos)
    {
        // Does both the rounding and getting the chunk in one switch
        WELVEREL_Utils.GetVoxel(pos, out int voxX, out int voxY, out int voxZ);
        return GetVoxelType(voxX, voxY, voxZ);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VoxelMaterial GetVoxelType(in Vector3Int pos)
    {
        return GetVoxelType(pos.x, pos.y, pos.z);
    }

    public VoxelMaterial GetVoxelType(int x, int y, int z)
    {
        // Reads the live state, not compressedVoxData. A pending change for the chunk wins;
        // otherwise the applied-changes record decides. An empty byte or an empty record returns
        // null, so null means no voxel.
        int chunkId;
        int coordIndex;
        GetChunkAndIndex(in x, in y, in z, out chunkId, out coordIndex);

        byte voxByte;
        // Would be called only rarely - only when we load a chunk for this coordinate.
        if (PendingVoxelChanges.instance.CheckForVoxType(in chunkId, in coordIndex, out voxByte))
        {
            if (voxByte == Data.emptyByte)
            {
                return null;
            }
            return _mainBiome.biome.GetMaterialForByte(voxByte);
        }

        ModifiedCoordData changeData = new ModifiedCoordData();
        AppliedVoxelChanges.instance.GetVoxelData(in x, in y, in z, ref changeData);
        if (changeData.IsEmpty())
        {
            return null;
        }
        return _mainBiome.biome.GetMaterialForByte((byte)changeData.curVoxType);
    }
    public VoxelMaterial ReadVoxelTypeFromData(int x, int y, int z)
    {
        int chunkId;
        int coordIndex;
        GetChunkAndIndex(in x, in y, in z, out chunkId, out coordIndex);

        // Reads the byte straight from the cached chunk array, skipping pending and applied
        // changes, and passes an empty byte on to GetMaterialForByte like any other byte.
        byte voxByte = compressedVoxData.GetCachedMatData(chunkId).array[coordIndex];
        
        return _mainBiome.biome.GetMaterialForByte(voxByte);
    }
    public bool CheckVoxelTypeFromData(in Vector3Int pos)
    {
        return CheckVoxelTypeFromData(pos.x, pos.y, pos.z);
    }
    public bool CheckVoxelTypeFromData(int x, int y, int z)
    {
        int chunkId;
        int coordIndex;
        GetChunkAndIndex(in x, in y, in z, out chunkId, out coordIndex);

        // Same raw read as ReadVoxelTypeFromData, reduced to whether the byte is non-empty.
        byte voxByte = compressedVoxData.GetCachedMatData(chunkId).array[coordIndex];
        return voxByte != Data.emptyByte;
    }

    public int GetNumVoxelsInSpace(Vector3Int min, Vector3Int max, bool findEmpty = false)
    {
        // Bounds are inclusive at both ends, so min (0,0,0) to max (1,1,1) checks 8 voxels. With
        // findEmpty false it counts present voxels; with true it counts empty ones.
        int numVox = 0;
        bool present = false;

        for (int i = min.x; i <= max.x; i++)
            for (int j = min.y; j <= max.y; j++)
                for (int k = min.z; k <= max.z; k++)
                {
                    present = CheckVoxel(i, j, k);
                    if (present && !findEmpty)
                    {
                        numVox++;
                    }
                    else if (!present & findEmpty)
                    {
                        numVox++;
                    }
                }
        return numVox;
    }

    public static HashSet<Vector3Int> GetVoxelsInCollider(Collider collider, float padding)
    {
        // Scans every integer coordinate in the collider's bounds grown by padding and keeps those
        // whose sphere of radius padding touches this collider. Each coordinate costs one overlap
        // query, so the cost grows with the box volume.
        HashSet<Vector3Int> output = new HashSet<Vector3Int>();
        Vector3 exclusive = new Vector3(padding, padding, padding);
        Vector3Int min = Vector3Int.FloorToInt(collider.bounds.min - exclusive);
        Vector3Int max = Vector3Int.FloorToInt(collider.bounds.max + exclusive);
        for (var i = min.x; i <= max.x; i++)
            for (var j = min.y; j <= max.y; j++)
                for (var k = min.z; k <= max.z; k++)
                {
                    Vector3Int curCoords = new Vector3Int(i, j, k);
                    if (output.Contains(curCoords))
                        continue;
                    Collider[] cols = Physics.OverlapSphere(curCoords.FromVoxel(), padding);
                    foreach (Collider c in cols)
                    {
                        if (c == collider)
                        {
                            output.Add(curCoords);
                        }
                    }
                }
        return output;
    }

    public static HashSet<Vector3Int> GetVoxelsInBounds(Bounds bounds, float padding)
    {
        // Returns every integer coordinate in the padded bounds without any collision test.
        // Example: x bounds 0.2..1.5 with padding 0.5 floor to -1..2, giving four x values.
        HashSet<Vector3Int> output = new HashSet<Vector3Int>();
        Vector3 exclusive = new Vector3(padding, padding, padding);
        Vector3Int min = Vector3Int.FloorToInt(bounds.min - exclusive);
        Vector3Int max = Vector3Int.FloorToInt(bounds.max + exclusive);
        for (var i = min.x; i <= max.x; i++)
        for (var j = min.y; j <= max.y; j++)
        for (var k = min.z; k <= max.z; k++)
        {
            Vector3Int curCoords = new Vector3Int(i, j, k);
            output.Add(curCoords);
        }
        return output;
    }

    public HashSet<Vector3Int> GetVoxelsInSpace(Vector3Int min, Vector3Int max, bool findEmpty = false, bool skipOre = false)
    {
        HashSet<Vector3Int> output = new HashSet<Vector3Int>();
        bool present = false;

        // With skipOre, ore voxels count as absent. findEmpty then also returns ore positions, and
        // the normal mode leaves them out.
        if (!skipOre)
        {
            for (int i = min.x; i <= max.x; i++)
                for (int j = min.y; j <= max.y; j++)
                    for (int k = min.z; k <= max.z; k++)
                    {
                        present = CheckVoxel(i, j, k);
                        if (findEmpty && !present)
                        {
                            output.Add(new Vector3Int(i, j, k));
                        }
                        else if (!findEmpty & present)
                        {
                            output.Add(new Vector3Int(i, j, k));
                        }
                    }
        }
        else 
        {
            for (int i = min.x; i <= max.x; i++)
                for (int j = min.y; j <= max.y; j++)
                    for (int k = min.z; k <= max.z; k++)
                    {
                        present = CheckVoxel(i, j, k, skipOre);
                        if (findEmpty && !present)
                        {
                            output.Add(new Vector3Int(i, j, k));
                        }
                        else if (!findEmpty & present)
                        {
                            output.Add(new Vector3Int(i, j, k));
                        }
                    }
        }
        return output;
    }
    public List<Vector3Int> GetVoxelsInSpace(Vector3Int min, Vector3Int max, int digStrength, out int totalHardness, out int totalIntegrity, HashSet<VoxelMaterial> voxelMaterialCantMine)
    {
        // Mining query over an inclusive box that uses only the pending-change status. Empty
        // coordinates are skipped. Ore, or a voxel whose adjusted hardness exceeds digStrength,
        // adds its material to voxelMaterialCantMine, which must be non-null. The totals add up
        // the material's base minBreakStrength, not the adjusted value, and the integrity of each
        // accepted voxel.
        List<Vector3Int> output = new List<Vector3Int>();
        totalHardness = 0;
        totalIntegrity = 0;
        PendingVoxelChanges pendingChanges = PendingVoxelChanges.instance;
        VoxelMaterial vm;
        for (int i = min.x; i <= max.x; i++)
            for (int j = min.y; j <= max.y; j++)
                for (int k = min.z; k <= max.z; k++)
                {
                    ref ModifiedCoordData d = ref pendingChanges.GetCoordStatus(i, j, k);
                    if (!d.IsEmpty())
                    {
                        vm = GetVoxMatFromBiomeIndex(d.curVoxType);
                        Vector3Int newVoxelCoords = new Vector3Int(i, j, k);
                        int adjustedHardness = GetAdjustedVoxelHardness(newVoxelCoords, vm.minBreakStrength);
                        if (vm.isOre || adjustedHardness > digStrength)
                        {
                            voxelMaterialCantMine.Add(vm);
                        }
                        else
                        {
                            output.Add(newVoxelCoords);
                            totalHardness += vm.minBreakStrength;
                            totalIntegrity += d.integrity;
                        }
                    }
                }
        return output;
    }
    public HashSet<Vector3Int> GetVoxelsInSpace(Vector3Int min, Vector3Int max, ref HashSet<Vector3Int> output, bool findEmpty = false)
    {
        // Appends into the caller's set without clearing it and returns that same set.
        bool present = false;
        for (int i = min.x; i <= max.x; i++)
            for (int j = min.y; j <= max.y; j++)
                for (int k = min.z; k <= max.z; k++)
                {
                    present = CheckVoxel(i, j, k);
                    if (findEmpty && !present)
                    {
                        output.Add(new Vector3Int(i, j, k));
                    }
                    else if (!findEmpty & present)
                    {
                        output.Add(new Vector3Int(i, j, k));
                    }
                }
        return output;
    }
    public int GetVoxelCountInSpace(Vector3Int min, Vector3Int max)
    {
        // Counts present voxels in the inclusive box, the same result as GetNumVoxelsInSpace with
        // findEmpty false.
        int count = 0;
        for (int i = min.x; i <= max.x; i++)
            for (int j = min.y; j <= max.y; j++)
                for (int k = min.z; k <= max.z; k++)
                {
                    if (CheckVoxel(i, j, k))
                    {
                        count++;
                    }
                }
        return count;
    }
    public int GetVoxelCountInSpace(List<Vector3Int> coords)
    {
        // A coordinate that appears several times in coords is counted once per occurrence.
        int count = 0;
        for (int i = 0; i < coords.Count; i++)
        {
            Vector3Int coord = coords[i];
            if (CheckVoxel(coord))
            {
                count++;
            }
        }
        return count;
    }

    #region Protected Voxels

    public void RegisterProtectedVoxels(List<Vector3Int> coords)
    {
        for (int i = 0; i < coords.Count; ++i)
        {
            protectedVoxels.Add(coords[i]);
        }
    }
    
    public bool CanModifyVoxelAt(in Vector3Int coord)
    {
        // Both this manager's protected set and GridManager must allow the coordinate.
        return !protectedVoxels.Contains(coord) && !GridManager.instance.IsProtected(coord);
    }

    #endregion

    #region Prop-Voxel Association

    public void RegisterAssociatedFrillSurfaceVoxel(in Vector3Int coord, in PropStreaming.InstanceLookup frill, in int hardnessLevel)
    {
        // Every frill is recorded for the coordinate, but only a positive hardnessLevel marks its
        // type as carrying hardness and triggers a recalculation.
        surfaceCoordToFrill.AddFrill(in coord, in frill);
        if (hardnessLevel > 0)
        {
            _cachedFrillTypesWithHardness.Add(frill.typeID);
            RecalculateHardnessThreshold(coord);
        }
    }

    public int GetAdjustedVoxelHardness(in Vector3Int coord, int baseHardness)
    {
        // Returns the stored frill-adjusted hardness if there is one; otherwise baseHardness is
        // returned unchanged.
        if (_adjustedHardness.TryGetValue(coord, out int hardness))
        {
            return hardness;
        }
        return baseHardness;
    }

    public void InitPropVoxAssoc()
    {
        // isSurfaceFrills is set before Init so the lookup starts in surface mode;
        // EditorResetPropVoxAssoc does the same before Reset.
        surfaceCoordToFrill.isSurfaceFrills = true;
        surfaceCoordToFrill.Init();
    }

    public void EditorResetPropVoxAssoc()
    {
        surfaceCoordToFrill.isSurfaceFrills = true;
        surfaceCoordToFrill.Reset();
    }

    public void FinalizePropVoxAssoc()
    {
        // Hands the collected associations to the lookup's export.
        surfaceCoordToFrill.ExportData();
    }

    public bool CanBreakVoxel(in Vector3Int coord, int digPower, int miningTier)
    {
        // Empty voxels can always be broken. Ore ignores dig power and frills and checks only the
        // mining tier from the resource info. Other materials compare the frill-adjusted hardness
        // with digPower, so a base of 2 raised to 5 by a frill needs digPower 5.
        VoxelMaterial voxType = instance.GetVoxelType(coord);
        if (voxType == null) return true;

        if (voxType.isOre)
        {
            return SaveState.GetResInfoFromId(voxType.oreTypeUniqueId).miningTierRequired <= miningTier;
        }

        return GetAdjustedVoxelHardness(coord, voxType.minBreakStrength) <= digPower;
    }

    #endregion

    private void RecalculateHardnessThreshold(in Vector3Int coord)
    {
        // Takes the maximum of the voxel's minBreakStrength and the minBreakStrength of each
        // distinct hardness-carrying frill type on it. Example: base 2 with a frill of 5 stores 5,
        // while a frill of 1 removes the entry. A coordinate with no frill list changes nothing,
        // an empty voxel drops its entry, and exceptions are logged, not rethrown.
        _cachedTestedTypes.Clear();
        try
        {
            var frills = new List<PropStreaming.InstanceLookup>();
            if (surfaceCoordToFrill.GetFrillListForCoord(in coord, ref frills))
            {
                VoxelMaterial surfaceVox = GetVoxelType(coord);
                int voxelBreakStrength = 0;
                if (surfaceVox != null)
                {
                    voxelBreakStrength = surfaceVox.minBreakStrength;
                }
                else
                {
                    _adjustedHardness.Remove(coord);
                    return;
                }
                int maxHardness = voxelBreakStrength;
                for (var i = 0; i < frills.Count; ++i)
                {
                    var frill = frills[i];

                    // Add returns false for a type already seen, so each type is queried once even
                    // when several instances share it.
                    if (_cachedTestedTypes.Add(frill.typeID))
                    {
                        if (_cachedFrillTypesWithHardness.Contains(frill.typeID) && PropStreaming.PropManager.instance.GetDestructibleData(frill.typeID, out var destructData))
                        {
                            if (destructData.minBreakStrength > maxHardness)
                            {
                                maxHardness = destructData.minBreakStrength;
                            }
                        }
                    }
                }
                // Then instead of storing base hardness separately, we can check if the hardness comparison is at least the base hardness
                // If so, we know there isn't an adjusted hardness, so we can remove it - if not, we store it
                if (voxelBreakStrength >= maxHardness)
                {
                    _adjustedHardness.Remove(coord);
                }
                else
                {
                    _adjustedHardness[coord] = maxHardness;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        
    }

    public void UnregisterAssociatedFrillSurfaceVoxel(in Vector3Int coord, in PropStreaming.InstanceLookup frill)
    {
        // When RemoveFrillAt returns true, the adjustment is dropped outright. Otherwise it is
        // recalculated, but only for types registered with hardness, since other types never raise
        // it.
        if (surfaceCoordToFrill.RemoveFrillAt(coord, in frill))
        {
            _adjustedHardness.Remove(coord);
        }
        else if (_cachedFrillTypesWithHardness.Contains(frill.typeID))
        {
            RecalculateHardnessThreshold(coord);
        }
    }
    public bool GetAssociatedFrillsFromSurfaceVoxel(Vector3Int coord, out List<PropStreaming.InstanceLookup> propList)
    {
        // propList is always a new list, even when false is returned.
        propList = new List<PropStreaming.InstanceLookup>();
        return surfaceCoordToFrill.GetFrillListForCoord(in coord, ref propList);
    }

    public void DigVoxelAt(Vector3 pos)
    {
        // A null material maps to the empty byte in ModifyVoxelAt.
        ModifyVoxelAt(pos, null);
    }
    public void ModifyVoxelAt(Vector3 pos, VoxelMaterial newValue)
    {
        int x, y, z;
        WELVEREL_Utils.GetVoxel(pos, out x, out y, out z);
        ModifyVoxelAt(x, y , z, newValue);
    }
    public void ModifyVoxelAt(Vector3Int pos, VoxelMaterial newValue)
    {
        ModifyVoxelAt(pos.x, pos.y, pos.z, newValue);
    }
    public void ModifyVoxelAt(int x, int y, int z, VoxelMaterial newValue)
    {
        int chunkId;
        int coordIndex;
        // Writes the byte into the cached chunk array by reference, then into the Voxeland at the
        // coordinate minus voxOffset, and refreshes just that voxel; nothing happens when the byte
        // is unchanged. The write is not recorded in PendingVoxelChanges or AppliedVoxelChanges
        // here, and those are what GetVoxelType and CheckVoxel read.
        GetChunkAndIndex(in x, in y, in z, out chunkId, out coordIndex);

        ref byte[] existingMat = ref compressedVoxData.GetCachedMatData(chunkId).array;
        byte newByte = _mainBiome.biome.GetByteForMaterial(newValue);
        if (existingMat[coordIndex] != newByte)
        {
            existingMat[coordIndex] = newByte;
            Voxeland v = _mainBiome.voxeland;
            Vector3Int relativePos = new Vector3Int(x - voxOffset.x, y - voxOffset.y, z - voxOffset.z);
            v.data.SetBlock(relativePos.x, relativePos.y, relativePos.z, newByte, false);

            // Digging a voxel out also clears its crack visuals.
            if (newValue == null)
            {
                cracksManager.RemoveCracks(new Vector3Int(x, y, z));
            }
            v.RefreshWithinBounds(relativePos, relativePos);
        }
    }

    public bool GetBiomeForPoint(int x, int y, int z, out BiomeBounds foundBiome)
    {
        // Where bounds overlap, the first match in list order wins, and
        // CutDuplicateVoxelsForBiomes reverses that order.
        foreach (BiomeBounds biome in biomeBounds)
        {
            if (biome.IsInside(x, y, z))
            {
                foundBiome = biome;
                return true;
            }
        }
        foundBiome = null;
        return false;
    }

    /// <summary>
    /// Per-priority weight sums, reused between calls. The index is FogOverrideBox.priority, so
    /// priorities must be non-negative.
    /// </summary>
    private List<float> _fogBoxesWeightByPriority = new List<float>(64);
    public void GetFogBoxesAtLocation(Vector3 pos, bool isInDarkMode, List<FogOverrideBox> fogBoxes, List<float> boxWeights)
    {
        // Fills the caller's lists with the boxes that affect pos and their weights, then scales
        // the weights so higher priorities claim their share first. In dark mode, boxes whose
        // profile doesn't work in dark mode are skipped. The parameter fogBoxes shadows the field,
        // which is why the loop uses this.fogBoxes.
        fogBoxes.Clear();
        boxWeights.Clear();
        _fogBoxesWeightByPriority.Clear();
        foreach (var box in this.fogBoxes)
        {
            if (isInDarkMode && !box.fogProfile.DoesWorkInDarkMode) continue;

            float weight = box.Evaluate(pos);
            if (weight > 0)
            {
                fogBoxes.Add(box);
                boxWeights.Add(weight);

                // Grows the list with zeros up to this box's priority.
                for (int i = _fogBoxesWeightByPriority.Count; i <= box.priority; ++i)
                {
                    _fogBoxesWeightByPriority.Add(0f);
                }
                _fogBoxesWeightByPriority[box.priority] += weight;
            }
        }

        List<float> finalWeights = new List<float>();
        for (int i = 0; i < _fogBoxesWeightByPriority.Count; ++i)
        {
            finalWeights.Add(0f);
        }

        // From the highest priority down, each priority takes up to its clamped sum from what
        // remains and gets a scale factor of actual/sum. Example: if priority 1 sums to 0.4 and
        // priority 0 to 0.8, priority 1 keeps everything (factor 1) and leaves 0.6. Priority 0
        // then gets 0.6/0.8 = 0.75, so two of its boxes at 0.4 each end up at 0.3.
        float remaining = 1f;
        for (int i = _fogBoxesWeightByPriority.Count - 1; i >= 0; --i)
        {
            if (_fogBoxesWeightByPriority[i] > 0)
            {
                float totalWeight = Mathf.Clamp01(_fogBoxesWeightByPriority[i]);
                float actual = Mathf.Min(totalWeight, remaining);

                finalWeights[i] = actual / _fogBoxesWeightByPriority[i];

                remaining = Mathf.Clamp01(remaining - totalWeight);
            }
        }

        for (int i = 0; i < fogBoxes.Count; ++i)
        {
            boxWeights[i] *= finalWeights[fogBoxes[i].priority];
        }
    }

    public bool CheckVoxel(int x, int y, int z, bool ignoreOre = false)
    {
        // Presence test in the same order as GetVoxelType: pending change first, then applied
        // changes. With ignoreOre, both ore and bytes that map to no material count as absent.
        int chunkId;
        int coordIndex;
        GetChunkAndIndex(in x, in y, in z, out chunkId, out coordIndex);

        byte voxByte;
        // Would be called only rarely - only when we load a chunk for this coordinate.
        if (PendingVoxelChanges.instance.CheckForVoxType(in chunkId, in coordIndex, out voxByte))
        {
            if (voxByte == Data.emptyByte)
            {
                return false;
            }
            if (ignoreOre)
            {
                VoxelMaterial possibleOre = _mainBiome.biome.GetMaterialForByte(voxByte);
                return possibleOre != null && !possibleOre.isOre;
            }
            return true;
        }

        ModifiedCoordData changeData = new ModifiedCoordData();
        AppliedVoxelChanges.instance.GetVoxelData(in x, in y, in z, ref changeData);
        if (changeData.IsEmpty())
        {
            return false;
        }
        if (ignoreOre)
        {
            VoxelMaterial possibleOre = _mainBiome.biome.GetMaterialForByte((byte)changeData.curVoxType);
            return possibleOre != null && !possibleOre.isOre;
        }
        return true;
    }
    public bool CheckVoxel(in Vector3Int coord)
    {
        Vector3Int pos = coord;
        return CheckVoxel(pos.x, pos.y, pos.z);
    }
    public void SaveOutLevelData()
    {
        // Writes a gzip-compressed encoding of compressedVoxData to the temporary cache path,
        // named after the current level. The nested using blocks close the gzip stream before the
        // file, so the compressed tail is flushed.
        string savePath = Application.temporaryCachePath + "/" + FlowManager.instance.curLevel.name + ".bin";
        Debug.Log("Saving level to " + savePath, this);
        using (var saveData = File.Create(savePath))
        {
            using (var toSave = new GZipStream(saveData, CompressionMode.Compress))
            {
                compressedVoxData.EncodeToByteStream(toSave);
            }
        }
    }
    public void LoadLevelData()
    {
        // Does nothing without a main biome or saved data; ReadData fills compressedVoxData by
        // ref.
        if (_mainBiome != null && _mainBiome.voxData != null)
        {
            _mainBiome.voxData.ReadData(ref compressedVoxData);
        }
    }
    public void CopyOverStateDataToVoxeland(int chunkId, bool refreshChunksAfterward = true)
    {
        // Pushes one chunk into the main Voxeland, with the chunk's world corner shifted by
        // _voxOffset into local space. Saved data is used when present; otherwise a full chunk of
        // border material is built. Applied modifications and then pending ones are layered on,
        // each only if GameLogic or MachineManager exists, so pending changes override. The
        // refresh can be skipped so callers can batch it.
        Voxeland vox = _mainBiome.voxeland;
        int x, y, z;
        GetChunkPosFromId(chunkId, out x, out y, out z);
        x -= _voxOffset.x;
        y -= _voxOffset.y;
        z -= _voxOffset.z;

        var matData = compressedVoxData.GetMatData(chunkId);
        if (matData == null)
        {
            matData = new Matrix3<byte>(x, y, z, CHUNK_SIZE, CHUNK_SIZE, CHUNK_SIZE);
            byte borderByte = mainBiome.biome.GetByteForMaterial(mainBiome.biome.unbreakableBorderMaterial);
            for (var i = matData.array.Length - 1; i >= 0; --i)
            {
                matData.array[i] = borderByte;
            }
        }
        if (GameLogic.instance != null)
        {
            AppliedVoxelChanges.instance.ApplyModificationsToChunkMatrix(in chunkId, ref matData.array);
        }
        if (MachineManager.instance != null)
        {
            PendingVoxelChanges.instance.ApplyModificationsToChunkMatrix(in chunkId, ref matData.array);
        }
        vox.data.SetMatrix(matData, false);

        // Bounds are inclusive, so the chunk spans min to min + 29 on each axis.
        Vector3Int minOfChunk = new Vector3Int(x, y, z),
        maxOfChunk = minOfChunk + (CHUNK_SIZE - 1) * Vector3Int.one;
        if (refreshChunksAfterward)
        {
            vox.RefreshWithinBounds(minOfChunk, maxOfChunk);
        }
    }
    public Voxeland GetChunksForRegion(Vector3Int min, Vector3Int max, out List<int> chunksIds)
    {
        // Converts each inclusive bound to a chunk index with floor division, then lists the id of
        // every chunk in between. It always returns the first biome's Voxeland.
        Voxeland voxeland = allBiomes.First().voxeland;
        chunksIds = new List<int>();

        int[] minToChunkPos = new int[6];
        minToChunkPos[0] = min.x;
        minToChunkPos[1] = min.y;
        minToChunkPos[2] = min.z;
        minToChunkPos[3] = max.x;
        minToChunkPos[4] = max.y;
        minToChunkPos[5] = max.z;
        for (int i = 0; i < 6; ++i)
        {
            int voxelPoint = minToChunkPos[i];
            // Integer division truncates toward zero, so non-positive values are shifted by 29
            // first: -1 gives -30/30 = -1, -30 gives -59/30 = -1, 0 gives -29/30 = 0, and 45 gives
            // 1.
            minToChunkPos[i] = voxelPoint > 0 ? voxelPoint / CHUNK_SIZE : (voxelPoint - CHUNK_SIZE + 1) / CHUNK_SIZE;
        }

        for (int i = minToChunkPos[0]; i <= minToChunkPos[3]; ++i)
            for (int j = minToChunkPos[1]; j <= minToChunkPos[4]; ++j)
                for (int k = minToChunkPos[2]; k <= minToChunkPos[5]; ++k)
                {
                    chunksIds.Add(GetChunkId(i * CHUNK_SIZE, j * CHUNK_SIZE, k * CHUNK_SIZE));
                }
        return voxeland;
    }
    public void GetBiomesForRegion(Vector3Int min, Vector3Int max, out List<BiomeBounds> retBiomes, out List<Vector3Int> retMin, out List<Vector3Int> retMax)
    {
        // For each biome bounds overlapping min..max, adds the bounds and the intersection clipped
        // to its real min/max. The three lists stay aligned by index.
        retBiomes = new List<BiomeBounds>();
        retMin = new List<Vector3Int>();
        retMax = new List<Vector3Int>();
        foreach (BiomeBounds b in biomeBounds)
        {
            Biome biome = b.biome;
            if (b.Overlaps(min, max))
            {
                Vector3Int curMin = new Vector3Int(Mathf.Max(b.min.x, min.x), Mathf.Max(b.min.y, min.y), Mathf.Max(b.min.z, min.z));
                Vector3Int curMax = new Vector3Int(Mathf.Min(b.max.x, max.x), Mathf.Min(b.max.y, max.y), Mathf.Min(b.max.z, max.z));
                retBiomes.Add(b);
                retMin.Add(curMin);
                retMax.Add(curMax);
            }
        }
    }

    public void RegisterFadeBox(FogOverrideBox box)
    {
        Debug.LogFormat("Registering {0} to fog override boxes", box);
        this.fogBoxes.Add(box);
    }
    public void UnregisterFadeBox(FogOverrideBox box)
    {
        Debug.LogFormat("Unregistering {0} to fog override boxes", box);
        // Removes only the first matching entry, so a box registered twice needs two calls.
        this.fogBoxes.Remove(box);
    }
    private void OnCompleteGenerate()
    {
        // Swaps its own ThreadWorker.OnCompleteAll subscription for FinishedInitCallback, then
        // runs InitCsgMeshes. Because that returns false, FinishedInitCallback also runs directly
        // and unsubscribes itself. Afterwards bottomBoundaryYPos is lowered to the smallest biome
        // min.y.
        Debug.Log("Thread Complete callback");
        ThreadWorker.OnCompleteAll -= OnCompleteGenerate;
        ThreadWorker.OnCompleteAll += FinishedInitCallback;
        if (!InitCsgMeshes(false))
        {
            FinishedInitCallback();
        }
        foreach (var bounds in biomeBounds)
        {
            if (bounds.min.y < bottomBoundaryYPos)
                bottomBoundaryYPos = bounds.min.y;
        }
    }
    private void FinishedInitCallback()
    {
        // Occlusion is initialised and culled before _finishedInit turns true, so anything waiting
        // on finishedInit, such as the lightning coroutine, finds culling ready.
        VoxelChunkOcclusionManager.instance.Init();
        VoxelChunkOcclusionManager.instance.RefreshCulling();
        _finishedInit = true;
        ThreadWorker.OnCompleteAll -= FinishedInitCallback;
        if (_unpauseOnCompleteGeneration)
        {
            _unpauseOnCompleteGeneration = false;
            Time.timeScale = 1f;
        }
    }

    private IEnumerator InitLightningCoroutine()
    {
        // Polls once per frame until initialisation ends, then precalculates lightning once.
        while (!finishedInit)
        {
            yield return null;
        }

        lightningManager.PrecalculateLightning();
    }
}
