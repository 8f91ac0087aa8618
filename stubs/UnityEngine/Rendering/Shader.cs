// Stands in for Unity's UnityEngine.Shader (property ids by name, global values and keywords; nothing is compiled).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly List<string> idNames = new List<string>();
		static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
		internal static readonly ShaderPropertyStore globals = new ShaderPropertyStore(typeof(Shader));

		Shader() { }

		/// <summary>A pass's tag value; no shader source is compiled here, so no pass has tags.</summary>
		public UnityEngine.Rendering.ShaderTagId FindPassTagValue(int passIndex, UnityEngine.Rendering.ShaderTagId tagName) { return UnityEngine.Rendering.ShaderTagId.none; }

		/// <summary>A stable id per name: the same name gives the same id for the whole run.</summary>
		public static int PropertyToID(string name)
		{
			if (name == null) name = string.Empty;
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(name, out id))
				{
					id = idNames.Count + 1;
					ids[name] = id;
					idNames.Add(name);
				}
				return id;
			}
		}

		internal static string IdToName(int id)
		{
			lock (ids)
				return id > 0 && id <= idNames.Count ? idNames[id - 1] : null;
		}

		/// <summary>The shader asset by name; one object per name for the run.</summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Shader s;
			if (!byName.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				byName[name] = s;
			}
			return s;
		}

		public static void SetGlobalFloat(string name, float value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalFloat(int nameID, float value) { globals.Set(nameID, value); }
		public static void SetGlobalVector(string name, Vector4 value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalVector(int nameID, Vector4 value) { globals.Set(nameID, value); }
		public static void SetGlobalColor(string name, Color value) { globals.Set(PropertyToID(name), value); }
		public static void SetGlobalTexture(string name, Texture value) { globals.Set(PropertyToID(name), value); }

		public static float GetGlobalFloat(string name) { return globals.Get<float>(PropertyToID(name)); }
		public static Vector4 GetGlobalVector(string name) { return globals.Get<Vector4>(PropertyToID(name)); }
		public static Color GetGlobalColor(string name) { return globals.Get<Color>(PropertyToID(name)); }
		public static Texture GetGlobalTexture(string name) { return globals.Get<Texture>(PropertyToID(name)); }

		public static void EnableKeyword(string keyword) { globals.EnableKeyword(keyword); }
		public static void DisableKeyword(string keyword) { globals.DisableKeyword(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return globals.IsKeywordEnabled(keyword); }
	}
}
