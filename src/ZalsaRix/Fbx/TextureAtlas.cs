using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalsaRix.Fbx {
	/// <summary>
	/// One texture per type ("DiffuseColor", "NormalMap"...), all the same size. A set of
	/// sub-textures, one per type, is written at the same place in each, left to right in rows
	/// from the bottom. Size 0 holds whole textures and packs nothing.
	/// </summary>
	public class TextureAtlas {
		public Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
		private int size;
		private int printX;
		private int printY;
		private int rowHeight;
		private int setWidth;
		private int setHeight;

		public TextureAtlas(int size) {
			this.size = size;
		}

		public bool IsFull(Texture2D next) {
			if (printX + next.width <= size) {
				return printY + next.height > size;
			}
			return printY + rowHeight + next.height > size;
		}

		/// <summary>
		/// Copies sub into this type's texture at the print head, and records the normalised place
		/// in data.rect.
		/// </summary>
		public void AddSubTexture(Texture2D sub, string type, TextureData data) {
			if (printX + sub.width > size) {
				printX = 0;
				printY += rowHeight;
				rowHeight = 0;
			}
			Texture2D atlasTexture;
			if (!textures.TryGetValue(type, out atlasTexture)) {
				atlasTexture = new Texture2D(size, size, TextureFormat.ARGB32, true);
				atlasTexture.name = "atlas_" + type;
				textures[type] = atlasTexture;
			}
			for (int y = 0; y < sub.height; y++) {
				for (int x = 0; x < sub.width; x++) {
					atlasTexture.SetPixel(printX + x, printY + y, sub.GetPixel(x, y));
				}
			}
			setWidth = sub.width;
			setHeight = sub.height;
			data.rect = new Rect((float)printX / size, (float)printY / size, (float)sub.width / size, (float)sub.height / size);
		}

		/// <summary>
		/// Moves past the set just added.
		/// </summary>
		public void MovePrintHeader() {
			printX += setWidth;
			rowHeight = Mathf.Max(rowHeight, setHeight);
			setWidth = 0;
			setHeight = 0;
		}

		public void Apply() {
			foreach (Texture2D texture in textures.Values) {
				if (texture != null) {
					texture.Apply();
				}
			}
		}

		public override string ToString() {
			return "TextureAtlas " + size + " (" + string.Join(", ", textures.Keys) + ")";
		}

		/// <summary>
		/// The set of texture types an atlas holds; equal sets share atlases whatever the order.
		/// </summary>
		public class Key {
			private string[] types;

			public Key(IEnumerable<string> textureTypes) {
				this.types = textureTypes.Distinct().OrderBy(t => t, System.StringComparer.Ordinal).ToArray();
			}

			public override bool Equals(object obj) {
				var other = obj as Key;
				return other != null && types.SequenceEqual(other.types);
			}

			public override int GetHashCode() {
				int hash = 17;
				foreach (string type in types) {
					hash = hash * 23 + type.GetHashCode();
				}
				return hash;
			}

			public override string ToString() {
				return string.Join(", ", types);
			}
		}
	}
}
