// Stands in for Unity's UnityEngine.ScriptableObject: data objects made with CreateInstance, with Awake/OnEnable/OnDisable/OnDestroy.
using System;
using System.Reflection;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			so.CallAwake();
			return so;
		}

		internal void CallAwake()
		{
			Invoke("Awake");
			Invoke("OnEnable");
		}

		internal void CallOnDestroy()
		{
			Invoke("OnDisable");
			Invoke("OnDestroy");
		}

		void Invoke(string method)
		{
			for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null || m.IsAbstract) continue;
				try { m.Invoke(this, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
				return;
			}
		}
	}
}
