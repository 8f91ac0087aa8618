// Stands in for Unity's asset loading: ScriptableObjects (and text) read from JSON files under a root folder, fields by name, references to other assets by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Reads assets from files under <see cref="rootFolder"/> (Application.dataPath, i.e. ./assets, by default).
	/// An asset is a JSON file: <c>{"$type": "ResourceInfo", "$name": "Iron Ore", "field": value, ...}</c>; its name is
	/// "$name" or else the file name. A field holding a UnityEngine.Object takes the name of another asset (a string,
	/// or an array of strings for arrays/lists); a name with no asset (art: sprites, meshes, prefabs) leaves the field empty.
	/// .txt files load as TextAsset. Assets made in code can be added with <see cref="Register"/>.
	/// </summary>
	public static class AssetLoader
	{
		static string s_Root;
		static Dictionary<string, List<string>> s_Index;
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, List<Object>> s_Registered = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The folder assets are read from.</summary>
		public static string rootFolder
		{
			get { return s_Root ?? Application.dataPath; }
			set
			{
				s_Root = value == null ? null : Path.GetFullPath(value);
				s_Index = null;
			}
		}

		/// <summary>Forgets every loaded asset (they are read again on the next load) and the file index.</summary>
		public static void Clear()
		{
			s_Loaded.Clear();
			s_Index = null;
		}

		/// <summary>Adds an asset made in code under a name, so loads and references by that name find it.</summary>
		public static void Register(string name, Object asset)
		{
			if (asset == null || name == null) return;
			List<Object> list;
			if (!s_Registered.TryGetValue(name, out list)) s_Registered[name] = list = new List<Object>();
			list.Remove(asset);
			list.Insert(0, asset);
		}

		/// <summary>
		/// Makes a prefab asset: a GameObject outside every scene that never wakes up or updates, registered under
		/// its name; build its children and components, then Instantiate it like a Unity prefab.
		/// </summary>
		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.m_IsPrefabAsset = true;
			go.m_SceneHandle = 0;
			Register(name, go);
			return go;
		}

		/// <summary>
		/// Sets fields of an object (a component the start builds, say) from JSON, the way asset files are read:
		/// fields by name, UnityEngine.Object fields by asset name.
		/// </summary>
		public static void Apply(object target, string json)
		{
			if (target == null || string.IsNullOrEmpty(json)) return;
			string prevWarn = FieldSerializer.s_WarnUnknownIn;
			FieldSerializer.s_WarnUnknownIn = "Apply to " + target.GetType().Name;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, Options))
					FieldSerializer.ReadInto(target, target.GetType(), doc.RootElement, ResolveByName);
			}
			finally { FieldSerializer.s_WarnUnknownIn = prevWarn; }
		}

		public static T Load<T>(string name) where T : Object { return (T)Load(name, typeof(T)); }

		/// <summary>The asset with that name (or path relative to the root, without extension) of that type, or null.</summary>
		public static Object Load(string name, Type type)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (type == null) type = typeof(Object);
			string key = Normalize(name);
			List<Object> reg;
			if (s_Registered.TryGetValue(key, out reg))
				foreach (Object o in reg)
				{
					if (o && type.IsInstanceOfType(o)) return o;
					// a reference to a prefab's component, as Unity allows
					if (o is GameObject go && typeof(Component).IsAssignableFrom(type))
					{
						Component c = go.GetComponent(type);
						if (c) return c;
					}
				}
			List<string> files;
			if (!Index().TryGetValue(key, out files)) return null;
			foreach (string file in files)
			{
				Object o = LoadFile(file);
				if (o && type.IsInstanceOfType(o)) return o;
			}
			return null;
		}

		/// <summary>Every asset of that type under the root (or under the sub-folder given).</summary>
		public static T[] LoadAll<T>(string folder = null) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in LoadAll(typeof(T), folder)) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] LoadAll(Type type, string folder = null)
		{
			List<Object> list = new List<Object>();
			string root = rootFolder;
			string dir = string.IsNullOrEmpty(folder) ? root : Path.Combine(root, folder);
			if (Directory.Exists(dir))
			{
				List<string> files = new List<string>(Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				foreach (string f in files)
				{
					if (!IsAssetFile(f)) continue;
					Object o = LoadFile(f);
					if (o && type.IsInstanceOfType(o)) list.Add(o);
				}
			}
			foreach (List<Object> reg in s_Registered.Values)
				foreach (Object o in reg)
					if (o && type.IsInstanceOfType(o) && !list.Contains(o)) list.Add(o);
			return list.ToArray();
		}

		static bool IsAssetFile(string f)
		{
			string ext = Path.GetExtension(f).ToLowerInvariant();
			return ext == ".json" || ext == ".txt";
		}

		static string Normalize(string name) { return name.Replace('\\', '/').Trim('/'); }

		static Dictionary<string, List<string>> Index()
		{
			if (s_Index != null) return s_Index;
			Dictionary<string, List<string>> index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
			string root = rootFolder;
			if (Directory.Exists(root))
			{
				List<string> files = new List<string>(Directory.GetFiles(root, "*.*", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				foreach (string f in files)
				{
					if (!IsAssetFile(f)) continue;
					string rel = Normalize(Path.GetRelativePath(root, f));
					rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
					Add(index, rel, f);
					Add(index, Path.GetFileNameWithoutExtension(f), f);
					int r = rel.IndexOf("Resources/", StringComparison.OrdinalIgnoreCase);
					if (r >= 0) Add(index, rel.Substring(r + "Resources/".Length), f);
					string declared = DeclaredName(f);
					if (declared != null) Add(index, declared, f);
				}
			}
			s_Index = index;
			return index;
		}

		static void Add(Dictionary<string, List<string>> index, string key, string file)
		{
			List<string> l;
			if (!index.TryGetValue(key, out l)) index[key] = l = new List<string>();
			if (!l.Contains(file)) l.Add(file);
		}

		static string DeclaredName(string file)
		{
			if (!file.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), Options))
					if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("$name", out JsonElement n) && n.ValueKind == JsonValueKind.String)
						return n.GetString();
			}
			catch (Exception) { }
			return null;
		}

		static readonly JsonDocumentOptions Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		static Object LoadFile(string file)
		{
			Object cached;
			if (s_Loaded.TryGetValue(file, out cached))
			{
				if (cached) return cached;
				s_Loaded.Remove(file);
			}
			if (file.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
			{
				TextAsset ta = new TextAsset(File.ReadAllText(file));
				ta.name = Path.GetFileNameWithoutExtension(file);
				s_Loaded[file] = ta;
				return ta;
			}
			JsonDocument doc;
			try { doc = JsonDocument.Parse(File.ReadAllText(file), Options); }
			catch (Exception e)
			{
				Debug.LogError("Asset " + file + " could not be read: " + e.Message);
				return null;
			}
			using (doc)
			{
				JsonElement root = doc.RootElement;
				Type type = null;
				if (root.TryGetProperty("$type", out JsonElement tn) && tn.ValueKind == JsonValueKind.String) type = FindType(tn.GetString());
				if (type == null || !typeof(Object).IsAssignableFrom(type) || type.IsAbstract)
				{
					Debug.LogError("Asset " + file + ": unknown or missing \"$type\"");
					return null;
				}
				Object asset = (Object)Activator.CreateInstance(type, true);
				string name = root.TryGetProperty("$name", out JsonElement nm) && nm.ValueKind == JsonValueKind.String ? nm.GetString() : Path.GetFileNameWithoutExtension(file);
				asset.name = name;
				s_Loaded[file] = asset;
				string prevWarn = FieldSerializer.s_WarnUnknownIn;
				FieldSerializer.s_WarnUnknownIn = "Asset " + Path.GetFileName(file);
				try { FieldSerializer.ReadInto(asset, type, root, ResolveByName); }
				finally { FieldSerializer.s_WarnUnknownIn = prevWarn; }
				if (asset is ScriptableObject so) so.CallAwake();
				return asset;
			}
		}

		static Object ResolveByName(JsonElement value, Type type)
		{
			if (value.ValueKind == JsonValueKind.String)
			{
				Object o = Load(value.GetString(), type);
				// art (sprites, meshes, prefabs) may be missing on purpose; data assets should be there
				if (o == null && typeof(ScriptableObject).IsAssignableFrom(type) && value.GetString().Length > 0)
					Debug.LogWarning((FieldSerializer.s_WarnUnknownIn ?? "Asset") + ": no " + type.Name + " asset named '" + value.GetString() + "'");
				return o;
			}
			return FieldSerializer.ResolveInstanceId(value, type);
		}

		internal static Type FindType(string name) { return FieldSerializer.FindType(name, typeof(Object)); }
	}
}
