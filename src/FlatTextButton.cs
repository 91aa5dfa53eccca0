/*
 * Builds a button with a centered, word-wrapped label whose color comes from the font color block.
 * The label turns highlighted on hover when the button is interactable and goes back to normal on
 * exit.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatTextButton : BasicButton
{
    public TextWrapper textWrapper;
    private ColorBlock fontColorBlock;

    public override void CreateUI()
    {
        base.CreateUI();
        (textWrapper = Add<TextWrapper>())
            .Alignment(TMPro.TextAlignmentOptions.Center)
            .EnableWordWrapping(true)
            .Anchor(UIAnchor.BotStretch)
            .Finish();
    }

    public override void Style()
    {
        base.Style();
        fontColorBlock = style.fontColorBlock;
    }

    public FlatTextButton Text(string s)
    {
        textWrapper.Text(s);
        return this;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (interactable)
        {
            textWrapper.Color(fontColorBlock.highlightedColor);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        // Unlike enter, exit resets to normal even when the button is not interactable.
        textWrapper.Color(fontColorBlock.normalColor);
    }

    internal FlatTextButton Margin(int v)
    {
        // Applies the same margin to all four sides.
        textWrapper.Margin(v, v, v, v);
        return this;
    }

    public virtual FlatTextButton SetFontColorBlock(ColorBlock colorBlock)
    {
        // This replaces the block loaded by Style, and a later Style call overwrites it again.
        this.fontColorBlock = colorBlock;
        textWrapper.Color(colorBlock.normalColor);
        return this;
    }

    internal FlatTextButton Alignment(TMPro.TextAlignmentOptions value)
    {
        textWrapper.Alignment(value);
        return this;
    }
}
