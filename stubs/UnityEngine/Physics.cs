// Stand-in for the engine's Physics and RaycastHit (UnityEngine). There is no physics scene: a
// raycast tests the enabled BoxColliders of the active objects (all but the "Ignore Raycast"
// layer), each as the box it is in its Transform's space, and reports the nearest one the ray
// enters from outside, as the engine does.
using StandIn;

namespace UnityEngine {
	public struct RaycastHit {
		internal Collider m_Collider;

		public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
	}

	public static class Physics {
		const int IgnoreRaycastLayer = 2;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit();
			float nearest = float.PositiveInfinity;
			foreach (GameObject go in Scene.objects) {
				if (go.m_Destroyed || go.layer == IgnoreRaycastLayer || !go.activeInHierarchy) {
					continue;
				}
				foreach (Component c in go.m_Components) {
					BoxCollider box = c as BoxCollider;
					float distance;
					if (box != null && !box.m_Destroyed && box.enabled && box.Raycast(ray, out distance) && distance < nearest) {
						nearest = distance;
						hitInfo.m_Collider = box;
					}
				}
			}
			return hitInfo.m_Collider != null;
		}
	}
}
