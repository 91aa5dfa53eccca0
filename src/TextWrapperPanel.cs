using TMPro;
using UnityEngine;

/// <summary>
/// Image background with a text child that fills it. Text, Margin and Alignment forward to that child.
/// </summary>
public class TextWrapperPanel : ImageWrapper
{
    public TextWrapper text;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out text).Anchor(UIAnchor.Stretch).Finish();
    }

    public override void Style()
    {
        base.Style();
        // SetBackgroundColor overrides this colour until Style runs again.
        image.color = style.backgroundColor;
    }

    public void SetBackgroundColor(Color color)
    {
        image.color = color;
    }

    public TextWrapperPanel Text(string t)
    {
        text.Text(t);
        return this;
    }

    public TextWrapperPanel Margin(float left, float right, float top, float bottom)
    {
        text.Margin(left, right, top, bottom);
        return this;
    }

    public TextWrapperPanel Alignment(TextAlignmentOptions textAnchor)
    {
        text.Alignment(textAnchor);
        return this;
    }
}
