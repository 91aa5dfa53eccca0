using System;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

// The build window and the placing tools in a started sandbox game (floor m 1..16, n 1..12, money
// 10000): buttons clicked, the pointer moved over the floor and clicked, as a player does, while
// the model thread runs.
[Collection("Engine")]
public class JobsBuildTests : IDisposable {
	const string Tank = "tank_small_2_2";
	readonly GameFixture game;
	Model model;

	public JobsBuildTests(GameFixture game) {
		this.game = game;
	}

	// Back to the menu the game's own way, where the next test starts from. The tool is dropped
	// first, as Escape does, so what its deselection sends the model thread meets this model.
	public void Dispose() {
		if (Backbone.instance != null && Backbone.instance.gameUI != null) {
			Backbone.instance.control.currentTool = NoTool.instance;
			OnModelThread(() => { });
			Backbone.instance.ExitGameAndReturnToMenu();
			StepUntil(() => Backbone.instance.gameUI == null && ModelThread.GetThread() != null);
		}
	}

	static void StepUntil(Func<bool> done) {
		// The model thread may be changing what is read here; such a read counts as not yet.
		Func<bool> now = () => {
			try {
				return done();
			} catch (InvalidOperationException) {
				return false;
			}
		};
		for (int i = 0; i < 3000 && !now(); i++) {
			Player.Step();
			System.Threading.Thread.Sleep(1);
		}
		Assert.True(now());
	}

	static void OnModelThread(Action action) {
		bool done = false;
		ModelThread.Do(() => {
			action();
			done = true;
		});
		StepUntil(() => done);
	}

	static BuildWindow Build {
		get { return Backbone.instance.gameUI.buildWindow; }
	}

	// The sandbox as the menu starts it; the map's tank (its VO there) if one is asked for.
	ObjectData Play(bool withTank = false) {
		GameFixture.Wipe();
		Backbone backbone = game.Start();
		model = Model.Load(GameFixture.DataPath + "Maps/Special/sandbox.sav", true, true);
		model.gameParameters.difficulty = SandBox.normal.id;
		backbone.Load(model);
		StepUntil(() => backbone.gameUI != null && model.assignedToScene);
		// The camera's opening move settles.
		int frames = 0;
		StepUntil(() => ++frames > 60);
		if (!withTank) {
			return null;
		}
		Choose("tankButton", Tank);
		return PlaceAt(new Coord(5, 5), Tank);
	}

	// A category of the build window opened and an item of its grid clicked.
	static void Choose(string category, string specId) {
		UIInput.Click(((Component)typeof(BuildWindow).GetField(category, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Build)).gameObject);
		StepUntil(() => Build.placeButtonGrid.infoButtons.Any(b => b.id == specId && b.gameObject.activeInHierarchy));
		UIInput.Click(Build.placeButtonGrid.infoButtons.Single(b => b.id == specId).gameObject);
		Player.Step();
	}

	ObjectData PlaceAt(Coord c, string specId) {
		PointAt(c.ToVector());
		Click();
		ObjectData o = null;
		StepUntil(() => (o = model.GetObjectBySpecId(specId)) != null && o.Get<VisualObject>(Events.GetVisualObject) != null && o.Get<VisualObject>(Events.GetVisualObject).boxCollider.enabled);
		return o;
	}

	static void PointAt(Vector3 world) {
		Vector3 v = Backbone.instance.worldCamera.cameraInstance.WorldToViewportPoint(world);
		Player.MovePointer(v.x * Screen.width, v.y * Screen.height);
		Player.Step(3);
	}

	// The pointer on the middle of the object's collider, where a player sees it.
	static void PointAt(ObjectData o) {
		VisualObject vo = o.Get<VisualObject>(Events.GetVisualObject);
		PointAt(vo.transform.TransformPoint(vo.boxCollider.center));
	}

	static void Click(int button = 0) {
		Player.PressMouseButton(button);
		Player.Step();
		Player.ReleaseMouseButton(button);
		Player.Step(3);
	}

	static string Notification() {
		return (string)typeof(NotificationBox).GetField("currentText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Backbone.instance.gameUI.notificationBox);
	}

	// Job 6: a category lists only its unlocked specs (blue_tang is locked in the sandbox), and an
	// item clicked arms the place tool with it.
	[Fact]
	public void BuildWindowListsUnlockedItemsAndArmsThePlaceTool() {
		Play();
		Choose("livestockButton", "clownfish");
		Assert.Equal(new[] { "clownfish" }, Build.placeButtonGrid.infoButtons.Select(b => b.id));
		Assert.Same(PlaceTool.instance, Backbone.instance.control.currentTool);
		Assert.Equal("clownfish", PlaceTool.instance.currentSpec.id);
	}

	// Job 7: a tank clicked onto the floor is charged its cost; a fish clicked onto it is hosted
	// there; over the wall or without the money nothing is built and the reason is shown.
	[Fact]
	public void PlacedObjectsAreChargedAndRefusedWithTheirReason() {
		ObjectData tank = Play(true);
		Assert.Equal(new Coord(5, 5), tank.immobile.coord);
		Assert.Equal(10000 - model.costData.GetCost(tank), model.playerData.resources.money);

		Choose("livestockButton", "clownfish");
		PointAt(tank);
		Click();
		StepUntil(() => model.GetObjectBySpecId("clownfish") != null);
		Assert.Same(tank, model.GetObjectBySpecId("clownfish").hosting.hostObject);

		Choose("tankButton", Tank);
		PointAt(new Vector3(0, 0, 9));
		Click();
		StepUntil(() => Notification() == SS.Get("invalidLocation"));
		OnModelThread(() => model.playerData.resources.money = 10);
		PointAt(new Vector3(10, 0, 8));
		Click();
		StepUntil(() => Notification() == SS.Get("notEnoughMoney"));
		Assert.Single(model.objects.Where(o => o.tank != null));
	}

	// Job 9: the move tool leaves the wall and picks the tank up, and the carry tool drops it
	// elsewhere at no cost; a drop over the wall is refused.
	[Fact]
	public void MovedObjectChangesPlaceAtNoCost() {
		ObjectData tank = Play(true);
		int money = model.playerData.resources.money;
		UIInput.Click(Build.moveTool.gameObject);
		PointAt(new Vector3(0, 0.5f, 9));
		Click();
		int frames = 0;
		StepUntil(() => ++frames > 30);
		Assert.Same(MoveTool.instance, Backbone.instance.control.currentTool);
		PointAt(tank);
		Click();
		StepUntil(() => Backbone.instance.control.currentTool == CarryTool.instance);
		PointAt(new Vector3(0, 0, 9));
		Click();
		StepUntil(() => Notification() == SS.Get("invalidLocation"));
		PointAt(new Vector3(10, 0, 8));
		Click();
		StepUntil(() => tank.inGameWorld && tank.immobile.coord == new Coord(10, 8));
		Assert.Equal(money, model.playerData.resources.money);
	}

	// Job 10: the delete tool sells the tank for the refund its hover shows; the wall is never
	// sold.
	[Fact]
	public void DeletedObjectIsSoldForTheRefundShown() {
		ObjectData tank = Play(true);
		int money = model.playerData.resources.money;
		int walls = model.objects.Count(o => o.wall != null);
		UIInput.Click(Build.deleteTool.gameObject);
		Player.Step();
		PointAt(new Vector3(0, 0.5f, 9));
		Click();
		PointAt(tank);
		TMPro.TMP_Text tooltip = Backbone.instance.gameUI.tooltip.GetComponentsInChildren<TMPro.TMP_Text>(true).Single();
		StepUntil(() => Backbone.instance.gameUI.tooltip.gameObject.activeSelf);
		string shown = tooltip.text;
		Click();
		StepUntil(() => !tank.isAlive && model.playerData.resources.money > money);
		Assert.Equal(SS.Get("sellForX", Utility.GetMoneyString(model.playerData.resources.money - money)), shown);
		Assert.Equal(walls, model.objects.Count(o => o.wall != null));
	}
}
