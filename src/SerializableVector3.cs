/*
 * Holds a Vector3 as three floats for both Unity serialization and MessagePack, with implicit
 * conversions in both directions.
 */
using System;
using UnityEngine;
using MessagePack;
[System.Serializable]
[MessagePackObject(keyAsPropertyName: false)]
public struct SerializableVector3
{
    /// <summary>
    /// Integer keys fix each field's position in the MessagePack output, so renumbering them breaks
    /// reading data written earlier.
    /// </summary>
    [Key(0)]
    public float x;
    [Key(1)]
    public float y;
    [Key(2)]
    public float z;
    public SerializableVector3(float newX, float newY, float newZ)
    {
        this.x = newX;
        this.y = newY;
        this.z = newZ;
    }
    public SerializableVector3(Vector3 vec)
    {
        this.x = vec.x; this.y = vec.y; this.z = vec.z;
    }
    public static implicit operator SerializableVector3(Vector3 vector)
    {
        return new SerializableVector3(vector);
    }
    public static implicit operator Vector3(SerializableVector3 serializedVector)
    {
        return new Vector3(serializedVector.x, serializedVector.y, serializedVector.z);
    }
    public override string ToString()
    {
        return string.Format("({0}, {1}, {2})", x, y, z);
    }
}
