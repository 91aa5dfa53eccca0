/*
 * A text button heading with a plus/minus checkbox that marks its section collapsed (plus) or
 * expanded, and reports each change through a callback. The checkbox takes no input itself: clicks
 * anywhere on the heading toggle it, and hovering recolours its icon from the style's icon
 * colours. The heading also keeps its own copy of the section's specs, along with the grid and
 * category it belongs to.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class CollapsibleHeading: FlatTextButton
{
	CheckBoxPlusMinus checkbox;
	Action<CollapsibleHeading, bool> DoAfterChange;
	List<ObjectSpec> associatedSpecs = new List<ObjectSpec>();
	public int index;
	public OnceGridLayout associatedGrid;
	public string category;
	ColorBlock iconColorBlock;

	public override void CreateUI()
	{
		base.CreateUI();
		 
		OpenStyle(StyleSheet.CollapsibleHeading);
		this.Add(out checkbox)
			.SetOnValueChanged(OnValueChanged)
			.Anchor(UIAnchor.TopLeft, false)
			.Pivot(UIAnchor.TopLeft)
			.Width(25f)
			.Height(25f, false)
			.Finish();
		CloseStyle();

		textWrapper.Margin(35f, 0f, 0f, 0f);

		// The checkbox is made non-interactive and not a raycast target, so clicks reach the
		// heading, whose OnClick toggles it once.
		checkbox.Interactable(false);
		checkbox.icon.image.raycastTarget = false;
		checkbox.background.raycastTarget = false;

		OnClick(ToggleCheckBox);

		OnHoverOver(HoverOverCheckBox);
		OnHoverOut(HoverOutCheckBox);
		
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.CollapsibleHeading);
		base.Style();
		// Cached so the hover handlers can recolour the icon without reopening the style.
		iconColorBlock = style.iconColorBlock;
		CloseStyle();
	}

	public CollapsibleHeading SetDoAfterChange(Action<CollapsibleHeading, bool> doAfterChange)
	{
		DoAfterChange = doAfterChange;
		return this;
	}

	void OnValueChanged(bool isPlus)
	{
		// Plus means collapsed, so the callback gets true when the section is expanded.
		// DoAfterChange is called without a null check, so SetDoAfterChange must run before any
		// toggle.
		DoAfterChange(this, !isPlus);
	}

	internal bool IsNotCollapsed()
	{
		return !checkbox.IsPlus();
	}

	internal void SetCollapsed(bool value, bool ignoreCallback)
	{
		checkbox.SetPlus(value, ignoreCallback);
	}

	internal void SetAssociatedSpecs(List<ObjectSpec> unlockedList)
	{
		// Copies the elements, so later changes to the caller's list do not affect this heading.
		associatedSpecs.Clear();
		associatedSpecs.AddRange(unlockedList);
	}

	public ICollection<ObjectSpec> GetAssociatedSpecs()
	{
		return associatedSpecs;
	}

	void HoverOutCheckBox()
	{
		if (interactable)
		{
			checkbox.icon.Color(iconColorBlock.normalColor);
		}
	}

	void HoverOverCheckBox()
	{
		if (interactable)
		{
			checkbox.icon.Color(iconColorBlock.highlightedColor);
		}
	}

	void ToggleCheckBox()
	{
		checkbox.Toggle();
	}
}
