// Stands in for the CommandTerminal plug-in (how it reaches its records CommandInfo, LogItem and TerminalLogType, which src/CommandTerminal defines).
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Collections.Generic;
using System.Reflection;

namespace CommandTerminal
{
	/// <summary>
	/// CommandInfo, LogItem, TerminalLogType and TerminalState live in the game's assembly, which
	/// this one cannot reference. They are found by name among the loaded assemblies and filled by
	/// reflection; callers read them as dynamic. Without the game a record is an ExpandoObject with
	/// the same fields.
	/// </summary>
	static class GameTypes
	{
		static readonly ConcurrentDictionary<string, Type> found = new ConcurrentDictionary<string, Type>();

		public static Type Find(string fullName)
		{
			if (found.TryGetValue(fullName, out Type type))
				return type;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(fullName, false);
				if (type != null)
				{
					found[fullName] = type;
					return type;
				}
			}
			return null;
		}

		/// <summary>A boxed record of the named game type with the given fields set.</summary>
		public static object Create(string fullName, IDictionary<string, object> fields)
		{
			var type = Find(fullName);
			if (type == null)
			{
				IDictionary<string, object> expando = new ExpandoObject();
				foreach (var pair in fields)
					expando[pair.Key] = pair.Value;
				return expando;
			}
			object record = Activator.CreateInstance(type);
			foreach (var pair in fields)
			{
				var field = type.GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
					field.SetValue(record, pair.Value);
			}
			return record;
		}

		/// <summary>The TerminalLogType value of that name, or the name itself when the game is absent.</summary>
		public static object LogType(string name)
		{
			var type = Find("CommandTerminal.TerminalLogType");
			return type == null ? name : Enum.Parse(type, name);
		}
	}
}
