// Stand-in for the engine's UnityEngine.Assertions namespace: the game only imports it, so it holds
// one empty placeholder type.
namespace UnityEngine.Assertions {
	public static class Assert {
	}
}
