/*
 * Serializable pair of a resource and a quantity, equal to another reward when both the resource
 * reference and the quantity match.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using Random = System.Random;
using Debug = UnityEngine.Debug;

[Serializable]
public class DestructibleReward : IEquatable<DestructibleReward>
{
    public ResourceInfo resource;
    public int quantity = 1;

    public bool Equals(DestructibleReward other)
    {
        return other.quantity == quantity && other.resource == resource;
    }
}
