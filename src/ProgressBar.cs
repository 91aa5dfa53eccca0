/*
 * Draws a horizontal or vertical fill bar: the object's own Image is the track, and a child image
 * is the fill, sized from a progress value clamped to 0..1. The progress property routes through
 * SetProgress. Vertical must be called before progress is set, since only then is the fill sized
 * by height rather than by anchors.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : UIObject
{
    Image background;
    ImageWrapper foreground;
    public bool vertical = false;

    private float _progress;

    public float progress
    {
        get
        {
            return _progress;
        }
        set
        {
            SetProgress(value);
        }
    }

    public override void CreateUI()
    {
        Pivot(UIAnchor.BottomCenter);
        background = gameObject.AddComponent<Image>();
        Add(out foreground);
        foreground.Anchor(UIAnchor.Left).Pivot(UIAnchor.MiddleLeft).Finish();
    }

    public override void Style()
    {
        background.color = style.backgroundColor;
        foreground.image.color = style.toggleOnColor;
    }

    public void SetProgress(float p)
    {
        // Out-of-range input is clamped, so 1.4 gives a full bar and -0.2 an empty one, and the
        // clamped value is what gets stored.
        p = Mathf.Clamp01(p);
        // Vertical bars get a fixed height of p times the current rect height, so 0.25 of 200
        // gives 50. Horizontal bars move the fill's right anchor to p instead.
        if (vertical)
            foreground.FixedHeight(p * rectTransform.rect.height);
        else
            foreground.Anchor(new Vector2(0, 0), new Vector2(p, 1));
        _progress = p;
    }

    internal ProgressBar Padding(int padding)
    {
        // Insets the fill equally on all four sides.
        foreground.Offset(padding, padding, padding, padding);
        return this;
    }

    public virtual ProgressBar Vertical()
    {
        vertical = true;
        // The fill is anchored bottom-right, so height changes grow it upward from the bottom.
        foreground.Anchor(UIAnchor.BottomRight).Pivot(UIAnchor.BottomRight);
        return this;
    }

    public virtual ProgressBar Color(Color color)
    {
        foreground.image.color = color;
        return this;
    }

    public virtual ProgressBar ColorBackground(Color color)
    {
        background.color = color;
        return this;
    }

    public ProgressBar AddBackgroundKnobOnRight(float size)
    {
        // Adds a circle of size by size pinned to the right edge, vertically centred.
        Add<BackgroundImage>().Image("circle").Anchor(UIAnchor.MiddleRight).Pivot(UIAnchor.MiddleRight).Width(size).Height(size).Finish();
        return this;
    }
}
