using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Extension methods on strings, numbers, flags, collections, pools, vectors, colours and the
/// AnimalStats of objects and specs. Text helpers write TextMesh Pro rich-text tags.
/// </summary>
public static class ExtensionMethods {
	#region Strings
	/// <summary>
	/// The localised string for this id, as SS.Get.
	/// </summary>
	public static string Get(this string id) {
		return SS.Get(id);
	}

	public static string Get(this string id, params object[] inserts) {
		return SS.Get(id, inserts);
	}

	/// <summary>
	/// string.Format with the values in order: "{0}/{1}".Insert(3, 4) gives "3/4". A call with
	/// (int, string) binds to string.Insert instead, so such calls name ExtensionMethods.Insert.
	/// </summary>
	public static string Insert(this string format, params object[] args) {
		return string.Format(format, args);
	}

	/// <summary>
	/// Wraps the text in a colour tag; a null colour leaves it as it is.
	/// </summary>
	public static string ColoriseText(this string text, Color? color) {
		return color == null ? text : text.ColoriseText(color.Value.ToHex());
	}

	/// <summary>
	/// hex is "RRGGBBAA" or "RRGGBB", with or without '#'.
	/// </summary>
	public static string ColoriseText(this string text, string hex) {
		return hex == null ? text : "<color=#" + hex.TrimStart('#') + ">" + text + "</color>";
	}

	public static string SetColor(this string text, string hex) {
		return text.ColoriseText(hex);
	}

	/// <summary>
	/// The file name of a path: everything after the last '/' or '\'.
	/// </summary>
	public static string TrimBeforeFinalSlash(this string path) {
		return path.Substring(path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
	}

	/// <summary>
	/// Drops the extension: "map.sav" gives "map".
	/// </summary>
	public static string TrimAfterFinalDot(this string s) {
		int dot = s.LastIndexOf('.');
		return dot < 0 ? s : s.Substring(0, dot);
	}

	/// <summary>
	/// The first n characters, or the whole string when it is shorter.
	/// </summary>
	public static string First(this string s, int n) {
		return s.Length <= n ? s : s.Substring(0, n);
	}

	/// <summary>
	/// The last n characters, or the whole string when it is shorter.
	/// </summary>
	public static string End(this string s, int n) {
		return s.Length <= n ? s : s.Substring(s.Length - n);
	}

	public static string UppercaseFirst(this string s) {
		return Utility.GetUppercaseFirst(s);
	}

	public static string CapitaliseFirst(this string s) {
		return Utility.GetUppercaseFirst(s);
	}

	public static string ReplaceCharAt(this string s, int index, char c) {
		StringBuilder sb = new StringBuilder(s);
		sb[index] = c;
		return sb.ToString();
	}

	/// <summary>
	/// The number of characters outside rich-text tags.
	/// </summary>
	public static int GetLengthWithoutFormatting(this string s) {
		return Regex.Replace(s, "<[^>]*>", string.Empty).Length;
	}

	/// <summary>
	/// A sort key that follows alphabetical order over the first 20 letters (case ignored; other
	/// characters count as blanks). It stays below 26^21, the factor LedgerTable puts above it.
	/// </summary>
	public static double ToOrderDouble(this string s) {
		return GetOrderValue(s, 20);
	}

	/// <summary>
	/// The same key over the first 6 characters, which fits in an int.
	/// </summary>
	public static int ToOrderInt(this string s) {
		return (int)GetOrderValue(s, 6);
	}

	static double GetOrderValue(string s, int length) {
		double result = 0;
		for (int i = 0; i < length; i++) {
			int digit = 0;
			if (i < s.Length) {
				char c = char.ToLowerInvariant(s[i]);
				if (c >= 'a' && c <= 'z') {
					digit = c - 'a' + 1;
				}
			}
			result = result * 27 + digit;
		}
		return result;
	}

	/// <summary>
	/// A list, so callers without System.Linq can still take ToArray.
	/// </summary>
	public static List<string> SSAll(this IEnumerable<string> ids) {
		return ids.Select(id => SS.Get(id)).ToList();
	}

	/// <summary>
	/// The string without its last n characters: "a/b.sav".TrimEnd(4) gives "a/b".
	/// </summary>
	public static string TrimEnd(this string s, int n) {
		return s.Substring(0, Math.Max(0, s.Length - n));
	}
	#endregion

	#region Numbers
	public static float Clamp(this float value, float min, float max) {
		return Mathf.Clamp(value, min, max);
	}

	/// <summary>
	/// Digits grouped in the store's culture, e.g. 1234567 gives "1,234,567".
	/// </summary>
	public static string AddThousandSeparators(this int value) {
		return value.ToString("N0", Utility.GetCulture());
	}

	public static string AddThousandSeparatorsWithSign(this int value) {
		return (value > 0 ? "+" : string.Empty) + value.AddThousandSeparators();
	}

	public static string ToStringWithSign(this int value) {
		return (value > 0 ? "+" : string.Empty) + value;
	}

	/// <summary>
	/// Inclusive at both ends.
	/// </summary>
	public static bool IsBetween(this int value, int min, int max) {
		return value >= min && value <= max;
	}

	public static bool IsOdd(this int value) {
		return value % 2 != 0;
	}

	public static bool IsWithinXOf(this int value, int x, int other) {
		return Math.Abs(value - other) <= x;
	}

	/// <summary>
	/// For sorting in descending order.
	/// </summary>
	public static int CompareToHighestFirst(this int a, int b) {
		return b.CompareTo(a);
	}

	public static int CompareToTrueFirst(this bool a, bool b) {
		return b.CompareTo(a);
	}

	/// <summary>
	/// highColor at high and above, lowColor at low and below. In between it is midColor, or with
	/// blend a mix from midColor toward highColor.
	/// </summary>
	public static Color GetColorFromRange(this int value, Color highColor, int high, Color midColor, int low, Color lowColor, bool blend) {
		if (value >= high) {
			return highColor;
		}
		if (value <= low) {
			return lowColor;
		}
		return blend ? Color.Lerp(midColor, highColor, (value - low) / (float)(high - low)) : midColor;
	}

	/// <summary>
	/// A fraction as a whole percentage: 0.255 gives "26%".
	/// </summary>
	public static string ToPercent(this float fraction) {
		return Mathf.RoundToInt(fraction * 100) + "%";
	}

	public static string ToPercentWithSign(this float fraction) {
		return (fraction > 0 ? "+" : string.Empty) + fraction.ToPercent();
	}

	public static string ToPercentWithSignAndColor(this float fraction) {
		return fraction.ToPercentWithSign().ColoriseText(fraction < 0 ? AnimalStats.negColor : AnimalStats.posColor);
	}
	#endregion

	#region Flags
	/// <summary>
	/// True when any bit of flag is set.
	/// </summary>
	public static bool ContainsFlag(this ulong value, ulong flag) {
		return (value & flag) != 0;
	}

	public static ulong Invert(this ulong value) {
		return ~value;
	}

	public static bool ContainsFlag(this Sector.Direction value, Sector.Direction flag) {
		return (value & flag) != 0;
	}

	/// <summary>
	/// True when every bit of flag is set.
	/// </summary>
	public static bool IsFlag(this Sector.Direction value, Sector.Direction flag) {
		return (value & flag) == flag;
	}

	public static bool IsFlag(this PathFinding.Parameters value, PathFinding.Parameters flag) {
		return (value & flag) == flag;
	}

	public static bool ContainsFlag(this GuestData.Moodlet value, GuestData.Moodlet flag) {
		return (value & flag) != 0;
	}
	#endregion

	#region Collections and pools
	public static void ReturnToListPool<T>(this List<T> list) {
		ListPool<T>.ReturnList(list);
	}

	public static void ReturnToHashSetPool<T>(this HashSet<T> set) {
		HashSetPool<T>.ReturnHashSet(set);
	}

	public static void ReturnToQueuePool<T>(this Queue<T> queue) {
		QueuePool<T>.ReturnQueue(queue);
	}

	/// <summary>
	/// HashSet.UnionWith without the boxed enumerator when other is a HashSet or List; a null other
	/// adds nothing.
	/// </summary>
	public static void UnionWithNoAlloc<T>(this HashSet<T> set, IEnumerable<T> other) {
		if (other == null) {
			return;
		}
		HashSet<T> otherSet = other as HashSet<T>;
		if (otherSet != null) {
			foreach (T item in otherSet) {
				set.Add(item);
			}
			return;
		}
		List<T> otherList = other as List<T>;
		if (otherList != null) {
			for (int i = 0; i < otherList.Count; i++) {
				set.Add(otherList[i]);
			}
			return;
		}
		set.UnionWith(other);
	}

	public static void Shuffle<T>(this IList<T> list, Func<int, int, int> randomRange) {
		Utility.KnuthShuffle(list, randomRange);
	}

	/// <summary>
	/// "[a, b, c]", each item through toString when given.
	/// </summary>
	public static string PrintArray<T>(this IEnumerable<T> items, Func<T, string> toString = null) {
		return "[" + string.Join(", ", items.Select(item => toString != null ? toString(item) : (item == null ? "null" : item.ToString()))) + "]";
	}

	/// <summary>
	/// Element-wise Equals; two nulls are equal, one null is not.
	/// </summary>
	public static bool SequenceEqualWithNullCheck<T>(this IEnumerable<T> a, IEnumerable<T> b) {
		if (a == null || b == null) {
			return a == null && b == null;
		}
		return a.SequenceEqual(b);
	}

	public static bool ContentEquals<T>(this List<T> a, List<T> b) {
		return a.SequenceEqualWithNullCheck(b);
	}

	public static void Clear<T>(this T[] array) {
		Array.Clear(array, 0, array.Length);
	}

	public static T[] CloneArray<T>(this T[] array) {
		return (T[])array.Clone();
	}

	/// <summary>
	/// A new array one longer, so the caller stores the result.
	/// </summary>
	public static T[] AddToArray<T>(this T[] array, T item) {
		T[] result = new T[array.Length + 1];
		array.CopyTo(result, 0);
		result[array.Length] = item;
		return result;
	}

	/// <summary>
	/// A shallow copy with the same comparer.
	/// </summary>
	public static Dictionary<K, V> CloneDictionary<K, V>(this Dictionary<K, V> dictionary) {
		return new Dictionary<K, V>(dictionary, dictionary.Comparer);
	}

	/// <summary>
	/// Copies every entry in; an existing key takes the new value.
	/// </summary>
	public static void AddDictionary<K, V>(this Dictionary<K, V> dictionary, Dictionary<K, V> other) {
		foreach (KeyValuePair<K, V> pair in other) {
			dictionary[pair.Key] = pair.Value;
		}
	}

	/// <summary>
	/// The coord of the set nearest to c (straight-line distance).
	/// </summary>
	public static Coord GetClosestCoordTo(this HashSet<Coord> coords, Coord c) {
		Coord closest = null;
		int best = int.MaxValue;
		foreach (Coord coord in coords) {
			int dm = coord.m - c.m;
			int dn = coord.n - c.n;
			int distance = dm * dm + dn * dn;
			if (distance < best) {
				best = distance;
				closest = coord;
			}
		}
		return closest;
	}

	/// <summary>
	/// The straight-line distance between the nearest pair of coords, one from each side.
	/// </summary>
	public static float GetShortestDistanceTo(this IEnumerable<Coord> coords, IEnumerable<Coord> others) {
		List<Coord> otherList = ListPool<Coord>.GetList();
		otherList.AddRange(others);
		int best = int.MaxValue;
		foreach (Coord a in coords) {
			for (int i = 0; i < otherList.Count; i++) {
				int dm = a.m - otherList[i].m;
				int dn = a.n - otherList[i].n;
				best = Math.Min(best, dm * dm + dn * dn);
			}
		}
		otherList.ReturnToListPool();
		return (float)Math.Sqrt(best);
	}
	#endregion

	#region Vectors and colours
	public static Vector3 SetX(this Vector3 v, float x) {
		return new Vector3(x, v.y, v.z);
	}

	public static Vector3 SetY(this Vector3 v, float y) {
		return new Vector3(v.x, y, v.z);
	}

	public static Vector3 SetZ(this Vector3 v, float z) {
		return new Vector3(v.x, v.y, z);
	}

	/// <summary>
	/// Turns about the Y axis by angle degrees, as Quaternion.Euler(0, angle, 0) does.
	/// </summary>
	public static Vector3 Rotate(this Vector3 v, float angle) {
		return Quaternion.Euler(0, angle, 0) * v;
	}

	public static SerializableVector3 Rotate(this SerializableVector3 v, float angle) {
		return ((Vector3)v).Rotate(angle);
	}

	/// <summary>
	/// The Y angle in degrees that turns Vector3.forward toward v: +x gives 90.
	/// </summary>
	public static float ToAngle(this Vector3 v) {
		return Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// True when the directions are within about 8 degrees of each other.
	/// </summary>
	public static bool NormalsRoughlyEqual(this Vector3 a, Vector3 b) {
		Vector3 na = a.normalized;
		Vector3 nb = b.normalized;
		return na.x * nb.x + na.y * nb.y + na.z * nb.z >= 0.99f;
	}

	public static Color SetAlpha(this Color c, float alpha) {
		return new Color(c.r, c.g, c.b, alpha);
	}

	/// <summary>
	/// Adds to hue, saturation and value (each 0-1). Hue wraps; saturation and value are clamped.
	/// Alpha is kept.
	/// </summary>
	public static Color AddHSV(this Color c, float h = 0, float s = 0, float v = 0) {
		float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
		float min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
		float delta = max - min;
		float hue = 0;
		if (delta > 0) {
			if (max == c.r) {
				hue = (c.g - c.b) / delta;
			} else if (max == c.g) {
				hue = (c.b - c.r) / delta + 2;
			} else {
				hue = (c.r - c.g) / delta + 4;
			}
			hue /= 6;
		}
		hue += h;
		hue -= Mathf.Floor(hue);
		float saturation = Mathf.Clamp01((max > 0 ? delta / max : 0) + s);
		float value = Mathf.Clamp01(max + v);

		float sector = hue * 6;
		int i = Mathf.FloorToInt(sector) % 6;
		float f = sector - Mathf.Floor(sector);
		float p = value * (1 - saturation);
		float q = value * (1 - saturation * f);
		float t = value * (1 - saturation * (1 - f));
		switch (i) {
			case 0: return new Color(value, t, p, c.a);
			case 1: return new Color(q, value, p, c.a);
			case 2: return new Color(p, value, t, c.a);
			case 3: return new Color(p, q, value, c.a);
			case 4: return new Color(t, p, value, c.a);
			default: return new Color(value, p, q, c.a);
		}
	}

	/// <summary>
	/// "RRGGBBAA", the form colour tags and SetColor take.
	/// </summary>
	public static string ToHex(this Color c) {
		return HexByte(c.r) + HexByte(c.g) + HexByte(c.b) + HexByte(c.a);
	}

	static string HexByte(float channel) {
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255).ToString("X2");
	}
	#endregion

	#region Engine and system objects
	public static void SetLayerRecursively(this GameObject gameObject, int layer) {
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform) {
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	/// <summary>
	/// True when the point falls inside the camera's view (viewport 0-1 on both axes).
	/// </summary>
	public static bool IsOnScreen(this Camera camera, Vector3 worldPosition) {
		Vector3 viewport = camera.WorldToViewportPoint(worldPosition);
		return viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1;
	}

	/// <summary>
	/// Checks the height only, with the bottom edge moved by bottomMargin and the top edge by
	/// topMargin (viewport units): (-0.06, 0.03) accepts y from -0.06 to 1.03.
	/// </summary>
	public static bool IsOnScreenVerticalOnly(this Camera camera, Vector3 worldPosition, float bottomMargin, float topMargin) {
		float y = camera.WorldToViewportPoint(worldPosition).y;
		return y >= bottomMargin && y <= 1 + topMargin;
	}

	/// <summary>
	/// The rect's position in screen pixels as seen by camera; with no camera (an overlay canvas)
	/// the position already is in screen pixels.
	/// </summary>
	public static Vector2 GetPositionInScreenSpace(this RectTransform rectTransform, Camera camera) {
		if (camera == null) {
			return rectTransform.position;
		}
		Vector3 viewport = camera.WorldToViewportPoint(rectTransform.position);
		return new Vector2(viewport.x * camera.pixelWidth, viewport.y * camera.pixelHeight);
	}

	/// <summary>
	/// Null, or a value type at its default (0, false, ...).
	/// </summary>
	public static bool IsDefault(this object value) {
		if (value == null) {
			return true;
		}
		Type type = value.GetType();
		return type.IsValueType && value.Equals(Activator.CreateInstance(type));
	}

	/// <summary>
	/// True when the method found on a class overrides one declared further up.
	/// </summary>
	public static bool IsOverride(this MethodInfo method) {
		return method.GetBaseDefinition().DeclaringType != method.DeclaringType;
	}

	public static long ToUnixTimestampSecs(this DateTime time) {
		return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	/// <summary>
	/// From min up to but not including max, like the engine's Random.Range for ints.
	/// </summary>
	public static int Range(this System.Random random, int min, int max) {
		return random.Next(min, max);
	}
	#endregion

	#region AnimalStats of objects and specs
	public static bool CheckSatisfies(this ObjectData o, Func<AnimalStats, bool> satisfies) {
		return AnimalStats.CheckSatisfies(o, satisfies);
	}

	public static T CheckSatisfiesReturn<T>(this ObjectData o, Func<AnimalStats, T> satisfies) {
		return AnimalStats.CheckSatisfiesReturn(o, satisfies);
	}

	public static bool CheckStats(this ObjectData o, Func<AnimalStats, bool> check) {
		return AnimalStats.CheckSatisfies(o, check);
	}

	public static T GetFromStats<T>(this ObjectData o, Func<AnimalStats, T> get) {
		return AnimalStats.CheckSatisfiesReturn(o, get);
	}

	public static AnimalStats GetStats(this ObjectSpec spec) {
		return spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
	}

	/// <summary>
	/// Specs without AnimalStats never pass.
	/// </summary>
	public static bool CheckStats(this ObjectSpec spec, Func<AnimalStats, bool> check) {
		AnimalStats stats = spec.GetStats();
		return stats != null && check(stats);
	}

	public static T GetFromStats<T>(this ObjectSpec spec, Func<AnimalStats, T> get) {
		AnimalStats stats = spec.GetStats();
		return stats != null ? get(stats) : default(T);
	}
	#endregion
}
