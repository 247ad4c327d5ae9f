// Stands in for the device: Screen, Input, SystemInfo.
using System.Collections.Generic;

namespace UnityEngine {
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public struct Touch {
		public Vector2 position { get; set; }
	}

	public static class Screen {
		/// <summary>
		/// Settable here, starting at 1080 by 1920; Unity's width and height are read-only and come
		/// from the display.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum KeyCode { None = 0, Escape = 27, Menu = 319 }

	// The game reads touches through its touch plug-in; keys (the back button) are pressed by EngineDriver.PressKey.
	public static class Input {
		internal static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
		/// <summary>
		/// Always empty here, where Unity lists the fingers currently on the screen.
		/// </summary>
		public static Touch[] touches => new Touch[0];
		public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
	}

	public static class SystemInfo {
		public static string deviceUniqueIdentifier => "0123456789abcdef0123456789abcdef";
		public static string deviceModel => "Generic Android";
		public static string deviceName => "android";
		public static DeviceType deviceType => DeviceType.Handheld;
		public static string operatingSystem => "Android OS 9 / API-28";
		public static string graphicsDeviceName => "Generic GPU";
		public static string graphicsDeviceVendor => "Generic";
		public static string processorType => "ARM64";
	}
}
