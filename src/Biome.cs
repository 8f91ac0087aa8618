/*
 * Ties one terrain region to its assets and its Voxeland terrain. The biome definition and
 * compressed voxel data are fetched lazily from the AddressablesManager and cached, while the
 * voxeland reference is assigned from outside through its property. On enable, and from the
 * context menu, the definition's material, texture-array sheets and per-index block types are
 * copied into that terrain. In the editor it draws its volume and, when a VoxelManager exists,
 * each of its biome bounds coloured by border type. Biomes sort by scene name, then by
 * cachedSortOrder within a scene.
 */
using System;
using UnityEngine;
using Voxeland5;

public class Biome : MonoBehaviour, IComparable<Biome>
{
    /// <summary>
    /// Width and depth (terrainSize) and height (terrainHeight) of the wire cube drawn in
    /// OnDrawGizmosSelected, with the transform position as its minimum corner.
    /// </summary>
    public int terrainSize = 300;
    public int terrainHeight = 100;

    /// <summary>
    /// Tie-breaker in CompareTo for biomes in the same scene, where lower values sort first.
    /// </summary>
    public int cachedSortOrder = -1;

    public bool isNonCsgLevel;

    /// <summary>
    /// Each flag hides the gizmo cubes of one border type: interior, external and overlap.
    /// </summary>
    public bool showInterior = true;
    public bool showExterior = true;
    public bool showOverlap = true;

    public UnityEngine.AddressableAssets.AssetReference biomeDefRef;
    public UnityEngine.AddressableAssets.AssetReference voxDataRef;

    private CompressedVoxelData cachedVoxData;
    public CompressedVoxelData voxData
    {
        get
        {
            // The cache is only filled by a successful lookup, so a failed one logs and returns
            // null, and the next access tries again.
            if (cachedVoxData == null)
            {
                cachedVoxData = AddressablesManager.instance.GetLoadedAsset<CompressedVoxelData>(voxDataRef);
                if (cachedVoxData == null)
                {
                    Debug.LogError(string.Format("Couldn't find loaded vox data addressable '{0}', make sure its in the correct addressable group", cachedVoxData), gameObject);
                }
            }

            return cachedVoxData;
        }
    }

    private BiomeDefinition cachedBiome;

    public BiomeDefinition biome
    {
        get
        {
            if (cachedBiome == null)
            {
                cachedBiome = AddressablesManager.instance.GetLoadedAsset<BiomeDefinition>(biomeDefRef);
                if (cachedBiome == null)
                {
                    Debug.LogError(string.Format("Couldn't find loaded biome addressable '{0}', make sure its in the correct addressable group", cachedBiome), gameObject);
                }
            }

            return cachedBiome;
        }
    }

    private Voxeland _voxeland;
    
    public Voxeland voxeland { get { return _voxeland; } set { _voxeland = value; } }

    [Header("Relax Settings")]
    public int relaxIterations = 2;
    public float relaxStrength = 1.5f;

    /// <summary>
    /// Does nothing until both voxeland and the biome definition resolve, so a voxeland assigned
    /// after enabling needs another call.
    /// </summary>
    private void OnEnable()
    {
        ApplyMaterialsToVoxeland();
    }

    private void OnDrawGizmosSelected()
    {
        var oldColor = Gizmos.color;
        var cubeDims = new Vector3(this.terrainSize, this.terrainHeight, this.terrainSize);
        // The centre is position plus half the dimensions: for 300 by 100 by 300 it sits at +150,
        // +50, +150.
        Gizmos.DrawWireCube(this.transform.position + cubeDims * 0.5f, cubeDims);

        if (VoxelManager.instance != null)
        {
            foreach (var bound in VoxelManager.instance.biomeBounds)
            {
                if (bound.biome == this)
                {
                    switch (bound.borderType)
                    {
                        // The continue inside the switch skips to the next bound, so hidden border
                        // types draw nothing.
                        case BiomeBounds.BorderType.ExternalBorder: if (!this.showExterior) continue; Gizmos.color = new Color(1,0,0,0.5f); break;
                        case BiomeBounds.BorderType.Interior: if (!this.showInterior) continue; Gizmos.color = new Color(0,0,1,0.5f); break;
                        case BiomeBounds.BorderType.OverlapBorder: if (!this.showOverlap) continue; Gizmos.color = new Color(0,1,0,0.5f); break;
                    }
                    // Bounds are inclusive, so the 0.6 padding keeps a one-voxel bound with min
                    // equal to max visible.
                    Gizmos.DrawCube((Vector3)(bound.min + bound.max) * 0.5f, (Vector3)(bound.max - bound.min) + Vector3.one*0.6f);
                }
            }
        }

        Gizmos.color = oldColor;
    }

    public int CompareTo(Biome other)
    {
        if (other.gameObject.scene != this.gameObject.scene)
        {
            return this.gameObject.scene.name.CompareTo(other.gameObject.scene.name);
        }
        return this.cachedSortOrder.CompareTo(other.cachedSortOrder);
    }

    [ContextMenu("Apply Materials To Voxeland")]
    public void ApplyVoxelandSettings()
    {
        if (voxeland == null || biome == null)
            return;

        voxeland.biome = this;

        voxeland.relaxIterations = relaxIterations;
        voxeland.relaxStrength = relaxStrength;
    }

    [ContextMenu("Apply Materials To Voxeland")]
    public void ApplyMaterialsToVoxeland()
    {
        if (voxeland == null || biome == null)
            return;

        voxeland.biome = this;

        voxeland.material = biome.matForVoxeland;

        voxeland.landTypes.mainTexArray = biome.mainTexArraySheet;
        voxeland.landTypes.bumpMapArray = biome.bumpTexArrSheet;
        voxeland.landTypes.emissionMapArray = biome.emissionTexArrSheet;

        // The array is reallocated only when its length differs, after which the loop covers every
        // material; null entries leave their slot as it was, which is null in a fresh array.
        if (voxeland.landTypes.array.Length != biome.materials.Count)
            voxeland.landTypes.array = new BlockType[biome.materials.Count];

        for (int i = 0; i < Math.Min(voxeland.landTypes.array.Length, biome.materials.Count); ++i)
        {
            if (biome.materials[i] == null) continue;
            voxeland.landTypes.array[i] = biome.materials[i].type;
        }

        //need to set these to NULL so we recreate them on a new in play mode copy
        voxeland.landTypes.mainTexArrDec = null;
        voxeland.landTypes.bumpTexArrDec = null;
        voxeland.landTypes.emissionTexArrDec = null;
        voxeland.landTypes.RefreshArrays(voxeland.material);
    }
}
