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

	// The search field, clicked at its centre and typed into, lists what matches, stickers and
	// all; a category lists only its unlocked specs (blue_tang is locked in the sandbox), and an item
	// clicked arms the place tool with it.
	[Fact]
	public void BuildWindowListsUnlockedItemsAndArmsThePlaceTool() {
		Play();
		UIInput.Click(Build.searchButton.gameObject);
		StepUntil(() => Build.placeButtonGrid.GetComponentsInChildren<TMPro.TMP_InputField>().Length == 1);
		JobsObjectWindowsTests.ClickAt(Build.placeButtonGrid.GetComponentsInChildren<TMPro.TMP_InputField>()[0]);
		Assert.True(TextInput.Type("clown"));
		StepUntil(() => Build.placeButtonGrid.infoButtons.Select(b => b.id).SequenceEqual(new[] { "clownfish" }));
		// Its stickers, filled while the tile waited out of sight, have room once it shows.
		StepUntil(() => Build.placeButtonGrid.infoButtons.First().GetComponentsInChildren<Sticker>().Count(s => s.rectTransform.rect.width > 0) == 6);
		// A filter no item passes, before a word that matches, lists nothing.
		Assert.True(TextInput.Type("\b\b\b\b\brank>99 clown"));
		OnModelThread(() => { });
		Player.Step(10);
		Assert.Empty(Build.placeButtonGrid.infoButtons);
		Assert.True(TextInput.Type("\b\b\b\b\b\b\b\b\b\b\b\b\bclown"));
		StepUntil(() => Build.placeButtonGrid.infoButtons.Select(b => b.id).SequenceEqual(new[] { "clownfish" }));
		Choose("livestockButton", "clownfish");
		Assert.Equal(new[] { "clownfish" }, Build.placeButtonGrid.infoButtons.Select(b => b.id));
		Assert.Same(PlaceTool.instance, Backbone.instance.control.currentTool);
		Assert.Equal("clownfish", PlaceTool.instance.currentSpec.id);
	}

	// A tank clicked onto the floor is charged its cost; a fish clicked onto it is hosted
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

	// With the copy keys bound (as the options' bindings are saved), the tank under the
	// pointer arms the place tool with its spec, unless that spec is locked, and its paint arms the
	// paint tool with its theme.
	[Fact]
	public void CopyKeysArmThePlaceAndPaintTools() {
		Play();
		Choose("tankButton", "tank_large_3_3");
		ObjectData tank = PlaceAt(new Coord(5, 5), "tank_large_3_3");
		Control control = Backbone.instance.control;
		control.SaveKeyCombination(Control.Key.COPY_EXISTING_OBJECT, new KeyCombination(KeyCode.C), false);
		control.SaveKeyCombination(Control.Key.COPY_EXISTING_PAINT, new KeyCombination(KeyCode.V), false);
		Choose("livestockButton", "clownfish");
		UnlockableManager unlocks = model.playerData.unlockableManager;
		string[] unlocked = null;
		OnModelThread(() => {
			unlocked = unlocks.unlockedSpecs.ToArray();
			unlocks.unlockedSpecs.Clear();
		});
		CopyAt(tank, KeyCode.C);
		OnModelThread(() => unlocks.unlockedSpecs.UnionWith(unlocked));
		Player.Step(3);
		Assert.Same(NoTool.instance, control.currentTool);
		CopyAt(tank, KeyCode.C);
		StepUntil(() => control.currentTool == PlaceTool.instance);
		Assert.Same(tank.GetSpec(), PlaceTool.instance.currentSpec);
		CopyAt(tank, KeyCode.V);
		StepUntil(() => control.currentTool == PaintTool.instance);
		Assert.Equal(tank.paintable.theme, typeof(PaintTool).GetField("currentTheme", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PaintTool.instance));
	}

	// Back to no tool (a right click), the pointer on the object until its hover is seen, then
	// the key pressed and released.
	static void CopyAt(ObjectData o, KeyCode key) {
		Click(1);
		StepUntil(() => Backbone.instance.control.currentTool == NoTool.instance);
		PointAt(o);
		StepUntil(() => NoTool.instance.currentlyHovering == o.Get<VisualObject>(Events.GetVisualObject));
		Player.PressKey(key);
		Player.Step();
		Player.ReleaseKey(key);
		Player.Step();
	}

	// The move tool leaves the wall and picks the tank up, and the carry tool drops it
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

	// The delete tool sells a tank for the refund its hover shows; a tank with a fish in
	// it, with its contents, only once the player confirms; the wall is never sold.
	[Fact]
	public void DeletedObjectIsSoldForTheRefundShown() {
		ObjectData tank = Play(true);
		Choose("livestockButton", "clownfish");
		PointAt(tank);
		Click();
		StepUntil(() => model.GetObjectBySpecId("clownfish") != null);
		ObjectData fish = model.GetObjectBySpecId("clownfish");
		Choose("tankButton", "tank_large_3_3");
		ObjectData large = PlaceAt(new Coord(11, 6), "tank_large_3_3");
		int walls = model.objects.Count(o => o.wall != null);
		UIInput.Click(Build.deleteTool.gameObject);
		Player.Step();
		PointAt(new Vector3(0, 0.5f, 9));
		Click();
		Sell(large, "sellForX", false);
		Sell(tank, "sellAndContentsForX", true);
		Assert.False(fish.isAlive);
		Assert.Equal(walls, model.objects.Count(o => o.wall != null));
	}

	// The object hovered until its refund is shown and clicked (and confirmed in the dialog that
	// asks first); it is gone once the money has risen by the refund shown.
	void Sell(ObjectData o, string text, bool asked) {
		int money = model.playerData.resources.money;
		PointAt(o);
		Tooltip tooltip = Backbone.instance.gameUI.tooltip;
		StepUntil(() => DeleteTool.instance.currentlyHovering == o.Get<VisualObject>(Events.GetVisualObject) && tooltip.gameObject.activeSelf);
		string shown = tooltip.GetComponentsInChildren<TMPro.TMP_Text>(true).Single().text;
		Click();
		if (asked) {
			StepUntil(() => Backbone.instance.gameUI.dialog != null);
			Assert.True(o.isAlive);
			FlatTextButton confirm = Backbone.instance.gameUI.dialog.GetComponentsInChildren<FlatTextButton>().Single(b => b.textWrapper.text.text == SS.Get("confirmSell"));
			UIInput.Click(confirm.gameObject);
		}
		StepUntil(() => !o.isAlive && shown == SS.Get(text, Utility.GetMoneyString(model.playerData.resources.money - money)));
	}
}
