using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Struct to serialize a machine's light proxy (what it uses to emit light from it's shader)
/// </summary>
[System.Serializable]
public struct MachineLightProxy
{
    /// <summary>
    /// ReadOnly only locks the inspector field; code can still assign it.
    /// </summary>
    [ReadOnly]
    public Color color;

    [ReadOnly]
    public float range;

    [ReadOnly]
    public float intensity;
}
