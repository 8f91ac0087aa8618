using UnityEngine;

/// <summary>
/// Stores the 'base' translation/rotation properties of a ResourceInTransit or ItemStackVisual
/// </summary>
[System.Serializable]
public struct ResVisualData
{
    public Vector3 pos;
    /// <summary>
    /// default(ResVisualData) leaves rot all zero, which is not the identity rotation.
    /// </summary>
    public Quaternion rot;
}
