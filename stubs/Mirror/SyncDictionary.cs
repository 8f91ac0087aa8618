// Stands in for Mirror's SyncDictionary: a dictionary whose changes are announced to Callback (the changed value, and whether this process is the server).
using System;
using System.Collections.Generic;

namespace Mirror
{
	public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public event Action<TValue, bool> Callback;

		public new TValue this[TKey key]
		{
			get => base[key];
			set
			{
				base[key] = value;
				if (Callback != null) Callback(value, NetworkServer.active);
			}
		}

		public new void Add(TKey key, TValue value)
		{
			base.Add(key, value);
			if (Callback != null) Callback(value, NetworkServer.active);
		}
	}
}
