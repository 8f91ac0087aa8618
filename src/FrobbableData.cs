/*
 * Asset describing a prop type: optional destructible and scannable data, flags, stored local
 * bounds and collider definitions.
 */
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "Frobbable Data_", menuName = "Prop Data/Frobbable Data")]
public class FrobbableData : ScriptableObject
{
    [Space(10f)]
    public bool isDestructible = false;
    [ShowIf("isDestructible")]
    public DestructibleData destructibleData;

    [Space(10f)]
    public bool isScannable = false;
    [ShowIf("isScannable")]
    public ScannableData scannableData;

    [Space(10f)]
    public bool isInteractable = false;

    [Space(10f)]
    public bool collideWithPlayer = false;

    [Space(10f)]
    [ReadOnly] public Vector3 boundsSize = Vector3.zero;
    [ReadOnly] public Vector3 boundsCenter = Vector3.zero;
    /// <summary>
    /// Only the center goes through the matrix; size is multiplied by the scalar only. Example: a
    /// translation of (5,0,0), center (0,1,0), size (1,1,1) and scale 2 give center (5,1,0), size
    /// (2,2,2).
    /// </summary>
    public Bounds GetBounds(in Matrix4x4 matrix, in float scale)
    {
        Matrix4x4 m = matrix;
        return new Bounds(m.MultiplyPoint3x4(boundsCenter), scale * boundsSize);
    }

    [Space(10f)]
    public StreamableData.ColliderData[] collisionData = new StreamableData.ColliderData[0];
}
