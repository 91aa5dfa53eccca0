// Stand-in for the engine's Vector3 (UnityEngine). Only members the game calls; public fields so
// Json.NET reads and writes {"x","y","z"}.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine {
	/// <summary>
	/// Holds three floats with arithmetic, scaling, interpolation and conversions to and from
	/// Vector2. == allows a small distance, but Equals and GetHashCode compare exact components.
	/// normalized gives zero for lengths up to kEpsilon.
	/// </summary>
	public struct Vector3 : IEquatable<Vector3> {
		internal const float kEpsilon = 0.00001f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y) {
			this.x = x;
			this.y = y;
			z = 0f;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

		[JsonIgnore]
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		[JsonIgnore]
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }

		[JsonIgnore]
		public Vector3 normalized {
			get {
				float mag = magnitude;
				return mag > kEpsilon ? this / mag : zero;
			}
		}

		public void Normalize() {
			this = normalized;
		}

		public void Scale(Vector3 scale) {
			x *= scale.x;
			y *= scale.y;
			z *= scale.z;
		}

		public static Vector3 Scale(Vector3 a, Vector3 b) {
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 d = target - current;
			float dist = d.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f) {
				return target;
			}
			return current + d / dist * maxDistanceDelta;
		}

		/// <summary>
		/// In this stub Dot, Cross, Min and Max are internal, so game code cannot call them; the
		/// engine's are public.
		/// </summary>
		internal static float Dot(Vector3 a, Vector3 b) {
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		internal static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		internal static Vector3 Min(Vector3 a, Vector3 b) {
			return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		}

		internal static Vector3 Max(Vector3 a, Vector3 b) {
			return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		// Approximate, as in the engine: equal when the squared distance is below 1e-10.
		public static bool operator ==(Vector3 a, Vector3 b) {
			float dx = a.x - b.x;
			float dy = a.y - b.y;
			float dz = a.z - b.z;
			return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector3 a, Vector3 b) {
			return !(a == b);
		}

		public static implicit operator Vector2(Vector3 v) {
			return new Vector2(v.x, v.y);
		}

		public static implicit operator Vector3(Vector2 v) {
			return new Vector3(v.x, v.y, 0f);
		}

		public bool Equals(Vector3 other) {
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
		}

		public override bool Equals(object other) {
			return other is Vector3 v && Equals(v);
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}

		public string ToString(string format) {
			return string.Format("({0}, {1}, {2})", x.ToString(format, CultureInfo.InvariantCulture), y.ToString(format, CultureInfo.InvariantCulture), z.ToString(format, CultureInfo.InvariantCulture));
		}
	}
}
