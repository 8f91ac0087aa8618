// Stands in for Unity's Addressables (UnityEngine.AddressableAssets.AssetReference): names an asset by key.
using System;

namespace UnityEngine.AddressableAssets
{
	/// <summary>Names one addressable asset by its key (GUID or address); Addressables.LoadAssetAsync(reference) loads it.</summary>
	[Serializable]
	public class AssetReference
	{
		[SerializeField]
		string m_AssetGUID = "";

		public AssetReference()
		{
		}

		public AssetReference(string guid)
		{
			m_AssetGUID = guid ?? "";
		}

		public virtual string AssetGUID => m_AssetGUID;

		/// <summary>The key the asset is registered under.</summary>
		public virtual object RuntimeKey => m_AssetGUID;

		public override string ToString() => "[" + m_AssetGUID + "]";
	}
}
