/*
 * UI object wrapping a TextMeshProUGUI. CreateUI adds the component, Style applies font, colour,
 * style flags, sizing and spacing from the style, and the fluent setters return the wrapper for
 * chaining. DontScale makes Style and Margin use raw values instead of UIKit-scaled ones, so it
 * only affects calls made after it.
 */
using TMPro;
using UnityEngine;

public class TextWrapper : UIObject
{
    public TextMeshProUGUI text;
    bool dontScale;

    public override void CreateUI()
    {
        Pivot(UIAnchor.LowerCenter);
        text = gameObject.AddComponent<TextMeshProUGUI>();
        // Off by default so text does not block pointer events for elements beneath; RaycastTarget
        // turns it back on.
        text.raycastTarget = false;
    }

    public override void Style()
    {
        text.font = style.font;
        text.fontSharedMaterial = style.fontMaterial;
        text.color = style.fontColor;
        if (style.fontBold){
            // Flags are only OR-ed in and never cleared, so restyling keeps flags set earlier.
            text.fontStyle |= FontStyles.Bold;
        }

        if (style.fontSmallCaps)
        {
            text.fontStyle |= FontStyles.SmallCaps;
        }

        if (style.fontAllCaps)
        {
            text.fontStyle |= FontStyles.UpperCase;
        }

        float fontSize = dontScale ? style.unscaledFontSize : style.scaledFontSize;
        // A positive size is used as is; zero or negative turns on auto sizing between the style's
        // min and max, scaled unless DontScale was called.
        if (fontSize > 0)
        {
            text.fontSize = fontSize;
        }
        else
        {
            text.enableAutoSizing = true;
            if (dontScale)
            {
                text.fontSizeMax = style.maxFontSize;
                text.fontSizeMin = style.minFontSize;
            }
            else
            {
                text.fontSizeMax = UIKit.ScaleFont(style.maxFontSize);
                text.fontSizeMin = UIKit.ScaleFont(style.minFontSize);
            }

        }

        text.wordSpacing = style.wordSpacing;
        text.characterSpacing = style.charSpacing;
        text.enableWordWrapping = style.fontWrap;
    }

    internal TextWrapper RaycastTarget(bool v)
    {
        text.raycastTarget = v;
        return this;
    }

    public virtual TextWrapper Text(string s)
    {
        text.text = s;
        return this;
    }

    public TextWrapper Margin(float left, float right, float top, float bottom)
    {
        if (dontScale)
        {
            // TextMeshPro margins are ordered left, top, right, bottom, so the parameters are
            // reordered here.
            text.margin = new Vector4(left, top, right, bottom);
        }
        else
        {
            text.margin = new Vector4(UIKit.ScaleXDimension(left), UIKit.ScaleYDimension(top), UIKit.ScaleXDimension(right), UIKit.ScaleYDimension(bottom));
        }
        return this;
    }

    public TextWrapper Alignment(TextAlignmentOptions textAnchor)
    {
        text.alignment = textAnchor;
        return this;
    }

    public TextWrapper LineSpacing(float scale)
    {
        text.lineSpacing = scale;
        return this;
    }

    public TextWrapper DontScale()
    {
        dontScale = true;
        return this;
    }

    public TextWrapper Color(Color color)
    {
        text.color = color;
        return this;
    }

    internal Color GetColor()
    {
        return text.color;
    }

    public TextWrapper EnableWordWrapping(bool enableWordWrapping = true)
    {
        text.enableWordWrapping = enableWordWrapping;
        return this;
    }

    public TextWrapper OverflowMode(TextOverflowModes mode)
    {
        text.overflowMode = mode;
        return this;
    }

    internal TextWrapper SetFont(string overrideFont)
    {
        // Looks the font up through the style's override table instead of using the style's
        // default font.
        text.font = style.GetOverrideFont(overrideFont);
        return this;
    }

    internal TextWrapper Truncate()
    {
        text.overflowMode = TextOverflowModes.Ellipsis;
        return this;
    }
}
