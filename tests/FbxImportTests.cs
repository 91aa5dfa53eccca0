using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;
using Xunit;
using ZalsaRix.Fbx;

// The importer on tests/data/Models: fish.fbx is a square (two triangles) placed 100 units along z,
// with one material, the texture fish.png and a skin to one bone that the "swim" take moves
// 100 units along x over frames 0 to 10. Each test copies it into a fresh data folder, which is also
// GAME_DATA_PATH, so the animation cache lands in its Models/cache. Like the other tests that set
// GAME_DATA_PATH, it runs in the "Engine" collection, never at the same time as them.
[Collection("Engine")]
public class FbxImportTests : IDisposable {
	readonly string dataPath;
	readonly string oldGameDataPath;
	readonly List<Exception> errors = new List<Exception>();

	public FbxImportTests() {
		dataPath = Path.Combine(Path.GetTempPath(), "fbx-import-" + Guid.NewGuid().ToString("N")) + "/";
		Directory.CreateDirectory(dataPath + "Models");
		foreach (string file in Directory.GetFiles(Path.Combine(SourceFolder(), "data", "Models"))) {
			File.Copy(file, dataPath + "Models/" + Path.GetFileName(file));
		}
		oldGameDataPath = Backbone.GAME_DATA_PATH;
		Backbone.GAME_DATA_PATH = dataPath;
	}

	public void Dispose() {
		Backbone.GAME_DATA_PATH = oldGameDataPath;
		Directory.Delete(dataPath, true);
	}

	static string SourceFolder([CallerFilePath] string path = "") {
		return Path.GetDirectoryName(path);
	}

	static void AssertClose(Vector3 expected, Vector3 actual) {
		Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
	}

	Dictionary<string, FBXModel> Import(ModInfo modInfo, Dictionary<string, Dictionary<string, int>> lengths) {
		return FBXImporter.ReadAllModelsIn(dataPath, modInfo, lengths, errors.Add);
	}

	[Fact]
	public void ImportsMeshMaterialTextureAndAnimation() {
		var models = Import(null, null);

		Assert.Empty(errors);
		FBXModel fish = Assert.Single(models.Values);
		Assert.Equal("fish", fish.id);

		// Centimetres become metres, z is mirrored (so the winding is reversed) and the model's
		// translation is baked into the vertices.
		Geometry g = Assert.Single(fish.geometries);
		Assert.Equal("fish", g.name);
		Assert.Equal(4, g.vertices.Length);
		AssertClose(new Vector3(0f, 0f, -1f), g.vertices[0]);
		AssertClose(new Vector3(0.1f, 0.1f, -1f), g.vertices[2]);
		Assert.Equal(new[] { 2, 1, 0, 3, 2, 0 }, g.triangles);
		Assert.Equal(new Vector2(1f, 1f), g.uv[2]);
		AssertClose(new Vector3(0f, 0f, -1f), g.normals[0]);

		MaterialData material = Assert.Single(fish.materialList);
		Assert.Equal(new Color(0.8f, 0.2f, 0.1f), material.color);
		Assert.Equal("fish.png", material.textureKey.textureByType[MeshStore.DiffuseColor].path);
		Assert.False(material.diffuseHasAlpha);
		Assert.Equal(new List<int> { 0 }, g.geometryMatNumberByModelMatNumber);
		// Its "AllSame" material layer puts both triangles on that material.
		Assert.Equal(new[] { 0, 0 }, g.materialIndex);

		// 10 frames of movement give 11 frames; the bone carries every vertex 10 units (0.1 m) a frame.
		Assert.Equal(11, g.GetAnimationLengthInFrames("swim"));
		List<Vector3[]> swim = g.GetVertexAnimationsForCache()[g.animOrderByName["swim"]];
		AssertClose(g.vertices[2], swim[0][2]);
		AssertClose(new Vector3(0.6f, 0.1f, -1f), swim[5][2]);
		AssertClose(new Vector3(1f, 0f, -1f), swim[10][0]);

		// The frames were cached, and a second import reads the same ones back.
		Assert.True(File.Exists(Geometry.GetCachePath(g.cacheId)));
		Geometry again = Assert.Single(Import(null, null)["fish"].geometries);
		AssertClose(swim[5][2], again.GetVertexAnimationsForCache()[again.animOrderByName["swim"]][5][2]);

		// A spec's frame count replaces the file's length.
		var lengths = new Dictionary<string, Dictionary<string, int>> { { "fish", new Dictionary<string, int> { { "swim", 6 } } } };
		Geometry trimmed = Assert.Single(Import(null, lengths)["fish"].geometries);
		Assert.Equal(6, trimmed.GetAnimationLengthInFrames("swim"));
		Assert.Empty(errors);
	}

	[Fact]
	public void MalformedFilesAreReportedAndTheOthersStillLoad() {
		string fish = File.ReadAllText(dataPath + "Models/fish.fbx");
		File.WriteAllText(dataPath + "Models/quad.fbx", fish.Replace("a: 0,1,-3,0,2,-4", "a: 0,1,2,-4"));
		File.WriteAllText(dataPath + "Models/unknown_link.fbx", fish.Replace("C: \"OP\",5003,2002", "C: \"OP\",5003,9999"));
		File.WriteAllText(dataPath + "Models/no_material.fbx", fish.Replace("\t;Material::fish, Model::fish\n\tC: \"OO\",3101,2001\n", ""));
		// ModInfo logs each load warning as "Mod <folder>: <warning>".
		var mod = new ModInfo { folderName = "fbx_test_" + Guid.NewGuid().ToString("N") };
		var warnings = new List<string>();
		Action<LogLevel, string> onLogged = (level, text) => {
			if (level == LogLevel.Warning && text.StartsWith("Mod " + mod.folderName + ": ")) {
				lock (warnings) {
					warnings.Add(text.Substring(mod.folderName.Length + 6));
				}
			}
		};
		LogSink.Logged += onLogged;
		Dictionary<string, FBXModel> models;
		try {
			models = Import(mod, null);
		} finally {
			LogSink.Logged -= onLogged;
		}

		Assert.Equal(new[] { "fish", "no_material" }, new SortedSet<string>(models.Keys));
		Assert.Single(models["fish"].geometries);
		Assert.Empty(models["no_material"].geometries);
		Assert.Equal(2, errors.Count);
		Assert.Equal(3, warnings.Count);
		Assert.Contains(warnings, w => w.StartsWith("FbxModel: quad.") && w.Contains("not triangulated"));
		Assert.Contains(warnings, w => w.StartsWith("FbxModel: unknown_link.") && w.Contains("9999"));
		Assert.Contains(warnings, w => w.StartsWith("FbxModel: no_material, Mesh: fish.") && w.Contains("0 materials"));
	}
}
