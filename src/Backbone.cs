using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using ZalsaRix.Fbx;
using Object = UnityEngine.Object;

/// <summary>
/// The object the engine starts, reached by everything as Backbone.instance. Its start sequence
/// loads the data and strings, builds the UI kit, loads the assets, mods, models and sounds, makes
/// the world camera and then shows the main menu, with the model thread running in menu mode. It
/// then loads and leaves games, autosaves them, and every frame pumps the render side of the two
/// threads.
/// </summary>
public class Backbone : SingletonPrefab<Backbone> {
	/// <summary>
	/// The game's data folder and the player's folder, each ending in a separator. A value set before
	/// the start is kept; otherwise the environment variables GAME_DATA_DIR and USER_DATA_DIR give
	/// them, and without those the data/ folder found upward from the working folder or the
	/// program's folder, and a folder in the user's local application data.
	/// </summary>
	public static string GAME_DATA_PATH;
	public static string USER_DATA_PATH;
	public const string GameDataVariable = "GAME_DATA_DIR";
	public const string UserDataVariable = "USER_DATA_DIR";

	public GameUI gameUI;
	public Store store;
	public Control control;
	public WorldUI worldUI;
	public CameraControl worldCamera;
	public ResourceManager resourceManager;
	public MainMenu mainMenu;
	public GameScene gameScene;
	public StorefrontManager storefront;
	public MeshStore meshStore;
	public LoadingScreen loadingScreen;
	public Camera uiCamera;
	public DiagnosticUI diagnosticUI;
	public MeshControllerManager meshControllerManager;
	public WorkerThreadManager workerThreadManager;
	public SoundManager soundManager;
	public TransitionScreen transitionScreen;
	public UIBaseLayer uiBaseLayer;
	public bool reachedMainMenu;

	/// <summary>
	/// Seconds of play since the last autosave.
	/// </summary>
	float autosaveTimer;

	void Awake() {
		if (GAME_DATA_PATH == null) {
			GAME_DATA_PATH = WithSeparator(FromEnvironment(GameDataVariable) ?? FindDataFolder());
		}
		if (USER_DATA_PATH == null) {
			USER_DATA_PATH = WithSeparator(FromEnvironment(UserDataVariable) ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game"));
		}
	}

	static string FromEnvironment(string variable) {
		string value = Environment.GetEnvironmentVariable(variable);
		return string.IsNullOrEmpty(value) ? null : value;
	}

	static string FindDataFolder() {
		foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }) {
			for (string dir = Path.GetFullPath(start); dir != null; dir = Path.GetDirectoryName(dir)) {
				if (Directory.Exists(Path.Combine(dir, "data", "Data"))) {
					return Path.Combine(dir, "data");
				}
			}
		}
		return "data";
	}

	static string WithSeparator(string path) {
		path = Path.GetFullPath(path);
		return path.EndsWith("/") || path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + "/";
	}

	void Start() {
		StartCoroutine(StartSequence(true));
	}

	/// <summary>
	/// Each step needs the ones before it: the strings before any UI, the style sheet and the
	/// resources before the loading screen, the resource materials and the textures before the
	/// models, every spec (mods' too) and every model before post-processing, the camera's audio
	/// sources before the sounds, and the camera before the graphics options.
	/// </summary>
	IEnumerator StartSequence(bool withMods) {
		Debug.Log("Game data: " + GAME_DATA_PATH + ", user data: " + USER_DATA_PATH);
		RenderThread.Start();
		ThreadProfiler.Init();
		// A model thread left from an earlier start ends first, before this start goes on however
		// fast the frames come.
		IEnumerator stop = ModelThread.StopCurrentModel();
		while (stop.MoveNext()) {
			Thread.Sleep(1);
		}

		storefront = new StorefrontManager();

		store = new Store();
		store.LoadVanillaData();

		UIKit.Init();
		StyleSheet.Init();
		// Global stays open under every screen's own styles.
		UIKit.OpenStyle(StyleSheet.Global);
		uiCamera = UIKit.uiCanvas.worldCamera;

		resourceManager = gameObject.AddComponent<ResourceManager>();
		resourceManager.Init();

		loadingScreen = UIKit.CreateUI<LoadingScreen>(UIKit.uiCanvasRectTransform);
		diagnosticUI = UIKit.CreateUI<DiagnosticUI>(UIKit.uiCanvasRectTransform);
		transitionScreen = UIKit.CreateUI<TransitionScreen>(UIKit.uiCanvasRectTransform);
		meshControllerManager = gameObject.AddComponent<MeshControllerManager>();
		workerThreadManager = gameObject.AddComponent<WorkerThreadManager>();
		meshStore = gameObject.AddComponent<MeshStore>();
		soundManager = new SoundManager();
		yield return null;

		List<ModInfo> mods = withMods ? LoadMods() : new List<ModInfo>();

		yield return meshStore.LoadVanillaTextures();
		foreach (ModInfo mod in mods) {
			List<Texture2D> textures = new List<Texture2D>();
			yield return meshStore.ReadAllTexturesIn(mod.GetPath(), textures, e => mod.AddLoadWarning(e.Message));
			meshStore.StoreTextures(textures);
		}
		Dictionary<string, FBXModel> models = FBXImporter.LoadAll(GAME_DATA_PATH);
		foreach (ModInfo mod in mods) {
			foreach (KeyValuePair<string, FBXModel> model in FBXImporter.LoadAll(mod.GetPath(), mod)) {
				models[model.Key] = model.Value;
			}
		}
		yield return meshStore.CombineTextures(models);
		yield return store.PostProcessData();

		worldCamera = CameraControl.Create();
		worldCamera.Init();

		soundManager.Init();
		soundManager.SetUIAudioSource(worldCamera.audioSource);
		soundManager.SetMusicSource(worldCamera.musicSource);
		yield return soundManager.LoadAudioFiles();
		foreach (ModInfo mod in mods) {
			List<AudioClip> clips = new List<AudioClip>();
			yield return soundManager.ReadAudioFilesFromBasePath(mod.GetPath(), clips, e => mod.AddLoadWarning(e.Message));
			soundManager.StoreAudioClips(clips);
		}

		control = gameObject.AddComponent<Control>();
		control.LoadControlSettings();

		Model.CheckForCorruptAutosave();
		// The first run takes the display's resolution as its setting (the window already has it).
		if (GlobalSave.instance.GetGenericSetting<string>("resolution") == null) {
			GlobalSave.instance.SetGenericSetting<string>("resolution", GetNativeResolutionAsString());
		}
		GraphicsOptions.Init();
		ModelThread.limitModelThread = GlobalSave.instance.GetLimitModelThread();
		storefront.ReadAndWriteToCloud();
		GlobalSave.instance.UpgradeWithCloudSave();
		storefront.CheckAllAchievements();
		GlobalSave.instance.AfterEverythingLoadedBeforeMainMenu();

		mainMenu = UIKit.CreateUI<MainMenu>(UIKit.uiCanvasRectTransform);
		reachedMainMenu = true;
		GlobalSave.instance.SetGenericSetting<string>("lastVersionRun", Parameters.values.version);
		// The model thread runs from here on; in the menu it only passes actions between the
		// threads.
		ModelThread.inMenu = true;
		ModelThread.StartModel();
		ShowMenu();
		loadingScreen.Stop();
		loadingScreen.FadeOut(null);
	}

	/// <summary>
	/// Each folder under USER_DATA_PATH/Mods/ is a player's mod: its data, strings, maps and map
	/// pictures are stored after the game's own, so post-processing covers its specs. Add-on folders
	/// (GAME_DATA_PATH/dlc/) are not loaded: nothing here can tell that an add-on is owned, and the
	/// store answers that none is.
	/// </summary>
	List<ModInfo> LoadMods() {
		ModInfo.StaticModList.Clear();
		string modsPath = USER_DATA_PATH + "Mods/";
		if (!Directory.Exists(modsPath)) {
			return ModInfo.StaticModList;
		}
		string[] folders = Directory.GetDirectories(modsPath);
		Array.Sort(folders, StringComparer.Ordinal);
		foreach (string folder in folders) {
			ModInfo mod = new ModInfo();
			mod.folderName = Path.GetFileName(folder);
			string path = mod.GetPath();
			Action<Exception> warn = e => mod.AddLoadWarning(e.Message);
			loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + mod.folderName);
			store.StoreDataFiles(store.ReadDataFromPath(path, warn), mod);
			store.StoreStrings(store.ReadStringsFromPath(path, warn));
			mod.maps.AddRange(store.ReadMapsFromPath(path, warn));
			store.StoreMaps(mod.maps, false, true);
			store.StoreMapImages(store.ReadMapImagesFromPath(path, warn));
			ModInfo.StaticModList.Add(mod);
		}
		return ModInfo.StaticModList;
	}

	void Update() {
		if (!reachedMainMenu) {
			return;
		}
		doingRenderWork = true;
		RenderThread.Update();
		doingRenderWork = false;
		soundManager.Update();
		GlobalSave.instance.Update();
		UpdateAutosave();
	}

	void LateUpdate() {
		if (reachedMainMenu) {
			doingRenderWork = true;
			RenderThread.LateUpdate();
			doingRenderWork = false;
		}
	}

	/// <summary>
	/// What the game's render work starts on Backbone while its UI stands (a section's objective
	/// tab half a second later, delayed sounds, window resizes) belongs to that game and goes no
	/// further once the game is left; Backbone's own sequences start on the base.
	/// </summary>
	public new Coroutine StartCoroutine(IEnumerator routine) {
		if (doingRenderWork && gameUI != null) {
			routine = OfThisGame(routine, gamesLeft);
		}
		return base.StartCoroutine(routine);
	}

	IEnumerator OfThisGame(IEnumerator routine, int game) {
		while (game == gamesLeft && routine.MoveNext()) {
			yield return routine.Current;
		}
	}

	bool doingRenderWork;
	int gamesLeft;

	/// <summary>
	/// Every autosavePeriod minutes of play (default 1; -1 turns it off).
	/// </summary>
	void UpdateAutosave() {
		if (ModelThread.model == null || ModelThread.inMenu) {
			return;
		}
		int minutes = GlobalSave.instance.GetGenericSetting<int>("autosavePeriod", 1);
		if (minutes <= 0) {
			return;
		}
		autosaveTimer += Time.deltaTime;
		if (autosaveTimer >= minutes * 60f) {
			AutosaveThenGotoMenu(false);
		}
	}

	public void PlaySound(SoundData data) {
		soundManager.PlaySound(data);
	}

	public void PlaySound(string id) {
		PlaySound(SoundData.Create(id));
	}

	#region Games
	/// <summary>
	/// Leaves any running game, then builds the world, the world UI and the game UI for the model
	/// and hands it to the model thread, which initialises it and assigns it to them. The game shows
	/// once the render side has made what the model asked for.
	/// </summary>
	public void Load(Model model) {
		base.StartCoroutine(LoadCo(model));
	}

	/// <summary>
	/// A save in USER_DATA_PATH/Saves/, by name without ".sav".
	/// </summary>
	public void Load(string saveName) {
		Model model = Model.Load(saveName, false, false);
		model.fileName = saveName;
		Load(model);
	}

	IEnumerator LoadCo(Model model) {
		if (ModelThread.model != null) {
			yield return ExitGameCo();
		}
		// The game UI reads the model while it is built; the model thread initialises it first.
		ModelThread.AssignNewModel(model);
		gameScene = GameScene.Create();
		// The world takes the pointer only in a game.
		uiBaseLayer = UIKit.CreateUI<UIBaseLayer>(UIKit.uiCanvasRectTransform);
		worldUI = UIKit.CreateUI<WorldUI>(UIKit.worldCanvas.GetRectTransform());
		gameUI = UIKit.CreateUI<GameUI>(UIKit.uiCanvasRectTransform);
		// Under the menu, which can open over the game.
		gameUI.transform.SetSiblingIndex(mainMenu.transform.GetSiblingIndex());
		uiBaseLayer.gameObject.SetActive(false);

		ModelThread.Do(() => {
			model.AssignToScene();
			model.AssignToGameUI();
			RenderThread.Do(() => {
				ModelThread.SetRenderThreadReady();
				autosaveTimer = 0;
				ReturnToGame();
			});
		});
	}

	/// <summary>
	/// Shows the running game again in place of the menu.
	/// </summary>
	internal void ReturnToGame() {
		mainMenu.gameObject.SetActive(false);
		gameUI.gameObject.SetActive(true);
		worldUI.gameObject.SetActive(true);
		uiBaseLayer.gameObject.SetActive(true);
		worldCamera.SwitchToMenuMode(false);
		control.hotkeyAndToolsDisabled = false;
		soundManager.PlayGameMusic();
		ModelThread.inMenu = false;
	}

	/// <summary>
	/// The menu, over the blurred world of a game if one is loaded; its model stops ticking.
	/// </summary>
	void ShowMenu() {
		ModelThread.inMenu = true;
		control.hotkeyAndToolsDisabled = true;
		if (gameUI != null) {
			gameUI.gameObject.SetActive(false);
			worldUI.gameObject.SetActive(false);
			uiBaseLayer.gameObject.SetActive(false);
		}
		worldCamera.SwitchToMenuMode(true);
		soundManager.PlayTitleMusic();
		// Active first: the tab buttons leave their group while hidden, so none would switch off.
		mainMenu.gameObject.SetActive(true);
		mainMenu.Refresh();
	}

	/// <summary>
	/// Saves the running game as the autosave, with a thumbnail the world camera takes at the end of
	/// this frame; with gotoMenu the menu then opens over the game.
	/// </summary>
	public void AutosaveThenGotoMenu(bool gotoMenu) {
		autosaveTimer = 0;
		base.StartCoroutine(AutosaveThenGotoMenuCo(gotoMenu));
	}

	IEnumerator AutosaveThenGotoMenuCo(bool gotoMenu) {
		Model model = ModelThread.model;
		if (model == null) {
			yield break;
		}
		worldCamera.takeScreenshotCamera.captureNewThumb = true;
		worldCamera.takeScreenshotCamera.enabled = true;
		yield return new WaitForEndOfFrame();
		if (model != ModelThread.model) {
			yield break;
		}
		model.SaveFromRenderThread(SaveLoadTab.Autosave, worldCamera.takeScreenshotCamera.currentThumb);
		if (gotoMenu) {
			ShowMenu();
		}
	}

	public void ExitGameAndReturnToMenu() {
		ExitGameAnd(ShowMenu);
	}

	/// <summary>
	/// Back to the menu with that campaign's list of maps open.
	/// </summary>
	public void ExitGameAndReturnToMenu(string campaign) {
		ExitGameAnd(() => {
			ShowMenu();
			mainMenu.JumpToCampaignMenu(campaign);
		});
	}

	public void ExitGameAnd(Action afterExit) {
		base.StartCoroutine(ExitGameAndCo(afterExit));
	}

	IEnumerator ExitGameAndCo(Action afterExit) {
		yield return ExitGameCo();
		afterExit();
	}

	/// <summary>
	/// The model lets go of the scene and the game UI on its own thread, and once the render side
	/// has carried out what that asked for, the thread stops, the game's world and UI are
	/// destroyed, and a new model thread starts in menu mode.
	/// </summary>
	IEnumerator ExitGameCo() {
		Model model = ModelThread.model;
		ModelThread.inMenu = true;
		if (model != null) {
			bool unassigned = false;
			ModelThread.Do(() => {
				model.UnassignFromGameUI();
				model.UnassignFromScene();
				RenderThread.Do(() => unassigned = true);
			});
			while (!unassigned && ModelThread.GetThread() != null) {
				yield return null;
			}
		}
		// The model no longer ticks and its render work up to here has run: what it started ends now,
		// before the model and then the UI it works on are gone.
		gamesLeft++;
		yield return ModelThread.StopCurrentModel();
		control.currentTool = NoTool.instance;
		if (gameUI != null) {
			gameUI.ClearUp();
			Destroy(gameUI.gameObject);
			gameUI = null;
		}
		if (worldUI != null) {
			Destroy(worldUI.gameObject);
			worldUI = null;
		}
		if (gameScene != null) {
			Destroy(gameScene.gameObject);
			gameScene = null;
			Destroy(uiBaseLayer.gameObject);
			uiBaseLayer = null;
		}
		soundManager.ClearAtmosphereSources();
		meshStore.ClearDynamicMaterials();
		ModelThread.StartModel();
	}

	/// <summary>
	/// Starts again from the data (after "disable mods and try again" the mods stay off): the game
	/// is left, everything the start made is destroyed and the start sequence runs again.
	/// </summary>
	public void ReloadEntireGameWithDelay(float seconds) {
		base.StartCoroutine(ReloadEntireGameCo(seconds));
	}

	IEnumerator ReloadEntireGameCo(float seconds) {
		yield return new WaitForSeconds(seconds);
		bool withMods = !loadingScreen.disableModsAndTryAgain;
		if (ModelThread.model != null) {
			yield return ExitGameCo();
		}
		reachedMainMenu = false;
		yield return ModelThread.StopCurrentModel();
		store.ClearStore();
		meshStore.ClearStore();
		soundManager.ClearStore();
		UIKit.CloseStyle();
		foreach (Object o in new Object[] { UIKit.uiCanvas.gameObject, uiCamera.gameObject, UIKit.backCanvas.gameObject, UIKit.backCanvas.worldCamera.gameObject, UIKit.worldCanvas.gameObject, EventSystem.current.gameObject, worldCamera.gameObject, resourceManager, control, meshControllerManager, workerThreadManager, meshStore }) {
			Destroy(o);
		}
		yield return null;
		StartCoroutine(StartSequence(withMods));
	}
	#endregion

	#region Screen
	public void ChangeResolutionAndScreenMode(string resolution, string screenMode) {
		int width, height;
		if (!ParseResolution(resolution, out width, out height)) {
			ParseResolution(GetNativeResolutionAsString(), out width, out height);
		}
		FullScreenMode mode;
		if (screenMode == null || !GeneralOptions.screenModeByString.TryGetValue(screenMode, out mode)) {
			mode = FullScreenMode.FullScreenWindow;
		}
		Screen.SetResolution(width, height, mode);
		UIKit.UpdateScales();
	}

	public string GetNativeResolutionAsString() {
		return Screen.currentResolution.width + "x" + Screen.currentResolution.height;
	}

	public bool ResolutionIsSupported(string resolution) {
		int width, height;
		return ParseResolution(resolution, out width, out height) && Array.Exists(Screen.resolutions, r => r.width == width && r.height == height);
	}

	public bool AspectRatioMatchesNative(string resolution) {
		int width, height;
		Resolution native = Screen.currentResolution;
		return ParseResolution(resolution, out width, out height) && Mathf.Abs((float)width / height - (float)native.width / native.height) < 0.01f;
	}

	/// <summary>
	/// "1920x1080" gives 1920 and 1080.
	/// </summary>
	static bool ParseResolution(string resolution, out int width, out int height) {
		width = height = 0;
		string[] parts = resolution == null ? new string[0] : resolution.Split('x');
		return parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height) && width > 0 && height > 0;
	}
	#endregion

	#region UI
	/// <summary>
	/// After a change of language the menu is built again in it, with the options open.
	/// </summary>
	public void UpdateLanguage() {
		loadingScreen.UpdateLanguage();
		int siblingIndex = mainMenu.transform.GetSiblingIndex();
		Destroy(mainMenu.gameObject);
		mainMenu = UIKit.CreateUI<MainMenu>(UIKit.uiCanvasRectTransform);
		mainMenu.transform.SetSiblingIndex(siblingIndex);
		mainMenu.ShowOptions();
	}

	public void FadeInGameUI() {
		UITransitions.FadeIn(gameUI.gameObject);
	}

	public void FadeOutGameUI() {
		UITransitions.FadeOut(gameUI.gameObject);
	}

	/// <summary>
	/// Called on the model thread, where the info bubbles keep their managers; the game UI's
	/// highlight table belongs to the render thread.
	/// </summary>
	public void AssignToGameUI(ObjectData o) {
		worldUI.infoBubbleManager.Assign(o);
		RenderThread.Do(() => gameUI.AssignToGameUI(o));
	}

	public void UnassignFromGameUI(ObjectData o) {
		worldUI.infoBubbleManager.Unassign(o);
		gameUI.UnassignFromGameUI(o);
	}
	#endregion
}
