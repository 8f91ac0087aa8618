/*
 * Pairs a resource type with its position on a belt, and sorts from the highest position first.
 */
using System;
using Random = UnityEngine.Random;

[Serializable]
public struct ResTransportData : IComparable<ResTransportData>
{
	public int resType;
	public float beltPos;

	public int CompareTo(ResTransportData other)
	{
		// Negated so sorting is descending: 0.8 comes before 0.3.
		return -beltPos.CompareTo(other.beltPos);
	}

	public override string ToString()
	{
		return $"{resType}@{beltPos}";
	}
}
