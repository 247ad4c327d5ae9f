// Stands in for the engine's Time: a fixed step per frame, so every run is the same.
namespace UnityEngine {
	public static class Time {
		internal const float FrameStep = 1f / 60f;
		internal static double _time, _realtime, _fixedTime, _levelLoadTime;
		internal static float _deltaTime;
		internal static bool _inFixedStep;
		static float _timeScale = 1f;

		public static float time => (float)(_inFixedStep ? _fixedTime : _time);
		public static float deltaTime => _inFixedStep ? fixedDeltaTime : _deltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get { return _timeScale; } set { _timeScale = value < 0f ? 0f : value; } }
		public static float realtimeSinceStartup => (float)_realtime;
		public static float timeSinceLevelLoad => (float)(_time - _levelLoadTime);
		public static int frameCount { get; internal set; }

		internal static void Reset() {
			_time = _realtime = _fixedTime = _levelLoadTime = 0; _deltaTime = 0f; _inFixedStep = false;
			_timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0;
		}
		internal static void Advance() {
			frameCount++;
			// Unity's deltaTime comes from the real frame time; here every frame adds the same
			// sixtieth of a second, times timeScale.
			_deltaTime = FrameStep * _timeScale;
			// realtimeSinceStartup grows by the unscaled step each frame, not by wall-clock time
			// as in Unity.
			_realtime += FrameStep; _time += _deltaTime;
		}
	}
}
