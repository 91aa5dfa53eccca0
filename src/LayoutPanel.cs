using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Vertical/Horizontal panel wrapper with a background image set and optional border image.
/// </summary>
public class LayoutPanel : Layout
{

    public Image background;

    public override void CreateUI()
    {
        base.CreateUI();

        // Added in CreateUI so Style can colour it.
        background = gameObject.AddComponent<Image>();
    }

    public override void Style()
    {
        base.Style();

        background.color = style.backgroundColor;
    }

    public LayoutPanel Image(string spriteName)
    {
        background.sprite = UIKit.GetSprite(spriteName);
        background.type = UnityEngine.UI.Image.Type.Sliced;
        return this;
    }
}
