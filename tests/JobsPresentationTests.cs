using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The jobs (camera, screenshots, models, mods, languages, sound, debug keys) as a player runs
// them: keys through Control and CameraControl, the menu through its UI, a mod folder read at start.
[Collection("Engine")]
public class JobsPresentationTests : IDisposable {
	readonly GameFixture game;

	public JobsPresentationTests(GameFixture game) {
		this.game = game;
	}

	// No game is left running for the next test.
	public void Dispose() {
		GameFixture.Wipe();
	}

	static void StepUntil(Func<bool> done) {
		for (int i = 0; i < 3000 && !done(); i++) {
			Player.Step();
			Thread.Sleep(1);
		}
		Assert.True(done());
	}

	static void Press(KeyCode key) {
		Player.PressKey(key);
		Player.Step();
		Player.ReleaseKey(key);
		Player.Step(3);
	}

	static void Hold(KeyCode key, int frames) {
		Player.PressKey(key);
		Player.Step(frames);
		Player.ReleaseKey(key);
		Player.Step(30);
	}

	// A key bound as the options' key bindings bind it (nothing binds these by default).
	static void Bind(Control.Key key, KeyCode code) {
		Backbone.instance.control.SaveKeyCombination(key, new KeyCombination(code), false);
	}

	// From a fresh start: a model another test left on the model thread is no game to leave.
	Model Play(string map) {
		GameFixture.Wipe();
		Backbone backbone = game.Start();
		Model model = Model.Load(GameFixture.DataPath + "Maps/" + map, true, true);
		model.gameParameters.difficulty = SandBox.normal.id;
		backbone.Load(model);
		StepUntil(() => backbone.gameUI != null && ModelThread.model == model && !ModelThread.inMenu);
		Player.Step(30);
		return model;
	}

	// Escape twice: the first drops no tool (none is held), so it autosaves and opens the menu.
	// The model thread has saved once it has run what was sent after.
	string EscapeToMenu() {
		string save = Backbone.USER_DATA_PATH + "Saves/autosave.sav";
		File.Delete(save);
		Press(KeyCode.Escape);
		StepUntil(() => ModelThread.inMenu);
		game.Do(() => { });
		return save;
	}

	[Fact]
	public void CameraKeysPanZoomAndCentreAndTheCameraIsRestoredFromTheSave() {
		Model model = Play("Special/sandbox.sav");
		CameraControl camera = Backbone.instance.worldCamera;
		Vector3 start = camera.transform.position;
		float zoom = camera.zoomFactor;
		Hold(KeyCode.W, 20);
		Hold(KeyCode.E, 20);
		Assert.NotEqual(start, camera.transform.position);
		Assert.True(camera.zoomFactor < zoom);

		Bind(Control.Key.CENTER_CAMERA, KeyCode.Home);
		Press(KeyCode.Home);
		Player.Step(60);
		game.Do(() => { });
		Assert.True(model.playerData.scenario.didHome);
		Assert.True((camera.transform.position - new Vector3(-14, 0, 0)).magnitude < 0.01f);

		Hold(KeyCode.D, 20);
		Vector3 saved = camera.transform.position;
		EscapeToMenu();
		Backbone.instance.Load("autosave");
		StepUntil(() => ModelThread.model != model && !ModelThread.inMenu);
		Assert.True((camera.transform.position - saved).magnitude < 0.01f);
		Assert.True(ModelThread.model.playerData.scenario.didHome);

		// The fill-in tool looks down in plan view; zooming in past the nearest walks (first person).
		Backbone.instance.gameUI.buildWindow.fillInTool.isOn = true;
		Player.Step(60);
		Assert.True(camera.planMode);
		Backbone.instance.gameUI.buildWindow.fillInTool.isOn = false;
		Player.Step(60);
		Hold(KeyCode.E, 300);
		Assert.True(camera.mouseLook);
	}

	[Fact]
	public void ScreenshotKeysAndTheSaveWriteTheirPictures() {
		Play("Special/sandbox.sav");
		string shots = Backbone.USER_DATA_PATH + "Screenshots/";
		Press(KeyCode.F12);
		Assert.Single(Directory.GetFiles(shots, "*.png"));
		Directory.Delete(shots, true);

		Bind(Control.Key.PRINT_SCREEN_NO_UI, KeyCode.F10);
		Press(KeyCode.F10);
		StepUntil(() => Directory.GetFiles(shots, "*.png").Length == 1);
		Assert.True(new FileInfo(Directory.GetFiles(shots)[0]).Length > 0);

		string save = EscapeToMenu();
		Assert.True(new FileInfo(Path.ChangeExtension(save, ".png")).Length > 0);
	}

	// A mod under USER_DATA_PATH/Mods/testmod: bin again with another range, a new mod_bin whose
	// model is missing, a sound, a malformed data file, an English string and a second language,
	// a map, a model and a malformed model.
	static string MakeMod(string user) {
		string mod = user + "Mods/testmod/";
		foreach (string dir in new[] { "Data", "Strings/en", "Strings/xx", "Maps", "Models", "Sounds" }) {
			Directory.CreateDirectory(mod + dir);
		}
		JObject bin = (JObject)((JArray)JObject.Parse(File.ReadAllText(GameFixture.DataPath + "Data/objects.data"))["objects"]).First(o => (string)o["id"] == "bin");
		bin["attraction"]["range"] = 6;
		JObject modBin = (JObject)bin.DeepClone();
		modBin["id"] = "mod_bin";
		modBin["fbx"]["name"] = "no_such_model";
		JObject data = new JObject { ["objects"] = new JArray(bin, modBin), ["sounds"] = JArray.Parse("[{'id': 'sell_object', 'file': 'click.wav', 'volume': 0.8}]") };
		File.WriteAllText(mod + "Data/mod.data", data.ToString());
		File.WriteAllText(mod + "Data/bad.data", "{\"objects\": [ {\"id\": ");
		File.WriteAllText(mod + "Strings/en/mod.json", "{\"mod_bin\": \"Mod bin\"}");
		File.WriteAllText(mod + "Strings/xx/strings.json", "{\"languageName\": \"Testish\", \"font\": \"Fonts/Body\", \"sandbox\": \"Sandkasten\"}");
		File.Copy(GameFixture.DataPath + "Maps/Special/sandbox.sav", mod + "Maps/my_map.sav");
		string tests = Path.GetDirectoryName(GameFixture.DataPath.TrimEnd('/')) + "/tests/data/Models/";
		File.Copy(tests + "fish.fbx", mod + "Models/mod_fish.fbx");
		File.WriteAllText(mod + "Models/bad.fbx", "; FBX 7.4.0 project file\n");
		// One second of 8 kHz 8-bit mono.
		byte[] wav = new byte[44 + 8000];
		Array.Copy(System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVEfmt \x10\0\0\0\x01\0\x01\0\x40\x1f\0\0\x40\x1f\0\0\x01\0\x08\0data"), wav, 40);
		BitConverter.GetBytes(8000).CopyTo(wav, 40);
		File.WriteAllBytes(mod + "Sounds/click.wav", wav);
		return mod;
	}

	// The program started on a user folder holding the mod; the log lines are collected. The
	// scene is wiped afterwards, so the fixture starts the game afresh for the next test.
	static void WithMod(Action<Backbone, List<string>> test) {
		string user = Path.Combine(Path.GetTempPath(), "mod-" + Guid.NewGuid().ToString("N")) + "/";
		MakeMod(user);
		List<string> log = new List<string>();
		Action<LogLevel, string> onLog = (level, text) => {
			lock (log) {
				log.Add(level + " " + text);
			}
		};
		GameFixture.Wipe();
		Assets.ResourcesRoot = Assets.ResourcesRoot ?? GameFixture.DataPath + "../Resources";
		Backbone.GAME_DATA_PATH = GameFixture.DataPath;
		Backbone.USER_DATA_PATH = user;
		LogSink.Logged += onLog;
		try {
			Backbone backbone = new GameObject("Backbone").AddComponent<Backbone>();
			StepUntil(() => backbone.reachedMainMenu);
			test(backbone, log);
		} finally {
			LogSink.Logged -= onLog;
			GameFixture.Wipe();
			Directory.Delete(user, true);
		}
	}

	[Fact]
	public void ModelsComeFromTheModelFoldersAndAMissingOneFallsBackToGreyFish() {
		WithMod((backbone, log) => {
			Dictionary<string, ZalsaRix.Fbx.FBXModel> models = backbone.meshStore.fbxModelById;
			Assert.NotEmpty(models["reef_fish"].geometries);
			Assert.NotEmpty(models["mod_fish"].geometries);
			Assert.Contains("Warning Missing model no_such_model, using grey fish!", log);
			Assert.Contains(log, l => l.StartsWith("Warning Mod testmod: FbxModel: bad."));
		});
	}

	[Fact]
	public void ModDataStringsAndMapsAreMergedOverTheShippedOnes() {
		WithMod((backbone, log) => {
			Store store = backbone.store;
			Assert.Equal(6, store.allObjectSpecs["bin"].attraction.range);
			Assert.Equal("Mod bin", SS.Get("mod_bin"));
			Assert.Contains(store.customMaps, m => m.EndsWith("/Mods/testmod/Maps/my_map.sav"));
			Assert.DoesNotContain(store.vanillaMaps, m => m.Contains("my_map"));
			Assert.Contains(log, l => l.StartsWith("Warning Mod testmod: Error encountered reading file: bad.data"));
			Assert.Single(ModInfo.StaticModList);
		});
	}

	[Fact]
	public void ChoosingAnotherLanguageInTheOptionsSwitchesTheMenuText() {
		WithMod((backbone, log) => {
			try {
				UIInput.Click(UIInput.Find("options"));
				Player.Step();
				DropdownWrapper languages = backbone.mainMenu.GetComponentsInChildren<DropdownWrapper>()[0];
				UIInput.Click(languages.gameObject);
				Player.Step();
				FlatTextToggleButton testish = languages.GetComponentsInChildren<FlatTextToggleButton>().First(b => b.GetComponentsInChildren<TMPro.TMP_Text>()[0].text == "Testish");
				Assert.True(UIInput.Click(testish.gameObject));
				Player.Step(3);

				Assert.Equal("xx", GlobalSave.instance.language);
				Assert.Equal("Sandkasten", SS.Get("sandbox"));
				Assert.Equal("New game", SS.Get("newGame"));
				Assert.Equal("no_such_id", SS.Get("no_such_id"));
				Assert.Contains(backbone.mainMenu.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text.ToUpperInvariant() == "SANDKASTEN");
			} finally {
				SS.SetLanguage("en", false);
				GlobalSave.instance.SetGenericSetting<string>("language", "en");
			}
		});
	}

	// Clip volume x main x category; the menu's title track loops, and a game's tracks play in
	// Sound.cs's order, each followed by the next when it ends.
	[Fact]
	public void SoundsPlayByIdAtTheSetVolumesAndTheGameMusicMovesOn() {
		WithMod((backbone, log) => {
			GlobalSave.instance.SetGenericSetting<float>("mainVolume", 1f);
			GlobalSave.instance.SetGenericSetting<float>("interfaceVolume", 0.5f);
			GlobalSave.instance.SetGenericSetting<float>("musicVolume", 0.5f);
			List<string> played = new List<string>();
			Action<AudioSource, string, AudioClip, float> onPlay = (source, call, clip, volume) => played.Add(call + " " + clip?.name + " " + volume.ToString("0.00"));
			AudioRecord.Called += onPlay;
			try {
				backbone.PlaySound("sell_object");
				backbone.PlaySound("no_such_sound");
				Assert.Equal(new[] { "PlayOneShot click.wav 0.40" }, played);
				Assert.Contains("Error Error: could not find sound with id no_such_sound", log);

				AudioSource music = backbone.worldCamera.musicSource;
				Assert.Equal("183_loop1_hopeful-journey_0009", music.clip.name);
				Assert.True(music.loop);
				UIInput.Click(UIInput.Find("sandbox"));
				Player.Step();
				UIInput.Click(UIInput.Find("startGame"));
				StepUntil(() => !ModelThread.inMenu);
				string[] tracks = { "foreign-fun_0141", "seize-the-moment_0234", "a-delightful-day_0163", "hopeful-journey_0163", "emancipation_0144", "a-new-way_0126", "escapade_0130" };
				int first = Array.IndexOf(tracks, music.clip.name.Substring(9));
				Assert.True(first >= 0 && !music.loop);
				Assert.Equal(0.15f, music.volume, 3);
				StepUntil(() => music.clip.name.EndsWith(tracks[(first + 1) % 7]));
			} finally {
				AudioRecord.Called -= onPlay;
			}
		});
	}

	// Only with the parameters' cheats on, and only for keys the player has bound.
	[Fact]
	public void CheatKeysGiveMoneyPointsAndPrestigeOnlyWithCheatsOn() {
		Model model = Play("Special/sandbox.sav");
		game.Do(() => model.isPaused = true);
		Bind(Control.Key.MONEY, KeyCode.F5);
		Bind(Control.Key.SCIENCE, KeyCode.F6);
		Bind(Control.Key.TEST_SOMETHING, KeyCode.F7);
		ResourceData resources = model.playerData.resources;
		int money = 0, science = 0, prestige = 0;
		game.Do(() => { money = resources.money; science = resources.points[PointType.Science]; prestige = resources.basePrestige; });
		Press(KeyCode.F5);
		game.Do(() => { });
		Assert.Equal(money, resources.money);

		Parameters.values.cheats = true;
		Press(KeyCode.F5);
		Press(KeyCode.F6);
		Press(KeyCode.F7);
		game.Do(() => { });
		Assert.True(model.isPaused);
		Assert.Equal(money + 500, resources.money);
		Assert.Equal(science + 1000, resources.points[PointType.Science]);
		Assert.Equal(prestige + 100, resources.basePrestige);
	}
}
