/*
 * A biome asset holding its name, border material, Voxeland material and texture-array sheets, an
 * ordered list of voxel materials and a fog profile. A material's position in that list is its
 * index and the byte stored for it, and the methods convert between materials, indices, bytes and
 * uniqueIds. Two lookups are cached in non-serialized fields built on first use: per-byte
 * unbreakable flags and a uniqueId-to-index dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NaughtyAttributes;
using UnityEngine;
using Voxeland5;
using Object = UnityEngine.Object;

[CreateAssetMenu(fileName = "BiomeDefinition_", menuName = "Voxel Terrain/Biome Definition")]
public class BiomeDefinition : ScriptableObject
{
    public string biomeName = "A Biome";

    public VoxelMaterial unbreakableBorderMaterial;
    
    public Material matForVoxeland;

    /// <summary>
    /// Not serialized; Biome copies the sheet fields below, not these, into the voxeland.
    /// </summary>
    [NonSerialized]
    public Texture2DArray mainTexArray;
    [NonSerialized]
    public Texture2DArray bumpTexArr;
    [NonSerialized]
    public Texture2DArray emissionTexArr;
    
    public Texture2DArray mainTexArraySheet;
    public Texture2DArray bumpTexArrSheet;
    public Texture2DArray emissionTexArrSheet;

    // this biome's block types (like stone, sand, underground mush...)
    [Space(10)]
    [ReorderableList]
    public List<VoxelMaterial> materials = new List<VoxelMaterial>();

    // some settings
    [Header("Fog Settings")]
    //should we really be getting the fog profile from the voxeland biome??
    public FogProfile fogProfile;

    /// <summary>
    /// Cache pls? from an array of which voxel materials should not be destroyed
    /// </summary>
    [NonSerialized]
    public bool[] unbreakableFlags;

    /// <summary>
    /// Builds the flags on first use, so a missing or short array is replaced before being
    /// returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool[] GetUnbreakableFlags()
    {
        EnsureUnbreakableFlags();
        return unbreakableFlags;
    }

    public void EnsureUnbreakableFlags(bool force = false)
    {
        // The table has one entry per byte value and starts all true, so any index past the list
        // counts as unbreakable; list slots take the material's own flag, with a null slot false.
        // With five materials, 5..255 stay true. Changes to the list show up only after a forced
        // rebuild.
        if (force || unbreakableFlags == null || unbreakableFlags.Length < 256)
        {
            //create flags
            unbreakableFlags = new bool[256];
            Array.Fill(unbreakableFlags, true);
            for (int i = 0; i < materials.Count; ++i)
            {
                unbreakableFlags[i] = materials[i] != null && materials[i].IsUnbreakable();
            }
        }
    }
    
    /// <summary>
    /// Cache pls? for GetIndexForMaterial for the dictionary
    /// </summary>
    [NonSerialized]
    private bool _didInitDictionary;

    /// <summary>
    /// Cache pls? for GetIndexForMaterial
    /// </summary>
    [NonSerialized]
    private Dictionary<int, int> _voxelMaterialsIndices;

    /// <summary>
    /// Null gives -1. The first call maps every listed uniqueId to its index; a miss falls back to
    /// IndexOf and caches its result, including -1 for a material not in the list.
    /// </summary>
    public int GetIndexForMaterial(VoxelMaterial vMat)
    {
        if (vMat == null)
            return -1;
        var id = vMat.uniqueId;
        if (!_didInitDictionary || _voxelMaterialsIndices == null)
        {
            _didInitDictionary = true;
            _voxelMaterialsIndices = new Dictionary<int, int>(materials.Count);
            for (int i = 0; i < materials.Count; i++)
            {
                _voxelMaterialsIndices.Add(materials[i].uniqueId, i);
            }
        }
        if (!_voxelMaterialsIndices.TryGetValue(id, out var cachedIndex))
        {
            cachedIndex = materials.IndexOf(vMat);
            _voxelMaterialsIndices.Add(id, cachedIndex);
        }
        return cachedIndex;
    }

    /// <summary>
    /// Null gives the empty byte, a listed material its index, and anything else maxByte.
    /// </summary>
    public byte GetByteForMaterial(VoxelMaterial vMat)
    {
        if (vMat == null)
            return Data.emptyByte;

        int id = GetIndexForMaterial(vMat);
        if (id >= 0)
        {
            return (byte) id;
        }
        return Data.maxByte;
    }

    /// <summary>
    /// Scans the list by uniqueId without the dictionary; -1 or lower gives the empty byte.
    /// </summary>
    public byte GetByteForMaterial(int vMatId)
    {
        if (vMatId <= -1)
            return Data.emptyByte;

        for (int i = 0; i < materials.Count; ++i)
        {
            var v = materials[i];
            if (v.uniqueId == vMatId)
            {
                return (byte) i;
            }
        }
        //can't find it? just make it one above empty
        return Data.maxByte;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VoxelMaterial GetMaterialForId(int uniqueId)
    {
        for (int i = 0; i < materials.Count; ++i)
        {
            var v = materials[i];
            if (v.uniqueId == uniqueId)
            {
                return materials[i];
            }
        }
        return null;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VoxelMaterial GetMaterialForByte(byte val)
    {
        // A byte can't be negative, so only the upper bound is checked.
        if (val < materials.Count)
            return materials[val];
        return null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public VoxelMaterial GetMaterialForIndex(int val)
    {
        // Unlike the byte version, negative indices such as -1 for an unknown material return null
        // too.
        if (val >= 0 && val < materials.Count)
            return materials[val];
        return null;
    }
}
