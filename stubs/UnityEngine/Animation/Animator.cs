// Stands in for Unity's UnityEngine.Animator (parameters held and read back; no state machine or pose is evaluated).
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Animator : Behaviour
	{
		Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		HashSet<int> m_Triggers = new HashSet<int>();
		int m_OwnerId; // the instance id of the object these tables belong to (a field-by-field clone carries the original's)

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
	}
}
