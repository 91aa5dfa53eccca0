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
	}
}
