using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using StandIn;
using UnityEngine;
using Xunit;

// Tests in the "Engine" collection share the stand-in's scene, the static data paths and the model
// thread, so they run one at a time and never beside another collection.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection : ICollectionFixture<GameFixture> {
}

// The started program: Backbone runs its start sequence on the shipped data/ up to the main menu,
// where the model thread runs in menu mode (it carries out what it is sent, ticks nothing). It is
// started again when another test has wiped the scene or moved the data path.
public class GameFixture : IDisposable {
	static readonly string Root = FindRoot();
	public static readonly string DataPath = Path.Combine(Root, "data") + "/";
	readonly string userPath = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")) + "/";
	Backbone backbone;

	static string FindRoot([CallerFilePath] string source = "") {
		return Path.GetDirectoryName(Path.GetDirectoryName(source));
	}

	public Backbone Start() {
		if (backbone == null || !backbone.reachedMainMenu || !ModelThread.inMenu || Backbone.GAME_DATA_PATH != DataPath) {
			Wipe();
			Assets.ResourcesRoot = Assets.ResourcesRoot ?? Path.Combine(Root, "Resources");
			Backbone.GAME_DATA_PATH = DataPath;
			Backbone.USER_DATA_PATH = userPath;
			backbone = new GameObject("Backbone").AddComponent<Backbone>();
			for (int i = 0; i < 1200 && !backbone.reachedMainMenu; i++) {
				Player.Step();
			}
			Assert.True(backbone.reachedMainMenu);
		}
		return backbone;
	}

	// The model thread (a game's too) stops while its Backbone still stands, then the scene is
	// wiped; a model thread left running without one never stops.
	public static void Wipe() {
		IEnumerator stop = ModelThread.StopCurrentModel();
		while (stop.MoveNext()) {
			Thread.Sleep(1);
		}
		Player.Reset();
	}

	// A map of data/Maps at normal difficulty (what the menu sets before a load), handed to the
	// model thread and initialised there, but not shown: the test then sends the model thread its
	// work, ticks included, as the render side does, and what the model sends back is dropped.
	public Model Load(string map) {
		Start();
		RenderThread.ClearActions();
		Model model = Model.Load(DataPath + "Maps/" + map, true, true);
		model.gameParameters.difficulty = SandBox.normal.id;
		ModelThread.model = model;
		Do(model.Init);
		return model;
	}

	// Runs on the model thread and returns once what it left for the end of that model-thread
	// step (ModelThread.DoLate) has run too; its exception is thrown here.
	public void Do(Action action) {
		Exception error = null;
		OnModelThread(() => {
			try {
				action();
			} catch (Exception e) {
				error = e;
			}
		});
		OnModelThread(() => { });
		if (error != null) {
			ExceptionDispatchInfo.Capture(error).Throw();
		}
	}

	static void OnModelThread(Action action) {
		using (ManualResetEventSlim done = new ManualResetEventSlim()) {
			ModelThread.Do(() => {
				action();
				done.Set();
			});
			ModelThread.PushActions();
			Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "the model thread stopped");
		}
	}

	// A placement as the place tool asks the model thread for it (the call is internal to the game).
	public static void Place(Model model, string specId, Coord coord, int angle) {
		ObjectSpec spec = Backbone.instance.store.allObjectSpecs[specId];
		typeof(Model).GetMethod("CreatePlaceableAtCoord", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, new object[] { coord, spec, angle, false });
	}

	// The clock set to the day's last tick and one tick run, so the day ends.
	public static void EndDay(Model model) {
		model.dayTick.timeTickNumber = DateAndTimeData.TicksInDay - 1;
		model.Update();
	}

	public void Dispose() {
		ModelThread.model = null;
		RenderThread.ClearActions();
		if (Directory.Exists(userPath)) {
			Directory.Delete(userPath, true);
		}
	}
}
