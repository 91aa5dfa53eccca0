/*
 * Builds the build menu from three parts: a row of tool toggles, a column of search and category
 * toggles, and a placement grid that starts hidden. All of these toggles share one ToggleGroup
 * that allows every toggle to be off. Tool toggles set or clear the current mouse tool on the
 * shared control. Category and search toggles clear that tool and fade the grid in or out.
 * lastSelectedButton remembers which category the grid shows, so picking the same one again only
 * refreshes it. setUpCategoriesCoroutine tracks the single refresh coroutine allowed to run, and
 * Escape turns everything off while the grid is open.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BuildWindow : UIObject
{
	public const float BuildButtonHalfWidth = 65f;
	/// <summary>
	/// Full category width equals two half-width tool buttons plus the 1-unit layout spacing: 65 +
	/// 1 + 65 = 131.
	/// </summary>
	const float BuildButtonWidth = 131f;

	public const float BuildButtonHeight = 119f;


	/// <summary>
	/// Base icon scale; each button multiplies it by its own factor, e.g. 0.87 * 0.42 ≈ 0.37 for
	/// most category icons.
	/// </summary>
	public const float IconSize = 0.87f;

	/// <summary>
	/// Only one toggle in the group can be on at a time; allowSwitchOff is set in CreateUI so all
	/// of them may be off.
	/// </summary>
	public ToggleGroup toolGroup;

	public FlatImageToggleButton deleteTool;
	public FlatImageToggleButton moveTool;
	public FlatImageToggleButton expandTool;
	public FlatImageToggleButton fillInTool;
	public FlatImageToggleButton wallTool;
	public FlatImageToggleButton platformTool;
	public FlatImageToggleButton stairsTool;
	public FlatImageToggleButton searchButton;
	FlatImageToggleButton tankButton;
	FlatImageToggleButton equipmentButton;
	FlatImageToggleButton scenaryButton;
	FlatImageToggleButton livestockButton;
	FlatImageToggleButton layoutButton;
	FlatImageToggleButton staffButton;
	FlatImageToggleButton infrastructureButton;

	public PlaceButtonGrid placeButtonGrid;
	public Layout placeButtonLayout;
	/// <summary>
	/// Category name the grid was last set up for; SelectSearchTool resets it to null.
	/// </summary>
	public string lastSelectedButton;

	/// <summary>
	/// Non-null while a refresh started through ReplaceAnyRunningCoroutineWith is tracked. Until
	/// SetCoroutineToNull clears it, reselecting the same category will not start another refresh.
	/// </summary>
	public System.Collections.IEnumerator setUpCategoriesCoroutine;

	public override void CreateUI() {
		ScaleBy(UIKit.ScaleType.ScreenHeight);
		toolGroup = gameObject.AddComponent<ToggleGroup>();
		toolGroup.allowSwitchOff = true;
		OpenStyle(StyleSheet.BuildWindow);
		// Each Add opens a child and each Finish returns to its parent. The outer vertical layout
		// holds the horizontal tool row and the search/category column. The grid is added after
		// the outer layout closes and is offset right by one category-button width. Each category
		// lambda passes its button and the category name that the grid uses to set up its
		// contents.
		Anchor(UIAnchor.TopLeft, false).X(30f).Y(-30f)
			.Add<Layout>()
			.Vertical()
			.Spacing(1)
			.DisableChildForceExpandWidth()
			.DisableControlChildWidth()
			.Add<Layout>()
			.Horizontal()
			.Spacing(1)
			.Height(64f, false)
			.Add(out deleteTool)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(SelectDeleteTool)
			.Image("bulldozer", IconSize * 0.55f)
			.Tooltip("deleteButtonTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.DELETE))
			.Width(BuildButtonHalfWidth)
			.Finish ()
			.Add(out moveTool)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(SelectMoveTool)
			.Image("move_icon", IconSize * 0.55f)
			.Tooltip("moveButtonTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.MOVE))
			.Width(BuildButtonHalfWidth)
			.Finish ()
			.Add(out expandTool)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(SelectCarveTool)
			.Image("tiles", IconSize * 0.42f)
			.Tooltip("expandTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.EXPAND))
			.Width(BuildButtonHalfWidth)
			.Finish ()
			.Add(out fillInTool)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(SelectFillInTool)
			.Image("tilesRemove", IconSize * 0.42f)
			.Tooltip("fillInTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.FILL_IN))
			.Width(BuildButtonHalfWidth)
			.Finish ()
			.Add(out wallTool)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(SelectWallTool)
			.Image("walls", IconSize * 0.42f)
			.Tooltip("wallsTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.WALLS))
			.Width(BuildButtonHalfWidth)
			.Finish ()
			.Add(out platformTool)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(SelectPlatformTool)
			.Image("platforms", IconSize / 4f)
			.Tooltip("platformsTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.PLATFORMS))
			.Width(BuildButtonHalfWidth)
			.Finish ()
			.Add(out stairsTool)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(SelectStairsTool)
			.Image("stairs", IconSize / 4f)
			.Tooltip("stairsTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.STAIRS))
			.Width(BuildButtonHalfWidth)
			.Finish ()
			.Finish ()
			.Add(out placeButtonLayout)
			.Vertical()
			.Spacing(1)
			.DisableChildForceExpandWidth()
			.Add(out searchButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged((bool isOn) => { SelectSearchTool(isOn); })
			.Image("search", 0.55f)
			.Tooltip("searchButtonTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor(Control.Key.BUILD_MENU_SEARCH))
			.Width(BuildButtonWidth)
			.Height(35f, false)
			.Finish ()
			.Add(out tankButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(isOn => SelectPlaceTool(isOn, tankButton, "tanks"))
			.AddPlus()
			.Image("tanks", IconSize * 0.42f)
			.Tooltip("tankButtonTooltip")
			.Width(BuildButtonWidth)
			.Height(BuildButtonHeight, false)
			.SoundId("build_menu_tanks")
			.Finish ()
			.Add(out equipmentButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(isOn => SelectPlaceTool(isOn, equipmentButton, "equipment"))
			.Image("equipment", IconSize * 0.42f)
			.AddPlus()
			.Tooltip("equipmentButtonTooltip")
			.Width(BuildButtonWidth)
			.Height(BuildButtonHeight, false)
			.SoundId("build_menu_equipment")
			.Finish ()
			.Add(out livestockButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(isOn => SelectPlaceTool(isOn, livestockButton, "livestock"))
			.Image("livestock", IconSize * 0.42f)
			.AddPlus()
			.Tooltip("livestockButtonTooltip")
			.Width(BuildButtonWidth)
			.Height(BuildButtonHeight, false)
			.SoundId("build_menu_livestock")
			.Finish ()
			.Add(out scenaryButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(isOn => SelectPlaceTool(isOn, scenaryButton, "scenery"))
			.Image("scenary", IconSize * 0.42f)
			.AddPlus()
			.Tooltip("sceneryButtonTooltip")
			.Width(BuildButtonWidth)
			.Height(BuildButtonHeight, false)
			.SoundId("build_menu_scenery")
			.Finish ()
			.Add(out staffButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(isOn => SelectPlaceTool(isOn, staffButton, "staffObjects"))
			.Image("tools", IconSize * 0.42f)
			.AddPlus()
			.Tooltip("toolsButtonTooltip")
			.Width(BuildButtonWidth)
			.Height(BuildButtonHeight, false)
			.SoundId("build_menu_equipment")
			.Finish ()
			.Add(out layoutButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(isOn => SelectPlaceTool(isOn, layoutButton, "facilities"))
			.Image("facilities", IconSize * 0.73f)
			.Tooltip("facilitiesButtonTooltip")
			.AddPlus()
			.Width(BuildButtonWidth)
			.Height(BuildButtonHeight, false)
			.SoundId("build_menu_facilities")
			.Finish()
			.Add(out infrastructureButton)
			.SetToggleGroup(toolGroup)
			.OnValueChanged(isOn => SelectPlaceTool(isOn, infrastructureButton, "infrastructure"))
			.Image("infrastructure", IconSize * 0.42f)
			.AddPlus()
			.Tooltip("infrastructureButtonTooltip")
			.Width(BuildButtonWidth)
			.Height(BuildButtonHeight, false)
			.SoundId("build_menu_paint_theming")
			.Finish ()
			.Finish ()
			.Finish ()
			.Add (out placeButtonGrid).X(BuildButtonWidth).Y(-65f)
			.Finish ()
			.CloseStyle();
		// The grid stays inactive until the first category selection activates it.
		placeButtonGrid.gameObject.SetActive(false);
	}

	internal bool IsOpen()
	{
		return placeButtonGrid.IsOpen();
	}

	public override void Style() {
	}

	void Update() {
		// Escape acts only while the grid is open; DeselectAllTools then turns every toggle off.
		if (Input.GetKeyDown(KeyCode.Escape) && IsOpen()) {
			DeselectAllTools();
		}
	}

	/// <summary>
	/// Stops the tracked coroutine first, so at most one refresh started here runs at a time. It
	/// then records and starts the new one.
	/// </summary>
	internal void ReplaceAnyRunningCoroutineWith(IEnumerator newCoroutine)
	{
		if (setUpCategoriesCoroutine != null)
		{
			StopCoroutine(setUpCategoriesCoroutine);
		}

		setUpCategoriesCoroutine = newCoroutine;
		
		StartCoroutine(newCoroutine);
	}

	/// <summary>
	/// Clearing the reference lets SelectPlaceTool start a new refresh when the same category is
	/// chosen again.
	/// </summary>
	internal void SetCoroutineToNull()
	{
		setUpCategoriesCoroutine = null;
	}

	void SelectDeleteTool(bool isOn) {
		SetToolOnOff(DeleteTool.instance, isOn);
	}

	void SelectMoveTool(bool isOn) {
		SetToolOnOff(MoveTool.instance, isOn);
	}

	/// <summary>
	/// Expanding needs a loaded model without fixed floorspace. Otherwise a notification shows and
	/// all toggles are turned off.
	/// </summary>
	void SelectCarveTool(bool isOn) {
        if (ModelThread.model != null && ModelThread.model.gameParameters.fixedFloorspace == false)
        {
            SetToolOnOff(CarveTool.instance, isOn);
        }
        else
        {
            SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("expandFillInDisabled"));
            DeselectAllTools();
        }
    }

	/// <summary>
	/// Uses the same floorspace check as SelectCarveTool; the fill-in toggle drives WallTool.
	/// </summary>
	void SelectFillInTool(bool isOn) {
		if (ModelThread.model != null && ModelThread.model.gameParameters.fixedFloorspace == false)
		{
			SetToolOnOff(WallTool.instance, isOn);
		}
		else
		{
			SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("expandFillInDisabled"));
			DeselectAllTools();
		}
	}

	/// <summary>
	/// The wall toggle drives PartitionTool, not WallTool.
	/// </summary>
	void SelectWallTool(bool isOn) {
		SetToolOnOff (PartitionTool.instance, isOn);
	}

	void SelectPlatformTool(bool isOn) {
        SetToolOnOff(PlatformTool.instance, isOn);
    }
	
	void SelectStairsTool(bool isOn) {
        SetToolOnOff(StairsTool.instance, isOn);
    }

	void SelectPaintTool(bool isOn) {
		SetToolOnOff(PaintTool.instance, isOn);
	}

	void SelectRemoveTileTool(bool isOn) {
		SetToolOnOff(WallTool.instance, isOn);
	}

	/// <summary>
	/// When on, it clears the current tool and leaves search mode. A newly chosen name rebuilds the
	/// categories and activates the grid. The same name only starts a refresh, and only if none is
	/// tracked. The grid then fades in and the name is recorded. When off, the grid fades out and
	/// PlaceTool is cleared if it is current. Example: tanks then equipment rebuilds twice, while
	/// tanks, off, tanks rebuilds once and then refreshes.
	/// </summary>
	void SelectPlaceTool(bool isOn, FlatImageToggleButton button, string buttonName) {
		if (isOn) {
			SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
			placeButtonGrid.SwitchToSearch(false);
			// SetUpCategories receives true and, when the name changes, runs in place of Refresh.
			if (lastSelectedButton != buttonName)
			{
				placeButtonGrid.SetUpCategories(buttonName, true);
				placeButtonGrid.gameObject.SetActive(true);
			}
			else if (setUpCategoriesCoroutine == null)
			{
				ReplaceAnyRunningCoroutineWith(placeButtonGrid.Refresh());
			}

			UITransitions.FadeIn(placeButtonGrid.gameObject, 0.1f);
			lastSelectedButton = buttonName;
		} else {
			UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
			SetToolOnOff (PlaceTool.instance, false);
		}
	}

	/// <summary>
	/// Search always restarts the refresh, replacing any running one, then fades the grid in and
	/// switches it to search mode.
	/// </summary>
	void SelectSearchTool(bool isOn)
	{
		if (isOn)
		{
			SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
			ReplaceAnyRunningCoroutineWith(placeButtonGrid.Refresh());
			UITransitions.FadeIn(placeButtonGrid.gameObject, 0.1f);
			placeButtonGrid.SwitchToSearch(true);
			// Null makes the next category selection rebuild its categories, because the grid now
			// shows search results.
			lastSelectedButton = null;
		} else 
		{
			UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
		}
	}

	/// <summary>
	/// Turning a toggle off clears the tool only if it is still current. This way an off event from
	/// a previously active toggle cannot wipe a tool that another toggle just set.
	/// </summary>
	public void SetToolOnOff(MouseTool tool, bool isOn) {
		if (isOn) {
			SingletonPrefab<Backbone>.instance.control.currentTool = tool;
		}
		else {
			if (SingletonPrefab<Backbone>.instance.control.currentTool == tool) {
				SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
			}
		}
	}

	/// <summary>
	/// Turning the toggles off fires their own off callbacks. In search mode the grid is also faded
	/// out here directly.
	/// </summary>
	public void DeselectAllTools() {
		toolGroup.SetAllTogglesOff ();
		if (placeButtonGrid.IsSearchMode())
		{
			UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
		}
	}

	internal void UpdateOnRankUp()
	{
		placeButtonGrid.UpdateOnRankUp();
	}

}
