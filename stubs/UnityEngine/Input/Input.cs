// Stands in for Unity's legacy UnityEngine.Input: no device is connected. The keys, the pointer and the wheel read what a test's
// or try's own call sets (PressKey, ReleaseKey, MovePointer, Scroll), as a device's reading would; nothing in the program sets them.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		/// <summary>
		/// One key's or button's reading as a device gives it: a change is read from the next frame on (changed that one frame);
		/// one that no frame has read yet is taken back. Rewired's stand-in keeps its buttons in these too.
		/// </summary>
		internal class KeyState
		{
			bool m_Held, m_WasHeld;
			int m_Frame; // the first frame that reads the change

			/// <summary>Held (or let go) from the next frame on; false when that changes nothing a frame has read.</summary>
			internal bool Set(bool held)
			{
				m_WasHeld = this.held;
				m_Held = held;
				m_Frame = m_WasHeld == held ? 0 : Time.frameCount + 1;
				return m_Frame != 0;
			}

			internal bool held => Time.frameCount >= m_Frame ? m_Held : m_WasHeld;

			/// <summary>Whether this frame reads the change to held (true: the press; false: the release).</summary>
			internal bool Changed(bool to) => m_Held == to && Time.frameCount == m_Frame;
		}

		static readonly Dictionary<KeyCode, KeyState> s_Keys = new Dictionary<KeyCode, KeyState>();
		static Vector3 s_Pointer;
		static Vector2 s_Scroll;
		static int s_ScrollFrame = -1;

		/// <summary>Holds the key down from the next frame on (a test's or try's own call: the device's part).</summary>
		public static void PressKey(KeyCode key) { Set(key, true); }

		/// <summary>Lets the key go from the next frame on.</summary>
		public static void ReleaseKey(KeyCode key) { Set(key, false); }

		/// <summary>Puts the pointer at this screen position (in pixels, from the bottom left), kept until moved again.</summary>
		public static void MovePointer(Vector3 position) { s_Pointer = position; }

		/// <summary>Turns the wheel by delta, read in the next frame only.</summary>
		public static void Scroll(Vector2 delta)
		{
			s_Scroll = delta;
			s_ScrollFrame = Time.frameCount + 1;
		}

		/// <summary>No key held, the pointer at the corner and the wheel still, as when the loop starts (its frame count starts again).</summary>
		internal static void ReleaseAll()
		{
			s_Keys.Clear();
			s_Pointer = Vector3.zero;
			s_ScrollFrame = -1;
		}

		static void Set(KeyCode key, bool held)
		{
			if (!s_Keys.TryGetValue(key, out KeyState k)) s_Keys[key] = k = new KeyState();
			k.Set(held);
		}

		public static bool GetKey(KeyCode key) => s_Keys.TryGetValue(key, out KeyState k) && k.held;
		public static bool GetKeyDown(KeyCode key) => s_Keys.TryGetValue(key, out KeyState k) && k.Changed(true);
		public static bool GetMouseButtonDown(int button) { return false; }

		public static bool anyKey
		{
			get
			{
				foreach (KeyState k in s_Keys.Values) if (k.held) return true;
				return false;
			}
		}

		public static bool anyKeyDown
		{
			get
			{
				foreach (KeyState k in s_Keys.Values) if (k.Changed(true)) return true;
				return false;
			}
		}

		public static Vector3 mousePosition => s_Pointer;
		public static Vector2 mouseScrollDelta => Time.frameCount == s_ScrollFrame ? s_Scroll : Vector2.zero;
	}
}
