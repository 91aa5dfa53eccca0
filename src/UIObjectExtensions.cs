using UnityEngine;

/// <summary>
/// The chainable setters of UIObject. Each returns its receiver as the receiver's own type, so a
/// chain can go on with that widget's own setters. Sizes and positions are in 1920×1080 units
/// scaled through UIKit; the Fixed variants take pixels as given.
/// </summary>
public static class UIObjectExtensions {

	/// <summary>
	/// By default the offsets from the new anchors stay what they were. With preserveOffset or
	/// normalizeOffsets false, the position and size are kept instead. Then, on each axis the
	/// anchor pins to one place (not a Fill one), the pivot moves there, keeping the position, so X
	/// and Y measure from that edge; a Pivot call after this one sets another. An anchor with no
	/// flag for one direction (Center, Left) takes the middle there, as UIKit falls back to.
	/// </summary>
	public static T Anchor<T>(this T o, UIAnchor anchor = UIAnchor.Stretch, bool preserveOffset = true, bool normalizeOffsets = true) where T : UIObject {
		if ((anchor & (UIAnchor.Upper | UIAnchor.Middle | UIAnchor.Lower | UIAnchor.FillY)) == 0) {
			anchor |= UIAnchor.Middle;
		}
		if ((anchor & (UIAnchor.Left | UIAnchor.Center | UIAnchor.Right | UIAnchor.FillX)) == 0) {
			anchor |= UIAnchor.Center;
		}
		RectTransform rt = o.rectTransform;
		Vector2 position = rt.anchoredPosition;
		Vector2 size = rt.sizeDelta;
		Vector2 offsetMin = rt.offsetMin;
		Vector2 offsetMax = rt.offsetMax;
		rt.anchorMin = UIKit.GetAnchorMin(anchor);
		rt.anchorMax = UIKit.GetAnchorMax(anchor);
		if (preserveOffset && normalizeOffsets) {
			rt.offsetMin = offsetMin;
			rt.offsetMax = offsetMax;
		} else {
			rt.anchoredPosition = position;
			rt.sizeDelta = size;
		}
		Vector2 pivot = rt.pivot;
		if (rt.anchorMin.x == rt.anchorMax.x) {
			pivot.x = rt.anchorMin.x;
		}
		if (rt.anchorMin.y == rt.anchorMax.y) {
			pivot.y = rt.anchorMin.y;
		}
		rt.pivot = pivot;
		return o;
	}

	public static T Anchor<T>(this T o, Vector2 min, Vector2 max) where T : UIObject {
		RectTransform rt = o.rectTransform;
		Vector2 offsetMin = rt.offsetMin;
		Vector2 offsetMax = rt.offsetMax;
		rt.anchorMin = min;
		rt.anchorMax = max;
		rt.offsetMin = offsetMin;
		rt.offsetMax = offsetMax;
		return o;
	}

	public static T Anchor<T>(this T o, float xMin, float xMax, float yMin, float yMax) where T : UIObject {
		return o.Anchor(new Vector2(xMin, yMin), new Vector2(xMax, yMax));
	}

	/// <summary>
	/// A direction the pivot names no side for is centred: Center, Middle and the Fill flags give
	/// 0.5.
	/// </summary>
	public static T Pivot<T>(this T o, UIAnchor pivot = UIAnchor.Centre) where T : UIObject {
		float x = pivot.Matches(UIAnchor.Left) ? 0f : pivot.Matches(UIAnchor.Right) ? 1f : 0.5f;
		float y = pivot.Matches(UIAnchor.Upper) ? 1f : pivot.Matches(UIAnchor.Lower) ? 0f : 0.5f;
		return o.Pivot(x, y);
	}

	public static T Pivot<T>(this T o, float x, float y) where T : UIObject {
		o.rectTransform.pivot = new Vector2(x, y);
		return o;
	}

	/// <summary>
	/// Sets the rect's width and the minimum and preferred widths a parent layout group reads; the
	/// width stops being flexible. On a stretched axis the width holds when the parent is resized
	/// (GeneralOptions sizes its rows while the tab is still 0 wide), until Offset sets insets.
	/// </summary>
	public static T Width<T>(this T o, float width, bool scale = true) where T : UIObject {
		if (scale) {
			width = UIKit.ScaleXDimension(width);
		}
		o.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		o.SetStretchedSize(0, width);
		o.layoutElement.minWidth = width;
		o.layoutElement.preferredWidth = width;
		o.layoutElement.flexibleWidth = 0f;
		return o;
	}

	public static T Height<T>(this T o, float height, bool scale = true) where T : UIObject {
		if (scale) {
			height = UIKit.ScaleYDimension(height);
		}
		o.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		o.SetStretchedSize(1, height);
		o.layoutElement.minHeight = height;
		o.layoutElement.preferredHeight = height;
		o.layoutElement.flexibleHeight = 0f;
		return o;
	}

	public static T FixedWidth<T>(this T o, float width) where T : UIObject {
		return o.Width(width, false);
	}

	public static T FixedHeight<T>(this T o, float height) where T : UIObject {
		return o.Height(height, false);
	}

	public static T FlexibleWidth<T>(this T o, float flexible = 1f) where T : UIObject {
		o.layoutElement.flexibleWidth = flexible;
		return o;
	}

	public static T FlexibleHeight<T>(this T o, float flexible = 1f) where T : UIObject {
		o.layoutElement.flexibleHeight = flexible;
		return o;
	}

	public static T PreferredWidth<T>(this T o, float width) where T : UIObject {
		o.layoutElement.preferredWidth = UIKit.ScaleXDimension(width);
		return o;
	}

	public static T PreferredHeight<T>(this T o, float height) where T : UIObject {
		o.layoutElement.preferredHeight = UIKit.ScaleYDimension(height);
		return o;
	}

	/// <summary>
	/// Takes no spare room from a parent layout group.
	/// </summary>
	public static T DontExpand<T>(this T o) where T : UIObject {
		o.layoutElement.flexibleWidth = 0f;
		o.layoutElement.flexibleHeight = 0f;
		return o;
	}

	/// <summary>
	/// Insets from the anchor rectangle: left and bottom move the lower corner in, right and top
	/// the upper corner.
	/// </summary>
	public static T Offset<T>(this T o, float left, float right, float top, float bottom) where T : UIObject {
		return o.FixedOffset(UIKit.ScaleXDimension(left), UIKit.ScaleXDimension(right), UIKit.ScaleYDimension(top), UIKit.ScaleYDimension(bottom));
	}

	public static T Offset<T>(this T o, float all) where T : UIObject {
		return o.Offset(all, all, all, all);
	}

	public static T FixedOffset<T>(this T o, float left, float right, float top, float bottom) where T : UIObject {
		o.SetStretchedSize(0, 0f);
		o.SetStretchedSize(1, 0f);
		o.rectTransform.offsetMin = new Vector2(left, bottom);
		o.rectTransform.offsetMax = new Vector2(-right, -top);
		return o;
	}

	public static T X<T>(this T o, float x) where T : UIObject {
		return o.FixedX(UIKit.ScaleXDimension(x));
	}

	public static T Y<T>(this T o, float y) where T : UIObject {
		return o.FixedY(UIKit.ScaleYDimension(y));
	}

	public static T FixedX<T>(this T o, float x) where T : UIObject {
		o.rectTransform.anchoredPosition = new Vector2(x, o.rectTransform.anchoredPosition.y);
		return o;
	}

	public static T FixedY<T>(this T o, float y) where T : UIObject {
		o.rectTransform.anchoredPosition = new Vector2(o.rectTransform.anchoredPosition.x, y);
		return o;
	}

	/// <summary>
	/// Depth in front of (negative) or behind the parent's plane; later windows use lower values to
	/// draw over earlier ones.
	/// </summary>
	public static T Z<T>(this T o, float z) where T : UIObject {
		Vector3 position = o.rectTransform.localPosition;
		o.rectTransform.localPosition = new Vector3(position.x, position.y, z);
		return o;
	}

	/// <summary>
	/// Turns the object about the axis facing the screen, in degrees.
	/// </summary>
	public static T Rotate<T>(this T o, float angle) where T : UIObject {
		o.rectTransform.localEulerAngles = new Vector3(0f, 0f, angle);
		return o;
	}

	/// <summary>
	/// Switches UIKit's scaling for every size set from here on, not only this object's.
	/// </summary>
	public static T ScaleBy<T>(this T o, UIKit.ScaleType scaleType) where T : UIObject {
		UIKit.ScaleBy(scaleType);
		return o;
	}

	public static T SoundId<T>(this T o, string soundId) where T : UIObject {
		o.soundId = soundId;
		return o;
	}

	public static T DisableContentSizeFitter<T>(this T o) where T : UIObject {
		o.contentSizeFitter.enabled = false;
		return o;
	}

	/// <summary>
	/// Keeps the width at ratio × height, now and whenever the rect changes.
	/// </summary>
	public static T FitWidthToHeight<T>(this T o, float ratio) where T : UIObject {
		o.SetWidthToHeight(ratio);
		return o;
	}

	/// <summary>
	/// beforeStartNotAfter puts the object before the layout's other children instead of after
	/// them.
	/// </summary>
	public static T AddToOnceLayout<T>(this T o, OnceLayout layout, float height, bool dontFillX = false, bool beforeStartNotAfter = false) where T : UIObject {
		layout.AddUIObject(o, height, dontFillX);
		if (beforeStartNotAfter) {
			o.rectTransform.SetAsFirstSibling();
		}
		return o;
	}

	public static T AddToOnceLayoutHorizontal<T>(this T o, OnceLayoutHorizontal layout, float width) where T : UIObject {
		layout.AddUIObject(o, width);
		return o;
	}

	public static T AddSpaceToLayout<T>(this T o, OnceLayoutHorizontal layout, float pixels) where T : UIObject {
		layout.AddSpace((int)pixels);
		return o;
	}
}
