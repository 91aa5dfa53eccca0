// Stands in for the engine's CanvasScaler, GraphicRaycaster and RectMask2D (UnityEngine.UI). The
// scaler holds its settings; an enabled GraphicRaycaster lets its canvas's graphics be hit by the
// event system, and a RectMask2D keeps its subtree from being hit outside its rect
// (StandIn.UIRaycast).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour {
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;
	}

	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : UIBehaviour {
	}

	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour {
	}
}
