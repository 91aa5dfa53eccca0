using System.Collections.Generic;
using Xunit;

// The game clock through Model.Update on the sandbox map, and what the end of a day does.
[Collection("Engine")]
public class DayTests {
	readonly GameFixture game;

	public DayTests(GameFixture game) {
		this.game = game;
	}

	// The day ends on its last tick, not before, firing home time, the summary, the new day and the
	// opening once each and in that order; the next day starts at tick 0.
	[Fact]
	public void DayEndsOnceAtItsLastTickInOrder() {
		Model model = game.Load("Special/sandbox.sav");
		List<string> fired = new List<string>();
		game.Do(() => {
			model.dateAndTimeData.OnHomeTime += () => fired.Add("homeTime");
			model.dateAndTimeData.OnPreDaySummary += () => fired.Add("summary");
			model.dateAndTimeData.OnNewDay += () => fired.Add("newDay");
			model.dateAndTimeData.OnOpenDoors += () => fired.Add("openDoors");
			model.dayTick.timeTickNumber = DateAndTimeData.TicksInDay - 2;
			model.Update();
		});
		Assert.Empty(fired);
		Assert.Equal(0, model.dayTick.dayNumber);

		game.Do(model.Update);
		Assert.Equal(new[] { "homeTime", "summary", "newDay", "openDoors" }, fired);
		Assert.Equal(1, model.dayTick.dayNumber);
		Assert.Equal(0, model.dayTick.timeTickNumber);
	}

	// A purchase is recorded under its money type in the day it was made; a new day starts a new
	// record and leaves the last one as it was.
	[Fact]
	public void MoneyIsRecordedByTypeForTheDayItChanges() {
		Model model = game.Load("Special/sandbox.sav");
		const string tank = "tank_small_2_2";
		int cost = model.costData.GetCost(Backbone.instance.store.allObjectSpecs[tank], null);
		game.Do(() => {
			model.playerData.resources.money = cost * 3;
			GameFixture.Place(model, tank, new Coord(4, 5), 0);
			GameFixture.EndDay(model);
			GameFixture.Place(model, tank, new Coord(10, 5), 0);
			GameFixture.Place(model, tank, new Coord(4, 9), 0);
		});

		List<AutoPrimitiveDictionary<ResourceData.MoneyType, int>> history = model.playerData.resources.GetMoneyHistory();
		Assert.Equal(2, history.Count);
		Assert.Equal(-cost, history[0][ResourceData.MoneyType.Building]);
		Assert.Equal(-2 * cost, history[1][ResourceData.MoneyType.Building]);
	}

	// Two clownfish in one tank, one fed each day and one never: a new arrival's first day is free,
	// and at the end of the next the unfed one has gone a day hungry and is less healthy.
	[Fact]
	public void UnfedFishGoesHungryAndLosesHealthAtTheDaysEnd() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectData fed = null, unfed = null;
		game.Do(() => {
			ObjectData tank = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
			fed = model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["clownfish"], true);
			unfed = model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["clownfish"], true);
			fed.animal.fedAmount = fed.animal.foodReq;
			GameFixture.EndDay(model);
		});
		Assert.Equal(0, unfed.animal.daysWithoutBeingFed);
		Assert.Equal(fed.animal.GetIntHealth(), unfed.animal.GetIntHealth());

		game.Do(() => {
			fed.animal.fedAmount = fed.animal.foodReq;
			GameFixture.EndDay(model);
		});
		Assert.Equal(0, fed.animal.daysWithoutBeingFed);
		Assert.Equal(1, unfed.animal.daysWithoutBeingFed);
		Assert.True(unfed.animal.GetIntHealth() < fed.animal.GetIntHealth());
	}
}
