/*
 * Builds a row holding a checkbox and a label, with a slider below it padded by fixed spacers.
 * Ticking the box enables the slider and restores the label colour. Clearing it disables the
 * slider and applies DisabledColor to the label. Whenever the slider moves visually, the label is
 * rebuilt: the localized string for labelCode gets the value, formatted by GetStringValueFromValue
 * and tinted with the slider's colour. A SetLabel overload must therefore run before the slider
 * moves.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class CheckboxSlider : Layout {

	TextWrapper label;

	Slider slider;

	string labelCode;

	Func<float, string> GetStringValueFromValue;

	Color labelColor;

	/// <summary>
	/// Colour applied to the label while the checkbox is cleared.
	/// </summary>
	static Color DisabledColor = Utility.ColorFromHex(0x777777FF);

	public override void CreateUI () {
		base.CreateUI();
		Vertical();
			Add<Layout>().Horizontal().FlexibleHeight(5)
				.Add<CheckBox>().SetOnValueChanged(OnCheckedChanged).FitWidthToHeight(1)
				.Finish()
				.Add<TextWrapper>(out label).Alignment(TextAlignmentOptions.Midline)
				.Finish()
			.Finish()
			.Add<Spacer>().Height(3)
			.Finish()
			.FlexibleHeight(3)
			.Add<Layout>().Horizontal().FlexibleHeight(11)
				.Add<Spacer>().Width(10)
			.Finish()
			.Add<Slider>(out slider).FlexibleWidth(1e10f)
			.Finish()
			.Add<Spacer>().Width(10)
			.Finish()
		.Finish()
		.Finish();

		slider.SetValueChangedVisualOnly((float value) => {
			label.Text(SS.Get(labelCode, GetStringValueFromValue(value).SetColor(slider.sliderColor.ToHex())));
		});
	}

	void OnCheckedChanged (bool value) {
		if (value) {
			slider.Enable();
			label.Color(labelColor);
		} else {
			slider.Disable();
			// The current label colour is saved before it is replaced, so that ticking the box
			// again can restore it.
			labelColor = label.text.color;
			label.Color(DisabledColor);
		}
	}

	public override void Style () {
		base.Style();
	}

	public CheckboxSlider SetLabel (string text) {
		labelCode = text;
		GetStringValueFromValue += (float value) => {
			// Default formatting treats the value as a fraction and shows a percentage number:
			// 0.254 becomes RoundToInt(25.4), which gives "25".
			return Mathf.RoundToInt(value * 100).ToString();
		};
		return this;
	}

	public CheckboxSlider SetLabel (string text, Func<float, string> getStringValueFromValue) {
		labelCode = text;
		GetStringValueFromValue = getStringValueFromValue;
		return this;
	}

	public CheckboxSlider SetValueChanged (Action<float> onValueChanged) {
		slider.SetValueChanged(onValueChanged);
		return this;
	}

	public CheckboxSlider SetValueChangedVisualOnly (Action<float> onValueChangedVisualOnly) {
		slider.SetValueChangedVisualOnly(onValueChangedVisualOnly);
		return this;
	}

	public void SetSliderValue (float whenEfficiencyDropsValue) {
		// The value is pushed through SetPositionExternal rather than set directly on the slider.
		slider.SetPositionExternal(whenEfficiencyDropsValue);
	}
}
