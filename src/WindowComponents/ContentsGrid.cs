/*
 * Shows the objects hosted on a selected object as a scrollable four-column grid of buttons, and
 * handles clicks, right-clicks and hovers on them according to the current tool. UpdateValues
 * collects the hosted objects recursively, then queues a render-thread job that fills the grid and
 * sizes the scroller. Model reads and changes are queued through ModelThread.Do, and the UI
 * updates that follow are queued back through RenderThread.Do. PostDismiss returns the buttons to
 * their pool and drops the cached object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WindowComponents
{
    public class ContentsGrid : Layout, IWindowComponent
    {
        ScrollViewWrapper gridScroller;
        ObjectGrid contentsButtonGrid;
        ObjectData cachedObject;
        TextWrapper debug;

        public override void CreateUI()
        {
            // The instance id is the key that UpdateValues passes to RenderThread.Do. It is set
            // before base.CreateUI runs.
            id = GetInstanceID().ToString();
            
            base.CreateUI();                                                                                 

            // The debug text sits above a styled area holding the scroller, whose height starts at
            // 250 and is later adjusted by ResizeScrollerIfNecessary.
            Vertical().PaddingFixed(0, 0, 1, 0)
                    .Add(out debug)
                .Finish().OpenStyle(StyleSheet.MessageAreaBackground)
                .Add(out gridScroller).AddScrollBar(8).Anchor(UIAnchor.TopLeft, false).Height(250, false).Finish()
                .CloseStyle()
                .Finish();

            // Left-click goes to ClickOnContents and right-click to PickUp. The grid lays its
            // buttons out in 4 columns across a width of 295.
            Add(out contentsButtonGrid).Maskable(true).OnClick(ClickOnContents).OnRightClick(PickUp).OnHoverOver(HoverOverContents).OnHoverOut(HoverOutContents).ColumnsAndWidth(4, 295)
            .Finish();

            gridScroller.SetScrollableArea(contentsButtonGrid.rectTransform);
            // With preferred-size vertical fit, the grid's height grows with its rows.
            // ResizeScrollerIfNecessary reads that height.
            contentsButtonGrid.contentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
        }

        public override void Style()
        {
            base.Style();
        }

        /// <summary>
        /// With the delete tool, only living objects are deleted, and their tooltip is hidden
        /// first. With the move tool, or the carry tool returning to it, the object is picked up.
        /// With any other tool, the object's window opens.
        /// </summary>
        void ClickOnContents(ObjectData obj)
        {
            if (SingletonPrefab<Backbone>.instance.control.currentTool == DeleteTool.instance)
            {
                if (obj.isAlive)
                {
                    SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(obj);
                    ModelThread.Do(() => DeleteTool.instance.Delete(obj));
                }
            }
            else if (SingletonPrefab<Backbone>.instance.control.currentTool == MoveTool.instance || (SingletonPrefab<Backbone>.instance.control.currentTool == CarryTool.instance && CarryTool.instance.returnTool == MoveTool.instance))
            {
                ModelThread.Do(() => { 
                    // Tooltip and highlight are cleared only if the pickup succeeds, and that
                    // clearing is queued back to the render thread.
                    if (ModelThread.model.playerData.handData.AttemptPickUp(obj, MoveTool.instance))
                        RenderThread.Do(() => {
                            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(obj);
                            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(obj, true);
                        });
                });
            }
            else
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(obj);
        }

        /// <summary>
        /// Right-click always attempts a pickup with NoTool, whatever tool is active.
        /// </summary>
        void PickUp(ObjectData obj)
        {
            ModelThread.Do(() => { 
                if (ModelThread.model.playerData.handData.AttemptPickUp(obj, NoTool.instance))
                    RenderThread.Do(() => {
                        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(obj);
                        SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(obj, true);
                    });
            });
        }

        void HoverOverContents(ObjectData obj)
        {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(obj, true, 0);
            if (SingletonPrefab<Backbone>.instance.control.currentTool == DeleteTool.instance)
            {
                var deleteReason = obj.CanBeDeleted();
                // A non-null reason means the object can't be deleted. The reason is shown at once
                // and no sell price is computed.
                if (deleteReason != null)
                {
                    SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(deleteReason, obj);
                    return;
                }

                AnimalStats animalStats;
                int sellValue;
                string tooltip;
                // The tooltip is pre-referenced now and filled later through SetTooltipLater, once
                // the model thread has computed the text.
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(obj);
                ModelThread.Do(() => {
                    sellValue = ModelThread.model.costData.GetSellValue(obj);
                    animalStats = obj.Get<AnimalStats>(Events.GetAnimalStats);
                    if (animalStats != null && animalStats.cannotBeSoldPickedUp != null && animalStats.cannotBeSoldPickedUp.canBeSoldOverrideTooltip != null)
                    {
                        // The animal's override text replaces the sell price unless it is limited
                        // to gifts and this object is not a gift.
                        if (!animalStats.cannotBeSoldPickedUp.onlyOverrideTooltipIfGift || obj.isGift)
                            tooltip = SS.Get(animalStats.cannotBeSoldPickedUp.canBeSoldOverrideTooltip);
                        else
                            tooltip = SS.Get("sellForX", Utility.GetMoneyString(sellValue, 1));
                    }
                    else
                        tooltip = SS.Get("sellForX", Utility.GetMoneyString(sellValue, 1));

                    // This render job is keyed by the object's name.
                    RenderThread.Do(obj.name, () => {
                        SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(tooltip, obj);
                    });
                });
                return;
            }

            // For other tools, the hint names the click that picks up, matching ClickOnContents
            // and PickUp.
            if (SingletonPrefab<Backbone>.instance.control.currentTool == MoveTool.instance || (SingletonPrefab<Backbone>.instance.control.currentTool == CarryTool.instance && CarryTool.instance.returnTool == MoveTool.instance))
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get("clickToPickUp"), obj);
            else
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get("rightClickToPickUp"), obj);
        }

        void HoverOutContents(ObjectData obj)
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(obj);
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(obj, true);
        }

        public void UpdateValues(ObjectData cachedObject)
        {
            // Objects without a contents grid hide this component and release its buttons. The
            // parameter shadows the field, so the field is set explicitly.
            if (cachedObject.Get<bool>(Events.HasContentsGrid))
            {
                this.cachedObject = cachedObject;

                var contentsList = new List<ObjectButton.Data>();
                foreach (var child in cachedObject.hosting.GetObjectsHostedOnMe())
                    AddChildrenToContentsList(contentsList, child);

                // Debug Info
                var pool = ModelThread.model.systemManager.GetPoolByNodeObject(cachedObject);
                // A missing pool is shown as id 0.
                int poolId = pool == null ? 0 : pool.uid;
                var poolAir = ModelThread.model.systemManagerAir.GetPoolByNodeObject(cachedObject);
                int poolIdAir = poolAir == null ? 0 : poolAir.uid;

                RenderThread.Do(id, () => {
                    gameObject.SetActive(true);
                    contentsButtonGrid.SetObjectsAndNames(contentsList);
                    ResizeScrollerIfNecessary();
                    // When debug info is off, the debug text is hidden rather than cleared.
                    if (Parameters.values.showDebugInfo)
                        debug.Text($"System Pool = {poolId}\nSystem Pool Air = {poolIdAir}");
                    else
                        debug.gameObject.SetActive(false);
                });
            }
            else
                RenderThread.Do(id, () => {
                    gameObject.SetActive(false);
                    contentsButtonGrid.ReturnContentsButtonsToPool();
                });
        }

        /// <summary>
        /// Adds each child unless it asks to be hidden. It then descends into the child's hosted
        /// objects unless the child has its own contents grid. Children of a hidden child are still
        /// visited. For example, a container with its own grid is listed, but its contents are not.
        /// </summary>
        static void AddChildrenToContentsList(List<ObjectButton.Data> contentsList, ObjectData child)
        {
            if (!child.Get<bool>(Events.DontShowInContentsGrid))
                contentsList.Add(new ObjectButton.Data(child));
            if (child.hosting != null && child.hosting.HasChildren() && !child.Get<bool>(Events.HasContentsGrid))
                foreach (var grandchild in child.hosting.GetObjectsHostedOnMe())
                    AddChildrenToContentsList(contentsList, grandchild);
        }

        void ResizeScrollerIfNecessary()
        {
            // Shrinks the scroller to fit a short grid. For example, a grid 120 tall, below the
            // scaled 250, gives a scroller fixed at 120. A taller grid keeps the scroller at 250
            // and scrolls.
            if (contentsButtonGrid.rectTransform.rect.size.y < UIKit.ScaleYDimension(250))
                gridScroller.FixedHeight(contentsButtonGrid.rectTransform.rect.size.y);
            else
                gridScroller.Height(250, false);
        }

        public void PostDismiss()
        {
            // Buttons go back to the pool and the cached object is dropped. A later UpdateValues
            // call supplies a new object.
            contentsButtonGrid.ReturnContentsButtonsToPool();
            cachedObject = null;
        }

        string GetWaterQualityTooltip()
        {
            return SS.Get("waterQualityExplanation");
        }
    }
}
