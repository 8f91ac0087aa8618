/*
 * Defines, as a project asset, which prefabs may be placed and under what conditions: which
 * surfaces they may sit on, and how each placed copy is rotated, scaled and offset. The inspector
 * layout is driven by NaughtyAttributes groups and conditions. OnValidate keeps the hidden
 * showVoxMatsList flag in step so that the material list appears only when it applies. Each
 * PrefabOption pairs a prefab with a relative spawn weight.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
[CreateAssetMenu(fileName = "Placement Definition", menuName = "Placement Definition", order = 0)]
public class PlacementDefinition : ScriptableObject
{
    public PrefabOption[] prefabOptions;
    /// <summary>
    /// Shown in the inspector only while spawnOnVoxels is set.
    /// </summary>
    [Foldout("Spawn Options")]
    [Tooltip("If checked, object will only spawn on voxels of specified mats")]
    [ShowIf("spawnOnVoxels")]
    public bool limitToMaterials;
    /// <summary>
    /// Not serialized by Unity, since it is protected without SerializeField; OnValidate recomputes
    /// it after inspector edits.
    /// </summary>
    protected bool showVoxMatsList;
    [Foldout("Spawn Options")]
    [ShowIf("showVoxMatsList")]
    public List<VoxelMaterial> voxelMaterials;
    [Tooltip("If checked, this object will spawn on objects")]
    [Foldout("Spawn Options")]
    public bool spawnOnObjects;
    [Tooltip("If checked, this object will spawn in No-Spawn Zones")]
    [Foldout("Spawn Options")]
    public bool ignoreNoSpawnZones;
    [HideInInspector]
    public GameObject[] prefabs;
    [Tooltip("If checked, this object will spawn on voxels")]
    [Foldout("Spawn Options")]
    public bool spawnOnVoxels = true;

    //Rotation Transform options
    [Tooltip("If unchecked, the prefab rotation will be reset to 0 before applying new transformations")]
    [Foldout("Transformation Options")]
    public bool respectPrefabOrientation;
    [Tooltip("Which axis to rotate to face away from the surface, and which axes to rotate around.")]
    [Foldout("Transformation Options")]
    public SlopeMatchType slopeMatch;

    /// <summary>
    /// Edited as min and max degree pairs between -180 and 180; the defaults allow free rotation
    /// only about Y.
    /// </summary>
    [Foldout("Transformation Options")]
    [MinMaxSlider(-180f, 180f)]
    public Vector2 xRotationRange = new Vector2(0, 0);
    [Foldout("Transformation Options")]
    [MinMaxSlider(-180f, 180f)]
    public Vector2 yRotationRange = new Vector2(-180f, 180f);
    [Foldout("Transformation Options")]
    [MinMaxSlider(-180f, 180f)]
    public Vector2 zRotationRange = new Vector2(0, 0);

    //Scale Transform options
    [Tooltip("If unchecked, the prefab scale will be reset to 1 before applying new transformations")]
    [Foldout("Transformation Options")]
    public bool respectPrefabScale;

    [Tooltip("The range of surface normals (measured relative to the ray origin) that will support an object.")]
    [Foldout("Transformation Options")]
    [MinMaxSlider(0f, 90f)]
    public Vector2 allowedSlope = new Vector2(0f, 90f);
    [Foldout("Transformation Options")]
    public float minScale = 1;
    [Foldout("Transformation Options")]
    public float maxScale = 1;

    [Tooltip("How far to adjust the object along the hit normal after placement")]
    [Foldout("Transformation Options")]
    [MinMaxSlider(-1f, 1f)]
    public Vector2 normalDisplaceRange = new Vector2(0, 0);
    [Tooltip("Temporarily multiply the object's size by this amount when testing whether it fits")]
    [Foldout("Transformation Options")]
    [Min(.0001f)]
    public float collisionFudgeMultiplier = 1f;

    public enum SlopeMatchType
    {
        None, Y_Rotate_Forward, Free_Rotate_Up, Free_Rotate_Forward
    }

    public bool generateSpawnGizmos;

    /// <summary>
    /// Created inline so that a fresh asset starts with an empty summary card.
    /// </summary>
    public PlacementInfoCard placementInfoCard = new PlacementInfoCard();

    private void OnValidate()
    {
        // Voxel materials only matter when spawning on voxels and filtering by material, so the
        // list is shown only when both flags are set.
        showVoxMatsList = spawnOnVoxels && limitToMaterials;
    }
}

[System.Serializable]
public class PrefabOption
{
    public GameObject prefab;
    [Range(0f, 1)]
    [Tooltip("How often to spawn this prefab option relative to other prefab options.")]
    public float spawnRate = 1f;
}
