/*
 * Applies terrain graphics settings to a Voxeland terrain. A ScriptableObject pairs high- and
 * low-quality terrain materials, and `VoxelandSettingsUpdater` listens to settings changes for
 * texture quality, anisotropy and mesh quality from `Start` until `OnDestroy`. A texture-quality
 * change sets the mip bias on the three texture arrays, may swap the terrain material, then runs
 * the anisotropy handler, which sets anisotropic levels and rebuilds the terrain.
 */
using Voxeland5;
using UnityEngine;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Collections;


[CreateAssetMenu(fileName = "VoxelandMaterialQualitySettingsData", menuName = "Voxel Terrain/Voxeland Material Quality SettingsData", order = 1)]
public class VoxelandMaterialQualitySettingsData : ScriptableObject
{
    [System.Serializable]
    public class VoxelandMaterialLookup
    {
        public Material highQualityMaterial;
        public Material lowQualityMaterial;
    }

    public VoxelandMaterialLookup[] materialLookup;

    /// <summary>
    /// With `high` true, finds the entry whose high-quality material is the source and returns its
    /// low-quality partner; with `high` false, does the reverse. Returns null when the source
    /// appears in no entry for that direction.
    /// </summary>
    public Material GetQualityMaterial(Material sourceMaterial, bool high)
    {
        for(int i = 0, count = materialLookup.Length; i < count; ++i)
        {
            if(high)
            {
                if(materialLookup[i].highQualityMaterial == sourceMaterial) return materialLookup[i].lowQualityMaterial;
            }
            else
            {
                if(materialLookup[i].lowQualityMaterial == sourceMaterial) return materialLookup[i].highQualityMaterial;
            }
        }

        return null;
    }
}

public class VoxelandSettingsUpdater : MonoBehaviour
{
    public Voxeland voxeland;
    public VoxelandMaterialQualitySettingsData materialQualitySettings;

    // Texture quality settings boil down to Mipmap Bias and Anisotropic filtering.
    private void Start() 
    {
        // These are registered as method groups, so the same methods can be unregistered in
        // `OnDestroy`.
        SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.TerrainTextureQuality, OnTerrainTextureQualityChanged);
        SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.AnisotropicTextures, OnAnisotropicTextureSettingChanged);
        SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.VoxelMeshQuality, OnVoxelMeshQualitySettingsChanged);
    }

    private void OnDestroy() 
    {
        SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.TerrainTextureQuality, OnTerrainTextureQualityChanged);
        SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.AnisotropicTextures, OnAnisotropicTextureSettingChanged);
        SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.VoxelMeshQuality, OnVoxelMeshQualitySettingsChanged);
    }

    public void OnTerrainTextureQualityChanged() 
    {
        // The value is matched by string against `terrainTextureQualityOptions` indices 0–3, which
        // map to mip biases 0, -2, -4 and -10. Options 0 and 1 also count as having a high-quality
        // material available. An unmatched string keeps bias 0 and no high-quality material.
        string terrainTextureQualityValue = SettingsMenu.GetStringSettingValue(SettingsOptions.TerrainTextureQuality);
        float mipBias = 0f;
        bool hasHighQualityMatAvailable = false;
        if(terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[0]) 
        {
            mipBias = 0f;
            hasHighQualityMatAvailable = true;
        }
        else if(terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[1])
        {
            mipBias = -2f;
            hasHighQualityMatAvailable = true;
        }
        else if (terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[2])
        {
            mipBias = -4f;
            hasHighQualityMatAvailable = false;
        }
        else if(terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[3])
        {
            mipBias = -10f;
            hasHighQualityMatAvailable = false;
        }

        voxeland.landTypes.mainTexArray.mipMapBias = mipBias;
        voxeland.landTypes.bumpMapArray.mipMapBias = mipBias;
        voxeland.landTypes.emissionMapArray.mipMapBias = mipBias;

        // The flag is inverted: when no high-quality material is available, the terrain's current
        // high-quality material is exchanged for its low-quality partner, and otherwise a
        // low-quality material is exchanged for its high-quality partner.
        Material altMaterial = materialQualitySettings.GetQualityMaterial(voxeland.material, !hasHighQualityMatAvailable);

        // The material changes only when the lookup found a partner that differs from the current
        // one.
        if (voxeland.material != altMaterial && altMaterial != null) {
            Debug.LogWarning("$$$ Applying new material to voxeland: " + altMaterial, this.gameObject );
            
            voxeland.material = altMaterial;

        }

        // Ends by running the anisotropy handler, which does the single `Rebuild` for this change.
        OnAnisotropicTextureSettingChanged();
    }
    
    public void OnAnisotropicTextureSettingChanged() 
    {
        string terrainTextureQualityValue = SettingsMenu.GetStringSettingValue(SettingsOptions.TerrainTextureQuality);
        bool shouldUseAnisotropy = SettingsMenu.GetBoolSettingValue(SettingsOptions.AnisotropicTextures);

        // Quality options 0–3 map to anisotropy 16, 8, 4 and 0. The level is used only when the
        // anisotropic setting is on; for example, option 1 with the setting off still gives 0.
        int anisotropy = 0;
        if(terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[0])
        {
            anisotropy = 16;
        }
        else if(terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[1])
        {
            anisotropy = 8;
        }
        else if (terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[2])
        {
            anisotropy = 4;
        }
        else if(terrainTextureQualityValue == SettingsMenu.terrainTextureQualityOptions[3])
        {
            anisotropy = 0;
        }

        voxeland.landTypes.mainTexArray.anisoLevel = shouldUseAnisotropy ? anisotropy : 0;
        voxeland.landTypes.bumpMapArray.anisoLevel = shouldUseAnisotropy ? anisotropy : 0;
        voxeland.landTypes.emissionMapArray.anisoLevel = shouldUseAnisotropy ? anisotropy : 0;
        // The terrain is rebuilt so the new texture settings take effect, and the settings menu is
        // told when an instance exists.
        voxeland.Rebuild();

        SettingsMenu settingsInstance = SettingsMenu.Instance();
        if( settingsInstance != null )
            settingsInstance.NotifyVoxelandIsRebuilding( voxeland );

    }

    /// <summary>
    /// Mesh quality has no parameters of its own here; it reruns the texture path, which reapplies
    /// textures and rebuilds the terrain.
    /// </summary>
    public void OnVoxelMeshQualitySettingsChanged() {
        OnTerrainTextureQualityChanged();
    }
}
