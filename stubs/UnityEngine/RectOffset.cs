// Stand-in for the engine's RectOffset (UnityEngine): layout padding, a plain holder.
namespace UnityEngine {
	public class RectOffset {
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset() {
		}

		public RectOffset(int left, int right, int top, int bottom) {
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}
}
