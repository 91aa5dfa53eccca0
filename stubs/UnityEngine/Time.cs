// Stands in for the engine's Time (UnityEngine). StandIn.Player advances it once a frame.
namespace UnityEngine {
	public class Time {
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		// Above zero, every frame lasts exactly 1 / captureFramerate seconds.
		public static int captureFramerate { get; set; }

		internal static void Advance(float unscaledDelta) {
			if (captureFramerate > 0) {
				unscaledDelta = 1f / captureFramerate;
			}
			frameCount++;
			deltaTime = unscaledDelta * timeScale;
			unscaledTime += unscaledDelta;
			time += deltaTime;
		}

		internal static void Reset() {
			deltaTime = time = unscaledTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			captureFramerate = 0;
		}
	}
}
