// Stands in for Unity's UnityEngine.Debug: log lines to the console (or Debug.output) and the player log file; drawing does nothing.
using System;

namespace UnityEngine
{
	internal enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		/// <summary>Where log lines go; Console.Out by default (settable by the start or tests).</summary>
		public static System.IO.TextWriter output { get; set; }

		static System.IO.StreamWriter s_File;
		static string s_FilePath;

		// A line goes to the console (or Debug.output) and to the player log, Application.consoleLogPath.
		static void WriteLine(string line)
		{
			lock (typeof(Debug))
			{
				(output ?? Console.Out).WriteLine(line);
				try
				{
					string path = Application.consoleLogPath;
					if (s_File == null || s_FilePath != path)
					{
						if (s_File != null) s_File.Dispose();
						s_FilePath = path;
						s_File = new System.IO.StreamWriter(path, false) { AutoFlush = true };
					}
					s_File.WriteLine(line);
				}
				catch (Exception)
				{
					s_File = null;
				}
			}
		}

		internal static void Write(LogType type, string message, string stack)
		{
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : "[" + type + "] ";
			WriteLine(prefix + message);
		}

		static string Str(object o) { return o == null ? "Null" : o.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Str(message), null); }
		/// <summary>
		/// The context object is ignored in this stub; Unity uses it to highlight that object when
		/// the console entry is selected.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, Str(message), null); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, Str(message), null); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, Str(message), null); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }

		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			if (exception == null) return;
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
			if (exception.StackTrace != null) WriteLine(exception.StackTrace);
		}

		// Drawing in the scene view: nothing to draw here.
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}
}
