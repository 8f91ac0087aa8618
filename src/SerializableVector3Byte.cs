/*
 * Packs a Vector3Int into three bytes for serialization, converting implicitly both ways. Unlike
 * the short and int versions it is a class, so equality is value based only through the Equals
 * overrides while instances remain references.
 */
using System;
using UnityEngine;
using MessagePack;
[System.Serializable]
[MessagePackObject(keyAsPropertyName: false)]
public class SerializableVector3Byte
{
    [Key(0)]
    public byte x;
    [Key(1)]
    public byte y;
    [Key(2)]
    public byte z;
    public SerializableVector3Byte(byte newX, byte newY, byte newZ)
    {
        this.x = newX;
        this.y = newY;
        this.z = newZ;
    }
    public SerializableVector3Byte(Vector3Int vec)
    {
        // Any component outside 0 to 255 makes Convert.ToByte throw. For example, (3, 300, 5)
        // stores x, fails on y, and the catch resets all three, giving (0, 0, 0) plus a warning.
        try
        {
            this.x = Convert.ToByte(vec.x);
            this.y = Convert.ToByte(vec.y);
            this.z = Convert.ToByte(vec.z);
        }
        catch (OverflowException)
        {
            this.x = 0; this.y = 0; this.z = 0;
            Debug.LogWarning(string.Format("Vector3Int {0}, {1}, {2} cannot be converted to Vector3Byte", vec.x, vec.y, vec.z));
        }
    }
    public static implicit operator SerializableVector3Byte(Vector3Int vector)
    {
        return new SerializableVector3Byte(vector);
    }
    public static implicit operator Vector3Int(SerializableVector3Byte serializedVector)
    {
        return new Vector3Int(serializedVector.x, serializedVector.y, serializedVector.z);
    }

    public override bool Equals(object obj)
    {
        var vector = obj as SerializableVector3Byte;
        if (vector == null)
        {
            return false;
        }
        return Equals(vector);
    }

    public bool Equals(SerializableVector3Byte other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    public override int GetHashCode()
    {
        // Example: (1, 2, 3) gives 17 + 31 * (1 + 31 * (2 + 93)) = 91343.
        return 17 + 31 * (x + 31 * (y + 31 * z));
    }

    public override string ToString()
    {
        return string.Format("({0}, {1}, {2})", x, y, z);
    }
}
