/*
 * Builds a TextMeshPro input field from child wrappers and ties its focus to global input state.
 * CreateUI creates a stretched viewport holding a placeholder and a text wrapper, then points the
 * TMP_InputField at them. When the field is selected, hotkeys and tools are disabled, or escape is
 * disabled if the main menu is active. Ending an edit re-enables whichever of the two applies. The
 * remaining methods are chained setters and listener hooks on the same field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Input field wrapper with declare/stylesheet init.
/// </summary>
public class InputWrapper : UIObject
{
    TMP_InputField input;
    TextWrapper text;
    TextWrapper placeholder;
    RectMask2DWrapper viewport;

    public override void CreateUI()
    {
        Pivot(UIAnchor.TopLeft);

        input = gameObject.AddComponent<TMP_InputField>();
    
        Add(out viewport).Anchor(UIAnchor.Stretch).Pivot(UIAnchor.Center).
            Add(out placeholder, "placeholder").Anchor(UIAnchor.Stretch).Pivot(UIAnchor.Center).Finish().
            Add(out text, "text").Anchor(UIAnchor.Stretch).Pivot(UIAnchor.Center).Finish().
        Finish();

        input.DisableNavigation();

        // The input field renders through these wrapped components, so the child hierarchy has to
        // be built before these assignments.
        input.textViewport = viewport.rectTransform;
        input.textComponent = text.text;
        input.placeholder = placeholder.text;
        input.caretBlinkRate = 0.85f;
        input.caretWidth = 1;
        input.selectionColor = Utility.ColorFromHex(0xA8CEFFC0);

        input.onEndEdit.AddListener(delegate (string s)
        {
            // Outside the main menu, hotkeys and tools come back at once and
            // inputJustFinishedEditing is set for the control code to read.
            if (!SingletonPrefab<Backbone>.instance.mainMenu.gameObject.activeSelf)
            {
                SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = false;
                SingletonPrefab<Backbone>.instance.control.inputJustFinishedEditing = true;
                return;
            }
            // Inside the main menu, escape is re-enabled through a coroutine from
            // Utility.DoInOneFrame started on the Backbone instance, not directly inside this
            // listener.
            SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoInOneFrame(delegate
            {
                SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = false;
            }));


        });

        input.onSelect.AddListener(delegate (string s)
        {
            if (!SingletonPrefab<Backbone>.instance.mainMenu.gameObject.activeSelf)
            {
                SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = true;
                return;
            }
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = true;
        });
    }

    public override void Style()
    {
        placeholder.Color(style.counterToggleOnColor);
    }
   
    internal InputWrapper SetCharLimit(int v)
    {
        input.characterLimit = v;
        return this;
    }

    public InputWrapper SetValidation(TMP_InputField.CharacterValidation validation)
    {
        input.characterValidation = validation;

        return this;
    }

    public InputWrapper Alignment(TextAlignmentOptions textAnchor)
    {
        text.Alignment(textAnchor);
        placeholder.Alignment(textAnchor);
        return this;
    }

    /// <summary>
    /// Only the viewport is inset; the placeholder and text stretch inside it, so both move with
    /// it.
    /// </summary>
    public InputWrapper Margin(float left, float right, float top, float bottom)
    {
        viewport.Offset(left, right, top, bottom);
        return this;
    }

    internal void Select()
    {
        // Select sets the same flags as the onSelect listener directly, so they are in place right
        // after this call.
        input.ActivateInputField();

        if (!SingletonPrefab<Backbone>.instance.mainMenu.gameObject.activeSelf)
        {
            SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = true;
        }
        else
        {
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = true;
        }

    }

    internal void Deselect()
    {
        input.DeactivateInputField();
    }

    /// <summary>
    /// Adds to the same onEndEdit event as the listener in CreateUI, so the flag reset still
    /// happens alongside the caller's action.
    /// </summary>
    public InputWrapper OnFinished(UnityAction<string> action)
    {
        input.onEndEdit.AddListener(action);
        return this;
    }

    public InputWrapper OnValueChanged(UnityAction<string> action)
    {
        input.onValueChanged.AddListener(action);
        return this;
    }

    public InputWrapper OnSelect(UnityAction<string> action)
    {
        input.onSelect.AddListener(action);
        return this;
    }

    internal InputWrapper Text(string v)
    {
        input.text = v;
        return this;
    }


    internal string GetText()
    {
        return input.text;
    }

    public InputWrapper Color(Color color)
    {
        placeholder.Color(color);
        text.Color(color);
        return this;
    }

    public InputWrapper Placeholder(string text)
    {
        placeholder.Text(text);
        return this;
    }
}
