using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grid wrapper with a background panel image set.
/// </summary>
public class GridLayoutWrapperPanel : GridLayoutWrapper
{
    public Image background;

    public override void CreateUI()
    {
        base.CreateUI();

        // Created in CreateUI so Style can colour it.
        background = gameObject.AddComponent<Image>();
    }

    public override void Style()
    {
        base.Style();

        // Background colour follows the current style sheet.
        background.color = style.backgroundColor;
    }
}
