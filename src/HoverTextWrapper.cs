/*
 * Text whose tooltip comes from a callback. SetTooltip stores the provider; on pointer enter the
 * provider is called, and a non-null result is sent to the game tooltip. TruncateWithHover uses
 * this so the tooltip shows the full text only when it no longer fits.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// A text wrapper with a tooltip on hover.
/// </summary>
public class HoverTextWrapper : TextWrapper, 
    IPointerEnterHandler, 
    IPointerExitHandler
{
    Func<string> GetTooltip;

    public override void CreateUI()
    {
        base.CreateUI();

        text.raycastTarget = true;
    }

    public HoverTextWrapper SetTooltip(Func<string> getTooltip)
    {
        // Clearing before adding makes this a replace, so only the latest provider runs.
        GetTooltip = null;
        GetTooltip += getTooltip;
        return this;
    }

    internal HoverTextWrapper TruncateWithHover()
    {
        text.overflowMode = TextOverflowModes.Ellipsis;
        SetTooltip(ReturnCurrentText);
        return this;
    }

    private string ReturnCurrentText()
    {
        if (text.isTextTruncated)
        {
            return text.text;
        }
        return null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (GetTooltip != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
            // The provider is called inside the delegate given to ModelThread.Do, and the tooltip
            // update is wrapped in RenderThread.Do. A null result skips the update.
            ModelThread.Do(delegate
            {
                var tooltip = GetTooltip();
                if (tooltip != null)
                {
                    RenderThread.Do(delegate
                    {
                        SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(tooltip, this);
                    });
                }
            });
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }
}
