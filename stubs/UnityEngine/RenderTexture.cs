// Stand-in for the engine's RenderTexture (UnityEngine): a size and format that cameras and image
// effects pass around; nothing renders into it.
namespace UnityEngine {
	public class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
			m_Width = width;
			m_Height = height;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public RenderTextureFormat format { get; set; }

		public void Release() {
		}
	}
}
