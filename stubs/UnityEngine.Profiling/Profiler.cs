// Stand-in for the engine's UnityEngine.Profiling namespace: the game only imports it; Profiler's
// samples do nothing.
namespace UnityEngine.Profiling {
	public static class Profiler {
		public static void BeginSample(string name) {
		}

		public static void EndSample() {
		}
	}
}
