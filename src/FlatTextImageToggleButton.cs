/*
 * Builds a toggle with an icon and label side by side in a horizontal layout, an "on" bar that
 * serves as the check graphic, and an optional plus badge. When the value turns on, the icon and
 * plus are highlighted and the label takes counterToggleOnColor; when it turns off, all go back to
 * normal. Hovering highlights the icon, label and plus, while pointer exit restores them only
 * while the toggle is off. Clicks play a sound and pass the negated value to OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatTextImageToggleButton : UIObject,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerDownHandler,
    IPointerClickHandler
{
    private Image background;
    private Toggle toggle;
    public bool isOn { get { return toggle.isOn; } set { toggle.isOn = value; } }

    private ImageWrapper icon;
    private ImageWrapper on;
    private ImageWrapper plus;
    private TextWrapper textWrapper;

    private Action<bool> OnClick;

    private ColorBlock fontColorBlock;
    private ColorBlock iconColorBlock;
    private Color toggleOnFontColor;

    public override void CreateUI()
    {
        Pivot(UIAnchor.Center);
        background = this.gameObject.AddComponent<Image>();

        toggle = this.gameObject.AddComponent<Toggle>();
        toggle.targetGraphic = background;
        toggle.DisableNavigation();

        Add(out on).Anchor(UIAnchor.BotStretch).Finish();
        // Because the bar is the toggle's graphic, the Toggle shows it only while the toggle is
        // on.
        toggle.graphic = on.image;

        Layout layout;
        Add(out layout)
            .Horizontal()
            .Anchor(UIAnchor.MidLeft)
            .Pivot(UIAnchor.MidLeft)
            .Add(out icon)
                .Anchor(UIAnchor.MidLeft)
            .Finish()
            .Add(out textWrapper)
                .Alignment(TMPro.TextAlignmentOptions.Midline)
                .Margin(10, 0, 0, 0)
            .Finish()
            .Finish();
        // The layout takes its preferred width, so icon and label stay packed at the left and grow
        // with the text.
        layout.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        toggle.onValueChanged.AddListener(delegate (bool b)
        {
            if (b)
            {
                icon.Color(iconColorBlock.highlightedColor);
                // toggleOnFontColor is set in Style; before Style runs it holds the default Color.
                textWrapper.Color(toggleOnFontColor);
                // plus is a Unity object, so this test is false until AddPlus has run.
                if (plus)
                {
                    plus.Color(iconColorBlock.highlightedColor);
                }
            }
            else
            {
                icon.Color(iconColorBlock.normalColor);
                textWrapper.Color(fontColorBlock.normalColor);
                if (plus)
                {
                    plus.Color(iconColorBlock.normalColor);
                }
            }
        });
    }

    public override void Style()
    {
        toggle.colors = style.buttonColorBlock;
        on.image.color = style.toggleOnColor;
        iconColorBlock = style.iconColorBlock;
        icon.Color(iconColorBlock.normalColor);

        fontColorBlock = style.fontColorBlock;
        // Only the listener uses this; Style itself paints the icon normal and leaves the label
        // color unchanged.
        toggleOnFontColor = style.counterToggleOnColor;

        if (plus != null)
        {
            plus.Color(iconColorBlock.normalColor);
        }
    }

    public FlatTextImageToggleButton Text(string text)
    {
        textWrapper.Text(text);
        return this;
    }

    internal FlatTextImageToggleButton SetToggleGroup(ToggleGroup toggleGroup)
    {
        toggle.group = toggleGroup;
        return this;
    }

    public FlatTextImageToggleButton Image(string sprite, float scale = 1f)
    {
        icon.Image(sprite, scale, false);
        return this;
    }

    public FlatTextImageToggleButton OnValueChanged(UnityAction<bool> onValueChanged)
    {
        toggle.onValueChanged.AddListener(onValueChanged);
        return this;
    }

    public FlatTextImageToggleButton SetOnClick(Action<bool> onClick)
    {
        OnClick += onClick;
        return this;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
        icon.Color(iconColorBlock.highlightedColor);
        // Hovering a toggle that is on also switches its label to the highlighted font color, and
        // exit leaves it there; the on color comes back only when the value changes.
        textWrapper.Color(fontColorBlock.highlightedColor);

        if (plus != null)
        {
            plus.Color(iconColorBlock.highlightedColor);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isOn)
        {
            icon.Color(iconColorBlock.normalColor);
            textWrapper.Color(fontColorBlock.normalColor);

            if (plus != null)
            {
                plus.Color(iconColorBlock.normalColor);
            }
        }
    }

    public FlatTextImageToggleButton AddPlus()
    {
        // The plus sprite is drawn at half scale and offset by (-10, 10) from the top-right
        // corner. If it is added after Style, it keeps its default color until the next hover or
        // value change.
        Add(out plus)
            .Image("plus", 0.5f)
            .Anchor(UIAnchor.TopRight)
            .Pivot(UIAnchor.TopRight)
            .X(-10).Y(10);
        return this;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Backbone.instance.PlaySound(SoundData.Create("click_" + soundId));
        if (OnClick != null)
        {
            // OnClick receives the negation of isOn as read when this handler runs, and it may
            // hold several handlers.
            OnClick(!isOn);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
