// Stand-in for the engine's UnityEngine.SceneManagement namespace: the game only imports it, so it
// holds one empty placeholder type (scenes are not used here).
namespace UnityEngine.SceneManagement {
	public class SceneManager {
	}
}
