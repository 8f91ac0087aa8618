using TMPro;
using UnityEngine;

namespace RFLib
{
	/// <summary>
	/// The helpers that the conveyor and menu code reach as FHG_Utils; each is WELVEREL_Utils'
	/// helper of the same name.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Every member only forwards. Behaviour on null, empty or out-of-range input is whatever
		/// WELVEREL_Utils does.
		/// </summary>
		public static void ToggleActive(GameObject obj, bool active) => WELVEREL_Utils.ToggleActive(obj, active);
		public static void ToggleAlpha(CanvasGroup group, bool visible) => WELVEREL_Utils.ToggleAlpha(group, visible);
		public static void ToggleEverything(CanvasGroup group, bool on) => WELVEREL_Utils.ToggleEverything(group, on);
		public static void SetTextIfChanged(TMP_Text text, string value) => WELVEREL_Utils.SetTextIfChanged(text, value);
		public static void SetLocFormatString(TMP_Text text, string format, params object[] args) => WELVEREL_Utils.SetLocFormatString(text, format, args);
		public static int FloorToInt(float value) => WELVEREL_Utils.FloorToInt(value);
		public static int CeilToInt(float value) => WELVEREL_Utils.CeilToInt(value);
		public static int RoundToInt(float value) => WELVEREL_Utils.RoundToInt(value);
		public static float Abs(float value) => WELVEREL_Utils.Abs(value);
		/// <summary>
		/// The vectors are passed as in, so they go by read-only reference instead of being copied.
		/// </summary>
		public static float Dot(in Vector3 a, in Vector3 b) => WELVEREL_Utils.Dot(in a, in b);
		public static float Distance(in Vector3 a, in Vector3 b) => WELVEREL_Utils.Distance(in a, in b);
		public static Vector3 DirectionTo(in Vector3 from, in Vector3 to) => WELVEREL_Utils.DirectionTo(in from, in to);
		public static T First<T>(System.Collections.Generic.List<T> list) => WELVEREL_Utils.First(list);
		public static T Last<T>(System.Collections.Generic.List<T> list) => WELVEREL_Utils.Last(list);
		/// <summary>
		/// bytes is passed by ref, so the helper may replace the array. Read the caller's variable
		/// after the call, not an earlier copy of it.
		/// </summary>
		public static void UnsafeCopyToBytes<T>(in T value, ref byte[] bytes) where T : unmanaged => WELVEREL_Utils.UnsafeCopyToBytes(in value, ref bytes);
		public static void UnsafeReadFromBytes<T>(out T value, in byte[] bytes) where T : unmanaged => WELVEREL_Utils.UnsafeReadFromBytes(out value, in bytes);
	}
}
