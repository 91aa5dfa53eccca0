// Stand-in for the engine's Bounds (UnityEngine): an axis-aligned box. Json.NET reads and writes it
// as {"center","extents"}; the derived size/min/max are left out of JSON.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine {
	public struct Bounds : IEquatable<Bounds> {
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) {
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }

		[JsonIgnore]
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }

		[JsonIgnore]
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }

		[JsonIgnore]
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		/// <summary>
		/// In the engine SetMinMax is public. Here it is private, so code outside this struct sets
		/// the box through the min and max setters, and each setter keeps the other corner as it
		/// was.
		/// </summary>
		void SetMinMax(Vector3 min, Vector3 max) {
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public bool Contains(Vector3 point) {
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public Vector3 ClosestPoint(Vector3 point) {
			return Vector3.Max(min, Vector3.Min(max, point));
		}

		public void Encapsulate(Vector3 point) {
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds) {
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		// As in the engine, distance is the entry distance along the ray, negative when the ray
		// starts inside the box.
		public bool IntersectRay(Ray ray, out float distance) {
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 p = m_Center - ray.origin;
			Vector3 dir = ray.direction;
			distance = 0f;
			for (int i = 0; i < 3; i++) {
				float pi = i == 0 ? p.x : i == 1 ? p.y : p.z;
				float ei = i == 0 ? m_Extents.x : i == 1 ? m_Extents.y : m_Extents.z;
				float f = 1f / (i == 0 ? dir.x : i == 1 ? dir.y : dir.z);
				float t0 = (pi + ei) * f;
				float t1 = (pi - ei) * f;
				if (t0 > t1) {
					float t = t0;
					t0 = t1;
					t1 = t;
				}
				if (t0 > tmin) {
					tmin = t0;
				}
				if (t1 < tmax) {
					tmax = t1;
				}
				if (tmin > tmax || tmax < 0f) {
					return false;
				}
			}
			distance = tmin;
			return true;
		}

		public static bool operator ==(Bounds lhs, Bounds rhs) {
			return lhs.m_Center == rhs.m_Center && lhs.m_Extents == rhs.m_Extents;
		}

		public static bool operator !=(Bounds lhs, Bounds rhs) {
			return !(lhs == rhs);
		}

		public bool Equals(Bounds other) {
			return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
		}

		public override bool Equals(object other) {
			return other is Bounds b && Equals(b);
		}

		public override int GetHashCode() {
			return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", m_Center, m_Extents);
		}
	}
}
