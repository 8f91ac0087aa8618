/*
 * Inspector reward entry: resource, quantity, and whole-item odds between 0 and 1.
 */
using System;
using UnityEngine;

[Serializable]
public class FragmentReward
{
	public ResourceInfo info;

	public bool giveAsKnownIngredients;

	[Range(0f, 1f)]
	public float giveAsWholeItemOdds;

	public int quantity = 1;
}
