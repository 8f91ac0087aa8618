// Stands in for Unity's UnityEngine.Screen: a headless screen holding the resolution and mode that are set (1920x1080 at 60 Hz at first).
namespace UnityEngine
{
	public enum FullScreenMode
	{
		ExclusiveFullScreen = 0,
		FullScreenWindow = 1,
		MaximizedWindow = 2,
		Windowed = 3
	}

	public struct RefreshRate
	{
		public uint numerator;
		public uint denominator;
		public double value { get { return denominator == 0 ? 0.0 : (double)numerator / denominator; } }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public RefreshRate refreshRateRatio
		{
			get { return new RefreshRate { numerator = (uint)refreshRate, denominator = 1 }; }
			set { refreshRate = (int)System.Math.Round(value.value); }
		}

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public struct DisplayInfo
	{
		public int width;
		public int height;
		public RefreshRate refreshRate;
		public string name;
	}

	public static class Screen
	{
		static Resolution s_Current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;

		public static int width { get { return s_Current.width; } }
		public static int height { get { return s_Current.height; } }
		public static Resolution currentResolution { get { return s_Current; } }
		/// <summary>
		/// Lists only the current resolution, unlike Unity, which lists every full-screen mode the
		/// monitor supports.
		/// </summary>
		public static Resolution[] resolutions { get { return new Resolution[] { s_Current }; } }

		public static DisplayInfo mainWindowDisplayInfo
		{
			get { return new DisplayInfo { width = s_Current.width, height = s_Current.height, refreshRate = s_Current.refreshRateRatio, name = "headless" }; }
		}

		public static FullScreenMode fullScreenMode
		{
			get { return s_Mode; }
			set { s_Mode = value; }
		}

		public static bool fullScreen
		{
			get { return s_Mode != FullScreenMode.Windowed; }
			set { s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, s_Current.refreshRate);
		}

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			SetResolution(width, height, fullscreenMode, s_Current.refreshRate);
		}

		/// <summary>
		/// Applies at once here, while Unity switches when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
		{
			s_Current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : s_Current.refreshRate };
			s_Mode = fullscreenMode;
		}
	}
}
