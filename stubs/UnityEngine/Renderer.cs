// Stand-in for the engine's Renderer, MeshRenderer and MeshFilter (UnityEngine): which mesh and
// materials an object would draw with, held as plain values.
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Renderer : Component {
		Material[] materials = new Material[0];

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool allowOcclusionWhenDynamic { get; set; } = true;

		public Material sharedMaterial {
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = new Material[] { value }; }
		}

		public Material[] sharedMaterials {
			get { return (Material[])materials.Clone(); }
			set { materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
	}

	public class MeshRenderer : Renderer {
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh { get; set; }
	}
}
