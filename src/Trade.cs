/*
 * The trade section of a message: a single row of wanted objects, ticked when filled and
 * desaturated otherwise, plus after-trade text once every want is filled. SetTrade builds the cell
 * data on the model thread and shows it on the render thread. Clicking an unfilled cell checks the
 * object in hand against that want, fills the want and removes the object. It then reloads the
 * owning window. When the last want is filled, it marks the trade complete and runs doOnComplete.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class Trade : Layout
{
    ObjectGrid grid;
    MessageData mData;

    bool newMessage = false;

    TextWrapper afterTrade;

    public override void CreateUI()
    {
        base.CreateUI();
        // A grid of one row with 120 by 120 cells; clicks pass the full cell data to
        // ClickOnContents.
        Add<ObjectGrid>(out grid)
            .OnClickFullData(ClickOnContents)
            .CellSize(120, 120)
            .Contraint(GridLayoutGroup.Constraint.FixedRowCount, 1)
            .FlexibleWidth(0)
            .Finish();

        Vertical()
            .ChildAlignment(TextAnchor.UpperCenter)
            .ScaledSpacing(25)
            .DisableChildForceExpandWidth()
            .DisableChildForceExpandHeight();

        OpenStyle(StyleSheet.MessageReply)
            .OpenStyle(StyleSheet.MessageChosenReply)
                .Add<TextWrapper>(out afterTrade)
                    .Finish()
                .CloseStyle()
            .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public Trade NewMessage()
    {
        newMessage = true;
        return this;
    }

    internal void SetTrade(MessageData mData)
    {
        grid.ReturnContentsButtonsToPool();
        // The section starts hidden and becomes visible only when the render thread receives the
        // data.
        gameObject.SetActive(false);

        if (mData == null)
            return;

        this.mData = mData;

        if (mData.trade != null)
        {
            ModelThread.Do(() =>
            {

                List<ObjectButton.Data> contentsList = new List<ObjectButton.Data>();
                int id = 0;
                bool allFilled = true;
                foreach (TradeWant w in mData.trade.want)
                {
                    ObjectButton.Data data;
                    
                    // A nonzero template means the want refers to a specific object, which is
                    // shown with mood 0 and its spec display name; otherwise the spec is looked up
                    // by id in the store.
                    if(w.template != 0)
                    {
                        ObjectData o = ModelThread.model.GetObjectByUID(w.template);
                        data = new ObjectButton.Data(o);
                        data.mood = 0;
                        data.name = o.GetSpecDisplayName();
                    }
                    else
                    {
                        data = new ObjectButton.Data(Backbone.instance.store.allObjectSpecs[w.id]);
                    }

                    // The cell id is the want's index, which ClickOnContents uses to find the
                    // TradeWant.
                    data.id = id.ToString();

                    // At most one qualifier is added to the name, checked in the order fully
                    // grown, not fully grown, captive bred.
                    if (w.fullyGrown)
                    {
                        data.name += "\n" + SS.Get("tradeFullyGrown");
                    }
                    else if (w.notFullyGrown)
                    {
                        data.name += "\n" + SS.Get("tradeNotFullyGrown");
                    }
                    else if (w.captiveBred)
                    {
                        data.name += "\n" + SS.Get("captiveBred");
                    }

                    // Filled wants get a tick, and unfilled ones are desaturated and clear
                    // allFilled. An empty want list leaves allFilled true, so the after-trade text
                    // shows.
                    if (w.filled)
                    {
                        data.addTick = true;
                        contentsList.Add(data);
                    }
                    else
                    {
                        data.desaturate = true;
                        contentsList.Add(data);
                        allFilled = false;
                    }

                    id++;
                }
                RenderThread.Do(() =>
                {
                    gameObject.SetActive(true);
                    grid.SetObjectsAndNames(contentsList);
                    if (allFilled)
                    {
                        string[] inserts;
                        if (mData.inserts != null)
                            inserts = mData.inserts.SSAll().ToArray();
                        else
                            inserts = new string[0];

                        afterTrade.gameObject.SetActive(true);
                        afterTrade.Text(SS.Get(mData.id + ".afterTrade", inserts));
                    }
                    else
                    {
                        afterTrade.gameObject.SetActive(false);
                    }
                });
            });
        }
        else
            gameObject.SetActive(false);

        // This runs straight away, before the model-thread job has shown the section.
        rectTransform.SetAsLastSibling();
    }

    void ClickOnContents(ObjectButton.Data data)
    {
        // Only desaturated, that is unfilled, cells respond to clicks.
        if (data.desaturate)
        {
            ModelThread.Do(() =>
            {
                int index = int.Parse(data.id);
                ObjectData o = ModelThread.model.playerData.handData.GetFirstObject();
                TradeWant w = mData.trade.want[index];
                // Checked again on the model thread in case the want was filled after the grid was
                // drawn.
                if (w.filled)
                    return;
                // The held object matches if it counts as the wanted spec or if TemplateMatch
                // accepts it against the template object.
                if (o != null && (data.spec == o.GetCountsAsSpec() || TemplateMatch(data.o, o)))
                {
                    // The growth and captive-bred checks apply only when the held object has
                    // animal data; other objects pass them.
                    if (w.fullyGrown && o.animal != null && !o.animal.IsFullyGrown())
                    {
                        RenderThread.Do(() =>
                        Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemIsNotFullyGrown")));
                        return;
                    }
                    else if (w.notFullyGrown && o.animal != null && o.animal.IsFullyGrown())
                    {
                        RenderThread.Do(() =>
                        Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemIsFullyGrown")));
                        return;
                    }
                    else if (w.captiveBred && o.animal != null && !o.animal.IsCaptiveBred())
                    {
                        RenderThread.Do(() =>
                        Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemNotCaptiveBred")));
                        return;
                    }
                    
                    // The want is marked filled and the held object removed before checking
                    // whether the trade is complete.
                    w.filled = true;
                    ModelThread.model.playerData.handData.RemoveFirstObjectFromGame();
                    RenderThread.Do(() =>
                    {
                        if (newMessage)
                            Backbone.instance.gameUI.newMessage.Reload();
                        else
                            Backbone.instance.gameUI.messageWindow.Reload();
                    });

                    // Any unfilled want ends the handler here, so only filling the last want
                    // completes the trade.
                    foreach (TradeWant w2 in mData.trade.want)
                    {
                        if (!w2.filled)
                            return;
                    }

                    mData.trade.complete = true;
                    ModelThread.model.playerData.scenario.Do(mData.trade.doOnComplete, null);

                    RenderThread.Do(() =>
                    {
                        Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("tradeComplete"));
                        GlobalSave.instance.AddValue("trades",true);
                    });
                
                }
                else if (o != null)
                {
                    RenderThread.Do(() =>
                    Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemDoesNotMatchTrade")));
                }
                else
                {
                    RenderThread.Do(() =>
                    Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("pickUpCorrectObjectAndDropHereToCompleteTrade")));
                }

            });
        }
    }

    /// <summary>
    /// Compares specs first. When breeding is present, it also requires both objects to have no
    /// parent data, or both to have parent data with equal hue and pattern; when only one has
    /// parent data, the match fails. Without breeding, a matching spec is enough.
    /// </summary>
    bool TemplateMatch(ObjectData template, ObjectData offer)
    {
        
        if (template == null)
            return false;
        if (template.GetSpec() != offer.GetSpec())
            return false;

        if (template.model.IsBreedingPresent())
        {
            Breeding.ParentData d1 = template.model.playerData.autoBreedingManager.GetParentData(template.uid);
            Breeding.ParentData d2 = template.model.playerData.autoBreedingManager.GetParentData(offer.uid);

            if (d1 == null)
                return d2 == null;
            if (d2 == null)
                return false;

            return d1.hue == d2.hue && d1.pattern == d2.pattern;
        }

        return true;
    }
}
