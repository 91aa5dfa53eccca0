using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tab per current scenario section, in a row above the game bar, and the objectives window
/// above them showing the section whose tab is on. The scenario reports each objective's state
/// here; a completed section animates out, runs its completion and loses its tab; an abandoned one
/// is deleted from the scenario.
/// </summary>
public class ObjectiveToggles : UIObject {
	const float TabSize = 45f;
	const float ObjectivesWindowWidth = 295f;

	Layout tabRow;
	ToggleGroup toggleGroup;
	ObjectivesWindow objectivesWindow;
	Dictionary<ScenarioSection, FlatImageToggleButton> tabBySection = new Dictionary<ScenarioSection, FlatImageToggleButton>();
	List<ScenarioSection> sections = new List<ScenarioSection>();
	HashSet<ScenarioSection> completing = new HashSet<ScenarioSection>();

	public override void CreateUI() {
		Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomLeft).X(10).Y(84 + TabSize + 10).Width(ObjectivesWindowWidth).Height(0);
		Add(out tabRow).Horizontal().Spacing(2).DisableChildForceExpandWidth().Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.TopLeft).Width(ObjectivesWindowWidth).Height(TabSize)
			.AddComponent(out toggleGroup)
		.Finish();
		toggleGroup.allowSwitchOff = true;
		OpenStyle(StyleSheet.Window)
			.Add(out objectivesWindow).Finish()
		.CloseStyle();
		// Hidden as a faded-out window is: SetSection opens it only while its canvas group is off.
		objectivesWindow.canvasGroup.SetActive(false);
		objectivesWindow.gameObject.SetActive(false);
	}

	public override void Style() {
	}

	/// <summary>
	/// The new tab is shown at once when no other is on.
	/// </summary>
	public void AddObjectiveTab(ScenarioSection section) {
		if (!tabBySection.ContainsKey(section)) {
			FlatImageToggleButton tab;
			OpenStyle(StyleSheet.Global);
			OpenStyle(StyleSheet.GameUI);
			OpenStyle(StyleSheet.ObjectiveToggle);
			tabRow.Add(out tab).Image(section.mainSection ? "objective" : "side_objective", 0.6f).Tooltip(section.titleId == null ? section.sectionId : section.titleId).Width(TabSize).Height(TabSize).Finish();
			CloseStyle();
			CloseStyle();
			CloseStyle();
			tab.SetToggleGroup(toggleGroup);
			tab.OnValueChanged(on => TabChanged(section, on));
			tabBySection[section] = tab;
			sections.Add(section);
			if (!toggleGroup.AnyTogglesOn()) {
				tab.isOn = true;
			}
		}
		ModelThread.Do(section.SetHasTab);
	}

	void TabChanged(ScenarioSection section, bool on) {
		if (on) {
			objectivesWindow.SetSection(section);
		} else if (!toggleGroup.AnyTogglesOn() && objectivesWindow.currentSection == section) {
			Backbone.instance.gameUI.windowManager.DismissSingleWindow(objectivesWindow);
		}
	}

	public void SetObjectiveComplete(ScenarioSection section, Objective objective, bool value) {
		if (objectivesWindow.currentSection == section) {
			objectivesWindow.SetObjectiveComplete(objective, value);
		}
	}

	public void UpdateObjectiveText(ScenarioSection section) {
		if (objectivesWindow.currentSection == section) {
			objectivesWindow.UpdateObjectiveText();
		}
	}

	/// <summary>
	/// The scenario reports a finished section on every pass until its completion has run, so a
	/// section already animating out is ignored.
	/// </summary>
	public void SectionComplete(ScenarioSection section) {
		FlatImageToggleButton tab;
		if (completing.Contains(section) || !tabBySection.TryGetValue(section, out tab)) {
			return;
		}
		completing.Add(section);
		if (!tab.isOn) {
			tab.isOn = true;
		} else if (!objectivesWindow.gameObject.activeSelf) {
			objectivesWindow.SetSection(section);
		}
		objectivesWindow.AnimateOut();
		StartCoroutine(Utility.DoWithDelay(1f, () => {
			completing.Remove(section);
			RemoveTab(section);
		}));
	}

	public void SectionAbandoned(ScenarioSection section) {
		ModelThread.Do(() => {
			if (ModelThread.model.playerData.scenario.SectionExists(section.sectionId)) {
				ModelThread.model.playerData.scenario.DeleteSection(section.sectionId);
			}
		});
		if (objectivesWindow.currentSection == section) {
			objectivesWindow.FadeOut();
		}
		RemoveTab(section);
	}

	/// <summary>
	/// The first remaining tab is shown in the removed one's place.
	/// </summary>
	void RemoveTab(ScenarioSection section) {
		FlatImageToggleButton tab;
		if (!tabBySection.TryGetValue(section, out tab)) {
			return;
		}
		tabBySection.Remove(section);
		sections.Remove(section);
		tab.SetToggleGroup(null);
		Destroy(tab.gameObject);
		if (sections.Count > 0 && !toggleGroup.AnyTogglesOn()) {
			tabBySection[sections[0]].isOn = true;
		}
	}
}
