// Stand-in for the engine's Canvas (UnityEngine): the root of a UI tree. It holds its settings and
// covers the whole screen; nothing is drawn.
namespace UnityEngine {
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour {
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public float referencePixelsPerUnit { get; set; } = 100f;

		public Rect pixelRect {
			get { return new Rect(0f, 0f, Screen.width, Screen.height); }
		}

		// As the engine places it each frame: a screen-space canvas seen through an orthographic
		// camera faces it 100 in front, scaled so the screen's pixels fill the camera's view.
		void LateUpdate() {
			if (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null && worldCamera.orthographic && Screen.height > 0) {
				Transform c = worldCamera.transform;
				transform.rotation = c.rotation;
				transform.position = c.position + c.rotation * new Vector3(0f, 0f, 100f);
				transform.localScale = Vector3.one * (2f * worldCamera.orthographicSize / Screen.height);
			}
		}
	}
}
