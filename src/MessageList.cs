/*
 * Shows the message log as a scrollable vertical list of pooled rows. UpdateValuesModelThread runs
 * on the model thread: it builds row data from the log manager, optionally dropping tidyable
 * messages, and marks the row that matches lastSelected. It then hands the data to a render-thread
 * coroutine, which reuses, adds or returns rows to match the data. The updatingMessages and
 * updateAgain flags keep passes from overlapping: a request that arrives during a pass runs once
 * more after that pass ends. Clicking a row shows its message and triggers a fresh pass so the new
 * selection is drawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class MessageList : UIObject
{
    /// <summary>
    /// Fixed colors that Col returns for negative and positive values.
    /// </summary>
    private static Color posColor = Utility.ColorFromHex(0x8FD67CFF);
    private static Color negColor = Utility.ColorFromHex(0xD3644EFF);

    /// <summary>
    /// Supplies LogRow instances built by CreateLogRow; rows come back here when the list shrinks.
    /// </summary>
    ObjectPoolContainer logRowPool;

    Layout table;
    /// <summary>
    /// Rows now shown, in display order; row 0 shows the last entry of the data list.
    /// </summary>
    List<LogRow> currentLogRows;

    ScrollViewWrapperPanel scrollView;

    /// <summary>
    /// Set in Style: a faint block for ordinary rows, the style's own block for new rows and a
    /// stronger block for the selected row.
    /// </summary>
    ColorBlock noBackground;
    ColorBlock withBackground;
    ColorBlock selectedBackground;

    /// <summary>
    /// messageUID of the selected row, or 0 for none; set on click and reset to 0 by
    /// UpdateValuesModelThread once that message no longer exists.
    /// </summary>
    public int lastSelected = 0;

    /// <summary>
    /// When true, GetMessages leaves out every message whose IsTidyable(false) returns true.
    /// </summary>
    public bool importantMessagesOnly = true;
    /// <summary>
    /// True from the start of UpdateValuesModelThread until the coroutine posts back to the model
    /// thread; updateAgain records that another request came in meanwhile.
    /// </summary>
    public bool updatingMessages = false;
    public bool updateAgain = false;

    public override void CreateUI()
    {
        Add<ObjectPoolContainer>(out logRowPool)
            .SetCreateMethod(CreateLogRow)
            .Finish();

        currentLogRows = new List<LogRow>();

        OpenStyle(StyleSheet.MessageListBackground)
            .Add<ScrollViewWrapperPanel>(out scrollView)
                .AddScrollBar(18)
                .Anchor(0, 1, 0, 1)
                .Finish()
            .CloseStyle();

        Add<Layout>(out table)
            .Vertical()
            .Spacing(1)
            .Anchor(UIAnchor.Top)
            .Finish();

        // The table is the scroll content; the MinSize vertical fit lets its height grow with the
        // rows so scrolling reaches all of them.
        scrollView.SetScrollableArea(table.rectTransform);
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
        table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.MessageListRow);

        // The other two blocks copy this one and change only the alpha of the normal color.
        withBackground = style.buttonColorBlock;
        CloseStyle();

        noBackground = withBackground;
        noBackground.normalColor = noBackground.normalColor.SetAlpha(0.13f);

        selectedBackground = withBackground;
        // The alpha is applied to noBackground's normal color, which still has withBackground's
        // RGB, so all three share one hue; a normal color with alpha 1 becomes 0.13 for ordinary
        // rows and 0.75 for the selected row.
        selectedBackground.normalColor = noBackground.normalColor.SetAlpha(0.75f);
    }

    LogRow CreateLogRow()
    {

        // The styles are closed in reverse order before returning, so a row the pool creates at
        // any later time gets the same styling.
        OpenStyle(StyleSheet.GameUI);
        LogRow result;
        OpenStyle(StyleSheet.MessageListRow);
        table.Add<LogRow>(out result)
            .Finish();
        // Rows are pooled and reused, so the handler reads result.id at click time; by then the id
        // holds the messageUID written by UpdateMessagesWithData.
        result.OnClick(() =>
        {
            OpenMessage(result);
            lastSelected = int.Parse(result.id);
        });

        CloseStyle(); //Message list row
        CloseStyle();
        return result;
    }

    public void UpdateValuesModelThread()
    {
        // A call during a pass only sets updateAgain; the finishing coroutine then runs a single
        // extra pass.
        if(updatingMessages)
        {
            updateAgain = true;
            return;
        }
        updatingMessages = true;
        List<LogRow.Data> data = GetMessages();

        bool foundCurrentMatch = false;

        foreach (LogRow.Data d in data)
        {
            if (d.messageUID == lastSelected)
            {
                d.isCurrent = true;
                foundCurrentMatch = true;
            }
        }

        // The selection is cleared only when the message is absent both from the shown list and
        // from the log. A selected message that is merely hidden by the important-only filter
        // therefore stays selected.
        if(!foundCurrentMatch && !ModelThread.model.playerData.logManager.IsMessageExists(lastSelected))
        {
            lastSelected = 0;
        }
        // The coroutine is started through the render thread because it changes GameObjects and
        // transforms.
        RenderThread.Do(() => StartCoroutine(UpdateMessagesWithData(data)));

    }

    IEnumerator UpdateMessagesWithData(List<LogRow.Data> data)
    {
        gameObject.SetActive(true);
        // Surplus rows are taken off the end. Their scale is restored and their delete control
        // hidden before they go back to the pool, so a reused row starts in a neutral state.
        while (currentLogRows.Count > data.Count)
        {
            LogRow l = currentLogRows[currentLogRows.Count - 1];
            l.rectTransform.localScale = Utility.vector3One;
            l.PostDismiss();
            l.delete.gameObject.SetActive(false);
            logRowPool.ReturnToPool(l);
            currentLogRows.RemoveAt(currentLogRows.Count - 1);
        }
        int rowNumber = 0;
        // The data is walked backwards so the last entry becomes the top row; with 3 entries,
        // data[2] fills row 0 and data[0] fills row 2.
        for (int i = data.Count - 1; i >= 0; i--)
        {
            LogRow l;
            if (currentLogRows.Count > rowNumber)
            {
                l = currentLogRows[rowNumber];
            }
            else
            {
                // A row from the pool is parented to the table and has its delete control hidden
                // before use.
                l = logRowPool.GetInstance<LogRow>();

                currentLogRows.Add(l);
                l.rectTransform.SetParent(table.rectTransform);
                l.delete.gameObject.SetActive(false);
            }
            l.rectTransform.localScale = Utility.vector3One;

            LogRow.Data d = data[i];

            // Selected takes precedence over new, and new over the plain background.
            if (d.isCurrent)
                l.SetColorBlock(selectedBackground);
            else if (d.isNew)
                l.SetColorBlock(withBackground);
            else
                l.SetColorBlock(noBackground);

            l.SetData(d);
            l.id = d.messageUID.ToString();

            rowNumber++;
            // Yields a frame after every 20 rows, so a long list spreads its work over several
            // frames; 45 rows take three frames.
            if (rowNumber % 20 == 0)
                yield return null;
        }
        // The busy flag is cleared on the model thread, where UpdateValuesModelThread reads it.
        // However many calls arrived meanwhile, at most one more pass starts.
        ModelThread.Do(()=>
        {
            updatingMessages = false;
            if (updateAgain)
            {
                updateAgain = false;
                UpdateValuesModelThread();
            }
        });
    }

    public void AnimateDeleteMessage(int mUID, bool refresh)
    {
        // Only the first row showing mUID is animated; nothing happens if no row matches.
        foreach (LogRow l in currentLogRows)
        {
            if (l.IsMessage(mUID))
            {
                l.AnimateDelete(refresh);
                return;
            }
        }
    }

    internal void AnimateDeleteAllMessagesOfType(string type)
    {
        foreach (LogRow l in currentLogRows)
        {
            l.AnimateDeleteIfType(type);
        }
    }

    List<LogRow.Data> GetMessages()
    {
        List<MessageData> messages = ModelThread.model.playerData.logManager.GetMessages();
        List<LogRow.Data> result = new List<LogRow.Data>();

        foreach (MessageData m in messages)
        {
            if (importantMessagesOnly && m.IsTidyable(false))
                continue;

            // Each title is looked up under the message id plus ".title", with the message's
            // inserts substituted when it has any.
            if(m.inserts != null)
                result.Add(new LogRow.Data(SS.Get(m.id + ".title", m.inserts.SSAll().ToArray()), m.uid, true, null, 0, m.GetIcon(), m.IsHighlighted()));
            else
                result.Add(new LogRow.Data(SS.Get(m.id + ".title"), m.uid, true, null, 0, m.GetIcon(), m.IsHighlighted()));

        }
        return result;
    }




    void OpenMessage(LogRow logRow)
    {
        // Does nothing when no model is loaded.
        if (ModelThread.model == null)
            return;

        // The message is shown at once. The list pass and the new-message recount then run on the
        // model thread, so row colors follow the new selection.
        Backbone.instance.gameUI.messageWindow.messageArea.SetMessage(ModelThread.model.playerData.logManager.GetMessage(int.Parse(logRow.id)));

        ModelThread.Do(() =>
        {
            UpdateValuesModelThread();
            ModelThread.model.playerData.logManager.RefreshNewMessageCountModel();
        });
    }

    /// <summary>
    /// Clears both flags, so the next UpdateValuesModelThread call starts a pass even if an earlier
    /// one never posted back.
    /// </summary>
    public void OnDismiss()
    {
        updateAgain = false;
        updatingMessages = false;
    }


    /// <summary>
    /// Negative maps to negColor, positive to posColor and zero to white.
    /// </summary>
    static Color Col(int value)
    {
        if (value < 0)
            return negColor;
        if (value > 0)
            return posColor;
        return Color.white;
    }
}
