using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The menu shown at start and over a running game. A column of buttons on the left opens the tabs
/// to its right: the campaign, the custom maps and each add-on campaign (the campaign list of the
/// new-game tab), the sandbox, save, load and the options; Return goes back to the running game,
/// and it and Save show only while a game is loaded. Each button's GameObject is named after its
/// string key, and the sandbox's start button "startGame", so they can be found by name.
/// </summary>
public class MainMenu : UIObject {
	const float ColumnWidth = 373f;
	const float ButtonHeight = 62f;

	public NewGameTab newGameTab;
	public FlatTextToggleButton campaign;
	public Tooltip mainMenuTooltip;
	/// <summary>
	/// Set while one of the menu's input fields is being edited, so Escape does not leave the menu.
	/// </summary>
	public bool escapeDisabled;

	LayoutPanel column;
	ToggleGroup buttonGroup;
	FlatTextButton returnButton;
	FlatTextToggleButton customMaps;
	FlatTextToggleButton sandbox;
	FlatTextToggleButton saveGame;
	FlatTextToggleButton loadGame;
	FlatTextToggleButton options;
	Dictionary<string, FlatTextToggleButton> campaignByName = new Dictionary<string, FlatTextToggleButton>();
	SaveLoadTab saveLoadTab;
	BackgroundImage optionsTab;
	Tabs optionsTabs;

	public override void CreateUI() {
		Anchor(UIAnchor.Stretch);
		OpenStyle(StyleSheet.MainMenu);

		// The tabs' panels, their scroll bars and the options' tab row.
		OpenStyle(StyleSheet.MainMenuTabs);
		Add(out newGameTab).Finish();
		Add(out saveLoadTab).Finish();
		Add(out optionsTab).Offset(ColumnWidth, 0, 0, 0).Anchor().Finish();
		CreateOptions();
		CloseStyle();

		Add(out column).Vertical().ScaledSpacing(2).Padding(0, 0, 160, 0).DisableChildForceExpandHeight().Anchor(UIAnchor.UpperLeft).Pivot(UIAnchor.MiddleLeft).Width(ColumnWidth).Finish();
		buttonGroup = column.gameObject.AddComponent<ToggleGroup>();
		buttonGroup.allowSwitchOff = true;

		OpenStyle(StyleSheet.MainMenuButtons);
		column.Add(out returnButton).Text(SS.Get("return")).OnClick(ReturnClick).Height(ButtonHeight).Finish();
		returnButton.name = "return";
		campaign = AddTab("campaign", on => ShowCampaignList(on, newGameTab.campaign.LoadCampaignMaps));
		campaignByName["campaign"] = campaign;
		foreach (ModInfo mod in ModInfo.StaticModList) {
			if (mod.officialContent && mod.maps.Count > 0) {
				string campaignName = mod.folderName;
				campaignByName[campaignName] = AddTab(campaignName + "-campaign", on => ShowCampaignList(on, () => newGameTab.campaign.LoadDLCMaps(campaignName)));
			}
		}
		customMaps = AddTab("customMaps", on => ShowCampaignList(on, newGameTab.campaign.LoadCustomMaps));
		customMaps.gameObject.SetActive(backbone.store.customMaps.Count > 0);
		sandbox = AddTab("sandbox", on => ShowNewGameTab(newGameTab.sandbox, on));
		saveGame = AddTab("saveGame", on => ShowSaveLoadTab(on, true));
		loadGame = AddTab("loadGame", on => ShowSaveLoadTab(on, false));
		options = AddTab("options", on => optionsTab.gameObject.SetActive(on));
		FlatTextButton quit;
		column.Add(out quit).Text(SS.Get("quit")).OnClick(Application.Quit).Height(ButtonHeight).Finish();
		quit.name = "quit";
		CloseStyle();

		// SandBox keeps its start button to itself; it is the tab's one text button.
		newGameTab.sandbox.GetComponentsInChildren<FlatTextButton>(true)[0].name = "startGame";

		Add(out mainMenuTooltip).Finish();
		mainMenuTooltip.gameObject.SetActive(false);
		CloseStyle();

		newGameTab.gameObject.SetActive(false);
		saveLoadTab.gameObject.SetActive(false);
		optionsTab.gameObject.SetActive(false);
		Refresh();
	}

	void CreateOptions() {
		GeneralOptions general;
		GraphicsOptions graphics;
		InterfaceOptions interfaceOptions;
		optionsTab.Add(out optionsTabs).UseCanvasGroup(true).Horizontal().Spacing(1).Anchor(UIAnchor.HorStretchTop).Pivot(UIAnchor.TopCenter).Height(55).Finish();
		optionsTab.Add(out general).Anchor().Offset(0, 0, 55, 0).Finish();
		optionsTab.Add(out graphics).Anchor().Offset(0, 0, 55, 0).Finish();
		optionsTab.Add(out interfaceOptions).Anchor().Offset(0, 0, 55, 0).Finish();
		optionsTabs.AddTextTab(SS.Get("generalOptions"), general);
		optionsTabs.AddTextTab(SS.Get("graphicsOptions"), graphics);
		optionsTabs.AddTextTab(SS.Get("interfaceOptions"), interfaceOptions);
		optionsTabs.SelectTab(0);
	}

	FlatTextToggleButton AddTab(string key, UnityAction<bool> onValueChanged) {
		FlatTextToggleButton button;
		column.Add(out button).Text(SS.Get(key)).SetToggleGroup(buttonGroup).OnValueChanged(onValueChanged).Height(ButtonHeight).Finish();
		button.name = key;
		return button;
	}

	public override void Style() {
	}

	/// <summary>
	/// Every list of maps shares the new-game tab's campaign panel; switching from one list to
	/// another clears the tiles before the next list loads.
	/// </summary>
	void ShowCampaignList(bool on, System.Action load) {
		if (!on) {
			newGameTab.ClearMapMemory();
		}
		ShowNewGameTab(newGameTab.campaign, on);
		if (on) {
			load();
		}
	}

	void ShowNewGameTab(UIObject subTab, bool on) {
		newGameTab.OnTabChanged(subTab, on);
		newGameTab.gameObject.SetActive(newGameTab.campaign.gameObject.activeSelf || newGameTab.sandbox.gameObject.activeSelf);
	}

	void ShowSaveLoadTab(bool on, bool forSave) {
		if (on) {
			saveLoadTab.gameObject.SetActive(true);
			if (forSave) {
				saveLoadTab.SetForSave();
			} else {
				saveLoadTab.SetForLoad();
			}
		} else {
			saveLoadTab.Dismiss();
			saveLoadTab.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Closes every tab, and shows Return and Save only while a game is loaded.
	/// </summary>
	internal void Refresh() {
		buttonGroup.SetAllTogglesOff();
		bool gameLoaded = ModelThread.model != null;
		returnButton.gameObject.SetActive(gameLoaded);
		saveGame.gameObject.SetActive(gameLoaded);
		escapeDisabled = false;
	}

	internal void ShowOptions() {
		options.isOn = true;
	}

	public void ReturnClick() {
		if (ModelThread.model != null) {
			backbone.ReturnToGame();
		}
	}

	/// <summary>
	/// Opens the list of maps of that campaign (the base game's is "campaign"), loading it afresh.
	/// </summary>
	public void JumpToCampaignMenu(string campaignName) {
		FlatTextToggleButton button;
		if (campaignName == null || !campaignByName.TryGetValue(campaignName, out button)) {
			button = campaign;
		}
		button.isOn = false;
		button.isOn = true;
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape) && !escapeDisabled && backbone.gameUI != null) {
			ReturnClick();
		}
	}
}
