// Stands in for Unity's UnityEngine.Application: data folders on this machine and quitting.
using System;
using System.IO;

namespace UnityEngine
{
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

		public static event Func<bool> wantsToQuit;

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
		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(Path.GetTempPath(), "game-cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string consoleLogPath { get { return Path.Combine(persistentDataPath, "Player.log"); } }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;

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

		internal static void ResetQuit()
		{
			quitRequested = false;
			quitExitCode = 0;
			wantsToQuit = null;
		}
	}
}
