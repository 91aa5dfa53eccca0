// Stand-in for the engine's Unity.Profiling namespace: the game only imports it, so it holds one
// empty placeholder type.
namespace Unity.Profiling {
	public struct ProfilerMarker {
	}
}
