// Stand-in for UnityEngine.Debug: each call prints one line to stdout and hands it to Engine.onLog.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		static readonly object gate = new object();

		static void Write(string line)
		{
			Action<string> hook;
			lock (gate)
			{
				Console.WriteLine(line);
				hook = Engine.onLog;
			}
			hook?.Invoke(line);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(Text(message));
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			Write("Error: " + Text(message));
		}

		public static void LogException(Exception exception)
		{
			// Keeps only the first stack frame, unlike Unity, which logs the whole trace.
			string where = exception.StackTrace == null ? "" : " at " + exception.StackTrace.Trim().Split('\n')[0].Trim().Replace("at ", "");
			Write("Error: " + exception.GetType().Name + ": " + exception.Message + where);
		}

	}
}
