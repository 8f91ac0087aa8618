// Stands in for Unity's UnityEngine.Resources: loads go to the asset loader (JSON files under the assets folder).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return AssetLoader.Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance) { return AssetLoader.Load(path, systemTypeInstance); }
		public static T Load<T>(string path) where T : Object { return AssetLoader.Load<T>(path); }
		public static T[] LoadAll<T>(string path) where T : Object { return AssetLoader.LoadAll<T>(path); }
		public static Object[] LoadAll(string path) { return AssetLoader.LoadAll(typeof(Object), path); }

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in ObjectRegistry.Enumerate(typeof(T), true, true)) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in ObjectRegistry.Enumerate(type, true, true)) list.Add(o);
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			GC.Collect();
			// The operation is already done when this returns, while in Unity it finishes later.
			op.Complete();
			return op;
		}

	}
}
