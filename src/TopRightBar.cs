using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The view toggles at the top right of the game screen: walls dropped away, pipe lines, warning,
/// size, need and view-rate bubbles, point bubbles always shown, and the point floats. All start
/// off, and ResetToggleValues puts them back there when a game ends.
/// </summary>
public class TopRightBar : Layout {
	const float ButtonSize = 50f;

	FlatImageToggleButton dropawayToggle;
	FlatImageToggleButton pipeLinesToggle;
	FlatImageToggleButton warningsToggle;
	FlatImageToggleButton sizeBubblesToggle;
	FlatImageToggleButton needsToggle;
	FlatImageToggleButton viewRateToggle;
	FlatImageToggleButton pointBubblesAlwaysToggle;
	/// <summary>
	/// On hides the point floats (CameraControl reads it when entering the walking view).
	/// </summary>
	public FlatImageToggleButton pointBubbleToggle;

	/// <summary>
	/// Whether walls that can drop away are dropped; each such object reads it when placed.
	/// </summary>
	public bool currentDropdownValue;

	public override void CreateUI() {
		base.CreateUI();
		Horizontal().Spacing(1).DisableChildForceExpandWidth().Anchor(UIAnchor.TopRight).Pivot(UIAnchor.TopRight).Height(ButtonSize);
		OpenStyle(StyleSheet.TopRightButtons);
		dropawayToggle = AddToggle("dropaway", "dropawayTooltip", SetDropaway);
		pipeLinesToggle = AddToggle("pipes", "pipeLinesTooltip", on => Backbone.instance.worldUI.pipeLinesOff = on);
		warningsToggle = AddToggle("warnings", "warningsTooltip", on => Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff = on);
		sizeBubblesToggle = AddToggle("size", "sizeBubblesTooltip", on => Backbone.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn = on);
		needsToggle = AddToggle("needs", "needsTooltip", on => Backbone.instance.worldUI.infoBubbleManager.needsAlwaysOff = on);
		viewRateToggle = AddToggle("view_rate", "viewRateTooltip", on => Backbone.instance.worldUI.infoBubbleManager.viewRateOn = on);
		pointBubblesAlwaysToggle = AddToggle("prestige", "pointBubblesTooltip", on => Backbone.instance.worldUI.infoBubbleManager.pointBubblesAlwaysOn = on);
		pointBubbleToggle = AddToggle("point_floats", "pointFloatsTooltip", SetPointFloats);
		CloseStyle();
	}

	FlatImageToggleButton AddToggle(string sprite, string tooltip, Action<bool> onChanged) {
		FlatImageToggleButton toggle;
		Add(out toggle).Image(sprite, 0.5f).Tooltip(tooltip).OnValueChanged(on => onChanged(on)).Width(ButtonSize).Height(ButtonSize).Finish();
		return toggle;
	}

	public override void Style() {
		base.Style();
	}

	void SetDropaway(bool on) {
		currentDropdownValue = on;
		if (ModelThread.model == null) {
			return;
		}
		ModelThread.Do(() => {
			foreach (ObjectData d in ModelThread.model.CycleObjectsByHasSpec("dropaway")) {
				d.dropaway.SetDropped(on);
			}
		});
	}

	/// <summary>
	/// GameScene.SetPointFloatOff takes whether the floats show, as CameraControl passes it.
	/// </summary>
	void SetPointFloats(bool hidden) {
		if (Backbone.instance.gameScene != null) {
			Backbone.instance.gameScene.SetPointFloatOff(!hidden);
		}
	}

	public void ResetToggleValues() {
		dropawayToggle.isOn = false;
		pipeLinesToggle.isOn = false;
		warningsToggle.isOn = false;
		sizeBubblesToggle.isOn = false;
		needsToggle.isOn = false;
		viewRateToggle.isOn = false;
		pointBubblesAlwaysToggle.isOn = false;
		pointBubbleToggle.isOn = false;
	}
}
