// Stands in for the CommandTerminal plug-in (CommandShell).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace CommandTerminal
{
	/// <summary>
	/// Holds the commands by name (upper case, looked up ignoring case) and runs typed lines.
	/// A line holds commands separated by ';'; each is a name and arguments separated by spaces,
	/// double quotes keep spaces inside one argument.
	/// </summary>
	public class CommandShell
	{
		/// <summary>What the shell runs a command with; info is the game's CommandInfo record for it.</summary>
		class Command
		{
			public Action<CommandArg[]> proc;
			public string name;
			public RegisterCommandAttribute attribute;
			public object info;
		}

		readonly Dictionary<string, Command> byName = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, dynamic> commands = new Dictionary<string, dynamic>(StringComparer.OrdinalIgnoreCase);
		readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

		/// <summary>Each command under its name (upper case), as the game's CommandInfo (name, help, hint, aliases, min_arg_count, max_arg_count, proc, autocompleteProc).</summary>
		public Dictionary<string, dynamic> Commands { get { return commands; } }

		/// <summary>
		/// Registers the [RegisterCommand] methods of every loaded assembly that uses this one, and
		/// of such assemblies loaded later.
		/// </summary>
		internal void RegisterCommands()
		{
			AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => RegisterCommands(e.LoadedAssembly);
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				RegisterCommands(assembly);
		}

		void RegisterCommands(Assembly assembly)
		{
			lock (scanned)
			{
				if (!scanned.Add(assembly) || !UsesThisLibrary(assembly))
					return;
			}

			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types;
			}

			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
			foreach (var type in types)
			{
				if (type == null)
					continue;
				foreach (var method in type.GetMethods(flags))
				{
					var attribute = method.GetCustomAttribute<RegisterCommandAttribute>();
					if (attribute != null)
						RegisterCommand(type, method, attribute);
				}
			}
		}

		static bool UsesThisLibrary(Assembly assembly)
		{
			var own = typeof(CommandShell).Assembly;
			if (assembly == own)
				return true;
			string ownName = own.GetName().Name;
			foreach (var reference in assembly.GetReferencedAssemblies())
			{
				if (reference.Name == ownName)
					return true;
			}
			return false;
		}

		void RegisterCommand(Type type, MethodInfo method, RegisterCommandAttribute attribute)
		{
			var parameters = method.GetParameters();
			if (parameters.Length != 1 || parameters[0].ParameterType != typeof(CommandArg[]))
			{
				Terminal.LogAs("Error", "Method {0}.{1} must take CommandArg[] to be a command", type.Name, method.Name);
				return;
			}

			string[] names = (attribute.Name ?? method.Name).Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			if (names.Length == 0)
				names = new[] { method.Name };

			var command = new Command
			{
				proc = (Action<CommandArg[]>)Delegate.CreateDelegate(typeof(Action<CommandArg[]>), method),
				name = names[0].ToUpperInvariant(),
				attribute = attribute
			};

			Action<string, List<string>> autocompleteProc = null;
			if (!string.IsNullOrEmpty(attribute.AutocompleteMethod))
			{
				var complete = type.GetMethod(attribute.AutocompleteMethod, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string), typeof(List<string>) }, null);
				if (complete != null)
					autocompleteProc = (Action<string, List<string>>)Delegate.CreateDelegate(typeof(Action<string, List<string>>), complete);
				else
					Terminal.LogAs("Error", "Autocomplete method {0} of command {1} not found", attribute.AutocompleteMethod, command.name);
			}

			if (byName.ContainsKey(command.name))
			{
				Terminal.LogAs("Error", "Command {0} is already defined", command.name);
				return;
			}
			var aliases = new List<string>();
			for (int i = 1; i < names.Length; i++)
			{
				string alias = names[i].ToUpperInvariant();
				if (byName.ContainsKey(alias) || alias == command.name || aliases.Contains(alias))
					Terminal.LogAs("Error", "Alias {0} of command {1} is already defined", alias, command.name);
				else
					aliases.Add(alias);
			}

			command.info = GameTypes.Create("CommandTerminal.CommandInfo", new Dictionary<string, object>
			{
				{ "proc", command.proc },
				{ "autocompleteProc", autocompleteProc },
				{ "name", command.name },
				{ "min_arg_count", attribute.MinArgCount },
				{ "max_arg_count", attribute.MaxArgCount },
				{ "help", attribute.Help },
				{ "hint", attribute.Hint },
				{ "aliases", aliases }
			});
			byName.Add(command.name, command);
			foreach (var alias in aliases)
				byName.Add(alias, command);
			commands.Add(command.name, command.info);
		}

		/// <summary>Finds a command by its name or one of its aliases, ignoring case.</summary>
		public bool TryGetCommand(string name, out dynamic info)
		{
			info = null;
			if (string.IsNullOrEmpty(name) || !byName.TryGetValue(name, out Command command))
				return false;
			info = command.info;
			return true;
		}

		/// <summary>Runs every command of the line in turn; errors are logged and the next command still runs.</summary>
		public void RunCommand(string line)
		{
			if (string.IsNullOrWhiteSpace(line))
				return;
			foreach (var command in SplitCommands(line))
			{
				var words = SplitArguments(command);
				if (words.Count == 0)
					continue;
				var arguments = new CommandArg[words.Count - 1];
				for (int i = 1; i < words.Count; i++)
					arguments[i - 1] = new CommandArg(words[i]);
				RunCommand(words[0], arguments);
			}
		}

		void RunCommand(string commandName, CommandArg[] arguments)
		{
			if (!byName.TryGetValue(commandName, out Command info))
			{
				IssueErrorMessage("Command {0} could not be found", commandName.ToUpperInvariant());
				return;
			}

			int count = arguments.Length, min = info.attribute.MinArgCount, max = info.attribute.MaxArgCount;
			string usage = string.IsNullOrEmpty(info.attribute.Hint) ? "" : "\nUsage: " + info.attribute.Hint;
			if (count < min)
			{
				IssueErrorMessage("{0} requires at least {1} argument{2}, {3} given{4}", info.name, min, min == 1 ? "" : "s", count, usage);
				return;
			}
			if (max > -1 && count > max)
			{
				IssueErrorMessage("{0} takes at most {1} argument{2}, {3} given{4}", info.name, max, max == 1 ? "" : "s", count, usage);
				return;
			}

			try
			{
				info.proc(arguments);
			}
			catch (Exception e)
			{
				Terminal.Buffer.HandleLog(string.Format("{0}: {1}", info.name, e.Message), e.StackTrace, "Exception");
				Terminal.Echo("Exception", e.ToString());
			}
		}

		/// <summary>Logs a mistake in a typed command as an Error line.</summary>
		internal void IssueErrorMessage(string format, params object[] message)
		{
			Terminal.LogAs("Error", format, message);
		}

		static List<string> SplitCommands(string line)
		{
			var result = new List<string>();
			var current = new StringBuilder();
			bool quoted = false;
			foreach (char c in line)
			{
				if (c == '"')
					quoted = !quoted;
				if (c == ';' && !quoted)
				{
					result.Add(current.ToString());
					current.Clear();
				}
				else
				{
					current.Append(c);
				}
			}
			result.Add(current.ToString());
			return result;
		}

		static List<string> SplitArguments(string command)
		{
			var result = new List<string>();
			var current = new StringBuilder();
			bool quoted = false, any = false;
			foreach (char c in command)
			{
				if (c == '"')
				{
					quoted = !quoted;
					any = true;
				}
				else if (char.IsWhiteSpace(c) && !quoted)
				{
					if (any)
						result.Add(current.ToString());
					current.Clear();
					any = false;
				}
				else
				{
					current.Append(c);
					any = true;
				}
			}
			if (any)
				result.Add(current.ToString());
			return result;
		}
	}
}
