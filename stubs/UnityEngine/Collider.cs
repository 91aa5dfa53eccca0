// Stand-in for the engine's Collider and BoxCollider (UnityEngine). There is no physics scene; a
// box collider holds its box, reports its bounds in world space and answers Physics.Raycast.
namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// The world-space box that encloses the collider's box after the Transform's scale,
		// rotation and position.
		public Bounds bounds {
			get {
				Vector3 half = size * 0.5f;
				Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
					b.Encapsulate(transform.TransformPoint(center + corner));
				}
				return b;
			}
		}

		// The ray taken into the box's own space, so a turned or scaled box is hit where it is.
		internal bool Raycast(Ray ray, out float distance) {
			distance = 0f;
			Vector3 origin = transform.InverseTransformPoint(ray.origin);
			Ray local = new Ray(origin, transform.InverseTransformPoint(ray.origin + ray.direction) - origin);
			float enter;
			if (!new Bounds(center, size).IntersectRay(local, out enter) || enter < 0f) {
				return false;
			}
			distance = (transform.TransformPoint(local.GetPoint(enter)) - ray.origin).magnitude;
			return true;
		}
	}
}
