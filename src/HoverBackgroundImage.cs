/*
 * Adds pointer hover events to a background image. Callers register multicast callbacks with
 * OnHoverOver and OnHoverOut, and the pointer handlers invoke them. Tooltip and TooltipMainMenu
 * add further callbacks to the same two delegates, so a tooltip and custom hover actions can be
 * combined on one image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Exact same as the background image, but with hover events.
/// </summary>
public class HoverBackgroundImage : BackgroundImage,
IPointerEnterHandler,
IPointerExitHandler
{
    private Action HoverOver;

    private Action HoverOut;

    public HoverBackgroundImage OnHoverOver(Action onHoverOver)
    {
        HoverOver += onHoverOver;
        return this;
    }

    public HoverBackgroundImage OnHoverOut(Action onHoverOut)
    {
        HoverOut += onHoverOut;
        return this;
    }
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        // The hover sound plays on every enter, even when no callback is registered. Its id is
        // soundId with a hover_ prefix.
        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hover_" + soundId));

        if (HoverOver != null)
        {
            HoverOver();
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (HoverOut != null)
        {
            HoverOut();
        }
    }
    internal HoverBackgroundImage Tooltip(string v)
    {
        HoverOver += delegate
        {
            // SS.Get(v) runs each time the pointer enters, not when Tooltip is called.
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get(v), this, false);
        };

        HoverOut += delegate
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
        };

        return this;
    }

    internal HoverBackgroundImage TooltipMainMenu(string v, bool fade = false)
    {
        HoverOver += delegate
        {
            SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.SetTooltipNow(SS.Get(v), this, fade);
        };

        HoverOut += delegate
        {
            SingletonPrefab<Backbone>.instance.mainMenu.mainMenuTooltip.HideTooltip(this);
        };

        return this;
    }
}
