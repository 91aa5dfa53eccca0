using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A grid of ObjectButtons, one per ObjectButton.Data, in manualOrder. Buttons come from a pool
/// and go back to it when the list shrinks; every button passes its clicks and hovers to the
/// grid's callbacks.
/// </summary>
public class ObjectGrid : GridLayoutWrapper {
	public Image background;
	ObjectPoolContainer buttonPool;
	List<ObjectButton> buttons = new List<ObjectButton>();
	bool maskable;
	bool noText;

	Action<ObjectData> onClick;
	Action<ObjectData> onRightClick;
	Action<ObjectData> onHoverOver;
	Action<ObjectData> onHoverOut;
	Action<ObjectButton.Data> onClickFullData;

	/// <summary>
	/// Pinned to its parent's top left, the corner its cells are laid out from: as a scroll area's
	/// content (ContentsGrid) it starts at the viewport's left, and LedgerRow's X counts from there.
	/// </summary>
	public override void CreateUI() {
		base.CreateUI();
		Anchor(UIAnchor.TopLeft);
		background = gameObject.AddComponent<Image>();
		Add(out buttonPool).SetCreateMethod(CreateButton).Finish();
		buttonPool.layoutElement.ignoreLayout = true;
	}

	public override void Style() {
		OpenStyle(StyleSheet.ObjectGridBackground);
		base.Style();
		if (background != null) {
			background.color = style.backgroundColor;
		}
		CloseStyle();
	}

	ObjectButton CreateButton() {
		ObjectButton button;
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.ContentsGridButtons);
		Add(out button).Finish();
		CloseStyle();
		CloseStyle();
		CloseStyle();
		button.SetMaskable(maskable);
		if (noText) {
			button.RemoveText();
		}
		button.OnClick(o => {
			if (onClick != null) {
				onClick(o);
			}
		}).OnRightClick(o => {
			if (onRightClick != null) {
				onRightClick(o);
			}
		}).OnHoverOver(o => {
			if (onHoverOver != null) {
				onHoverOver(o);
			}
		}).OnHoverOut(o => {
			if (onHoverOut != null) {
				onHoverOut(o);
			}
		}).OnClickFullData(d => {
			if (onClickFullData != null) {
				onClickFullData(d);
			}
		});
		return button;
	}

	public ObjectGrid Maskable(bool maskable = true) {
		this.maskable = maskable;
		foreach (ObjectButton button in buttons) {
			button.SetMaskable(maskable);
		}
		return this;
	}

	public ObjectGrid SetNoText() {
		noText = true;
		return this;
	}

	public ObjectGrid OnClick(Action<ObjectData> onClick) {
		this.onClick += onClick;
		return this;
	}

	public ObjectGrid OnClickFullData(Action<ObjectButton.Data> onClick) {
		onClickFullData += onClick;
		return this;
	}

	public ObjectGrid OnRightClick(Action<ObjectData> onRightClick) {
		this.onRightClick += onRightClick;
		return this;
	}

	public ObjectGrid OnHoverOver(Action<ObjectData> onHoverOver) {
		this.onHoverOver += onHoverOver;
		return this;
	}

	public ObjectGrid OnHoverOut(Action<ObjectData> onHoverOut) {
		this.onHoverOut += onHoverOut;
		return this;
	}

	/// <summary>
	/// Runs on the render thread.
	/// </summary>
	public void SetObjectsAndNames(List<ObjectButton.Data> list) {
		List<ObjectButton.Data> ordered = list.OrderBy(d => d.manualOrder).ToList();
		while (buttons.Count > ordered.Count) {
			ReturnButton(buttons.Count - 1);
		}
		for (int i = 0; i < ordered.Count; i++) {
			if (buttons.Count <= i) {
				ObjectButton button = buttonPool.GetInstance<ObjectButton>();
				button.rectTransform.SetParent(rectTransform, false);
				buttons.Add(button);
			}
			buttons[i].rectTransform.SetSiblingIndex(i);
			buttons[i].SetData(ordered[i]);
		}
	}

	public void ReturnContentsButtonsToPool() {
		while (buttons.Count > 0) {
			ReturnButton(buttons.Count - 1);
		}
	}

	void ReturnButton(int index) {
		ObjectButton button = buttons[index];
		button.Clear();
		buttonPool.ReturnToPool(button);
		buttons.RemoveAt(index);
	}
}
