// Stand-in for the engine's Shader (UnityEngine): a named handle; Find hands out one per name.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Shader : Object {
		static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

		Shader() {
		}

		public static Shader Find(string name) {
			lock (byName) {
				Shader s;
				if (!byName.TryGetValue(name, out s)) {
					s = new Shader();
					s.name = name;
					byName[name] = s;
				}
				return s;
			}
		}
	}
}
