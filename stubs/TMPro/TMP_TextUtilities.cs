// Stands in for TextMeshPro (TMPro): TMP_TextUtilities, pointer tests against texts. A screen point
// is taken onto the object's canvas the way the event system's hit test does it. As nothing is
// laid out, link hits use a plain monospace layout: each character fontSize / 2 wide, lines
// fontSize * 1.2 high, placed by the alignment inside the margins, no wrapping.
using StandIn;
using UnityEngine;

namespace TMPro {
	public static class TMP_TextUtilities {
		public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera) {
			Vector2 p = UIRaycast.ScreenToLocal(rectTransform, position);
			Rect r = rectTransform.rect;
			return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
		}

		// The index in textInfo.linkInfo of the link under the point, or -1.
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) {
			TMP_TextInfo info = text.textInfo;
			if (info.linkInfo.Length == 0) {
				return -1;
			}
			Vector2 p = UIRaycast.ScreenToLocal(text.rectTransform, position);
			Rect r = text.rectTransform.rect;
			float left = r.xMin + text.margin.x, top = r.yMax - text.margin.y;
			float right = r.xMax - text.margin.z, bottom = r.yMin + text.margin.w;
			float advance = text.fontSize * 0.5f, lineHeight = text.fontSize * 1.2f;
			int lines = info.lineFirst.Count;
			int vertical = (int)text.alignment & 0xFF00;
			float firstLineTop = vertical == 0x100 ? top : vertical == 0x400 ? bottom + lines * lineHeight : (top + bottom + lines * lineHeight) / 2;
			int line = Mathf.FloorToInt((firstLineTop - p.y) / lineHeight);
			if (line < 0 || line >= lines) {
				return -1;
			}
			int count = info.lineLength[line];
			int horizontal = (int)text.alignment & 0xFF;
			float x0 = horizontal == 2 ? (left + right - count * advance) / 2 : horizontal == 4 ? right - count * advance : left;
			int column = Mathf.FloorToInt((p.x - x0) / advance);
			if (column < 0 || column >= count) {
				return -1;
			}
			int index = info.lineFirst[line] + column;
			for (int i = 0; i < info.linkInfo.Length; i++) {
				TMP_LinkInfo link = info.linkInfo[i];
				if (index >= link.linkTextfirstCharacterIndex && index < link.linkTextfirstCharacterIndex + link.linkTextLength) {
					return i;
				}
			}
			return -1;
		}
	}
}
