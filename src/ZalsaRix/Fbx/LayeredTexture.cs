/*
 * Wraps the single Texture attached to an FBX layered-texture node; ToString returns that
 * texture's path and fails if none has been set.
 */
namespace ZalsaRix.Fbx {
	public class LayeredTexture {
		public const string REGEX = "LayeredTexture: (\\d*)[\\s\\S]*?}";
		public const string LAYERED_TEXTURE_TO_MATERIAL_REGEX = ";LayeredTexture::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";
		public Texture texture;

		internal void SetTexture(Texture texture) {
			this.texture = texture;
		}

		public override string ToString() {
			return texture.path;
		}
	}
}
