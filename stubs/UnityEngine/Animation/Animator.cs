// Stands in for Unity's UnityEngine.Animator (parameters held and read back; no state machine or pose is evaluated).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public bool isLooping { get; set; }
	}

	public partial class Animator : Behaviour
	{
		Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		Dictionary<int, int> m_Ints = new Dictionary<int, int>();
		Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		HashSet<int> m_Triggers = new HashSet<int>();
		object m_Owner;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public bool keepAnimatorStateOnDisable { get; set; }
		public bool isInitialized { get { return runtimeAnimatorController != null; } }
		public int layerCount { get { return 1; } }

		/// <summary>The same id Shader.PropertyToID would give: a stable number per name.</summary>
		public static int StringToHash(string name) { return Shader.PropertyToID(name); }

		/// <summary>An animator cloned field by field shares its tables with the original: take copies before changing them.</summary>
		void Own()
		{
			if (ReferenceEquals(m_Owner, this)) return;
			m_Owner = this;
			m_Floats = new Dictionary<int, float>(m_Floats);
			m_Ints = new Dictionary<int, int>(m_Ints);
			m_Bools = new Dictionary<int, bool>(m_Bools);
			m_Triggers = new HashSet<int>(m_Triggers);
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { Own(); m_Floats[id] = value; }
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { Own(); m_Ints[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { Own(); m_Bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

		/// <summary>A trigger stays set until reset (no state machine consumes it).</summary>
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { Own(); m_Triggers.Add(id); }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { Own(); m_Triggers.Remove(id); }
		internal bool IsTriggerSet(int id) { return m_Triggers.Contains(id); }

		public void Rebind()
		{
			Own();
			m_Floats.Clear();
			m_Ints.Clear();
			m_Bools.Clear();
			m_Triggers.Clear();
		}

		public void Update(float deltaTime) { }
	}
}
