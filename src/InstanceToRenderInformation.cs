using UnityEngine;

/// <summary>
/// Stores only the information about a particular instance that needs to be copied from CPU to GPU each frame in order
/// for the instance to render properly
/// </summary>
public struct InstanceToRenderInformation
{
    public Vector4 MaterialPropState;
    public Vector4 OverrideMaterialPropState;
    /// <summary>
    /// A flags mask: several variation bits can be set at once.
    /// </summary>
    public VariationIndex VariationIndex;
    public Vector3Int MinPos;
    public Vector3Int Dims;
    public int YawRotation;
    public bool ShowGPUIMesh;
}
