// Stand-in for the engine's Debug logging (UnityEngine). Messages go to standard output (Log,
// LogWarning) or standard error (LogError, LogException); the model thread logs too, so every write
// is serialised. StandIn.LogSink lets the host and tests watch what is logged.
using System;
using StandIn;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) {
			LogSink.Write(LogLevel.Log, Text(message));
		}

		public static void LogWarning(object message) {
			LogSink.Write(LogLevel.Warning, Text(message));
		}

		public static void LogError(object message) {
			LogSink.Write(LogLevel.Error, Text(message));
		}

		public static void LogException(Exception exception) {
			LogSink.Write(LogLevel.Exception, exception == null ? "Null" : exception.ToString());
		}

		static string Text(object message) {
			return message == null ? "Null" : message.ToString();
		}
	}
}

namespace StandIn {
	public enum LogLevel {
		Log,
		Warning,
		Error,
		Exception
	}

	public static class LogSink {
		static readonly object gate = new object();
		static int errorCount;
		static int exceptionCount;

		// Raised on the logging thread, after the line is written.
		public static event Action<LogLevel, string> Logged;

		public static int ErrorCount { get { lock (gate) { return errorCount; } } }
		public static int ExceptionCount { get { lock (gate) { return exceptionCount; } } }

		internal static void Write(LogLevel level, string text) {
			lock (gate) {
				if (level == LogLevel.Error) {
					errorCount++;
				} else if (level == LogLevel.Exception) {
					exceptionCount++;
				}
				switch (level) {
					case LogLevel.Log:
						Console.Out.WriteLine(text);
						break;
					case LogLevel.Warning:
						Console.Out.WriteLine("[warning] " + text);
						break;
					case LogLevel.Error:
						Console.Error.WriteLine("[error] " + text);
						break;
					default:
						Console.Error.WriteLine("[exception] " + text);
						break;
				}
			}
			Action<LogLevel, string> handler = Logged;
			if (handler != null) {
				handler(level, text);
			}
		}
	}
}
