using System;
using System.Collections;
using System.IO;
using System.Threading;
using StandIn;
using UnityEngine;
using Xunit;

// The program started as the host starts it: Backbone on a GameObject, frames stepped, the menu
// clicked by name.
[Collection("Engine")]
public class StartTests {
	internal static void StepUntil(Func<bool> done, int frames = 3000) {
		for (int i = 0; i < frames && !done(); i++) {
			Player.Step();
			Thread.Sleep(1);
		}
		Assert.True(done());
	}

	internal static void ClickUI(string name) {
		Assert.True(UIInput.Click(UIInput.Find(name)), name);
		Player.Step();
	}

	// The model thread is left running by the game; it ends here so the next test starts clean.
	static void StopModelThread() {
		IEnumerator stop = ModelThread.StopCurrentModel();
		while (stop.MoveNext()) {
			Thread.Sleep(1);
		}
	}

	// before(user) lays out the player's folder before the program starts.
	internal static Backbone Start(out string user, Action<string> before = null) {
		user = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")) + "/";
		GameFixture.Wipe();
		before?.Invoke(user);
		Assets.ResourcesRoot = Assets.ResourcesRoot ?? Path.Combine(GameFixture.DataPath, "..", "Resources");
		Backbone.GAME_DATA_PATH = GameFixture.DataPath;
		Backbone.USER_DATA_PATH = user;
		Backbone backbone = new GameObject("Backbone").AddComponent<Backbone>();
		StepUntil(() => backbone.reachedMainMenu);
		return backbone;
	}

	internal static void End(string user) {
		StopModelThread();
		Player.Reset();
		if (Directory.Exists(user)) {
			Directory.Delete(user, true);
		}
	}

	[Fact]
	public void SandboxStartedFromTheMenuTicksAndEarns() {
		Backbone backbone = Start(out string user);
		// Counted from here: a model thread an earlier test left behind has been stopped by now.
		int exceptions = LogSink.ExceptionCount;
		try {
			Assert.True(backbone.mainMenu.gameObject.activeSelf);
			Assert.True(ModelThread.inMenu);
			Assert.Null(ModelThread.model);

			ClickUI("sandbox");
			ClickUI("startGame");
			StepUntil(() => ModelThread.model != null && !ModelThread.inMenu);
			Model model = ModelThread.model;
			Assert.False(backbone.mainMenu.gameObject.activeSelf);
			Assert.NotNull(backbone.gameScene);
			Assert.NotNull(backbone.gameUI);

			// A new game waits, paused, for the clock button's first click, which opens the doors.
			StepUntil(() => model.isPaused && !model.GetObjectByTag("entrance").entrance.open);
			int tick = model.tickNumber;
			int money = model.playerData.resources.money;
			Player.Step(60);
			Assert.Equal(tick, model.tickNumber);
			Assert.True(UIInput.Click(backbone.gameUI.gameBar.dateAndTimeControls.gameObject));
			StepUntil(() => model.tickNumber > tick + 60 && model.playerData.resources.money != money, 20000);
			Assert.True(model.GetObjectByTag("entrance").entrance.open);

			// Escape autosaves and opens the menu over the game, which stops ticking; Return goes
			// back to it.
			Player.PressKey(KeyCode.Escape);
			Player.Step();
			Player.ReleaseKey(KeyCode.Escape);
			StepUntil(() => backbone.mainMenu.gameObject.activeSelf && File.Exists(user + "Saves/autosave.sav"));
			Assert.True(ModelThread.inMenu);
			ClickUI("return");
			Assert.False(backbone.mainMenu.gameObject.activeSelf);
			Assert.False(ModelThread.inMenu);
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			End(user);
		}
	}

	// A campaign level from the menu's list, then its autosave loaded over it (the first game is
	// left), then back to the menu's campaign list as a scenario's returnToCampaignScreen does.
	[Fact]
	public void GamesAreLoadedOverEachOtherAndLeft() {
		Backbone backbone = Start(out string user);
		// Counted from here: a model thread an earlier test left behind has been stopped by now.
		int exceptions = LogSink.ExceptionCount;
		try {
			ClickUI("campaign");
			StepUntil(() => UIInput.Find("LevelItem") != null);
			ClickUI("LevelItem");
			StepUntil(() => ModelThread.model != null && !ModelThread.inMenu);
			GameScene firstScene = backbone.gameScene;

			Model first = ModelThread.model;
			backbone.AutosaveThenGotoMenu(false);
			StepUntil(() => File.Exists(user + "Saves/autosave.sav"));

			backbone.Load(SaveLoadTab.Autosave);
			StepUntil(() => ModelThread.model != null && ModelThread.model != first && !ModelThread.inMenu);
			Assert.Equal(first.mapName, ModelThread.model.mapName);
			Assert.True(firstScene == null);
			Assert.NotNull(backbone.gameScene);

			backbone.ExitGameAndReturnToMenu("campaign");
			StepUntil(() => ModelThread.model == null && backbone.mainMenu.gameObject.activeSelf);
			Assert.Null(backbone.gameUI);
			Assert.Null(backbone.gameScene);
			Assert.NotNull(ModelThread.GetThread());
			Assert.True(backbone.mainMenu.campaign.isOn);
			Assert.False(UIInput.Find("return") != null);

			// Left as soon as its first section starts, in frames of 1/60 s: what the section put
			// off (its tab half a second later) ends with the game.
			StepUntil(() => UIInput.Find("LevelItem") != null);
			ClickUI("LevelItem");
			Time.captureFramerate = 60;
			StepUntil(() => ModelThread.model != null && !ModelThread.inMenu && ModelThread.model.playerData.scenario.currentSections.Count > 0);
			backbone.ExitGameAndReturnToMenu();
			StepUntil(() => ModelThread.model == null && backbone.mainMenu.gameObject.activeSelf);
			for (int i = 0; i < 60; i++) {
				Player.Step();
			}
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		} finally {
			End(user);
		}
	}
}
