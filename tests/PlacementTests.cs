using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Placing on the sandbox map (floor m 1..16, n 1..12 inside walls) through the model's own
// placement, as the place tool sends it to the model thread.
[Collection("Engine")]
public class PlacementTests {
	const string Tank = "tank_small_2_2";
	readonly GameFixture game;

	public PlacementTests(GameFixture game) {
		this.game = game;
	}

	static HashSet<Coord> CellsOf(Model model, ObjectData o) {
		HashSet<Coord> cells = new HashSet<Coord>();
		foreach (Coord c in Coord.Between(new Coord(0, 0), new Coord(17, 13))) {
			if (model.GetImmobileObjectAtCoord(c) == o) {
				cells.Add(c);
			}
		}
		return cells;
	}

	// The tank is charged its cost as building money, and turned 90 degrees it takes the cells its
	// map turns to as the engine's Y rotation turns it (the ghost and the model stand on those).
	[Fact]
	public void TankOnFreeFloorIsChargedAndTakesItsFootprintTurnedAsTheEngineTurns() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectSpec spec = Backbone.instance.store.allObjectSpecs[Tank];
		Coord at = new Coord(4, 5);
		int cost = 0;
		ObjectData tank = null;
		game.Do(() => {
			cost = model.costData.GetCost(spec, null);
			model.playerData.resources.money = cost + 100;
			GameFixture.Place(model, Tank, at, 90);
			tank = model.GetObjectBySpecId(Tank);
		});

		Assert.NotNull(tank);
		Assert.True(cost > 0);
		Assert.Equal(100, model.playerData.resources.money);
		Assert.Equal(-cost, model.playerData.resources.moneyHistoryByType.Last()[ResourceData.MoneyType.Building]);
		HashSet<Coord> turned = new HashSet<Coord>(spec.map.GetCoords(0, 'x').Select(c => at + new Coord(Quaternion.Euler(0, 90, 0) * c.ToVector())));
		Assert.Equal(4, turned.Count);
		Assert.Equal(turned, CellsOf(model, tank));
	}

	// Over the west wall nothing is built, and on free floor nothing is built without the money;
	// either way the money stays.
	[Fact]
	public void TankIsRefusedOverAWallOrWithoutTheMoney() {
		Model model = game.Load("Special/sandbox.sav");
		int cost = model.costData.GetCost(Backbone.instance.store.allObjectSpecs[Tank], null);
		game.Do(() => {
			model.playerData.resources.money = cost * 2;
			GameFixture.Place(model, Tank, new Coord(0, 5), 0);
		});
		Assert.Null(model.GetObjectBySpecId(Tank));
		Assert.Equal(cost * 2, model.playerData.resources.money);

		game.Do(() => {
			model.playerData.resources.money = cost - 1;
			GameFixture.Place(model, Tank, new Coord(4, 5), 0);
		});
		Assert.Null(model.GetObjectBySpecId(Tank));
		Assert.Equal(cost - 1, model.playerData.resources.money);
	}

	// An attraction on the ground draws guests from the free floor within its range in side steps,
	// counted around what blocks the way: from (1,1) in the corner with a wall put at (1,2), range 2
	// reaches (2,2) but not (1,3), which is 4 steps round the wall.
	[Fact]
	public void FlatAttractionReachesFloorWithinRangeStepsAroundWalls() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectSpec flat = new ObjectSpec { id = "flatAttraction" };
		flat.map = new MapSpec { map = "o" };
		flat.map.Load(flat);
		flat.attraction = new AttractionSpec { isFlat = true, range = 2 };
		flat.attraction.Load(flat);
		List<Coord> reached = null;
		game.Do(() => {
			model.CreateFree("wall", new Coord(1, 2), 0);
			reached = flat.Get<Coord, int, Model, IEnumerable<CoordHeight>>(Events.GetHighlightCoords, new Coord(1, 1), 0, model).Select(ch => ch.coord).ToList();
		});

		Assert.Equal(new HashSet<Coord> { new Coord(1, 1), new Coord(2, 1), new Coord(3, 1), new Coord(2, 2) }, new HashSet<Coord>(reached));
		Assert.Equal(4, reached.Count);
	}

	// An attraction used from one side draws guests from there out over the floor within its
	// range: the drinks machine at (10,3) is used from (10,4) and draws from (10,9), 6 steps
	// away, but not from (10,10).
	[Fact]
	public void AttractionUsedFromOneSideReachesFloorWithinRangeFromThatSide() {
		Model model = game.Load("Special/sandbox.sav");
		ObjectSpec machine = Backbone.instance.store.allObjectSpecs["vending_drinks"];
		List<Coord> reached = null;
		game.Do(() => {
			reached = machine.Get<Coord, int, Model, IEnumerable<CoordHeight>>(Events.GetHighlightCoords, new Coord(10, 3), 0, model).Select(ch => ch.coord).ToList();
		});

		Assert.Contains(new Coord(10, 4), reached);
		Assert.Contains(new Coord(10, 9), reached);
		Assert.DoesNotContain(new Coord(10, 10), reached);
		Assert.DoesNotContain(new Coord(10, 3), reached);
	}
}
