using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using StandIn;
using UnityEngine;
using Xunit;

// The shipped data/ folder, read as the start reads it: Backbone runs the start sequence
// (Store.LoadVanillaData, then the PostProcessData coroutine) until the main menu, and every map
// is then loaded as a Model and initialised. No error or exception may be logged on the way.
[Collection("Engine")]
public class DataLoadTests {
	[Fact]
	public void ShippedDataLoadsWithoutError() {
		string data = GameFixture.DataPath;
		Assets.ResourcesRoot = Path.Combine(GameFixture.DataPath, "..", "Resources");
		string user = Path.Combine(Path.GetTempPath(), "data-load-" + Guid.NewGuid().ToString("N")) + "/";
		Backbone.GAME_DATA_PATH = data;
		Backbone.USER_DATA_PATH = user;

		// Another test's Backbone would stay the singleton, and its model thread is stopped first.
		GameFixture.Wipe();
		List<string> problems = new List<string>();
		Action<LogLevel, string> onLog = (level, text) => {
			if (level == LogLevel.Error || level == LogLevel.Exception) {
				lock (problems) {
					problems.Add(text);
				}
			}
		};
		LogSink.Logged += onLog;
		try {
			Backbone backbone = new GameObject("Backbone").AddComponent<Backbone>();
			for (int i = 0; i < 1200 && !backbone.reachedMainMenu; i++) {
				Player.Step();
			}
			Assert.True(backbone.reachedMainMenu);
			Store store = backbone.store;

			HashSet<ObjectSpec> loaded = new HashSet<ObjectSpec>(store.specsByHasSpec.Values.SelectMany(s => s));
			int specs = 0;
			foreach (string file in Directory.GetFiles(data + "Data", "*.data")) {
				DataFile df = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(file));
				foreach (ObjectSpec spec in df.objects ?? new List<ObjectSpec>()) {
					Assert.True(store.allObjectSpecs.ContainsKey(spec.id), spec.id);
					Assert.Contains(store.allObjectSpecs[spec.id], loaded);
					specs++;
				}
				foreach (StaffDesign staff in df.staff ?? new List<StaffDesign>()) {
					Assert.True(store.staffById.ContainsKey(staff.id), staff.id);
				}
				foreach (SideObjective so in df.sideObjectives ?? new List<SideObjective>()) {
					Assert.True(store.objectivesById.ContainsKey(so.id), so.id);
				}
			}
			Assert.True(specs > 0);

			Assert.True(store.vanillaMaps.Count >= 2);
			List<string> maps = new List<string>(store.vanillaMaps) { data + "Maps/Special/sandbox.sav" };
			foreach (string path in maps) {
				Model model = Model.Load(path, true, true);
				model.gameParameters.difficulty = SandBox.normal.id;
				model.Init();
				Assert.NotNull(model.GetObjectByTag("entrance"));
				Assert.Contains(model.objects, o => o.specId == "wall");
			}

			Assert.Empty(problems);
		} finally {
			LogSink.Logged -= onLog;
			if (Directory.Exists(user)) {
				Directory.Delete(user, true);
			}
		}
	}
}
