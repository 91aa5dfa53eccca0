// Stands in for the engine's ScriptableObject (UnityEngine): a data asset. Here one is only ever
// loaded from a Resources .asset file (see StandIn.Assets).
namespace UnityEngine {
	public class ScriptableObject : Object {
	}
}
