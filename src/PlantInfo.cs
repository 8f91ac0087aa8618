/*
 * Resource definition type for plants, adding nothing to ResourceInfo itself.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlantInfo_", menuName = "Resources/Plant Info")]
public class PlantInfo : ResourceInfo
{
}
