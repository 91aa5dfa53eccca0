/*
 * Window section listing what a pump, compressor or connector is linked to, shown as a four-column
 * grid padded with empty slots up to the object's connection limit. Clicking a filled slot opens
 * that object's window. Clicking an empty slot starts the pipe connector tool from the cached
 * object. Right-clicking queues a disconnect on the model thread, and hovering shows a tooltip.
 * cachedObject is set by UpdateValues and cleared by PostDismiss, and the click and disconnect
 * handlers depend on it.
 */
using System.Collections.Generic;

namespace WindowComponents
{
    public class ConnectTo : Layout, IWindowComponent
    {
        ObjectData cachedObject;
        ObjectGrid tankButtonGrid;

        public override void CreateUI()
        {
            base.CreateUI();
            id = GetInstanceID().ToString();

            Vertical()
                .Add(out tankButtonGrid)
                    .OnClick(ClickOnConnected)
                    .OnRightClick(DisconnectTank)
                    .OnHoverOver(HoverOverConnected)
                    .OnHoverOut(HoverOutTank)
                    .ColumnsAndWidth(4, 295)
                .Finish()
            .Finish();
        }

        public override void Style()
        {
            base.Style();
        }

        public void UpdateValues(ObjectData cachedObject)
        {
            if (cachedObject.pump != null || cachedObject.connectTo != null || cachedObject.compressor != null)
            {
                this.cachedObject = cachedObject;
                var objectList = new List<ObjectButton.Data>();
                // The connected list is copied into button data and then returned to the list
                // pool, so nothing keeps a reference to the pooled list.
                var connectedObjects = cachedObject.Get<List<ObjectData>>(Events.GetConnectedObjects);
                if (connectedObjects != null)
                {
                    foreach (var item in connectedObjects)
                    {
                        objectList.Add(new ObjectButton.Data(item));
                    }
                }

                ExtensionMethods.ReturnToListPool(connectedObjects);
                var label = SS.Get(cachedObject.Get<string>(Events.GetConnectLabel));
                // Empty slots labelled with the object's connect label fill the grid up to the
                // limit. For example, a limit of 3 with 1 connected object adds two empty slots.
                // If the object is at or over its limit, no slots are added.
                while (objectList.Count < cachedObject.Get<int>(Events.GetConnectLimit))
                {
                    objectList.Add(new ObjectButton.Data(label));
                }

                RenderThread.Do(id, () => 
                {
                    gameObject.SetActive(true);
                    tankButtonGrid.SetObjectsAndNames(objectList);
                });
            }
            else
            {
                RenderThread.Do(id, () => 
                {
                    gameObject.SetActive(false);
                });
            }
        }

        /// <summary>
        /// A null obj means an empty slot was clicked.
        /// </summary>
        void ClickOnConnected(ObjectData obj)
        {
            if (obj != null)
            {
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(obj);
            }
            else if (SingletonPrefab<Backbone>.instance.control.currentTool != PipeConnectorTool.instance)
            {
                // This runs only when the connector tool is not already the current tool, so
                // clicking an empty slot while connecting does nothing. The tool starts from the
                // cached object, and NoTool.instance is passed as its second argument.
                PipeConnectorTool.instance.SetStartObjectAndTool(cachedObject, NoTool.instance);
                SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
            }
        }

        /// <summary>
        /// obj comes straight from the grid and may be null for an empty slot. It is forwarded to
        /// the disconnect event as is.
        /// </summary>
        void DisconnectTank(ObjectData obj)
        {
            ModelThread.Do(() => 
            {
                cachedObject.Do(Events.DisconnectObjectFromConnector, obj);
            });
        }

        void HoverOverConnected(ObjectData obj)
        {
            if (obj != null)
            {
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get("rightClickToDisconnectTank"), obj);
            }
            else
            {
                // Empty-slot tooltips use the fixed key "pumpwindow", which HoverOutTank passes
                // again to hide the same tooltip.
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get("clickToConnectTank"), "pumpwindow");
            }
        }

        void HoverOutTank(ObjectData obj)
        {
            if (obj != null)
            {
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(obj);
            }
            else
            {
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip("pumpwindow");
            }
        }

        public void PostDismiss()
        {
            // Dropping the cached object here means the handlers have no target until the next
            // UpdateValues.
            cachedObject = null;
        }
    }
}
