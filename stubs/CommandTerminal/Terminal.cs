// Stands in for the CommandTerminal plug-in (Terminal).
using System;
using UnityEngine;

namespace CommandTerminal
{
	/// <summary>
	/// The console. Its shell, history and output buffer are static and work without a Terminal
	/// object in the scene; the object only holds whether the console is open (nothing is drawn).
	/// </summary>
	public class Terminal : MonoBehaviour
	{
		static readonly CommandLog buffer = new CommandLog(512);
		static readonly CommandHistory history = new CommandHistory();
		static readonly Lazy<CommandShell> shell = new Lazy<CommandShell>(() =>
		{
			var created = new CommandShell();
			created.RegisterCommands();
			return created;
		});

		int state;

		public static CommandLog Buffer { get { return buffer; } }
		public static CommandHistory History { get { return history; } }

		/// <summary>Built on first use, when it registers every [RegisterCommand] method.</summary>
		public static CommandShell Shell { get { return shell.Value; } }

		public bool IsClosed { get { return state == 0; } }

		/// <summary>Takes a TerminalState (Close = 0).</summary>
		public void SetState<T>(T newState) where T : struct, Enum
		{
			state = Convert.ToInt32(newState);
		}

		public static void Log(string format, params object[] message)
		{
			LogAs("ShellMessage", format, message);
		}

		/// <summary>Takes a TerminalLogType. Formats only when arguments are given, so a message holding braces is kept as is.</summary>
		public static void Log<T>(T type, string format, params object[] message) where T : struct, Enum
		{
			LogAs(type, format, message);
		}

		/// <summary>type is a TerminalLogType value or its name.</summary>
		internal static void LogAs(object type, string format, params object[] message)
		{
			string text = message == null || message.Length == 0 ? format : string.Format(format, message);
			buffer.HandleLog(text, "", type);
			Echo(type.ToString(), text);
		}

		/// <summary>
		/// Copies a terminal line to the game's log: a failing command (exception, assert) as an
		/// error, a mistyped one (Error, Warning) as a warning.
		/// </summary>
		internal static void Echo(string type, string text)
		{
			if (type == "Exception" || type == "Assert")
				Debug.LogError("[Terminal] " + type + ": " + text);
			else if (type == "Error" || type == "Warning")
				Debug.LogWarning("[Terminal] " + type + ": " + text);
			else
				Debug.Log("[Terminal] " + text);
		}
	}
}
