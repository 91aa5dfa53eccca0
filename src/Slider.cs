/*
 * Horizontal slider built from images: end knobs, a background bar, a filled position bar and a
 * draggable knob, with values from 0 to 1 across its width. Pointer down and drag turn the
 * pointer's x into a value through SetPosition, which moves the visuals and fires the visual-only
 * callback when the value changes. A left-button click or drag end commits the value to
 * OnValueChanged. Releasing the right mouse button during a drag reverts to the value from the
 * drag's start. While currentlyDragging is set, SetPositionExternal is ignored; the flag is
 * cleared only in an action passed through ModelThread and then RenderThread.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Slider : UIObject, IDragHandler, IEventSystemHandler, IPointerDownHandler, IEndDragHandler, IPointerClickHandler
{
    public override void CreateUI()
    {
        Pivot(UIAnchor.LowerCenter);

        // An Image on the root makes the whole slider area hit-testable for the pointer handlers
        // below.
        gameObject.AddComponent<Image>().color = Utility.ColorFromHex(0x00000000);

        Add(out minKnob).Image("circle").PreserveAspectRatio()
            .Anchor(new Vector2(0, 0.2f), new Vector2(0, 0.8f))
            .Pivot(UIAnchor.MiddleLeft)
            .Width(30)
            .Finish()
            .Add(out maxKnob).Image("circle").PreserveAspectRatio()
             .Anchor(new Vector2(1, 0.2f), new Vector2(1, 0.8f))
            .Pivot(UIAnchor.MiddleLeft)
            .Width(30)
            .Finish()
            .Add(out background)
            .Anchor(new Vector2(0, 0.42f), new Vector2(1, 0.58f))
            .Finish()
            .Add(out position)
            .Finish()
            .Add(out knob).Image("circle").PreserveAspectRatio()
            .Anchor(new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.8f))
            .Width(30)
            .Add(out knobCenter).Image("circle").PreserveAspectRatio()
            .Anchor(Vector2.one * 0.25f, Vector2.one * 0.75f)
            .Finish()
            .Finish()
            ;

        // Refreshes the label, if one is set, whenever the shown value changes, so it follows the
        // knob during a drag. SetLabel supplies the formatter used here.
        SetValueChangedVisualOnly((value)=> 
        {
            if (label != null)
            {
                label.Text(SS.Get(labelCode, GetStringValueFromValue(value).SetColor(sliderColor.ToHex())));
            }
        });
    }

    public override void Style()
    {
        maxKnob.Color(style.backgroundColor);
        knobCenter.Color(style.foregroundColor);
        background.Color(style.backgroundColor);
        SetColor(style.toggleOnColor);
        sliderColor = style.toggleOnColor;
    }

    void SetColor(Color color)
    {
        minKnob.Color(color);
        knob.Color(color);
        position.Color(color);
    }

    void Update()
    {
        // startDragValue is -1 when no press is recorded, so this revert only applies while a
        // left-button press is in progress.
        if (Input.GetMouseButtonUp(1) && startDragValue != -1)
        {
            SetPosition(startDragValue);
            startDragValue = -1;
            currentlyDragging = false;
        }
    }

    public Slider SetValueChanged(Action<float> onValueChanged)
    {
        OnValueChanged += onValueChanged;
        return this;
    }

    public Slider SetValueChangedVisualOnly(Action<float> onValueChangedVisualOnly)
    {
        OnValueChangedVisualOnly += onValueChangedVisualOnly;
        return this;
    }

    /// <summary>
    /// Ignored during a drag so outside updates don't fight the pointer.
    /// </summary>
    public void SetPositionExternal(float v)
    {
        if (currentlyDragging)
        {
            return;
        }
        SetPosition(v);
    }

    /// <summary>
    /// Clamps to 0..1. The position bar spans 0 to v and the knob sits at v. The callback fires
    /// only when v differs from the last value, so dragging far past the end reports 1 once.
    /// </summary>
    void SetPosition(float v)
    {
        v = Mathf.Clamp01(v);
        position.Anchor(new Vector2(0, 0.42f), new Vector2(v, 0.58f));
        knob.Anchor(new Vector2(v, 0.2f), new Vector2(v, 0.8f));

        if (OnValueChangedVisualOnly != null && lastDragValue != v)
        {
            OnValueChangedVisualOnly(v);
        }
        lastDragValue = v;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (isDisabled || eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        // Records the value before the press. If the slider was never positioned that value is -1,
        // and the value set by the press itself is used instead.
        startDragValue = lastDragValue;
        SetSliderWithMousePos(eventData.position);
        if (startDragValue == -1)
        {
            startDragValue = lastDragValue;
        }
        currentlyDragging = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isDisabled || eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        EndDrag();
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Drags are ignored unless a press was recorded.
        if (isDisabled || startDragValue == -1 || eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        SetSliderWithMousePos(eventData.position);
    }

    void SetSliderWithMousePos(Vector2 position)
    {
        // The pointer's x offset from this rect's screen position, divided by the rect width; an
        // offset of 50 over a width of 200 gives 0.25.
        float v = (position.x - rectTransform.GetPositionInScreenSpace(UIKit.uiCanvas.worldCamera).x) / rectTransform.rect.width;
        SetPosition(v);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isDisabled || eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        EndDrag();
    }

    /// <summary>
    /// Both click and drag end call this. Resetting startDragValue makes the second call skip
    /// OnValueChanged, so each press commits at most once.
    /// </summary>
    void EndDrag()
    {
        if (startDragValue != -1)
        {
            if (OnValueChanged != null)
            {
                OnValueChanged(lastDragValue);
            }
            startDragValue = -1;
        }

        ModelThread.Do(() =>
        {
            RenderThread.Do(() => { currentlyDragging = false; });
        });
    }

    /// <summary>
    /// Greys the knob, end knob and bar. Every pointer handler returns early while isDisabled is
    /// set.
    /// </summary>
    public void Disable()
    {
        SetColor(DisabledColor);
        isDisabled = true;
    }

    public void Enable()
    {
        SetColor(sliderColor);
        isDisabled = false;
    }

    /// <summary>
    /// The default formatter shows a rounded percentage: 0.456 becomes "46".
    /// </summary>
    public Slider SetLabel(TextWrapper label, string text)
    {
        this.label = label;
        labelCode = text;
        this.GetStringValueFromValue += (value) => Mathf.RoundToInt(value * 100).ToString();
        return this;
    }

    public Slider SetLabel(TextWrapper label, string text, Func<float, string> getStringValueFromValue)
    {
        this.label = label;
        labelCode = text;
        this.GetStringValueFromValue = getStringValueFromValue;
        return this;
    }



    static Color DisabledColor = Utility.ColorFromHex(0x777777ff);
    /// <summary>
    /// -1 means no value has been set yet; it lies outside the clamped 0..1 range.
    /// </summary>
    float lastDragValue = -1;


    ImageWrapper minKnob;
    ImageWrapper maxKnob;
    ImageWrapper knob;
    ImageWrapper knobCenter;
    ImageWrapper background;
    ImageWrapper position;
    /// <summary>
    /// -1 means no press is in progress.
    /// </summary>
    float startDragValue = -1;
    Action<float> OnValueChangedVisualOnly;
    Action<float> OnValueChanged;
    public Color sliderColor;
    bool isDisabled;
    bool currentlyDragging;
    TextWrapper label;
    string labelCode;
    Func<float, string> GetStringValueFromValue;
}
