// Stand-in for the engine's LayerMask (UnityEngine): the project's layer table, fixed here since
// there are no project settings. Unknown names give -1, as in the engine.
using System.Collections.Generic;

namespace UnityEngine {
	public struct LayerMask {
		static readonly Dictionary<string, int> layers = new Dictionary<string, int> {
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 },
			{ "WorldUI", 8 },
			{ "BackUI", 9 },
			{ "Outline0", 10 },
			{ "Outline1", 11 },
		};

		public static int NameToLayer(string layerName) {
			int layer;
			return layerName != null && layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}
}
