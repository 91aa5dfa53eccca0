using System;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Object windows, bubbles, side objectives, trades and the rank-up page,
// opened and clicked as the player does while the model thread runs.
[Collection("Engine")]
public class JobsObjectWindowsTests {
	// The condition reads the model's collections beside the model thread: one changed while
	// read is read again the next frame.
	static void Step(Func<bool> done) {
		WindowTests.StepUntil(() => {
			try {
				return done();
			} catch (InvalidOperationException) {
				return false;
			}
		});
	}

	static void Run(string map, Action<Backbone, Model> job) {
		JobsWindowsTests.Run(map, job);
	}

	static void Click(Component target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) {
		Assert.True(UIInput.Click(target.gameObject, button));
		Player.Step();
	}

	// A pointer click at the centre of the object's rect, as the player clicks, once a frame has
	// laid it out: the centre lies on the screen and the rect inside each area that clips it.
	internal static void ClickAt(Component target) {
		Player.Step();
		Rect rect = ScreenRect(target.transform);
		for (Transform t = target.transform.parent; t != null; t = t.parent) {
			if (t.GetComponent<UnityEngine.UI.RectMask2D>() != null) {
				Rect clip = ScreenRect(t);
				Assert.True(clip.xMin <= rect.xMin + 1 && rect.xMax <= clip.xMax + 1 && clip.yMin <= rect.yMin + 1 && rect.yMax <= clip.yMax + 1, "clipped by " + t.name);
			}
		}
		Vector2 centre = new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f);
		Assert.InRange(centre.x, 0f, Screen.width);
		Assert.InRange(centre.y, 0f, Screen.height);
		Player.MovePointer(centre.x, centre.y);
		Player.Step();
		Player.PressMouseButton(0);
		Player.Step();
		Player.ReleaseMouseButton(0);
		Player.Step();
	}

	// The object's rect in screen pixels.
	static Rect ScreenRect(Transform t) {
		Vector3[] corners = new Vector3[4];
		((RectTransform)t).GetWorldCorners(corners);
		Vector3 min = UIKit.uiCanvasRectTransform.InverseTransformPoint(corners[0]);
		Vector3 max = UIKit.uiCanvasRectTransform.InverseTransformPoint(corners[2]);
		Rect r = UIKit.uiCanvasRectTransform.rect;
		return new Rect((min.x - r.xMin) * Screen.width / r.width, (min.y - r.yMin) * Screen.height / r.height, (max.x - min.x) * Screen.width / r.width, (max.y - min.y) * Screen.height / r.height);
	}

	static ObjectData Tank(Model model, int fish) {
		ObjectData tank = null;
		ModelThread.Do(() => {
			ObjectData t = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
			for (int i = 0; i < fish; i++) {
				model.CreatePlaceableOnHostDirect(t, Backbone.instance.store.allObjectSpecs["clownfish"], true);
			}
			tank = t;
		});
		Step(() => tank != null);
		return tank;
	}

	// The size toggle of the top-right bar puts the capacity bubble over the tank of the
	// second level, showing its fish's size against its volume, and takes it down again.
	[Fact]
	public void SizeToggleShowsTankCapacityBubble() {
		Run("growing", (backbone, model) => {
			ObjectData tank = null;
			ModelThread.Do(() => tank = model.CycleObjectsByHasSpec("tank").First());
			Step(() => tank != null);
			FlatImageToggleButton size = (FlatImageToggleButton)typeof(TopRightBar).GetField("sizeBubblesToggle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(backbone.gameUI.topRightBar);
			Func<InfoBubble> capacity = () => backbone.worldUI.bubblePositioner.GetComponentsInChildren<InfoBubble>()
				.FirstOrDefault(b => b.name == InfoBubbleComponents.Type.Capacity && b.GetObjectData() == tank);
			Player.Step(30);
			Assert.Null(capacity());
			Click(size);
			Step(() => capacity() != null && capacity().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text.EndsWith(" / " + tank.tank.GetVolume())));
			Click(size);
			Step(() => capacity() == null);
		});
	}

	// The tank's window lists its fish; with the move tool on, a click on one (the third
	// cell, the grid's last column in view) picks it up into the hand (a right click, with any
	// tool, is the trade's way below).
	[Fact]
	public void TankWindowContentsArePickedUpWithTheMoveTool() {
		Run("first_steps", (backbone, model) => {
			ObjectData tank = Tank(model, 3);
			ObjectWindow window = backbone.gameUI.windowManager.OpenWindow(tank);
			Func<ObjectButton[]> fish = () => window.GetComponentsInChildren<WindowComponents.ContentsGrid>().SelectMany(g => g.GetComponentsInChildren<ObjectButton>()).ToArray();
			// The list's scroll area takes the grid's height on a later update of the window.
			Step(() => fish().Length == 3 && window.GetComponentsInChildren<ScrollViewWrapper>()[0].rectTransform.rect.height > 0);
			Click(backbone.gameUI.buildWindow.moveTool);
			Step(() => backbone.control.currentTool == MoveTool.instance);
			ClickAt(fish()[2]);
			Step(() => model.playerData.handData.GetFirstObject() is ObjectData held && !held.inGameWorld && fish().Length == 2);
		});
	}

	// The autofeeder's window offers the unlocked dispensers' food and "nothing"; the
	// choice is the feeder's food.
	[Fact]
	public void AutofeederFoodIsChosenFromItsWindow() {
		Run("first_steps", (backbone, model) => {
			ObjectData feeder = null;
			ModelThread.Do(() => feeder = model.CreateFree("autofeeder", new Coord(4, 5), 0));
			Step(() => feeder != null);
			ObjectWindow window = backbone.gameUI.windowManager.OpenWindow(feeder);
			Step(() => window.GetComponentsInChildren<WindowComponents.Autofeeder>().Length == 1);
			DropdownWrapper dropdown = window.GetComponentsInChildren<DropdownWrapper>().Single();
			Func<string, FlatTextToggleButton> item = text => dropdown.GetComponentsInChildren<FlatTextToggleButton>().FirstOrDefault(b => b.textWrapper.text.text == SS.Get(text));
			ClickAt(dropdown);
			Step(() => item("food_flakes") != null && item("nothing") != null);
			Assert.Null(item("food_pellets"));
			ClickAt(item("food_flakes"));
			Step(() => feeder.autofeeder.foodType == "food_flakes");
		});
	}

	static void ClickText(Component under, string text) {
		Func<FlatTextButton> button = () => under.GetComponentsInChildren<FlatTextButton>().FirstOrDefault(b => b.textWrapper.text.text == text);
		Step(() => button() != null);
		Click(button());
	}

	// The inbox opened from the game bar with that message's row clicked.
	static MessageWindow Read(Backbone backbone, MessageData message) {
		MessageWindow window = backbone.gameUI.messageWindow;
		if (!window.gameObject.activeInHierarchy) {
			Click(backbone.gameUI.gameBar.GetComponentsInChildren<MessageWindowButton>().Single());
			// The opening inbox shows its last selected message after two trips through the model
			// thread; a row clicked before then would be replaced.
			bool shown = false;
			ModelThread.Do(() => RenderThread.Do(() => ModelThread.Do(() => RenderThread.Do(() => shown = true))));
			Step(() => shown);
		}
		Func<LogRow> row = () => window.GetComponentsInChildren<LogRow>().FirstOrDefault(r => r.IsMessage(message.uid));
		Step(() => row() != null);
		Click(row());
		return window;
	}

	// A new sandbox game brings side objectives by message; accepting one adds its tab,
	// whose window abandons it only once the player confirms.
	[Fact]
	public void SandboxSideObjectiveIsAcceptedThenAbandonedWithConfirmation() {
		Run("sandbox", (backbone, model) => {
			ScenarioData scenario = model.playerData.scenario;
			MessageData message = null;
			Step(() => (message = model.playerData.logManager.GetMessages().FirstOrDefault(m => m.objectiveId != null && m.trade == null)) != null);
			MessageWindow window = Read(backbone, message);
			Func<FlatTextButton> accept = () => window.messageArea.GetComponentsInChildren<Reply>().SelectMany(r => r.GetComponentsInChildren<FlatTextButton>()).FirstOrDefault(b => b.id == "0");
			Step(() => accept() != null);
			Click(accept());
			ScenarioSection section = null;
			Step(() => (section = scenario.sections.FirstOrDefault(c => !c.mainSection && scenario.currentSections.Contains(c.sectionId))) != null && message.yourReply == 1);
			ObjectivesWindow objectives = backbone.gameUI.objectiveToggles.GetComponentsInChildren<ObjectivesWindow>(true).Single();
			FlatImageButton abandon = (FlatImageButton)typeof(ObjectivesWindow).GetField("abandonObjective", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(objectives);
			// Clicked once the window has faded in and takes clicks.
			Step(() => objectives.currentSection == section && abandon.gameObject.activeInHierarchy && objectives.canvasGroup.alpha == 1f);
			ClickAt(abandon.icon);
			Step(() => backbone.gameUI.dialog != null);
			Player.Step(30);
			Step(() => scenario.sections.Contains(section));
			ClickText(backbone.gameUI.dialog, SS.Get("confirmAbandonObjective"));
			Step(() => !scenario.sections.Contains(section) && !scenario.currentSections.Contains(section.sectionId));

			// A definition whose message has no id of its own is offered under its id, and its
			// merchant action's placeholder id is filled in.
			SideObjective merchant = new SideObjective() {
				id = "soMerchant",
				reward = new SideObjective.RewardGen() { money = new SideObjective.RewardGen.Money() },
				replace = new[] { new SideObjective.Replace() { replace = "seller", withStringPlusNumber = new SideObjective.Replace.WithStringPlusNumber() { text = "seller", addNumberMin = 2, addNumberMax = 2 } } },
				message = new MessageData() { trade = new TradeData() { doOnComplete = new[] { new ScenarioAction() { merchant = new MerchantData() { id = "<seller>" } } } } }
			};
			bool offered = false;
			MessageData sent = null;
			ModelThread.Do(() => {
				offered = merchant.IsConditionsMet(model, new System.Collections.Generic.HashSet<string>());
				merchant.Generate(model, scenario, scenario.sideObjectiveManager, false, out ScenarioSection none, out MessageData generated);
				sent = generated;
			});
			Step(() => sent != null);
			Assert.True(offered);
			Assert.Equal("seller2", sent.trade.doOnComplete[0].merchant.id);
		});
	}

	// A trade message wants a blue tang and a clownfish. With the clownfish picked up from
	// its tank, the blue tang's slot refuses it and the clownfish's takes it; the trade completes
	// and pays only once the blue tang is handed over too.
	[Fact]
	public void TradeSlotsTakeMatchingAnimalsInHand() {
		Run("first_steps", (backbone, model) => {
			ObjectData tank = Tank(model, 1);
			ObjectData[] fish = null;
			ModelThread.Do(() => {
				model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["blue_tang"], true);
				fish = tank.hosting.GetObjectsHostedOnMe().ToArray();
			});
			MessageData trade = new MessageData() {
				id = "tradeTest",
				trade = new TradeData() {
					want = new System.Collections.Generic.List<TradeWant> { new TradeWant() { id = "blue_tang" }, new TradeWant() { id = "clownfish" } },
					doOnComplete = new[] { new ScenarioAction() { money = 100 } }
				}
			};
			ModelThread.Do(() => model.playerData.scenario.Do(new ScenarioAction() { message = trade }, null));
			ObjectWindow window = backbone.gameUI.windowManager.OpenWindow(tank);
			Func<ObjectButton[]> contents = () => window.GetComponentsInChildren<WindowComponents.ContentsGrid>().SelectMany(g => g.GetComponentsInChildren<ObjectButton>()).ToArray();
			Step(() => contents().Length == 2 && fish != null && trade.uid != 0);
			int money = model.playerData.resources.money;
			MessageWindow inbox = Read(backbone, trade);
			Func<ObjectButton[]> slots = () => inbox.messageArea.GetComponentsInChildren<Trade>().SelectMany(t => t.GetComponentsInChildren<ObjectButton>()).ToArray();
			Step(() => slots().Length == 2);

			Click(contents()[0], PointerEventData.InputButton.Right);
			Step(() => model.playerData.handData.GetFirstObject() == fish[0]);
			Click(slots()[0]);
			Step(() => Notified(backbone, "offeredItemDoesNotMatchTrade"));
			Assert.False(trade.trade.want[0].filled);
			Click(slots()[1]);
			Step(() => trade.trade.want[1].filled && !fish[0].isAlive && model.playerData.handData.GetFirstObject() == null);
			Assert.False(trade.trade.complete);

			// The emptied hand hands the pointer back to no tool, which would put back what it holds.
			Step(() => contents().Length == 1 && backbone.control.currentTool == NoTool.instance);
			Click(contents()[0], PointerEventData.InputButton.Right);
			Step(() => model.playerData.handData.GetFirstObject() == fish[1] && slots().Length == 2);
			Click(slots()[0]);
			Step(() => trade.trade.complete && !fish[1].isAlive && model.playerData.resources.money == money + 100);
		});
	}

	static bool Notified(Backbone backbone, string id) {
		return backbone.gameUI.notificationBox.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == SS.Get(id));
	}

	// Prestige reaching the next rank forces a pause whose clock button opens the rank-up
	// page; its button raises the rank and lists what came with it, then continue ends the pause.
	[Fact]
	public void RankUpPageRaisesTheRankAndEndsThePause() {
		Run("first_steps", (backbone, model) => {
			ResourceData resources = model.playerData.resources;
			int rank = resources.rankNumber;
			ModelThread.Do(() => model.playerData.scenario.Do(new ScenarioAction() { basePrestige = resources.GetCurrentRank().nextRankAt }, null));
			DateAndTimeControls clock = backbone.gameUI.gameBar.dateAndTimeControls;
			Step(() => clock.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == SS.Get("rankUpPrestige")));
			Click(clock);
			PrestigeWindow window = backbone.gameUI.prestigeWindow;
			RankUp page = window.GetComponentsInChildren<RankUp>(true).Single();
			ClickText(page, SS.Get("rankUpButton"));
			Step(() => resources.rankNumber == rank + 1 && page.newlyAvailablescrollView.gameObject.activeInHierarchy);
			ClickText(page, SS.Get("continue"));
			Step(() => !model.dateAndTimeData.IsForcedPaused() && !window.gameObject.activeSelf);
			Assert.Equal(rank + 1, resources.rankNumber);
		});
	}
}
