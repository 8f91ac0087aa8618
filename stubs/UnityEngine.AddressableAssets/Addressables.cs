// Stands in for Unity's Addressables (UnityEngine.AddressableAssets.Addressables): loads from the assets the start registers; every load completes at once.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		static readonly Dictionary<string, object> s_Assets = new Dictionary<string, object>();
		static readonly Dictionary<string, int> s_LoadCounts = new Dictionary<string, int>();

		/// <summary>Finds an asset not registered by key: (key, wanted type) to the asset, or null. Set by the start (its asset loader).</summary>
		public static Func<string, Type, object> Loader;

		/// <summary>Makes asset loadable under key (an AssetReference's AssetGUID, or an address).</summary>
		public static void RegisterAsset(string key, object asset)
		{
			s_Assets[key] = asset;
		}

		/// <summary>Loads handles held and not yet released for key.</summary>
		public static int GetLoadCount(string key)
		{
			return s_LoadCounts.TryGetValue(key, out int n) ? n : 0;
		}

		static string KeyOf(object key)
		{
			switch (key)
			{
				case null:
					return null;
				case AssetReference reference:
					return reference.RuntimeKey?.ToString();
				default:
					return key.ToString();
			}
		}

		/// <summary>Loads the asset named by key (an AssetReference or its key). The handle is already done: Succeeded with the asset, or Failed.</summary>
		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
		{
			string k = KeyOf(key);
			object found = null;
			if (k != null && !s_Assets.TryGetValue(k, out found) && Loader != null)
			{
				found = Loader(k, typeof(TObject));
			}
			if (found is TObject asset)
			{
				s_LoadCounts[k] = GetLoadCount(k) + 1;
				return new AsyncOperationHandle<TObject>(new LoadOperation(k, asset, AsyncOperationStatus.Succeeded));
			}
			Debug.LogError($"No {typeof(TObject).Name} is registered under key '{k}'");
			return new AsyncOperationHandle<TObject>(new LoadOperation(k, null, AsyncOperationStatus.Failed));
		}

		/// <summary>Gives back one load of obj: an AssetReference, a key, a handle or a loaded asset.</summary>
		public static void Release<TObject>(TObject obj)
		{
			string k = null;
			if (obj is AsyncOperationHandle handle)
			{
				k = handle.Key;
			}
			else if (obj is AssetReference || obj is string)
			{
				k = KeyOf(obj);
			}
			else
			{
				foreach (var pair in s_Assets)
				{
					if (ReferenceEquals(pair.Value, obj))
					{
						k = pair.Key;
						break;
					}
				}
			}
			if (k != null && s_LoadCounts.TryGetValue(k, out int n))
			{
				if (n <= 1)
				{
					s_LoadCounts.Remove(k);
				}
				else
				{
					s_LoadCounts[k] = n - 1;
				}
			}
		}
	}
}
