// Stands in for the engine's BaseEventData and PointerEventData (UnityEngine.EventSystems): what a
// pointer event handler is told. StandaloneInputModule keeps one per mouse button and fills it each
// frame; positions are screen pixels.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) {
		}
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton {
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 scrollDelta { get; set; }
		// The object under the pointer, the one the press went to, and the one that takes a drag.
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public bool eligibleForClick { get; set; }
		public bool dragging { get; set; }
		public List<GameObject> hovered = new List<GameObject>();

		// The click handler found at the press.
		internal GameObject pointerClick;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
		}
	}
}
