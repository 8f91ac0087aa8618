// Stands in for Unity's UnityEngine.JsonUtility: public and [SerializeField] fields to and from JSON.
using System;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return FieldSerializer.Write(obj, prettyPrint);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object target = Activator.CreateInstance(type, true);
			using (JsonDocument doc = Parse(json))
				FieldSerializer.ReadInto(target, type, doc.RootElement, FieldSerializer.ResolveInstanceId);
			return target;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			using (JsonDocument doc = Parse(json))
				FieldSerializer.ReadInto(objectToOverwrite, objectToOverwrite.GetType(), doc.RootElement, FieldSerializer.ResolveInstanceId);
		}

		static JsonDocument Parse(string json)
		{
			try
			{
				return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}
	}
}
