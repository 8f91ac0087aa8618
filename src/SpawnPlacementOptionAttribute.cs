/*
 * Parameterless property attribute with no members beyond its empty constructor.
 */
using UnityEngine;

public class SpawnPlacementOptionAttribute : PropertyAttribute
{
    public SpawnPlacementOptionAttribute()
    {
    }
}
