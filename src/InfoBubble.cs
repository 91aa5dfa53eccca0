using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One bubble over an object in the world: an icon, a text, a model, or a mix of them, each read
/// through a getter every frame (UpdateValues), so it follows the model. A component sets the
/// getters it needs right after ObjectInfoBubbleManager.GetInfoBubble hands the bubble out.
/// Hovering shows the tooltip getter's text; a click runs the click action.
/// </summary>
public class InfoBubble : UIObject, IBubble, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
	/// <summary>
	/// Canvas units; WorldUI.ScaleFactor turns them into world units.
	/// </summary>
	const float Size = 100f;

	/// <summary>
	/// Icon anchors (xMin, xMax, yMin, yMax) when no getter gives one: the whole bubble, or its
	/// upper part when a text fills the lower part.
	/// </summary>
	static readonly float[] IconOnly = { 0.1f, 0.9f, 0.1f, 0.9f };
	static readonly float[] IconAboveText = { 0.2f, 0.8f, 0.45f, 0.95f };

	BackgroundImage background;
	ModelWrapper model;
	ImageWrapper icon;
	TextWrapper text;

	ObjectData objectData;
	bool priority;
	string currentIcon;

	Func<ObjectData, string> getIcon;
	Func<ObjectData, string> getText;
	Func<ObjectData, string> getTooltip;
	Func<ObjectData, string> getModel;
	Func<ObjectData, float[]> getIconAnchor;
	Func<ObjectData, ObjectData> getSubstituteObject;
	Func<bool> getShowBackground;
	Action<ObjectData> onClick;

	public override void CreateUI() {
		Pivot(UIAnchor.BottomCenter);
		rectTransform.sizeDelta = new Vector2(Size, Size);
		OpenStyle(StyleSheet.InfoBubble);
		Add(out background).Anchor(UIAnchor.Stretch).Finish();
		Add(out icon).Finish();
		Add(out text).Alignment(TextAlignmentOptions.Center).Finish();
		CloseStyle();
	}

	public override void Style() {
	}

	/// <summary>
	/// Readies a pooled bubble for o, with no getters. A priority bubble sits above the others of
	/// its object.
	/// </summary>
	public void Set(ObjectData o, bool priority) {
		objectData = o;
		this.priority = priority;
		getIcon = getText = getTooltip = getModel = null;
		getIconAnchor = null;
		getSubstituteObject = null;
		getShowBackground = null;
		onClick = null;
		currentIcon = null;
		rectTransform.localScale = Vector3.one * WorldUI.ScaleFactor;
		canvasGroup.alpha = 1f;
		canvasGroup.blocksRaycasts = true;
	}

	public InfoBubble SetGetIcon(Func<ObjectData, string> getIcon) {
		this.getIcon = getIcon;
		return this;
	}

	public InfoBubble SetGetText(Func<ObjectData, string> getText) {
		this.getText = getText;
		return this;
	}

	public InfoBubble SetGetTooltip(Func<ObjectData, string> getTooltip) {
		this.getTooltip = getTooltip;
		return this;
	}

	/// <summary>
	/// The model shown behind the icon, by spec id.
	/// </summary>
	public InfoBubble SetGetModel(Func<ObjectData, string> getModel) {
		this.getModel = getModel;
		return this;
	}

	public InfoBubble SetGetIconAnchor(Func<ObjectData, float[]> getIconAnchor) {
		this.getIconAnchor = getIconAnchor;
		return this;
	}

	/// <summary>
	/// The object every getter and the click action are given instead of the bubble's own (the
	/// tank's sickest animal, for the mood bubble); the own object while it gives null.
	/// </summary>
	public InfoBubble SetGetSubstituteObject(Func<ObjectData, ObjectData> getSubstituteObject) {
		this.getSubstituteObject = getSubstituteObject;
		return this;
	}

	public InfoBubble SetGetShowBackground(Func<bool> getShowBackground) {
		this.getShowBackground = getShowBackground;
		return this;
	}

	public InfoBubble SetOnClick(Action<ObjectData> onClick) {
		this.onClick = onClick;
		return this;
	}

	ObjectData GetShownObject() {
		ObjectData substitute = getSubstituteObject != null ? getSubstituteObject(objectData) : null;
		return substitute ?? objectData;
	}

	public void UpdateValues() {
		ObjectData shown = GetShownObject();
		if (getModel != null && model == null) {
			// Made on first use, behind the icon and text; few bubbles show a model.
			Add(out model).Anchor(UIAnchor.Stretch).Finish();
			model.transform.SetSiblingIndex(1);
		}
		if (model != null) {
			model.gameObject.SetActive(getModel != null);
			if (getModel != null) {
				model.Model(getModel(shown));
			}
		}
		string s = getText != null ? getText(shown) : null;
		bool hasText = !string.IsNullOrEmpty(s);
		string iconName = getIcon != null ? getIcon(shown) : null;
		icon.gameObject.SetActive(iconName != null);
		if (iconName != null) {
			if (iconName != currentIcon) {
				icon.Image(iconName);
				currentIcon = iconName;
			}
			float[] a = getIconAnchor != null ? getIconAnchor(shown) : hasText ? IconAboveText : IconOnly;
			icon.Anchor(a[0], a[1], a[2], a[3]);
		}
		text.gameObject.SetActive(hasText);
		if (hasText) {
			text.Text(s).Anchor(0f, 1f, 0f, iconName != null ? 0.45f : 1f);
		}
		background.gameObject.SetActive(getShowBackground == null || getShowBackground());
	}

	public UIObject GetUIObject() {
		return this;
	}

	public ObjectData GetObjectData() {
		return objectData;
	}

	public int GetHeightPriority() {
		return priority ? 1 : 0;
	}

	public void OnPointerEnter(PointerEventData eventData) {
		if (getTooltip != null) {
			backbone.gameUI.tooltip.SetTooltipNow(getTooltip(GetShownObject()), this);
		}
	}

	public void OnPointerExit(PointerEventData eventData) {
		backbone.gameUI.tooltip.HideTooltip(this);
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (onClick != null) {
			onClick(GetShownObject());
		}
	}
}
