/*
 * Defines the numeric logging and verbosity constants and sends debug text to Trace. The level
 * only builds the category string "level N", so nothing is filtered here and what shows depends on
 * the program's trace listeners.
 */
using System.Diagnostics;

namespace Com.HP.App.HPTools
{
	public enum LoggingLevel
	{
		ERROR = 1,
		WARN = 2,
		INFO = 3
	}
}

namespace Com.HP.App.HPTools.HPDebug
{
	public class DebugConstants
	{
		public const int DISPLAY_ERRORS = 1;
		public const int CONNECTION_DATA = 4;
		public const int NETWORK_DATA = 5;
	}

	/// <summary>
	/// Writes the toolkit's debug messages, formatted with their arguments, to
	/// System.Diagnostics.Trace with the level as the category.
	/// </summary>
	public class DebugOutput
	{
		public const int VMIN = 1;
		public const int VMMED = 3;
		public const int TRACE_INFO = 4;
		public const int VMAX = 5;

		public static void WriteLine(string msg, int level, params object[] args)
		{
			Trace.WriteLine(Format(msg, args), "level " + level);
		}

		public static void Write(string msg, int level, params object[] args)
		{
			Trace.Write(Format(msg, args), "level " + level);
		}

		private static string Format(string msg, object[] args)
		{
			// With no arguments msg is written as is, so literal braces such as "{x}" pass through
			// only then; with arguments, string.Format parses msg and a malformed placeholder
			// throws FormatException.
			if (args == null || args.Length == 0)
				return msg;
			return string.Format(msg, args);
		}
	}
}
