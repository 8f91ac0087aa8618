// Stands in for Unity's UnityEngine.Pool (CollectionPool, PooledObject): reuses cleared collections.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
	public struct PooledObject<T> : IDisposable where T : class
	{
		readonly T m_ToReturn;
		readonly Action<T> m_Release;

		internal PooledObject(T value, Action<T> release)
		{
			m_ToReturn = value;
			m_Release = release;
		}

		void IDisposable.Dispose() { m_Release?.Invoke(m_ToReturn); }
	}

	public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
	{
		static readonly Stack<TCollection> s_Pool = new Stack<TCollection>();

		public static TCollection Get()
		{
			lock (s_Pool) return s_Pool.Count > 0 ? s_Pool.Pop() : new TCollection();
		}

		public static PooledObject<TCollection> Get(out TCollection value)
		{
			value = Get();
			return new PooledObject<TCollection>(value, Release);
		}

		public static void Release(TCollection toRelease)
		{
			if (toRelease == null) return;
			toRelease.Clear();
			// A repeated release is ignored; Unity's pool throws for it.
			lock (s_Pool) if (!s_Pool.Contains(toRelease)) s_Pool.Push(toRelease);
		}
	}
}
