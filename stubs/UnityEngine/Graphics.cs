// Stand-in for the engine's Graphics (UnityEngine): nothing is drawn, so a blit does nothing.
namespace UnityEngine {
	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest) {
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat) {
		}
	}
}
