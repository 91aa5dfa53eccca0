using System;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// One animated value: key times in FBX ticks and their values. Frames are sampled at 30 per
	/// second (Geometry.FrameLength), between keys linearly and past either end at the end value.
	/// </summary>
	public class AnimationCurve {
		public const long TicksPerSecond = 46186158000L;
		public const double TicksPerFrame = TicksPerSecond / 30.0;

		private long[] keyTimes;
		private float[] values;

		public AnimationCurve(long[] keyTimes, float[] values) {
			if (keyTimes == null || values == null || keyTimes.Length != values.Length) {
				throw new Exception("Error: animation curve has a different number of key times and values.");
			}
			this.keyTimes = keyTimes;
			this.values = values;
		}

		/// <summary>
		/// Counts frame 0 up to and including the frame of the last key, so keys at 0 s and 1 s
		/// give 31 frames.
		/// </summary>
		public int GetLengthInFrames() {
			if (keyTimes.Length == 0) {
				return 0;
			}
			return (int)Math.Round(keyTimes[keyTimes.Length - 1] / TicksPerFrame) + 1;
		}

		public float GetValue(int frame) {
			if (values.Length == 0) {
				return 0f;
			}
			double time = frame * TicksPerFrame;
			if (time <= keyTimes[0]) {
				return values[0];
			}
			for (int i = 1; i < keyTimes.Length; i++) {
				if (time <= keyTimes[i]) {
					double t = (time - keyTimes[i - 1]) / (keyTimes[i] - keyTimes[i - 1]);
					return (float)(values[i - 1] + (values[i] - values[i - 1]) * t);
				}
			}
			return values[values.Length - 1];
		}
	}
}
