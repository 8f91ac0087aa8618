// Stands in for Unity's native object table: every live GameObject and asset, for Find* calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class OrderedSet<T> where T : class
	{
		readonly LinkedList<T> m_List = new LinkedList<T>();
		readonly Dictionary<T, LinkedListNode<T>> m_Map = new Dictionary<T, LinkedListNode<T>>(ReferenceEqualityComparer.Instance);

		public int Count { get { return m_List.Count; } }

		public void Add(T item)
		{
			if (m_Map.ContainsKey(item)) return;
			m_Map[item] = m_List.AddLast(item);
		}

		public void Remove(T item)
		{
			LinkedListNode<T> n;
			if (m_Map.TryGetValue(item, out n))
			{
				m_List.Remove(n);
				m_Map.Remove(item);
			}
		}

		public bool Contains(T item) { return m_Map.ContainsKey(item); }

		public T[] ToArray()
		{
			T[] a = new T[m_List.Count];
			m_List.CopyTo(a, 0);
			return a;
		}
	}

	internal static class ObjectRegistry
	{
		internal static readonly OrderedSet<GameObject> gameObjects = new OrderedSet<GameObject>();
		internal static readonly OrderedSet<Object> assets = new OrderedSet<Object>();
		static int s_PurgeAt = 10000;
		static readonly Dictionary<int, WeakReference<Object>> s_ById = new Dictionary<int, WeakReference<Object>>();

		internal static void RegisterId(Object o)
		{
			lock (s_ById)
			{
				s_ById[o.GetInstanceID()] = new WeakReference<Object>(o);
				if (s_ById.Count >= s_PurgeAt)
				{
					List<int> dead = new List<int>();
					foreach (KeyValuePair<int, WeakReference<Object>> kv in s_ById)
						if (!kv.Value.TryGetTarget(out Object x) || x.m_Destroyed) dead.Add(kv.Key);
					foreach (int id in dead) s_ById.Remove(id);
					s_PurgeAt = Math.Max(10000, s_ById.Count * 2);
				}
			}
		}

		internal static Object FindById(int id)
		{
			lock (s_ById)
				if (s_ById.TryGetValue(id, out WeakReference<Object> w) && w.TryGetTarget(out Object o) && o) return o;
			return null;
		}

		internal static IEnumerable<Object> Enumerate(Type type, bool includeInactive, bool includePrefabs = false)
		{
			if (type == typeof(GameObject) || type.IsAssignableFrom(typeof(GameObject)))
				foreach (GameObject go in gameObjects.ToArray())
					if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy) && (includePrefabs || !go.IsPrefabPart)) yield return go;
			if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
				foreach (GameObject go in gameObjects.ToArray())
				{
					if (go.m_Destroyed || !(includeInactive || go.activeInHierarchy) || (!includePrefabs && go.IsPrefabPart)) continue;
					foreach (Component c in go.m_Components.ToArray())
						if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
				}
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
				foreach (Object o in assets.ToArray())
					if (!o.m_Destroyed && type.IsInstanceOfType(o)) yield return o;
		}
	}
}
