using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ZalsaRix.Fbx;

/// <summary>
/// Reads the game's ASCII .fbx models: every file under a data folder's Models/ becomes one
/// FBXModel, keyed by the file name without extension, for the MeshStore. A file that fails is
/// reported and left out; the others still load.
/// </summary>
public static partial class FBXImporter {
	// The files are right-handed and the engine left-handed, so every model is mirrored in z.
	private const bool FlipZ = true;

	/// <summary>
	/// Import log; id names the model the message is about, when known.
	/// </summary>
	public static void Log(string message, string id = null) {
		Debug.Log(id == null ? "FBX: " + message : "FBX " + id + ": " + message);
	}

	/// <summary>
	/// Every model under basePath, with the animation lengths of the specs already read. The
	/// textures must be loaded before MeshStore.CombineTextures gets the result. modInfo is null for
	/// vanilla data.
	/// </summary>
	public static Dictionary<string, FBXModel> LoadAll(string basePath, ModInfo modInfo = null) {
		return ReadAllModelsIn(basePath, modInfo, GetAnimationLengthsByModel(Backbone.instance.store.allObjectSpecs.Values),
			e => { // error
				Debug.LogException(e);
			});
	}

	/// <summary>
	/// The frame counts specs give for a model's animations (fbx.animationsById), by model id then
	/// animation name. They replace the lengths read from the file.
	/// </summary>
	private static Dictionary<string, Dictionary<string, int>> GetAnimationLengthsByModel(IEnumerable<ObjectSpec> specs) {
		var lengthsByModel = new Dictionary<string, Dictionary<string, int>>();
		foreach (ObjectSpec spec in specs) {
			if (spec.fbx == null || spec.fbx.name == null || spec.fbx.animationsById == null) {
				continue;
			}
			foreach (FBXSpec.NameFrames nameFrames in spec.fbx.animationsById.Values) {
				if (nameFrames == null || nameFrames.name == null || nameFrames.frames <= 0) {
					continue;
				}
				Dictionary<string, int> lengths;
				if (!lengthsByModel.TryGetValue(spec.fbx.name, out lengths)) {
					lengths = new Dictionary<string, int>();
					lengthsByModel[spec.fbx.name] = lengths;
				}
				lengths[nameFrames.name] = nameFrames.frames;
			}
		}
		return lengthsByModel;
	}

	/// <summary>
	/// Every .fbx under basePath + "Models/" (or "models/"), subfolders included. modInfo is null
	/// for vanilla data; a non-official mod also gets each failure as a load warning.
	/// </summary>
	public static Dictionary<string, FBXModel> ReadAllModelsIn(string basePath, ModInfo modInfo, Dictionary<string, Dictionary<string, int>> animationLengthsByModel, Action<Exception> onException) {
		var fbxModelById = new Dictionary<string, FBXModel>();
		var fbxFiles = new List<string>();
		var folders = new List<string>();
		var rootFolder = basePath + "Models/";
		try {
			// Tries "Models/" first, then "models/" for case-sensitive file systems.
			if (!Directory.Exists(rootFolder)) {
				rootFolder = basePath + "models/";
			}
			if (Directory.Exists(rootFolder)) {
				folders.Add(rootFolder);
				for (int i = 0; i < folders.Count; i++) {
					folders.AddRange(Directory.GetDirectories(folders[i]));
					fbxFiles.AddRange(Directory.GetFiles(folders[i], "*.fbx"));
				}
			}
		} catch (Exception e) {
			onException(new Exception("Error encountered reading model files. \n" + e.Message));
		}

		foreach (string fbxFile in fbxFiles) {
			var id = Path.GetFileNameWithoutExtension(fbxFile);
			try {
				Dictionary<string, int> animationLengths = null;
				if (animationLengthsByModel != null) {
					animationLengthsByModel.TryGetValue(id, out animationLengths);
				}
				fbxModelById[id] = ReadModel(fbxFile, id, modInfo, animationLengths);
			} catch (Exception e) {
				if (modInfo != null && !modInfo.officialContent) {
					modInfo.AddLoadWarning("FbxModel: {0}.\n{1}".Insert(id, e.GetBaseException().Message));
				}
				onException(new Exception("Error loading FbxModel {0}: {1}".Insert(id, e.GetBaseException().Message), e));
			}
		}
		return fbxModelById;
	}

	/// <summary>
	/// Parses one file and runs FBXModel's steps in order: objects, connections, dropping meshes
	/// without a material, the animation frames (from the cache when it is current), and baking
	/// each mesh's placement into its vertices. Materials are made later by MeshStore.
	/// </summary>
	public static FBXModel ReadModel(string path, string id, ModInfo modInfo, Dictionary<string, int> animationLengths) {
		var text = File.ReadAllText(path).Replace("\r\n", "\n");
		if (text.StartsWith("Kaydara FBX Binary")) {
			throw new Exception("Error: binary FBX file. Only ASCII FBX files can be read.");
		}
		var objects = GetSection(text, "Objects");
		var connections = GetSection(text, "Connections");

		var model = new FBXModel(id, File.GetLastWriteTimeUtc(path).Ticks);
		model.LoadObjects(objects, Path.GetDirectoryName(path).Replace("\\", "/") + "/", FlipZ);
		model.LoadConnections(connections, FlipZ);
		model.IgnoreGeometryWithoutMaterials(modInfo);

		// MeshStore keys every material by its textures, so a material without one cannot be made.
		for (int i = 0; i < model.materialList.Count; i++) {
			if (model.materialList[i].textureKey == null) {
				throw new Exception("Error: material number {0} has no texture.".Insert(i));
			}
		}

		// Only skinned meshes have animation frames to cache.
		var skinned = objects.Contains("\"Deformer::");
		var cacheStamp = GetCacheStamp(animationLengths);
		if (!skinned || !ReadGeometryCaches(model, cacheStamp)) {
			model.CacheAnimations(animationLengths);
			if (skinned) {
				WriteGeometryCaches(model, cacheStamp);
			}
		}
		model.BakeRotationAndTranslationIntoVerts();
		return model;
	}

	/// <summary>
	/// A top-level section, from its name at the start of a line to the closing brace at the
	/// start of a line.
	/// </summary>
	private static string GetSection(string text, string name) {
		int start = text.IndexOf("\n" + name + ":");
		int end = start == -1 ? -1 : text.IndexOf("\n}", start + 1);
		if (end == -1) {
			throw new Exception("Error: no {0} section found in FBX file.".Insert(name));
		}
		return text.Substring(start + 1, end + 2 - (start + 1));
	}

	/// <summary>
	/// Cached frames depend on the file (each geometry's timeStamp) and on the lengths the specs
	/// set; this is the part the lengths add.
	/// </summary>
	private static string GetCacheStamp(Dictionary<string, int> animationLengths) {
		var stamp = "";
		if (animationLengths != null) {
			foreach (var pair in animationLengths.OrderBy(p => p.Key, StringComparer.Ordinal)) {
				stamp += "|" + pair.Key + "=" + pair.Value;
			}
		}
		return stamp;
	}

	/// <summary>
	/// Applies the cache to every geometry only when each one has a current cache file.
	/// </summary>
	private static bool ReadGeometryCaches(FBXModel model, string cacheStamp) {
		var orders = new List<Dictionary<string, int>>();
		var animations = new List<List<List<Vector3[]>>>();
		try {
			foreach (Geometry g in model.geometries) {
				var path = Geometry.GetCachePath(g.cacheId);
				if (!File.Exists(path)) {
					return false;
				}
				using (var reader = new BinaryReader(File.OpenRead(path))) {
					if (reader.ReadString() != g.timeStamp + cacheStamp) {
						return false;
					}
					Dictionary<string, int> order = null;
					List<List<Vector3[]>> vertexAnimations = null;
					int nNames = reader.ReadInt32();
					if (nNames >= 0) {
						order = new Dictionary<string, int>();
						for (int i = 0; i < nNames; i++) {
							order[reader.ReadString()] = reader.ReadInt32();
						}
						vertexAnimations = new List<List<Vector3[]>>();
						int nAnimations = reader.ReadInt32();
						for (int i = 0; i < nAnimations; i++) {
							var frames = new List<Vector3[]>();
							int nFrames = reader.ReadInt32();
							for (int j = 0; j < nFrames; j++) {
								if (reader.ReadInt32() != g.vertices.Length) {
									return false;
								}
								var frame = new Vector3[g.vertices.Length];
								for (int k = 0; k < frame.Length; k++) {
									frame[k] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
								}
								frames.Add(frame);
							}
							vertexAnimations.Add(frames);
						}
					}
					orders.Add(order);
					animations.Add(vertexAnimations);
				}
			}
		} catch (Exception e) {
			Debug.LogWarning("Could not read animation cache of {0}, recalculating. {1}".Insert(model.id, e.Message));
			return false;
		}
		for (int i = 0; i < model.geometries.Count; i++) {
			model.geometries[i].animOrderByName = orders[i];
			model.geometries[i].SetVertexAnimationsForCache(animations[i]);
		}
		Log("Animations read from cache.", model.id);
		return true;
	}

	/// <summary>
	/// One file per geometry; a geometry without animations is written as such (-1 names).
	/// </summary>
	private static void WriteGeometryCaches(FBXModel model, string cacheStamp) {
		foreach (Geometry g in model.geometries) {
			var path = Geometry.GetCachePath(g.cacheId);
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var writer = new BinaryWriter(File.Create(path))) {
					writer.Write(g.timeStamp + cacheStamp);
					var vertexAnimations = g.GetVertexAnimationsForCache();
					if (g.animOrderByName == null || vertexAnimations == null) {
						writer.Write(-1);
						continue;
					}
					writer.Write(g.animOrderByName.Count);
					foreach (var pair in g.animOrderByName) {
						writer.Write(pair.Key);
						writer.Write(pair.Value);
					}
					writer.Write(vertexAnimations.Count);
					foreach (List<Vector3[]> frames in vertexAnimations) {
						writer.Write(frames.Count);
						foreach (Vector3[] frame in frames) {
							writer.Write(frame.Length);
							foreach (Vector3 v in frame) {
								writer.Write(v.x);
								writer.Write(v.y);
								writer.Write(v.z);
							}
						}
					}
				}
			} catch (Exception e) {
				Debug.LogWarning("Could not write animation cache {0}. {1}".Insert(path, e.Message));
			}
		}
	}
}
