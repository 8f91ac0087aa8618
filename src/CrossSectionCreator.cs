/*
 * Holds serialized settings for building cross sections: a section count from 2 to 12, a camera, a
 * material, per-voxel dimensions and render targets.
 */
using UnityEngine;

public class CrossSectionCreator : MonoBehaviour
{
    [Range(2, 12)]
    [SerializeField]
    int numSections;

    [SerializeField]
    bool flipCamera;

    [SerializeField]
    Vector2Int perVoxelDimensions;

    [SerializeField]
    BuilderInfo info;

    [Space(10)]
    [SerializeField]
    Material crossSectionMaterial;

    [SerializeField]
    Camera cam;

    RenderTexture rt;
    Texture2D tex;
}
