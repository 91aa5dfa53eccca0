// Stand-in for the engine's UnityEngine.Audio namespace: the game only imports it, so it holds one
// empty placeholder type.
namespace UnityEngine.Audio {
	public class AudioMixer : Object {
	}
}
