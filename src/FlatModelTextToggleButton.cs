/*
 * Builds a toggle with a vertical layout, anchored to stretch along the bottom, that stacks a
 * model (preferred height 70) over a word-wrapped label (preferred height 30). The model and text
 * methods forward to their wrappers. The pointer enter and exit overrides only call the base, and
 * pointer down does nothing.
 */
using UnityEngine.EventSystems;

public class FlatModelTextToggleButton : BasicToggleButton, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public Layout layout;
    private ModelWrapper model;
    public TextWrapper textWrapper;

    public override void CreateUI()
    {
        base.CreateUI();
        Pivot(UIAnchor.Center);
        Add(out layout)
            .Vertical()
            .Anchor(UIAnchor.BotStretch)
            .Add(out model)
                .PreferredHeight(70)
            .Finish()
            .OpenStyle(StyleSheet.BestFit)
            .Add(out textWrapper)
                .Alignment(TMPro.TextAlignmentOptions.Midline)
                .EnableWordWrapping(true)
                .Margin(3, 3, 0, 3)
                .PreferredHeight(30)
            .Finish()
            .CloseStyle()
            .Finish();
    }

    public override void Style()
    {
        base.Style();
        // This runs after base.Style, so the button color block is the last colors set on the
        // toggle here.
        toggle.colors = style.buttonColorBlock;
    }

    /// <summary>
    /// This can only turn masking on; nothing here turns it back off.
    /// </summary>
    public FlatModelTextToggleButton SetMaskable()
    {
        model.SetMaskable(true);
        return this;
    }

    public FlatModelTextToggleButton Model(string spec)
    {
        model.Model(spec);
        return this;
    }

    public FlatModelTextToggleButton Model(ObjectSpec spec)
    {
        model.Model(spec);
        return this;
    }

    public FlatModelTextToggleButton Model(ObjectData o)
    {
        model.Model(o);
        return this;
    }

    internal FlatModelTextToggleButton Desaturate()
    {
        model.Desaturate();
        return this;
    }

    internal FlatModelTextToggleButton Resaturate()
    {
        model.Resaturate();
        return this;
    }

    public FlatModelTextToggleButton Text(string s)
    {
        textWrapper.Text(s);
        return this;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
