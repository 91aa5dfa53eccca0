/*
 * A small notification box at a fixed position near the top. SetNotification sets the text and
 * fades the box in. When the fade-in ends it starts a fade-out, whose completion clears the stored
 * text and runs the caller's callback. The same text sent again while it is still on screen is
 * ignored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NotificationBox : LayoutPanel
{
    TextWrapper textWrapper;
    /// <summary>
    /// The text now on screen, or null once the fade-out has finished; it is used to drop repeated
    /// requests.
    /// </summary>
    string currentText;

    public override void CreateUI()
    {
        // The style is opened before base.CreateUI so the base panel is built with it, and it is
        // closed at the end.
        OpenStyle(StyleSheet.NotificationStyle);
        base.CreateUI();
        Pivot(UIAnchor.TopCentre)
            .Width(250)
            .Y(510);

        Vertical()
            .ChildAlignment(TextAnchor.MiddleCenter);

        Add<TextWrapper>(out textWrapper)
            .Alignment(TMPro.TextAlignmentOptions.Midline)
            .Margin(9,9,9,9)
            .Finish();

        // The box's height follows the wrapped text.
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        CloseStyle();
    }



    public override void Style()
    {
        OpenStyle(StyleSheet.NotificationStyle);
        base.Style();
        CloseStyle();
    }

    public void SetNotification(string text, System.Action callback = null )
    {
        // For the same text while it is on screen, nothing restarts and the callback from the
        // second call never runs. Different text replaces the current text and starts the
        // transitions again.
        if(currentText != text)
        {
            currentText = text;
            textWrapper.Text(text);
            UITransitions.FadeIn(gameObject, 0.2f, () =>
            {
                UITransitions.FadeOut(gameObject, 0.2f, () =>
                {
                    currentText = null;

                    if (callback != null)
                        callback();
                }, 3, true);
            },0,true);
        }
    }
}
