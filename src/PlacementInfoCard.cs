/*
 * Summarises a PlacementDefinition: UpdateInfo uses the counting helpers in this class to copy its
 * first non-null prefab, the number of non-null prefabs, its spawn flags and its voxel materials
 * into plain fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlacementInfoCard
{
    public GameObject pref;
    public string title;
    public int variants;
    public bool spawnObj;
    public bool spawnIgnoreProtected;
    public bool spawnVoxels;
    public bool voxMatFilters;
    public int numVoxMats;
    public VoxelMaterial[] voxMats;

    public int CountNonNull<T>(List<T> l){
        int count = 0;
        foreach(T item in l){
            if(item != null){count++;}
        }
        return count;
    }

    public int CountNonNullPrefabs(PrefabOption[] l){
        int count = 0;
        foreach(PrefabOption item in l){
            if(item.prefab != null){count++;}
        }
        return count;
    }

    /// <summary>
    /// Returns the index of the first option with a prefab, which equals the count of leading null
    /// entries; for [null, A, B] it returns 1, and it returns -1 when no option has a prefab.
    /// </summary>
    public int FirstPrefab(PrefabOption[] l){
        int count = 0;
        foreach(PrefabOption item in l){
            if(item.prefab == null){
                count++;
            }else{
                return count;
            }
        }
        return -1;
    }

    public void UpdateInfo(PlacementDefinition placementDefinition)
    {
        // With no usable prefab, only the title is cleared; every other field keeps its previous
        // value.
        if(CountNonNullPrefabs(placementDefinition.prefabOptions) == 0){title = "";return;}
        int first = FirstPrefab(placementDefinition.prefabOptions);
        pref = placementDefinition.prefabOptions[first].prefab;
        title = pref.name;
        variants = CountNonNullPrefabs(placementDefinition.prefabOptions);
        spawnObj = placementDefinition.spawnOnObjects;
        spawnIgnoreProtected = placementDefinition.ignoreNoSpawnZones;
        spawnVoxels = placementDefinition.spawnOnVoxels;
        voxMatFilters = placementDefinition.limitToMaterials;
        numVoxMats = CountNonNull(placementDefinition.voxelMaterials);
        voxMats = placementDefinition.voxelMaterials.ToArray();
    }

}
