// Stands in for the CommandTerminal plug-in (CommandArg).
using System.Globalization;

namespace CommandTerminal
{
	/// <summary>
	/// One argument of a typed command. Reading it as a number or bool that it is not issues an
	/// error on the shell and gives the type's default.
	/// </summary>
	public struct CommandArg
	{
		public string String { get; private set; }

		internal CommandArg(string value)
		{
			String = value;
		}

		public int Int
		{
			get
			{
				if (int.TryParse(String, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
					return value;
				TypeError("int");
				return 0;
			}
		}

		public float Float
		{
			get
			{
				if (float.TryParse(String, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
					return value;
				TypeError("float");
				return 0;
			}
		}

		public bool Bool
		{
			get
			{
				if (bool.TryParse(String, out bool value))
					return value;
				if (String == "1")
					return true;
				if (String == "0")
					return false;
				TypeError("bool");
				return false;
			}
		}

		public override string ToString()
		{
			return String;
		}

		void TypeError(string expected)
		{
			Terminal.Shell.IssueErrorMessage("Incorrect type for {0}, expected <{1}>", String, expected);
		}
	}
}
