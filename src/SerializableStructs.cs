/*
 * Buffers pending voxel edits per chunk before they are written to the world. A world coordinate
 * maps to a chunk id, which gets a slot in the parallel arrays modifiedChunks and chunkData; the
 * first numModifiedChunks slots are in use. Each slot then hands out a ModifiedCoordData by ref,
 * so TryDig, TryFill and callers of GetCoordStatus change the buffered record in place. Readers
 * can see pending state through CheckForVoxType and ApplyModificationsToChunkMatrix before Apply
 * pushes the used slots and frees them for reuse.
 */
using System;
using UnityEngine;

[Serializable]
public struct ModifiedCoordData
{
    public int integrity;
    public int curVoxType;
    /// <summary>
    /// Zero or negative integrity, or a negative type, both count as empty; TryDig sets the type to
    /// -1 when a voxel is dug out.
    /// </summary>
    public bool IsEmpty() => integrity <= 0 || curVoxType < 0;
}

[Serializable]
public class PendingVoxelChanges
{
    /// <summary>
    /// Has no storage of its own; it forwards to the field held by MachineManager.instance.
    /// </summary>
    public static PendingVoxelChanges instance => MachineManager.instance.pendingVoxelChanges;

    public int originalTick;
    /// <summary>
    /// Number of slots in use. The arrays can be longer than this because Apply resets the count
    /// without shrinking them, and slots past the count hold stale data.
    /// </summary>
    public int numModifiedChunks;
    public ChunkPendingVoxelChanges[] chunkData = Array.Empty<ChunkPendingVoxelChanges>();
    // Each modified chunk should be added exactly once.
    public int[] modifiedChunks = Array.Empty<int>();

    /// <summary>
    /// Creates the chunk slot and the coordinate entry if they are missing, so even a pure read
    /// registers the chunk as modified.
    /// </summary>
    public ref ModifiedCoordData GetCoordStatus(in Vector3Int coord)
    {
        int chunkId = VoxelManager.GetChunkId(in coord.x, in coord.y, in coord.z);
        int chunkIndex = GetOrCreateIndexForChunk(in chunkId);
        ref ChunkPendingVoxelChanges chunkData = ref this.chunkData[chunkIndex];
        return ref chunkData.GetOrAdd(chunkData.GetIndex(in coord.x, in coord.y, in coord.z));
    }

    public ref ModifiedCoordData GetCoordStatus(in int x, in int y, in int z)
    {
        int chunkId = VoxelManager.GetChunkId(in x, in y, in z);
        int chunkIndex = GetOrCreateIndexForChunk(in chunkId);
        ref ChunkPendingVoxelChanges chunkData = ref this.chunkData[chunkIndex];
        return ref chunkData.GetOrAdd(chunkData.GetIndex(in x, in y, in z));
    }

    /// <summary>
    /// Returns true when the voxel ends up empty, was already empty, or has an unknown type (an
    /// error is logged). Returns false when tier or hardness blocks the dig, or when the voxel
    /// survives. Example: a non-ore voxel with integrity 5 dug at strength 3 drops to 2 and returns
    /// false with 0 resources; the next dig takes it to -1, which is clamped to 0 and returns true.
    /// </summary>
    public bool TryDig(in Vector3Int coord, int digStrength, int miningTier, out int numResourcesTaken, bool takeChunk = false)
    {
        numResourcesTaken = 0;
        int chunkId = VoxelManager.GetChunkId(in coord.x, in coord.y, in coord.z);
        int chunkIndex = GetOrCreateIndexForChunk(in chunkId);
        ref ChunkPendingVoxelChanges chunkData = ref this.chunkData[chunkIndex];
        int indexInChunk = chunkData.GetIndex(in coord.x, in coord.y, in coord.z);
        ref ModifiedCoordData coordVal = ref chunkData.GetOrAdd(indexInChunk);
        if (coordVal.curVoxType < 0) // empty already
        {
            return true;
        }
        VoxelMaterial vm = VoxelManager.GetVoxMatFromBiomeIndex(coordVal.curVoxType);
        if (vm == null)
        {
            Debug.LogError($"Reading invalid voxel type {coordVal.curVoxType}");
            return true;
        }
        // Ore needs a valid id to face the tier check. A voxel flagged isOre without an id goes
        // through the hardness check instead, yet still loses only 1 integrity per hit.
        bool isOre = vm.isOre && vm.oreTypeUniqueId != -1;
        if (isOre && SaveState.GetResInfoFromId(vm.oreTypeUniqueId).miningTierRequired > miningTier)
        {
            return false;
        }
        if (!isOre && VoxelManager.instance.GetAdjustedVoxelHardness(in coord, vm.minBreakStrength) > digStrength)
        {
            return false; // cannot dig this particular voxel type with this tool
        }
        int originalIntegrity = coordVal.integrity;
        chunkData.madeChanges = true;
        // Ore loses 1 per hit, or chunkDepletion on a bulk harvest; other materials lose the full
        // dig strength.
        int decAmt = vm.isOre ? 1 : digStrength;
        if (takeChunk && vm.isOre)
        {
            decAmt = vm.chunkDepletion;
        }
        // mineAmt is taken before infinite ore sets decAmt to 0, so infinite ore still yields
        // resources. Example: ore with integrity 3 hit normally gives mineAmt 1.
        int mineAmt = Math.Min(decAmt, originalIntegrity);
        if (vm.isOre && GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.World_InfiniteOre))
        {
            decAmt = 0; // infinite ore: mining never depletes it
        }
        coordVal.integrity -= decAmt;
        bool newlyEmpty = coordVal.integrity <= 0;
        if (newlyEmpty)
        {
            coordVal.integrity = 0;
            coordVal.curVoxType = -1;
            VoxelManager.instance.compressedVoxData.UpdateOcclusionForDig(in chunkId, in indexInChunk);
            MachineManager.instance.modifiedGridChunks.Add(chunkId);
        }
        if (takeChunk)
        {
            // bulk harvest removes the entire chunk at once
            numResourcesTaken = 1; // 1 for the entire thing (ores are always volume 1).
        }
        else if (isOre)
        {
            // voxel mining only removes decAmt
            numResourcesTaken = mineAmt;
        }
        else if (newlyEmpty)
        {
            // one dug voxel
            numResourcesTaken = vm.oreTypeUniqueId == -1 ? 0 : 1;
        }
        return newlyEmpty;
    }

    /// <summary>
    /// Only fills empty coordinates with a material known to the biome. Integrity 1 means one
    /// successful dig of strength 1 or more empties the voxel again.
    /// </summary>
    public bool TryFill(Vector3Int coord, byte fillVal)
    {
        if (fillVal == Voxeland5.Data.emptyByte)
        {
            return false; // that's not fill
        }
        int chunkId = VoxelManager.GetChunkId(in coord.x, in coord.y, in coord.z);
        int chunkIndex = GetOrCreateIndexForChunk(in chunkId);
        ref ChunkPendingVoxelChanges chunkData = ref this.chunkData[chunkIndex];
        ref ModifiedCoordData coordVal = ref chunkData.GetOrAdd(chunkData.GetIndex(in coord.x, in coord.y, in coord.z));
        if (coordVal.curVoxType >= 0) // occupied already
        {
            return false;
        }
        int matType = fillVal;
        VoxelMaterial existenceChecker = VoxelManager.GetVoxMatFromBiomeIndex(matType);
        if (existenceChecker == null) // Also validates tile index
        {
            return false;
        }
        chunkData.madeChanges = true;
        coordVal.integrity = 1; // one building product for now, buildable voxels don't yet harvest anything.
        coordVal.curVoxType = fillVal;
        MachineManager.instance.modifiedGridChunks.Add(chunkId);
        return true;
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Resizes chunkData to the source length and Inits any new slots. It then copies every slot,
    /// including those past numModifiedChunks.
    /// </summary>
    public void CopyFrom(in PendingVoxelChanges src)
    {
        originalTick = src.originalTick;
        numModifiedChunks = src.numModifiedChunks;
        if (chunkData.Length != src.chunkData.Length)
        {
            int start = chunkData.Length;
            Array.Resize(ref chunkData, src.chunkData.Length);
            for (int i = start; i < chunkData.Length; i++)
            {
                chunkData[i].Init();
            }
        }
        for (int i = 0; i < chunkData.Length; i++)
        {
            chunkData[i].CopyFrom(in src.chunkData[i]);
        }
        WELVEREL_Utils.CopySimpleStructArray(ref modifiedChunks, in src.modifiedChunks);
    }
    // Does not reset the changes, since we may apply the prev frame's but not this frame.
    public void Apply()
    {
        if (numModifiedChunks == 0)
        {
            return;
        }

        // Only the slots in use are applied; stale slots past the count are ignored.
        for (int i = 0; i < numModifiedChunks; i++)
        {
            chunkData[i].Apply();
        }
        // modifiedChunks entries stay in place, but the lookups stop at the count, so
        // GetOrCreateIndexForChunk overwrites these slots through SetForChunk.
        numModifiedChunks = 0; // Allow new edits.
    }
    /// <summary>
    /// Returns true whenever the coordinate has a pending record. voxType stays emptyByte when
    /// integrity is 0, so dug voxels read as empty. False means no pending change exists and the
    /// stored data applies.
    /// </summary>
    public bool CheckForVoxType(in int chunkId, in int coordIndex, out byte voxType)
    {
        voxType = Voxeland5.Data.emptyByte;
        for (int i = 0; i < numModifiedChunks; i++)
        {
            if (modifiedChunks[i] == chunkId)
            {
                ref ChunkPendingVoxelChanges cpvc = ref chunkData[i];
                for (int j = 0; j < cpvc.numModifiedCoords; j++)
                {
                    if (cpvc.modifiedCoordIndices[j] == coordIndex)
                    {
                        // no return on empty or material 0
                        if (cpvc.coordData[j].integrity > 0)
                        {
                            voxType = (byte)cpvc.coordData[j].curVoxType;
                        }
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public void CacheForCoord(in Vector3Int pos) => CacheForCoord(in pos.x, in pos.y, in pos.z);

    // Check if this chunk id was modified in the pending matrix.
    // Note that if it was modified yet ends up that it wasn't really modified
    // at the end of the day, it's just some unused memory.
    public void ApplyModificationsToChunkMatrix(in int chunkId, ref byte[] matrixArray)
    {
        // A negative index means the chunk has no pending edits, so the array is left untouched.
        int idx = CheckIndexForChunk(chunkId);
        if (idx < 0)
        {
            return;
        }
        chunkData[idx].ApplyToMatrixArray(ref matrixArray);
    }

    public int CheckIndexForChunk(in int chunkId)
    {
        for (int i = 0; i < numModifiedChunks; i++)
        {
            if (modifiedChunks[i] == chunkId)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Linear search over the slots in use. On a miss it appends a slot, growing both arrays by one
    /// element only when they are full. Example: with count 2 and length 2, the arrays resize to 3,
    /// slot 2 is Init'd, 2 is returned and the count becomes 3. Reused slots get SetForChunk but no
    /// second Init.
    /// </summary>
    public int GetOrCreateIndexForChunk(in int chunkId)
    {
        for (int i = 0; i < numModifiedChunks; i++)
        {
            if (modifiedChunks[i] == chunkId)
            {
                return i;
            }
        }

        if (numModifiedChunks >= modifiedChunks.Length)
        {
            Array.Resize(ref modifiedChunks, numModifiedChunks + 1);
            Array.Resize(ref chunkData, numModifiedChunks + 1);
            chunkData[numModifiedChunks].Init();
        }
        modifiedChunks[numModifiedChunks] = chunkId;
        chunkData[numModifiedChunks].SetForChunk(chunkId);
        return numModifiedChunks++;
    }

    /// <summary>
    /// Ensures the chunk has a slot before delegating, so caching also marks the chunk as modified.
    /// </summary>
    public void CacheForCoord(in int x, in int y, in int z)
    {
        int chunkId = VoxelManager.GetChunkId(in x, in y, in z);
        int chunkIndex = GetOrCreateIndexForChunk(in chunkId);
        chunkData[chunkIndex].CacheForCoord(in x, in y, in z);
    }
}
