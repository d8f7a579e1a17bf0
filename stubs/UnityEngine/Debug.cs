// Stand-in for Unity's UnityEngine.Debug: every log call prints one line to standard output (warnings and errors prefixed).
using System;

namespace UnityEngine
{
	public class Debug
	{
		static void Write(string prefix, object message)
		{
			Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
			Console.Out.Flush();
		}

		static string Format(string format, object[] args) { return args.Length == 0 ? format : string.Format(format, args); }

		public static void Log(object message) { Write("", message); }
		/// <summary>
		/// The context is ignored here; Unity uses it to select that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogFormat(string format, params object[] args) { Write("", Format(format, args)); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", Format(format, args)); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", Format(format, args)); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
	}
}
