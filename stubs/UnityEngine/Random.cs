// Stands in for the engine's Random: a seedable xorshift generator with the engine's range rules.
using System;

namespace UnityEngine {
	public static class Random {
		static uint _x, _y, _z, _w;
		static Random() { InitState(Seed()); }
		internal static int Seed() => int.TryParse(Environment.GetEnvironmentVariable("GAME_SEED"), out int s) ? s : 1;

		public static void InitState(int seed) {
			_x = (uint)seed; _y = _x * 1812433253u + 1; _z = _y * 1812433253u + 1; _w = _z * 1812433253u + 1;
		}
		static uint Next() { uint t = _x ^ (_x << 11); _x = _y; _y = _z; _z = _w; return _w = _w ^ (_w >> 19) ^ t ^ (t >> 8); }

		// A float in [0, 1], both ends included.
		public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
		public static float Range(float min, float max) => min + (max - min) * value;
		// An int in [min, max): the max is excluded.
		public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));
		public static Vector2 insideUnitCircle { get { float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); } }
		public static Vector3 onUnitSphere { get { float z = Range(-1f, 1f), a = value * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
	}
}
