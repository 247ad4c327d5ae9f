// Stands in for the engine's Debug log: raises Application.logMessageReceived, writes to stderr only when GAME_LOG=1.
using System;

namespace UnityEngine {
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		static readonly bool _write = Environment.GetEnvironmentVariable("GAME_LOG") == "1";

		internal static void Write(LogType type, string message, string stackTrace) {
			if (_write) Console.Error.WriteLine("[" + type + "] " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
			Application.RaiseLog(message, stackTrace ?? "", type);
		}
		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", null);
		/// <summary>
		/// The context object is dropped; Unity keeps it to point at that object from the editor's
		/// console.
		/// </summary>
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", null);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", null);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
		/// <summary>
		/// Draws nothing; Unity draws the line in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
