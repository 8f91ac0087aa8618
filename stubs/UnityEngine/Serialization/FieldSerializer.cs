// Stands in for Unity's serializer: which fields are serialized, and reading/writing them as JSON (used by JsonUtility and the asset loader).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Types declared in this stub assembly keep their readonly and non-public fields without
	/// [SerializeField], unlike Unity, which never serializes readonly fields and needs
	/// [SerializeField] on private ones.
	/// </summary>
	internal static class FieldSerializer
	{
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly s_Stubs = typeof(Object).Assembly;

		static bool IsCore(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
		}

		// Can a value of this type be serialized the way Unity does?
		internal static bool IsSerializableType(Type t, int depth = 0)
		{
			if (depth > 8) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			// Arrays of arrays and lists of lists pass this check, unlike Unity, which does not
			// serialize a collection held directly in another collection.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsGenericTypeDefinition || t.ContainsGenericParameters) return false;
			if (t.Assembly == s_Stubs) return t.IsValueType || t.IsSerializable;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsSerializable;
		}

		// A [SerializeReference] field: a class or interface, or a list/array of them (the value's own type is written as "$type").
		static bool IsReferenceSlot(Type t)
		{
			if (t.IsArray) t = t.GetElementType();
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
			return (t.IsClass || t.IsInterface) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}

		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			lock (s_Fields)
				if (s_Fields.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && !IsCore(t) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
			foreach (Type t in chain)
			{
				bool stub = t.Assembly == s_Stubs;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || (f.IsInitOnly && !stub)) continue;
					if (!stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !f.IsDefined(typeof(SerializeReference), true)) continue;
					if (!IsSerializableType(f.FieldType) && !(f.IsDefined(typeof(SerializeReference), true) && IsReferenceSlot(f.FieldType))) continue;
					list.Add(f);
				}
			}
			result = list.ToArray();
			lock (s_Fields) s_Fields[type] = result;
			return result;
		}

		// ----- writing -----

		internal static string Write(object obj, bool pretty)
		{
			StringBuilder sb = new StringBuilder();
			WriteObject(sb, obj, obj.GetType(), pretty, 0);
			return sb.ToString();
		}

		static void Indent(StringBuilder sb, bool pretty, int level)
		{
			if (!pretty) return;
			sb.Append('\n');
			sb.Append(' ', level * 4);
		}

		static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int level)
		{
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in Fields(type))
			{
				if (!first) sb.Append(',');
				first = false;
				Indent(sb, pretty, level + 1);
				WriteString(sb, f.Name);
				sb.Append(pretty ? ": " : ":");
				WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, level + 1);
			}
			if (!first) Indent(sb, pretty, level);
			sb.Append('}');
		}

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int level)
		{
			if (level > 10) { sb.Append("null"); return; }
			if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
			if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
			if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
			if (t == typeof(float))
			{
				float f = (float)v;
				if (float.IsNaN(f) || float.IsInfinity(f)) WriteString(sb, f.ToString(CultureInfo.InvariantCulture));
				else sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
				return;
			}
			if (t == typeof(double))
			{
				double d = (double)v;
				if (double.IsNaN(d) || double.IsInfinity(d)) WriteString(sb, d.ToString(CultureInfo.InvariantCulture));
				else sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
				return;
			}
			if (t == typeof(char)) { sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture)); return; }
			if (t.IsPrimitive || t == typeof(decimal)) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
			if (typeof(Object).IsAssignableFrom(t))
			{
				Object o = v as Object;
				sb.Append("{\"instanceID\":").Append(o ? o.GetInstanceID() : 0).Append('}');
				return;
			}
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				sb.Append('[');
				bool first = true;
				if (v != null)
					foreach (object x in (IEnumerable)v)
					{
						if (!first) sb.Append(',');
						first = false;
						Indent(sb, pretty, level + 1);
						WriteValue(sb, x, et, pretty, level + 1);
					}
				if (!first) Indent(sb, pretty, level);
				sb.Append(']');
				return;
			}
			if (v == null)
			{
				if (t.IsAbstract || t.IsInterface) { sb.Append("null"); return; }
				try { v = Activator.CreateInstance(t, true); }
				catch (Exception) { sb.Append("{}"); return; }
			}
			Type rt = v.GetType();
			if (rt != t && !t.IsValueType)
			{
				StringBuilder inner = new StringBuilder();
				WriteObject(inner, v, rt, pretty, level);
				sb.Append("{\"$type\":");
				WriteString(sb, rt.FullName);
				sb.Append(inner.Length > 2 ? "," : "").Append(inner.ToString(1, inner.Length - 1));
				return;
			}
			WriteObject(sb, v, t, pretty, level);
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		// ----- reading -----

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		// A type by full or simple name that is assignable to baseType, searched in every loaded assembly.
		internal static Type FindType(string name, Type baseType)
		{
			string key = baseType.FullName + "|" + name;
			Type t;
			lock (s_Types)
				if (s_Types.TryGetValue(key, out t)) return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type x = a.GetType(name, false);
				if (x != null && baseType.IsAssignableFrom(x)) { t = x; break; }
			}
			if (t == null)
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = a.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type x in types)
						if (x != null && x.Name == name && baseType.IsAssignableFrom(x)) { t = x; break; }
					if (t != null) break;
				}
			lock (s_Types) s_Types[key] = t;
			return t;
		}

		/// <summary>Resolves a JSON value standing for a reference to a UnityEngine.Object of the given type.</summary>
		internal delegate Object ReferenceResolver(JsonElement value, Type type);

		internal static Object ResolveInstanceId(JsonElement value, Type type)
		{
			if (value.ValueKind == JsonValueKind.Object && value.TryGetProperty("instanceID", out JsonElement id) && id.TryGetInt32(out int n))
			{
				Object o = ObjectRegistry.FindById(n);
				return o != null && type.IsInstanceOfType(o) ? o : null;
			}
			return null;
		}

		/// <summary>When set (by the asset loader), JSON keys that name no serialized field are reported.</summary>
		[ThreadStatic] internal static string s_WarnUnknownIn;

		internal static void ReadInto(object target, Type type, JsonElement json, ReferenceResolver refs)
		{
			if (json.ValueKind != JsonValueKind.Object) return;
			if (s_WarnUnknownIn != null)
				foreach (JsonProperty p in json.EnumerateObject())
				{
					if (p.Name.StartsWith("$")) continue;
					bool known = false;
					foreach (FieldInfo f in Fields(type))
						if (f.Name == p.Name || Array.Exists((Serialization.FormerlySerializedAsAttribute[])f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false), a => a.oldName == p.Name)) { known = true; break; }
					if (!known) Debug.LogWarning(s_WarnUnknownIn + ": " + type.Name + " has no serialized field '" + p.Name + "'");
				}
			foreach (FieldInfo f in Fields(type))
			{
				JsonElement v;
				if (!TryGet(json, f, out v)) continue;
				try
				{
					object current = f.GetValue(target);
					f.SetValue(target, ReadValue(v, f.FieldType, current, refs, 0));
				}
				catch (Exception e)
				{
					Debug.LogWarning("JSON: field " + type.Name + "." + f.Name + " not read: " + e.Message);
				}
			}
		}

		static bool TryGet(JsonElement json, FieldInfo f, out JsonElement v)
		{
			if (json.TryGetProperty(f.Name, out v)) return true;
			foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
				if (json.TryGetProperty(a.oldName, out v)) return true;
			return false;
		}

		internal static object ReadValue(JsonElement v, Type t, object current, ReferenceResolver refs, int depth)
		{
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
			if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
			if (t.IsEnum)
			{
				if (v.ValueKind == JsonValueKind.String) return Enum.Parse(t, v.GetString(), true);
				return Enum.ToObject(t, v.GetInt64());
			}
			if (t.IsPrimitive || t == typeof(decimal))
			{
				double d;
				if (v.ValueKind == JsonValueKind.String) d = double.Parse(v.GetString(), CultureInfo.InvariantCulture);
				else if (v.ValueKind == JsonValueKind.True) d = 1;
				else if (v.ValueKind == JsonValueKind.False) d = 0;
				else if (t == typeof(long) && v.TryGetInt64(out long l)) return l;
				else if (t == typeof(ulong) && v.TryGetUInt64(out ulong ul)) return ul;
				else d = v.GetDouble();
				if (t == typeof(float)) return (float)d;
				if (t == typeof(double)) return d;
				if (t == typeof(char)) return (char)(int)d;
				return Convert.ChangeType(Math.Round(d), t, CultureInfo.InvariantCulture);
			}
			if (typeof(Object).IsAssignableFrom(t))
				return refs != null ? refs(v, t) : null;
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = new List<object>();
				if (v.ValueKind == JsonValueKind.Array)
					foreach (JsonElement x in v.EnumerateArray())
						items.Add(ReadValue(x, et, null, refs, depth + 1));
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(et, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object x in items) list.Add(x);
				return list;
			}
			if (v.ValueKind == JsonValueKind.Null && !t.IsValueType) return null;
			if (v.ValueKind != JsonValueKind.Object || depth > 10) return current;
			if (v.TryGetProperty("$type", out JsonElement tn) && tn.ValueKind == JsonValueKind.String)
			{
				Type concrete = FindType(tn.GetString(), t);
				if (concrete == null) throw new ArgumentException("unknown \"$type\" " + tn.GetString() + " for " + t.Name);
				if (current == null || current.GetType() != concrete) current = null;
				t = concrete;
			}
			if (t.IsAbstract || t.IsInterface) return current;
			// A class without a parameterless constructor is made blank, as Unity's serializer does.
			object target = current ?? (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t));
			ReadInto(target, t, v, refs);
			return target;
		}
	}
}
