// Stands in for the engine's Cursor (UnityEngine): plain holders, nothing is shown.
namespace UnityEngine {
	public class Cursor {
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) {
		}
	}
}
