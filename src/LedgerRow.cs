/*
 * Shows one row of the ledger table: a portrait, a truncated name, an optional link to a tank, and
 * then either a grid of object buttons eight columns wide or a strip of stickers. SetData fills
 * the widgets from a Data value. It returns early when that value equals the last one applied, so
 * Data.Equals decides whether a row refreshes at all. The portrait and the grid share one set of
 * click, right-click and hover handlers. These choose their behaviour from the current tool, queue
 * model work through ModelThread.Do, and post tooltip and highlight cleanup back through
 * RenderThread.Do. ManualUpdate, called each frame by the table, deactivates the row while it is
 * off screen.
 */
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

using TMPro;


public class LedgerRow : BackgroundImage
{
    const float TitleWidth = 121f;
    const float TankTitleWidth = 90f;
    const float ContentsXPosition = 161f;
    /// <summary>
    /// When a tank link is shown, the grid and stickers move right by the 90-unit tank title width:
    /// 161 becomes 251. Stickers always sit 20 further right than the grid, at 181 or 271.
    /// </summary>
    const float ContentsShiftedXPosition = ContentsXPosition + 90f;
    const float StickersXPosition = ContentsXPosition + 20f;
    const float StickersShiftedXPosition = ContentsShiftedXPosition + 20f;

    ObjectButton portrait;
    HoverTextWrapper title;
    LinkTextWrapper tankTitle;
    StickerRow stickers;
    ObjectGrid contentsButtonGrid;

    BackgroundImage divider;

    /// <summary>
    /// The last Data applied, compared with the incoming value in SetData. Rows come from a pool,
    /// so this can still hold data from an earlier use of the row.
    /// </summary>
    Data oldData;

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.TopLeft).Pivot(UIAnchor.BottomLeft);
        OpenStyle(StyleSheet.LedgerRow);
        // Portrait is nested inside the LedgerRow style. The outer style stays open for the title
        // and tank title and is closed after the tank title.
        OpenStyle(StyleSheet.Portrait);
        // The portrait uses the same handlers as the grid, so clicking the main portrait acts like
        // clicking an entry in the contents.
        Add(out portrait).RemoveText().OnClick(ClickOnContents).OnRightClick(PickUp).OnHoverOver(HoverOverContents).OnHoverOut(HoverOutContents).Anchor(UIAnchor.MiddleLeft).Width(40f).Height(LedgerTable.RowHeight).Finish();
        CloseStyle();
        Add(out title).TruncateWithHover().Margin(6f, 6f, 0, 0).Alignment(TextAlignmentOptions.MidlineLeft).Anchor(UIAnchor.MiddleLeft).Width(TitleWidth).Height(LedgerTable.RowHeight).X(40f).Finish();

        OpenStyle(StyleSheet.BestFit);
        // Link clicks pass the link id text that SetData embeds, which is the tank UID, to
        // OpenTank.
        Add(out tankTitle).LinkCallback(OpenTank).Margin(6f, 6f, 0f, 0f).Alignment(TextAlignmentOptions.MidlineLeft).Anchor(UIAnchor.MiddleLeft).Width(TankTitleWidth).Height(LedgerTable.RowHeight).X(ContentsXPosition).Finish();
        CloseStyle();

        CloseStyle();

        Add(out stickers).SetMaskable().Anchor(UIAnchor.MiddleLeft).Height(LedgerTable.RowHeight).X(StickersXPosition).Finish();

        Add(out contentsButtonGrid).Maskable().SetNoText().OnClick(ClickOnContents).OnRightClick(PickUp).OnHoverOver(HoverOverContents).OnHoverOut(HoverOutContents).CellSize(40, 40).Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 8).X(ContentsXPosition).Finish();
        Destroy(contentsButtonGrid.background);

        OpenStyle(StyleSheet.LedgerDivider);
        // The divider is a 1-unit line at the top of the row. SetData hides it, and the table
        // turns it back on for the last row of each object.
        Add(out divider).Anchor(UIAnchor.TopCenter).Pivot(UIAnchor.TopLeft).FixedHeight(1).Finish();
        CloseStyle();
    }

    public override void Style() 
    {
        OpenStyle(StyleSheet.LedgerRow);
        base.Style();
        CloseStyle();
    }

    public void ManualUpdate()
    {
        // Only the pivot position is tested, and the pivot was set to bottom-left in CreateUI.
        if (backbone.uiCamera.IsOnScreen(rectTransform.position)) {
            gameObject.SetActive(true);
        } else {
            gameObject.SetActive(false);
        }
    }
    
    internal void SetData(Data data) {
        // Reset before the equality check, so a reused row with unchanged data still drops a
        // divider it showed at another position. The table re-enables it afterwards where needed.
        ShowDivider(false);
        
        if (oldData != null && oldData.Equals(data)) {
            return;
        }

        if (data.mainPortrait != null) {
            portrait.SetData(data.mainPortrait);
            portrait.gameObject.SetActive(true);
        } else {
            portrait.gameObject.SetActive(false);
        }

        if (data.name != null) {
            title.Text(data.name);
            title.gameObject.SetActive(true);
        } else {
            title.gameObject.SetActive(false);
        }

        if (data.tankName != null) {
            // The tank UID becomes the link id that OpenTank parses back into an int. The tank
            // name becomes the coloured visible text.
            tankTitle.Text("<link=\"{1}\"><color=#28B7FFFF>{0}</color></link>".Insert(data.tankName, data.tankUID));
            tankTitle.gameObject.SetActive(true);

            contentsButtonGrid.X(ContentsShiftedXPosition);
            stickers.X(StickersShiftedXPosition);
        } else {
            tankTitle.gameObject.SetActive(false);

            contentsButtonGrid.X(ContentsXPosition);
            stickers.X(StickersXPosition);
        }

        // Contents take precedence: stickers are shown only when contents is null, and each branch
        // returns the other widget's items to its pool.
        if (data.contents != null) {
            contentsButtonGrid.SetObjectsAndNames(data.contents);

            stickers.ReturnToPool();
        } else {
            contentsButtonGrid.ReturnContentsButtonsToPool();

            if (data.stickers != null) {
                stickers.SetStickers(data.stickers);
            } else {
                stickers.ReturnToPool();
            }
        }

        oldData = data;
    }

    void OpenTank(string linkInfo) 
    {
        try {
            // int.Parse throws on text that is not a number; that exception is caught below and
            // logged. A UID with no matching object opens nothing.
            ObjectData tank = ModelThread.model.GetObjectByUID(int.Parse(linkInfo));

            if (tank != null) {
                backbone.gameUI.windowManager.OpenWindow(tank);
            }
        } catch (Exception) {
            Debug.LogException(new Exception("Could not parse string " + linkInfo + " into a UID!"));
        }
    }

    void ClickOnContents(ObjectData obj)
    {
        // With the delete tool, only live objects are deleted. The tooltip is hidden first, and
        // the deletion itself is queued on the model thread.
        if (backbone.control.currentTool == DeleteTool.instance) {
            if (obj.isAlive) {
                backbone.gameUI.tooltip.HideTooltip(obj);
                ModelThread.Do(() => { DeleteTool.instance.Delete(obj); });
            }
        } else if (backbone.control.currentTool == MoveTool.instance || (backbone.control.currentTool == CarryTool.instance && CarryTool.instance.returnTool == MoveTool.instance)) {
            // The pickup is attempted on the model thread. The tooltip and highlight are cleared
            // on the render thread only if AttemptPickUp succeeds.
            ModelThread.Do(() => { if (ModelThread.model.playerData.handData.AttemptPickUp(obj, MoveTool.instance)) {
                RenderThread.Do(() => {
                    backbone.gameUI.tooltip.HideTooltip(obj);
                    backbone.gameUI.highlightManager.RemoveHighlight(obj);
                });
            } });
        } else {
            backbone.gameUI.windowManager.OpenWindow(obj);
        }
    }

    internal void ShowDivider(bool b)
    {
        divider.gameObject.SetActive(b);
    }

    void PickUp(ObjectData obj)
    {
        // Objects with a tank set are not picked up by right-click. Their hover text offers
        // left-click for more information instead.
        if (obj.tank != null) {
            return;
        }

        ModelThread.Do(() => { if (ModelThread.model.playerData.handData.AttemptPickUp(obj, NoTool.instance)) {
            RenderThread.Do(() => {
                backbone.gameUI.tooltip.HideTooltip(obj);
                backbone.gameUI.highlightManager.RemoveHighlight(obj);
            });
        } });
    }

    void HoverOverContents(ObjectData obj)
    {
        backbone.gameUI.highlightManager.AddHighlight(obj);
        
        if (backbone.control.currentTool == DeleteTool.instance) {
            // The delete-tool tooltip needs the sell value, which is read on the model thread. The
            // text is then built on the render thread and set with SetTooltipLater.
            backbone.gameUI.tooltip.SetPreReference(obj);
            ModelThread.Do(() => {
                int refund = ModelThread.model.costData.GetSellValue(obj); 
                RenderThread.Do(obj.name, () => {
                    string desc;
                    AnimalStats animalStats = obj.Get<AnimalStats>(Events.GetAnimalStats);
                    // The override text replaces the sell price only when the animal defines one
                    // and either it is not limited to gifts or the object is a gift.
                    if (animalStats != null && animalStats.cannotBeSoldPickedUp != null && animalStats.cannotBeSoldPickedUp.canBeSoldOverrideTooltip != null && (!animalStats.cannotBeSoldPickedUp.onlyOverrideTooltipIfGift || obj.isGift)) {
                        desc = SS.Get(animalStats.cannotBeSoldPickedUp.canBeSoldOverrideTooltip);
                    } else {
                        desc = SS.Get("sellForX", Utility.GetMoneyString(refund));
                    }
                    backbone.gameUI.tooltip.SetTooltipLater("{0}\n{1}".Insert(obj.name, desc), obj);
                }); 
            });
        } else if (backbone.control.currentTool == MoveTool.instance || (backbone.control.currentTool == CarryTool.instance && CarryTool.instance.returnTool == MoveTool.instance)) {
            backbone.gameUI.tooltip.SetTooltipNow("{0}\n{1}".Insert(obj.name, SS.Get("clickToPickUp")), obj);
        } else if (obj.tank != null) {
            backbone.gameUI.tooltip.SetTooltipNow("{0}\n{1}".Insert(obj.name, SS.Get("leftClickForMoreInfo")), obj);
        } else {
            backbone.gameUI.tooltip.SetTooltipNow("{0}\n{1}".Insert(obj.name, SS.Get("rightClickToPickUp")), obj);
        }
    }

    void HoverOutContents(ObjectData obj) {
        backbone.gameUI.tooltip.HideTooltip(obj);
        backbone.gameUI.highlightManager.RemoveHighlight(obj);
    }

    /// <summary>
    /// Value type for one row. Equality over every field lets SetData skip rows whose contents have
    /// not changed.
    /// </summary>
    public class Data : IEquatable<Data>
    {
        public ObjectButton.Data mainPortrait;
        public string name;
        public string tankName;
        public int tankUID;
        public List<ObjectButton.Data> contents;
        public List<StickerData> stickers;

        public bool Equals(Data other)
        {
            if (other == null) {
                return false;
            }
            // As extension calls, the SequenceEqualWithNullCheck comparisons run even when this
            // instance's list is null.
            return name == other.name && object.Equals(mainPortrait, other.mainPortrait) && object.Equals(tankName, other.tankName) && object.Equals(tankUID, other.tankUID) && contents.SequenceEqualWithNullCheck(other.contents) && stickers.SequenceEqualWithNullCheck(other.stickers);
        }

        public override int GetHashCode()
        {
            // Standard multiply-by-23-and-add hash; int overflow wraps in the default unchecked
            // context. If name alone hashed to 5, the result would be 17*23+5 = 396.
            int hash = 17;
            hash = hash * 23 + name.GetHashCode();
            if (mainPortrait != null) {
                hash = hash * 23 + mainPortrait.o.uid;
            }
            if (tankName != null) {
                hash = hash * 23 + tankName.GetHashCode();
            }
            // A tankUID of 0 adds nothing, so it hashes like an unset field. Equals still compares
            // the two UIDs directly.
            if (tankUID != 0) {
                hash = hash * 23 + tankUID;
            }
            if (contents != null) {
                foreach (ObjectButton.Data data in contents) {
                    hash = hash * 23 + data.GetHashCode();
                }
            }
            if (stickers != null) {
                foreach (StickerData data in stickers) {
                    hash = hash * 23 + data.GetHashCode();
                }
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Data);
        }
    }
}
