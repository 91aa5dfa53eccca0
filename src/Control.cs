/*
 * Reads rebindable hotkeys every frame and turns them into game actions: cheat edits queued onto
 * the model thread, build-window tool toggles, screenshots, pause, leaving to the menu with
 * Escape, and copying the spec or paint theme of whatever the active mouse tool is hovering.
 * Bindings are cached per action from GlobalSave as a primary (false) and secondary (true)
 * combination. Until LoadControlSettings has filled that cache, every lookup falls back to null
 * and every key query returns false. IsKeyDown and IsKeyUp each report at most one match per frame
 * through latches that LateUpdate clears. The class also owns the current mouse tool, its lock,
 * and the screen-to-world ray helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Control : MonoBehaviour
{
    /// <summary>
    /// Every value here gets a binding slot, because LoadControlSettings walks all members of this
    /// enum and asks GlobalSave for both combinations of each.
    /// </summary>
    public enum Key { 
		UP, DOWN, LEFT, RIGHT, ZOOM_IN, ZOOM_OUT, PRINT_SCREEN, PRINT_SCREEN_NO_UI, ROTATE_CLOCKWISE, ROTATE_ANTICLOCKWISE, SAVE_GAME_1, SAVE_GAME_2, SAVE_GAME_3, SAVE_GAME_4,
		SAVE_GAME_5, SAVE_GAME_6, SAVE_GAME_7, SAVE_GAME_8, SAVE_GAME_9, SAVE_GAME_0, LOAD_GAME_1, LOAD_GAME_2, LOAD_GAME_3, LOAD_GAME_4, LOAD_GAME_5, LOAD_GAME_6, LOAD_GAME_7, LOAD_GAME_8, 
		LOAD_GAME_9, LOAD_GAME_0, PAUSE, SPEED_UP, SPEED_DOWN, ROTATE_CAMERA_CLOCKWISE, ROTATE_CAMERA_ANTICLOCKWISE, CENTER_CAMERA, MONEY, ECOLOGY, SCIENCE, TEST_SOMETHING, LEVELUPSTAFF, GROWUPANIMAL, BREEDANIMAL, TEST_SOMETHING_2, ORBIT_MODIFIER, ZOOM_MODIFIER, DELETE, MOVE, EXPAND, FILL_IN, WALLS, PLATFORMS, STAIRS, RETURN_TO_MENU, ZOOM_OUT_SLIDE, TOGGLE_UI, TOGGLE_SPEED, BUILD_MENU_SEARCH,
		CLOSE_ALL_WINDOWS, COPY_EXISTING_OBJECT, COPY_EXISTING_PAINT, FIRST_PERSON_UP, FIRST_PERSON_LOWER,
		PanNorth, PanSouth, NextSelection, PrevSelection, SaveCamera1, SaveCamera2, SaveCamera3, SaveCamera4, SaveCamera5, SaveCamera6, SaveCamera7, SaveCamera8, SaveCamera9, SaveCamera0,
		LoadCamera1, LoadCamera2, LoadCamera3, LoadCamera4, LoadCamera5, LoadCamera6, LoadCamera7, LoadCamera8, LoadCamera9, LoadCamera0, IncreaseSimSpeed, DecreaseSimSpeed, PrevInventory, NextInventory, ToggleInfoPanel, ToggleInterface,
		OpenMenu1, OpenMenu2, OpenMenu3, OpenMenu4, OpenMenu5, OpenMenu6, OpenMenu7, OpenMenu8, ControlModifier, GetComponentAt, ReloadSelectedCreatureRenderer, DebugAction1, DebugAction2, DebugAction3, Rotate, RenderSelected, Target, Pick, StartEndLoop, TogglePlant
	};

	/// <summary>
	/// Modifier names compared with KeyCombination.mod when a binding is matched against the
	/// modifiers currently held.
	/// </summary>
	public const string COMMAND = "command", SHIFT = "shift", CONTROL = "control";

	private UIBaseLayer uiBaseLayer;
	/// <summary>
	/// Starts as NoTool.instance rather than null, so the setter always has an existing tool to
	/// call OnDeselectTool on.
	/// </summary>
	private MouseTool _currentTool = NoTool.instance;
	/// <summary>
	/// The old tool gets OnDeselectTool before the new one gets OnSelectTool, and only when the
	/// tool actually changes; assigning the tool already in use fires neither callback.
	/// </summary>
	public MouseTool currentTool
	{
		get{
			return _currentTool;
		}
		set{
			if (value != _currentTool)
			{
				_currentTool.OnDeselectTool();
				value.OnSelectTool();
			}
			_currentTool = value;
		}
	}
	/// <summary>
	/// The tool holding the lock. While it differs from currentTool, IsToolLocked is true and
	/// Update stops driving currentTool.
	/// </summary>
	private MouseTool currentLock;

	/// <summary>
	/// Outer key is the action; the inner key is false for the primary binding and true for the
	/// secondary.
	/// </summary>
	private Dictionary<Key, Dictionary<bool, KeyCombination>> keyCombinations;

	/// <summary>
	/// Iteration order for lookups: the primary binding is always tried before the secondary.
	/// </summary>
	private bool[] primarySecondary = { false, true };

	/// <summary>
	/// Per-frame latches. After one IsKeyDown (or IsKeyUp) call returns true, every later call of
	/// that kind returns false until LateUpdate, so the order of checks in Update decides which
	/// action wins a frame.
	/// </summary>
	private bool keyUpAlready, keyDownAlready;

	/// <summary>
	/// When true, IsKeyDown, IsKeyUp and IsKey all return false and Update stops driving the
	/// current tool.
	/// </summary>
	public bool hotkeyAndToolsDisabled;

	/// <summary>
	/// When set, Update clears it and returns before reading any hotkeys, so no hotkey is handled
	/// in that frame.
	/// </summary>
	public bool inputJustFinishedEditing;

	/// <summary>
	/// Set to true only by holding Shift, G and Return together in Update; nothing in this class
	/// sets it back.
	/// </summary>
	public bool showAllLevels;
	
	/// <summary>
	/// The tool is updated before the inputJustFinishedEditing check, so the tool still runs in a
	/// frame where hotkeys are skipped.
	/// </summary>
	private void Update(){
		if(!hotkeyAndToolsDisabled && currentTool != null && !IsToolLocked()){
			currentTool.Update();
		}
		if(inputJustFinishedEditing){
			inputJustFinishedEditing = false;
			return;
		}
		// Cheat actions change the model only inside ModelThread.Do, so the edits run on the model
		// thread instead of inside this Update.
		if(Parameters.values.cheats)
		{
			if(IsKeyUp(Key.MONEY))
			{
				ModelThread.Do(() => {
					ModelThread.model.playerData.resources.ChangeMoneyAtMouse(500, ResourceData.MoneyType.None);
				});
			}
			if(IsKeyUp(Key.ECOLOGY))
			{
				ModelThread.Do(() => {
					ModelThread.model.playerData.resources.ChangePointsAtMouse(PointType.Ecology, 1000);
				});
			}
			if(IsKeyUp(Key.SCIENCE))
			{
				ModelThread.Do(() => {
					ModelThread.model.playerData.resources.ChangePointsAtMouse(PointType.Science, 1000);
				});
			}
			if(IsKeyUp(Key.TEST_SOMETHING))
			{
				ModelThread.Do(() => {
					ModelThread.model.playerData.resources.AddBasePrestige(100);
				});
			}
			if(IsKeyUp(Key.LEVELUPSTAFF))
			{
				ModelThread.Do(() => {
					// Only staff objects placed in the game world count; setting experience to 1f
					// and then asking for the message is how each one is brought to a level-up.
					var staffList = from o in ModelThread.model.objects where o.staff != null && o.inGameWorld select o;
					foreach(ObjectData staff in staffList)
					{
						staff.staff.experience = 1f;
						staff.staff.GenerateLevelUpMessageIfNotAlready();
					}
				});
			}
			if(IsKeyUp(Key.GROWUPANIMAL))
			{
				ModelThread.Do(() =>{
					// The hovered object is always read from NoTool.instance, whichever tool is
					// active.
					VisualObject visual = NoTool.instance.currentlyHovering;
					if(visual != null)
					{
						ObjectData hoveringOrHostingObject = visual.GetAssignedObjectData();
						// A non-null tank marks an enclosure; the query then picks hosted animals
						// that still have a later stage or a growsIntoSpec to grow into.
						if(hoveringOrHostingObject != null && hoveringOrHostingObject.tank != null)
						{
							//Okay we are looking at an enclosure
							var s = from data in hoveringOrHostingObject.hosting.GetObjectsHostedOnMe()
								where data.animal != null && (data.animal.stageNumber < data.GetSpec().animal.stages.Count - 1 || data.animal.stage.growsIntoSpec != null) select data;
							
							// The LINQ query is deferred, so ToList takes a snapshot first and the
							// loop never enumerates the hosted set while Grow runs.
							List<ObjectData> animalList = s.ToList();
							
							foreach(ObjectData animal in animalList)
							{
								animal.animal.Grow();
							}
						}
					}
				});
			}
			if(IsKeyUp(Key.BREEDANIMAL))
			{
				ModelThread.Do(() => {
					VisualObject visual = NoTool.instance.currentlyHovering;
					if(visual != null)
					{
						ObjectData hoveringOrHostingObject = visual.GetAssignedObjectData();
						if(hoveringOrHostingObject != null && hoveringOrHostingObject.tank != null)
						{
							//Okay we are looking at an enclosure
							var s = from data in hoveringOrHostingObject.hosting.GetObjectsHostedOnMe()
								where data.animal != null && data.animal.GetAnimalStats() != null && data.animal.GetAnimalStats().breeder != null select data;
							
							List<ObjectData> animalList = s.ToList();
							// Only the first eligible animal breeds because of the break below. It
							// is registered as both parents of a new object with the same spec,
							// placed on the same host.
							foreach(ObjectData animal in animalList)
							{
								Breeding.ParentData parentData = animal.model.playerData.autoBreedingManager.AddParent(animal);
								ObjectSpec spec = animal.GetSpec();
								ObjectData newObject =  animal.model.CreatePlaceableOnHostDirect(animal.hosting.hostObject, spec, true);
								
								Breeding.ParentData parentBaby = animal.model.playerData.autoBreedingManager.AddParent(newObject);
								if(spec.nameSelf == true)
								{
									newObject.animal.NameSelf();
								}
								animal.model.playerData.autoBreedingManager.RegisterRelationships(parentBaby, parentData, parentData);
								break;
							}
						}
					}
				});
			}
			if(IsKeyUp(Key.TEST_SOMETHING_2))
			{
				ModelThread.Do(() => {
					// Each link in the chain is checked, because a scenario or its side-objective
					// manager may be absent.
					if( ModelThread.model != null && 
						ModelThread.model.playerData.scenario != null &&
						ModelThread.model.playerData.scenario.sideObjectiveManager != null )
					{
						ModelThread.model.playerData.scenario.sideObjectiveManager.GenerateNewObjectiveInstant(1);
					}
				});
			}
		}
		// Escape is read directly rather than through the bindings, and is ignored while a build
		// window or dialog is open or mouse-look is on. The first press drops back to NoTool; a
		// press while NoTool is already active autosaves and goes to the menu.
		if(Input.GetKeyDown(KeyCode.Escape) && !keyDownAlready && !hotkeyAndToolsDisabled && SingletonPrefab<Backbone>.instance.gameUI != null && !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.IsOpen() && SingletonPrefab<Backbone>.instance.gameUI.dialog == null && !SingletonPrefab<Backbone>.instance.worldCamera.mouseLook)
		{
			if(currentTool != NoTool.instance){
				currentTool = NoTool.instance;
			} else {
				SingletonPrefab<Backbone>.instance.AutosaveThenGotoMenu(true);
			}
		}
		if(IsKeyUp(Key.PAUSE)){
			SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.ButtonClicked();
		}
		if(IsKeyUp(Key.PRINT_SCREEN)){
			// The file name is built from the current date and time, with '/' and ':' replaced by
			// '-' so those separators don't end up in the path.
			ScreenCapture.CaptureScreenshot(TakeScreenshotCamera.Path + DateTime.Now.ToShortDateString().Replace('/', '-') + " " + DateTime.Now.ToLongTimeString().Replace(':', '-') + ".png");
		}
		if(IsKeyUp(Key.PRINT_SCREEN_NO_UI)){
			// The capture without UI is handed off: the path is stored, and enabling the
			// takeScreenshotCamera component makes it take the shot.
			SingletonPrefab<Backbone>.instance.worldCamera.takeScreenshotCamera.captureSaveScreen = TakeScreenshotCamera.Path + DateTime.Now.ToShortDateString().Replace('/', '-') + " " + DateTime.Now.ToLongTimeString().Replace(':', '-') + ".png";
			SingletonPrefab<Backbone>.instance.worldCamera.takeScreenshotCamera.enabled = true;
		}
		// These build-window toggles use IsKeyDown, so only the first matching one in this order
		// can fire in a frame; the other actions here use IsKeyUp.
		if(SingletonPrefab<Backbone>.instance.gameUI != null){
			if(IsKeyDown(Key.DELETE))
			{
				SingletonPrefab<Backbone>.instance.gameUI.buildWindow.deleteTool.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.deleteTool.isOn;
			}
			if(IsKeyDown(Key.MOVE))
			{
				SingletonPrefab<Backbone>.instance.gameUI.buildWindow.moveTool.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.moveTool.isOn;
			}
			if(IsKeyDown(Key.EXPAND))
			{
				// Expand and fill-in are refused with a notification when there is no model or the
				// floorspace is fixed.
				if(ModelThread.model != null && !ModelThread.model.gameParameters.fixedFloorspace)
				{
					SingletonPrefab<Backbone>.instance.gameUI.buildWindow.expandTool.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.expandTool.isOn;
				}
				else
				{
					SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("expandFillInDisabled"));
				}
			}
			if(IsKeyDown(Key.FILL_IN))
			{
				if(ModelThread.model != null && !ModelThread.model.gameParameters.fixedFloorspace)
				{
					SingletonPrefab<Backbone>.instance.gameUI.buildWindow.fillInTool.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.fillInTool.isOn;
				}
				else
				{
					SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("expandFillInDisabled"));
				}
			}
			if(IsKeyDown(Key.WALLS))
			{
				SingletonPrefab<Backbone>.instance.gameUI.buildWindow.wallTool.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.wallTool.isOn;
			}
			if(IsKeyDown(Key.PLATFORMS))
			{
				SingletonPrefab<Backbone>.instance.gameUI.buildWindow.platformTool.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.platformTool.isOn;
			}
			if(IsKeyDown(Key.STAIRS))
			{
				SingletonPrefab<Backbone>.instance.gameUI.buildWindow.stairsTool.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.stairsTool.isOn;
			}
			if(Parameters.values.cheats && IsKeyUp(Key.RETURN_TO_MENU))
			{
				SingletonPrefab<Backbone>.instance.ExitGameAndReturnToMenu();
			}
			if(Parameters.values.cheats && IsKeyUp(Key.ZOOM_OUT_SLIDE)){
				SingletonPrefab<Backbone>.instance.worldCamera.ZoomOutTo(13, 0.66f);
			}
			if(IsKeyUp(Key.TOGGLE_SPEED))
			{
				SingletonPrefab<Backbone>.instance.gameUI.gameBar.fastForwardButton.isOn = !SingletonPrefab<Backbone>.instance.gameUI.gameBar.fastForwardButton.isOn;
			}
			if(IsKeyDown(Key.BUILD_MENU_SEARCH))
			{
				SingletonPrefab<Backbone>.instance.gameUI.buildWindow.searchButton.isOn = !SingletonPrefab<Backbone>.instance.gameUI.buildWindow.searchButton.isOn;
			}
			if(IsKeyUp(Key.CLOSE_ALL_WINDOWS))
			{
				SingletonPrefab<Backbone>.instance.gameUI.windowManager.CloseAllWindows();
			}
			if(IsKeyUp(Key.COPY_EXISTING_OBJECT))
			{
				// The hovered object comes from whichever of these four tools is active; with any
				// other tool the key does nothing.
				if(currentTool == NoTool.instance)
				{
					if(NoTool.instance.currentlyHovering != null)
					{
						CopyObject(NoTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
				else if(currentTool == DeleteTool.instance)
				{
					if(DeleteTool.instance.currentlyHovering != null)
					{
						CopyObject(DeleteTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
				else if(currentTool == MoveTool.instance)
				{
					if(MoveTool.instance.currentlyHovering != null)
					{
						CopyObject(MoveTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
				else if(currentTool == PaintTool.instance)
				{
					if(PaintTool.instance.currentlyHovering != null)
					{
						CopyObject(PaintTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
			}
			if(IsKeyUp(Key.COPY_EXISTING_PAINT))
			{
				if(currentTool == NoTool.instance)
				{
					if(NoTool.instance.currentlyHovering != null)
					{
						CopyPaint(NoTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
				else if(currentTool == DeleteTool.instance)
				{
					if(DeleteTool.instance.currentlyHovering != null)
					{
						CopyPaint(DeleteTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
				else if(currentTool == MoveTool.instance)
				{
					if(MoveTool.instance.currentlyHovering != null)
					{
						CopyPaint(MoveTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
				else if(currentTool == PaintTool.instance)
				{
					if(PaintTool.instance.currentlyHovering != null)
					{
						CopyPaint(PaintTool.instance.currentlyHovering.GetAssignedObjectData());
					}
				}
			}
		}
		if(Parameters.values.cheats && IsKeyUp(Key.TOGGLE_UI))
		{
			SingletonPrefab<Backbone>.instance.uiCamera.enabled = !SingletonPrefab<Backbone>.instance.uiCamera.enabled;
		}
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
			if (Input.GetKey (KeyCode.G) && Input.GetKey (KeyCode.Return)) {
				showAllLevels = true;
			}
		}
	}

	/// <summary>
	/// The spec is read on the model thread, and the UI switch is then queued back on the render
	/// thread. A multisize spec is swapped for its originalMultiSpec, and locked specs are ignored.
	/// PlaceTool is switched on before its spec is set.
	/// </summary>
	private void CopyObject(ObjectData obj)
	{
		if(obj != null)
		{
			ModelThread.Do(() => {
				ObjectSpec spec = obj.GetSpec();
				if(spec != null)
				{
					if(spec.multisize != null)
					{
						spec = spec.multisize.originalMultiSpec;
					}
					if(ModelThread.model.playerData.unlockableManager.IsUnlocked(spec))
					{
						RenderThread.Do(() => {
							SingletonPrefab<Backbone>.instance.gameUI.buildWindow.SetToolOnOff(PlaceTool.instance, true);
							PlaceTool.instance.SetCurrentSpec(spec);
						});
					}
				}
			});
		}
	}

	/// <summary>
	/// The theme is copied into a local on the model thread, so the render-thread closure uses that
	/// captured string instead of reading the paintable again.
	/// </summary>
	private void CopyPaint(ObjectData obj)
	{
		if(obj != null)
		{
			ModelThread.Do(() => {
				if(obj.paintable != null)						
				{
					string theme = obj.paintable.theme;
					RenderThread.Do(() => {
						SingletonPrefab<Backbone>.instance.gameUI.buildWindow.SetToolOnOff(PaintTool.instance, true);
						PaintTool.instance.SetTheme(theme);
					});
				}
			});
		}
	}

	/// <summary>
	/// Unity runs LateUpdate after every Update, so the latches cover all IsKeyDown and IsKeyUp
	/// calls from any script in the frame.
	/// </summary>
	public void LateUpdate(){
		keyUpAlready = false;
		keyDownAlready = false;
	}

	/// <summary>
	/// Rebuilds the whole cache, assigning both slots for every action even when GlobalSave returns
	/// null; a null slot then counts as unbound in every lookup.
	/// </summary>
	public void LoadControlSettings(){
		keyCombinations = new Dictionary<Key, Dictionary<bool, KeyCombination>>();
		GlobalSave global = GlobalSave.instance;
		foreach (Key k in Enum.GetValues(typeof(Key))) {         
			keyCombinations[k] = new Dictionary<bool, KeyCombination>();
			keyCombinations[k][false] = global.GetKeyCombination(k, false);
			keyCombinations[k][true] = global.GetKeyCombination(k, true);
		}
	}

	/// <summary>
	/// Writes to GlobalSave first, then to the cache. The action must already be in the cache from
	/// LoadControlSettings, or the indexer throws.
	/// </summary>
	public void SaveKeyCombination(Key key, KeyCombination keyCombination, bool secondary){
		GlobalSave.instance.SaveKeyCombination(key, keyCombination, secondary);
		keyCombinations[key][secondary] = keyCombination;
	}

	/// <summary>
	/// Returns null for an unbound slot, and also when the cache hasn't been loaded yet, because
	/// the exception is swallowed.
	/// </summary>
	public KeyCombination GetKeyCombination(Key key, bool secondary){
		try{
			return keyCombinations[key][secondary];
		} catch (Exception){
			return null;
		}
	}

	/// <summary>
	/// For each binding, the held modifiers must match exactly before the key is tested. For
	/// example, a plain S binding is skipped while Shift is held, and a Shift+S binding is skipped
	/// when Shift is up. A binding whose key is itself a Shift, Control or Command key passes its
	/// own modifier check.
	/// </summary>
	public bool IsKeyDown(Key key){
		if(keyDownAlready || hotkeyAndToolsDisabled){
			return false;
		}
		foreach(bool secondary in primarySecondary){
			KeyCombination kc;
			try{
				kc = keyCombinations[key][secondary];
			} catch (Exception){
				kc = null;
			}
			if(kc != null){
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
					if(kc.mod == SHIFT || kc.key == KeyCode.RightShift || kc.key == KeyCode.LeftShift){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == SHIFT){
					continue;
				}
				if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
					if(kc.mod == CONTROL || kc.key == KeyCode.RightControl || kc.key == KeyCode.LeftControl){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == CONTROL){
					continue;
				}
				if(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)){
					if(kc.mod == COMMAND || kc.key == KeyCode.RightCommand || kc.key == KeyCode.LeftCommand){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == COMMAND){
					continue;
				}
				// Return and KeypadEnter are not reported while a ConfirmationDialog exists in the
				// scene; the latch stays unset in that case.
				if(Input.GetKeyDown(kc.key)){
					if(kc.key == KeyCode.Return || kc.key == KeyCode.KeypadEnter){
						if(FindObjectOfType<ConfirmationDialog>() != null){
							return false;
						}
					}
					keyDownAlready = true;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Applies the same modifier matching as IsKeyDown but tests the release of the key, with its
	/// own separate latch, so one key-down and one key-up can both be reported in a frame.
	/// </summary>
	public bool IsKeyUp(Key key){
		if(keyUpAlready || hotkeyAndToolsDisabled){
			return false;
		}
		foreach(bool secondary in primarySecondary){
			KeyCombination kc;
			try{
				kc = keyCombinations[key][secondary];
			} catch (Exception){
				kc = null;
			}
			if(kc != null){
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
					if(kc.mod == SHIFT || kc.key == KeyCode.RightShift || kc.key == KeyCode.LeftShift){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == SHIFT){
					continue;
				}
				if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
					if(kc.mod == CONTROL || kc.key == KeyCode.RightControl || kc.key == KeyCode.LeftControl){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == CONTROL){
					continue;
				}
				if(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)){
					if(kc.mod == COMMAND || kc.key == KeyCode.RightCommand || kc.key == KeyCode.LeftCommand){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == COMMAND){
					continue;
				}
				
				if(Input.GetKeyUp(kc.key)){
					if(kc.key == KeyCode.Return || kc.key == KeyCode.KeypadEnter){
						if(FindObjectOfType<ConfirmationDialog>() != null){
							return false;
						}
					}
					keyUpAlready = true;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Reports whether the key is being held. It has no latch, so any number of IsKey queries can
	/// be true in the same frame; the modifier and Enter rules are the same as in IsKeyDown.
	/// </summary>
	public bool IsKey(Key key){
		if(hotkeyAndToolsDisabled){
			return false;
		}
		foreach(bool secondary in primarySecondary){
			KeyCombination kc;
			try{
				kc = keyCombinations[key][secondary];
			} catch (Exception){
				kc = null;
			}
			if(kc != null){
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
					if(kc.mod == SHIFT || kc.key == KeyCode.RightShift || kc.key == KeyCode.LeftShift){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == SHIFT){
					continue;
				}
				if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
					if(kc.mod == CONTROL || kc.key == KeyCode.RightControl || kc.key == KeyCode.LeftControl){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == CONTROL){
					continue;
				}
				if(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)){
					if(kc.mod == COMMAND || kc.key == KeyCode.RightCommand || kc.key == KeyCode.LeftCommand){
						//do nothing
					} else {
						continue;
					}
				} else if(kc.mod == COMMAND){
					continue;
				}
				
				if(Input.GetKey(kc.key)){
					if(kc.key == KeyCode.Return || kc.key == KeyCode.KeypadEnter){
						if(FindObjectOfType<ConfirmationDialog>() != null){
							return false;
						}
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Pixel coordinates are divided by the UI canvas pixel size to give viewport coordinates, e.g.
	/// (960, 540) on a 1920x1080 canvas becomes (0.5, 0.5), the screen centre. The ray is then cast
	/// onto a horizontal plane at worldYLevel.
	/// </summary>
	public Vector3 CalculateWorldPosition(Vector2 pixelPos, float worldYLevel = 0f){
		pixelPos.x /= UIKit.uiCanvas.pixelRect.width;
		pixelPos.y /= UIKit.uiCanvas.pixelRect.height;
		Ray ray = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.ViewportPointToRay(pixelPos);
		// Horizontal plane at height worldYLevel; the result is where the ray meets it.
		Plane plane = new Plane(Vector3.up, new Vector3(0, worldYLevel, 0));
		float dist;
		plane.Raycast(ray, out dist);
		return ray.GetPoint(dist);
	}

	/// <summary>
	/// Returns a visual object only when the first physics hit carries a SubCollider on the hit
	/// transform; a miss, or a hit without one, returns null.
	/// </summary>
	public VisualObject RayCastForVisualObject(Vector2 pixelPos){
		pixelPos.x /= UIKit.uiCanvas.pixelRect.width;
		pixelPos.y /= UIKit.uiCanvas.pixelRect.height;
		Ray ray = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.ViewportPointToRay(pixelPos);
		RaycastHit hitInfo;
		bool hit = Physics.Raycast (ray, out hitInfo);
		if(hit){
			SubCollider subCol = hitInfo.transform.GetComponent<SubCollider>();
			if(subCol != null){
				return subCol.GetVisualObject();
			}
		}
		return null;
	}

	/// <summary>
	/// The lock blocks only tools other than its holder, so the tool that locked itself keeps
	/// running.
	/// </summary>
	public bool IsToolLocked(){
		return currentLock != null && currentLock != currentTool;
	}

	/// <summary>
	/// Only the tool holding the lock can release it; an unlock from any other tool is logged and
	/// ignored.
	/// </summary>
	public void SetToolLocked(MouseTool tool, bool value){
		if(value){
			currentLock = tool;
		} else {
			if(currentLock == tool){
				currentLock = null;
			} else {
				UnityEngine.Debug.Log(tool.ToString() + " is no longer the current tool, ignoring call to unlock.");
			}
		}
	}

	/// <summary>
	/// Uses the first bound combination, primary before secondary, and returns its key name in
	/// parentheses with a leading space so it can be appended to a label. The modifier is not
	/// included. Returns an empty string when neither slot is bound.
	/// </summary>
	internal string GetTranslatedHotkeyFor(Key key)
	{
		foreach(bool secondary in primarySecondary)
		{
			KeyCombination kc;
			try{
				kc = keyCombinations[key][secondary];
			} catch (Exception){
				kc = null;
			}
			if(kc != null)
			{
				// The lookup key is "keyName." plus the KeyCode name, e.g. KeyCode.Space gives
				// "keyName.Space"; if no translation exists, the raw KeyCode name is used.
				string translationKey = "keyName." + kc.key.ToString();
				string hotkey;
				if(SS.Exists(translationKey))
				{
					hotkey = SS.Get(translationKey);
				}
				else
				{
					hotkey = kc.key.ToString();
				}
				return " (" + hotkey + ")";
			}
		}
		return string.Empty;
	}



}
