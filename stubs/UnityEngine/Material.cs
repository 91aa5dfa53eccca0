// Stand-in for the engine's Material (UnityEngine): holds its shader, render queue and the
// properties set on it; mainTexture is the "_MainTex" texture.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		readonly Dictionary<string, float> floats;
		readonly Dictionary<string, Texture> textures;
		int queue = -1;

		public Material(Shader shader) {
			this.shader = shader;
			floats = new Dictionary<string, float>();
			textures = new Dictionary<string, Texture>();
		}

		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			queue = source.queue;
			floats = new Dictionary<string, float>(source.floats);
			color = source.color;
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Shader shader { get; set; }

		// -1 means the shader's queue; the stand-in's shaders all use the engine's Geometry queue.
		public int renderQueue {
			get { return queue == -1 ? 2000 : queue; }
			set { queue = value; }
		}

		public Color color { get; set; } = Color.white;

		public Texture mainTexture {
			get { return GetTexture("_MainTex"); }
			set { textures["_MainTex"] = value; }
		}

		public void SetFloat(string name, float value) {
			floats[name] = value;
		}

		public float GetFloat(string name) {
			float f;
			return floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetTexture(string name, Texture value) {
			textures[name] = value;
		}

		public Texture GetTexture(string name) {
			Texture t;
			return textures.TryGetValue(name, out t) ? t : null;
		}
	}
}
