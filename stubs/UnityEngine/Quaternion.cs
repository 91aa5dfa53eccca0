// Stand-in for the engine's Quaternion (UnityEngine). Only members the game calls. Euler angles use
// the engine's order (Z, then X, then Y) and its conventions; public fields so Json.NET reads and
// writes {"x","y","z","w"}.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine {
	public struct Quaternion : IEquatable<Quaternion> {
		const float kEpsilon = 0.000001f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		[JsonIgnore]
		public Vector3 eulerAngles {
			get { return ToEuler(this); }
			set { this = Euler(value); }
		}

		public static Quaternion Euler(float x, float y, float z) {
			double hx = x * Mathf.Deg2Rad * 0.5, hy = y * Mathf.Deg2Rad * 0.5, hz = z * Mathf.Deg2Rad * 0.5;
			double sx = Math.Sin(hx), cx = Math.Cos(hx);
			double sy = Math.Sin(hy), cy = Math.Cos(hy);
			double sz = Math.Sin(hz), cz = Math.Cos(hz);
			// Y * X * Z: rotate about z first, then x, then y.
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		public static Quaternion Euler(Vector3 euler) {
			return Euler(euler.x, euler.y, euler.z);
		}

		static Vector3 ToEuler(Quaternion q) {
			double norm = Math.Sqrt((double)q.x * q.x + (double)q.y * q.y + (double)q.z * q.z + (double)q.w * q.w);
			if (norm == 0) {
				return Vector3.zero;
			}
			double x = q.x / norm, y = q.y / norm, z = q.z / norm, w = q.w / norm;
			double m12 = 2 * (y * z - w * x);
			double ex, ey, ez;
			if (Math.Abs(m12) < 0.999999) {
				ex = Math.Asin(-m12);
				ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
				ez = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
			} else {
				// Looking straight up or down: z is folded into y.
				ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
				ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
				ez = 0;
			}
			return new Vector3(WrapDegrees(ex), WrapDegrees(ey), WrapDegrees(ez));
		}

		static float WrapDegrees(double radians) {
			double d = (radians * (180.0 / Math.PI) % 360.0 + 360.0) % 360.0;
			float f = (float)d;
			return f >= 360f ? 0f : f;
		}

		public static Quaternion Inverse(Quaternion q) {
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			Vector3 n = axis.normalized;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
			Vector3 a = fromDirection.normalized;
			Vector3 b = toDirection.normalized;
			float d = Vector3.Dot(a, b);
			if (d < -0.999999f) {
				// Opposite: half a turn about any axis at right angles to a.
				Vector3 axis = Vector3.Cross(Vector3.right, a);
				if (axis.sqrMagnitude < 0.000001f) {
					axis = Vector3.Cross(Vector3.up, a);
				}
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(a, b);
			return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion LookRotation(Vector3 forward) {
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			Vector3 f = forward.normalized;
			// A zero forward gives identity here with no message, whereas the engine also logs
			// that the viewing vector is zero.
			if (f == Vector3.zero) {
				return identity;
			}
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 0.000001f) {
				// Up is parallel to forward: any roll will do.
				return FromToRotation(Vector3.forward, f);
			}
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			// The rotation whose matrix columns are r, u, f.
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f) {
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			} else if (m00 > m11 && m00 > m22) {
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			} else if (m11 > m22) {
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			} else {
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0f) {
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			float d = Dot(a, b);
			if (d < 0f) {
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				d = -d;
			}
			if (d > 0.9995f) {
				return Lerp(a, b, t);
			}
			double theta = Math.Acos(Math.Min(d, 1f));
			double sin = Math.Sin(theta);
			float wa = (float)(Math.Sin((1 - t) * theta) / sin);
			float wb = (float)(Math.Sin(t * theta) / sin);
			return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
		}

		static float Dot(Quaternion a, Quaternion b) {
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		static Quaternion Normalize(Quaternion q) {
			float mag = (float)Math.Sqrt(Dot(q, q));
			if (mag < Mathf.Epsilon) {
				return identity;
			}
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		// As in the engine: the same rotation when the dot product is within 1e-6 of one.
		public static bool operator ==(Quaternion a, Quaternion b) {
			return Dot(a, b) > 1f - kEpsilon;
		}

		public static bool operator !=(Quaternion a, Quaternion b) {
			return !(a == b);
		}

		public bool Equals(Quaternion other) {
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		}

		public override bool Equals(object other) {
			return other is Quaternion q && Equals(q);
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
