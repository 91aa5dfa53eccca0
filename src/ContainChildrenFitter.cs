/*
 * Measures each active child by its localPosition plus its rect, so child scale and rotation are
 * ignored, and applies the result with the current anchors kept; when no child is active the size
 * stays as it was.
 */
using UnityEngine;

/// <summary>
/// Sizes its RectTransform, once a frame, to the box around its active children's rects.
/// </summary>
public class ContainChildrenFitter : MonoBehaviour {

	void LateUpdate() {
		bool any = false;
		float xMin = 0f, yMin = 0f, xMax = 0f, yMax = 0f;
		foreach (Transform child in transform) {
			if (!child.gameObject.activeSelf) {
				continue;
			}
			Rect rect = child.GetRectTransform().rect;
			Vector3 position = child.localPosition;
			// The first active child seeds the bounds, so the zero start values never enter them:
			// one child at x 100 with rect -50 to 50 gives width 100, not 150.
			xMin = any ? Mathf.Min(xMin, position.x + rect.xMin) : position.x + rect.xMin;
			yMin = any ? Mathf.Min(yMin, position.y + rect.yMin) : position.y + rect.yMin;
			xMax = any ? Mathf.Max(xMax, position.x + rect.xMax) : position.x + rect.xMax;
			yMax = any ? Mathf.Max(yMax, position.y + rect.yMax) : position.y + rect.yMax;
			any = true;
		}
		if (any) {
			RectTransform rectTransform = this.GetRectTransform();
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xMax - xMin);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, yMax - yMin);
		}
	}
}
