/*
 * Wraps a UI Image with chained setters. CreateUI centers the pivot and adds the Image with a
 * white tint. The Image overloads differ in whether they also set aspect preservation or size.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wrapper for image UI object with declare/stylesheet init.
/// </summary>
public class ImageWrapper : UIObject
{
    public Image image;

    public override void CreateUI()
    {
        Pivot(UIAnchor.Center);

        image = gameObject.AddComponent<Image>();
        image.color = UnityEngine.Color.white;
    }

    public override void Style()
    {

    }

    public ImageWrapper Image(Sprite sprite)
    {
        image.sprite = sprite;
        return this;
    }

    internal ImageWrapper PreserveAspectRatio()
    {
        image.preserveAspect = true;
        return this;
    }

    /// <summary>
    /// A call with only a sprite name binds here rather than to the overload below, because C#
    /// prefers the candidate that needs no default arguments.
    /// </summary>
    public ImageWrapper Image(string spriteName)
    {
        image.sprite = UIKit.GetSprite(spriteName);
        image.preserveAspect = true;
        return this;
    }

    public ImageWrapper Image(string spriteName, float scale = 1.0f, bool dontScale = false)
    {
        image.sprite = UIKit.GetSprite(spriteName);
        // The size is the sprite bounds times reference pixels per unit times scale. A 2 by 1 unit
        // sprite at 100 pixels per unit and scale 0.5 gives 100 by 50.
        var tex = image.sprite.bounds.size * UIKit.uiCanvas.referencePixelsPerUnit * scale;
        if(dontScale)
        {
            FixedWidth(tex.x).FixedHeight(tex.y);
            return this;
        }
        Width(tex.x).Height(tex.y);
        return this;
    }

    public ImageWrapper BackgroundImage(string spriteName)
    {
        image.sprite = UIKit.GetSprite(spriteName);
        return this;
    }

    internal ImageWrapper Color(Color color)
    {
        image.color = color;
        return this;
    }

    public ImageWrapper SetBorderOnly(bool value)
    {
        image.type = UnityEngine.UI.Image.Type.Sliced;
        image.fillCenter = !value;
        return this;
    }

    internal void Clear()
    {
        image.sprite = null;
    }
}
