// Stands in for the engine's Resources folder and TextAsset: Load returns what the host registered with EngineDriver.
using System;
using System.Text;

namespace UnityEngine {
	public static class Resources {
		public static Object Load(string path) => EngineDriver._resources.TryGetValue(path, out Object o) && o ? o : null;
		public static Object Load(string path, Type systemTypeInstance) { Object o = Load(path); return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null; }
		public static T Load<T>(string path) where T : Object => Load(path) as T;
	}

	public class TextAsset : Object {
		readonly byte[] _bytes;
		public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		public TextAsset(byte[] bytes) { _bytes = bytes ?? new byte[0]; }
		public string text => Encoding.UTF8.GetString(_bytes);
		public byte[] bytes => _bytes;
		public override string ToString() => text;
	}
}
