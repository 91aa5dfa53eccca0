// Stand-in for the engine's Texture base class (UnityEngine): a size and a name.
namespace UnityEngine {
	public class Texture : Object {
		protected int m_Width;
		protected int m_Height;

		protected Texture() {
		}

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}
}
