/*
 * A two-state switch built from three parts: a sliced outline image on the object itself, a circle
 * image that is the Toggle's target graphic, and text labels just outside its left and right
 * edges. Each change of the toggle's value tweens the circle over 0.5 s. It moves to the right end
 * when on and back to the left end when off. Pointer enter, exit and click play sounds named from
 * soundId and call optional callbacks, but only while the toggle is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UnityEngine.EventSystems;

public class CircleToggle : UIObject, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
		
	Image outline;

	ImageWrapper circle;

	public Toggle toggle;

	TextWrapper leftLabel;

	TextWrapper rightLabel;

	Action<bool> OnClick;

	Action onPointerEnter;

	Action onPointerExit;
	
	public bool isOn {
		get { return toggle.isOn; }
		set { toggle.isOn = value; }
	}

	public override void CreateUI () {
		Pivot(UIAnchor.TopLeft);
		outline = gameObject.AddComponent<Image>();
		outline.sprite = UIKit.GetSprite("circleToggleOutline");
		outline.type = Image.Type.Sliced;
		// The circle is anchored at left-centre with a left-middle pivot and its width tied to its
		// height, so an anchored x of 0 sits flush with the left edge.
		Add<ImageWrapper>(out circle)
			.Image("circleToggleCircle")
			.Anchor(UIAnchor.CenterLeft, preserveOffset:false)
			.Pivot(UIAnchor.MidLeft)
			.FitWidthToHeight(1)
			.Finish();
		
		// With a right-middle pivot at the left edge and X of -10, the label ends 10 units left of
		// the control. The right label mirrors this.
		Add<TextWrapper>(out leftLabel)
			.Alignment(TMPro.TextAlignmentOptions.Right)
			.Margin(0, 0, -5, -5)
			.X(- 10)
			.Anchor(UIAnchor.CenterLeft, preserveOffset:false)
			.Pivot(UIAnchor.MidRight)
			.Width(120)
			.Finish();

		Add<TextWrapper>(out rightLabel)
			.Alignment(TMPro.TextAlignmentOptions.Left)
			.Margin(0, 0, -5, -5)
			.X(10)
			.Anchor(UIAnchor.CenterRight, preserveOffset:false)
			.Pivot(UIAnchor.MidLeft)
			.Width(120)
			.Finish();
		
		toggle = gameObject.AddComponent<Toggle>();
		toggle.targetGraphic = circle.image;
		toggle.DisableNavigation();
		// MoveCircle is added here, so it is already a listener before any callback added later
		// through OnValueChanged.
		toggle.onValueChanged.AddListener(MoveCircle);
	}

	public override void Style () {
		toggle.colors = style.buttonColorBlock;
		outline.color = style.backgroundColor;
		leftLabel.Color(style.fontColor);
		rightLabel.Color(style.fontColor);
	}

	void MoveCircle (bool isOn) {
		if (isOn) {
			// Target x is the control width minus the circle width, so the circle's right edge
			// meets the control's right edge. For example, widths 100 and 30 give x = 70.
			Go.to(circle.rectTransform, 0.5f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(rectTransform.rect.width - circle.rectTransform.rect.width, 0), false).setEaseType(GoEaseType.QuadInOut));
		} else {
			Go.to(circle.rectTransform, 0.5f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, 0), false).setEaseType(GoEaseType.QuadInOut));
		}
	}

	public CircleToggle OnValueChanged (UnityAction<bool> onValueChanged) {
		toggle.onValueChanged.AddListener(onValueChanged);
		return this;
	}

	public CircleToggle SetOnClick(Action<bool> onClick){
		// Uses += so click handlers accumulate, whereas SetOnPointerEnter and SetOnPointerExit
		// replace any earlier handler.
		OnClick += onClick;
		return this;
	}

	public virtual void OnPointerEnter (PointerEventData eventData) {
		if (!toggle.interactable) {
			return;
		}
		Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
		if (onPointerEnter != null) {
			onPointerEnter();
		}
	}

	public virtual void OnPointerExit (PointerEventData eventData) {
		if (!toggle.interactable) {
			return;
		}
		Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
		if (onPointerExit != null) {
			onPointerExit();
		}
	}

	public virtual void OnPointerClick (PointerEventData eventData) {
		if (!toggle.interactable) {
			return;
		}
		Backbone.instance.PlaySound(SoundData.Create("click_" + soundId));
		if (OnClick != null) {
			// Click callbacks receive the negation of isOn as read while this handler runs, not a
			// value from the Toggle's onValueChanged.
			OnClick(!isOn);
		}
	}

	public CircleToggle SetColorBlock(ColorBlock colorBlock) {
		toggle.colors = colorBlock;
		return this;
	}

	public CircleToggle SetOnPointerEnter(Action onPointerEnter) {
		this.onPointerEnter = onPointerEnter;
		return this;
	}
	public CircleToggle SetOnPointerExit(Action onPointerExit) {
		this.onPointerExit = onPointerExit;
		return this;
	}

	internal CircleToggle SetInteractable(bool v) {
		toggle.interactable = v;
		return this;
	}

	internal CircleToggle LeftLabel(string s) {
		leftLabel.Text(s);
		return this;
	}

	internal CircleToggle RightLabel(string s) {
		rightLabel.Text(s);
		return this;
	}
}
