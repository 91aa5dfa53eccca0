// Stand-in for the engine's Random (UnityEngine): one shared, seedable generator, safe to call from
// any thread. Range(int, int) excludes the maximum; Range(float, float) includes it.
namespace UnityEngine {
	public static class Random {
		static readonly object gate = new object();
		static System.Random generator = new System.Random();

		public static int Range(int minInclusive, int maxExclusive) {
			if (minInclusive == maxExclusive) {
				return minInclusive;
			}
			lock (gate) {
				if (maxExclusive < minInclusive) {
					// The engine then returns a value above the maximum, up to the minimum.
					return generator.Next(maxExclusive, minInclusive) + 1;
				}
				return generator.Next(minInclusive, maxExclusive);
			}
		}

		public static float Range(float minInclusive, float maxInclusive) {
			float t;
			lock (gate) {
				t = generator.Next(0x1000001) / (float)0x1000000;
			}
			return minInclusive + (maxInclusive - minInclusive) * t;
		}
	}
}
