/*
 * Resource definition type for seeds, adding nothing to ResourceInfo itself.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SeedInfo_", menuName = "Resources/Seed Info")]
public class SeedInfo : ResourceInfo
{
}
