/*
 * Builds a toggle with a centered label whose color depends on both value and hover. When on, the
 * label uses toggleOnFontColor; when off, it is highlighted while the pointer is over it and
 * normal otherwise, with the pressed color on pointer down. currentlyOver remembers the hover, so
 * a value change under the pointer picks the right color. Every pointer handler returns early when
 * the toggle is not interactable. Text, Margin and SetFontColorBlock are virtual so a subclass can
 * apply them to a second widget as well.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatTextToggleButton : BasicToggleButton,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerDownHandler
{
    public TextWrapper textWrapper;
    protected ColorBlock fontColorBlock;
    protected Color toggleOnFontColor;
    /// <summary>
    /// This is updated only while the toggle is interactable, so it keeps its last value if
    /// interactability changes while the pointer is over the toggle.
    /// </summary>
    private bool currentlyOver;

    public override void CreateUI()
    {
        base.CreateUI();
        Pivot(UIAnchor.Center);
        (textWrapper = Add<TextWrapper>())
            .Alignment(TMPro.TextAlignmentOptions.Center)
            .Anchor(UIAnchor.BotStretch)
            .Finish();
        // When the value turns off, currentlyOver chooses highlighted if the pointer is still over
        // the toggle, otherwise normal.
        toggle.onValueChanged.AddListener(delegate (bool b)
        {
            if (b)
            {
                textWrapper.Color(toggleOnFontColor);
            }
            else if (currentlyOver)
            {
                textWrapper.Color(fontColorBlock.highlightedColor);
            }
            else
            {
                textWrapper.Color(fontColorBlock.normalColor);
            }
        });
    }

    public override void Style()
    {
        base.Style();
        fontColorBlock = style.fontColorBlock;
        toggleOnFontColor = style.counterToggleOnColor;
        // This picks the label color from the current value, so restyling a toggle that is on
        // keeps the on color.
        if (!isOn)
        {
            textWrapper.Color(fontColorBlock.normalColor);
        }
        else
        {
            textWrapper.Color(toggleOnFontColor);
        }
    }

    public virtual FlatTextToggleButton Text(string s)
    {
        textWrapper.Text(s);
        return this;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (!toggle.interactable)
        {
            return;
        }

        currentlyOver = true;

        if (!toggle.isOn)
        {
            textWrapper.Color(fontColorBlock.highlightedColor);
        }
        else
        {
            textWrapper.Color(toggleOnFontColor);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (!toggle.interactable)
        {
            return;
        }

        currentlyOver = false;

        if (!toggle.isOn)
        {
            textWrapper.Color(fontColorBlock.normalColor);
        }
        else
        {
            textWrapper.Color(toggleOnFontColor);
        }
    }

    public virtual FlatTextToggleButton Margin(int v1, int v2, int v3, int v4)
    {
        textWrapper.Margin(v1, v2, v3, v4);
        return this;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!toggle.interactable)
        {
            return;
        }

        // The pressed color is shown whether the toggle is on or off, and it lasts until the next
        // value change, enter or exit.
        textWrapper.Color(fontColorBlock.pressedColor);
    }

    public virtual FlatTextToggleButton SetFontColorBlock(ColorBlock colorBlock)
    {
        this.fontColorBlock = colorBlock;
        // This paints the normal color even when the toggle is on.
        textWrapper.Color(colorBlock.normalColor);
        return this;
    }

    public FlatTextToggleButton SetToggleOnFontColor(Color color)
    {
        // This does not repaint; the new color shows at the next value change, hover, or Style.
        this.toggleOnFontColor = color;
        return this;
    }

    internal FlatTextToggleButton SetOn()
    {
        // Unity's Toggle raises onValueChanged when isOn changes, so the listener recolors the
        // label; if the toggle is already on, nothing fires.
        isOn = true;
        return this;
    }
}
