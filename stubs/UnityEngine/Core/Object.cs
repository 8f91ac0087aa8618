// Stands in for Unity's UnityEngine.Object: names, instance ids, Unity's null for destroyed objects, Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_NextId = 0;
		internal readonly int m_InstanceID;
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;
		string m_Name = "";

		public Object()
		{
			m_InstanceID = System.Threading.Interlocked.Decrement(ref s_NextId);
			ObjectRegistry.RegisterId(this);
			if (this is ScriptableObject)
				ObjectRegistry.assets.Add(this);
		}

		public virtual string name
		{
			get { return NameCore(); }
			set { SetNameCore(value); }
		}

		internal virtual string NameCore() { return m_Name; }
		internal virtual void SetNameCore(string value) { m_Name = value ?? ""; }

		public int GetInstanceID() { return m_InstanceID; }

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return CompareBaseObjects(this, o);
		}

		public override string ToString()
		{
			return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		static bool IsNullOrDestroyed(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		static bool CompareBaseObjects(Object a, Object b)
		{
			bool an = IsNullOrDestroyed(a), bn = IsNullOrDestroyed(b);
			if (an && bn) return true;
			if (an || bn) return false;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !IsNullOrDestroyed(exists); }

		// ----- destruction -----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNullOrDestroyed(obj)) return;
			if (t > 0f)
				PlayerLoopRunner.ScheduleDestroy(obj, Time.time + t);
			else
			{
				PlayerLoopRunner.QueueDestroy(obj);
				Lifecycle.DisableForDestroy(obj);
			}
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// This stub ignores allowDestroyingAssets and destroys an asset either way; Unity refuses
		/// to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNullOrDestroyed(obj)) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
			ObjectRegistry.assets.Remove(this);
			if (this is ScriptableObject so) so.CallOnDestroy();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component c) go = c.gameObject;
			if (go == null) return;
			// For a child object this stub moves its root; Unity applies it only to root objects
			// and warns for a child.
			go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
		}

		// ----- instantiation -----

		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return ObjectCloner.Clone(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return ObjectCloner.Clone(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return ObjectCloner.Clone(original, parent, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)ObjectCloner.Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)ObjectCloner.Clone(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)ObjectCloner.Clone(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)ObjectCloner.Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)ObjectCloner.Clone(original, parent, true, position, rotation);
		}

		// ----- finding -----

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
		public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }

		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			foreach (Object o in ObjectRegistry.Enumerate(type, includeInactive)) return o;
			return null;
		}

		public static T FindFirstObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }
		public static T FindAnyObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in ObjectRegistry.Enumerate(typeof(T), includeInactive)) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }

		public static Object[] FindObjectsOfType(Type type, bool includeInactive)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in ObjectRegistry.Enumerate(type, includeInactive)) list.Add(o);
			return list.ToArray();
		}
	}
}
