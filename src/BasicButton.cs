using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A flat clickable panel: its background is tinted from the style's button colours by a Button.
/// Hover and click play "hover_"/"click_" + soundId and run the registered callbacks; a tooltip
/// key set with Tooltip shows while hovered. Callbacks accumulate.
/// </summary>
public class BasicButton : UIObject, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
	public Image background;
	Button button;

	public bool interactable = true;

	Action LeftClick;
	Action RightClick;
	Action HoverOver;
	Action HoverOut;

	string tooltip;
	bool borderOnlyOnHover;

	public override void CreateUI() {
		Pivot(UIAnchor.MiddleCenter);

		background = gameObject.AddComponent<Image>();

		button = gameObject.AddComponent<Button>();
		button.targetGraphic = background;
		button.DisableNavigation();
	}

	/// <summary>
	/// A nonzero border draws the background as a hollow sliced frame, e.g. "2pxborder".
	/// </summary>
	public override void Style() {
		button.colors = style.buttonColorBlock;

		if (style.buttonBorder != 0) {
			background.sprite = UIKit.GetSprite(style.buttonBorder + "pxborder");
			background.type = Image.Type.Sliced;
			background.fillCenter = false;
		}
	}

	public BasicButton OnClick(Action onClick) {
		LeftClick += onClick;
		return this;
	}

	public BasicButton OnRightClick(Action onClick) {
		RightClick += onClick;
		return this;
	}

	public BasicButton OnHoverOver(Action onHoverOver) {
		HoverOver += onHoverOver;
		return this;
	}

	public BasicButton OnHoverOut(Action onHoverOut) {
		HoverOut += onHoverOut;
		return this;
	}

	/// <summary>
	/// Drops every click and hover callback, e.g. before a pooled button is reused.
	/// </summary>
	public BasicButton ClearCallbacks() {
		LeftClick = null;
		RightClick = null;
		HoverOver = null;
		HoverOut = null;
		return this;
	}

	/// <summary>
	/// v is a string key, looked up when the pointer enters.
	/// </summary>
	public BasicButton Tooltip(string v) {
		tooltip = v;
		return this;
	}

	/// <summary>
	/// Keeps the Button state and the flag in step. The flag gates sounds, clicks and hover
	/// callbacks.
	/// </summary>
	public BasicButton Interactable(bool v) {
		button.interactable = v;
		interactable = v;
		return this;
	}

	public BasicButton SetColorBlock(ColorBlock colorBlock) {
		button.colors = colorBlock;
		return this;
	}

	public BasicButton SetHighlightColor(Color color) {
		ColorBlock colors = button.colors;
		colors.highlightedColor = color;
		colors.pressedColor = color;
		button.colors = colors;
		return this;
	}

	public BasicButton SetDisabled(Color color) {
		ColorBlock colors = button.colors;
		colors.disabledColor = color;
		button.colors = colors;
		return this;
	}

	/// <summary>
	/// While hovered the background shrinks to its frame, so the highlight shows as a border.
	/// </summary>
	public BasicButton SetBorderOnlyOnHover() {
		borderOnlyOnHover = true;
		background.sprite = UIKit.GetSprite("2pxborder");
		background.type = Image.Type.Sliced;
		return this;
	}

	/// <summary>
	/// Only the left and right buttons are handled; nothing happens while not interactable.
	/// </summary>
	public virtual void OnPointerClick(PointerEventData eventData) {
		if (!interactable) {
			return;
		}
		Backbone.instance.PlaySound(SoundData.Create("click_" + soundId));
		if (eventData.button == PointerEventData.InputButton.Left) {
			if (LeftClick != null) {
				LeftClick();
			}
		} else if (eventData.button == PointerEventData.InputButton.Right) {
			if (RightClick != null) {
				RightClick();
			}
		}
	}

	public virtual void OnPointerEnter(PointerEventData eventData) {
		if (!interactable) {
			return;
		}
		Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
		if (borderOnlyOnHover) {
			background.fillCenter = false;
		}
		if (HoverOver != null) {
			HoverOver();
		}
		if (tooltip != null) {
			Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get(tooltip), this, true);
		}
	}

	/// <summary>
	/// The tooltip is hidden even while not interactable, so one shown earlier still closes.
	/// </summary>
	public virtual void OnPointerExit(PointerEventData eventData) {
		if (interactable) {
			if (borderOnlyOnHover) {
				background.fillCenter = true;
			}
			if (HoverOut != null) {
				HoverOut();
			}
		}
		if (tooltip != null) {
			Backbone.instance.gameUI.tooltip.HideTooltip(this);
		}
	}
}
