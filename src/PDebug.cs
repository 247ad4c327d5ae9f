/*
 * Static pass-throughs to UnityEngine.Debug; Assert only logs an error, so a failed check never
 * throws or halts the caller.
 */
using UnityEngine;

/// <summary>
/// The game's logging front: every message goes to the engine's Debug log.
/// </summary>
public static class PDebug {
	public static void Log(object message) {
		Debug.Log(message);
	}

	public static void LogWarning(object message) {
		Debug.LogWarning(message);
	}

	public static void LogError(object message) {
		Debug.LogError(message);
	}

	/// <summary>
	/// LogColor("red", 5) logs &lt;color=red&gt;5&lt;/color&gt;, which the Unity console shows in
	/// red.
	/// </summary>
	public static void LogColor(string color, object message) {
		Debug.Log("<color=" + color + ">" + message + "</color>");
	}

	public static void LogException(System.Exception exception) {
		Debug.LogException(exception);
	}

	public static void Assert(bool condition, string message) {
		if (!condition) {
			Debug.LogError("Assertion failed: " + message);
		}
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color) {
		Debug.DrawLine(start, end, color);
	}
}
