// Stands in for the engine's EventSystem (UnityEngine.EventSystems): the current event system. Each
// frame it has its StandaloneInputModule turn the Input state into pointer events, and at the end
// of the frame it runs the UI layout pass (StandIn.UILayout), as the engine does before drawing.
using StandIn;

namespace UnityEngine.EventSystems {
	public class EventSystem : UIBehaviour {
		GameObject m_CurrentSelected;

		public static EventSystem current { get; set; }

		public int pixelDragThreshold { get; set; } = 10;

		public GameObject currentSelectedGameObject {
			get { return m_CurrentSelected; }
		}

		public void SetSelectedGameObject(GameObject selected) {
			m_CurrentSelected = selected;
		}

		// Whether a raycast-target graphic is under the pointer now.
		public bool IsPointerOverGameObject() {
			return UIRaycast.RaycastAll(Input.mousePosition).Count > 0;
		}

		protected override void OnEnable() {
			base.OnEnable();
			if (current == null) {
				current = this;
			}
		}

		protected override void OnDisable() {
			if (current == this) {
				current = null;
			}
			base.OnDisable();
		}

		protected virtual void Update() {
			if (current != this) {
				return;
			}
			StandaloneInputModule module = GetComponent<StandaloneInputModule>();
			if (module != null && module.IsActive()) {
				module.Process();
			}
		}

		void LateUpdate() {
			if (current == this) {
				UILayout.Rebuild();
			}
		}
	}
}
