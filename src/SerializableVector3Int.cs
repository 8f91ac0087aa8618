/*
 * Holds a Vector3Int as three ints for Unity serialization and MessagePack, with lossless implicit
 * conversions both ways. It has value equality through IEquatable, so it can key a dictionary or
 * set without boxing.
 */
using System;
using UnityEngine;
using MessagePack;
[System.Serializable]
[MessagePackObject(keyAsPropertyName: false)]
public struct SerializableVector3Int : IEquatable<SerializableVector3Int>
{
	[Key(0)]
	public int x;
	[Key(1)]
	public int y;
	[Key(2)]
	public int z;
	public SerializableVector3Int(int newX, int newY, int newZ)
	{
		this.x = newX;
		this.y = newY;
		this.z = newZ;
	}
	public SerializableVector3Int(Vector3Int vec)
	{
		this.x = vec.x; this.y = vec.y; this.z = vec.z;
	}
	public static implicit operator SerializableVector3Int(Vector3Int vector)
	{
		return new SerializableVector3Int(vector);
	}
	public static implicit operator Vector3Int(SerializableVector3Int serializedVector)
	{
		return new Vector3Int(serializedVector.x, serializedVector.y, serializedVector.z);
	}

	public override bool Equals(object obj)
	{
		if (!(obj is SerializableVector3Int))
		{
			return false;
		}

		var vector = (SerializableVector3Int)obj;
		return Equals(vector);
	}

	public bool Equals(SerializableVector3Int other)
	{
		return x == other.x && y == other.y && z == other.z;
	}

	public override int GetHashCode()
	{
		// The arithmetic wraps on overflow in C#'s default unchecked context, so large components
		// still yield a hash instead of throwing.
		return 17 + 31 * (x + 31 * (y + 31 * z));
	}
	public override string ToString()
	{
		return string.Format("({0}, {1}, {2})", x, y, z);
	}
}
