/*
 * The reply section under a message. SetReplies either lists one pooled button per message button,
 * or shows the reply already chosen as "you replied" text. A click is handled on the model thread:
 * it checks the button's requirement, may open a confirmation dialog, and then DoActionsForReply
 * runs the actions, records the reply and reloads the owning window. newMessage selects whether
 * that window is the popup or the log window.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class Reply : Layout
{
    /// <summary>
    /// Every button is returned here at the start of each SetReplies call.
    /// </summary>
    ObjectPoolContainer buttonPool;

    TextWrapper reply;
    MessageData mData;

    /// <summary>
    /// Set through NewMessage; selects which window reloads after a reply is recorded.
    /// </summary>
    bool newMessage = false;

    public override void CreateUI()
    {
        base.CreateUI();
        Add<ObjectPoolContainer>(out buttonPool)
            .SetCreateMethod(CreateButton)
            .Finish();

        Vertical()
            .ScaledSpacing(10);

        OpenStyle(StyleSheet.MessageReply)
            .OpenStyle(StyleSheet.MessageChosenReply)
                .Add<TextWrapper>(out reply)
                    .Finish()
                .CloseStyle()
            .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public Reply NewMessage()
    {
        newMessage = true;
        return this;
    }

    FlatTextButton CreateButton()
    {
        FlatTextButton button;

        OpenStyle(StyleSheet.Global)
        .OpenStyle(StyleSheet.GameUI)
        .OpenStyle(StyleSheet.MessageReply)
        .Add<FlatTextButton>(out button)
            .Anchor(UIAnchor.Top)
            .Finish();

        button.textWrapper.Alignment(TextAlignmentOptions.MidlineLeft);

        // The handler reads button.id at click time because pooled buttons are reused; SetReplies
        // sets id to the button's index in mData.buttons.
        button.OnClick(() =>
        {
            OnClick(button.id);
        });

        // The layout group with a flexible layout element lets the text fill the button and the
        // button follow the text's preferred size.
        VerticalLayoutGroup vl = button.gameObject.AddComponent<VerticalLayoutGroup>();
        vl.childControlWidth = true;
        vl.childControlHeight = true;

        LayoutElement l = button.textWrapper.gameObject.AddComponent<LayoutElement>();
        l.flexibleWidth = 1;
        l.flexibleHeight = 1;

        // One CloseStyle for each of the three styles opened above.
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return button;
    }

    internal void SetReplies(MessageData mData)
    {
        // Buttons are returned first, so every early exit leaves no stale buttons shown.
        buttonPool.ReturnAllToPool();
        // The section is hidden when there is no message or its trade is complete.
        if(mData == null || (mData.trade != null && mData.trade.complete == true))
        {
            gameObject.SetActive(false);
            return;
        }

        this.mData = mData;

        string[] inserts;
        if (mData.inserts != null)
            inserts = mData.inserts.SSAll().ToArray();
        else
            inserts = new string[0];

        // yourReply 0 means no reply yet; otherwise it holds the chosen button index plus one.
        if (mData.yourReply == 0)
        {
            reply.gameObject.SetActive(false);

            if (mData.buttons != null)
            {
                for (int buttonId = 0; buttonId < mData.buttons.Count; buttonId++)
                {
                    string replyStringId = mData.id + ".reply." + buttonId;
                    FlatTextButton button = buttonPool.GetInstance<FlatTextButton>();
                    // Reply text falls back to the standard set; for index 1 it tries
                    // "<id>.reply.1" and then "opt_standard.reply.1".
                    if (!SS.Exists(replyStringId))
                        replyStringId = "opt_standard.reply."+buttonId;
                    button.Text(SS.Get(replyStringId, inserts));
                    button.OnPointerExit(null);

                    button.rectTransform.SetParent(rectTransform, false);
                    button.id = buttonId.ToString();

                }

                // The section is hidden, then shown again only after a job has passed through the
                // model thread and back to the render thread.
                gameObject.SetActive(false);
                ModelThread.Do(() =>
                {
                    RenderThread.Do(() =>
                    {
                        gameObject.SetActive(true);
                    });
                });
            }
            else
            {
                gameObject.SetActive(false);
                return;
            }
        }
        else
        {
            // yourReply 2 shows the text for index 1, wrapped in the "youReplied" string.
            string replyStringId = mData.id + ".reply." + (mData.yourReply - 1);
            if (!SS.Exists(replyStringId))
                replyStringId = "opt_standard.reply." + (mData.yourReply - 1);
            reply.Text(SS.Get("youReplied", SS.Get(replyStringId, inserts)));
            reply.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }
        rectTransform.SetAsLastSibling();
    }

    void OnClick(string id)
    {
        ModelThread.Do(() =>
        {
            // Clicks are ignored once any reply is recorded.
            if (mData.yourReply != 0)
                return;
            MessageButton button = mData.buttons[int.Parse(id)];
            if (button.req != null && !button.req.IsComplete(ModelThread.model))
            {
                // A requirement that is not met shows a notification keyed by the requirement's
                // id, or "notEnoughMoney" when that id is null.
                string notificationId = button.req.id != null ? button.req.id : "notEnoughMoney";

                RenderThread.Do(() =>
                {
                    Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get(notificationId));
                });
                return;
            }
            // A button with no actions does nothing, and no reply is recorded for it.
            if (button.doOnClick != null && button.doOnClick.Length > 0)
            {
                // Only the first action's confirmation id is checked. The dialog's title, text and
                // confirm label are all looked up from "confirm" plus that id.
                if (button.doOnClick[0].needsConfirmationId != null)
                {
                    RenderThread.Do(() =>
                    {
                        UIKit.OpenStyle(StyleSheet.Global);
                        UIKit.OpenStyle(StyleSheet.MainMenu);
                        UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
                        Backbone.instance.gameUI.Add<ConfirmationDialog>(out Backbone.instance.gameUI.dialog)
                            .Title(SS.Get("confirm" + button.doOnClick[0].needsConfirmationId + "Title"))
                            .Text(SS.Get("confirm" + button.doOnClick[0].needsConfirmationId + "Text"))
                            .FlatTextButton(SS.Get("cancel"))
                            .FlatTextButton(SS.Get("confirm" + button.doOnClick[0].needsConfirmationId),
                                () =>
                                {
                                    // Confirming runs the actions on the model thread and clears
                                    // the dialog field on the render side.
                                    ModelThread.Do(() =>
                                    {
                                        DoActionsForReply(button, int.Parse(id));
                                    });
                                    Backbone.instance.gameUI.dialog = null;
                                }, true) 
                            .Finish();

                        UITransitions.FadeIn(Backbone.instance.gameUI.dialog.gameObject);
                        UIKit.CloseStyle();
                        UIKit.CloseStyle();
                        UIKit.CloseStyle();
                    });
                }
                else
                {
                    // This branch already runs inside the model-thread job, so the actions run at
                    // once.
                    DoActionsForReply(button, int.Parse(id));
                }
            }
        });
    }

    private void DoActionsForReply(MessageButton button, int replyNumber)
    {
        // Checked again here because a confirmed dialog can arrive after a reply has been
        // recorded; this keeps the actions from running twice.
        if (mData.yourReply != 0)
            return;
        foreach (ScenarioAction action in button.doOnClick)
            ModelThread.model.playerData.scenario.Do(action, null);
        // Stored as index plus one so that 0 keeps meaning no reply.
        mData.yourReply = replyNumber + 1;

        RenderThread.Do(() =>
        {
            if(newMessage)
                Backbone.instance.gameUI.newMessage.Reload();
            else
                Backbone.instance.gameUI.messageWindow.Reload();
        });
    }
}
