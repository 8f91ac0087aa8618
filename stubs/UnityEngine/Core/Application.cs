// Stands in for Unity's UnityEngine.Application: data folders on this machine, quitting, log events.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		static string s_PersistentDataPath;
		static string s_DataPath;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Func<bool> wantsToQuit;
		public static event Action quitting;
		public static event Action<bool> focusChanged;

		/// <summary>Folder for saves and PlayerPrefs; set by the start or a test (default ./userdata).</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null) persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "userdata");
				return s_PersistentDataPath;
			}
			set
			{
				s_PersistentDataPath = Path.GetFullPath(value);
				Directory.CreateDirectory(s_PersistentDataPath);
			}
		}

		/// <summary>The game's data folder (the assets/ folder by default; settable).</summary>
		public static string dataPath
		{
			get { return s_DataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "assets"); }
			set { s_DataPath = value == null ? null : Path.GetFullPath(value); }
		}

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.Combine(Path.GetTempPath(), "unity-standin-cache"); } }
		public static string consoleLogPath { get { return Path.Combine(persistentDataPath, "Player.log"); } }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isBatchMode { get { return true; } }
		public static bool isFocused { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool runInBackground { get; set; } = true;
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "1.0";
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "";
		public static string identifier { get; set; } = "";
		public static string unityVersion { get { return "2022.3"; } }

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		/// <summary>True once Quit was called and not cancelled by wantsToQuit; the runner stops on it.</summary>
		public static bool quitRequested { get; private set; }

		public static int quitExitCode { get; private set; }

		public static void Quit() { Quit(0); }

		public static void Quit(int exitCode)
		{
			if (wantsToQuit != null)
				foreach (Func<bool> f in wantsToQuit.GetInvocationList())
				{
					bool ok = true;
					try { ok = f(); }
					catch (Exception e) { Debug.LogException(e); }
					if (!ok) return;
				}
			quitExitCode = exitCode;
			quitRequested = true;
		}

		/// <summary>URLs are not opened here; the request is logged.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static void RaiseQuitting()
		{
			if (quitting != null)
				try { quitting(); }
				catch (Exception e) { Debug.LogException(e); }
		}

		internal static void ResetQuit()
		{
			quitRequested = false;
			quitExitCode = 0;
		}

		[ThreadStatic] static bool s_InLog;

		internal static void RaiseLog(string message, string stack, LogType type)
		{
			if (s_InLog) return;
			s_InLog = true;
			try
			{
				logMessageReceived?.Invoke(message, stack, type);
				logMessageReceivedThreaded?.Invoke(message, stack, type);
			}
			catch (Exception) { }
			finally { s_InLog = false; }
		}
	}
}
