// Stands in for Unity's shader property storage (the values held by Material, MaterialPropertyBlock and Shader globals).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Values set by property id; read back as set, or the type's default when never set.</summary>
	internal sealed class ShaderPropertyStore
	{
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		readonly HashSet<string> keywords = new HashSet<string>();
		readonly object owner;

		public ShaderPropertyStore(object owner) { this.owner = owner; }

		/// <summary>The store that belongs to owner: the same one, or a copy when owner was cloned field by field from another object.</summary>
		public static ShaderPropertyStore For(ref ShaderPropertyStore store, object owner)
		{
			if (store == null) store = new ShaderPropertyStore(owner);
			else if (!ReferenceEquals(store.owner, owner))
			{
				var copy = new ShaderPropertyStore(owner);
				copy.CopyFrom(store);
				store = copy;
			}
			return store;
		}

		public void Set(int id, object value) { values[id] = value; }

		public bool Has(int id) { return values.ContainsKey(id); }

		public T Get<T>(int id)
		{
			object v;
			if (values.TryGetValue(id, out v) && v is T t)
				return t;
			return default;
		}

		public void Clear() { values.Clear(); }

		public void CopyFrom(ShaderPropertyStore other)
		{
			values.Clear();
			foreach (var kv in other.values)
				values[kv.Key] = kv.Value is System.Array a ? a.Clone() : kv.Value;
			keywords.Clear();
			foreach (var k in other.keywords)
				keywords.Add(k);
		}

		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
	}
}
