using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static helpers shared by model and UI code. Mod, ContainsOneOf and ContainsAllOf are also
/// called as extension methods.
/// </summary>
public static class Utility {
	public static readonly Vector3 vector3One = Vector3.one;
	public static readonly Quaternion quaternionIdentidy = Quaternion.identity;

	/// <summary>
	/// Letter order of the product: zyx gives Z * Y * X, so X is applied to a vector first.
	/// </summary>
	public enum RotSeq { xyz, xzy, yxz, yzx, zxy, zyx }

	/// <summary>
	/// The value is read as 0xRRGGBBAA, so 0x77 is black at alpha 0x77.
	/// </summary>
	public static Color ColorFromHex(long hex) {
		return new Color(((hex >> 24) & 0xFF) / 255f, ((hex >> 16) & 0xFF) / 255f, ((hex >> 8) & 0xFF) / 255f, (hex & 0xFF) / 255f);
	}

	/// <summary>
	/// "RRGGBBAA" or "RRGGBB" (opaque), with or without a leading '#'.
	/// </summary>
	public static Color ColorFromHex(string hex) {
		hex = hex.TrimStart('#');
		if (hex.Length == 6) {
			hex += "FF";
		}
		return ColorFromHex(long.Parse(hex, System.Globalization.NumberStyles.HexNumber));
	}

	public static string ColoriseText(Color color, string text) {
		return text.ColoriseText(color);
	}

	public static string NewLineBulletPoint(string text) {
		return "\n• " + text;
	}

	/// <summary>
	/// A true modulo: the result takes the sign of n, so Mod(-90, 360) is 270.
	/// </summary>
	public static int Mod(this int a, int n) {
		int r = a % n;
		return r < 0 ? r + n : r;
	}

	public static float Mod(this float a, float n) {
		float r = a % n;
		return r < 0 ? r + n : r;
	}

	public static int Sign(int value) {
		return Math.Sign(value);
	}

	/// <summary>
	/// Rounds to the closest multiple of nearest, e.g. (1249, 100) gives 1200.
	/// </summary>
	public static int RoundToNearest(float value, int nearest) {
		return Mathf.RoundToInt(value / nearest) * nearest;
	}

	/// <summary>
	/// The smallest power of two that is at least value, so 5 gives 8 and 8 stays 8.
	/// </summary>
	public static int RoundToNearestPowerOfTwo(int value) {
		int result = 1;
		while (result < value) {
			result <<= 1;
		}
		return result;
	}

	public static float Bilerp(float lowXlowZ, float highXlowZ, float lowXhighZ, float highXhighZ, float x, float z) {
		return Mathf.Lerp(Mathf.Lerp(lowXlowZ, highXlowZ, x), Mathf.Lerp(lowXhighZ, highXhighZ, x), z);
	}

	public static Vector3 MinVector3(Vector3 a, Vector3 b) {
		return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
	}

	public static Vector3 MaxVector3(Vector3 a, Vector3 b) {
		return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
	}

	/// <summary>
	/// Euler angles in degrees, combined in the order the sequence names.
	/// </summary>
	public static Quaternion QuaternionAnyOrder(Vector3 euler, RotSeq seq) {
		Quaternion result = Quaternion.identity;
		foreach (char axis in seq.ToString()) {
			if (axis == 'x') {
				result = result * Quaternion.Euler(euler.x, 0, 0);
			} else if (axis == 'y') {
				result = result * Quaternion.Euler(0, euler.y, 0);
			} else {
				result = result * Quaternion.Euler(0, 0, euler.z);
			}
		}
		return result;
	}

	/// <summary>
	/// Fisher-Yates in place. randomRange(min, max) excludes max, as Model.RandomRange does.
	/// </summary>
	public static void KnuthShuffle<T>(IList<T> list, Func<int, int, int> randomRange) {
		for (int i = list.Count - 1; i > 0; i--) {
			int j = randomRange(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// Null on either side counts as no match.
	/// </summary>
	public static bool ContainsOneOf<T>(this IEnumerable<T> collection, IEnumerable<T> items) {
		if (collection == null || items == null) {
			return false;
		}
		foreach (T item in items) {
			if (collection.Contains(item)) {
				return true;
			}
		}
		return false;
	}

	public static bool ContainsAllOf<T>(this IEnumerable<T> collection, IEnumerable<T> items) {
		foreach (T item in items) {
			if (!collection.Contains(item)) {
				return false;
			}
		}
		return true;
	}

	public static string GetUppercaseFirst(string s) {
		if (string.IsNullOrEmpty(s)) {
			return s;
		}
		return char.ToUpperInvariant(s[0]) + s.Substring(1);
	}

	public static string Insert(string format, params object[] args) {
		return format.Insert(args);
	}

	/// <summary>
	/// Same rule as GlobalSave.IsVersionOlderOrEqualTo: a null version counts as older.
	/// </summary>
	public static bool IsVersionOlderThanOrEqualTo(string version, int v1, int v2, int v3) {
		return GlobalSave.IsVersionOlderOrEqualTo(version, v1, v2, v3);
	}

	/// <summary>
	/// A TextMesh Pro sprite tag. With tint the sprite takes the colour of the text around it.
	/// </summary>
	public static string TextSprite(string name, float size = 1f, bool tint = true) {
		string sprite = "<sprite name=\"" + name + "\"" + (tint ? " tint=1>" : ">");
		return size == 1f ? sprite : "<size=" + Mathf.RoundToInt(size * 100) + "%>" + sprite + "</size>";
	}

	public static string PointSprite(PointType type) {
		string name;
		if (!ResourceData.nameByPointType.TryGetValue(type, out name)) {
			name = type.ToString().ToLowerInvariant();
		}
		return TextSprite(name);
	}

	/// <summary>
	/// Whole amounts as currency in the store's culture, e.g. -1234 gives "-$1,234". A size other
	/// than 1 scales the whole text.
	/// </summary>
	public static string GetMoneyString(float value, float size = 1f) {
		string text = Mathf.RoundToInt(value).ToString("C0", GetCulture());
		return size == 1f ? text : "<size=" + Mathf.RoundToInt(size * 100) + "%>" + text + "</size>";
	}

	/// <summary>
	/// The store's number culture, or null (the thread's own culture) before the store exists.
	/// </summary>
	internal static IFormatProvider GetCulture() {
		if (Backbone.instance == null || Backbone.instance.store == null) {
			return null;
		}
		return Backbone.instance.store.GetCulture();
	}

	public static string GetPrestigeString(int value) {
		return value.ToStringWithSign() + PointSprite(PointType.Prestige);
	}

	public static IEnumerator DoWithDelay(float seconds, Action action) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static IEnumerator DoInOneFrame(Action action) {
		yield return null;
		action();
	}

	public static string GetFileUri(string path) {
		return new Uri(Path.GetFullPath(path)).AbsoluteUri;
	}

	/// <summary>
	/// Hands the texture to onFinish a frame later, or null when the file can't be read.
	/// </summary>
	public static IEnumerator GetTextureFromDisc(string path, Action<Texture2D> onFinish) {
		yield return null;
		Texture2D texture = null;
		try {
			texture = ZalsaRix.Fbx.MeshStore.GrabTexture(path);
		} catch (Exception e) {
			Debug.LogWarning(e.Message);
		}
		onFinish(texture);
	}
}
