// Stands in for the GoKit tween library: GoEaseType and the easing curves (GoEaseQuadratic,
// GoEaseCubic). The one-argument forms map progress 0..1 onto 0..1; the four-argument forms take
// (time, start value, change in value, duration).
public enum GoEaseType {
	Linear,
	QuadIn,
	QuadOut,
	QuadInOut,
	CubicOut,
	CubicInOut
}

public static class GoEaseQuadratic {
	public static float EaseIn(float t) {
		return t * t;
	}

	public static float EaseOut(float t) {
		return t * (2 - t);
	}

	public static float EaseInOut(float t) {
		return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
	}

	public static float EaseInOut(float t, float b, float c, float d) {
		return b + c * EaseInOut(t / d);
	}
}

public static class GoEaseCubic {
	public static float EaseIn(float t) {
		return t * t * t;
	}

	public static float EaseOut(float t) {
		t -= 1;
		return t * t * t + 1;
	}

	public static float EaseInOut(float t, float b, float c, float d) {
		t /= d;
		return b + c * (t < 0.5f ? 4 * t * t * t : (t - 1) * (2 * t - 2) * (2 * t - 2) + 1);
	}
}

static class GoEase {
	public static float Apply(GoEaseType type, float t) {
		switch (type) {
			case GoEaseType.QuadIn:
				return GoEaseQuadratic.EaseIn(t);
			case GoEaseType.QuadOut:
				return GoEaseQuadratic.EaseOut(t);
			case GoEaseType.QuadInOut:
				return GoEaseQuadratic.EaseInOut(t);
			case GoEaseType.CubicOut:
				return GoEaseCubic.EaseOut(t);
			case GoEaseType.CubicInOut:
				return GoEaseCubic.EaseInOut(t, 0, 1, 1);
		}
		return t;
	}
}
