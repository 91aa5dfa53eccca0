/*
 * Builds one row of a tree view: a flat text button with a plus/minus checkbox placed by indent,
 * and a label that starts after the checkbox. A click anywhere on the row toggles the checkbox,
 * and the change goes to the callback set with SetDoAfterChange as (row, expanded). SetHeight must
 * run before SetIndent, because indent offsets are multiples of rowHeight. SetData fills the label
 * and hides the checkbox for leaf data. The static helpers walk the data tree, either to count the
 * rows it would show or to list every node depth-first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExpandableBranch : FlatTextButton
{
    public int index;
    public int indent;
    private CheckBoxPlusMinus checkbox;

    private Action<ExpandableBranch, bool> DoAfterChange;
    private IExpandableData data;

    private ColorBlock iconColorBlock;

    private int rowHeight;

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.BotCenter).Pivot(UIAnchor.Center);
        Add(out checkbox)
            .SetOnValueChanged(OnValueChanged)
            .SetPlus(true)
            .Anchor(UIAnchor.CenterStretch);
        textWrapper
            .Alignment(TMPro.TextAlignmentOptions.MidlineLeft);
        // The checkbox is made non-interactable and ignores raycasts, so pointer events reach the
        // row button itself, and the toggle happens through ToggleCheckBox.
        checkbox.Interactable(false);
        checkbox.icon.image.raycastTarget = false;
        checkbox.background.raycastTarget = false;
        OnClick(ToggleCheckBox);
        OnHoverOver(HoverOverCheckBox);
        OnHoverOut(HoverOutCheckBox);
    }

    public override void Style()
    {
        base.Style();

        iconColorBlock = style.iconColorBlock;
    }

    public ExpandableBranch SetDoAfterChange(Action<ExpandableBranch, bool> doAfterChange)
    {
        this.DoAfterChange = doAfterChange;
        return this;
    }

    private void OnValueChanged(bool isPlus)
    {
        // The checkbox reports whether it shows plus, which means collapsed, so the value is
        // inverted and the callback receives true when the row is expanded.
        DoAfterChange(this, !isPlus);
    }

    internal ExpandableBranch SetHeight(int rowHeight)
    {
        this.rowHeight = rowHeight;
        Height(rowHeight, false);
        // The checkbox is as wide as the row is high, so it forms a square at the left, and the
        // label margin starts right after it.
        checkbox.Width(rowHeight).Finish();
        textWrapper.Margin(rowHeight, 0, 0, 0);
        return this;
    }

    private void HoverOutCheckBox()
    {
        if (interactable)
        {
            checkbox.icon.Color(iconColorBlock.normalColor);
        }
    }

    private void HoverOverCheckBox()
    {
        if (interactable)
        {
            checkbox.icon.Color(iconColorBlock.highlightedColor);
        }
    }

    private void ToggleCheckBox()
    {
        checkbox.Toggle();
    }

    public ExpandableBranch SetPlus(bool value)
    {
        checkbox.SetPlus(value);
        return this;
    }

    public ExpandableBranch Index(int index)
    {
        this.index = index;
        return this;
    }

    public ExpandableBranch SetIndent(int indent)
    {
        this.indent = indent;
        // With rowHeight 20 and indent 2, the checkbox sits at x 40 and the label margin becomes
        // 60, which leaves one row-height slot for the checkbox.
        checkbox.X(indent * rowHeight);
        textWrapper.Margin((indent + 1) * rowHeight, 0, 0, 0);
        return this;
    }

    public ExpandableBranch SetData(IExpandableData data)
    {
        this.data = data;
        Text(data.text);
        // The checkbox shows whenever children is non-null, so data with an empty child list still
        // gets one.
        checkbox.gameObject.SetActive(data.children != null);
        return this;
    }

    public IExpandableData GetData()
    {
        return data;
    }

    internal int CountTotalVisibleChildren(Dictionary<string, bool> isExpanded)
    {
        return CountTotalVisibleChildren(GetData(), isExpanded);
    }

    private static int CountTotalVisibleChildren(IExpandableData data, Dictionary<string, bool> isExpanded)
    {
        // A leaf counts as a single row, its own.
        if (data.children == null)
        {
            return 1;
        }

        int total = 1;
        foreach (var childData in data.children)
        {
            bool value;
            // Only children whose id maps to true recurse; ids missing from isExpanded count as
            // collapsed. Example: a node with two children, where the first is expanded and has
            // three leaf children, gives 1 + (1 + 3) + 1 = 6. The starting node's direct children
            // are always counted, whatever the node's own state.
            if (isExpanded.TryGetValue(childData.id, out value) && value)
            {
                total += CountTotalVisibleChildren(childData, isExpanded);
            }
            else
            {
                total += 1;
            }
        }

        return total;
    }

    internal IEnumerable<IExpandableData> CycleDataChildren()
    {
        foreach (var data in CycleDataChildren(data))
        {
            yield return data;
        }
    }

    private static IEnumerable<IExpandableData> CycleDataChildren(IExpandableData data)
    {
        // Pre-order: each node comes before its descendants, and every descendant is visited
        // whether or not it is expanded.
        yield return data;
        if (data.children != null)
        {
            foreach (var childData in data.children)
            {
                foreach (var data2 in CycleDataChildren(childData))
                {
                    yield return data2;
                }
            }
        }
    }
}
