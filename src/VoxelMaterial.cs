/*
 * Editor-created asset describing one voxel terrain material: its starting health range, break
 * threshold, ore harvesting and depletion, sound, lightning conductivity and the Voxeland block
 * type it maps to.
 */
using System;
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(menuName = "Voxel Terrain/Voxel Material", fileName = "VoxelMaterial_")]
public class VoxelMaterial : ScriptableObject
{
    /// <summary>
    /// This field is not serialized, so it is not saved with the asset and must be assigned at
    /// runtime.
    /// </summary>
    [TooltipAttribute("Name Showed in Game")]
    [NonSerialized]
    public string displayName;

    [TooltipAttribute("Hash for Name Showed in Game")]
    public string displayNameHash;
    
    /// <summary>
    /// This defaults to -1 and is read-only in the inspector, so code sets it rather than the
    /// editor.
    /// </summary>
    [ReadOnlyAttribute]
    public int uniqueId = -1;
    
    [TooltipAttribute("Harvests per hit if true, Harvests on destruction if false")]
    public bool isOre;
    
    [ReadOnlyAttribute]
    public int oreTypeUniqueId = -1;
    
    [TooltipAttribute("How much each chunk depletes the resource")]
    public int chunkDepletion;

    [ReadOnlyAttribute]
    public int chunkTypeUniqueId = -1;
    
    [TooltipAttribute("Minimum Initial Health of Voxel")]
    public int minStartIntegrity;
    
    [TooltipAttribute("Maximum Initial Health of Voxel")]
    public int maxStartIntegrity;
    
    [TooltipAttribute("Minimum Required Strength to Damage Voxel Health")]
    public int minBreakStrength;

    [TooltipAttribute("Display Name is Shown in the inspector when the player looks at this voxel type if true, else shows nothing")]
    public bool hiddenFromInspector;

    [HeaderAttribute("Audio")]
    [TooltipAttribute("What this material sounds like when walked over or impacted")]
    public SoundType soundType;
    
    [TooltipAttribute("Whether or not this voxel can be hit by lightning")]
    public bool isConductive;

    /// <summary>
    /// Like displayName, this field is not serialized and is filled only at runtime.
    /// </summary>
    [NonSerialized]
    public Texture2D heightMap;
    public Voxeland5.BlockType type;

    /// <summary>
    /// Any minBreakStrength above 9000 counts as unbreakable. For example, 9001 is unbreakable and
    /// 9000 is not.
    /// </summary>
    public bool IsUnbreakable()
    {
        return minBreakStrength > 9000;
    }
}
