/*
 * Collects text assignments for TextWrappers, built fluently from Get and Add, and applies them
 * together in a single action queued through RenderThread.Do. Entries whose visibility flag is
 * null or true get their text, and each shown entry after the first fades in with a growing delay.
 */
using System.Collections.Generic;

public class SetText
{
    public static SetText Get()
    {
        return new SetText();
    }

    public SetText Add(TextWrapper textWrapper, string text)
    {
        pairs.Add(new Data(textWrapper, text, null));
        return this;
    }

    public SetText Add(TextWrapper textWrapper, string text, bool setActiveState)
    {
        pairs.Add(new Data(textWrapper, text, setActiveState));
        return this;
    }

    /// <summary>
    /// delay starts at 0 and grows by delayAdd after each shown entry. With delayAdd 0.2 the first
    /// entry has no fade, the second fades after 0.2 and the third after 0.4. Entries flagged false
    /// neither get text nor advance the delay.
    /// </summary>
    public void DoOnRenderThread(float delayAdd = 0)
    {
        float delay = 0;
        RenderThread.Do(() =>
        {
            foreach (var data in pairs)
            {
                // A null flag sets the text without touching the active state.
                if (data.setActiveState == null || data.setActiveState == true)
                {
                    data.textWrapper.Text(data.text);
                    if (delay > 0)
                    {
                        UITransitions.FadeIn(data.textWrapper.gameObject, 0.1f, null, delay);
                    }
                    delay += delayAdd;
                }
                if(data.setActiveState != null)
                {
                    // An explicit flag is applied after the text, so entries flagged false are
                    // deactivated.
                    data.textWrapper.gameObject.SetActive((bool)data.setActiveState);
                }
            }
        });
    }

    List<Data> pairs = new List<Data>();

    public class Data
    {
        public TextWrapper textWrapper;
        public string text;
        public bool? setActiveState;

        public Data(TextWrapper textWrapper, string text, bool? setActiveState)
        {
            this.textWrapper = textWrapper;
            this.text = text;
            this.setActiveState = setActiveState;
        }
    }
}
