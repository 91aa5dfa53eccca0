// Stand-in for the engine's Vector2 (UnityEngine). Only members the game calls; public fields so
// Json.NET reads and writes {"x","y"}.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine {
	/// <summary>
	/// Holds two floats, with the same arithmetic and approximate comparison as Vector3; == allows
	/// a small distance, but Equals and GetHashCode compare exact components, so two values can be
	/// == and still not Equal.
	/// </summary>
	public struct Vector2 : IEquatable<Vector2> {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }

		[JsonIgnore]
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public static Vector2 Scale(Vector2 a, Vector2 b) {
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

		// Approximate, as in the engine: equal when the squared distance is below 1e-10.
		public static bool operator ==(Vector2 a, Vector2 b) {
			float dx = a.x - b.x;
			float dy = a.y - b.y;
			return dx * dx + dy * dy < Vector3.kEpsilon * Vector3.kEpsilon;
		}

		public static bool operator !=(Vector2 a, Vector2 b) {
			return !(a == b);
		}

		public bool Equals(Vector2 other) {
			return x.Equals(other.x) && y.Equals(other.y);
		}

		public override bool Equals(object other) {
			return other is Vector2 v && Equals(v);
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2);
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
		}

		public string ToString(string format) {
			return string.Format("({0}, {1})", x.ToString(format, CultureInfo.InvariantCulture), y.ToString(format, CultureInfo.InvariantCulture));
		}
	}
}
