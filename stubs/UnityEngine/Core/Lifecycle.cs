// Stands in for Unity's native script lifecycle: Awake/OnEnable/Start/OnDisable/OnDestroy dispatch, found by name like Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal sealed class Callbacks
		{
			public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
			public int order;
		}

		static readonly Dictionary<Type, Callbacks> s_Cache = new Dictionary<Type, Callbacks>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Named = new Dictionary<(Type, string), MethodInfo>();

		internal static Callbacks For(Type t)
		{
			Callbacks cb;
			if (s_Cache.TryGetValue(t, out cb)) return cb;
			cb = new Callbacks();
			cb.Awake = Find(t, "Awake");
			cb.OnEnable = Find(t, "OnEnable");
			cb.Start = Find(t, "Start");
			cb.Update = Find(t, "Update");
			cb.FixedUpdate = Find(t, "FixedUpdate");
			cb.LateUpdate = Find(t, "LateUpdate");
			cb.OnDisable = Find(t, "OnDisable");
			cb.OnDestroy = Find(t, "OnDestroy");
			cb.OnApplicationQuit = Find(t, "OnApplicationQuit");
			DefaultExecutionOrder deo = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
			cb.order = deo != null ? deo.order : 0;
			s_Cache[t] = cb;
			return cb;
		}

		static MethodInfo Find(Type t, string name, params Type[] args)
		{
			for (Type x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Object); x = x.BaseType)
			{
				MethodInfo m = x.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
			}
			return null;
		}

		internal static MethodInfo FindNamed(Type t, string name)
		{
			MethodInfo m;
			if (s_Named.TryGetValue((t, name), out m)) return m;
			for (Type x = t; x != null && m == null; x = x.BaseType)
				foreach (MethodInfo mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters) { m = mi; break; }
			s_Named[(t, name)] = m;
			return m;
		}

		// Calls a callback; an exception is logged and the caller goes on, as in Unity.
		internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args = null)
		{
			if (m == null) return null;
			try
			{
				return m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, mb);
			}
			catch (Exception e)
			{
				Debug.LogException(e, mb);
			}
			return null;
		}

		internal static bool SendMessageTo(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindNamed(mb.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			object r = Call(mb, m, args);
			if (r is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
			return true;
		}

		// ----- state changes -----

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || !c.m_GameObject.activeInHierarchy) return;
			Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (mb.m_Destroyed) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				PlayerLoopRunner.Register(mb);
				Call(mb, mb.Callbacks.Awake);
				if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
			}
			if (mb.m_Enabled && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				Call(mb, mb.Callbacks.OnEnable);
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Call(mb, mb.Callbacks.OnDisable);
			}
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			if (active)
			{
				foreach (Component c in ComponentsInTree(go, false))
					if (c is MonoBehaviour mb && mb.m_GameObject.activeInHierarchy) Activate(mb);
			}
			else
			{
				foreach (Component c in ComponentsInTree(go, true))
					if (c is MonoBehaviour mb)
					{
						Deactivate(mb);
						mb.StopAllCoroutines();
					}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_GameObject.activeInHierarchy) return;
			if (b.m_Enabled) Activate(mb);
			else Deactivate(mb);
		}

		// Destroy with no delay switches the object's scripts off at once (OnDisable now, no more Update); the object goes at the end of the frame.
		internal static void DisableForDestroy(Object obj)
		{
			if (obj is Behaviour b) b.enabled = false;
			else if (obj is GameObject go)
				foreach (Component c in ComponentsInTree(go, true))
					if (c is Behaviour cb) cb.enabled = false;
		}

		internal static void ComponentDestroyed(Component c)
		{
			if (c.m_Destroyed) return;
			if (c is MonoBehaviour mb)
			{
				Deactivate(mb);
				if (mb.m_Awoken) Call(mb, mb.Callbacks.OnDestroy);
				mb.StopAllCoroutines();
				PlayerLoopRunner.CancelInvoke(mb, null);
			}
			c.m_Destroyed = true;
			if (c.m_GameObject != null) c.m_GameObject.RemoveComponent(c);
		}

		// Components of a GameObject and its children, depth first (inactive children skipped unless asked).
		internal static List<Component> ComponentsInTree(GameObject go, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			Collect(go, includeInactive, list);
			return list;
		}

		static void Collect(GameObject go, bool includeInactive, List<Component> list)
		{
			if (go.m_Destroyed) return;
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed) list.Add(c);
			foreach (Transform t in go.transform.m_Children.ToArray())
				Collect(t.m_GameObject, includeInactive, list);
		}
	}
}
