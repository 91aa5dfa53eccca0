// Stand-in for the engine's Rect (UnityEngine): a 2D rectangle from its lower-left corner, with the
// accessors the game and the stand-in's RectTransform use.
namespace UnityEngine {
	public struct Rect {
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float x, float y, float width, float height) {
			m_XMin = x;
			m_YMin = y;
			m_Width = width;
			m_Height = height;
		}

		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }

		public Vector2 size {
			get { return new Vector2(m_Width, m_Height); }
			set { m_Width = value.x; m_Height = value.y; }
		}

		public float xMin { get { return m_XMin; } }
		public float yMin { get { return m_YMin; } }
		public float xMax { get { return m_XMin + m_Width; } }
		public float yMax { get { return m_YMin + m_Height; } }
	}
}
