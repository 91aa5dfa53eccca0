// Stand-in for the engine's Mathf (UnityEngine). Only members the game calls, with the engine's
// semantics (Sign(0) is 1, Lerp clamps t, RoundToInt rounds halves to even).
using System;

namespace UnityEngine {
	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Rad2Deg = 360f / (PI * 2f);
		internal const float Deg2Rad = PI * 2f / 360f;
		internal const float Epsilon = float.Epsilon;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Min(params float[] values) {
			if (values.Length == 0) {
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] < m) {
					m = values[i];
				}
			}
			return m;
		}

		public static float Clamp(float value, float min, float max) {
			return value < min ? min : value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max) {
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp01(float value) {
			return value < 0f ? 0f : value > 1f ? 1f : value;
		}

		public static float Lerp(float a, float b, float t) {
			return a + (b - a) * Clamp01(t);
		}

		public static float LerpAngle(float a, float b, float t) {
			float delta = Repeat(b - a, 360f);
			if (delta > 180f) {
				delta -= 360f;
			}
			return a + delta * Clamp01(t);
		}

		public static float DeltaAngle(float current, float target) {
			float delta = Repeat(target - current, 360f);
			if (delta > 180f) {
				delta -= 360f;
			}
			return delta;
		}

		internal static bool Approximately(float a, float b) {
			return Math.Abs(b - a) < Math.Max(0.000001f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}

		static float Repeat(float t, float length) {
			return Clamp(t - Floor(t / length) * length, 0f, length);
		}
	}
}
