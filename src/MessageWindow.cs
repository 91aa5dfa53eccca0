/*
 * Builds the message log window: a title bar with a dismiss control and an important-messages
 * toggle, above a body that holds the MessageList beside a MessageArea. Open either tweens an
 * already visible window back into place or slides and fades a hidden one in and reloads it.
 * Reload and the toggle move work to the model thread, where the list is rebuilt, and Reload then
 * returns to the render thread to show the selected message in the area. Dismissing resets the
 * list's update flags.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class MessageWindow : Layout
{
    public static string UpdateValuesId = "UpdateValuesId";
    public MessageList messageList;


    public MessageArea messageArea;
    FlatImageToggleButton importantMessagesOnlyToggle;
    

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.Centre);
        Pivot(UIAnchor.Centre);
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        Vertical()
            .DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth()
            .Width(1000);

        OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>()
                .FixedHeight(2)
                .Anchor(UIAnchor.Top)
                .Finish()
            .CloseStyle();

        OpenStyle(StyleSheet.TitleBar)
            .Add<TitleBar>()
                .Text(SS.Get("messageLogTitle"))
                .OnDismiss(Dismiss)
                .Height(73, false)

                .OpenStyle(StyleSheet.MessageListToggleButtons)
                .Add<FlatImageToggleButton>(out importantMessagesOnlyToggle)
                    .Image("important_messages", 0.42f)
                    .OnValueChanged(ToggleImportantMessages)
                    .Tooltip("importantMessagesTooltip")
                    .Anchor(0.04f, 0.04f, 0.5f, 0.5f)
                    .Pivot(0.5f, 0.5f)
                    .Width(50)
                    .Height(50, false)
                    .Finish()
                .CloseStyle()

                .Finish()
            .CloseStyle();


        // The spacer fixes the body height at 614, and the anchors divide the body between the
        // list and the area at 0.314.
        OpenStyle(StyleSheet.ResearchWindowBackground)
            .Add<Spacer>()
                .Height(614, false)
            .Add<MessageList>(out messageList)
                .Anchor(0.0f, 0.314f, 0.0f, 1.0f)
                .Finish()
            .Add<MessageArea>(out messageArea)
                .Anchor(0.314f, 1.0f, 0.0f, 1.0f)
                .Finish()

        .Finish()
        .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public void Open()
    {
        // If the window is already visible, it only tweens back to the origin; there is no reload
        // and no tool deselection.
        if (gameObject.activeSelf)
        {
            Go.to(rectTransform, 0.4f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new Vector2(0, 0))
                .setEaseType(GoEaseType.QuadOut));
        }
        else
        {
            // On a fresh open, build tools are deselected. The window then slides up from 300
            // scaled units below while fading in over 0.4 s.
            Backbone.instance.gameUI.buildWindow.DeselectAllTools();
            rectTransform.anchoredPosition = Vector2.zero;
            Go.from(rectTransform, 0.4f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true)
                .setEaseType(GoEaseType.QuadOut));

            UITransitions.FadeIn(gameObject, 0.4f);

            Reload();
        }
    }

    /// <summary>
    /// Dismiss and PostDismiss both reset the list's update flags; only Dismiss also fades the
    /// window out.
    /// </summary>
    public override void Dismiss()
    {
        UITransitions.FadeOut(gameObject);
        messageList.OnDismiss();
    }

    public void PostDismiss()
    {
        messageList.OnDismiss();
    }

    internal void Reload()
    {
        // Skips all work while the window is hidden.
        if (!gameObject.activeSelf) return;
        ModelThread.Do(() =>
        {
            messageList.UpdateValuesModelThread();

            // Read on the model thread after the list pass, which may have reset it to 0. It is
            // copied into a local before the render thread uses it.
            int lastSelected = messageList.lastSelected;
            RenderThread.Do(()=>
            {
                messageArea.Reload(lastSelected);
            });
        });
    }

    void ToggleImportantMessages(bool v)
    {
        ModelThread.Do(() =>
        {
            // The flag is set on the model thread, the thread GetMessages reads it on, before the
            // list is rebuilt.
            messageList.importantMessagesOnly = v;
            messageList.UpdateValuesModelThread();
        });
    }

    internal void ReloadContentsGrid()
    {
        messageArea.ReloadContentsGrid();
    }
}
