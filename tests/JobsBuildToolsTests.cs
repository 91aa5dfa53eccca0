using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The build tools picked as the build window, zone screen or pump window picks them
// and driven with the pointer over the map, as a player does, on the first campaign map.
[Collection("Engine")]
public class JobsBuildToolsTests : IClassFixture<JobsBuildToolsTests.Game> {
	// One game serves every job here (each on its own part of the map), ended after the last; it is
	// started again when another test has left it.
	public class Game : IDisposable {
		internal Backbone backbone;
		internal Model model;
		internal string user;

		public void Dispose() {
			if (backbone != null && Backbone.instance == backbone) {
				WindowTests.EndGame(user);
			}
		}
	}

	readonly Game game;

	public JobsBuildToolsTests(Game game) {
		this.game = game;
	}

	void Run(Action<Backbone, Model> job) {
		if (game.backbone == null || Backbone.instance != game.backbone || ModelThread.model != game.model || ModelThread.inMenu) {
			game.backbone = WindowTests.StartGame(out game.model, out game.user);
			WindowTests.StepUntil(() => !ModelThread.inMenu);
		}
		Backbone backbone = game.backbone;
		backbone.control.currentTool = NoTool.instance;
		backbone.gameUI.buildWindow.DeselectAllTools();
		// Windows left open would take the pointer from the map.
		backbone.gameUI.windowManager.CloseAllWindows();
		// Paused, so the money counted around a build changes by what it costs alone.
		ModelThread.Do(() => ModelThread.SetPaused(true));
		Player.Step(90);
		Model model = game.model;
		job(backbone, model);
	}

	// The partition tool reads tile corners half a cell off the cell centres.
	static Vector2 Pixel(Coord c, float y, float corner = 0) {
		Vector3 v = Backbone.instance.worldCamera.cameraInstance.WorldToViewportPoint(c.ToVector() + new Vector3(corner, y, corner));
		return new Vector2(v.x * Screen.width, v.y * Screen.height);
	}

	// The pointer over the cell at that height (the fill-in tool reads it on top of the walls).
	static void Point(Coord c, float y = 0, float corner = 0) {
		Vector2 p = Pixel(c, y, corner);
		Player.MovePointer(p.x, p.y);
		Player.Step();
	}

	static void Press(int button) {
		Player.PressMouseButton(button);
		Player.Step();
		Player.ReleaseMouseButton(button);
		Player.Step(5);
	}

	// Runs on the model thread and waits for it, stepping frames meanwhile.
	static void OnModel(Action action) {
		bool done = false;
		ModelThread.Do(() => {
			action();
			done = true;
		});
		WindowTests.StepUntil(() => done);
	}

	static void Drag(Coord from, Coord to, float y = 0, float corner = 0) {
		// Hovered first, as a player does: the zone tool picks adding or removing while hovering.
		Point(from, y, corner);
		Player.Step(5);
		Player.PressMouseButton(0);
		Player.Step();
		Point(to, y, corner);
		Point(to, y, corner);
		Player.ReleaseMouseButton(0);
		Player.Step(2);
	}

	static void Click(Component c) {
		Assert.True(UIInput.Click(c.gameObject));
		Player.Step();
	}

	// Read while the model thread runs: a set changed meanwhile counts as not yet there.
	static int Count(Model model, string spec) {
		try {
			return model.objects.Count(o => o.specId == spec);
		} catch (InvalidOperationException) {
			return -1;
		}
	}

	// Expand dug from the east wall (m 15) out to m 16 charges the tile cost for the two walls
	// removed and the two cells dug, and rings the new floor with walls; with the floor fixed the
	// button refuses the tool.
	[Fact]
	public void ExpandDigsNewFloorAndCharges() {
		Run((backbone, model) => {
			Click(backbone.gameUI.buildWindow.expandTool);
			Assert.Same(CarveTool.instance, backbone.control.currentTool);
			int tiles = Count(model, "tile");
			int money = model.playerData.resources.money;
			Drag(new Coord(15, 3), new Coord(16, 4));
			WindowTests.StepUntil(() => model.GetImmobileObjectAtCoord(new Coord(15, 4)) == null);
			Assert.Equal(tiles + 8, Count(model, "tile"));
			Assert.Equal(money - 4 * model.costData.GetCost("tile"), model.playerData.resources.money);
			Assert.True(model.IsFloor(new Coord(16, 4)));
			Assert.NotNull(model.GetImmobileObjectAtCoord(new Coord(17, 4)).wall);

			Click(backbone.gameUI.buildWindow.expandTool);
			model.gameParameters.fixedFloorspace = true;
			Click(backbone.gameUI.buildWindow.fillInTool);
			model.gameParameters.fixedFloorspace = false;
			Assert.Same(NoTool.instance, backbone.control.currentTool);
		});
	}

	// Fill-in (pointed at on top of the walls) turns two floor cells into walls at the wall cost each.
	[Fact]
	public void FillInWallsOverFloorAndCharges() {
		Run((backbone, model) => {
			Click(backbone.gameUI.buildWindow.fillInTool);
			Assert.Same(WallTool.instance, backbone.control.currentTool);
			int money = model.playerData.resources.money;
			Drag(new Coord(12, 8), new Coord(12, 9), 1);
			WindowTests.StepUntil(() => model.GetImmobileObjectAtCoord(new Coord(12, 9)) != null);
			Assert.NotNull(model.GetImmobileObjectAtCoord(new Coord(12, 8)).wall);
			Assert.Equal(money - 2 * model.costData.GetCost("wall"), model.playerData.resources.money);
		});
	}

	// Four corners along n give three partitions, paid together.
	[Fact]
	public void PartitionsAlongEdgesAreChargedAndABlockedEdgeRefusesAll() {
		Run((backbone, model) => {
			Click(backbone.gameUI.buildWindow.wallTool);
			Assert.Same(PartitionTool.instance, backbone.control.currentTool);
			int money = model.playerData.resources.money;
			Drag(new Coord(2, 2), new Coord(2, 5), 0, 0.5f);
			WindowTests.StepUntil(() => Count(model, "partition") == 3);
			Assert.Equal(money - 3 * model.costData.GetCost("partition"), model.playerData.resources.money);
			// Out through the south wall: nothing is built.
			Drag(new Coord(4, 3), new Coord(4, -1), 0, 0.5f);
			Player.Step(20);
			Assert.Equal(3, Count(model, "partition"));
		});
	}

	// A line of three platforms, each charged as it is placed, then stairs beside them.
	[Fact]
	public void PlatformsAndStairsAreBuiltAndCharged() {
		Run((backbone, model) => {
			Click(backbone.gameUI.buildWindow.platformTool);
			Assert.Same(PlatformTool.instance, backbone.control.currentTool);
			int money = model.playerData.resources.money;
			Drag(new Coord(2, 8), new Coord(4, 8));
			WindowTests.StepUntil(() => Count(model, "platform") == 3);
			Assert.Equal(money - 3 * model.costData.GetCost("platform"), model.playerData.resources.money);

			Click(backbone.gameUI.buildWindow.stairsTool);
			Assert.Same(StairsTool.instance, backbone.control.currentTool);
			Drag(new Coord(5, 8), new Coord(5, 8));
			WindowTests.StepUntil(() => Count(model, "platform_stairs") > 0);
		});
	}

	// With no tool a right click on the tank opens nothing and a left click opens its window.
	[Fact]
	public void NoToolClickOpensTheObjectsWindow() {
		Run((backbone, model) => {
			ObjectData tank = null;
			OnModel(() => {
				model.playerData.resources.money += 100000;
				GameFixture.Place(model, "tank_small_2_2", new Coord(8, 4), 0);
				tank = model.GetObjectBySpecId("tank_small_2_2");
			});
			Player.Step(30);
			Assert.Same(tank.Get<VisualObject>(Events.GetVisualObject), backbone.control.RayCastForVisualObject(Pixel(new Coord(8, 4), 0.5f)));
			Point(new Coord(8, 4), 0.5f);
			Press(1);
			Assert.Null(backbone.gameUI.windowManager.GetObjectWindowAssociatedWithObject(tank));
			Press(0);
			WindowTests.StepUntil(() => backbone.gameUI.windowManager.GetObjectWindowAssociatedWithObject(tank) != null);
		});
	}

	static ObjectData PlaceOnModel(Model model, string spec, Coord at) {
		ObjectData placed = null;
		OnModel(() => {
			model.playerData.resources.money += 100000;
			GameFixture.Place(model, spec, at, 0);
			placed = model.objects.LastOrDefault(o => o.specId == spec);
		});
		Assert.NotNull(placed);
		Player.Step(30);
		return placed;
	}

	// The theme picked with its button in the build grid's scenery category, then a click on
	// the tank and a drag over the floor paint them, free of charge, and the themed texture is found.
	[Fact]
	public void PaintToolPaintsTheClickedObjectAndTheDraggedFloor() {
		Run((backbone, model) => {
			ObjectData tank = PlaceOnModel(model, "tank_large_3_3", new Coord(5, 3));
			BuildWindow build = backbone.gameUI.buildWindow;
			int exceptions = LogSink.ExceptionCount;
			Click((Component)typeof(BuildWindow).GetField("scenaryButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(build));
			WindowTests.StepUntil(() => build.placeButtonGrid.infoButtons.Any(b => b.id == "paint_theme_2" && b.gameObject.activeInHierarchy));
			Click(build.placeButtonGrid.infoButtons.Single(b => b.id == "paint_theme_2"));
			Assert.Same(PaintTool.instance, backbone.control.currentTool);
			int money = model.playerData.resources.money;
			Point(tank.immobile.coord, 0.5f);
			Press(0);
			WindowTests.StepUntil(() => tank.paintable.theme == "theme_2");
			// A drag started on the floor paints every tile of the rectangle.
			Drag(new Coord(0, 10), new Coord(1, 11));
			WindowTests.StepUntil(() => new[] { new Coord(0, 10), new Coord(0, 11), new Coord(1, 10), new Coord(1, 11) }.All(c => model.floorObjectByCoord[c].paintable.theme == "theme_2"));
			Player.Step(10);
			Assert.Equal(money, model.playerData.resources.money);
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		});
	}

	// A pump placed beside two tanks gets the pipe tool; a click on each tank connects it and
	// their water pools become one. Right-clicking a tank in the pump's window disconnects it.
	[Fact]
	public void PumpConnectsTanksIntoOnePoolAndDisconnectsFromItsWindow() {
		Run((backbone, model) => {
			ObjectData tankA = PlaceOnModel(model, "tank_small_2_2", new Coord(10, 4));
			ObjectData pump = PlaceOnModel(model, "pump", new Coord(12, 2));
			Assert.Same(PipeConnectorTool.instance, backbone.control.currentTool);
			Point(tankA.immobile.coord, 0.5f);
			Press(0);
			WindowTests.StepUntil(() => pump.pump.connectedToUID.Contains(tankA.uid));
			SystemManager systems = model.systemManager;
			Assert.Same(systems.nodeFromId[tankA.uid].systemPool, systems.nodeFromId[pump.uid].systemPool);

			// The pump's window, opened by a click on the pump with no tool (a placeholder with volume
			// stands over its tile): an empty slot arms the tool for the next tank.
			ObjectData tankB = PlaceOnModel(model, "tank_small_2_2", new Coord(13, 5));
			backbone.control.currentTool = NoTool.instance;
			Point(pump.immobile.coord, 0.5f);
			Press(0);
			Func<ObjectWindow> opened = () => backbone.gameUI.windowManager.GetComponentsInChildren<ObjectWindow>().FirstOrDefault(w => w.currentObject == pump);
			WindowTests.StepUntil(() => opened() != null);
			ObjectWindow window = opened();
			WindowComponents.ConnectTo section = window.GetComponentsInChildren<WindowComponents.ConnectTo>(true).Single();
			Func<ObjectButton[]> slots = () => section.GetComponentsInChildren<ObjectButton>();
			WindowTests.StepUntil(() => slots().Length == 4);
			Click(slots()[1]);
			Assert.Same(PipeConnectorTool.instance, backbone.control.currentTool);
			Point(tankB.immobile.coord, 0.5f);
			Press(0);
			WindowTests.StepUntil(() => pump.pump.connectedToUID.Contains(tankB.uid));
			Assert.Same(systems.nodeFromId[tankA.uid].systemPool, systems.nodeFromId[tankB.uid].systemPool);

			Player.Step(10);
			Assert.True(UIInput.Click(slots()[1].gameObject, UnityEngine.EventSystems.PointerEventData.InputButton.Right));
			WindowTests.StepUntil(() => !pump.pump.connectedToUID.Contains(tankB.uid) && systems.nodeFromId[tankA.uid].systemPool != systems.nodeFromId[tankB.uid].systemPool);
		});
	}

	// In the zone screen (opened with the zone tool, as the staff window's zone button does)
	// the create row makes an editable zone, a drag paints tiles in and one started on its tiles
	// takes them out, and a zone that is not editable ignores drags.
	[Fact]
	public void ZoneToolCreatesAZoneAndPaintsItsTiles() {
		Run((backbone, model) => {
			ZoneManager zones = model.playerData.zoneManager;
			int before = zones.zones.Count;
			backbone.control.currentTool = ZoneTool.instance;
			// The create row is the last.
			Func<FlatTextToggleInputButton[]> rows = () => backbone.gameUI.zoneUI.GetComponentsInChildren<FlatTextToggleInputButton>();
			WindowTests.StepUntil(() => rows().Length > 0);
			Click(rows().Last());
			WindowTests.StepUntil(() => zones.zones.Count == before + 1);
			Zone zone = zones.zones.Values.Last();
			Player.Step(30);
			Drag(new Coord(9, 7), new Coord(10, 9));
			WindowTests.StepUntil(() => zone.coords.Count == 6);
			// Started on a tile of the zone, a drag takes tiles out.
			Drag(new Coord(9, 7), new Coord(9, 9));
			WindowTests.StepUntil(() => zone.coords.Count == 3);

			zone.isEditable = false;
			Drag(new Coord(11, 7), new Coord(11, 9));
			Player.Step(20);
			Assert.Equal(3, zone.coords.Count);
			zone.isEditable = true;
		});
	}

	// The zone button in a hired aquarist's window opens the zone screen for that staff; a
	// new zone row's assign cell moves the aquarist into it, its rename button and typing rename it,
	// and its delete button removes it and sends the aquarist back to the default zone.
	[Fact]
	public void ZoneScreenAssignsStaffRenamesAndDeletesAZone() {
		Run((backbone, model) => {
			ObjectData aquarist = null;
			OnModel(() => {
				aquarist = model.CreateObjectDataOnly("aquarist");
				aquarist.staff.ManualCreate("staff1");
				model.staffManager.HireStaff(aquarist);
			});
			ObjectWindow window = backbone.gameUI.windowManager.OpenWindow(aquarist);
			WindowTests.StepUntil(() => window.GetComponentsInChildren<ZoneButton>().Length == 1);
			Player.Step(10);
			Click(window.GetComponentsInChildren<ZoneButton>().Single());
			Assert.Same(ZoneTool.instance, backbone.control.currentTool);
			ZoneManager zones = model.playerData.zoneManager;
			int before = zones.zones.Count;
			Func<ZoneToggle[]> rows = () => backbone.gameUI.zoneUI.GetComponentsInChildren<ZoneToggle>();
			WindowTests.StepUntil(() => rows().Length > 0);
			int count = rows().Length;
			Click(rows().Last().GetComponentsInChildren<FlatTextToggleInputButton>().Single());
			WindowTests.StepUntil(() => zones.zones.Count == before + 1 && rows().Length == count + 1);
			Zone zone = zones.zones.Values.Last();
			// The new row comes just above the create row, with only the assign cell in its grid.
			ZoneToggle row = rows()[count - 1];
			WindowTests.StepUntil(() => row.GetComponentsInChildren<ObjectButton>().Length == 1);
			Click(row.GetComponentsInChildren<ObjectButton>().Single());
			WindowTests.StepUntil(() => aquarist.staff.currentZone == zone.uid);

			FlatImageButton[] buttons = row.GetComponentsInChildren<FlatImageButton>();
			Click(buttons[1]);
			Assert.True(TextInput.Type(new string('\b', 30) + "Tanks\n"));
			WindowTests.StepUntil(() => zone.name == "Tanks");

			Click(buttons[0]);
			WindowTests.StepUntil(() => !zones.zones.ContainsKey(zone.uid));
			Assert.Equal(zones.defaultZoneUID, aquarist.staff.currentZone);
		});
	}
}
