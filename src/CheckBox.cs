using System;
using UnityEngine.UI;

/// <summary>
/// A square Toggle tinted from the style's button colours, with a tick shown while on.
/// </summary>
public class CheckBox : UIObject {
	public Toggle toggle;
	ImageWrapper tick;

	public override void CreateUI() {
		Pivot(UIAnchor.Center);
		Image background = gameObject.AddComponent<Image>();

		toggle = gameObject.AddComponent<Toggle>();
		toggle.targetGraphic = background;
		toggle.DisableNavigation();

		Add(out tick).Image("tick").Anchor(UIAnchor.Stretch).Finish();
		toggle.graphic = tick.image;
	}

	public override void Style() {
		toggle.colors = style.buttonColorBlock;
	}

	public CheckBox SetOnValueChanged(Action<bool> onValueChanged) {
		toggle.onValueChanged.AddListener(delegate (bool b) {
			onValueChanged(b);
		});
		return this;
	}
}
