/*
 * A tile showing a model above a caption, with optional hover callbacks. CreateUI builds a
 * stretched vertical layout holding a model wrapper of preferred height 80 and a word-wrapped,
 * best-fit text of preferred height 44, then adds an Image to the root. Most setters forward to
 * the inner model or text wrapper and return this. The interactable flag gates both hover
 * handlers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;


/// <summary>
/// Text wrapper with a model attached to it.
/// </summary>
public class ModelTextWrapper : UIObject, 
    IPointerEnterHandler,
    IPointerExitHandler
{
    public bool interactable = true;

    public Layout layout;

    ModelWrapper model;
    public TextWrapper textWrapper;

    private Action HoverOver;

    private Action HoverOut;

    private Image background;

    public override void CreateUI()
    {
        Pivot(UIAnchor.TopLeft);

        Add(out layout).Vertical().Anchor(UIAnchor.Stretch).
            Add(out model).PreferredHeight(80).Finish().
            OpenStyle(StyleSheet.BestFit).
            Add(out textWrapper).Alignment(TextAlignmentOptions.Midline).EnableWordWrapping().Margin(3, 3, 0, 3).PreferredHeight(44).Finish().CloseStyle().
        Finish();

        // The Image covers the root's rect, giving pointer raycasts something to hit across the
        // whole tile.
        background = gameObject.AddComponent<Image>();
        background.color = Utility.ColorFromHex(0x00000000);
    }

    public override void Style()
    {

    }

    public ModelTextWrapper Text(string s)
    {
        textWrapper.Text(s);
        return this;
    }

    public ModelTextWrapper SetMaskable()
    {
        model.SetMaskable();
        return this;
    }

    public ModelTextWrapper Model(string spec)
    {
        model.Model(spec);
        return this;
    }

    public ModelTextWrapper Model(ObjectSpec spec)
    {
        model.Model(spec);
        return this;
    }

    public ModelTextWrapper Model(ObjectData o)
    {
        model.Model(o);
        return this;
    }

    internal ModelTextWrapper Desaturate()
    {
        model.Desaturate();
        return this;
    }

    internal ModelTextWrapper Resaturate()
    {
        model.Resaturate();
        return this;
    }

    public ModelTextWrapper OnHoverOver(Action onHoverOver)
    {
        HoverOver += onHoverOver;
        return this;
    }

    public ModelTextWrapper OnHoverOut(Action onHoverOut)
    {
        HoverOut += onHoverOut;
        return this;
    }
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (interactable)
        {
            if (HoverOver != null)
            {
                // Unlike HoverBackgroundImage, the sound here plays only when the tile is
                // interactable and a hover-over callback is registered.
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hover_" + soundId));
                HoverOver();
            }
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (interactable)
        {
            if(HoverOut != null)
            {
                HoverOut();
            }
        }
    }

    public ModelTextWrapper Interactable(bool v)
    {
        // Turning this off silences the hover sound and skips both callbacks without removing
        // them.
        interactable = v;
        return this;
    }

    public ModelTextWrapper BlockRaycasts(bool v)
    {
        // With true, blocksRaycasts is set only when DoesCanvasGroupAlreadyExist reports a group.
        // With false, it is written through canvasGroup in every case.
        if (v)
        {
            if (DoesCanvasGroupAlreadyExist())
            {
                canvasGroup.blocksRaycasts = true;
            }
        }
        else
        {
            canvasGroup.blocksRaycasts = false;
        }
        return this;
    }
}
