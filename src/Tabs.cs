using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// A row of text tabs, one toggle each in a shared group; turning a tab on shows its content and
/// turning it off hides it. Tabs are numbered in the order they were added. With UseCanvasGroup the
/// content fades in when shown.
/// </summary>
public class Tabs : Layout {
	ToggleGroup toggleGroup;
	List<FlatTextToggleButton> tabs = new List<FlatTextToggleButton>();
	List<UIObject> contents = new List<UIObject>();
	bool useCanvasGroup;

	public override void CreateUI() {
		base.CreateUI();
		toggleGroup = gameObject.AddComponent<ToggleGroup>();
		toggleGroup.allowSwitchOff = false;
	}

	public Tabs UseCanvasGroup(bool value) {
		useCanvasGroup = value;
		return this;
	}

	/// <summary>
	/// The tab takes the style open at this call.
	/// </summary>
	public Tabs AddTextTab(string label, UIObject content) {
		FlatTextToggleButton tab;
		Add(out tab).Text(label).FlexibleWidth().Finish();
		tab.SetToggleGroup(toggleGroup);
		tab.OnValueChanged(delegate (bool on) {
			ShowContent(content, on);
		});
		tabs.Add(tab);
		contents.Add(content);
		return this;
	}

	public void SelectTab(int index) {
		for (int i = 0; i < contents.Count; i++) {
			ShowContent(contents[i], i == index);
		}
		tabs[index].isOn = true;
	}

	void ShowContent(UIObject content, bool show) {
		if (show && useCanvasGroup) {
			UITransitions.FadeIn(content.gameObject);
		} else {
			content.gameObject.SetActive(show);
		}
	}
}
