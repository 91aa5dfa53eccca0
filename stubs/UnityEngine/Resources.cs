// Stands in for the engine's Resources (UnityEngine): assets by path, without extension, from the
// in-memory registry and the project's Resources/ folder (see StandIn.Assets). A path with nothing
// of the asked type gives null, as in the engine.
using System;
using StandIn;

namespace UnityEngine {
	public class Resources {
		public static Object Load(string path) {
			return Assets.Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object {
			return (T)Assets.Load(path, typeof(T));
		}

		// Everything of the type in the folder and below.
		public static Object[] LoadAll(string path, Type systemTypeInstance) {
			return Assets.LoadAll(path, systemTypeInstance).ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object {
			return Assets.LoadAll(path, typeof(T)).ConvertAll(o => (T)o).ToArray();
		}

		// Loaded assets stay cached, so there is nothing to free.
		public static AsyncOperation UnloadUnusedAssets() {
			AsyncOperation op = new AsyncOperation();
			op.isDone = true;
			return op;
		}
	}
}
