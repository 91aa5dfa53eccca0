/*
 * A custom dropdown whose top row shows the selected entry's text and an arrow. Below that, a
 * scroll view on its own sorting canvas lists one FlatTextToggleButton per DropdownData, all in
 * one ToggleGroup. Set the button style before SetItemHeight, which builds the arrow that Style
 * and the pointer handlers recolour. Set the item style and height before SetOptions builds items.
 * While the list is open the UIKit raycasters are off, and a mouse release or Escape away from the
 * control closes it. Choosing an item updates the label, fires OnDataSelected and closes the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using TMPro;

public class DropdownWrapper : UIObject, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler {

	bool interactable = true;

	Layout layout;

	Layout layout2;

	TextWrapper label;

	int itemHeight;

	ImageWrapper arrow;

	Panel arrowBack;

	ScrollViewWrapper scrollView;

	ToggleGroup toggleGroup;

	Layout itemContainer;
	
	bool open;

	bool isFocus;

	/// <summary>
	/// True only while code switches on the current item's toggle. DataSelected then skips
	/// OnDataSelected, so programmatic highlighting is not reported as a user choice.
	/// </summary>
	bool isHighlightingCurrentSelection = false;

	ColorBlock iconColorBlock;
	ColorBlock buttonColorBlock;

	List<FlatTextToggleButton> items = new List<FlatTextToggleButton>();

	/// <summary>
	/// Lookups use DropdownData's Equals and GetHashCode, so a different object with the same id,
	/// number and text finds the same button.
	/// </summary>
	Dictionary<DropdownData, FlatTextToggleButton> itemByData = new Dictionary<DropdownData, FlatTextToggleButton>();

	List<DropdownData> data;

	DropdownData currentlySelected;

	string tooltipMainMenu;

	Action<DropdownData> OnDataSelected;

	string dropdownItemStyle;
	string dropdownButtonStyle;

	public override void CreateUI () {
		Add<Layout>(out layout)
			.Horizontal()
			.Anchor(UIAnchor.StretchLeft)
			.Add<Panel>().FlexibleWidth(100000000)
				.OpenStyle(StyleSheet.BestFit)
				.OpenStyle(StyleSheet.AllCaps)
					.Add<TextWrapper>(out label)
						.Alignment(TextAlignmentOptions.MidlineLeft)
						.Anchor(new Vector2(0, 0.05f), new Vector2(1, 0.95f)).Offset(10, 10, 0, 0)
					.Finish()
				.CloseStyle()
			.CloseStyle()
			.Finish()
		.Finish();

		toggleGroup = gameObject.AddComponent<ToggleGroup>();

		Add<Layout>(out layout2).Horizontal()
			.Anchor(UIAnchor.StretchBottom)
			.Pivot(UIAnchor.TopCenter)
			.FixedY(-1)
			.Z(-35)
			.Height(600)
			.AddComponent<Canvas>(out Canvas canvas)
			.AddComponent<GraphicRaycaster>()
			.Add<ScrollViewWrapper>(out scrollView)
				.SetMovementType(ScrollRect.MovementType.Clamped)
				.AddScrollBar(5)
				.FlexibleWidth(100000000)
			.Finish()
		.Finish();

		// Override sorting at order 1, plus the list's own GraphicRaycaster, lets the open list
		// draw over the rest of the UI and still take clicks while the UIKit raycasters are
		// disabled.
		canvas.overrideSorting = true;
		canvas.sortingOrder = 1;

		Add<Layout>(out itemContainer)
			.Vertical()
			.Spacing(1)
			.Anchor(UIAnchor.StretchLeft)
			.Finish();
		
		scrollView.SetScrollableArea(itemContainer.rectTransform);
		// The list starts hidden, and only SetOpen shows or hides it.
		scrollView.gameObject.SetActive(false);
	}

	void Update () {
		// On any mouse-button release or Escape, an open list closes unless the pointer is over
		// the control. A click on the control itself is left to OnPointerClick, which toggles the
		// list.
		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2) || Input.GetKeyDown(KeyCode.Escape)) {
			if (open && !isFocus) {
				SetOpen(false);
			}
		}
	}

	public override void Style () {
		OpenStyle(dropdownButtonStyle);
		iconColorBlock = style.iconColorBlock;
		buttonColorBlock = style.buttonColorBlock;
		CloseStyle();
		arrow.Color(iconColorBlock.normalColor);
	}

	public DropdownWrapper SetItemHeight (int height) {
		if (dropdownButtonStyle == null) {
			// The arrow panel is built under the button style, so that style has to be known
			// before this runs.
			Debug.LogError("Must call SetDropdownButtonStyle() before SetItemHeight()");
		}
		Height(height);
		OpenStyle(dropdownButtonStyle);
		layout
			.Height(height)
			.Add<Panel>(out arrowBack).Width(height).Height(height)
				.Add<ImageWrapper>(out arrow).Image("dropdown_arrow").PreserveAspectRatio().Anchor(new Vector2(0, 0.41f), new Vector2(1, 0.59f))
				.Finish()
			.Finish();
		CloseStyle();
		itemHeight = height;
		// A spacer as wide as the arrow column is appended to the list row, making the list
		// narrower than the top row by one item height.
		layout2.Add<Spacer>().Width(height).Finish();
		return this;
	}

	public DropdownWrapper SetItemStyle (string style) {
		dropdownItemStyle = style;
		return this;
	}

	public DropdownWrapper SetDropdownButtonStyle (string style) {
		dropdownButtonStyle = style;
		return this;
	}

	public DropdownWrapper SetScrollbarStyle (string style) {
		scrollView.SetScrollbarStyle(style);
		return this;
	}

	public DropdownWrapper SetOnSelected (Action<DropdownData> OnDataSelected) {
		// Clearing first means only the most recently passed handler is kept.
		this.OnDataSelected = null;
		this.OnDataSelected += OnDataSelected;
		return this;
	}

	public DropdownWrapper SetCurrentDropdownData (DropdownData currentData) {
		// The overloaded != compares id, number and text, so passing an equal entry leaves the
		// label and toggles untouched.
		if (currentlySelected != currentData) {
			currentlySelected = currentData;
			label.Text(currentData.text);
			if (currentData.overrideFont != null) {
				label.SetFont(currentData.overrideFont);
			}
			// Every toggle is cleared first, so when currentData has no button, no item shows as
			// selected.
			foreach (var item in items) {
				item.toggle.isOn = false;
			}
			if (itemByData.ContainsKey(currentData)) {
				isHighlightingCurrentSelection = true;
				itemByData[currentData].toggle.isOn = true;
				isHighlightingCurrentSelection = false;
			}
		}
		return this;
	}

	public DropdownWrapper SetTooltipMainMenu (string tooltipCode) {
		tooltipMainMenu = tooltipCode;
		return this;
	}

	public FlatTextToggleButton CreateItem (DropdownData data) {
		OpenStyle(dropdownItemStyle);
		FlatTextToggleButton item;
		// Items go into itemContainer, which is the scroll view's content, and each is itemHeight
		// tall.
		itemContainer.Add<FlatTextToggleButton>(out item).Anchor(UIAnchor.StretchLeft).Height(itemHeight).SoundId("dropdown_item").Finish();
		item.Text(data.text);
		if (data.overrideFont != null) {
			item.textWrapper.SetFont(data.overrideFont);
		}
		item.SetToggleGroup(toggleGroup);
		itemByData[data] = item;
		// Acts only when an item turns on. The shared ToggleGroup switches the previous item off.
		item.OnValueChanged((bool v) => {
			if (v) {
				currentlySelected = data;
				label.Text(data.text);
				DataSelected(data);
				if (open) {
					SetOpen(false);
				}
			}
		});
		// When options are rebuilt, the current selection is re-highlighted without firing
		// OnDataSelected.
		if (data == currentlySelected) {
			isHighlightingCurrentSelection = true;
			item.toggle.isOn = true;
			isHighlightingCurrentSelection = false;
		}
		item.textWrapper.Alignment(TextAlignmentOptions.MidlineLeft).Offset(10, 10, 0, 0).Anchor(new Vector2(0, 0.05f), new Vector2(1, 0.95f));
		CloseStyle();
		items.Add(item);
		return item;
	}

	void DataSelected (DropdownData data) {
		if (OnDataSelected != null && !isHighlightingCurrentSelection) {
			OnDataSelected(data);
		}
	}

	public DropdownWrapper SetOptions (List<DropdownData> newData) {
		// If ContentEquals reports that the new list matches the stored one, the existing buttons
		// are kept and nothing is rebuilt.
		if (newData.ContentEquals(data)) {
			return this;
		}
		data = newData;
		foreach (var item in items) {
			// Unity's Destroy removes the objects at the end of the frame, but the lists and map
			// drop them immediately.
			Destroy(item.gameObject);
		}
		items.Clear();
		itemByData.Clear();
		foreach (var datum in data) {
			CreateItem(datum);
		}
		return this;
	}

	public void SetOpen (bool value) {
		scrollView.gameObject.SetActive(value);
		open = value;
		// Turning off the three UIKit raycasters while open keeps clicks from reaching UI behind
		// the list. Closing turns them back on.
		UIKit.uiCanvasCaster.enabled = !value;
		UIKit.backCanvasCaster.enabled = !value;
		UIKit.worldCanvasCaster.enabled = !value;
		if (value) {
			Backbone.instance.PlaySound(SoundData.Create("dropdown_open"));
		} else {
			Backbone.instance.PlaySound(SoundData.Create("dropdown_close"));
		}
	}

	public void OnPointerEnter (PointerEventData eventData) {
		if (interactable) {
			Backbone.instance.PlaySound(SoundData.Create("hover_dropdown"));
			arrow.Color(iconColorBlock.highlightedColor);
			arrowBack.Color(buttonColorBlock.highlightedColor);
			isFocus = true;
			// The tooltip is shown only while the list is closed.
			if (tooltipMainMenu != null && !open) {
				Backbone.instance.mainMenu.mainMenuTooltip.SetTooltipNow(SS.Get(tooltipMainMenu), this, true);
			}
		}
	}

	public void OnPointerExit (PointerEventData eventData) {
		if (interactable) {
			arrow.Color(iconColorBlock.normalColor);
			arrowBack.Color(buttonColorBlock.normalColor);
			isFocus = false;
			if (tooltipMainMenu != null) {
				Backbone.instance.mainMenu.mainMenuTooltip.HideTooltip(this);
			}
		}
	}

	public void OnPointerClick (PointerEventData eventData) {
		SetOpen(!open);
	}

	public void OnPointerDown(PointerEventData eventData) {
	}

	public DropdownWrapper HideTopBit () {
		layout.gameObject.SetActive(false);
		return this;
	}

	public float GetHeightOfDropdown () {
		return itemContainer.rectTransform.rect.height;
	}

	public DropdownWrapper SetHeight (float height) {
		layout2.Height(height);
		return this;
	}

	protected override void OnDisable () {
		// Closing on disable re-enables the UIKit raycasters that an open list had switched off.
		if (open) {
			SetOpen(false);
		}
	}
}

/// <summary>
/// Equality and hashing use only id, number and text. Two entries that differ only in context or
/// overrideFont compare equal.
/// </summary>
public class DropdownData {
	public string text;
	public string id;
	public int number;
	public object context;
	public string overrideFont;

	public DropdownData (string id, string text) {
		this.text = text;
		this.id = id;
	}

	public DropdownData (string id, string text, object context) {
		this.text = text;
		this.id = id;
		this.context = context;
	}

	public DropdownData (string id, string text, string font) {
		this.text = text;
		this.id = id;
		overrideFont = font;
	}

	public DropdownData (int number, string text) {
		this.text = text;
		this.number = number;
	}

	public override bool Equals (object other) {
		if (other == null) {
			return false;
		}
		var casted = (DropdownData) other;
		return Equals(id, casted.id) && Equals(number, casted.number) && Equals(text, casted.text);
	}

	public override int GetHashCode () {
		// The hash mixes the same three fields that Equals compares, so equal entries hash alike.
		return 937 * number + 123425 * (id != null ? id.GetHashCode() : 0) + 8367401 * text.GetHashCode();
	}

	public static bool operator ==(DropdownData x, DropdownData y) {
		// With a null operand this defers to object.Equals, which is true only when both are null.
		if (x is null || y is null) {
			return Equals(x, y);
		}

		return x.Equals(y);
	}

	public static bool operator !=(DropdownData x, DropdownData y) {
		return !(x == y);
	}
}
