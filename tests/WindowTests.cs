using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Game screens as the game joins them: a campaign map is loaded through Backbone, and windows
// are opened and clicked on the render thread (this one) while the model thread runs.
[Collection("Engine")]
public class WindowTests {
	internal static Backbone StartGame(out Model model, out string user, string map = "first_steps") {
		string data = GameFixture.DataPath;
		user = Path.Combine(Path.GetTempPath(), "windows-" + Guid.NewGuid().ToString("N")) + "/";
		GameFixture.Wipe();
		Assets.ResourcesRoot = Assets.ResourcesRoot ?? Path.Combine(data, "..", "Resources");
		Backbone.GAME_DATA_PATH = data;
		Backbone.USER_DATA_PATH = user;
		Backbone backbone = new GameObject("Backbone").AddComponent<Backbone>();
		StepUntil(() => backbone.reachedMainMenu);
		if (map == "sandbox") {
			// As the player starts one: the menu's Sandbox tab, then its start button.
			Assert.True(UIInput.Click(UIInput.Find("sandbox")));
			StepUntil(() => UIInput.Find("startGame") != null);
			Assert.True(UIInput.Click(UIInput.Find("startGame")));
			StepUntil(() => backbone.gameUI != null && ModelThread.model != null && !ModelThread.inMenu);
			model = ModelThread.model;
		} else {
			model = Model.Load(backbone.store.vanillaMaps.First(m => m.Contains(map)), true, true);
			model.gameParameters.difficulty = SandBox.normal.id;
			backbone.Load(model);
		}
		Model loaded = model;
		StepUntil(() => backbone.gameUI != null && ModelThread.model == loaded);
		// The model thread has run model.Init, queued before this.
		bool initialised = false;
		ModelThread.Do(() => initialised = true);
		StepUntil(() => initialised);
		return backbone;
	}

	// The game's model thread stopped as the game stops it, so it ticks no more once the scene is gone.
	internal static void EndGame(string user) {
		for (System.Collections.IEnumerator stopping = ModelThread.StopCurrentModel(); stopping.MoveNext();) {
			Player.Step();
		}
		Player.Reset();
		if (Directory.Exists(user)) {
			Directory.Delete(user, true);
		}
	}

	internal static void StepUntil(Func<bool> done) {
		// Bounded in time too: the model thread runs in real time beside the frames.
		for (System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 60;) {
			Player.Step();
		}
		Assert.True(done());
	}

	static T Section<T>(ObjectWindow window) where T : Component {
		return window.GetComponentsInChildren<T>(true).Single();
	}

	// The entrance's window shows the entrance section and no staff, animal or contents section;
	// selecting the entrance again closes it ("secondTimeSelected" defaults to closeWindow).
	[Fact]
	public void ObjectWindowShowsTheSectionsOfItsObject() {
		Backbone backbone = StartGame(out Model model, out string user);
		try {
			ObjectData entrance = model.GetObjectByTag("entrance");
			WindowManager windows = backbone.gameUI.windowManager;
			ObjectWindow window = windows.OpenWindow(entrance);
			Assert.NotNull(window);
			StepUntil(() => Section<WindowComponents.Entrance>(window).gameObject.activeSelf);
			Player.Step(10);
			Assert.False(Section<WindowComponents.Staff>(window).gameObject.activeSelf);
			Assert.False(Section<WindowComponents.Animal>(window).gameObject.activeSelf);
			Assert.False(Section<WindowComponents.ContentsGrid>(window).gameObject.activeSelf);
			Assert.Same(window, windows.GetObjectWindowAssociatedWithObject(entrance));

			Assert.Null(windows.OpenWindow(entrance));
			Assert.Null(windows.GetObjectWindowAssociatedWithObject(entrance));
		} finally {
			EndGame(user);
		}
	}

	// A reply whose requirement is unmet is refused and not recorded; one with no requirement
	// runs its actions and is recorded (1-based).
	[Fact]
	public void ReplyWithUnmetRequirementIsRefused() {
		Backbone backbone = StartGame(out Model model, out string user);
		try {
			Objective unaffordable = new Objective() {
				conditions = new[] { new Condition() { haveMoney = new Condition.HaveMoney() { quantity = int.MaxValue } } }
			};
			MessageData message = new MessageData() {
				id = "windowTestMessage",
				buttons = new List<MessageButton> {
					new MessageButton() { req = unaffordable, doOnClick = new[] { new ScenarioAction() { money = 1 } } },
					new MessageButton() { doOnClick = new[] { new ScenarioAction() { money = 1 } } }
				}
			};
			bool loaded = false;
			ModelThread.Do(() => {
				unaffordable.Load(null);
				loaded = true;
			});
			StepUntil(() => loaded);

			MessageWindow messageWindow = backbone.gameUI.messageWindow;
			messageWindow.gameObject.SetActive(true);
			messageWindow.messageArea.SetMessage(message);
			Reply reply = messageWindow.messageArea.GetComponentsInChildren<Reply>(true).Single();
			StepUntil(() => reply.gameObject.activeInHierarchy && ReplyButtons(reply).Count == 2);
			List<FlatTextButton> buttons = ReplyButtons(reply);

			Assert.True(UIInput.Click(buttons[0].gameObject));
			Player.Step(60);
			Assert.Equal(0, message.yourReply);

			Assert.True(UIInput.Click(buttons[1].gameObject));
			StepUntil(() => message.yourReply == 2);
		} finally {
			EndGame(user);
		}
	}

	static List<FlatTextButton> ReplyButtons(Reply reply) {
		return reply.GetComponentsInChildren<FlatTextButton>().OrderBy(b => int.Parse(b.id)).ToList();
	}
}
