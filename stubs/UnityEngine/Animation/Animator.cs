// Stands in for Unity's UnityEngine.Animator (parameters held and read back; a controller from the data plays the state its bool parameters select and sends its clip's events; no pose is evaluated).
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Animator : Behaviour
	{
		Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		HashSet<int> m_Triggers = new HashSet<int>();
		int m_OwnerId; // the instance id of the object these tables belong to (a field-by-field clone carries the original's)
		RuntimeAnimatorController m_Controller;
		string m_State; // the name of the state playing (null: none)
		float m_StateTime; // how far into its clip
		static readonly List<Animator> s_All = new List<Animator>(); // every animator made (clones too), for the frame's playing

		public Animator() { s_All.Add(this); }

		/// <summary>The controller whose states this animator plays.</summary>
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; m_State = null; }
		}

		/// <summary>The same id Shader.PropertyToID would give: a stable number per name.</summary>
		public static int StringToHash(string name) { return Shader.PropertyToID(name); }

		/// <summary>An animator cloned field by field shares its tables with the original: take copies before changing them.</summary>
		void Own()
		{
			if (m_OwnerId == GetInstanceID()) return;
			m_OwnerId = GetInstanceID();
			m_Floats = new Dictionary<int, float>(m_Floats);
			m_Bools = new Dictionary<int, bool>(m_Bools);
			m_Triggers = new HashSet<int>(m_Triggers);
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { Own(); m_Floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { Own(); m_Bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

		/// <summary>A trigger stays set until reset (no state machine consumes it).</summary>
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { Own(); m_Triggers.Add(id); }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { Own(); m_Triggers.Remove(id); }

		/// <summary>Stops playback: the animator is disabled (its parameters are kept).</summary>
		public void Stop() { enabled = false; }

		/// <summary>
		/// Plays each active animator's controller for one frame (the player loop calls it after Update, where Unity evaluates
		/// animators): the state its parameters select advances by the frame's time, and every event its clip passes is sent.
		/// </summary>
		internal static void UpdateAll(float deltaTime)
		{
			s_All.RemoveAll(a => a.m_Destroyed);
			foreach (Animator a in s_All.ToArray())
				if (a.m_Controller != null && a.isActiveAndEnabled) a.Play(deltaTime);
		}

		/// <summary>
		/// The selected state starts from its beginning when it changes; the events between the clip's old and new time are
		/// sent to the components of this object by name, as Unity's animation events are (a looping clip wraps round).
		/// </summary>
		void Play(float deltaTime)
		{
			RuntimeAnimatorController.State state = Selected();
			string name = state != null ? state.name : null;
			if (name != m_State)
			{
				m_State = name;
				m_StateTime = 0f;
			}
			if (state == null) return;
			float from = m_StateTime, to = from + deltaTime;
			m_StateTime = state.loop ? to % state.length : to;
			for (float cycle = 0f; cycle < to; cycle += state.length)
			{
				if (state.events != null)
					foreach (RuntimeAnimatorController.Event e in state.events)
						if (cycle + e.time >= from && cycle + e.time < to && !m_Destroyed) m_GameObject.SendMessage(e.functionName);
				if (!state.loop) break;
			}
		}

		/// <summary>The controller's first state whose bool conditions all hold, or null.</summary>
		RuntimeAnimatorController.State Selected()
		{
			if (m_Controller.states == null) return null;
			foreach (RuntimeAnimatorController.State s in m_Controller.states)
			{
				bool holds = true;
				if (s.conditions != null)
					foreach (RuntimeAnimatorController.Condition c in s.conditions)
						holds &= GetBool(c.parameter) == c.value;
				if (holds) return s;
			}
			return null;
		}
	}
}
