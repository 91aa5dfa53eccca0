using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A window's header: the title across the bar and a dismiss button at its right end. Dragging the
/// bar moves the window it sits in, unless SetNotDraggable was called.
/// </summary>
public class TitleBar : BackgroundImage, IPointerDownHandler, IDragHandler {
	TextWrapper title;
	FlatImageButton dismissButton;
	bool draggable = true;
	Vector2 lastPointerPosition;

	public override void CreateUI() {
		base.CreateUI();
		Add(out title).Alignment(TMPro.TextAlignmentOptions.Midline).Anchor(UIAnchor.Stretch).Finish();
		OpenStyle(StyleSheet.DismissButton)
			.Add(out dismissButton).Image("close", 0.5f)
				.Anchor(new Vector2(1f, 0f), new Vector2(1f, 1f)).Pivot(UIAnchor.MiddleRight).FitWidthToHeight(1f)
			.Finish()
		.CloseStyle();
		dismissButton.icon.Anchor(UIAnchor.MiddleCenter).Pivot(UIAnchor.MiddleCenter);
	}

	public TitleBar Text(string text) {
		title.Text(text);
		return this;
	}

	public TitleBar OnDismiss(Action onDismiss) {
		dismissButton.OnClick(onDismiss);
		return this;
	}

	public TitleBar ShowDismiss(bool value) {
		dismissButton.gameObject.SetActive(value);
		return this;
	}

	public TitleBar SetNotDraggable() {
		draggable = false;
		return this;
	}

	public void OnPointerDown(PointerEventData eventData) {
		lastPointerPosition = eventData.position;
	}

	public void OnDrag(PointerEventData eventData) {
		if (!draggable) {
			return;
		}
		transform.parent.GetRectTransform().anchoredPosition += eventData.position - lastPointerPosition;
		lastPointerPosition = eventData.position;
	}
}
