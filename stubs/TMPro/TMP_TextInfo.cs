// Stands in for TextMeshPro (TMPro): TMP_TextInfo, TMP_CharacterInfo, TMP_MeshInfo, TMP_LinkInfo.
// Built from the text alone: rich-text tags are stripped, every other character gets an entry,
// each visible one a quad of four vertex colours in the single mesh, and every
// <link="id">...</link> a link entry.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro {
	public class TMP_TextInfo {
		public TMP_CharacterInfo[] characterInfo;
		public TMP_MeshInfo[] meshInfo;
		public TMP_LinkInfo[] linkInfo;
		// Per line: the index of its first character and its character count (line end excluded).
		internal List<int> lineFirst = new List<int> { 0 };
		internal List<int> lineLength = new List<int> { 0 };

		internal TMP_TextInfo(string text) {
			List<TMP_CharacterInfo> chars = new List<TMP_CharacterInfo>();
			List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
			TMP_LinkInfo link = new TMP_LinkInfo();
			bool inLink = false;
			int visible = 0;
			int line = 0;
			text = text ?? "";
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				int close = c == '<' ? text.IndexOf('>', i) : -1;
				if (close > i + 1) {
					string tag = text.Substring(i + 1, close - i - 1);
					if (tag.StartsWith("link=")) {
						link = new TMP_LinkInfo();
						link.id = tag.Substring(5).Trim('"', '\'');
						link.linkTextfirstCharacterIndex = chars.Count;
						inLink = true;
					} else if (tag == "/link" && inLink) {
						link.linkTextLength = chars.Count - link.linkTextfirstCharacterIndex;
						links.Add(link);
						inLink = false;
					}
					if (char.IsLetter(tag[0]) || tag[0] == '/' || tag[0] == '#') {
						i = close;
						continue;
					}
				}
				TMP_CharacterInfo info = new TMP_CharacterInfo();
				info.isVisible = !char.IsWhiteSpace(c);
				if (info.isVisible) {
					info.vertexIndex = visible * 4;
					visible++;
				}
				chars.Add(info);
				if (c == '\n') {
					line++;
					lineFirst.Add(chars.Count);
					lineLength.Add(0);
				} else {
					lineLength[line]++;
				}
			}
			characterInfo = chars.ToArray();
			meshInfo = new TMP_MeshInfo[] { new TMP_MeshInfo { colors32 = new Color32[visible * 4] } };
			linkInfo = links.ToArray();
		}
	}

	public struct TMP_CharacterInfo {
		public bool isVisible;
		public int materialReferenceIndex;
		public int vertexIndex;
	}

	public struct TMP_MeshInfo {
		public Color32[] colors32;
	}

	public struct TMP_LinkInfo {
		internal string id;
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;

		public string GetLinkID() {
			return id;
		}
	}
}
