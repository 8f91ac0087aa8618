// Stands in for the CommandTerminal plug-in (CommandHistory).
using System.Collections.Generic;

namespace CommandTerminal
{
	/// <summary>The command lines run, oldest first. Blank lines are not kept.</summary>
	public class CommandHistory
	{
		readonly List<string> entries = new List<string>();

		public List<string> Entries { get { return entries; } }

		public void Push(string commandString)
		{
			if (string.IsNullOrWhiteSpace(commandString))
				return;
			entries.Add(commandString);
		}
	}
}
