// Stand-in for the engine's AudioClip (UnityEngine): a named sound with a length in seconds; no
// samples are kept.
namespace UnityEngine {
	public sealed class AudioClip : Object {
		internal AudioClip(string name, float length) {
			this.name = name;
			this.length = length;
		}

		public float length { get; private set; }
	}
}
