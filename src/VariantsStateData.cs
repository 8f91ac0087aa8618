/*
 * Asset listing building variants, each with an availability flag per builder and variant name.
 * TryGetIsVariantAvailableInGame searches linearly by builder uniqueId and variant name. A missing
 * entry returns false with isAvailable true, so unlisted variants count as available. OnValidate
 * refreshes each entry's hidden _name, which labels it in the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class VariantsStateData : ScriptableObject
{
	[Serializable]
	public struct Entry
	{
		[HideInInspector]
		[SerializeField]
		public string _name;

		[Tooltip("Which building does this variant belong to")]
		public BuilderInfo BuilderInfo;

		[Tooltip("Corresponds to the variant's Game Object name inside the Machine Template")]
		public string VariantName;

		[Tooltip("Whether this variant should be included in the game, and in the build.\nIf this is FALSE then the variant will be excluded from the game when baking the template's data.")]
		public bool IsAvailable;

		public void OnValidate(int index)
		{
			if (BuilderInfo == null)
			{
				_name = "INVALID: Missing Builder Info";
			}
			else if (string.IsNullOrEmpty(VariantName))
			{
				_name = "INVALID: Missing Variant";
			}
			else
			{
				// Example label: "2 Drill - Large - False".
				_name = $"{index} {BuilderInfo.name} - {VariantName} - {IsAvailable}";
			}
		}
	}

	public const string ASSET_PATH = "Assets/Data/VariantsStateData/Variants State Data.asset";

	[SerializeField]
	private List<Entry> _variants = new List<Entry>();

	public static VariantsStateData Editor_GetInstance()
	{
		return null;
	}

	public List<Entry> GetEntriesCopy()
	{
		// The list is new and its entries are struct copies, but the BuilderInfo references are
		// shared.
		return new List<Entry>(_variants);
	}

	public bool TryGetIsVariantAvailableInGame(BuilderInfo builderInfo, string variantName, out bool isAvailable)
	{
		for (int i = 0; i < _variants.Count; i++)
		{
			// The first matching entry wins if duplicates exist.
			if (builderInfo.uniqueId == _variants[i].BuilderInfo.uniqueId && variantName == _variants[i].VariantName)
			{
				isAvailable = _variants[i].IsAvailable;
				return true;
			}
		}
		isAvailable = true;
		return false;
	}

	public void OnValidate()
	{
		for (int i = 0; i < _variants.Count; i++)
		{
			// Entry is a struct, so it is copied out, updated and written back; calling OnValidate
			// on _variants[i] directly would change only a temporary copy.
			Entry value = _variants[i];
			value.OnValidate(i);
			_variants[i] = value;
		}
	}
}
