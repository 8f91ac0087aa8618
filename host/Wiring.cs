// The start's scene-making helpers: objects made inactive, components added and their serialized fields filled, then woken.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// What a scene file would hold, made in code. Unity deserializes every serialized field of a component: arrays and lists
	/// empty, strings "", [Serializable] classes constructed, and the editor wires the references the designer set. Here
	/// <see cref="Fill"/> gives a component those defaults, and gives the reference fields that hold plain engine parts
	/// (UI graphics, canvas groups, transforms, cameras ...) and the game's own non-singleton view parts a child object
	/// of their own, so the game's code finds what it reads. Fields the builders set themselves are left as set.
	/// </summary>
	public static class Wiring
	{
		static readonly Assembly s_Engine = typeof(UnityEngine.Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> s_FieldsWithEngine = new Dictionary<Type, FieldInfo[]>();
		static int s_PrefabSeq;

		/// <summary>Types never made on the fly: the builders place them (singletons and heavy systems).</summary>
		public static readonly HashSet<Type> Explicit = new HashSet<Type>();

		/// <summary>
		/// While set, the game's interface parts (menus, "...UI" views) are not made on the fly: outside the UI scenes a field
		/// of that kind points into another scene, which the game links at run time itself.
		/// </summary>
		public static bool SkipInterfaceTypes;

		/// <summary>Log every game part made on the fly (environment HOST_VERBOSE=1).</summary>
		public static bool Verbose = Environment.GetEnvironmentVariable("HOST_VERBOSE") == "1";

		/// <summary>A new object, inactive unless asked, under a parent (or a root of the scene being built).</summary>
		public static GameObject Obj(string name, Transform parent = null, bool active = false)
		{
			GameObject go = new GameObject(name);
			if (!active) go.SetActive(false);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
				// interface objects are laid out by RectTransforms all the way down
				if (parent is RectTransform) go.AddComponent<RectTransform>();
			}
			return go;
		}

		/// <summary>A new object (inactive) carrying one component, its fields defaulted.</summary>
		public static T Make<T>(string name, Transform parent = null) where T : Component
		{
			GameObject go = Obj(name, parent);
			return Add<T>(go);
		}

		/// <summary>Adds a component and gives its serialized fields Unity's defaults (Awake runs only if the object is active).</summary>
		public static T Add<T>(GameObject go) where T : Component
		{
			T c = go.GetComponent<T>();
			if (c == null || typeof(T) == typeof(Component)) c = go.AddComponent<T>();
			Defaults(c);
			return c;
		}

		/// <summary>Sets fields from JSON the way asset files are read (asset references by name).</summary>
		public static T Set<T>(T target, string json) where T : class
		{
			AssetLoader.Apply(target, json);
			return target;
		}

		/// <summary>Sets a field (public or not, declared anywhere up the class chain) by name.</summary>
		public static void Field(object target, string name, object value)
		{
			FieldInfo f = FindField(target.GetType(), name);
			if (f == null) throw new MissingFieldException(target.GetType().Name, name);
			f.SetValue(target, value);
		}

		/// <summary>Reads a field (public or not) by name.</summary>
		public static T Get<T>(object target, string name)
		{
			FieldInfo f = FindField(target.GetType(), name);
			if (f == null) throw new MissingFieldException(target.GetType().Name, name);
			return (T)f.GetValue(target);
		}

		public static FieldInfo FindField(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			return null;
		}

		/// <summary>Calls a method (public or not) by name.</summary>
		public static object Call(object target, string name, params object[] args)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == args.Length)
					{
						try { return m.Invoke(target, args); }
						catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
					}
			throw new MissingMethodException(target.GetType().Name, name);
		}

		/// <summary>Fills an array field of a component type with that many children holding the element component.</summary>
		public static void FillArray(Component owner, string field, int count, int gameDepth = 2)
		{
			FieldInfo f = FindField(owner.GetType(), field);
			Type et = f.FieldType.GetElementType();
			Array arr = Array.CreateInstance(et, count);
			for (int i = 0; i < count; i++)
			{
				GameObject go = Obj(field + " " + i, owner.transform, true);
				Component c = go.AddComponent(et);
				Fill(c, gameDepth);
				arr.SetValue(c, i);
			}
			f.SetValue(owner, arr);
		}

		// ----- Unity's deserialization defaults -----

		static bool IsCore(Type t)
		{
			return t == typeof(UnityEngine.Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(object) || t == typeof(ValueType);
		}

		static bool IsSerializableType(Type t, int depth = 0)
		{
			if (depth > 8) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsGenericTypeDefinition || t.ContainsGenericParameters) return false;
			if (t.Assembly == s_Engine) return t.IsValueType || t.IsSerializable;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsSerializable;
		}

		/// <summary>The fields Unity would serialize on that type (public or [SerializeField], of a serializable type).</summary>
		public static FieldInfo[] Fields(Type type) { return Fields(type, false); }

		/// <summary>The serialized fields, with those declared by the engine's own classes when asked.</summary>
		public static FieldInfo[] Fields(Type type, bool withEngine)
		{
			FieldInfo[] result;
			Dictionary<Type, FieldInfo[]> cache = withEngine ? s_FieldsWithEngine : s_Fields;
			if (cache.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
			{
				if (t.Assembly == s_Engine && !withEngine) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					if (!IsSerializableType(f.FieldType)) continue;
					list.Add(f);
				}
			}
			result = list.ToArray();
			cache[type] = result;
			return result;
		}

		/// <summary>
		/// Gives the serialized fields of an object what Unity's deserializer gives them: arrays and lists empty instead of null,
		/// strings "", nested [Serializable] classes constructed (and defaulted in turn).
		/// </summary>
		public static void Defaults(object obj, int depth = 0)
		{
			if (obj == null || depth > 6) return;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				Type t = f.FieldType;
				if (typeof(UnityEngine.Object).IsAssignableFrom(t)) continue;
				object v = f.GetValue(obj);
				if (t == typeof(string))
				{
					if (v == null) f.SetValue(obj, "");
					continue;
				}
				if (t.IsArray)
				{
					if (v == null) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
					else if (!typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType()) && !t.GetElementType().IsPrimitive)
						foreach (object e in (Array)v) if (e != null && !e.GetType().IsValueType) Defaults(e, depth + 1);
					continue;
				}
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				{
					if (v == null) f.SetValue(obj, Activator.CreateInstance(t));
					else if (!typeof(UnityEngine.Object).IsAssignableFrom(t.GetGenericArguments()[0]))
						foreach (object e in (IList)v) if (e != null && !e.GetType().IsValueType) Defaults(e, depth + 1);
					continue;
				}
				if (t.IsClass)
				{
					if (v == null)
					{
						if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
						v = Activator.CreateInstance(t, true);
						f.SetValue(obj, v);
					}
					Defaults(v, depth + 1);
				}
				else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly != s_Engine)
				{
					object boxed = v;
					Defaults(boxed, depth + 1);
					f.SetValue(obj, boxed);
				}
			}
		}

		// ----- the designer's wiring, made plain -----

		static bool IsSingleton(Type t)
		{
			for (Type b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType)
			{
				foreach (FieldInfo f in b.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.FieldType == b && IsInstanceName(f.Name)) return true;
				foreach (PropertyInfo p in b.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (p.PropertyType == b && IsInstanceName(p.Name)) return true;
			}
			return false;
		}

		static Component Ancestor(Transform from, Type t)
		{
			for (Transform x = from; x != null; x = x.parent)
			{
				Component c = x.GetComponent(t);
				if (c != null) return c;
			}
			return null;
		}

		static bool IsEngine(Type t)
		{
			return t.Assembly == s_Engine || t.Namespace == "TMPro" || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine"));
		}

		static bool IsInstanceName(string n)
		{
			n = n.ToLowerInvariant();
			return n.Contains("instance") || n.Contains("singleton");
		}

		static bool Fillable(Type t, bool allowGame)
		{
			if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return false;
			if (t == typeof(GameObject)) return true;
			if (!typeof(Component).IsAssignableFrom(t)) return false;
			if (Explicit.Contains(t)) return false;
			if (t.Assembly == s_Engine || t.Namespace == "TMPro" || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))) return true;
			if (!allowGame) return false;
			// networked objects are spawned and linked by the network layer at run time
			if (typeof(Mirror.NetworkBehaviour).IsAssignableFrom(t)) return false;
			if (SkipInterfaceTypes && IsInterfaceType(t)) return false;
			return true;
		}

		static bool IsInterfaceType(Type t)
		{
			if (t.Name.EndsWith("UI") || t.Name.EndsWith("Menu") || t.Name.EndsWith("HUD") || t.Name == "HUD") return true;
			for (Type b = t; b != null; b = b.BaseType) if (b.Name == "UIMenu") return true;
			return false;
		}

		/// <summary>
		/// Gives a component's empty reference fields a child object holding that part (engine parts always; the game's own
		/// view parts down to 'gameDepth' levels), and fills those in turn. Fields named "...prefab..." get a prefab asset.
		/// </summary>
		public static void Fill(Component c, int gameDepth = 2)
		{
			Defaults(c);
			FillInto(c, c.transform, gameDepth, 0);
		}

		static void FillInto(object obj, Transform parent, int gameDepth, int level)
		{
			if (level > 8) return;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				Type t = f.FieldType;
				if (typeof(UnityEngine.Object).IsAssignableFrom(t))
				{
					UnityEngine.Object cur = (UnityEngine.Object)f.GetValue(obj);
					if (cur != null) continue;
					// a data asset the designer picked: the one asset of that type the data has
					if (typeof(ScriptableObject).IsAssignableFrom(t) && t.Assembly != s_Engine)
					{
						UnityEngine.Object[] all = AssetLoader.LoadAll(t);
						if (all.Length == 1)
						{
							if (Verbose) Debug.Log("[Host] linked " + parent.name + "." + f.Name + " to asset " + all[0].name);
							f.SetValue(obj, all[0]);
						}
						continue;
					}
					bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
					if (!Fillable(t, gameDepth > 0))
					{
						if (Verbose && typeof(Component).IsAssignableFrom(t)) Debug.Log("[Host] left empty: " + parent.name + "." + f.Name + " (" + t.Name + ")");
						continue;
					}
					// the designer links the one part of that kind the scene (or prefab) already has
					if (!prefab && typeof(Component).IsAssignableFrom(t) && !IsEngine(t))
					{
						// (the owner up the hierarchy, a part on the root object itself, or the only one of a kind that keeps a static instance)
						Component existing = Ancestor(parent, t) ?? parent.root.GetComponent(t);
						if (existing == null && IsSingleton(t)) existing = parent.root.GetComponentInChildren(t, true) ?? (Component)UnityEngine.Object.FindObjectOfType(t, true);
						if (existing != null)
						{
							if (Verbose) Debug.Log("[Host] linked " + parent.name + "." + f.Name + " to " + existing.name);
							f.SetValue(obj, existing);
							continue;
						}
					}
					UnityEngine.Object made = MakePart(t, f.Name, prefab ? null : parent, prefab, gameDepth, parent is RectTransform);
					if (made != null) f.SetValue(obj, made);
				}
				else if (!t.IsArray && !(t.IsGenericType) && t.IsClass && t != typeof(string))
				{
					object v = f.GetValue(obj);
					if (v != null) FillInto(v, parent, gameDepth, level + 1);
				}
			}
		}

		static UnityEngine.Object MakePart(Type t, string fieldName, Transform parent, bool prefab, int gameDepth, bool parentIsUI)
		{
			string name = fieldName.TrimStart('_');
			if (name.StartsWith("m_")) name = name.Substring(2);
			GameObject go;
			if (prefab) go = AssetLoader.CreatePrefab(name + "#" + (++s_PrefabSeq));
			else
			{
				go = new GameObject(name);
				go.transform.SetParent(parent, false);
				if (parent is RectTransform) go.AddComponent<RectTransform>();
			}
			if (t == typeof(GameObject)) return go;
			if (typeof(Transform).IsAssignableFrom(t))
			{
				if (t != typeof(Transform)) go.AddComponent(t);
				return go.transform;
			}
			if (prefab && parentIsUI) go.AddComponent<RectTransform>();
			bool game = !(t.Assembly == s_Engine || t.Namespace == "TMPro" || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")));
			Component c = go.AddComponent(t);
			if (c == null) return null;
			// an instanced prefab carries its prototype, which points back at it
			if (c is GPUInstancer.GPUInstancerPrefab gp && gp.prefabPrototype == null)
			{
				gp.prefabPrototype = ScriptableObject.CreateInstance<GPUInstancer.GPUInstancerPrefabPrototype>();
				gp.prefabPrototype.name = go.name + " Prototype";
				gp.prefabPrototype.prefabObject = go;
			}
			if (game && Verbose) Debug.Log("[Host] made " + t.Name + " for " + (parent != null ? parent.name + "." : "prefab ") + fieldName);
			Defaults(c);
			FillInto(c, go.transform, game ? gameDepth - 1 : gameDepth, 0);
			return c;
		}
	}
}
