using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

// What runs by itself in a started game, through Model.Update as the model thread runs it, on the
// sandbox map. (A day's feeding and health, money per day and a fed task: DayTests, StaffTaskTests.)
[Collection("Engine")]
public class JobsSimulationTests {
	readonly GameFixture game;

	public JobsSimulationTests(GameFixture game) {
		this.game = game;
	}

	void Ticks(Model model, int ticks) {
		game.Do(() => {
			for (int i = 0; i < ticks; i++) {
				model.Update();
			}
		});
	}

	ObjectData Fish(Model model, ObjectData tank) {
		return model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["clownfish"], true);
	}

	static void Press(KeyCode key) {
		Player.PressKey(key);
		Player.Step();
		Player.ReleaseKey(key);
		Player.Step();
	}

	// In a shown game, opened with the clock: Space pauses and unpauses, fast-forward triples the
	// speed. A guest's good thought lifts prestige over the next rank: one rank-up pause comes and
	// holds; Space then opens the rank-up screen, whose button raises the rank, and its second
	// press clears the pause.
	[Fact]
	public void PauseSpeedAndTheRankUpPauseFollowTheBar() {
		Backbone backbone = game.Start();
		// The fixture's unshown map is dropped, as its Dispose does, so no game is left to exit.
		ModelThread.model = null;
		Model model = Model.Load(GameFixture.DataPath + "Maps/Special/sandbox.sav", true, true);
		model.gameParameters.difficulty = SandBox.normal.id;
		backbone.Load(model);
		try {
			WindowTests.StepUntil(() => backbone.gameUI != null && ModelThread.model == model && model.isPaused);
			UIInput.Click(backbone.gameUI.gameBar.dateAndTimeControls.gameObject);
			WindowTests.StepUntil(() => !model.isPaused);
			Press(KeyCode.Space);
			WindowTests.StepUntil(() => model.isPaused);
			int tick = model.tickNumber;
			Player.Step(30);
			Assert.Equal(tick, model.tickNumber);
			Press(KeyCode.Space);
			WindowTests.StepUntil(() => !model.isPaused);
			UIInput.Click(backbone.gameUI.gameBar.fastForwardButton.gameObject);
			MethodInfo speed = typeof(ModelThread).GetMethod("GetGameSpeed", BindingFlags.Static | BindingFlags.NonPublic);
			WindowTests.StepUntil(() => 3.Equals(speed.Invoke(null, null)));

			ResourceData resources = model.playerData.resources;
			int rank = resources.rankNumber;
			ObjectData guest = null;
			WindowTests.StepUntil(() => {
				game.Do(() => guest = model.objects.FirstOrDefault(o => o.guest != null));
				return guest != null;
			});
			game.Do(() => {
				resources.basePrestige = resources.GetCurrentRank().nextRankAt - resources.points[PointType.Prestige] - 2;
				guest.guest.AddThought(5, "great", "Misc", "tank_small_2_2");
			});
			WindowTests.StepUntil(() => model.dateAndTimeData.IsAlreadyRankUpForcePause());
			Player.Step(60);
			Assert.True(model.isPaused);
			Assert.Single(model.dateAndTimeData.forcedPauses);

			Press(KeyCode.Space);
			Func<FlatTextButton> button = () => backbone.gameUI.prestigeWindow.GetComponentsInChildren<RankUp>()[0].GetComponentsInChildren<FlatTextButton>().FirstOrDefault();
			Func<string, bool> reads = key => button() != null && button().textWrapper.text.text == SS.Get(key);
			WindowTests.StepUntil(() => reads("rankUpButton"));
			UIInput.Click(button().gameObject);
			WindowTests.StepUntil(() => reads("continue"));
			Assert.Equal(rank + 1, resources.rankNumber);
			UIInput.Click(button().gameObject);
			WindowTests.StepUntil(() => !model.isPaused);
			Assert.Equal(rank + 1, resources.rankNumber);
		} finally {
			backbone.ExitGameAndReturnToMenu();
			WindowTests.StepUntil(() => backbone.gameUI == null && ModelThread.GetThread() != null);
		}
	}

	// A guest's good thought with prestige past the next rank's threshold queues the rank-up
	// pause one rank below the top, and nothing at the top rank.
	[Fact]
	public void NoRankUpPauseAtTheTopRank() {
		Model model = game.Load("Special/sandbox.sav");
		ResourceData resources = model.playerData.resources;
		ObjectData guest = null;
		foreach (int below in new[] { 1, 0 }) {
			game.Do(() => {
				model.dateAndTimeData.forcedPauses.Clear();
				resources.rankNumber = model.gameParameters.maxRank - 1 - below;
				resources.basePrestige = 100000;
				guest = guest ?? model.CreateFree("guest", new Coord(8, 3), 0);
				guest.guest.AddThought(5, "great", "Misc", "tank_small_2_2");
			});
			Ticks(model, 300);
			Assert.Equal(below == 1, model.dateAndTimeData.IsAlreadyRankUpForcePause());
		}
	}

	// A fed juvenile grows into an adult after its growth time; an animal left unfed loses health
	// until it dies, is logged and removed, while one with cannotDie lives on.
	[Fact]
	public void FedAnimalsGrowAndUnfedOnesDie() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectData fish = null, dying = null, kept = null;
		game.Do(() => {
			ObjectData tank = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
			fish = Fish(model, tank);
			for (int day = 0; day < 4; day++) {
				fish.animal.fedAmount = fish.animal.foodReq;
				GameFixture.EndDay(model);
			}
		});
		Assert.Equal(1, fish.animal.stageNumber);

		int messages = model.playerData.logManager.messages.Count;
		game.Do(() => {
			ObjectData tank = model.CreateFree("tank_small_2_2", new Coord(10, 5), 0);
			dying = Fish(model, tank);
			kept = Fish(model, tank);
			kept.animal.cannotDie = true;
			for (int day = 0; day < 60 && dying.inGameWorld; day++) {
				GameFixture.EndDay(model);
			}
		});
		Assert.DoesNotContain(dying, model.objects);
		Assert.Contains(kept, model.objects);
		Assert.Equal(0, kept.animal.GetIntHealth());
		Assert.Contains(model.playerData.logManager.messages.GetRange(messages, model.playerData.logManager.messages.Count - messages), m => m.id == "deathEvent");
	}

	// Two adults in a tank with a filter and an autofeeder given flakes: the feeder feeds them
	// each day and the filtered water keeps them healthy. Breeding stays off without the add-on;
	// with its tag set by the test, the pair breeds: a baby in the tank and a spawn message.
	[Fact]
	public void FedHealthyPairBreedsOnlyWithTheAddOn() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectData tank = null;
		Func<ObjectData[]> animals = () => tank.hosting.GetObjectsHostedOnMe().Where(o => o.animal != null).ToArray();
		game.Do(() => {
			model.playerData.resources.money = 100000;
			tank = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
			Fish(model, tank).animal.Grow();
			Fish(model, tank).animal.Grow();
			GameFixture.Place(model, "filter_basic", new Coord(6, 5), 0);
			GameFixture.Place(model, "autofeeder", new Coord(4, 7), 0);
			model.objects.First(o => o.specId == "autofeeder").autofeeder.SetFoodType("food_flakes");
		});
		for (int day = 0; day < 3; day++) {
			game.Do(() => GameFixture.EndDay(model));
		}
		Assert.All(animals(), fish => Assert.True(fish.animal.fed && fish.animal.GetIntHealth() == 100));
		Assert.Equal(2, animals().Length);
		Assert.DoesNotContain(model.playerData.logManager.messages, m => m.id == "spawnEvent");

		game.Do(() => model.dlcTags = new HashSet<string> { ModInfo.DLCTagFreshwaterFrenzy });
		for (int day = 0; day < 3; day++) {
			game.Do(() => GameFixture.EndDay(model));
		}
		Assert.Equal(3, animals().Length);
		Assert.Contains(model.playerData.logManager.messages, m => m.id == "spawnEvent");
	}

	// A daily grant set for the map is paid at each day's end under its own type; the history
	// keeps the last seven days.
	[Fact]
	public void DailyGrantIsPaidAndSevenDaysAreKept() {
		Model model = game.Load("Special/sandbox.sav");
		int money = model.playerData.resources.money;
		game.Do(() => {
			model.gameParameters.dailyGrant = 250;
			for (int day = 0; day < 9; day++) {
				GameFixture.EndDay(model);
			}
		});
		Assert.Equal(money + 9 * 250, model.playerData.resources.money);
		Assert.Equal(7, model.playerData.resources.GetMoneyHistory().Count);
		Assert.Equal(250, model.playerData.resources.GetMoneyHistory()[5][ResourceData.MoneyType.DailyGrant]);
	}

	// The park opened, guests come in through the entrance and pay; closed, it sends them home.
	[Fact]
	public void GuestsPayAtTheEntranceAndAClosedParkSendsThemHome() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectData entrance = model.GetObjectByTag("entrance");
		ResourceData resources = model.playerData.resources;
		int money = resources.money;
		game.Do(() => entrance.entrance.open = true);
		Ticks(model, 3000);
		ObjectData guest = model.objects.First(o => o.guest != null);
		Assert.True(resources.money > money);
		Assert.True(resources.GetMoneyHistory()[0][ResourceData.MoneyType.EntranceTickets] > 0);

		game.Do(() => entrance.entrance.open = false);
		for (int i = 0; i < 40 && model.objects.Contains(guest); i++) {
			Ticks(model, 100);
		}
		Assert.DoesNotContain(guest, model.objects);
	}

	// At the third rank guests get thirsty (the test makes them so; the model's dice are seeded,
	// as a sandbox seed does, so the litter chance falls alike each run). While the drinks machine
	// asks too much they refuse it; at its first price each buyer takes one can of its twenty and
	// pays. Guests view the clownfish tank for ecology points until it is dirty, and drop their
	// empty cans. A hired aquarist takes a broom and a sponge from the cupboard, sweeps the
	// litter and cleans the tank.
	[Fact]
	public void GuestsViewBuyAndLitterAndStaffSweepAndClean() {
		Model model = game.Load("Special/sandbox.sav");
		ResourceData resources = model.playerData.resources;
		ObjectData tank = null, machine = null, rubbish = null, aquarist = null;
		int price = 0;
		game.Do(() => {
			model.random = new System.Random(16);
			resources.rankNumber = 2;
			tank = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
			Fish(model, tank);
			tank.needsCleaning.viewCount = 19;
			machine = model.CreateFree("vending_drinks", new Coord(10, 5), 0);
			price = model.playerData.values["vending_drinks"];
			model.playerData.values["vending_drinks"] = price * 3;
			model.GetObjectByTag("entrance").entrance.open = true;
		});
		Assert.Equal(20, machine.itemBox.GetContents("drink_can"));
		Func<Func<bool>, bool, bool> until = (done, thirsty) => {
			for (int i = 0; i < 100 && !done(); i++) {
				game.Do(() => {
					foreach (ObjectData guest in model.objects.Where(o => thirsty && o.guest != null && o.guest.currentMoodlet == GuestData.Moodlet.None)) {
						guest.guest.moodlets[GuestData.Moodlet.thirst] = 1;
					}
				});
				Ticks(model, 100);
			}
			return done();
		};
		Assert.True(until(() => model.objects.Any(o => o.guest != null && o.guest.wontBuy.Contains("drink_can")), true));
		Assert.Equal(0, machine.vendingMachine.todaySales);

		game.Do(() => model.playerData.values["vending_drinks"] = price);
		Assert.True(until(() => machine.vendingMachine.todaySales > 0, true));
		Assert.Equal(20 - machine.vendingMachine.todaySales, machine.itemBox.GetContents("drink_can"));
		Assert.True(resources.GetMoneyHistory().Last()[ResourceData.MoneyType.FoodAndDrinkSales] > 0);
		Assert.True(until(() => (rubbish = model.objects.FirstOrDefault(o => o.specId == "rubbish_can")) != null && model.tasking.GetTask(tank, Events.Clean) != null, false));
		Assert.True(resources.points[PointType.Ecology] > 0);
		Assert.NotNull(model.tasking.GetTask(rubbish, Events.Sweep));

		game.Do(() => {
			model.GetObjectByTag("entrance").entrance.open = false;
			model.CreateFree("cleaning_cupboard", new Coord(10, 9), 0);
			aquarist = model.CreateObjectDataOnly("aquarist");
			aquarist.staff.ManualCreate("staff2");
			model.staffManager.HireStaff(aquarist);
		});
		for (int i = 0; i < 100 && (model.objects.Contains(rubbish) || model.tasking.GetTask(tank, Events.Clean) != null); i++) {
			Ticks(model, 100);
		}
		Assert.DoesNotContain(rubbish, model.objects);
		Assert.Null(model.tasking.GetTask(tank, Events.Clean));
		Assert.True(tank.needsCleaning.viewCount < 20);
	}

	static SystemPool Pool(Model model, ObjectData tank) {
		return model.systemManager.poolFromId[model.systemManager.nodeFromId[tank.uid].systemPoolId];
	}

	// A filter placed beside a tank cleans its pool; after its time it breaks, its part of the
	// pool falls and a fix task comes, shown as prevented while no toolbox is to be had. A hired
	// aquarist with the fixing skill takes one from a rack and mends it: the pool is clean again,
	// the aquarist gains experience, and at full experience a level-up message comes.
	[Fact]
	public void FilterBreaksDownAndIsFixedByStaff() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectData tank = null, filter = null;
		game.Do(() => {
			model.playerData.resources.money = 100000;
			tank = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
			GameFixture.Place(model, "filter_basic", new Coord(6, 5), 0);
			filter = model.objects.First(o => o.specId == "filter_basic");
		});
		Assert.Same(tank, filter.hosting.hostObject);
		Ticks(model, 100);
		int clean = Pool(model, tank).mechanical;
		Assert.True(clean > 0);

		game.Do(() => model.tickNumber += DateAndTimeData.TicksInDay * 6);
		Ticks(model, 2000);
		Assert.NotNull(model.tasking.GetTask(filter, Events.FixEquipment).IsPrevented());
		Assert.True(Pool(model, tank).mechanical < clean);

		ObjectData aquarist = null;
		game.Do(() => {
			model.CreateFree("toolbox_rack", new Coord(10, 5), 0);
			aquarist = model.CreateObjectDataOnly("aquarist");
			aquarist.staff.ManualCreate("staff2");
			model.staffManager.HireStaff(aquarist);
		});
		for (int i = 0; i < 300 && model.tasking.GetTask(filter, Events.FixEquipment) != null; i++) {
			Ticks(model, 20);
		}
		Assert.Null(model.tasking.GetTask(filter, Events.FixEquipment));
		Ticks(model, 200);
		Assert.Equal(clean, Pool(model, tank).mechanical);
		Assert.True(aquarist.staff.experience > 0);

		game.Do(() => aquarist.staff.experience = 0.9999f);
		Ticks(model, 100);
		Assert.Contains(model.playerData.logManager.messages, m => m.id == "levelUpStaff" && m.levelUp == aquarist.uid);
	}
}
