// Stands in for the CommandTerminal plug-in (CommandLog).
using System;
using System.Collections.Generic;

namespace CommandTerminal
{
	/// <summary>
	/// The terminal's output, oldest first, as the game's LogItem records (type, message,
	/// stack_trace); the oldest go once maxItems is passed.
	/// </summary>
	public class CommandLog
	{
		readonly List<dynamic> logs = new List<dynamic>();
		int maxItems;

		public List<dynamic> Logs { get { return logs; } }

		internal CommandLog(int maxItems)
		{
			this.maxItems = maxItems;
		}

		/// <summary>type is a TerminalLogType value (or its name).</summary>
		internal void HandleLog(string message, string stackTrace, object type)
		{
			if (type is string name)
				type = GameTypes.LogType(name);
			var fields = new Dictionary<string, object> { { "type", type }, { "message", message }, { "stack_trace", stackTrace ?? "" } };
			lock (logs)
			{
				logs.Add(GameTypes.Create("CommandTerminal.LogItem", fields));
				if (maxItems > 0 && logs.Count > maxItems)
					logs.RemoveAt(0);
			}
		}
	}
}
