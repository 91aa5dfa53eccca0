/*
 * A popup for a single incoming message, with a title bar, a MessageArea in new-message mode and a
 * close button. Open fills in the title and the area, slides and fades the popup in, plays a sound
 * and dismisses the message log window. Close fades the popup out and, after a short delay, clears
 * the model's forced pause on the model thread. Reload and ReloadContentsGrid forward to the
 * message area.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NewMessage : Layout
{
    TitleBar titleBar;
    public MessageArea messageArea;

    public FlatTextButton button;

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.Centre);
        Pivot(UIAnchor.Centre);
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        Vertical()
            .Width(686);


        OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>()
                .FixedHeight(2)
                .Anchor(UIAnchor.Top)
                .Finish()
            .CloseStyle();

        OpenStyle(StyleSheet.TitleBar)
            .Add<TitleBar>(out titleBar)
                .OnDismiss(Close)
                .Height(73, false)
                .Finish()
            .CloseStyle();


        Add<MessageArea>(out messageArea)
            .NewMessage()
            .Width(686)
            .Height(525, false)
            .Finish();

        OpenStyle(StyleSheet.HireTabBottomBar)
            .OpenStyle(StyleSheet.HireButton)
            .OpenStyle(StyleSheet.MessageCloseButton)
            .Add<BackgroundImage>()
                .Height(62, false)

                .Add<FlatTextButton>(out button)
                .Text(SS.Get("closeMessage"))
                .OnClick(Close)
                .Width(70)
                .Height(34, false)
                .Pivot(UIAnchor.Centre)
                .Anchor(UIAnchor.Centre)
                .SoundId("close_message")
                .Finish()

            .Finish()
            .CloseStyle()
        .CloseStyle()
        .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public void Open(MessageData mData)
    {
        // Ignored while the popup is already shown, so a second message does not replace the
        // current one.
        if (gameObject.activeSelf)
            return;

        rectTransform.anchoredPosition = Vector2.zero;
        Go.from(rectTransform, 0.4f, new GoTweenConfig()
            .vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true)
            .setEaseType(GoEaseType.QuadOut));

        UITransitions.FadeIn(gameObject, 0.4f);

        // The title uses the same ".title" key and insert substitution as the log list.
        if(mData.inserts != null)
            titleBar.Text(SS.Get(mData.id + ".title", mData.inserts.SSAll().ToArray()));
        else
            titleBar.Text(SS.Get(mData.id + ".title"));

        messageArea.SetMessage(mData);


        Backbone.instance.PlaySound(SoundData.Create("new_message_open"));

        // The log window is dismissed so that it and this popup are not shown together.
        Backbone.instance.gameUI.messageWindow.Dismiss();
    }

    public void Close()
    {
        UITransitions.FadeOut(gameObject);
        // The forced pause is cleared 0.21 s after the fade-out starts, through the model thread
        // that owns the date and time data.
        Backbone.instance.StartCoroutine(Utility.DoWithDelay(0.21f, () =>
        {
            ModelThread.Do(() =>
            {
                ModelThread.model.dateAndTimeData.ClearForcedPause();
            });
        }));
    }

    internal void Reload()
    {
        // Passes -1 where the log window passes its selected messageUID.
        messageArea.Reload(-1);
    }

    internal void ReloadContentsGrid()
    {
        // The grid is refreshed only while the popup is visible.
        if (gameObject.activeSelf)
            messageArea.ReloadContentsGrid();
    }
}
