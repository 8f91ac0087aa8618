using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Voxeland5;

/// <summary>
/// Holds every terrain change made this level, keyed by chunk id, and writes it to or reads it from
/// the save state.
/// </summary>
[Serializable]
public class AppliedVoxelChanges
{
    public int OrePerVoxelIntegrity { get; private set; }
    
    public static AppliedVoxelChanges instance { get => GameState.instance.voxelChanges; }
    
    public Dictionary<int, AppliedChunkDataChanges> modifiedChunks = new Dictionary<int, AppliedChunkDataChanges>();

    public int originalTick;
    
    public void SetOrePerVoxel(int integrity)
    {
        OrePerVoxelIntegrity = integrity;
    }

    /// <summary>
    /// Save layout per modified voxel: one header byte (low six bits are the material index, top
    /// two bits the integrity byte count), two id bytes little-endian, then one or two integrity
    /// bytes.
    /// </summary>
    public void SaveDigState(SaveState saveState)
    {
        var noDestroyFlags = FlowManager.instance.curLevel.biome.GetUnbreakableFlags();
        // Pending changes are flushed first so the saved dictionary includes edits made since the
        // last apply.
        PendingVoxelChanges.instance.Apply();
        saveState.voxeland.chunkData.Clear();
        foreach (KeyValuePair<int, AppliedChunkDataChanges> kvp in modifiedChunks)
        {
            AppliedChunkDataChanges chunkData = kvp.Value;
            SaveState.VoxelandSaveInfo.ChunkData saveChunkData = new SaveState.VoxelandSaveInfo.ChunkData { chunkId = kvp.Key };
            saveChunkData.clearRanges.AddRange(chunkData.clearedVoxels.ranges);
            
            foreach (KeyValuePair<int, ModifiedCoordData> kvp2 in chunkData.modifiedVoxels)
            {
                if (kvp2.Value.curVoxType < 0)
                {
                    //dont save the integrity and type if it was removed by the player
                    //(aka it was dug out but modified via opening doors/mining ore)
                    if (chunkData.HasClearedVoxel(kvp2.Key))
                        continue;
                }
                else if (noDestroyFlags[kvp2.Value.curVoxType])
                {
                    continue; //that block isn't destroyable, don't save it
                }
                // Example: type 5 with integrity 300 saves as 0x85, id low, id high, 0x2C, 0x01.
                var bytes = saveChunkData.modBytes;
                int fullIntegrity = kvp2.Value.integrity;
                // Two bytes cover integrity up to 65535; higher bits are dropped by the loop
                // below.
                byte numIntegrityBytes = (byte)(fullIntegrity <= 255 ? 1 : 2);
                
                // Material index must fit in six bits (0..63) or it overlaps the byte-count bits
                // and loads as a different count.
                byte newByte = (byte)((kvp2.Value.curVoxType & 0xff) + (numIntegrityBytes << 6));
                bytes.Add(newByte);
                
                bytes.Add((byte)(kvp2.Key&0xff)); //first part of id
                bytes.Add((byte)((kvp2.Key>>8)&0xff)); //second part of id
                
                for (int i = 0; i < numIntegrityBytes; i++)
                {
                    newByte = (byte)((fullIntegrity >> (8*i)) & 0xff);
                    bytes.Add(newByte);
                }
            }
            
            saveState.voxeland.chunkData.Add(saveChunkData);
        }
    }
    
    /// <summary>
    /// Rebuilds modifiedChunks from the save, replays the changes into the Voxeland data and
    /// refreshes occlusion; a null chunk list is replaced by an empty one and nothing else loads.
    /// </summary>
    public void LoadVoxelStateFromSave(SaveState saveState)
    {
        if (saveState.voxeland.chunkData == null)
        {
            saveState.voxeland.chunkData = new List<SaveState.VoxelandSaveInfo.ChunkData>();
            return;
        }
        // Saves older than format 4 keep only clear ranges; their modBytes are not parsed.
        bool usesNewProceduralVoxelState = SaveState.curSaveFormatVersion >= 4;
        var biome = FlowManager.instance.curLevel.biome;
        this.modifiedChunks.Clear();
        
        ref var compressedVoxData = ref VoxelManager.instance.compressedVoxData;
        ref var occlusionCalcData = ref VoxelManager.instance.occlusionData;
        Matrix3<byte> mat = null;

        foreach (SaveState.VoxelandSaveInfo.ChunkData saveChunkData in saveState.voxeland.chunkData)
        {
            AppliedChunkDataChanges chunkData = new AppliedChunkDataChanges();
            
            chunkData.clearedVoxels.ranges.AddRange(saveChunkData.clearRanges);
            // Occlusion is updated per chunk here and rebuilt once for all chunks after the loop.
            occlusionCalcData.UpdateOcclusionForDigRange(compressedVoxData.ConvertChunkIdToColumnArrayIndex(in saveChunkData.chunkId), chunkData.clearedVoxels.ranges);
            if (usesNewProceduralVoxelState)
            {
                int cI = 0;
                int byteCount = saveChunkData.modBytes?.Count ?? 0;
                while (cI < byteCount)
                {
                    int fullByte = saveChunkData.modBytes[cI++];
                    int extraByteCount = fullByte>>6;
                    int curVoxelTypeVal = fullByte&0b111111;
                    var curVoxelType = biome.GetMaterialForIndex(curVoxelTypeVal);
                    // Needs two id bytes plus the integrity bytes still unread; a truncated record
                    // stops parsing this chunk but keeps earlier records.
                    if (byteCount < cI+extraByteCount+2)
                    {
                        Debug.LogError(string.Format("Ran out of bytes to read when reading {0}+ bytes for {1} at {2}/{3}", extraByteCount, saveChunkData.chunkId, cI, byteCount));
                        break;
                    }
                    // Relative index is little-endian, matching the save order.
                    int relativeIndex = (saveChunkData.modBytes[cI++])+((saveChunkData.modBytes[cI++])<<8);
                    int integrity = 0;
                    int newByte;
                    for (int i = 0; i < extraByteCount; i++)
                    {
                        newByte = ((saveChunkData.modBytes[cI++]) << (i*8));
                        integrity += newByte;
                    }
                    if (curVoxelType != null && curVoxelType.IsUnbreakable()) //just don't add it if it was unbreakable - something changed and this shouldn't have been saved
                        continue;
                    chunkData.modifiedVoxels[relativeIndex] = new ModifiedCoordData()
                    {
                        curVoxType = curVoxelTypeVal,
                        integrity = integrity,
                    };
                    //set those cracks up so they show up immediately when we start the level
                    VoxelManager.GetCoord(in saveChunkData.chunkId, in relativeIndex, out var x, out var y, out var z);
                    var voxelCoords = new Vector3Int(x, y, z);
                    VoxelManager.instance.cracksManager.SetCracks(voxelCoords, integrity, curVoxelType);
                }
            }

            if (saveChunkData.modBytes == null)
            {
                Debug.LogError(string.Format("Initializing modBytes {0}", usesNewProceduralVoxelState));
                saveChunkData.modBytes = new List<byte>();
            }

            if (saveChunkData.clearRanges.Count > 0 || chunkData.modifiedVoxels.Count > 0)
            {
                if (mat == null)
                {
                    // One 30x30x30 buffer is created lazily and reused for every chunk that has
                    // changes.
                    mat = new Matrix3<byte>(0,0,0,30,30,30);
                }
                LoadAllVoxelChangesForChunk(saveChunkData.chunkId, ref chunkData, ref mat);
            }

            modifiedChunks[saveChunkData.chunkId] = chunkData;
        }
        VoxelManager.instance.occlusionData.RebuildAllModifiedChunks();
    }

    /// <summary>
    /// Writes the stored fills and clears of one chunk into its 30^3 matrix and pushes it into the
    /// main Voxeland, refreshing meshes within the chunk bounds.
    /// </summary>
    private void LoadAllVoxelChangesForChunk(in int chunkId, ref AppliedChunkDataChanges newChunkData, ref Matrix3<byte> mat)
    {
        var voxeland = VoxelManager.instance.mainBiome.voxeland; //HACK assumes all the cleared voxels were in one biome and that we destroy them all on the main voxeland
        
        var voxOffsetY = VoxelManager.instance.voxOffset.y; //HACK don't actually know what this is for, but it's SOMETHING voxeland-related, it's definitely resetting these values and must be what calculates the offset within voxeland functions
        var updatedMatrixIndices = new Dictionary<int, byte>();
        
        VoxelManager.GetChunkPosFromId(in chunkId, out int matXOffset, out int matYOffset, out int matZOffset);
        var matOffset = new Vector3Int(matXOffset, matYOffset, matZOffset);
        // Chunks span 30 voxels per axis, so the inclusive max is offset plus 29.
        var chunkMatMax = matOffset + 29*Vector3Int.one;
        VoxelManager.instance.compressedVoxData.GetMatData(chunkId, ref mat);
        
        updatedMatrixIndices.Clear();

        //clearedVoxels/voxels in Voxeland also use some chunk system, but with 32^3 instead of 30^3 and split up by other biome bounds,
        //just assume that they match 1:1 with the 30^3 chunks, dont check for anything else because we want that functionality eliminated anyway
        var hasChanges = newChunkData.WriteFilledVoxels(ref mat.array);
        var clearRanges = newChunkData.clearedVoxels.ranges;
        for (int rangeI = 0; rangeI < clearRanges.Count; rangeI++)
        {
            var range = clearRanges[rangeI];
            // A range packs the start index above bit 15 and the count in the low 15 bits; the
            // loop is inclusive, so count 0 still clears the start voxel.
            var count = range & 32767;
            var start = range >> 15;

            for (int i = (int)start, e = (int)(start + count); i <= e; i++)
            {
                VoxelManager.GetCoord(in chunkId, in i, out var x, out var y, out var z);
                // Indices outside this chunk's bounds are skipped.
                if (x >= matOffset.x&& x<=chunkMatMax.x && y >= matOffset.y&& y<=chunkMatMax.y && z >= matOffset.z&& z<=chunkMatMax.z)
                {
                    // Y is moved into Voxeland's space after the bounds check, which used world y.
                    y -= voxOffsetY;
                    mat[x, y, z] = Voxeland5.Data.emptyByte;
                    hasChanges = true;
                }
            }
        }
        //https://voxeland5.com/docs/terrain.html#refresh-region
        //if we have changes, update the matrix & modify the mesh/edges from either side
        if (hasChanges)
        {
            var offsetMin = new Vector3Int(matXOffset, matYOffset - voxOffsetY, matZOffset);
            var offsetMax = new Vector3Int(offsetMin.x+29, offsetMin.y+29, offsetMin.z+29);
            if (voxeland.data != null)
            {
                var cutMat = new Matrix3<byte>(offsetMin.x, offsetMin.y, offsetMin.z, 30, 30, 30, mat.array);
                voxeland.data.SetMatrix(cutMat);
                voxeland.RefreshWithinBounds(offsetMin, offsetMax);
            }
        }
    }
    
    /// <summary>
    /// Returns the chunk's diff, creating and registering an empty one on first access.
    /// </summary>
    public AppliedChunkDataChanges GetChunkData(in int chunkIndex)
    {
        if (modifiedChunks.TryGetValue(chunkIndex, out AppliedChunkDataChanges dat))
        {
            return dat;   
        }
        //it doesn't exist, create it fresh and empty
        //since we don't change some voxels more than once like TryDig and the player can ONLY do that in outdoor
        //area in the middle of a level, where the background doesn't move or change form at all,
        //we never have to destory/create these diffs and can just keep the json clean by not adding them at all unless they happen
        var diff = new AppliedChunkDataChanges();
        modifiedChunks[chunkIndex] = diff;
        return diff;
    }
    
    /// <summary>
    /// Fills are written before clears, so a voxel that is both ends up empty.
    /// </summary>
    public void ApplyModificationsToChunkMatrix(in int chunkId, ref Byte[] matArray)
    {
        if (!modifiedChunks.TryGetValue(chunkId, out AppliedChunkDataChanges dat))
        {
            return;
        }
        dat.WriteFilledVoxels(ref matArray);
        dat.clearedVoxels.ApplyToArray(Voxeland5.Data.emptyByte, ref matArray);
    }
    
    /// <summary>
    /// Resolution order: cleared voxel, then stored modification, then the starting value from
    /// terrain data; empty reads as type -1 with integrity 0.
    /// </summary>
    public void GetVoxelData(in int x, in int y, in int z, ref ModifiedCoordData data)
    {
        VoxelManager.GetChunkAndIndex(in x, in y, in z, out var chunkId, out int index);
        if (modifiedChunks.TryGetValue(chunkId, out AppliedChunkDataChanges dat))
        {
            if (dat.HasClearedVoxel(index))
            {
                data.integrity = 0;
                data.curVoxType = -1;
                return;
            }
            if (dat.modifiedVoxels.TryGetValue(index, out ModifiedCoordData modifiedData))
            {
                data.curVoxType = modifiedData.curVoxType;
                data.integrity = modifiedData.integrity;
                return;
            }
        }
        
        //no integrity value was already stored, so read it from the voxeland data
        VoxelMaterial voxType = VoxelManager.instance.ReadVoxelTypeFromData(x, y, z);
        if (voxType == null)
        {
            data.integrity = 0;
            data.curVoxType = -1;
            return;
        }
        if (voxType.isOre)
        {
            data.integrity = OrePerVoxelIntegrity;
        }
        else if (voxType.minStartIntegrity<voxType.maxStartIntegrity)
        {
            //randomize it deterministically based on the position and level seed so it's the same for every client
            Random.InitState(new Vector3Int(x, y, z).GetHashCode()*73483 + GameState.instance.levelSeed);
            // Integer Random.Range excludes the max, so integrity runs from min to max - 1.
            data.integrity = Random.Range(voxType.minStartIntegrity, voxType.maxStartIntegrity);
        }
        else
        {
            data.integrity = voxType.minStartIntegrity;
        }

        //the voxel value we're saving is a reference to the biome definitions list! so it's sortof static data but the Voxeland5.BlockType[] has the same indices
        data.curVoxType = FlowManager.instance.curLevel.biome.GetIndexForMaterial(voxType);
    }
}
