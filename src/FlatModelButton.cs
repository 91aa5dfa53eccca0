/*
 * Builds a button that shows a model above a truncated, word-wrapped, centered label, each with
 * its own anchor range. The remaining methods forward to the model wrapper or the label, and Style
 * adds nothing to the base.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FlatModelButton : BasicButton, IPointerClickHandler
{
    public ModelWrapper model;
    public TextWrapper textWrapper;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out model).Anchor(0f, 1f, 0.41f, 1f).Finish()
                .Add(out textWrapper).Truncate().Alignment(TMPro.TextAlignmentOptions.Midline).EnableWordWrapping(true).Margin(3, 3, 0, 1).Anchor(0f, 1f, 0f, 0.45f).Finish();
    }

    public override void Style()
    {
        base.Style();
    }

    public FlatModelButton Text(string s)
    {
        textWrapper.Text(s);
        return this;
    }

    public FlatModelButton SetMaskable(bool v)
    {
        model.SetMaskable(v);
        return this;
    }

    /// <summary>
    /// Reports the model wrapper's own maskable state.
    /// </summary>
    internal bool IsMaskable()
    {
        return model.IsMaskable();
    }

    public FlatModelButton Model(string spec)
    {
        model.Model(spec);
        return this;
    }

    public FlatModelButton Model(ObjectData o)
    {
        model.Model(o);
        return this;
    }

    /// <summary>
    /// Desaturate and Resaturate act only on the model; the label and background are untouched.
    /// </summary>
    internal FlatModelButton Desaturate()
    {
        model.Desaturate();
        return this;
    }

    internal FlatModelButton Resaturate()
    {
        model.Resaturate();
        return this;
    }

    /// <summary>
    /// Clears only the model; the label text stays.
    /// </summary>
    public FlatModelButton Clear()
    {
        model.Clear();
        return this;
    }
}
