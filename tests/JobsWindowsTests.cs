using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

// The in-game windows opened as the game bar or a click on an object opens them,
// and their buttons clicked as a player clicks them, while the model thread runs.
[Collection("Engine")]
public class JobsWindowsTests {
	static void Step(Func<bool> done) {
		WindowTests.StepUntil(done);
	}

	internal static void Run(string map, Action<Backbone, Model> job) {
		Backbone backbone = WindowTests.StartGame(out Model model, out string user, map);
		try {
			job(backbone, model);
		} finally {
			WindowTests.EndGame(user);
		}
	}

	// The button whose click runs that method, as the player finds it by its picture or label.
	static BasicButton ButtonFor(Component under, string method) {
		FieldInfo click = typeof(BasicButton).GetField("LeftClick", BindingFlags.Instance | BindingFlags.NonPublic);
		return under.GetComponentsInChildren<BasicButton>().First(b => click.GetValue(b) is Delegate d && d.GetInvocationList().Any(i => i.Method.Name == method));
	}

	static void Click(Component under, string method, string text = null) {
		BasicButton button = method != null ? ButtonFor(under, method) : under.GetComponentsInChildren<FlatTextButton>().First(b => b.textWrapper.text.text == text);
		Assert.True(UIInput.Click(button.gameObject));
		Player.Step();
	}

	// The entrance opens and closes from its window; a locked entrance stays shut.
	[Fact]
	public void EntranceWindowOpensAndLockedEntranceRefuses() {
		Run("first_steps", (backbone, model) => {
			EntranceData entrance = model.GetObjectByTag("entrance").entrance;
			ObjectWindow window = backbone.gameUI.windowManager.OpenWindow(entrance.o);
			Step(() => window.GetComponentsInChildren<WindowComponents.Entrance>().Length == 1);
			bool open = entrance.open;
			Click(window, "ToggleEntranceState");
			Step(() => entrance.open != open);
			ModelThread.Do(() => entrance.lockedClosed = true);
			Click(window, "ToggleEntranceState");
			Step(() => Notified(backbone, "cannotOpenEntranceUntilFurtherObjectivesAreComplete"));
			Assert.NotEqual(open, entrance.open);
		});
	}

	// The vending machine's window raises its price and lowers it down to the minimum,
	// never below.
	[Fact]
	public void VendingPriceGoesUpAndStopsAtTheMinimum() {
		Run("first_steps", (backbone, model) => {
			ObjectData vending = null;
			ModelThread.Do(() => vending = model.CreateFree("vending_drinks", new Coord(4, 5), 0));
			Step(() => vending != null && vending.inGameWorld);
			ObjectWindow window = backbone.gameUI.windowManager.OpenWindow(vending);
			Step(() => window.GetComponentsInChildren<WindowComponents.VendingMachine>().Length == 1);
			int price = model.playerData.values["vending_drinks"];
			Click(window, "IncreasePrice");
			Step(() => model.playerData.values["vending_drinks"] == price + 1);
			for (int i = 0; i < price + 2; i++) {
				Click(window, "DecreasePrice");
			}
			Player.Step(30);
			Assert.Equal(Parameters.values.minVendingMachinePrice, model.playerData.values["vending_drinks"]);
		});
	}

	// The money button opens the cashflow window inside the screen, its rows' text filling
	// the rows, where its title bar's close button, clicked at its centre, closes it.
	[Fact]
	public void CashflowWindowOpensOnTheScreenAndClosesFromItsTitleBar() {
		Run("first_steps", (backbone, model) => {
			CashflowWindow window = backbone.gameUI.windowManager.cashflowWindow;
			JobsObjectWindowsTests.ClickAt(ButtonFor(backbone.gameUI.gameBar, "OnCashflowWindowClick"));
			Step(() => window.gameObject.activeInHierarchy);
			Rect row = window.GetComponentsInChildren<TextWrapperPanel>()[0].text.rectTransform.rect;
			Assert.True(row.width > 0 && row.height > 0, "a row's text has no room");
			JobsObjectWindowsTests.ClickAt(ButtonFor(window, "Dismiss"));
			Step(() => !window.gameObject.activeSelf);
		});
	}

	// The ledger lists the tank, then its animals on the animal tab, where a row's tank
	// link and portrait, clicked at their centres, open the tank's and the animal's windows.
	[Fact]
	public void LedgerListsTanksThenAnimals() {
		Run("first_steps", (backbone, model) => {
			ObjectData tank = null, fish = null;
			ModelThread.Do(() => {
				ObjectData t = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
				fish = model.CreatePlaceableOnHostDirect(t, Backbone.instance.store.allObjectSpecs["clownfish"], true);
				model.CreatePlaceableOnHostDirect(t, Backbone.instance.store.allObjectSpecs["clownfish"], true);
				tank = t;
			});
			Step(() => tank != null);
			Click(backbone.gameUI.gameBar, "OnLedgerWindowClick");
			LedgerWindow ledger = backbone.gameUI.windowManager.ledgerWindow;
			Step(() => ledger.GetComponentsInChildren<LedgerRow>().Length == 1);
			Assert.True(UIInput.Click(ledger.GetComponentsInChildren<UnityEngine.UI.Toggle>()[1].gameObject));
			Step(() => ledger.GetComponentsInChildren<LedgerRow>().Length == 2 && ledger.GetComponentsInChildren<LinkTextWrapper>().Length == 2);
			LedgerRow row = ledger.GetComponentsInChildren<LedgerRow>()[0];
			JobsObjectWindowsTests.ClickAt(row.GetComponentsInChildren<LinkTextWrapper>()[0]);
			Step(() => backbone.gameUI.windowManager.GetObjectWindowAssociatedWithObject(tank) != null);
			JobsObjectWindowsTests.ClickAt(row.GetComponentsInChildren<ObjectButton>()[0]);
			Step(() => backbone.gameUI.windowManager.GetObjectWindowAssociatedWithObject(fish) != null);
		});
	}

	// The prestige bar opens the prestige window, whose recent thoughts tab sums up
	// the guests' thoughts by thing, animals and decorations each on their own tab, in sight under
	// the tabs; the title bar's close button closes it. Tabs, their labels filling them, and buttons
	// are clicked at their centres.
	[Fact]
	public void PrestigeBarOpensPrestigeWindow() {
		Run("first_steps", (backbone, model) => {
			int exceptions = LogSink.ExceptionCount;
			int? raised = null;
			Func<int> target = () => (int)typeof(PrestigeList).GetMethod("GetTargetPrestige", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model.playerData.prestigeList, null);
			ModelThread.Do(() => {
				typeof(ResourceData).GetMethod("AddBasePrestige", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model.playerData.resources, new object[] { 50 });
				GuestData guest = model.CreateFree("guest", new Coord(8, 3), 0).guest;
				int before = target();
				guest.AddThought(2, "good", PrestigeData.Animal, "clownfish");
				// The same thought again in the same tick is kept once and counted once.
				guest.AddThought(2, "good", PrestigeData.Animal, "clownfish");
				raised = target() - before;
				guest.AddThought(-1, "ill", PrestigeData.Animal, "clownfish");
				guest.AddPaintCount("paintGroupBasic", Parameters.values.paintCountRequiredForThought);
			});
			Step(() => backbone.gameUI.gameBar.prestigeBar.gameObject.activeInHierarchy && raised != null);
			Assert.Equal(2, raised);
			Assert.True(UIInput.Click(backbone.gameUI.gameBar.prestigeBar.gameObject));
			PrestigeWindow window = backbone.gameUI.prestigeWindow;
			// It rises into place first.
			Step(() => window.gameObject.activeInHierarchy && window.rectTransform.anchoredPosition == Vector2.zero);
			Func<string> rows = () => string.Join("|", window.GetComponentsInChildren<ThoughtRow>().Select(r => r.GetComponentsInChildren<TMPro.TMP_Text>()[0].text));
			Action<string> tab = label => {
				FlatTextToggleButton button = window.GetComponentsInChildren<FlatTextToggleButton>().First(b => b.textWrapper.text.text == SS.Get(label));
				// Its label fills it.
				Assert.Equal(button.rectTransform.rect.size, button.textWrapper.rectTransform.rect.size);
				JobsObjectWindowsTests.ClickAt(button);
			};
			tab("recentThoughts");
			string[] keys = { "prestigeTitleBar", "overview", "recentThoughts", "animalsHeading", "decorationsHeading" };
			Assert.DoesNotContain(window.GetComponentsInChildren<TMPro.TMP_Text>(), t => keys.Contains(t.text));
			Step(() => rows().StartsWith("Clownfish: ") && rows().Contains("50%") && !rows().Contains("|"));
			tab("decorationsHeading");
			Step(() => rows().StartsWith("basic paint: ") && rows().Contains("100%") && !rows().Contains("|"));
			// The row lies inside its list's viewport: a click at its centre reaches it.
			JobsObjectWindowsTests.ClickAt(window.GetComponentsInChildren<ThoughtRow>()[0]);
			JobsObjectWindowsTests.ClickAt(ButtonFor(window, "DismissPressed"));
			Step(() => !window.gameObject.activeSelf);
			Assert.Equal(exceptions, LogSink.ExceptionCount);
		});
	}

	// The first science point shows the science bar and forces a pause whose clock button
	// opens the research window, where the next unlock is picked. Switching away from unfinished research later halves
	// its progress.
	[Fact]
	public void ResearchIsPickedThenSwitchingHalvesProgress() {
		Run("first_steps", (backbone, model) => {
			UnlockableManager unlocks = model.playerData.unlockableManager;
			ModelThread.Do(() => {
				model.playerData.resources.points[PointType.Science] = 2;
				typeof(UnlockableManager).GetMethod("PointEarned", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(unlocks, new object[] { PointType.Science, false });
			});
			ResearchWindow window = backbone.gameUI.researchWindowByPointType[PointType.Science];
			Func<ObjectInfoButton> filter = () => window.GetComponentsInChildren<ObjectInfoButton>().FirstOrDefault(b => b.spec != null && b.spec.id == "filter_basic");
			Step(() => backbone.gameUI.gameBar.scienceBar.gameObject.activeInHierarchy && model.dateAndTimeData.IsForcedPaused());
			// The forced pause waits on the clock button; clicking it opens the window.
			Click(backbone.gameUI.gameBar.dateAndTimeControls, "ButtonClicked");
			Step(() => filter() != null);
			JobsObjectWindowsTests.ClickAt(filter());
			Step(() => unlocks.currentResearch.GetValueOrDefault(PointType.Science) == "filter_basic" && !model.dateAndTimeData.IsForcedPaused());

			bool switched = false;
			ModelThread.Do(() => {
				model.playerData.resources.points[PointType.Science] = 6;
				typeof(UnlockableManager).GetMethod("SetCurrentResearch", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(unlocks, new object[] { Backbone.instance.store.allObjectSpecs["bin"] });
				switched = true;
			});
			Step(() => switched);
			Assert.Equal(3, model.playerData.resources.points[PointType.Science]);
		});
	}

	// An option picked by the pointer in the main menu's options is stored in global.data.
	[Fact]
	public void AutosavePeriodOptionIsStored() {
		Run("first_steps", (backbone, model) => {
			OpenOptions(backbone);
			string five = SS.Get("autosavePeriodValue", 5);
			Func<FlatTextToggleButton> item = () => backbone.mainMenu.GetComponentsInChildren<FlatTextToggleButton>().FirstOrDefault(b => b.textWrapper.text.text == five);
			DropdownWrapper dropdown = backbone.mainMenu.GetComponentsInChildren<DropdownWrapper>().First(d => d.GetComponentsInChildren<FlatTextToggleButton>(true).Any(b => b.textWrapper.text.text == five));
			JobsObjectWindowsTests.ClickAt(dropdown);
			Step(() => item() != null);
			JobsObjectWindowsTests.ClickAt(item());
			Step(() => GlobalData().Contains("\"autosavePeriod\": 5"));
		});
	}

	// A candidate hired from the staff window's hire tab enters at the entrance; Fire
	// asks first and the member leaves only on the second click.
	[Fact]
	public void HireFromStaffWindowThenFireWithConfirmation() {
		Run("sandbox", (backbone, model) => {
			StaffManager staff = model.playerData.staffManager;
			Click(backbone.gameUI.gameBar, "OnStaffWindowClick");
			StaffWindow window = backbone.gameUI.windowManager.staffWindow;
			Step(() => window.hire.gameObject.activeInHierarchy && model.staffManager.GetAvailableStaff().Count > 0);
			Click(window.hire, "Hire");
			Step(() => staff.staffObjects.Count == 1);
			ObjectData hired = staff.staffObjects.Single();
			Step(() => hired.inGameWorld);

			ObjectWindow member = backbone.gameUI.windowManager.OpenWindow(hired);
			Step(() => member.GetComponentsInChildren<WindowComponents.Staff>().Length == 1);
			Click(member, "Fire");
			Step(() => backbone.gameUI.dialog != null);
			Player.Step(30);
			Assert.Contains(hired, staff.staffObjects);
			Click(backbone.gameUI.dialog, null, SS.Get("fire"));
			Step(() => staff.staffObjects.Count == 0 && !hired.inGameWorld);
		});
	}

	// With a tank, two fish and the aquarium open, the first level's objectives are met,
	// its last section completes the level and global.data records it.
	[Fact]
	public void MeetingTheObjectivesCompletesTheLevel() {
		Run("first_steps", (backbone, model) => {
			ModelThread.Do(() => {
				GameFixture.Place(model, "tank_small_2_2", new Coord(4, 5), 0);
				ObjectData tank = model.GetObjectByTag("tank");
				model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["clownfish"], true);
				model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["clownfish"], true);
			});
			ObjectWindow window = backbone.gameUI.windowManager.OpenWindow(model.GetObjectByTag("entrance"));
			Step(() => window.GetComponentsInChildren<WindowComponents.Entrance>().Length == 1);
			Click(window, "ToggleEntranceState");
			Step(() => GlobalData().Contains("\"justCompleted\": \"campaign-1\""));
		});
	}

	// The message button opens the inbox, where a message is read by clicking its row; the
	// scenario's own messages refuse the row's delete button.
	[Fact]
	public void ScenarioMessageRefusesDelete() {
		Run("sandbox", (backbone, model) => {
			LogManager log = model.playerData.logManager;
			Step(() => log.GetMessages().Count > 0);
			MessageData kept = log.GetMessages()[0];
			Click(backbone.gameUI.gameBar, "OnMessageWindowClick");
			Func<LogRow> row = () => backbone.gameUI.messageWindow.GetComponentsInChildren<LogRow>().FirstOrDefault(r => r.IsMessage(kept.uid));
			Step(() => row() != null);
			// The click leaves the pointer on the row, which shows its delete button.
			Assert.True(UIInput.Click(row().gameObject));
			Click(row(), "DeleteClicked");
			Step(() => Notified(backbone, "cannotDeleteMessage"));
			Assert.Contains(kept, log.GetMessages());
		});
	}

	// From the staff window's manage tab a skill's priority is cycled and a member's window
	// opens; there the current task
	// is cancelled, a skill's priority cycled, an item and a skill level forbidden, and the zone
	// button leads to the zone screen, where the member is put in another zone.
	[Fact]
	public void StaffMemberIsDirectedFromTheStaffWindow() {
		Run("sandbox", (backbone, model) => {
			ObjectData aquarist = null;
			Zone zone = null;
			ModelThread.Do(() => {
				ObjectData tank = model.CreateFree("tank_small_2_2", new Coord(4, 5), 0);
				// A tank that asks for feeding skill 1, as a spec's difficulty would tag it.
				tank.GetSpec().tags.Add("feeding_skill_1");
				model.CreateFree("food_dispenser", new Coord(10, 5), 0);
				model.CreatePlaceableOnHostDirect(tank, Backbone.instance.store.allObjectSpecs["clownfish"], true);
				zone = model.playerData.zoneManager.CreateZone();
				ObjectData staff = model.CreateObjectDataOnly("aquarist");
				staff.staff.ManualCreate("staff1");
				model.staffManager.HireStaff(staff);
				aquarist = staff;
			});
			Step(() => aquarist != null);
			StaffData staff = aquarist.staff;
			// The clock button opens the doors and starts the time.
			Click(backbone.gameUI.gameBar.dateAndTimeControls, "ButtonClicked");
			Click(backbone.gameUI.gameBar, "OnStaffWindowClick");
			StaffWindow window = backbone.gameUI.windowManager.staffWindow;
			Step(() => window.gameObject.activeInHierarchy);
			Assert.True(UIInput.Click(Tab(window, "manage").gameObject));
			Step(() => window.manage.GetComponentsInChildren<StaffRow>().Length == 1);
			// A priority toggle of the row's shown skill bars, clicked at its centre, cycles it.
			Func<SkillToggle> rowToggle = () => window.manage.GetComponentsInChildren<ToggleSkillBarLevelUp>().Where(b => b.GetComponent<CanvasGroup>().alpha == 1f).Select(b => b.GetComponentsInChildren<SkillToggle>()[0]).FirstOrDefault();
			Dictionary<string, int> before = null;
			ModelThread.Do(() => before = new Dictionary<string, int>(staff.priorities));
			Step(() => before != null && rowToggle() != null);
			JobsObjectWindowsTests.ClickAt(rowToggle());
			Step(() => staff.priorities.Any(p => p.Value == (before[p.Key] + 1) % 4));
			Click(window.manage.GetComponentsInChildren<StaffRow>()[0], "OpenObjectWindow");
			ObjectWindow member = null;
			Step(() => (member = backbone.gameUI.windowManager.GetObjectWindowAssociatedWithObject(aquarist)) != null);
			Step(() => aquarist.taskfinder.currentTask != null && member.GetComponentsInChildren<FlatTextButton>().Any(b => b.textWrapper.text.text == SS.Get("cancel")));
			// Paused (the clock button again), so the task is not taken up again at once.
			Click(backbone.gameUI.gameBar.dateAndTimeControls, "ButtonClicked");
			Click(member, "CancelTask");
			Step(() => aquarist.taskfinder.currentTask == null);

			Dictionary<string, int> priorities = null;
			ModelThread.Do(() => priorities = new Dictionary<string, int>(staff.priorities));
			Step(() => priorities != null);
			Assert.True(UIInput.Click(member.GetComponentsInChildren<SkillToggle>()[0].gameObject));
			Step(() => staff.priorities.Any(p => p.Value == (priorities[p.Key] + 1) % 4));

			Assert.True(UIInput.Click(Tab(member, "advanced").gameObject));
			Step(() => member.GetComponentsInChildren<TaskFilterToggle>().Length > 5);
			foreach (TaskFilterToggle toggle in member.GetComponentsInChildren<TaskFilterToggle>()) {
				Assert.True(UIInput.Click(toggle.gameObject));
			}
			Step(() => staff.disallowedItems != null && staff.disallowedItems.Contains("food_flakes") && staff.disallowedSkills != null && staff.disallowedSkills.Contains("feeding_skill_1"));

			Assert.True(UIInput.Click(Tab(member, "skills").gameObject));
			Click(member.GetComponentsInChildren<ZoneButton>()[0], "GoToZoneEditor");
			Step(() => backbone.control.currentTool == ZoneTool.instance && backbone.gameUI.zoneUI.currentStaff == aquarist);
			// The new zone's row offers its assign cell for the member.
			FieldInfo data = typeof(ObjectButton).GetField("data", BindingFlags.Instance | BindingFlags.NonPublic);
			Func<ObjectButton> assign = () => backbone.gameUI.zoneUI.GetComponentsInChildren<ObjectButton>().FirstOrDefault(b => ((ObjectButton.Data)data.GetValue(b)).id == zone.uid.ToString());
			Step(() => assign() != null);
			Assert.True(UIInput.Click(assign().gameObject));
			Step(() => staff.currentZone == zone.uid);
		});
	}

	// A member's level-up message, read in the inbox, raises the skill picked there once
	// (a second click does not), keeps the spare experience, and goes.
	[Fact]
	public void LevelUpMessageRaisesTheChosenSkill() {
		Run("sandbox", (backbone, model) => {
			ObjectData aquarist = null;
			MessageData message = null;
			ModelThread.Do(() => {
				ObjectData staff = model.CreateObjectDataOnly("aquarist");
				staff.staff.ManualCreate("staff1");
				model.staffManager.HireStaff(staff);
				staff.staff.experience = 1.5f;
				typeof(StaffData).GetMethod("GenerateLevelUpMessageIfNotAlready", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(staff.staff, null);
				aquarist = staff;
				message = model.playerData.logManager.GetMessages().Single(m => m.levelUp == staff.uid);
			});
			Step(() => message != null);
			int feeding = aquarist.staff.skills["feeding"];
			Click(backbone.gameUI.gameBar, "OnMessageWindowClick");
			Func<LogRow> row = () => backbone.gameUI.messageWindow.GetComponentsInChildren<LogRow>().FirstOrDefault(r => r.IsMessage(message.uid));
			Step(() => row() != null);
			// The window clears its reading area as it opens; the row is read once that is done.
			Settle();
			Assert.True(UIInput.Click(row().gameObject));
			Func<SkillBarButton> bar = () => backbone.gameUI.messageWindow.GetComponentsInChildren<SkillBarButton>().FirstOrDefault(b => b.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == SS.Get("feeding")));
			Step(() => bar() != null);
			Assert.True(UIInput.Click(bar().gameObject));
			Assert.True(UIInput.Click(bar().gameObject));
			Step(() => !model.playerData.logManager.GetMessages().Contains(message));
			Assert.Equal(feeding + 1, aquarist.staff.skills["feeding"]);
			Assert.Equal(0.5f, aquarist.staff.experience);
		});
	}

	// Each choice in the options' general, graphics and interface tabs is stored in
	// global.data and applied at once: the screen, cursor, model thread, shadows, camera and the
	// object window that a second selection keeps open.
	[Fact]
	public void OptionsAreStoredAndApplied() {
		Run("first_steps", (backbone, model) => {
			MainMenu menu = OpenOptions(backbone);
			try {
				Pick(menu, "1280x720");
				Step(() => Screen.width == 1280 && GlobalData().Contains("\"resolution\": \"1280x720\""));
				Click(menu, "DetectNativeResolution");
				Step(() => Screen.width == 1920);
				Pick(menu, SS.Get("window"));
				Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
				Pick(menu, SS.Get("cursorModeUnconfined"));
				Assert.Equal(CursorLockMode.None, Cursor.lockState);
				Pick(menu, SS.Get("limited"));
				Assert.True(ModelThread.limitModelThread);

				Assert.True(UIInput.Click(Tab(menu, "graphicsOptions").gameObject));
				Pick(menu, SS.Get("defaultSetting.-2"));
				Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
				Pick(menu, SS.Get("defaultSetting.0"));
				Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
				Pick(menu, SS.Get("cameraMode.orthographic"));
				Assert.True(backbone.worldCamera.cameraInstance.orthographic);

				Assert.True(UIInput.Click(Tab(menu, "interfaceOptions").gameObject));
				Pick(menu, SS.Get("keepOpen"));
				Step(() => GlobalData().Contains("\"secondTimeSelected\": \"keepOpen\"") && GlobalData().Contains("\"simulationSpeed\": \"limited\"") && GlobalData().Contains("\"cameraMode\": \"orthographic\""));

				Assert.True(UIInput.Click(UIInput.Find("return")));
				ObjectData entrance = model.GetObjectByTag("entrance");
				Assert.NotNull(backbone.gameUI.windowManager.OpenWindow(entrance));
				Assert.NotNull(backbone.gameUI.windowManager.OpenWindow(entrance));

				// No window rebinds keys; Control's own call stores the binding and the hotkey follows.
				backbone.control.SaveKeyCombination(Control.Key.PAUSE, new KeyCombination(KeyCode.P, null), false);
				Step(() => GlobalData().Contains("\"key\": \"P\""));
				Player.PressKey(KeyCode.P);
				Player.Step();
				Player.ReleaseKey(KeyCode.P);
				Step(() => entrance.entrance.open || Notified(backbone, "completeOtherObjectivesFirst"));
			} finally {
				typeof(GlobalSave).GetMethod("ResetKeyBindingsToDefault", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GlobalSave.instance, null);
				// The settings outlive the game in this process, as the stand-in's screen does.
				foreach (string id in new[] { "screenMode", "cursorMode", "simulationSpeed", "cameraMode", "secondTimeSelected" }) {
					GlobalSave.instance.SetGenericSetting<string>(id, null);
				}
				Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
				ModelThread.limitModelThread = false;
			}
		});
	}

	// Two round trips between the threads: what the render side asked of the model thread before
	// this, and what that sent back, has run.
	static void Settle() {
		bool settled = false;
		ModelThread.Do(() => RenderThread.Do(() => ModelThread.Do(() => RenderThread.Do(() => settled = true))));
		Step(() => settled);
	}

	// The options as the player opens them over a game, once it shows: the menu comes with the
	// autosave, its tabs closed.
	static MainMenu OpenOptions(Backbone backbone) {
		Step(() => !ModelThread.inMenu);
		backbone.AutosaveThenGotoMenu(true);
		Step(() => !backbone.gameUI.gameObject.activeSelf);
		Assert.True(UIInput.Click(UIInput.Find("options")));
		return backbone.mainMenu;
	}

	// Picks the entry of that label from the first dropdown showing that offers it, as the player
	// opens the dropdown and clicks the entry, by position.
	static void Pick(Component menu, string label) {
		Func<FlatTextToggleButton, bool> labelled = b => b.textWrapper.text.text == label;
		DropdownWrapper dropdown = menu.GetComponentsInChildren<DropdownWrapper>().First(d => d.GetComponentsInChildren<FlatTextToggleButton>(true).Any(labelled));
		// A frame for the layout of a tab just shown.
		Player.Step();
		JobsObjectWindowsTests.ClickAt(dropdown);
		Step(() => dropdown.GetComponentsInChildren<FlatTextToggleButton>().Any(labelled));
		JobsObjectWindowsTests.ClickAt(dropdown.GetComponentsInChildren<FlatTextToggleButton>().First(labelled));
	}

	static FlatTextToggleButton Tab(Component under, string label) {
		return under.GetComponentsInChildren<FlatTextToggleButton>().First(b => b.textWrapper.text.text == SS.Get(label));
	}

	// global.data as last written; it is briefly missing while the game rotates it.
	static string GlobalData() {
		try {
			return File.ReadAllText(Backbone.USER_DATA_PATH + "Saves/global.data");
		} catch (IOException) {
			return "";
		}
	}

	static bool Notified(Backbone backbone, string id) {
		return backbone.gameUI.notificationBox.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == SS.Get(id));
	}
}
