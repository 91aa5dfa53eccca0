using System;

/// <summary>
/// A label with a small check box at its right end.
/// </summary>
public class TextCheck : UIObject {
	TextWrapper label;
	CheckBox checkBox;

	public override void CreateUI() {
		Pivot(UIAnchor.Center);
		Add(out checkBox).Anchor(UIAnchor.MiddleRight).Pivot(UIAnchor.MiddleRight).Width(20).Height(20).Finish();
		Add(out label).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Margin(0, 30, 0, 0).Anchor(UIAnchor.Stretch).Finish();
	}

	public TextCheck Text(string text) {
		label.Text(text);
		return this;
	}

	public TextCheck OnValueChanged(Action<bool> onValueChanged) {
		checkBox.SetOnValueChanged(onValueChanged);
		return this;
	}
}
