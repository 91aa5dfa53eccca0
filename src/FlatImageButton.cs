/*
 * Builds a button with a single icon anchored at the middle left, tinted from an icon color block.
 * The tint is normal at rest and highlighted under the pointer while the button is interactable.
 * Style loads the block from the style sheet, and SetIconColorBlock replaces it afterwards and
 * repaints.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatImageButton : BasicButton
{
    public ImageWrapper icon;

    private ColorBlock iconColorBlock;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out icon).Anchor(UIAnchor.MidLeft).Finish();
    }

    public override void Style()
    {
        base.Style();

        iconColorBlock = style.iconColorBlock;
        icon.Color(iconColorBlock.normalColor);
    }

    public FlatImageButton Image(string sprite, float scale = 1f)
    {
        icon.Image(sprite, scale, false);
        return this;
    }

    public FlatImageButton Rotate(int angle)
    {
        // Sets the rotation about the z axis in degrees, replacing any earlier rotation.
        icon.rectTransform.localEulerAngles = new Vector3(0, 0, angle);
        return this;
    }

    public FlatImageButton SetIconColorBlock(ColorBlock colorBlock)
    {
        this.iconColorBlock = colorBlock;
        icon.Color(colorBlock.normalColor);
        return this;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        // When the button is not interactable, enter and exit leave the icon's current tint
        // unchanged.
        if (interactable)
        {
            icon.Color(iconColorBlock.highlightedColor);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (interactable)
        {
            icon.Color(iconColorBlock.normalColor);
        }
    }
}
