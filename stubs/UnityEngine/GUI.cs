// Stands in for the engine's immediate-mode GUI: nothing is drawn and no button is ever pressed.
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
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) => false;
		public static bool Button(Rect position, string text, GUIStyle style) => false;
	}
}
