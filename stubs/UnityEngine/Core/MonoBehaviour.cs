// Stands in for Unity's UnityEngine.MonoBehaviour: script callbacks, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_OnEnableCalled;
		internal bool m_Started;
		internal int m_Order;
		internal long m_Seq;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		Lifecycle.Callbacks m_Callbacks;

		internal Lifecycle.Callbacks Callbacks
		{
			get { return m_Callbacks ?? (m_Callbacks = Lifecycle.For(GetType())); }
		}

		Action[] m_Phase;

		// FixedUpdate (0), Update (1) and LateUpdate (2) bound to this instance, or null when the script has none.
		internal Action PhaseCallback(int phase)
		{
			if (m_Phase == null)
			{
				Lifecycle.Callbacks cb = Callbacks;
				m_Phase = new Action[] { Bind(cb.FixedUpdate), Bind(cb.Update), Bind(cb.LateUpdate) };
			}
			return m_Phase[phase];
		}

		Action Bind(MethodInfo m)
		{
			if (m == null) return null;
			if (m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), this, m);
			return () => m.Invoke(this, null);
		}

		public static void print(object message) { Debug.Log(message); }

		// ----- coroutines -----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			m_Coroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Lifecycle.FindNamed(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			IEnumerator e = m.Invoke(this, args) as IEnumerator;
			if (e == null) return null;
			Coroutine co = StartCoroutine(e);
			if (co != null) co.m_MethodName = methodName;
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null) return;
			routine.Stop();
			m_Coroutines.Remove(routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null) return;
			foreach (Coroutine co in m_Coroutines.ToArray())
				if (co.m_Root == routine) StopCoroutine(co);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in m_Coroutines.ToArray())
				if (co.m_MethodName == methodName) StopCoroutine(co);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in m_Coroutines.ToArray()) co.Stop();
			m_Coroutines.Clear();
		}

		// ----- Invoke -----

		public void Invoke(string methodName, float time)
		{
			PlayerLoopRunner.AddInvoke(this, methodName, time, -1f);
		}
	}
}
