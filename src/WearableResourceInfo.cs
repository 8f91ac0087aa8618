/*
 * Resource definition for wearable items, typed by WearableType, which holds only Suit.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WearableResourceInfo_", menuName = "Resources/Wearable Resource Info")]
public class WearableResourceInfo : ResourceInfo
{
	public enum WearableType
	{
		Suit
	}

	public WearableType wearableType;
}
