// Stands in for Unity's UnityEngine.Time: a clock that advances by a fixed step per frame.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Real = Stopwatch.StartNew();
		static float s_Time, s_Unscaled, s_Delta, s_UnscaledDelta, s_FixedTime, s_FixedUnscaled;
		static float s_TimeScale = 1f;
		static int s_FrameCount;
		static bool s_InFixed;

		/// <summary>The fixed step each frame advances (Unity's captureDeltaTime); 1/60 s by default.</summary>
		public static float captureDeltaTime { get; set; } = 1f / 60f;

		public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
		public static float unscaledTime { get { return s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get { return s_FixedTime; } }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get { return s_FrameCount; } }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static float realtimeSinceStartup { get { return (float)s_Real.Elapsed.TotalSeconds; } }
		public static double realtimeSinceStartupAsDouble { get { return s_Real.Elapsed.TotalSeconds; } }

		internal static void BeginFrame()
		{
			s_FrameCount++;
			s_UnscaledDelta = captureDeltaTime;
			s_Unscaled += s_UnscaledDelta;
			s_Delta = System.Math.Min(s_UnscaledDelta, maximumDeltaTime) * s_TimeScale;
			s_Time += s_Delta;
		}

		// Advances the fixed clock by one step when it is behind the frame clock; FixedUpdate runs while true.
		internal static bool StepFixed()
		{
			s_InFixed = false;
			if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time + 1e-6f) return false;
			s_FixedTime += fixedDeltaTime;
			s_FixedUnscaled += fixedDeltaTime;
			s_InFixed = true;
			return true;
		}

		internal static void ResetClock()
		{
			s_Time = s_Unscaled = s_Delta = s_UnscaledDelta = s_FixedTime = s_FixedUnscaled = 0f;
			s_TimeScale = 1f;
			s_FrameCount = 0;
			s_InFixed = false;
		}
	}
}
