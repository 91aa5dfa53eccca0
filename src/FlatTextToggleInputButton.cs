/*
 * Extends the text toggle with an input field over the label, hidden until SelectInput shows and
 * focuses it and hides the label. When editing finishes, the new text goes to the callback and the
 * label comes back. Text, Margin, the font color block and the hover colors are copied onto the
 * input so both widgets look the same. Pointer down is not mirrored, so the pressed color reaches
 * only the label.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatTextToggleInputButton : FlatTextToggleButton, IPointerEnterHandler, IPointerExitHandler
{
    private InputWrapper input;
    private Action<string> onFinished;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out input)
            .OnFinished(OnFinished)
            .Alignment(TMPro.TextAlignmentOptions.Center)
            .Anchor(UIAnchor.BotStretch)
            .Finish();
        // The input starts hidden, so only the label shows until SelectInput runs.
        input.gameObject.SetActive(false);
    }

    public FlatTextToggleInputButton SetOnFinished(Action<string> onFinished)
    {
        this.onFinished = onFinished;
        return this;
    }

    public override FlatTextToggleButton Text(string s)
    {
        base.Text(s);
        // Both widgets get the same text. OnFinished does not write the edited text back into the
        // label; the callback has to call Text for that.
        input.Text(s);
        return this;
    }

    public override FlatTextToggleButton Margin(int v1, int v2, int v3, int v4)
    {
        base.Margin(v1, v2, v3, v4);
        input.Margin(v1, v2, v3, v4);
        return this;
    }

    public FlatTextToggleInputButton SetCharLimit(int v)
    {
        input.SetCharLimit(v);
        return this;
    }

    public FlatTextToggleInputButton SetValidation(TMP_InputField.CharacterValidation v)
    {
        input.SetValidation(v);
        return this;
    }

    public void SelectInput()
    {
        input.gameObject.SetActive(true);
        input.Select();
        textWrapper.gameObject.SetActive(false);
    }

    private void OnFinished(string newText)
    {
        if (onFinished != null)
        {
            // The callback runs before the swap back, while the input is still the visible widget.
            onFinished(newText);
        }
        textWrapper.gameObject.SetActive(true);
        input.gameObject.SetActive(false);
    }

    public override FlatTextToggleButton SetFontColorBlock(ColorBlock colorBlock)
    {
        base.SetFontColorBlock(colorBlock);
        input.Color(colorBlock.normalColor);
        return this;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (!toggle.interactable)
        {
            return;
        }
        // This is the same choice the base makes for the label, which keeps the input and label
        // colors matched.
        if (!toggle.isOn)
        {
            input.Color(fontColorBlock.highlightedColor);
        }
        else
        {
            input.Color(toggleOnFontColor);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (!toggle.interactable)
        {
            return;
        }
        if (!toggle.isOn)
        {
            input.Color(fontColorBlock.normalColor);
        }
        else
        {
            input.Color(toggleOnFontColor);
        }
    }
}
