/*
 * Narrows a Vector3Int to three shorts for serialization, with implicit conversions both ways.
 * Widening back to Vector3Int is lossless; narrowing is not. Equality compares all three
 * components.
 */
using System;
using UnityEngine;
using MessagePack;
[System.Serializable]
[MessagePackObject(keyAsPropertyName: false)]
public struct SerializableVector3Short : IEquatable<SerializableVector3Short>
{
    [Key(0)]
    public short x;
    [Key(1)]
    public short y;
    [Key(2)]
    public short z;
    public SerializableVector3Short(short newX, short newY, short newZ)
    {
        this.x = newX;
        this.y = newY;
        this.z = newZ;
    }
    public SerializableVector3Short(Vector3Int vec)
    {
        // Convert.ToInt16 throws for values outside -32768 to 32767. For example, (10, 40000, 0)
        // fails on y and every component is reset, so out-of-range input becomes (0, 0, 0) plus a
        // logged warning rather than an exception.
        try
        {
            this.x = Convert.ToInt16(vec.x);
            this.y = Convert.ToInt16(vec.y);
            this.z = Convert.ToInt16(vec.z);
        }
        catch (OverflowException)
        {
            this.x = 0; this.y = 0; this.z = 0;
            Debug.LogWarning(string.Format("Vector3Int {0}, {1}, {2} cannot be converted to Vector3Short", vec.x, vec.y, vec.z));
        }
    }
    public static implicit operator SerializableVector3Short(Vector3Int vector)
    {
        return new SerializableVector3Short(vector);
    }
    public static implicit operator Vector3Int(SerializableVector3Short serializedVector)
    {
        return new Vector3Int(serializedVector.x, serializedVector.y, serializedVector.z);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is SerializableVector3Short))
        {
            return false;
        }

        var vector = (SerializableVector3Short)obj;
        return Equals(vector);
    }

    public bool Equals(SerializableVector3Short other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    public override int GetHashCode()
    {
        // The shorts widen to int before the arithmetic, so equal components hash the same as in
        // the int version.
        return 17 + 31 * (x + 31 * (y + 31 * z));
    }

    public override string ToString()
    {
        return string.Format("({0}, {1}, {2})", x, y, z);
    }
}
