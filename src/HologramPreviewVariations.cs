/*
 * Shows one group of renderers at a time, picked by index, and hides all the others.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class HologramPreviewVariations : HologramPreview
{
	[SerializeField] private VariationGroup[] variationGroups = new VariationGroup[0];

	[System.Serializable]
	public struct VariationGroup
	{
		public Renderer[] renderers;
	}

	public void SetVariation(int index)
	{
		// An index past the end changes nothing, while a negative one disables every group.
		if(variationGroups.Length > index)
		{
			for(var i = 0; i < variationGroups.Length; i++)
			{
				for (var j = 0; j < variationGroups[i].renderers.Length; j++)
				{
					variationGroups[i].renderers[j].enabled = i == index;
				}
			}
		}
	}
}
