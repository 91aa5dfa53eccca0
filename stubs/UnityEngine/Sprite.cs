// Stand-in for the engine's Sprite (UnityEngine): a texture region whose bounds are its size in
// world units (pixels / pixelsPerUnit), centred on its pivot as in the engine.
namespace UnityEngine {
	public sealed class Sprite : Object {
		Sprite() {
		}

		public Bounds bounds { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
			Sprite s = new Sprite();
			Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
			Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
			s.bounds = new Bounds(center, size);
			return s;
		}
	}
}
