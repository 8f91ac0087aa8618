// Stands in for Unity's Instantiate: clones a GameObject tree with its components (serialized fields copied, references inside the tree remapped) or an asset.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is ScriptableObject so) return CloneAsset(so);
			GameObject srcGo = original is GameObject g ? g : ((Component)original).gameObject;
			if (srcGo == null) return CloneAsset(original);
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(srcGo, map);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component src && !(src is Transform))
					CopyFields(src, kv.Value, map, src.GetType());
			Transform rt = root.transform;
			Transform st = srcGo.transform;
			if (parent != null)
			{
				rt.m_Parent = parent;
				parent.m_Children.Add(rt);
				root.m_SceneHandle = parent.root.gameObject.m_SceneHandle;
			}
			if (position.HasValue)
			{
				rt.position = position.Value;
				rt.rotation = rotation.Value;
			}
			else if (parent != null && worldSpace)
			{
				rt.position = st.position;
				rt.rotation = st.rotation;
			}
			root.m_ActiveSelf = srcGo.m_ActiveSelf;
			if (root.activeInHierarchy) Lifecycle.HierarchyActiveChanged(root, true);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name, src.transform.GetType());
			dst.m_ActiveSelf = false;
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.isStatic = src.isStatic;
			Transform ts = src.transform, td = dst.transform;
			td.m_LocalPosition = ts.m_LocalPosition;
			td.m_LocalRotation = ts.m_LocalRotation;
			td.m_LocalScale = ts.m_LocalScale;
			CopyFields(ts, td, map, ts.GetType());
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = dst;
				if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				dst.m_Components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in ts.m_Children)
			{
				GameObject cg = CloneTree(child.m_GameObject, map);
				cg.m_ActiveSelf = child.m_GameObject.m_ActiveSelf;
				cg.transform.m_Parent = td;
				td.m_Children.Add(cg.transform);
			}
			return dst;
		}

		static Object CloneAsset(Object src)
		{
			Object dst = (Object)Activator.CreateInstance(src.GetType(), true);
			CopyFields(src, dst, null, src.GetType());
			dst.name = src.name + "(Clone)";
			if (dst is ScriptableObject so) so.CallAwake();
			return dst;
		}

		static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);
		}

		// Unity's serialized fields: public or [SerializeField], not static, not [NonSerialized]; stand-in types copy all their fields.
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] result;
			if (s_Fields.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCoreType(t) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				bool stub = t.Assembly == s_StubAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !stub) continue;
					if (f.IsNotSerialized && !stub) continue;
					if (!stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !f.IsDefined(typeof(SerializeReference), true)) continue;
					if (!stub && !f.IsDefined(typeof(SerializeReference), true) && !FieldSerializer.IsSerializableType(f.FieldType)) continue;
					list.Add(f);
				}
			}
			result = list.ToArray();
			s_Fields[type] = result;
			return result;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Type type)
		{
			foreach (FieldInfo f in SerializedFields(type))
			{
				try
				{
					bool stub = f.DeclaringType.Assembly == s_StubAssembly;
					object v = f.GetValue(src);
					f.SetValue(dst, stub ? Remap(v, map) : CopyValue(v, map, 0));
				}
				catch (Exception e)
				{
					Debug.LogWarning("Instantiate: field " + type.Name + "." + f.Name + " not copied: " + e.Message);
				}
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o && map != null && map.TryGetValue(o, out Object n)) return n;
			// A UnityEvent field gets a new, empty event in this stub, so listeners set in the
			// Inspector are dropped; Unity's Instantiate copies those persistent listeners into
			// the clone.
			if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType(), true);
			return v;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object || v is Events.UnityEventBase) return Remap(v, map);
			Type t = v.GetType();
			// Objects of reference types from this stub assembly are shared between original and
			// clone here, while Unity copies the serialized data of such fields.
			if (t.IsPrimitive || t.IsEnum || v is string || t.Assembly == s_StubAssembly || depth > 10) return v;
			if (v is Delegate) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return a.Clone();
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList n = (IList)Activator.CreateInstance(t, l.Count);
				foreach (object x in l) n.Add(CopyValue(x, map, depth + 1));
				return n;
			}
			if (!t.IsSerializable && !t.IsValueType) return v;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
			object copy;
			try { copy = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true); }
			catch (Exception) { return v; }
			if (t.IsValueType)
			{
				object boxed = copy;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(boxed, CopyValue(f.GetValue(v), map, depth + 1));
				return boxed;
			}
			foreach (FieldInfo f in SerializedFields(t))
				f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}
}
