using UnityEngine;

/// <summary>
/// A widget's delayed tooltip: once the pointer has rested on the owner for Delay seconds, the
/// game tooltip shows the string key (with its insert). The owner ticks Update every frame and
/// reports hover in and out.
/// </summary>
public class TooltipHelper {
	const float Delay = 0.5f;

	string key;
	string insert;
	bool hovering;
	float hoverTime;

	public TooltipHelper(string key) {
		this.key = key;
	}

	public TooltipHelper(string key, string insert) {
		this.key = key;
		this.insert = insert;
	}

	public void Update() {
		if (!hovering) {
			return;
		}
		hoverTime += Time.deltaTime;
		if (hoverTime >= Delay) {
			hovering = false;
			string text = insert == null ? SS.Get(key) : SS.Get(key, insert);
			Backbone.instance.gameUI.tooltip.SetTooltipNow(text, this, true);
		}
	}

	public void HoverOver() {
		hovering = true;
		hoverTime = 0f;
	}

	public void hoverOut() {
		hovering = false;
		Backbone.instance.gameUI.tooltip.HideTooltip(this);
	}
}
