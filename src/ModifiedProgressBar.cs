/*
 * A progress bar with an extra segment for a pending change. SetProgressAndModifier rescales
 * values past full, sets the base progress and then places and sizes the modifier image as a
 * fraction of the bar's rect. The segment is colored by the sign of the change. Its two colors
 * come from the style's toggle color or from the color passed to Color.
 */
using UnityEngine;

public class ModifiedProgressBar : ProgressBar
{
    ImageWrapper modifier;
    Color positiveColor;
    Color negativeColor;

    public override void CreateUI()
    {
        base.CreateUI();
        
        Add<ImageWrapper>(out modifier)
            .Anchor(UIAnchor.TopLeft)
            .Pivot(UIAnchor.CentreLeft)
            .Finish();
    }

    public override void Style()
    {
        base.Style();

        // The positive color is the base color with saturation lowered and value raised; the
        // negative color is the base color darkened.
        positiveColor = style.toggleOnColor.AddHSV(0, -0.4f, 1);
        negativeColor = style.toggleOnColor.AddHSV(0, 0, -0.7f);
        modifier.image.color = positiveColor;
    }

    public void SetProgressAndModifier(float p, float mod)
    {
        // When p is at least 1, both values are divided by p, so the bar is exactly full and mod
        // keeps its ratio; p 1.25 with mod 0.5 gives p 1 and mod 0.4.
        if(p >= 1)
        {
            mod *= (1/p);
            p *= 1 / p;
        }
        // A positive mod is drawn inside the bar, with the base cut back by mod; p 0.6 and mod 0.2
        // give a base of 0.4 and a segment from 0.4 to 0.6. A negative mod is drawn past the base
        // end, with its magnitude as the length.
        if (mod >= 0)
        {
            p -= mod;
            modifier.Color(positiveColor);
        }
        else
        {
            mod = -mod;
            modifier.Color(negativeColor);
        }

        SetProgress(p);

        // Offsets and sizes are fractions of the current rect, so the result depends on the bar's
        // size at call time.
        if (vertical)
        {
            modifier.FixedY(p * rectTransform.rect.height);
            modifier.FixedHeight(mod * rectTransform.rect.height);
        }
        else
        {
            modifier.FixedX(p * rectTransform.rect.width);
            modifier.FixedWidth(mod * rectTransform.rect.width);
        }
    }

    public override ProgressBar Vertical()
    {
        base.Vertical();

        // Re-anchors the segment to the bottom, so FixedY and FixedHeight measure upward from it.
        modifier.Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomCentre);
        return this;
    }

    public override ProgressBar Color(Color color)
    {
        base.Color(color);
        // The positive color gets a smaller value increase here (0.1) than the one set in Style
        // (1).
        positiveColor = color.AddHSV(0, -0.4f, 0.1f);
        negativeColor = color.AddHSV(0, 0, -0.7f);
        return this;
    }
}
