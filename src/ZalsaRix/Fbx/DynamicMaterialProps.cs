using UnityEngine;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// The recolouring asked of a base material. Equal props share one dynamic material, so the
	/// base is compared by reference and the rest by value.
	/// </summary>
	public class DynamicMaterialProps {
		public Material material;
		public float hueShift;
		public string mainTex;
		public string patternTex;
		public float desaturated;

		public DynamicMaterialProps(Material material, float hueShift, string mainTex, string patternTex, float desaturated = 0f) {
			this.material = material;
			this.hueShift = hueShift;
			this.mainTex = mainTex;
			this.patternTex = patternTex;
			this.desaturated = desaturated;
		}

		public override bool Equals(object obj) {
			var other = obj as DynamicMaterialProps;
			if (other == null) {
				return false;
			}
			return material == (object)other.material
				&& hueShift == other.hueShift
				&& mainTex == other.mainTex
				&& patternTex == other.patternTex
				&& desaturated == other.desaturated;
		}

		public override int GetHashCode() {
			int hash = 17;
			hash = hash * 23 + (material is null ? 0 : material.GetHashCode());
			hash = hash * 23 + hueShift.GetHashCode();
			hash = hash * 23 + (mainTex == null ? 0 : mainTex.GetHashCode());
			hash = hash * 23 + (patternTex == null ? 0 : patternTex.GetHashCode());
			hash = hash * 23 + desaturated.GetHashCode();
			return hash;
		}
	}
}
