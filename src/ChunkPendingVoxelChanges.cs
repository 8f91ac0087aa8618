using System;
using System.Collections.Generic;

/// <summary>
/// The not yet committed voxel changes of one chunk in a sim buffer. The first entries
/// (numModifiedCoords of them) pair a voxel index within the chunk (modifiedCoordIndices) with its
/// current state (coordData); originalCoordData keeps the state each voxel had when it was first
/// touched, so Apply commits only the voxels that really changed.
/// </summary>
[Serializable]
public struct ChunkPendingVoxelChanges
{
    public int chunkId;
    public int numModifiedCoords;
    public bool madeChanges;
    public int[] modifiedCoordIndices;
    public ModifiedCoordData[] coordData;
    public ModifiedCoordData[] originalCoordData;
    // Voxel index within the chunk to its entry; rebuilt from the arrays, never shared.
    [NonSerialized]
    private Dictionary<int, int> entryLookup;

    public void Init()
    {
        chunkId = 0;
        numModifiedCoords = 0;
        madeChanges = false;
        modifiedCoordIndices = new int[16];
        coordData = new ModifiedCoordData[16];
        originalCoordData = new ModifiedCoordData[16];
        entryLookup = new Dictionary<int, int>();
    }

    /// <summary>
    /// Arrays and lookup exist even when this struct was never initialised or was copied in
    /// without its lookup.
    /// </summary>
    private void EnsureInit()
    {
        if (modifiedCoordIndices == null || coordData == null || originalCoordData == null)
        {
            Init();
            return;
        }
        if (entryLookup == null)
        {
            entryLookup = new Dictionary<int, int>();
            for (int i = 0; i < numModifiedCoords; i++)
            {
                entryLookup[modifiedCoordIndices[i]] = i;
            }
        }
    }

    /// <summary>
    /// Starts over for the given chunk, forgetting every entry.
    /// </summary>
    public void SetForChunk(in int newChunkId)
    {
        EnsureInit();
        chunkId = newChunkId;
        numModifiedCoords = 0;
        madeChanges = false;
        entryLookup.Clear();
    }

    /// <summary>
    /// Index of a world voxel within its chunk: x + y*30 + z*900 relative to the chunk's corner.
    /// </summary>
    public int GetIndex(in int x, in int y, in int z)
    {
        VoxelManager.GetChunkAndIndex(in x, in y, in z, out int _, out int coordIndex);
        return coordIndex;
    }

    /// <summary>
    /// The pending state of a voxel of this chunk. On first access it is read from the committed
    /// changes and the terrain data, before the entry is registered, so reads that look at the
    /// pending entries meanwhile don't see a blank one.
    /// </summary>
    public ref ModifiedCoordData GetOrAdd(int coordIndex)
    {
        EnsureInit();
        if (entryLookup.TryGetValue(coordIndex, out int entry))
        {
            return ref coordData[entry];
        }
        VoxelManager.GetCoord(in chunkId, in coordIndex, out int x, out int y, out int z);
        ModifiedCoordData current = new ModifiedCoordData();
        AppliedVoxelChanges.instance.GetVoxelData(in x, in y, in z, ref current);
        // The read above may have re-entered this chunk for the same voxel.
        if (entryLookup.TryGetValue(coordIndex, out entry))
        {
            return ref coordData[entry];
        }
        if (numModifiedCoords >= modifiedCoordIndices.Length)
        {
            int newLength = Math.Max(16, modifiedCoordIndices.Length * 2);
            Array.Resize(ref modifiedCoordIndices, newLength);
            Array.Resize(ref coordData, newLength);
            Array.Resize(ref originalCoordData, newLength);
        }
        entry = numModifiedCoords++;
        modifiedCoordIndices[entry] = coordIndex;
        coordData[entry] = current;
        originalCoordData[entry] = current;
        entryLookup[coordIndex] = entry;
        return ref coordData[entry];
    }

    /// <summary>
    /// Makes sure the voxel's current state is held here, so later reads in this buffer see the
    /// same value.
    /// </summary>
    public void CacheForCoord(in int x, in int y, in int z)
    {
        GetOrAdd(GetIndex(in x, in y, in z));
    }

    /// <summary>
    /// Deep copy, so the two sim buffers never share arrays.
    /// </summary>
    public void CopyFrom(in ChunkPendingVoxelChanges src)
    {
        chunkId = src.chunkId;
        numModifiedCoords = src.numModifiedCoords;
        madeChanges = src.madeChanges;
        int length = src.modifiedCoordIndices != null ? src.modifiedCoordIndices.Length : 0;
        if (modifiedCoordIndices == null || modifiedCoordIndices.Length != length)
        {
            modifiedCoordIndices = new int[length];
            coordData = new ModifiedCoordData[length];
            originalCoordData = new ModifiedCoordData[length];
        }
        if (length > 0)
        {
            Array.Copy(src.modifiedCoordIndices, modifiedCoordIndices, length);
            Array.Copy(src.coordData, coordData, length);
            Array.Copy(src.originalCoordData, originalCoordData, length);
        }
        if (entryLookup == null)
        {
            entryLookup = new Dictionary<int, int>();
        }
        entryLookup.Clear();
        for (int i = 0; i < numModifiedCoords; i++)
        {
            entryLookup[modifiedCoordIndices[i]] = i;
        }
    }

    private static bool Differs(in ModifiedCoordData a, in ModifiedCoordData b)
    {
        if (a.IsEmpty() && b.IsEmpty())
        {
            return false;
        }
        return a.curVoxType != b.curVoxType || a.integrity != b.integrity;
    }

    /// <summary>
    /// Commits every changed voxel into the level's applied changes; the entries stay, so the
    /// chunk still reads the same until it is reused for new edits.
    /// </summary>
    public void Apply()
    {
        if (!madeChanges || numModifiedCoords == 0)
        {
            return;
        }
        AppliedChunkDataChanges applied = null;
        for (int i = 0; i < numModifiedCoords; i++)
        {
            if (!Differs(in coordData[i], in originalCoordData[i]))
            {
                continue;
            }
            if (applied == null)
            {
                applied = AppliedVoxelChanges.instance.GetChunkData(in chunkId);
            }
            applied.Add(in modifiedCoordIndices[i], in coordData[i]);
            originalCoordData[i] = coordData[i];
        }
        madeChanges = false;
    }

    /// <summary>
    /// Writes the pending state of every entry into the chunk's matrix array: the material byte,
    /// or the empty byte for a dug out voxel.
    /// </summary>
    public void ApplyToMatrixArray(ref byte[] matrixArray)
    {
        if (matrixArray == null)
        {
            return;
        }
        for (int i = 0; i < numModifiedCoords; i++)
        {
            int index = modifiedCoordIndices[i];
            if (index < 0 || index >= matrixArray.Length)
            {
                continue;
            }
            ref ModifiedCoordData data = ref coordData[i];
            matrixArray[index] = data.IsEmpty() ? Voxeland5.Data.emptyByte : (byte)data.curVoxType;
        }
    }
}
