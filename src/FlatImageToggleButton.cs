/*
 * Builds a toggle with an icon, an "on" bar along the bottom that serves as the toggle's check
 * graphic, and an optional small plus badge at the top right. The background uses the button color
 * block, and the icon and plus tints follow the toggle value through the listener set in CreateUI.
 * Hovering highlights them, but pointer exit restores normal only while the toggle is off, so a
 * toggle that is on stays highlighted. Clicks play a sound and pass the negated value to OnClick.
 * A tooltip, if set, is updated every frame from Update.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatImageToggleButton : UIObject,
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
    private TooltipHelper tooltip;
    /// <summary>
    /// Multicast: SetOnClick adds handlers rather than replacing them.
    /// </summary>
    private Action<bool> OnClick;
    private ColorBlock iconColorBlock;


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
        Add(out icon).Anchor(UIAnchor.MidLeft).Finish();

        toggle.onValueChanged.AddListener(delegate (bool b)
        {
            if (b)
            {
                icon.Color(iconColorBlock.highlightedColor);
                // plus is a Unity object, so this test is false until AddPlus has run.
                if (plus)
                {
                    plus.Color(iconColorBlock.highlightedColor);
                }
            }
            else
            {
                icon.Color(iconColorBlock.normalColor);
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
        this.iconColorBlock = style.iconColorBlock;
        icon.Color(iconColorBlock.normalColor);
        // If AddPlus runs after Style, the badge keeps its default color until the next hover or
        // value change.
        if (plus != null)
        {
            plus.Color(iconColorBlock.normalColor);
        }
    }

    private void Update()
    {
        if (tooltip != null)
        {
            tooltip.Update();
        }
    }

    internal FlatImageToggleButton SetToggleGroup(ToggleGroup toggleGroup)
    {
        toggle.group = toggleGroup;
        return this;
    }


    public FlatImageToggleButton Image(string sprite, float scale = 1f)
    {
        icon.Image(sprite, scale, false);
        return this;
    }

    public FlatImageToggleButton OnValueChanged(UnityAction<bool> onValueChanged)
    {
        toggle.onValueChanged.AddListener(onValueChanged);
        return this;
    }

    public FlatImageToggleButton SetOnClick(Action<bool> onClick)
    {
        OnClick += onClick;
        return this;
    }

    internal FlatImageToggleButton Tooltip(string v)
    {
        tooltip = new TooltipHelper(v);
        return this;
    }

    internal FlatImageToggleButton Tooltip(string v, string insert)
    {
        tooltip = new TooltipHelper(v, insert);
        return this;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The sound id is built as "hover_" plus the soundId inherited from the base object;
        // clicks use "click_" the same way.
        Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
        icon.Color(iconColorBlock.highlightedColor);
        if (plus != null)
        {
            plus.Color(iconColorBlock.highlightedColor);
        }
        if (tooltip != null)
        {
            tooltip.HoverOver();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // A toggle that is on keeps the highlighted tint after the pointer leaves.
        if (!isOn)
        {
            icon.Color(iconColorBlock.normalColor);
            if (plus != null)
            {
                plus.Color(iconColorBlock.normalColor);
            }
        }
        if (tooltip != null)
        {
            tooltip.hoverOut();
        }
    }

    public FlatImageToggleButton AddPlus()
    {
        // The plus sprite is drawn at half scale and offset by (-10, 10) from the top-right
        // corner.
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
            // OnClick receives the negation of isOn as read when this handler runs.
            OnClick(!isOn);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
