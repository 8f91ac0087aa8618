/*
 * Scannable fragment carrying an unlock, alternative rewards, a quest marker, a variation index
 * and databank entries tied to scan counts. It also has a static registry keyed by string id.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class RecipeFragment : ScanTarget
{
	[Serializable]
	public class ThresholdDatabankEntry
	{
		public DatabankEntryData databankEntry;

		public int scanNumber = 1;
	}

	[Header("Recipe Fragments")]
	[EditInPrefabModeOnly]
	public Unlock _unlock;

	[EditInPrefabModeOnly]
	public List<FragmentReward> altRewards;

	[Header("Scene Object Registry")]
	[ReadOnly]
	public string registeredID;

	private int chunkId;

	private bool _wasDetected;

	public float scanDurationWithNoUnlock = 1.5f;

	[Header("Quest System")]
	[EditInPrefabModeOnly]
	[QuestMarker]
	public string questMarker = string.Empty;

	[Space(10f)]
	[EditInPrefabModeOnly]
	public ThresholdDatabankEntry[] thresholdDatabankEntries;

	[Header("Variations")]
	[EditInPrefabModeOnly]
	public VariationIndex variationIndex;

	public static Dictionary<string, RecipeFragment> registry = new Dictionary<string, RecipeFragment>();

	public override float scanDuration
	{
		get
		{
			// Without an unlock the scan takes scanDurationWithNoUnlock, 1.5 by default; otherwise
			// it takes the unlock's own duration.
			if (!(unlock != null))
			{
				return scanDurationWithNoUnlock;
			}
			return unlock.scanDuration;
		}
	}

	/// <summary>
	/// Always false, so a fragment never reports itself as already scanned.
	/// </summary>
	public override bool alreadyScanned => false;

	public Unlock unlock => _unlock;

	public bool wasDetected => _wasDetected;
}
