using System;
using System.Collections.Generic;

/// <summary>
/// The committed terrain changes of one 30^3 chunk, by index within the chunk (x + y*30 + z*900):
/// clearedVoxels holds the voxels dug out, modifiedVoxels the voxels that are still solid but were
/// damaged or filled in. A voxel is in at most one of the two.
/// </summary>
[Serializable]
public class AppliedChunkDataChanges
{
    public VoxelRangeSet clearedVoxels = new VoxelRangeSet();
    public Dictionary<int, ModifiedCoordData> modifiedVoxels = new Dictionary<int, ModifiedCoordData>();

    /// <summary>
    /// Records the new state of one voxel: an empty one joins the cleared set, a solid one is
    /// stored with its type and integrity and leaves the cleared set (refilled holes).
    /// </summary>
    public void Add(in int index, in ModifiedCoordData data)
    {
        if (data.IsEmpty())
        {
            clearedVoxels.Add(index);
            modifiedVoxels.Remove(index);
        }
        else
        {
            clearedVoxels.Remove(index);
            modifiedVoxels[index] = data;
        }
    }

    public void Clear()
    {
        clearedVoxels.Clear();
        modifiedVoxels.Clear();
    }

    public bool HasClearedVoxel(in int index)
    {
        return clearedVoxels.Contains(index);
    }

    /// <summary>
    /// Writes the material byte of every stored solid voxel into the chunk's matrix array and
    /// tells whether any byte changed.
    /// </summary>
    public bool WriteFilledVoxels(ref byte[] matArray)
    {
        bool changed = false;
        if (matArray == null)
        {
            return false;
        }
        foreach (KeyValuePair<int, ModifiedCoordData> kvp in modifiedVoxels)
        {
            if (kvp.Value.curVoxType < 0 || kvp.Key < 0 || kvp.Key >= matArray.Length)
            {
                continue;
            }
            byte newByte = (byte)kvp.Value.curVoxType;
            if (matArray[kvp.Key] != newByte)
            {
                matArray[kvp.Key] = newByte;
                changed = true;
            }
        }
        return changed;
    }
}
