using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A box showing plus or minus; plus means collapsed, and it starts as plus. A click flips it while
/// interactable. The callback gets isPlus and runs only when the state changes.
/// </summary>
public class CheckBoxPlusMinus : UIObject, IPointerClickHandler {
	public Image background;
	public ImageWrapper icon;
	bool isPlus = true;
	bool interactable = true;
	Action<bool> onValueChanged;

	public override void CreateUI() {
		Pivot(UIAnchor.Center);
		background = gameObject.AddComponent<Image>();
		Add(out icon).Image("plus").Anchor(UIAnchor.Stretch).Finish();
	}

	public override void Style() {
		background.color = style.buttonColorBlock.normalColor;
		icon.Color(style.iconColorBlock.normalColor);
	}

	public CheckBoxPlusMinus SetOnValueChanged(Action<bool> onValueChanged) {
		this.onValueChanged += onValueChanged;
		return this;
	}

	public CheckBoxPlusMinus SetPlus(bool value, bool ignoreCallback = false) {
		if (isPlus == value) {
			return this;
		}
		isPlus = value;
		icon.Image(value ? "plus" : "minus");
		if (!ignoreCallback && onValueChanged != null) {
			onValueChanged(value);
		}
		return this;
	}

	public bool IsPlus() {
		return isPlus;
	}

	public void Toggle() {
		SetPlus(!isPlus);
	}

	public CheckBoxPlusMinus Interactable(bool value) {
		interactable = value;
		return this;
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (interactable) {
			Backbone.instance.PlaySound(SoundData.Create("click_" + soundId));
			Toggle();
		}
	}
}
