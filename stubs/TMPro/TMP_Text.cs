// Stands in for TextMeshPro (TMPro): TMP_Text and TextMeshProUGUI. They hold the text and its
// settings; nothing is drawn. textInfo is rebuilt from the text (rich-text tags stripped, links
// found) when read after a change. As a layout element the text asks for a plain monospace size:
// each character fontSize / 2 wide, each line fontSize * 1.2 high, lines wrapped at the rect's
// width when word wrapping is on, plus the margins.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
	public abstract class TMP_Text : MaskableGraphic, ILayoutElement {
		string m_text = "";
		TMP_TextInfo m_textInfo;

		public string text {
			get { return m_text; }
			set {
				m_text = value;
				m_textInfo = null;
			}
		}

		public TMP_FontAsset font;
		public Material fontSharedMaterial;
		public FontStyles fontStyle;
		public float fontSize = 36;
		public float fontSizeMin = 18;
		public float fontSizeMax = 72;
		public bool enableAutoSizing;
		public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
		public bool enableWordWrapping = true;
		public TextOverflowModes overflowMode;
		// Left, top, right, bottom.
		public Vector4 margin;
		public float lineSpacing;
		public float wordSpacing;
		public float characterSpacing;
		public int maxVisibleCharacters = 99999;

		// Nothing is laid out, so no text is ever cut.
		public bool isTextTruncated {
			get { return false; }
		}

		public TMP_TextInfo textInfo {
			get {
				if (m_textInfo == null) {
					m_textInfo = new TMP_TextInfo(m_text);
				}
				return m_textInfo;
			}
		}

		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) {
		}

		float LayoutFontSize {
			get { return enableAutoSizing ? fontSizeMax : fontSize; }
		}

		public float preferredWidth {
			get {
				int longest = 0;
				foreach (int length in textInfo.lineLength) {
					longest = Mathf.Max(longest, length);
				}
				return longest * LayoutFontSize * 0.5f + margin.x + margin.z;
			}
		}

		public float preferredHeight {
			get {
				if (textInfo.characterInfo.Length == 0) {
					return margin.y + margin.w;
				}
				float advance = LayoutFontSize * 0.5f;
				float width = rectTransform.rect.width - margin.x - margin.z;
				int lines = 0;
				foreach (int length in textInfo.lineLength) {
					lines += enableWordWrapping && width > advance ? Mathf.Max(1, Mathf.CeilToInt(length * advance / width)) : 1;
				}
				return lines * LayoutFontSize * 1.2f + margin.y + margin.w;
			}
		}

		public void CalculateLayoutInputHorizontal() {
		}

		public void CalculateLayoutInputVertical() {
		}

		public float minWidth {
			get { return 0; }
		}

		public float flexibleWidth {
			get { return -1; }
		}

		public float minHeight {
			get { return 0; }
		}

		public float flexibleHeight {
			get { return -1; }
		}

		public int layoutPriority {
			get { return 0; }
		}
	}

	public class TextMeshProUGUI : TMP_Text {
	}
}
