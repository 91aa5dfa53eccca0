// Stands in for the engine's Graphic, MaskableGraphic, Image and RawImage (UnityEngine.UI): the UI
// elements that draw. They hold what they would draw; an active, enabled one with raycastTarget is
// what the event system hit-tests (StandIn.UIRaycast).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour {
		public virtual Color color { get; set; } = Color.white;
		public virtual bool raycastTarget { get; set; } = true;
		public virtual Material material { get; set; }

		public RectTransform rectTransform {
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic {
	}

	public class Image : MaskableGraphic {
		public enum Type {
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public bool fillCenter { get; set; } = true;
		public bool preserveAspect { get; set; }
	}

	public class RawImage : MaskableGraphic {
		public Texture texture { get; set; }
	}
}
