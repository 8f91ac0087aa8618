// Stands in for Unity's UnityEngine.PlayerPrefs: keys and values kept in a JSON file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		/// <summary>
		/// Unity keeps PlayerPrefs in a per-platform store, such as the registry on Windows, not in
		/// a file in persistentDataPath.
		/// </summary>
		const string FileName = "PlayerPrefs.json";
		static Dictionary<string, object> s_Values;
		static string s_LoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (s_Values == null || s_LoadedFrom != path) Load(path);
				return s_Values;
			}
		}

		static void Load(string path)
		{
			s_Values = new Dictionary<string, object>();
			s_LoadedFrom = path;
			if (!File.Exists(path)) return;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						JsonElement e = p.Value;
						string type = e.GetProperty("t").GetString();
						JsonElement v = e.GetProperty("v");
						if (type == "i") s_Values[p.Name] = v.GetInt32();
						else if (type == "f") s_Values[p.Name] = v.GetSingle();
						else s_Values[p.Name] = v.GetString();
					}
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
			}
		}

		public static void Save()
		{
			Dictionary<string, object> values = Values;
			string path = FilePath;
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> kv in values)
					{
						w.WriteStartObject(kv.Key);
						if (kv.Value is int i) { w.WriteString("t", "i"); w.WriteNumber("v", i); }
						else if (kv.Value is float f) { w.WriteString("t", "f"); w.WriteNumber("v", f); }
						else { w.WriteString("t", "s"); w.WriteString("v", (string)kv.Value); }
						w.WriteEndObject();
					}
					w.WriteEndObject();
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, ms.ToArray());
			}
		}

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
	}
}
