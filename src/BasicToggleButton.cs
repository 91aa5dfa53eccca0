using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The Toggle version of BasicButton: the background is tinted from the style's button colours,
/// and an image over the whole button (or a bar on the left, see LeftBar) is the Toggle's graphic,
/// shown while on.
/// Hover and click play "hover_"/"click_" + soundId while interactable.
/// </summary>
public class BasicToggleButton : UIObject, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
	public Toggle toggle;
	Image background;
	ImageWrapper on;

	public bool isOn { get { return toggle.isOn; } set { toggle.isOn = value; } }

	Action<bool> OnClick;
	Action onPointerEnter;
	Action onPointerExit;
	bool borderOnlyOnHover;

	public override void CreateUI() {
		Pivot(UIAnchor.Center);
		background = gameObject.AddComponent<Image>();

		toggle = gameObject.AddComponent<Toggle>();
		toggle.targetGraphic = background;
		toggle.DisableNavigation();

		Add(out on).Anchor(UIAnchor.BotStretch).Finish();
		toggle.graphic = on.image;
	}

	public override void Style() {
		toggle.colors = style.buttonColorBlock;
		on.image.color = style.toggleOnColor;
	}

	public BasicToggleButton SetToggleGroup(ToggleGroup toggleGroup) {
		toggle.group = toggleGroup;
		return this;
	}

	public BasicToggleButton OnValueChanged(UnityAction<bool> onValueChanged) {
		toggle.onValueChanged.AddListener(onValueChanged);
		return this;
	}

	/// <summary>
	/// Runs only when the toggle turns on.
	/// </summary>
	public BasicToggleButton OnToggleSelected(Action onSelected) {
		toggle.onValueChanged.AddListener(delegate (bool b) {
			if (b) {
				onSelected();
			}
		});
		return this;
	}

	/// <summary>
	/// Click handlers accumulate and get the negation of isOn as read when the click arrives; the
	/// enter and exit setters below replace the previous handler.
	/// </summary>
	public BasicToggleButton SetOnClick(Action<bool> onClick) {
		OnClick += onClick;
		return this;
	}

	public BasicToggleButton SetOnPointerEnter(Action onPointerEnter) {
		this.onPointerEnter = onPointerEnter;
		return this;
	}

	public BasicToggleButton SetOnPointerExit(Action onPointerExit) {
		this.onPointerExit = onPointerExit;
		return this;
	}

	public BasicToggleButton SetInteractable(bool v) {
		toggle.interactable = v;
		return this;
	}

	/// <summary>
	/// Moves the on bar to the left edge, width pixels wide (scaled).
	/// </summary>
	public BasicToggleButton LeftBar(int width) {
		on.Anchor(UIAnchor.UpperLeft).Pivot(UIAnchor.MiddleLeft).Width(width);
		return this;
	}

	public BasicToggleButton ShowToggleOnGraphic(bool value) {
		on.gameObject.SetActive(value);
		return this;
	}

	public BasicToggleButton SetColorBlock(ColorBlock colorBlock) {
		toggle.colors = colorBlock;
		return this;
	}

	public BasicToggleButton SetHighlightColor(Color color) {
		ColorBlock colors = toggle.colors;
		colors.highlightedColor = color;
		colors.pressedColor = color;
		toggle.colors = colors;
		return this;
	}

	/// <summary>
	/// While hovered the background shrinks to its frame, so the highlight shows as a border.
	/// </summary>
	public BasicToggleButton SetBorderOnlyOnHover() {
		borderOnlyOnHover = true;
		background.sprite = UIKit.GetSprite("2pxborder");
		background.type = Image.Type.Sliced;
		return this;
	}

	public virtual void OnPointerEnter(PointerEventData eventData) {
		if (!toggle.interactable) {
			return;
		}
		Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
		if (borderOnlyOnHover) {
			background.fillCenter = false;
		}
		if (onPointerEnter != null) {
			onPointerEnter();
		}
	}

	public virtual void OnPointerExit(PointerEventData eventData) {
		if (!toggle.interactable) {
			return;
		}
		if (borderOnlyOnHover) {
			background.fillCenter = true;
		}
		if (onPointerExit != null) {
			onPointerExit();
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (!toggle.interactable) {
			return;
		}
		Backbone.instance.PlaySound(SoundData.Create("click_" + soundId));
		if (OnClick != null) {
			OnClick(!isOn);
		}
	}
}
