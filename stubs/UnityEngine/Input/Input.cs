// Stands in for Unity's legacy UnityEngine.Input: no device is connected. The keys, the pointer and the wheel read what a test's
// or try's own call sets (PressKey, ReleaseKey, MovePointer, Scroll), as a device's reading would; nothing in the program sets them.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		/// <summary>One key's reading: held or not from frame on (the first frame that reads the change), wasHeld before it.</summary>
		sealed class KeyState
		{
			public bool held, wasHeld;
			public int frame;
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
			k.wasHeld = Held(k);
			k.held = held;
			k.frame = k.wasHeld == held ? 0 : Time.frameCount + 1; // a change no frame has read yet is taken back
		}

		static bool Held(KeyState k) => Time.frameCount >= k.frame ? k.held : k.wasHeld;

		public static bool GetKey(KeyCode key) => s_Keys.TryGetValue(key, out KeyState k) && Held(k);
		public static bool GetKeyDown(KeyCode key) => s_Keys.TryGetValue(key, out KeyState k) && k.held && Time.frameCount == k.frame;
		public static bool GetMouseButtonDown(int button) { return false; }

		public static bool anyKey
		{
			get
			{
				foreach (KeyState k in s_Keys.Values) if (Held(k)) return true;
				return false;
			}
		}

		public static bool anyKeyDown
		{
			get
			{
				foreach (KeyState k in s_Keys.Values) if (k.held && Time.frameCount == k.frame) return true;
				return false;
			}
		}

		public static Vector3 mousePosition => s_Pointer;
		public static Vector2 mouseScrollDelta => Time.frameCount == s_ScrollFrame ? s_Scroll : Vector2.zero;
	}
}
