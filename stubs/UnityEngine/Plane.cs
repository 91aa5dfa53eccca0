// Stand-in for the engine's Plane (UnityEngine): a unit normal and a distance from the origin.
namespace UnityEngine {
	public struct Plane {
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) {
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		// As in the engine: false for a ray parallel to the plane (enter 0) or pointing away from
		// it (enter is then the negative distance behind the origin).
		public bool Raycast(Ray ray, out float enter) {
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f)) {
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
