// Stands in for Unity's Addressables (UnityEngine.AddressableAssets.Addressables): loads through the engine stand-in's asset loader, by key as asset name; every load completes at once.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	/// <summary>
	/// Loads addressable assets. A key (an AssetReference's AssetGUID, or an address) is the name of an asset that
	/// AssetLoader finds: a JSON asset under the assets folder, or one the start added with AssetLoader.Register.
	/// </summary>
	public static class Addressables
	{
		static readonly Dictionary<string, int> s_LoadCounts = new Dictionary<string, int>();

		/// <summary>Loads of key not yet released.</summary>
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
			if (!string.IsNullOrEmpty(k) && typeof(Object).IsAssignableFrom(typeof(TObject)))
			{
				found = AssetLoader.Load(k, typeof(TObject));
			}
			if (found is TObject asset)
			{
				s_LoadCounts[k] = GetLoadCount(k) + 1;
				return new AsyncOperationHandle<TObject>(new LoadOperation(k, asset, AsyncOperationStatus.Succeeded));
			}
			Debug.LogError($"Addressables: no {typeof(TObject).Name} under key '{k}'");
			return new AsyncOperationHandle<TObject>(new LoadOperation(k, null, AsyncOperationStatus.Failed));
		}

		/// <summary>Gives back one load of obj: an AssetReference, a key or a handle.</summary>
		public static void Release<TObject>(TObject obj)
		{
			string k = obj is AsyncOperationHandle handle ? handle.Key : KeyOf(obj);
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
