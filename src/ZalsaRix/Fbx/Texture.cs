/*
 * Holds a texture's file path, passed through TrimBeforeFinalSlash, and an alpha flag. The regex
 * constants capture the id, relative filename and alpha source, plus the connection ids.
 */
namespace ZalsaRix.Fbx {
	public class Texture {
		public string path;
		public bool hasAlpha;

		public Texture()
		{
		}
		
		public Texture(string path, bool hasAlpha) {
			this.path = path.TrimBeforeFinalSlash();
			this.hasAlpha = hasAlpha;
		}

		public const string REGEX = "}\n\tTexture: (\\d*), \"[^\"]*\", \"\" {\n[\\s\\S]*?RelativeFilename: \"([^\"]*)\"[\\s\\S]*?Texture_Alpha_Source: \"([^\"]*)\"";
		public const string TEXTURE_TO_LAYERED_TEXTURE_REGEX = ";Texture::.*\n.*C: \"OO\",(\\d*),(\\d*)";
		public const string TEXTURE_TO_MATERIAL_REGEX = ";Texture::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";
	}
}
