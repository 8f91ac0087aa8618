using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Pairs a ResourceInfo with a quantity.
/// </summary>
[Serializable]
public class Reward : IEquatable<Reward>
{
    [FormerlySerializedAs ("resource")]
    public ResourceInfo info;
    public int quantity;

    /// <summary>
    /// Compares info and quantity only; calling this with a null other throws.
    /// </summary>
    public bool Equals(Reward other) {
        return other.quantity == quantity && other.info == info;
    }
}
