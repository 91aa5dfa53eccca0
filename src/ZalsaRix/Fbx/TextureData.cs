using UnityEngine;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// Where one set of textures landed: the atlas and the normalised sub-rectangle the UVs are
	/// mapped into.
	/// </summary>
	public class TextureData {
		public Rect rect;
		public TextureAtlas textureAtlas;
	}
}
