using UnityEngine;
using System;
using System.Collections.Generic;

namespace ZalsaRix.Fbx {
	public class MaterialData {
		// *Material: 1225647312, "Material::", "" {
		public const string REGEX = "Material: (\\d*), \"Material::([^\"]*)\", \"[\\s\\S]*?\"Emissive\", \"Vector3D\", \"Vector\", \"\",(.*)[\\s\\S]*?\"Diffuse\", \"Vector3D\", \"Vector\", \"\",(.*)";
		/// <summary>
		/// Groups 1 and 2 are the two IDs on the "OO" connection line directly below a
		/// ";Material::" comment line.
		/// </summary>
		public const string MATERIAL_CONNECTION_REGEX = ";Material::.*\n.*C: \"OO\",(\\d*),(\\d*)";
		public bool unshaded;		// unshaded -- used for material categorization
		public Color color;			// separated from TextureKey
		public Color emissive;

		public TextureAtlas textureAtlas;		// filled in by MeshStore when this material is added
		public bool diffuseHasAlpha;             // true iff using a texture where at least one pixel's alpha is not 255, filled in by MeshStore

		public TextureKey textureKey;                        // map from uses (diffuse color, normal map, etc) to texture used for that (could be all null if the material has no texture)
		private MaterialKey _materialKey;
		public MaterialKey materialKey {                        // representative object, used as key for Dictionaries
			get {
				// Built once on first read and never refreshed, so read it only after textureAtlas
				// and diffuseHasAlpha are final. Later changes to them are not seen by the key.
				if (_materialKey == null) {
					_materialKey = new MaterialKey(this);
				}
				return _materialKey;
			}
		}

		public MaterialData() {
		}

		public MaterialData(string name, Color emissive, Color diffuse) {
			this.color = diffuse;
			this.emissive = emissive;
			// Case-sensitive substring match: any name containing "unshaded" sets the flag.
			if (name.Contains("unshaded")) {
				this.unshaded = true;
			}
		}

		internal void SetTexture(Texture texture, string type) {
			if (this.textureKey == null) {
				this.textureKey = new TextureKey();
			}
			if (type == MeshStore.DiffuseColor) {
				// diffuse (color) channel behaves differently than the others
				if (texture.hasAlpha) {
					// Only ever set to true, so one diffuse texture with alpha marks the material
					// for good.
					diffuseHasAlpha = true;
				}
			}

			this.textureKey.textureByType[type] = texture;
		}

		internal void SetLayeredTexture(LayeredTexture layeredTexture, string type) {
			if (this.textureKey == null) {
				this.textureKey = new TextureKey();
			}
			if (type == MeshStore.DiffuseColor) {
				// diffuse (color) channel behaves differently than the others
				if (layeredTexture.texture.hasAlpha) {
					diffuseHasAlpha = true;
				}
			}
			// Only the layer's texture is kept, and the key compares it by path like a plain
			// texture.
			this.textureKey.textureByType[type] = layeredTexture.texture;
		}

		public class TextureKey {
			// Map from use or type of texture (diffuse color, normal map, etc) to Texture object used there (could be null if not present/used)
			public Dictionary<string, Texture> textureByType = new Dictionary<string, Texture>();

			public override bool Equals(object obj) {
				var tkey = obj as TextureKey;
				if (tkey == null) {
					return false;
				}
				// Equal only if both have the same type set and each type maps to a texture with
				// the same path.
				var typeSet = new HashSet<string>(textureByType.Keys);
				if (typeSet.SetEquals(tkey.textureByType.Keys)) {
					foreach (string type in textureByType.Keys) {
						if (textureByType[type].path != tkey.textureByType[type].path) {
							return false;
						}
					}
					return true;
				} else {
					return false;
				}
			}
			public override int GetHashCode() {
				// Every key gets the same hash, so dictionary lookups rely entirely on Equals.
				return 0;
			}
			public override string ToString() {
				string s = "Texture atlas = ";
				foreach (string type in textureByType.Keys) {
					s += type + ": " + textureByType[type].path + ", ";
				}
				return s;
			}

			internal bool ContainsTextureNameContaining(string texName) {
				foreach (Texture t in textureByType.Values) {
					if (t.path.Contains(texName)) {
						return true;
					}
				}
				return false;
			}
		}

		public class MaterialKey {
			public bool unshaded;
			public Color color;
			public Color emissive;
			public HashSet<string> textureTypes;
			public bool diffuseHasAlpha;
			public TextureAtlas textureAtlas;

			public MaterialKey(MaterialData md) {
				this.unshaded = md.unshaded;
				this.color = md.color;
				this.emissive = md.emissive;
				this.diffuseHasAlpha = md.diffuseHasAlpha;
				// Requires textureKey to be non-null when the key is first built.
				this.textureTypes = new HashSet<string>(md.textureKey.textureByType.Keys);	// both the set and the Keys are immutable
				this.textureAtlas = md.textureAtlas;
				if (md.textureAtlas == null) {
					Debug.LogError("Error: Texture atlas should not be null when comparing MaterialKeys");
				}
			}

			public override bool Equals(object obj) {
				var mkey = obj as MaterialKey;
				if (mkey == null) {
					return false;
				} else {
					// warning: the color checks might be a little dicey
					return (unshaded == mkey.unshaded
						&& color == mkey.color	
						&& emissive == mkey.emissive	
						&& textureAtlas == mkey.textureAtlas
						&& textureTypes.SetEquals(mkey.textureTypes)
						&& diffuseHasAlpha == mkey.diffuseHasAlpha);
				}
			}

			public override int GetHashCode() {
				// textureAtlas and diffuseHasAlpha are left out of the hash. Keys that are equal
				// still hash alike, because those fields only narrow equality.
				int hash = 17;
				hash = hash * 23 + color.GetHashCode();
				hash = hash * 23 + emissive.GetHashCode();
				hash = hash * 23 + (unshaded ? 1 : 0);
				foreach (string type in textureTypes) {
					hash += type.GetHashCode();
				}
				return hash;
			}

			public override string ToString() {
				return "Material with Color = " + color + ", Emissive = " + emissive + ", Texture = " + textureAtlas.GetHashCode() + ", with alpha? = " + diffuseHasAlpha + ", Unshaded = " + unshaded;
			}

		}
	}
}
