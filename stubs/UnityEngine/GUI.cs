// Stands in for the engine's immediate-mode GUI: nothing is rendered; what is drawn is recorded as text (EngineDriver.GUIDrawn) and a button returns true when the host pressed its text (EngineDriver.PressGUI).
namespace UnityEngine {
	public class GUIStyle {
		public int fontSize;
	}

	public class GUISkin : Object {
		public GUIStyle label = new GUIStyle();
		public GUIStyle button = new GUIStyle();
	}

	public static class GUI {
		public static GUISkin skin { get; set; } = new GUISkin();
		public static void Label(Rect position, string text) => EngineDriver.GUIDrawn.Add(text);
		public static void Label(Rect position, string text, GUIStyle style) => Label(position, text);
		public static bool Button(Rect position, string text) { EngineDriver.GUIDrawn.Add("[" + text + "]"); return text == EngineDriver._guiPress; }
		public static bool Button(Rect position, string text, GUIStyle style) => Button(position, text);
	}
}
