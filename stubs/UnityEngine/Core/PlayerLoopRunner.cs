// Stands in for Unity's player loop: the entry the start and the tests call to run frames.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Runs Unity's frame: Start, FixedUpdate, Update, coroutines, animators, LateUpdate, end of frame, Destroy.</summary>
	public static class PlayerLoopRunner
	{
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static long s_Seq;
		static bool s_SortNeeded;
		static readonly List<Coroutine> s_Parked = new List<Coroutine>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<(Object obj, float time)> s_TimedDestroy = new List<(Object, float)>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<Action> s_FrameActions = new List<Action>();

		sealed class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float repeat;
		}

		/// <summary>Number of frames run so far.</summary>
		public static int framesRun { get; private set; }

		internal static int fixedSteps;

		/// <summary>True while a frame is running.</summary>
		public static bool inFrame { get; private set; }

		/// <summary>Runs one frame.</summary>
		public static void RunFrame()
		{
			inFrame = true;
			try
			{
				Time.BeginFrame();
				SceneManagement.SceneManager.ProcessPending();
				RunStarts();
				// No physics runs in this stub's frame: Unity simulates physics and sends trigger
				// and collision messages after FixedUpdate, and renders before WaitForEndOfFrame
				// resumes.
				while (Time.StepFixed())
				{
					fixedSteps++;
					ForEach(0);
					ResumeCoroutines(CoroutinePhase.FixedUpdate);
				}
				RunStarts();
				ForEach(1);
				RunInvokes();
				ResumeCoroutines(CoroutinePhase.Update);
				RunFrameActions();
				Animator.UpdateAll(Time.deltaTime);
				ForEach(2);
				ResumeCoroutines(CoroutinePhase.EndOfFrame);
				ProcessDestroys();
			}
			finally
			{
				inFrame = false;
				framesRun++;
			}
		}

		/// <summary>Runs n frames (stops early when Application.Quit was called).</summary>
		public static void RunFrames(int n)
		{
			for (int i = 0; i < n && !Application.quitRequested; i++) RunFrame();
		}

		/// <summary>Runs frames until the predicate holds or maxFrames ran; returns whether it holds.</summary>
		public static bool RunUntil(Func<bool> predicate, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (predicate()) return true;
				if (Application.quitRequested) return predicate();
				RunFrame();
			}
			return predicate();
		}

		/// <summary>Runs frames until Application.Quit is called (or maxFrames when it is above 0), then shuts down.</summary>
		public static void RunUntilQuit(int maxFrames = 0)
		{
			int i = 0;
			while (!Application.quitRequested && (maxFrames <= 0 || i < maxFrames))
			{
				RunFrame();
				i++;
			}
			Shutdown();
		}

		/// <summary>What Unity does on quitting: OnApplicationQuit on every script, PlayerPrefs saved, then every object destroyed.</summary>
		public static void Shutdown()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed) Lifecycle.Call(mb, mb.Callbacks.OnApplicationQuit);
			try { PlayerPrefs.Save(); }
			catch (Exception e) { Debug.LogException(e); }
			foreach (GameObject go in ObjectRegistry.gameObjects.ToArray())
				if (!go.m_Destroyed && go.transform.m_Parent == null) go.DestroyNow();
		}

		/// <summary>Destroys every object and clears the loop, scenes, time, input and quit flag (for tests starting afresh).</summary>
		public static void Reset()
		{
			foreach (GameObject go in ObjectRegistry.gameObjects.ToArray())
				if (!go.m_Destroyed && go.transform.m_Parent == null) go.DestroyNow();
			foreach (Object o in ObjectRegistry.assets.ToArray()) o.DestroyNow();
			s_Behaviours.Clear();
			s_Parked.Clear();
			s_DestroyQueue.Clear();
			s_TimedDestroy.Clear();
			s_Invokes.Clear();
			s_FrameActions.Clear();
			framesRun = 0;
			Time.ResetClock();
			Input.ReleaseAll();
			InputSystem.InputSystem.StopMouse();
			Application.ResetQuit();
			SceneManagement.SceneManager.ResetScenes();
		}

		/// <summary>Calls the static [RuntimeInitializeOnLoadMethod] methods of an assembly that have the given load type, as Unity does at startup.</summary>
		public static void RunInitializeOnLoadMethods(Assembly assembly, RuntimeInitializeLoadType loadType)
		{
			Type[] types;
			try { types = assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { types = e.Types; }
			foreach (Type t in types)
			{
				if (t == null) continue;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					RuntimeInitializeOnLoadMethodAttribute a = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(m, typeof(RuntimeInitializeOnLoadMethodAttribute));
					if (a == null || a.loadType != loadType || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
					try { m.Invoke(null, null); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				}
			}
		}

		/// <summary>Runs an action at the next frame's Update phase (used by the stand-ins for deferred work).</summary>
		public static void Post(Action action) { s_FrameActions.Add(action); }

		// ----- internals -----

		internal static void Register(MonoBehaviour mb)
		{
			mb.m_Seq = ++s_Seq;
			mb.m_Order = mb.Callbacks.order;
			s_Behaviours.Add(mb);
			if (mb.m_Order != 0) s_SortNeeded = true;
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
				mb.m_Started = true;
				object r = Lifecycle.Call(mb, mb.Callbacks.Start);
				if (r is System.Collections.IEnumerator e && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
					mb.StartCoroutine(e);
			}
		}

		static List<MonoBehaviour> Snapshot()
		{
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			if (s_SortNeeded)
			{
				s_Behaviours.Sort((a, b) => a.m_Order != b.m_Order ? a.m_Order.CompareTo(b.m_Order) : a.m_Seq.CompareTo(b.m_Seq));
				s_SortNeeded = false;
			}
			return new List<MonoBehaviour>(s_Behaviours);
		}

		// phase 0 = FixedUpdate, 1 = Update, 2 = LateUpdate
		static void ForEach(int phase)
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (!mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
				Action a = mb.PhaseCallback(phase);
				if (a == null) continue;
				try { a(); }
				catch (Exception e) { Debug.LogException(e, mb); }
			}
		}

		internal static void Park(Coroutine co)
		{
			if (!s_Parked.Contains(co)) s_Parked.Add(co);
		}

		internal static void RemoveCoroutine(Coroutine co) { s_Parked.Remove(co); }

		static void ResumeCoroutines(CoroutinePhase phase)
		{
			foreach (Coroutine co in s_Parked.ToArray())
			{
				if (co.m_Done || co.m_Owner == null || co.m_Owner.m_Destroyed)
				{
					s_Parked.Remove(co);
					continue;
				}
				if (!co.Ready(phase)) continue;
				s_Parked.Remove(co);
				co.Step();
			}
		}

		static void RunFrameActions()
		{
			if (s_FrameActions.Count == 0) return;
			Action[] actions = s_FrameActions.ToArray();
			s_FrameActions.Clear();
			foreach (Action a in actions)
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + Math.Max(0f, time), repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			s_Invokes.RemoveAll(e => ReferenceEquals(e.target, mb) && (method == null || e.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (e.target.m_Destroyed) { s_Invokes.Remove(e); continue; }
				if (Time.time < e.time) continue;
				if (e.repeat > 0f) e.time += e.repeat;
				else s_Invokes.Remove(e);
				if (!e.target.m_GameObject.activeInHierarchy) continue;
				MethodInfo m = Lifecycle.FindNamed(e.target.GetType(), e.method);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
					continue;
				}
				Lifecycle.Call(e.target, m);
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj.m_DestroyQueued) return;
			obj.m_DestroyQueued = true;
			s_DestroyQueue.Add(obj);
		}

		internal static void ScheduleDestroy(Object obj, float time)
		{
			s_TimedDestroy.Add((obj, time));
		}

		static void ProcessDestroys()
		{
			for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
				if (Time.time >= s_TimedDestroy[i].time)
				{
					Object o = s_TimedDestroy[i].obj;
					s_TimedDestroy.RemoveAt(i);
					if (o) QueueDestroy(o);
				}
			while (s_DestroyQueue.Count > 0)
			{
				Object[] list = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object o in list)
					if (!o.m_Destroyed) o.DestroyNow();
			}
		}
	}
}
