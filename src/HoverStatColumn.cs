/*
 * StatColumn whose text shows a tooltip on hover. CreateUI makes the text a raycast target so
 * pointer events reach it. On enter, the tooltip string is built on the model thread and handed to
 * the shared tooltip on the render thread.
 */
using System;
using UnityEngine.EventSystems;

public class HoverStatColumn : StatColumn, IPointerEnterHandler, IPointerExitHandler
{
    private Func<string> GetTooltip;

    public override void CreateUI()
    {
        base.CreateUI();
        this.text.raycastTarget = true;
    }

    public HoverStatColumn SetTooltip(Func<string> getTooltip)
    {
        // Uses +=, so repeated calls chain delegates, and invoking the chain returns the last
        // one's string.
        GetTooltip += getTooltip;
        return this;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(GetTooltip != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);

            ModelThread.Do(() =>
            {
                var tooltip = this.GetTooltip();
                RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(tooltip, this));
            });
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }
}
