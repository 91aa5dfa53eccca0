// Stands in for the GoKit tween library: GoTweenConfig (which properties a tween moves, and how).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig {
	internal List<Property> properties = new List<Property>();
	internal GoEaseType easeType = GoEaseType.Linear;

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) {
		return add(propertyName, endValue, isRelative);
	}

	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) {
		return add(propertyName, endValue, isRelative);
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) {
		return add(propertyName, endValue, isRelative);
	}

	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) {
		return add("localScale", endValue, isRelative);
	}

	public GoTweenConfig scale(float endValue, bool isRelative = false) {
		return scale(new Vector3(endValue, endValue, endValue), isRelative);
	}

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) {
		return add("position", endValue, isRelative);
	}

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) {
		return add("localPosition", endValue, isRelative);
	}

	/// <summary>
	/// Rotation takes no isRelative here and always tweens to the given absolute value; GoKit's
	/// rotation(Quaternion, bool isRelative = false) also accepts a relative flag.
	/// </summary>
	public GoTweenConfig rotation(Quaternion endValue) {
		return add("rotation", endValue, false);
	}

	public GoTweenConfig setEaseType(GoEaseType easeType) {
		this.easeType = easeType;
		return this;
	}

	GoTweenConfig add(string name, object endValue, bool isRelative) {
		properties.Add(new Property(name, endValue, isRelative));
		return this;
	}

	// One named field or property of the target, moved from a start to an end value.
	internal class Property {
		string name;
		object value;
		bool isRelative;
		object start;
		object end;
		PropertyInfo property;
		FieldInfo field;

		public Property(string name, object value, bool isRelative) {
			this.name = name;
			this.value = value;
			this.isRelative = isRelative;
		}

		// A from tween runs from the given value (added to the current one when relative) back to
		// the current value; a to tween runs from the current value to it.
		public void Prepare(object target, bool isFrom) {
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			for (Type t = target.GetType(); t != null && property == null && field == null; t = t.BaseType) {
				property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
				if (property == null) {
					field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
				}
			}
			if (property == null && field == null) {
				throw new ArgumentException("Tween target " + target.GetType().Name + " has no property " + name);
			}
			object current = property != null ? property.GetValue(target) : field.GetValue(target);
			object given = isRelative ? Add(current, value) : value;
			start = isFrom ? given : current;
			end = isFrom ? current : given;
		}

		public void Apply(object target, float t) {
			object v = Lerp(start, end, t);
			if (property != null) {
				property.SetValue(target, v);
			} else {
				field.SetValue(target, v);
			}
		}

		static object Add(object a, object b) {
			switch (a) {
				case float f:
					return f + (float)b;
				case Vector2 v2:
					Vector2 w2 = (Vector2)b;
					return new Vector2(v2.x + w2.x, v2.y + w2.y);
				case Vector3 v3:
					Vector3 w3 = (Vector3)b;
					return new Vector3(v3.x + w3.x, v3.y + w3.y, v3.z + w3.z);
				case Color c:
					Color d = (Color)b;
					return new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a);
			}
			throw new ArgumentException("Relative tweens of " + a.GetType().Name + " are not supported");
		}

		static float L(float a, float b, float t) {
			return a + (b - a) * t;
		}

		static object Lerp(object a, object b, float t) {
			switch (a) {
				case float f:
					return L(f, (float)b, t);
				case Vector2 v2:
					Vector2 w2 = (Vector2)b;
					return new Vector2(L(v2.x, w2.x, t), L(v2.y, w2.y, t));
				case Vector3 v3:
					Vector3 w3 = (Vector3)b;
					return new Vector3(L(v3.x, w3.x, t), L(v3.y, w3.y, t), L(v3.z, w3.z, t));
				case Color c:
					Color d = (Color)b;
					return new Color(L(c.r, d.r, t), L(c.g, d.g, t), L(c.b, d.b, t), L(c.a, d.a, t));
				case Quaternion q:
					return Slerp(q, (Quaternion)b, t);
			}
			throw new ArgumentException("Tweens of " + a.GetType().Name + " are not supported");
		}

		static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			float sign = 1;
			if (dot < 0) {
				dot = -dot;
				sign = -1;
			}
			float wa = 1 - t, wb = t;
			if (dot < 0.9995f) {
				float angle = (float)Math.Acos(dot);
				float sin = (float)Math.Sin(angle);
				wa = (float)Math.Sin((1 - t) * angle) / sin;
				wb = (float)Math.Sin(t * angle) / sin;
			}
			wb *= sign;
			float x = wa * a.x + wb * b.x, y = wa * a.y + wb * b.y, z = wa * a.z + wb * b.z, w = wa * a.w + wb * b.w;
			float len = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
			return new Quaternion(x / len, y / len, z / len, w / len);
		}
	}
}
