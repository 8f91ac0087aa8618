// Stands in for the CommandTerminal plug-in (RegisterCommandAttribute).
using System;

namespace CommandTerminal
{
	/// <summary>
	/// Marks a static method taking CommandArg[] as a console command. The name may hold aliases
	/// after the first name, separated by '|' ("help|h|?"); without a name the method's name is used.
	/// MaxArgCount -1 means no upper limit.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class RegisterCommandAttribute : Attribute
	{
		public string Name { get; set; }
		public string Help { get; set; }
		public string Hint { get; set; }
		public int MinArgCount { get; set; } = 0;
		public int MaxArgCount { get; set; } = -1;
		/// <summary>Name of a static (string term, List&lt;string&gt; results) method of the same class.</summary>
		public string AutocompleteMethod { get; set; }

		public RegisterCommandAttribute(string commandName = null)
		{
			Name = commandName;
		}
	}
}
