/*
 * Builds a button whose icon and label sit side by side in a horizontal layout anchored at the
 * middle left. Style takes the font and icon color blocks, and pointer enter and exit switch both
 * label and icon between normal and highlighted while the button is interactable. When
 * tempIgnoreColorBlock is set, the icon is tinted white and hover leaves it alone, while the label
 * still follows its block.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatImageTextButton : BasicButton
{
    private ImageWrapper icon;
    public TextWrapper textWrapper;

    public Layout layout;

    private ColorBlock fontColorBlock;
    public ColorBlock iconColorBlock;

    public bool tempIgnoreColorBlock;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out layout)
            .Horizontal()
            .DisableChildForceExpandHeight()
            .ChildAlignment(TextAnchor.MiddleLeft)
            .Anchor(UIAnchor.MidLeft)
            .Pivot(UIAnchor.MidLeft)
            .Add(out icon)
                .Anchor(UIAnchor.MidLeft)
                .Width(30)
                .Height(30)
            .Finish()
            .Add(out textWrapper)
                .Alignment(TMPro.TextAlignmentOptions.Midline)
                .Margin(10, 0, 0, 0)
            .Finish()
            .Finish();
        // The layout takes its preferred width, so it grows with the label text instead of filling
        // the button.
        layout.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    public override void Style()
    {
        base.Style();

        fontColorBlock = style.fontColorBlock;

        iconColorBlock = style.iconColorBlock;
        // Style tints the icon even when tempIgnoreColorBlock is set; an Image call made after
        // Style reapplies white.
        icon.Color(style.iconColorBlock.normalColor);
    }

    public FlatImageTextButton Image(string sprite, float scale = 1f)
    {
        icon.Image(sprite, scale, false);
        // The flag is read here and in the pointer handlers, so set it before calling Image.
        if (tempIgnoreColorBlock)
        {
            icon.Color(Color.white);
        }
        else
        {
            icon.Color(iconColorBlock.normalColor);
        }
        return this;
    }

    public FlatImageTextButton Text(string text)
    {
        textWrapper.Text(text);
        return this;
    }


    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (interactable)
        {
            textWrapper.Color(fontColorBlock.highlightedColor);
            if (!tempIgnoreColorBlock)
            {
                icon.Color(iconColorBlock.highlightedColor);
            }
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (interactable)
        {
            textWrapper.Color(fontColorBlock.normalColor);
            if (!tempIgnoreColorBlock)
            {
                icon.Color(iconColorBlock.normalColor);
            }
        }
    }
}
