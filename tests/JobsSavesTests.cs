using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static StartTests;

// Saving, loading and deleting games through the menu's save and load tabs, as the player clicks
// and types them, from the program's start.
[Collection("Engine")]
public class JobsSavesTests {
	static void Key(KeyCode key) {
		Player.PressKey(key);
		Player.Step();
		Player.ReleaseKey(key);
		Player.Step();
	}

	static SaveItem[] Rows(Backbone backbone, int count) {
		StepUntil(() => backbone.mainMenu.GetComponentsInChildren<SaveItem>().Length == count);
		Player.Step(5);
		return backbone.mainMenu.GetComponentsInChildren<SaveItem>();
	}

	static void StartSandbox(Backbone backbone) {
		ClickUI("sandbox");
		ClickUI("startGame");
		StepUntil(() => ModelThread.model != null && !ModelThread.inMenu);
	}

	static void InMenu(Backbone backbone, string tab) {
		Key(KeyCode.Escape);
		StepUntil(() => backbone.mainMenu.gameObject.activeSelf);
		ClickUI(tab);
	}

	static T OnModelThread<T>(Func<T> read) {
		T value = default(T);
		using (System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim()) {
			ModelThread.Do(() => { value = read(); done.Set(); });
			ModelThread.PushActions();
			Assert.True(done.Wait(TimeSpan.FromMinutes(1)));
		}
		return value;
	}

	[Fact]
	public void SavedUnderANameOverwrittenLoadedAndDeleted() {
		Backbone backbone = Start(out string user);
		int exceptions = LogSink.ExceptionCount;
		string mine = user + "Saves/mine";
		try {
			StartSandbox(backbone);
			InMenu(backbone, "saveGame");
			SaveItem newSave = Rows(backbone, 1)[0];
			// An empty name cancels; a name saves the game and its thumbnail, then the game returns.
			Assert.True(UIInput.Click(newSave.gameObject));
			Key(KeyCode.Return);
			Player.Step(10);
			Assert.False(File.Exists(user + "Saves/.sav"));
			Assert.True(UIInput.Click(newSave.gameObject));
			Assert.True(TextInput.Type("mine\n"));
			StepUntil(() => File.Exists(mine + ".sav") && File.Exists(mine + ".png") && !backbone.mainMenu.gameObject.activeSelf);

			// Over the existing save, after the confirmation: the money set since is in the file.
			Model model = ModelThread.model;
			OnModelThread(() => model.playerData.resources.money = 123456);
			InMenu(backbone, "saveGame");
			Assert.True(UIInput.Click(Rows(backbone, 2)[1].gameObject));
			Key(KeyCode.Return);
			StepUntil(() => File.ReadAllText(mine + ".sav").Contains("123456") && !backbone.mainMenu.gameObject.activeSelf);

			// The third visit (rows the pool hands out again) lists the new-save row first again.
			InMenu(backbone, "saveGame");
			SaveItem[] rows = Rows(backbone, 2);
			Assert.Equal(new[] { SS.Get("newSave"), "mine" }, rows.Select(Title));
			Assert.True(UIInput.Click(rows[0].gameObject));
			Assert.True(TextInput.Type("other\n"));
			StepUntil(() => File.Exists(user + "Saves/other.sav") && !backbone.mainMenu.gameObject.activeSelf);

			// Loaded over the running game after the confirmation: the world is the saved one.
			int objects = model.objects.Count;
			int day = model.dayTick.dayNumber;
			InMenu(backbone, "loadGame");
			Assert.True(UIInput.Click(Rows(backbone, 2).First(r => Title(r) == "mine").gameObject));
			Key(KeyCode.Return);
			StepUntil(() => ModelThread.model != model && ModelThread.model != null && !ModelThread.inMenu);
			Assert.Equal(123456, ModelThread.model.playerData.resources.money);
			Assert.Equal(objects, ModelThread.model.objects.Count);
			Assert.Equal(day, ModelThread.model.dayTick.dayNumber);

			// Once the doors are open, a save that cannot be written (a folder stands where its file
			// goes) is logged, and back from the menu the game runs on.
			Assert.True(UIInput.Click(backbone.gameUI.gameBar.dateAndTimeControls.gameObject));
			StepUntil(() => !ModelThread.model.isPaused);
			Directory.CreateDirectory(user + "Saves/stuck.sav");
			InMenu(backbone, "saveGame");
			Assert.True(UIInput.Click(Rows(backbone, 3)[0].gameObject));
			Assert.True(TextInput.Type("stuck\n"));
			StepUntil(() => LogSink.ExceptionCount == exceptions + 1 && !backbone.mainMenu.gameObject.activeSelf);
			float time = RenderThread.renderTime;
			StepUntil(() => RenderThread.renderTime > time);
			exceptions++;

			// Deleted after the confirmation, from the newest row (the pool's former new-save row):
			// the save and its thumbnail are gone.
			InMenu(backbone, "loadGame");
			rows = Rows(backbone, 2);
			Assert.Equal(new[] { "other", "mine" }, rows.Select(Title));
			Assert.True(UIInput.Click(rows[0].GetComponentsInChildren<FlatImageButton>(true)[0].gameObject));
			Key(KeyCode.Return);
			StepUntil(() => !File.Exists(user + "Saves/other.sav") && !File.Exists(user + "Saves/other.png"));
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			End(user);
		}
	}

	static string Title(SaveItem row) {
		return row.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).First(t => !string.IsNullOrEmpty(t));
	}

	// At the start a corrupt autosave gives way to its newer copy; the load tab lists the autosave
	// first and the rest newest first; a save naming an add-on that is not installed only opens
	// the add-on warning.
	[Fact]
	public void AutosaveRepairedAtStartAndSavesListedInOrder() {
		string map = File.ReadAllText(GameFixture.DataPath + "Maps/campaign-2-growing.sav");
		Backbone backbone = Start(out string user, u => {
			Directory.CreateDirectory(u + "Saves");
			File.WriteAllText(u + "Saves/autosave.sav", "{\"objects\": [");
			File.WriteAllText(u + "Saves/autosave_new.sav", map);
			JObject dlc = JObject.Parse(map);
			dlc["dlcTags"] = new JArray("alkaline");
			File.WriteAllText(u + "Saves/addon.sav", dlc.ToString());
			File.WriteAllText(u + "Saves/older.sav", map);
			File.WriteAllText(u + "Saves/newer.sav", map);
			File.SetLastWriteTimeUtc(u + "Saves/autosave_new.sav", DateTime.UtcNow.AddHours(-3));
			File.SetLastWriteTimeUtc(u + "Saves/older.sav", DateTime.UtcNow.AddHours(-2));
			File.SetLastWriteTimeUtc(u + "Saves/addon.sav", DateTime.UtcNow.AddHours(-1));
		});
		int exceptions = LogSink.ExceptionCount;
		try {
			Assert.Equal(map, File.ReadAllText(user + "Saves/autosave.sav"));
			Assert.False(File.Exists(user + "Saves/autosave_new.sav"));

			ClickUI("loadGame");
			SaveItem[] rows = Rows(backbone, 4);
			Assert.Equal(new[] { "autosave", "newer", "addon", "older" }, rows.Select(Title));
			Assert.True(UIInput.Click(rows[2].gameObject));
			Player.Step(120);
			Assert.Single(backbone.mainMenu.GetComponentsInChildren<ConfirmationDialog>());
			Assert.Null(ModelThread.model);
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			End(user);
		}
	}

	// A sandbox option button as the player clicks it: the row with that label, the button of
	// that value (a null row names a difficulty button by its text).
	static void Option(Component within, string row, string value) {
		FlatTextToggleButton button = row == null
			? within.GetComponentsInChildren<FlatTextToggleButton>().First(b => b.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == SS.Get(value)))
			: within.GetComponentsInChildren<ScenarioSetupRow>().First(r => r.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == SS.Get(row)))
				.GetComponentsInChildren<FlatTextToggleButton>().First(b => b.id == value);
		Assert.True(UIInput.Click(button.gameObject));
		Player.Step();
	}

	// The seed field clicked at its centre, as the player focuses it, then typed over.
	static void Seed(SandBox sandbox, string seed) {
		JobsObjectWindowsTests.ClickAt(sandbox.GetComponentsInChildren<TMPro.TMP_InputField>()[0]);
		Assert.True(TextInput.Type(new string('\b', 15) + seed + "\n"));
		Player.Step();
	}

	static void Cancel(Backbone backbone) {
		StepUntil(() => backbone.mainMenu.GetComponentsInChildren<ConfirmationDialog>().Length > 0);
		Player.Step(60);
		Assert.True(UIInput.Click(backbone.mainMenu.GetComponentsInChildren<ConfirmationDialog>()[0].GetComponentsInChildren<FlatTextButton>()[0].gameObject));
		Player.Step(120);
	}

	// A level tile clicked over a running game asks first: Cancel keeps the game, the confirmation
	// starts the level at the difficulty chosen in the list.
	[Fact]
	public void LevelStartedOverAGameAsksFirst() {
		Backbone backbone = Start(out string user);
		int exceptions = LogSink.ExceptionCount;
		try {
			StartSandbox(backbone);
			Model game = ModelThread.model;
			InMenu(backbone, "campaign");
			Option(backbone.mainMenu.newGameTab.campaign, null, "difficultyBrutal");
			StepUntil(() => UIInput.Find("LevelItem") != null);
			ClickUI("LevelItem");
			Cancel(backbone);
			Assert.Same(game, ModelThread.model);
			Assert.True(backbone.mainMenu.gameObject.activeSelf);
			ClickUI("LevelItem");
			StepUntil(() => backbone.mainMenu.GetComponentsInChildren<ConfirmationDialog>().Length > 0);
			Player.Step(60);
			Key(KeyCode.Return);
			StepUntil(() => ModelThread.model != game && ModelThread.model != null && !ModelThread.inMenu);
			Assert.Equal("campaign-1-first_steps", ModelThread.model.mapName);
			Assert.Equal("brutal", ModelThread.model.gameParameters.difficulty);
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			End(user);
		}
	}

	// The options chosen in the sandbox tab make the game: rank, money, difficulty (its costs),
	// and the seed's world; a start over a running game asks first, and Cancel keeps the game
	// and its own setup.
	[Fact]
	public void SandboxGamesFollowTheirOptions() {
		Backbone backbone = Start(out string user);
		int exceptions = LogSink.ExceptionCount;
		SandBox sandbox = backbone.mainMenu.newGameTab.sandbox;
		Func<Model, string> staff = m => OnModelThread(() => Newtonsoft.Json.JsonConvert.SerializeObject(m.staffManager, Model.SETTINGS));
		Func<Model, float> cost = m => OnModelThread(() => m.costData.GetFractionalCost(backbone.store.allObjectSpecs["tank_small_2_2"]));
		try {
			ClickUI("sandbox");
			Option(sandbox, "startRank", "3");
			Option(sandbox, "unlimitedMoney", "1");
			Option(sandbox, null, "difficultyHard");
			Seed(sandbox, "ab12");
			ClickUI("startGame");
			StepUntil(() => ModelThread.model != null && !ModelThread.inMenu);
			Model hard = ModelThread.model;
			Assert.Equal(2, hard.playerData.resources.rankNumber);
			Assert.Equal(10000000, hard.playerData.resources.money);
			Assert.Equal("hard", hard.gameParameters.difficulty);
			float hardCost = cost(hard);
			string hardStaff = staff(hard);

			InMenu(backbone, "sandbox");
			Option(sandbox, "unlimitedMoney", "0");
			Option(sandbox, null, "difficultyNormal");
			Seed(sandbox, "21ba");
			ClickUI("startGame");
			Cancel(backbone);
			Assert.Same(hard, ModelThread.model);
			Assert.Equal(1, hard.scenarioSetup.unlimitedMoney);
			ClickUI("startGame");
			Key(KeyCode.Return);
			StepUntil(() => ModelThread.model != hard && ModelThread.model != null && !ModelThread.inMenu);
			Model normal = ModelThread.model;
			Assert.Equal(2, normal.playerData.resources.rankNumber);
			Assert.Equal(8000, normal.playerData.resources.money);
			Assert.Equal("normal", normal.gameParameters.difficulty);
			Assert.Equal(1.5f * cost(normal), hardCost, 3);
			Assert.Equal(hardStaff, staff(normal));
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			End(user);
		}
	}

	// Seconds of play a frame each, a check, then 15 more and frames of normal length until the
	// autosave has been written.
	static string Play(int seconds, Action check, Func<bool> saved, string file) {
		Player.FixedDeltaTime = 1f;
		Player.Step(seconds);
		check();
		Player.Step(15);
		Player.FixedDeltaTime = 1f / 60f;
		StepUntil(saved);
		return File.ReadAllText(file);
	}

	// The autosave period chosen in the options: an autosave after that much play, then each one
	// keeps the one before as autosave_old.
	[Fact]
	public void AutosavedByTheChosenPeriod() {
		Backbone backbone = Start(out string user);
		int exceptions = LogSink.ExceptionCount;
		string autosave = user + "Saves/autosave";
		try {
			ClickUI("options");
			FlatTextToggleButton three = backbone.mainMenu.GetComponentsInChildren<FlatTextToggleButton>(true).First(b => b.GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.text == SS.Get("autosavePeriodValue", 3)));
			Assert.True(UIInput.Click(backbone.mainMenu.GetComponentsInChildren<DropdownWrapper>().First(d => d.GetComponentsInChildren<FlatTextToggleButton>(true).Contains(three)).gameObject));
			Player.Step();
			Assert.True(UIInput.Click(three.gameObject));
			Player.Step();
			StartSandbox(backbone);

			Model model = ModelThread.model;
			string first = Play(170, () => Assert.False(File.Exists(autosave + ".sav")), () => File.Exists(autosave + ".png"), autosave + ".sav");
			OnModelThread(() => model.playerData.resources.money = 123456);
			Play(170, () => Assert.Equal(first, File.ReadAllText(autosave + ".sav")), () => File.Exists(autosave + "_old.sav") && File.Exists(autosave + ".sav") && !File.Exists(autosave + "_new.sav"), autosave + ".sav");
			Assert.Equal(first, File.ReadAllText(autosave + "_old.sav"));
			Assert.Contains("123456", File.ReadAllText(autosave + ".sav"));
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			Player.FixedDeltaTime = 1f / 60f;
			End(user);
		}
	}

	// A sandbox save from before the add-ons gains the installed ones (one set present here by the
	// test's own call) through the row's upgrade button and its confirmation.
	[Fact]
	public void SaveUpgradedToTheInstalledAddOns() {
		Backbone backbone = Start(out string user, u => {
			JObject old = JObject.Parse(File.ReadAllText(GameFixture.DataPath + "Maps/Special/sandbox.sav"));
			old["scenarioSetup"] = new JObject { ["id"] = "standard" };
			Directory.CreateDirectory(u + "Saves");
			File.WriteAllText(u + "Saves/old.sav", old.ToString());
			File.Copy(GameFixture.DataPath + "Maps/campaign-1-first_steps.png", u + "Saves/old.png");
		});
		int exceptions = LogSink.ExceptionCount;
		ModInfo addOn = new ModInfo { folderName = ModInfo.DLCTagDeepFreeze, officialContent = true };
		ModInfo.StaticModList.Add(addOn);
		try {
			ClickUI("loadGame");
			GameObject upgrade = Rows(backbone, 1)[0].GetComponentsInChildren<FlatImageButton>()[1].gameObject;
			DateTime thumb = File.GetLastWriteTimeUtc(user + "Saves/old.png");
			Assert.True(UIInput.Click(upgrade));
			Key(KeyCode.Return);
			// The thumbnail is written after the save.
			StepUntil(() => !upgrade.activeSelf && File.GetLastWriteTimeUtc(user + "Saves/old.png") != thumb);
			JObject saved = JObject.Parse(File.ReadAllText(user + "Saves/old.sav"));
			Assert.Equal(new[] { ModInfo.DLCTagDeepFreeze }, saved["dlcTags"].ToObject<string[]>());
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			ModInfo.StaticModList.Remove(addOn);
			End(user);
		}
	}
}
