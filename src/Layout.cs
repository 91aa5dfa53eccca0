/*
 * Chained wrapper around a horizontal or vertical layout group. CreateUI only sets the pivot. The
 * group itself is added by Vertical or Horizontal, so one of these must be called before any other
 * setter, since each setter reads lg. Spacing and padding come in scaled and unscaled forms.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Vertical/Horizontal layout wrapper with declare/stylesheet init.
/// </summary>
public class Layout : UIObject
{
    HorizontalOrVerticalLayoutGroup lg;

    /// <summary>
    /// Set only by Horizontal, and read by ScaledSpacing to pick which axis to scale along.
    /// </summary>
    bool horizontal;

    public override void CreateUI()
    {
        Pivot(UIAnchor.TopLeft);
    }

    public override void Style()
    {
       
    }

	public Layout Vertical()
    {
        lg = gameObject.AddComponent<VerticalLayoutGroup>();
        // Appends a suffix to the GameObject name so the layout's direction shows in its name;
        // Horizontal appends its own suffix.
        name += " |";
        return this;
    }

    public Layout Horizontal()
    {
        lg = gameObject.AddComponent<HorizontalLayoutGroup>();
        name += " --";
        horizontal = true;
        return this;
    }

    public Layout Spacing(int spacing)
    {
        if (lg == null)
        {
            Debug.LogError("Call Vertical() or Horizontal() before Spacing() on Layout.");
        }

        lg.spacing = spacing;
        return this;
    }

    public Layout ScaledSpacing(int spacing)
    {
        if (lg == null)
        {
            Debug.LogError("Call Vertical() or Horizontal() before Spacing() on Layout.");
        }

        // Spacing runs along the layout axis, so a horizontal group scales by X and a vertical one
        // by Y.
        if (horizontal)
        {
            lg.spacing = UIKit.ScaleXDimension(spacing);
        }
        else
        {
            lg.spacing = UIKit.ScaleYDimension(spacing);
        }
        return this;
    }

    public Layout DisableChildForceExpandWidth()
    {
        if (lg == null)
        {
            Debug.LogError("Call Vertical() or Horizontal() before DisableChildForceExpandWidth() on Layout.");
        }

        lg.childForceExpandWidth = false;
        return this;
    }

    public Layout DisableChildForceExpandHeight()
    {
        if (lg == null)
        {
            Debug.LogError("Call Vertical() or Horizontal() before DisableChildForceExpandHeight() on Layout.");
        }

        lg.childForceExpandHeight = false;
        return this;
    }

    public Layout DisableControlChildWidth()
    {
        if (lg == null)
        {
            Debug.LogError("Call Vertical() or Horizontal() before DisableControlChildWidth() on Layout.");
        }

        lg.childControlWidth = false;
        return this;
    }

    public Layout DisableControlChildHeight()
    {
        if (lg == null)
        {
            Debug.LogError("Call Vertical() or Horizontal() before DisableControlChildHeight() on Layout.");
        }

        lg.childControlHeight = false;
        return this;
    }

    public Layout ChildAlignment(TextAnchor alignment)
    {
        lg.childAlignment = alignment;
        return this;
    }

    public Layout Padding(float left, float right, float top = 0, float bottom = 0)
    {
        // The int cast truncates rather than rounds, so a scaled 2.7 becomes 2. Top and bottom
        // default to 0.
        lg.padding = new RectOffset((int)UIKit.ScaleXDimension(left), (int)UIKit.ScaleXDimension(right), (int)UIKit.ScaleYDimension(top), (int)UIKit.ScaleYDimension(bottom));
        return this;
    }

    public Layout PaddingFixed(float left, float right, float top, float bottom)
    {
        // Values are used as given, with no UI scaling, and are only truncated to int.
        lg.padding = new RectOffset((int)left, (int)right, (int)top, (int)bottom);
        return this;
    }
}
