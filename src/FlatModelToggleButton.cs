/*
 * Builds a toggle that shows only a model stretched along the bottom, with the button color block
 * as the toggle colors. The other methods forward to the model wrapper.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatModelToggleButton : BasicToggleButton
{
    public Layout layout;
    private ModelWrapper model;

    public override void CreateUI()
    {
        base.CreateUI();
        Pivot(UIAnchor.Center);
        Add(out model).Anchor(UIAnchor.BotStretch).Finish();
    }

    public override void Style()
    {
        base.Style();
        // Applied after base.Style, so these colors are the last set on the toggle here.
        toggle.colors = style.buttonColorBlock;
    }

    public FlatModelToggleButton SetMaskable()
    {
        model.SetMaskable(true);
        return this;
    }

    public FlatModelToggleButton Model(string spec)
    {
        model.Model(spec);
        return this;
    }

    public FlatModelToggleButton Model(ObjectSpec spec)
    {
        model.Model(spec);
        return this;
    }

    public FlatModelToggleButton Model(ObjectData o)
    {
        model.Model(o);
        return this;
    }

    internal FlatModelToggleButton Desaturate()
    {
        model.Desaturate();
        return this;
    }

    internal FlatModelToggleButton Resaturate()
    {
        model.Resaturate();
        return this;
    }

    /// <summary>
    /// Clears only the model; the toggle state is unchanged.
    /// </summary>
    public FlatModelToggleButton ClearModel()
    {
        model.Clear();
        return this;
    }
}
