/*
 * Loads PNG textures from a game folder into a name-keyed store, then turns every FBXModel's
 * MaterialData into Unity Materials and hands them back to the model. Textures must be stored
 * (LoadVanillaTextures or StoreTextures) before CombineTextures runs, since both atlas paths look
 * textures up in textureSingles by path. CombineTextures either packs each material's texture set
 * into shared fixed-size atlases and has the model remap its UVs, or groups whole textures into
 * one unpacked atlas per distinct set. It then builds one group of Materials per distinct
 * MaterialKey, one per use id ("Standard", "UI", "UIMaskable"), and gives each to the model.
 * Hue-shifted or retextured variants are made on demand and cached both ways, and ClearStore
 * destroys everything the store created.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

/// <summary>
/// This is the central repository for all mesh data.
/// <para>FBXImporters parse .fbx files into FBXModels, which are Game Objects containing meshes and skeletons, etc. </para>
/// <para> MeshStore stores these by ID, which is found in the FBX when a model is defined,
/// in strings like "Model: 12345, ..." where the number 12345 is the FBXModel's ID.</para>
/// </summary>
namespace ZalsaRix.Fbx {
	/// <summary>
	/// Holds the loaded textures, the atlases and the materials made from them as Unity objects, so
	/// they stay alive until ClearStore or ClearDynamicMaterials destroys them.
	/// </summary>
	public class MeshStore : MonoBehaviour {

		// all the game's (compatible) fbx files
		public Dictionary<string, FBXModel> fbxModelById;
		/// <summary>
		/// Set to 2048 by CombineTextures and to 0 by ClearStore. It is both the size of each
		/// packed atlas and the largest width or height a single texture may have.
		/// </summary>
		private int atlasSize;	// max dimensions allowed by unity
		/// <summary>
		/// TextureKey.GetHashCode returns 0 for every key, so lookups here rely on
		/// TextureKey.Equals, which matches keys with the same texture types and the same paths.
		/// </summary>
		private Dictionary<Fbx.MaterialData.TextureKey, TextureData> textureDataByTextureName; // TextureData maps the original texture (path) to the sub-texture within an atlas
		private AutoDictionary<Fbx.MaterialData.MaterialKey, Dictionary<string, Material>> finalMaterials;		// maps material keys to the material mapped to each use (cMesh renderer, ui image, etc)
		/// <summary>
		/// Used only when textures are not combined: one unpacked atlas per distinct texture set.
		/// </summary>
		private Dictionary<Fbx.MaterialData.TextureKey, TextureAtlas> textureAtlasByTextureKey = new Dictionary<Fbx.MaterialData.TextureKey, TextureAtlas>();		// by key

		private bool combineTextures;
		// consolidated texture lists
		private Dictionary<TextureAtlas.Key, TextureAtlas> atlases = new Dictionary<TextureAtlas.Key, TextureAtlas>();	// textureNameKey is an set of TextureTypes, eg "diffuse", "normalMap", etc
		/// <summary>
		/// Keyed by texture name, which is the file name after the last slash. Later lookups by
		/// Texture.path only hit when that path equals the stored name.
		/// </summary>
		private Dictionary<string, Texture2D> textureSingles = new Dictionary<string, Texture2D>();	// full-texture versions of each, by path

		// dynamic materials
		private Dictionary<DynamicMaterialProps, Material> dynamicMaterials = new Dictionary<DynamicMaterialProps, Material>();
		/// <summary>
		/// Reverse of dynamicMaterials, so a variant can be traced back to its base material. The
		/// two maps are always written and cleared together.
		/// </summary>
		private Dictionary<Material, DynamicMaterialProps> dynamicPropsByMaterials = new Dictionary<Material, DynamicMaterialProps>();

		// final materials and textures, each category is accessible as a list after being finished
		public List<Material> materialList = new List<Material>();
		/// <summary>
		/// These lists get the materials made for the "UI" and "UIMaskable" ids. A material
		/// registered under several ids is appended to each matching list.
		/// </summary>
		public List<Material> materialListUI = new List<Material>();
		public List<Material> materialListUIMaskable = new List<Material>();

		/// <summary>
		/// Every atlas created by either path, including ones that have already filled up.
		/// CombineTextures applies them all at the end when packing.
		/// </summary>
		public List<TextureAtlas> textureAtlases = new List<TextureAtlas>(); // only accessible once the atlases are finished

		/// <summary>
		/// Texture use names, used as keys in TextureKey.textureByType and in atlas texture maps.
		/// </summary>
		public const string DiffuseColor = "DiffuseColor";
		public const string TransparentColor = "TransparentColor";
		public const string EmissiveColor = "EmissiveColor";
		public const string NormalMap = "NormalMap";


		/// <summary>
		/// CreateMaterialInternal indexes this map directly for every type in an atlas, so each
		/// such type must be listed. That is why AddTextureSingle stores TransparentColor under
		/// DiffuseColor.
		/// </summary>
		static Dictionary<string, string> TEXTURE_NAME_BY_TYPE = new Dictionary<string, string> {
			{DiffuseColor, "_MainTex" },
			{EmissiveColor, "_PatternTex" },
			{NormalMap, "_BumpMap" }};

		/// <summary>
		/// Render queues for opaque materials, chosen by main texture name. They replace the
		/// matNumber-based queue when fixRenderQueue is set.
		/// </summary>
		static Dictionary<string, int> FixedDrawOrder = new Dictionary<string, int>() {
			{"floor_theme_1.png", 0},
			{"tank_theme_1.png", 1}, //filter seaweed & coral behind connectors
			{"tank_master_1.png", 1} // filter seaweed & coral behind connectors
		};

		/// <summary>
		/// Transparent materials whose main texture is not listed here keep the render queue of
		/// their base material.
		/// </summary>
		static Dictionary<string, int> FixedTransparentDrawOrder = new Dictionary<string, int>() {
			{"tank_master_1.png", 3001}, 		// just after all water, all visible of glass
			{"tank_deep_sea_glassoutside.png", 3001}, // deep sea shell rendered after water
		};

		public static void Log(string s) {
			FBXImporter.Log(s);
		}

		/// <summary>
		/// The only yield is the first line, so after one frame all the material processing below
		/// runs in a single step.
		/// </summary>
		public IEnumerator CombineTextures(Dictionary<string, FBXModel> fbxModelById) {
			yield return null;
			this.fbxModelById = fbxModelById;
			atlasSize = 2048;
			// These two maps start fresh on each call. textureAtlasByTextureKey, atlases and
			// textureAtlases are emptied only by ClearStore.
			finalMaterials = new AutoDictionary<Fbx.MaterialData.MaterialKey, Dictionary<string, Material>>();
			textureDataByTextureName = new Dictionary<Fbx.MaterialData.TextureKey, TextureData>();

			foreach (FBXModel fbxModel in fbxModelById.Values) {
				// Position of the material in this model's materialList, passed to
				// AssignFinalMaterial so the model knows which slot gets the result.
				int i = 0;
				foreach (MaterialData materialData in fbxModel.materialList) {
					Log("Processing material number " + i);
					if (combineTextures) {
						// This combines all textures together into one texture. For this you must never use tiling uv coordinates in the 3d models, or the wrong part of the texture will appear

						if (materialData.textureKey != null) {
							TextureData texData;
							// Materials whose TextureKeys compare equal share one TextureData, so
							// a texture set is packed once and every such material is remapped to
							// the same region.
							if (textureDataByTextureName.ContainsKey(materialData.textureKey)) {
								Log("Reusing existing set of textures " + materialData.textureKey.textureByType.Values.PrintArray<Texture>() + " in atlas.");
								texData = textureDataByTextureName[materialData.textureKey];
							} else {
								Log("This set of textures does not already exist. Adding " + materialData.textureKey.textureByType.Values.PrintArray<Texture>() + " to atlas");
								texData = AddToAtlas(materialData.textureKey.textureByType);
								textureDataByTextureName[materialData.textureKey] = texData;
							}
							fbxModel.UpdateTextureAndUvs(materialData, texData);
						}
					} else {
						// This does not combine textures together, but instead uses the same texture for all 3d models of the same type, which means that UV coordinates will work, assuming that they are uniform across all the models
						AddTextureSingle(materialData, fbxModel);
					}

					// The first read of materialKey builds and caches it from the material's
					// current fields, including textureAtlas. So the atlas step above must come
					// first, and later changes to the MaterialData do not reach the cached key.
					if (!finalMaterials.ContainsKey(materialData.materialKey)) {
						// We only need to create a material if it has not already been created
						Log("First of type, creating " + materialData.materialKey);
						CreateMaterials(materialData);
					}
					// Each use id is handed to the model separately with the material made for it.
					Dictionary<string, Material> materials = finalMaterials[materialData.materialKey];

					foreach (string key in materials.Keys) {
						fbxModel.AssignFinalMaterial(key, materials[key], materialData, i);
					}
					i++;
				}
				// Called only after all materials of this model have been assigned.
				fbxModel.Finish();
			}
			if (combineTextures) {
				// Atlases that filled up were already applied in AddToAtlas. This applies the ones
				// still open after the last sub-texture.
				foreach (TextureAtlas atlas in textureAtlases) {
					atlas.Apply();
				}
			}
		}

		public IEnumerator LoadVanillaTextures() {
			yield return LoadAllTexturesIn(Backbone.GAME_DATA_PATH);
		}

		IEnumerator LoadAllTexturesIn(string basePath) {
			var textureList = new List<Texture2D>(448);
			yield return ReadAllTexturesIn(basePath, textureList,
				e => { // error
					Debug.LogException(e);
				});
			StoreTextures(textureList);
		}

		/// <summary>
		/// Keys on texture.name, so two files with the same name in different folders overwrite
		/// each other and the last one in the list wins.
		/// </summary>
		public void StoreTextures(List<Texture2D> textureList) {
			foreach (Texture2D texture in textureList) {
				textureSingles[texture.name] = texture;
			}
		}

		/// <summary>
		/// Tries "Models/" first and falls back to "models/", for file systems that treat case
		/// differently. The result is appended to textureList, because a coroutine cannot return a
		/// value.
		/// </summary>
		public IEnumerator ReadAllTexturesIn(string basePath, List<Texture2D> textureList, Action<Exception> onException) {
			yield return null;
			var pngFiles = new List<string>();
			var folders = new List<string>();
			var rootFolder = basePath + "Models/";
			try {
				if (!Directory.Exists(rootFolder)) {
					rootFolder = basePath + "models/";
				}
				if (Directory.Exists(rootFolder)) {
					folders.Add(rootFolder);
					// Breadth-first walk without recursion: folders grows while it is read by
					// index. For example, a root with subfolders A and B becomes [root, A, B],
					// then A's children are appended, and so on until no new folders appear.
					for (int i = 0; i < folders.Count; i++) {
						folders.AddRange(Directory.GetDirectories(folders[i]));
						pngFiles.AddRange(Directory.GetFiles(folders[i], "*.png"));
					}
				}
			} catch (Exception e) {
				// A failed directory scan is reported, but any PNG paths gathered before the
				// failure are still loaded below.
				onException(new Exception("Error encountered reading texture files. \n" + e.Message));
			}

			var loadTextures = new CoroutineJobSet<Texture2D>();

			foreach (string pngFile in pngFiles) {
				loadTextures.Add(
					CoroutineJob<Texture2D>.Create(GrabTextureOnCoroutine, onException, pngFile)
				);
			}
			loadTextures.yieldEveryX = 50;
			yield return loadTextures.DoJobsOnSeparateCoroutines();
			yield return loadTextures.WaitUntilFinished();
			textureList.AddRange(loadTextures.GetResults());
		}


		private IEnumerator GrabTextureOnCoroutine(Action<Texture2D> OnFinish, Action<Exception> OnException, object input) {

			// Backslashes are made into forward slashes first, so the URI and the name (the text
			// after the final slash) come out the same on every platform.
			var path = ((string)input).Replace("\\", "/");
			var uri = Utility.GetFileUri(path);
			var name = path.TrimBeforeFinalSlash();

			using var www = UnityWebRequestTexture.GetTexture(uri);
			yield return www.SendWebRequest();
			while (!www.isDone) {
				yield return null;
			}
			try {
				if (www.isNetworkError) throw new Exception("Network error loading {0}, {1}".Insert(path, www.error));
				
				var texture = DownloadHandlerTexture.GetContent(www);
				texture.name = name;
				OnFinish(texture);
			} catch (Exception) {
				Debug.LogWarning("Failed to load texture {0} using UnityWebRequestTexture, {1}. Falling back to File.ReadAllBytes() {2}.".Insert(uri, www.error, path));
				try {
					OnFinish(GrabTexture(path));
				} catch (Exception e) {
					OnException(new Exception("Error loading {0}".Insert(path), e));
				}
			}

		}

		/// <summary>
		/// Non-packing path. Each distinct texture set gets an atlas of size 0 that holds whole
		/// textures under their use names. The atlas is shared by every material with an equal
		/// TextureKey and is stored on the MaterialData.
		/// </summary>
		private void AddTextureSingle(MaterialData materialData, FBXModel fbxModel) {
			TextureAtlas atlas;
			if (!textureAtlasByTextureKey.TryGetValue(materialData.textureKey, out atlas)) {
				Log("Needs new texture atlas " + materialData.textureKey);
				atlas = new TextureAtlas(0);
				foreach (string type in materialData.textureKey.textureByType.Keys) {
					string texPath = materialData.textureKey.textureByType[type].path;
					Texture2D tex;
					if (!textureSingles.TryGetValue(texPath, out tex)) {
						// A missing texture is only logged. The type is still added below with a
						// null texture.
						Debug.LogError("Texture {0} is missing. Needed for {1}".Insert(texPath, fbxModel.id));
					}
					string localType = type;
					if (localType == MeshStore.TransparentColor) {  // dfprefab transparent color is different than standard transparency
						localType = MeshStore.DiffuseColor;
					}
					atlas.textures[localType] = tex;
				}
				textureAtlasByTextureKey[materialData.textureKey] = atlas;
				textureAtlases.Add(atlas);
			} else {
				Log("Reusing texture atlas " + materialData.textureKey);
			}

			materialData.textureAtlas = atlas;

		}

		/// <summary>
		/// Puts textures named in <c>textures</c> into an atlas.
		/// </summary>
		/// <param name="textures">Texture paths keyed by use (eg emmissive, normal, etc)</param>
		/// <returns>Out data containing all the stuff needed to adjust UVs to match.</returns>
		private TextureData AddToAtlas(Dictionary<string, Texture> textures) {
			// Atlases are grouped by the set of texture types, so a DiffuseColor+NormalMap set
			// never shares an atlas with a DiffuseColor-only set. Every texture in the set must be
			// at most atlasSize on each side and the same size as the first one, so a single UV
			// region fits all of them. All sub-textures record their placement in the same
			// TextureData.
			TextureData data = new TextureData();

			int width = 0;
			int height = 0;

			TextureAtlas atlas;
			var atlasKey = new TextureAtlas.Key(textures.Keys);
			if (!atlases.TryGetValue(atlasKey, out atlas)) {
                atlas = new TextureAtlas(atlasSize);
                atlases[atlasKey] = atlas;
                textureAtlases.Add(atlas);
                Log("Atlas doesn't already exist for texture types: " + atlasKey + ", generating new atlas.");
            }  else {
                Log("Atlas already exists for required textures: " + atlasKey);
            }

            foreach (string type in textures.Keys) {
				string texPath = textures[type].path;
				Texture2D sub = textureSingles[texPath];
				if (sub.width > atlasSize || sub.height > atlasSize) {
					throw new Exception("Error: texture \"" + texPath + "\" is larger than maximum atlas size: " + atlasSize);
				}
				if (width == 0) {
					width = sub.width;
					height = sub.height;
				}
				if (width != sub.width || height != sub.height) {
					throw new Exception("Error: texture \"" + texPath + "\" is not the same size as another texture in this set. Textures used in the same material MUST be the same size so that UVs can be shared.");
				}
				if (atlas.IsFull(sub)) {
					Log("Creating new atlas for: " + atlas.ToString());
					// The full atlas is applied now, because it is no longer in atlases and will
					// not be written again.
					atlas?.Apply();
					atlas = new TextureAtlas(atlasSize);
					textureAtlases.Add(atlas);
					atlases[atlasKey] = atlas;
				}
				atlas.AddSubTexture(sub, type, data);
            }
            // Called once per texture set, after all its types have been added.
            atlas.MovePrintHeader();
			
			data.textureAtlas = atlas;
			return data;
		}


		public static Texture2D GrabTexture(string path) {
			byte[] fileData;
			try {
				fileData = File.ReadAllBytes(path);
			} catch (Exception e) {
				throw new Exception("Could not read texture at: " + path + "\n" + e.ToString());
			}
			// The 2x2 size is only a starting point: LoadImage resizes the texture to the decoded
			// image. The name follows the same rule as the coroutine loader, so both produce the
			// same textureSingles key.
			var tex = new Texture2D(2, 2, TextureFormat.ARGB32, true);
			tex.LoadImage(fileData);
			tex.name = path.TrimBeforeFinalSlash();
			return tex;
		}

		/// <summary>
		/// Chooses base materials by name from the resource manager using the unshaded flag,
		/// diffuseHasAlpha and substrings of the texture paths. The tests run in order, so a set
		/// matching "volume_tint" never reaches "ignore_tint" or "_substrate". Shaded materials
		/// matching one of those substrings ignore diffuseHasAlpha. For example, an unshaded alpha
		/// material with an "ignore_tint" texture gets UnshadedSpecularTransparentIgnoreTint for
		/// "Standard" with a fixed queue and alpha test, then the UI and UIMaskable variants.
		/// </summary>
		private void CreateMaterials(MaterialData md) {
			if (md.unshaded) {
				// must use unshaded shader (no light/shadow effects)
				if (md.diffuseHasAlpha) {
					// transparent is first so that the normal material goes in the renderer, which sorts transparent ones in front
					if (md.textureKey.ContainsTextureNameContaining("ignore_tint")) {
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecularTransparentIgnoreTint"], true, true, true, "Standard");
					} else {
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecularTransparent"], true, true, true, "Standard");
					}
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecularTransparentUI"], false, true, true, "UI");
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecularTransparentUIMaskable"], false, true, true, "UIMaskable");
				} else {
					if (md.textureKey.ContainsTextureNameContaining("ignore_tint")) {
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecularIgnoreTint"], true, false, false, "Standard");
					} else {
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecular"], true, false, false, "Standard");
					}
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecularUI"], false, true, false, "UI");
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["UnshadedSpecularUIMaskable"], false, true, false, "UIMaskable");
				}
			} else {
				if (md.textureKey.ContainsTextureNameContaining("volume_tint")) {
					// This branch creates only the "Standard" material, with no UI ids.
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["VolumeTint"], false, false, false, "Standard");
				} else if (md.textureKey.ContainsTextureNameContaining("ignore_tint")) {
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["OpaqueIgnoreTint"], true, false, false, "Standard");
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Opaque"], false, true, false, "UI");
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["OpaqueMaskable"], false, true, false, "UIMaskable");
				} else if (md.textureKey.ContainsTextureNameContaining("_substrate")) {
					// Both ids are passed to one call, so "Standard" and "UI" share a single
					// Material instance.
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Sand"], false, false, false, "Standard", "UI");
					CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["SandMaskable"], false, true, false, "UIMaskable");
				} else {
					// transparent is first so that the normal material goes in the renderer, which sorts transparent ones in front
					if (md.diffuseHasAlpha) {
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Transparent"], true, true, true, "Standard");
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Transparent"], false, true, true, "UI");
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["TransparentMaskable"], false, true, true, "UIMaskable");
					} else {
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Opaque"], true, false, false, "Standard");
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Opaque"], false, true, false, "UI");
						CreateMaterialInternal(md, SingletonPrefab<Backbone>.instance.resourceManager.materialByName["OpaqueMaskable"], false, true, false, "UIMaskable");
					}
				}
			}
		}

		/// <summary>
		/// Counts every material made by CreateMaterialInternal and is reset only by ClearStore. It
		/// gives each copy a unique name suffix and is the render queue of opaque materials that
		/// are not in FixedDrawOrder.
		/// </summary>
		int matNumber = 0;
		/// <summary>
		/// Copies the base material, binds the atlas textures to shader properties, sets the render
		/// queue and alpha cutoff, then registers the copy under each id. Examples: opaque
		/// "Standard" with main texture "floor_theme_1.png" gets queue 0. Transparent with
		/// "tank_master_1.png" gets 3001. Transparent with an unlisted texture keeps the base
		/// queue. The fifth material made, opaque with no fixed entry, gets name suffix "-4" and
		/// queue 4.
		/// </summary>
		private void CreateMaterialInternal(MaterialData md, Material baseMaterial, bool fixRenderQueue, bool isTransparent, bool isAlphaTest, params string[] ids) {
			var customMat = new Material(baseMaterial);
			customMat.name += "-" + matNumber;

			if (md.textureAtlas != null) {
				foreach (String type in md.textureAtlas.textures.Keys) {
					customMat.SetTexture(TEXTURE_NAME_BY_TYPE[type], md.textureAtlas.textures[type]);
				}
			}
			if (customMat.mainTexture != null) {
				var mainTexName = customMat.mainTexture.name;
				int fixedRenderQueue;
				if (fixRenderQueue) {
					if (!isTransparent && FixedDrawOrder.TryGetValue(mainTexName, out fixedRenderQueue)) {
						customMat.renderQueue = fixedRenderQueue;
					} else if (isTransparent && FixedTransparentDrawOrder.TryGetValue(mainTexName, out fixedRenderQueue)) {
						customMat.renderQueue = fixedRenderQueue;
					} else if (!isTransparent) {
						customMat.renderQueue = matNumber;
					}
				}
				float alphaThreshold;
				// The cutoff is set only for alpha-test materials whose main texture name has an
				// entry in the parameters. Otherwise the base material's value remains.
				if (isAlphaTest && Parameters.values.alphaCutoffByTexture.TryGetValue(mainTexName, out alphaThreshold)) {
					customMat.SetFloat("_AlphaCutoff", alphaThreshold);
				}
			} else if (fixRenderQueue && !isTransparent) {
				customMat.renderQueue = matNumber;
			}

			matNumber++;

			foreach (string id in ids) {
				finalMaterials[md.materialKey][id] = customMat;
				if (id == "Standard") {
					materialList.Add(customMat);
				} else if (id == "UI") {
					materialListUI.Add(customMat);
				} else if (id == "UIMaskable") {
					materialListUIMaskable.Add(customMat);
				}
			}
		}


		/// <summary>
		/// Follows props.material back until it reaches a material that is not a stored variant.
		/// GetDynamicMaterial always builds props on a base material, so in practice this is one
		/// step.
		/// </summary>
		private Material GetBaseMaterialOfDynamicMaterial(Material currentMaterial) {
			if (dynamicPropsByMaterials.TryGetValue(currentMaterial, out DynamicMaterialProps currentProps)) {
				return GetBaseMaterialOfDynamicMaterial(currentProps.material);
			} else {
				return currentMaterial; // not one of our dynamic materials
			}
		}

		/// <summary>
		/// For materials that are not variants, returns identity props (no hue shift, no textures)
		/// wrapping the material. These are not stored in either map.
		/// </summary>
		internal DynamicMaterialProps GetDynamicPropsOfMaterial(Material currentMaterial) {
			if (dynamicPropsByMaterials.TryGetValue(currentMaterial, out DynamicMaterialProps currentProps)) {
				return currentProps; // one of ours
			} else {
				return new DynamicMaterialProps(currentMaterial, 0f, null, null); // not one of ours
			}
		}

		/// <summary>
		/// Variants are always built from the base material, so shifting an already shifted
		/// material replaces the earlier settings instead of stacking on them. Requests with equal
		/// props get the cached copy.
		/// </summary>
		internal Material GetDynamicMaterial(Material material, float hueShift, string mainTex, string patternTex, float desaturated) {
			material = GetBaseMaterialOfDynamicMaterial(material); // preserves the non-dynamic properties of the original material

			// finds any customizations doesn't make sense to combine with this material.
			if (material.mainTexture != null && material.mainTexture.name.Contains("_fixed")) {
				mainTex = null;
				patternTex = null;
			}

			// Identity props return the base material itself, so no copy is created or cached.
			if (hueShift == 0 && mainTex == null && patternTex == null && desaturated == 0.0f) {
				return material; // all props are identity, this is a normal material
			}
			var props = new DynamicMaterialProps(material, hueShift, mainTex, patternTex, desaturated);
			if (!dynamicMaterials.TryGetValue(props, out Material customMat)) {
				customMat = new Material(props.material);
				if (customMat.name == "WaterTransparentWobble") {
					Debug.Log("Creating second water material.");
					customMat.renderQueue = 5000;
				}
				customMat.name += "-h:{0},m:{1},p:{2},d:{3},id:{4}".Insert(props.hueShift, props.mainTex, props.patternTex, props.desaturated, Mathf.Abs(customMat.GetInstanceID()));
				if (hueShift != 0) {
					customMat.SetFloat("_HueShift", props.hueShift);
				}
				// A missing main texture throws and nothing is cached. A missing pattern texture
				// only warns, and the variant is still cached without it.
				if (props.mainTex != null) {
					try {
						customMat.SetTexture("_MainTex", textureSingles[props.mainTex]);
					} catch (KeyNotFoundException) {
						throw new Exception("Exception: Could not find texture with name {0} to be used as a main texture.".Insert(props.mainTex));
					}
				}
				if (props.patternTex != null) {
					try {
						customMat.SetTexture("_PatternTex", textureSingles[props.patternTex]);
					} catch (KeyNotFoundException) {
						Debug.LogWarning("Warning: Could not find texture with name {0} to be used as a pattern texture.".Insert(props.patternTex));
					}
				}
				if (props.desaturated != 0.0f) {
					customMat.SetFloat("_Desaturation", props.desaturated);
				}
				dynamicMaterials[props] = customMat;
				dynamicPropsByMaterials[customMat] = props;
			}
			return customMat;
		}

		/// <summary>
		/// Only variants are destroyed, never base materials. Renderers still using a variant are
		/// left with a destroyed material until they are reassigned.
		/// </summary>
		internal void ClearDynamicMaterials() {
			foreach (Material mat in dynamicMaterials.Values) {
				Destroy(mat);
			}
			dynamicMaterials.Clear();
			dynamicPropsByMaterials.Clear();
		}


		public void ClearStore() {
			// This is the same dictionary object that was passed to CombineTextures, so the
			// caller's dictionary is emptied too.
			fbxModelById.Clear();
			atlasSize = 0;
			atlases.Clear();
			textureDataByTextureName.Clear();

			foreach (Dictionary<string, Material> materialDict in finalMaterials.Values) {
				foreach (Material material in materialDict.Values) {
					Destroy(material);
				}
			}
			finalMaterials.Clear();
			textureAtlasByTextureKey.Clear();
			materialList.Clear();
			materialListUI.Clear();
			materialListUIMaskable.Clear();
			textureAtlases.Clear();
			foreach (Texture2D tex in textureSingles.Values) {
				Destroy(tex);
			}
			textureSingles.Clear();

			ClearDynamicMaterials();
			matNumber = 0;
		}

	}
}
