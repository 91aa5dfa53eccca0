/*
 * Builds the in-game HUD as children of one root, exposes them as public fields and registers
 * itself as Backbone.instance.gameUI. It also decides what appears when an object is highlighted.
 * AssignToGameUI stores per-object delegates in highlightManager.doOnHighlight; each is called
 * with addRemove true to draw or false to remove. A delegate reads the pipe or connection graph on
 * ModelThread, copies the object pairs it needs, and queues the drawing on RenderThread through
 * PipeConnectorTool or a VOManager. HandWindow shows the held objects beyond the first in a grid
 * that follows the mouse.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Concurrent;

public class GameUI : UIObject
{
    public HighlightManager highlightManager = new HighlightManager();

    public override void CreateUI()
    {
        // Set before any child is built, because the linking at the end of this method reads the
        // windows back through Backbone.instance.gameUI.
        Backbone.instance.gameUI = this;

        Anchor(UIAnchor.Stretch);
        // Children are added in order with increasingly negative Z values from -500 to -750, with
        // tooltip and staffTooltip sharing -720. windowManager and notificationBox get no Z of
        // their own.
        OpenStyle(StyleSheet.GameUI)
        .Add(out windowManager)
        .Finish()
        .Add(out notificationBox)
        .Finish()
        .Add(out buildWindow).Z(-500)
        .Finish()
        .Add(out zoneUI).Z(-500)
        .Finish()
        .Add(out topRightBar).Z(-500)
        .Finish()
        .Add(out objectiveToggles).Z(-500)
        .Finish()
        .Add(out gameBar).Z(-500)
        .Finish()
        .Add(out ecologyWindow).PointType(PointType.Ecology).Z(-600)
        .Finish()
        .Add(out scienceWindow).PointType(PointType.Science).Z(-615)
        .Finish()
        .Add(out levelUpWindow).Z(-630)
        .Finish()
        .Add(out prestigeWindow).Z(-660)
        .Finish()
        .Add(out messageWindow).Z(-675)
        .Finish()
        .Add(out newMessage).Z(-690)
        .Finish()
        .Add(out dayAnnouncer).Z(-705)
        .Finish()
        .Add(out tooltip).Z(-720)
        .Finish()
        .Add(out staffTooltip).Z(-720)
        .Finish()
        .Add(out hand).Z(-735)
        .Finish()
        .Add(out floatTextManager).Z(-750)
        .Finish()
        .CloseStyle();

        // These start hidden. The hand window is shown by HandWindow.UpdateValues only when more
        // than one object is held; the notification box fades in with its first notification.
        notificationBox.gameObject.SetActive(false);
        ecologyWindow.gameObject.SetActive(false);
        scienceWindow.gameObject.SetActive(false);
        levelUpWindow.gameObject.SetActive(false);
        prestigeWindow.gameObject.SetActive(false);
        messageWindow.gameObject.SetActive(false);
        newMessage.gameObject.SetActive(false);
        dayAnnouncer.gameObject.SetActive(false);
        tooltip.gameObject.SetActive(false);
        staffTooltip.gameObject.SetActive(false);
        hand.gameObject.SetActive(false);
        // Linked only after every child exists, because each bar opens the window linked here when
        // clicked.
        gameBar.ecologyBar.SetWindow(Backbone.instance.gameUI.ecologyWindow);
        gameBar.scienceBar.SetWindow(Backbone.instance.gameUI.scienceWindow);

        researchWindowByPointType = new Dictionary<PointType, ResearchWindow> { { PointType.Ecology, ecologyWindow },{ PointType.Science, scienceWindow } };
    }

    public override void Style()
    {
    }

    /// <summary>
    /// The hand only queues work on ModelThread here; it does not redraw at once.
    /// </summary>
    public void UpdateValues()
    {
        windowManager.UpdateValues();
        hand.UpdateValues();
        PipeConnectorTool.instance.UpdateLines();

        prestigeWindow.UpdateValues();
    }

    /// <summary>
    /// Removing any existing entry first means a second call for the same object rebuilds its
    /// delegate instead of chaining the same actions again. An object can match several specs and
    /// get several chained actions. For example, one with both "pump" and "tank" runs DrawPipesPump
    /// and then DrawPipesTank. Auras are only for attractions with neither guestSteal nor
    /// uglyEquipment.
    /// </summary>
    internal void AssignToGameUI(ObjectData o)
    {
        highlightManager.doOnHighlight.Remove(o);
        if (o.HasSpec("pump"))
        {
            AddIfNotAlready(o, DrawPipesPump);
        }
        if (o.HasSpec("tank"))
        {
            AddIfNotAlready(o, DrawPipesTank);
        }
        if (o.HasSpec("compressor"))
        {
            AddIfNotAlready(o, DrawPipesAir);
        }
        if (o.HasSpec("connectTo"))
        {
            AddIfNotAlready(o, DrawNonSystemLines);
        }
        if (o.attraction != null && o.guestSteal == null && o.uglyEquipment == null)
        {
            AddIfNotAlready(o, DrawAura);
        }
    }

    /// <summary>
    /// An existing entry gets the action appended with +=, so the same action added twice would run
    /// twice. AssignToGameUI avoids this by clearing the entry first.
    /// </summary>
    void AddIfNotAlready(ObjectData o, Action<ObjectData, bool, bool> action)
    {
        if (highlightManager.doOnHighlight.ContainsKey(o))
        {
            highlightManager.doOnHighlight[o] += action;
        }
        else
        {
            highlightManager.doOnHighlight[o] = action;
        }
    }

    /// <summary>
    /// With pipe lines switched off, only drawing is skipped; removal still runs so that lines
    /// already drawn can be cleared. On ModelThread a dead object is ignored. A pump in a system
    /// pool handles every node in the pool; otherwise it handles only its own node.
    /// </summary>
    void DrawPipesPump(ObjectData o, bool addRemove, bool primary = true)
    {
        if (Backbone.instance.worldUI.pipeLinesOff && addRemove)
        {
            return;
        }
        ModelThread.Do(() =>
        {
            if (!o.isAlive)
            {
                return;
            }
            var pump = ModelThread.model.systemManager.GetNode(o);
            if (pump.systemPool != null)
            {
                foreach (var node in pump.systemPool.nodeObjects)
                {
                    if (addRemove)
                    {
                        DrawPipesForNode(node);
                    }
                    else
                    {
                        RemovePipesForNode(node);
                    }
                }
            }
            else
            {
                if (addRemove)
                {
                    DrawPipesForNode(pump);
                }
                else
                {
                    RemovePipesForNode(pump);
                }
            }
        });
    }

    /// <summary>
    /// Handles the water network as DrawPipesPump does, then repeats the step on the air network.
    /// The air manager's GetNode can return null for a tank that is not on it, and then only the
    /// water lines are handled.
    /// </summary>
    void DrawPipesTank(ObjectData o, bool addRemove, bool primary = true)
    {
        if (Backbone.instance.worldUI.pipeLinesOff && addRemove)
        {
            return;
        }
        ModelThread.Do(() =>
        {
            if (!o.isAlive)
            {
                return;
            }
            var tank = ModelThread.model.systemManager.GetNode(o);
            if (tank.systemPool != null)
            {
                foreach (var node in tank.systemPool.nodeObjects)
                {
                    if (addRemove)
                    {
                        DrawPipesForNode(node);
                    }
                    else
                    {
                        RemovePipesForNode(node);
                    }
                }
            }
            else
            {
                if (addRemove)
                {
                    DrawPipesForNode(tank);
                }
                else
                {
                    RemovePipesForNode(tank);
                }
            }
            var compressor = ModelThread.model.systemManagerAir.GetNode(o);
            if (compressor == null) return;
            if (compressor.systemPoolAir != null)
            {
                foreach (var node in compressor.systemPoolAir.nodeObjects)
                {
                    if (addRemove)
                    {
                        DrawPipesForNode(node);
                    }
                    else
                    {
                        RemovePipesForNode(node);
                    }
                }
            }
            else
            {
                if (addRemove)
                {
                    DrawPipesForNode(compressor);
                }
                else
                {
                    RemovePipesForNode(compressor);
                }
            }
        });
    }

    /// <summary>
    /// Air-network version of DrawPipesPump, using systemPoolAir and the compressor's own node.
    /// </summary>
    void DrawPipesAir(ObjectData o, bool addRemove, bool primary = true)
    {
        if (Backbone.instance.worldUI.pipeLinesOff && addRemove)
        {
            return;
        }
        ModelThread.Do(() =>
        {
            if (!o.isAlive)
            {
                return;
            }
            var compressor = ModelThread.model.systemManagerAir.GetNode(o);
            if (compressor.systemPoolAir != null)
            {
                foreach (var node in compressor.systemPoolAir.nodeObjects)
                {
                    if (addRemove)
                    {
                        DrawPipesForNode(node);
                    }
                    else
                    {
                        RemovePipesForNode(node);
                    }
                }
            }
            else
            {
                if (addRemove)
                {
                    DrawPipesForNode(compressor);
                }
                else
                {
                    RemovePipesForNode(compressor);
                }
            }
        });
    }

    /// <summary>
    /// For objects with a "connectTo" spec: draws or removes lines to the objects they list, with
    /// the same switch and liveness checks as the pipe drawers.
    /// </summary>
    void DrawNonSystemLines(ObjectData o, bool addRemove, bool primary = true)
    {
        if (Backbone.instance.worldUI.pipeLinesOff && addRemove)
        {
            return;
        }
        ModelThread.Do(() =>
        {
            if (!o.isAlive)
            {
                return;
            }
            if (addRemove)
            {
                DrawLinesForObject(o);
            }
            else
            {
                RemoveLinesForObject(o);
            }
        });
    }

    /// <summary>
    /// A single VOManager is shared by every aura that DrawAura handles.
    /// </summary>
    VOManager voManager = new VOManager(false);
    /// <summary>
    /// Non-primary calls are ignored, and pipeLinesOff does not apply here. Drawing copies the
    /// attraction coordinates on ModelThread. On RenderThread it then places one attractionSquare
    /// VO per coordinate, calls Finish and returns the copy to its HashSet pool, so the set is not
    /// used after that. Removal takes the same two-thread route but only calls Finish, with nothing
    /// placed since the previous Finish.
    /// </summary>
    void DrawAura(ObjectData o, bool addRemove, bool primary = true)
    {
        if (!primary)
        {
            return;
        }
        if (addRemove)
        {
            ModelThread.Do(() =>
            {
                var coords = o.attraction.GetCopyOfAttractionCoords();
                RenderThread.Do(() =>
                {
                    var auraSquareSpec = Backbone.instance.store.allObjectSpecs["attractionSquare"];
                    foreach (var coord in coords)
                    {
                        voManager.PlaceVO(auraSquareSpec, coord);
                    }
                    voManager.Finish();
                    coords.ReturnToHashSetPool();
                });
            });
        }
        else
        {
            ModelThread.Do(() =>
            {
                RenderThread.Do(() =>
                {
                    voManager.Finish();
                });
            });
        }
    }
    /// <summary>
    /// Runs on ModelThread, as its name says, because it reads the node's system pool; the removals
    /// themselves are queued on RenderThread. With a pool, every node in it loses its lines;
    /// otherwise only this node does.
    /// </summary>
    public void RemovePoolPipesModelThread(SystemNode node)
    {
        if (node.systemPool != null)
        {
            foreach (var removeNode in node.systemPool.nodeObjects)
            {
                RemovePipesForNode(removeNode);
            }
        }
        else
        {
            RemovePipesForNode(node);
        }
    }

    /// <summary>
    /// Same as above, for the air network's systemPoolAir.
    /// </summary>
    public void RemovePoolPipesModelThread(SystemNodeAir node)
    {
        if (node.systemPoolAir != null)
        {
            foreach (var removeNode in node.systemPoolAir.nodeObjects)
            {
                RemovePipesForNode(removeNode);
            }
        }
        else
        {
            RemovePipesForNode(node);
        }
    }

    /// <summary>
    /// Called on ModelThread. It resolves each connected UID there and passes only the finished
    /// list of (pump, connected) pairs to RenderThread, so the render side never reads the model. A
    /// node whose main object has no pump draws nothing, so a pool with one pump linked to two
    /// tanks yields exactly two lines.
    /// </summary>
    void DrawPipesForNode(SystemNode node)
    {
        if (node.mainObject.pump != null)
        {
            var pumpList = new List<Tuple<ObjectData, ObjectData>>();
            foreach (var uid in node.mainObject.pump.connectedToUID)
            {
                pumpList.Add(new Tuple<ObjectData, ObjectData>(node.mainObject, ModelThread.model.GetObjectByUID(uid)));
            }
            RenderThread.Do(() =>
            {
                foreach (var pair in pumpList)
                {
                    PipeConnectorTool.instance.DrawLineBetween(pair.obj1, pair.obj2);
                }
            });
        }
    }

    /// <summary>
    /// Only nodes whose main object has a compressor draw, with one line per UID in its
    /// connectedToUID.
    /// </summary>
    void DrawPipesForNode(SystemNodeAir node)
    {
        if (node.mainObject.compressor != null)
        {
            var compressorList = new List<Tuple<ObjectData, ObjectData>>();
            foreach (var uid in node.mainObject.compressor.connectedToUID)
            {
                compressorList.Add(new Tuple<ObjectData, ObjectData>(node.mainObject, ModelThread.model.GetObjectByUID(uid)));
            }
            RenderThread.Do(() =>
            {
                foreach (var pair in compressorList)
                {
                    PipeConnectorTool.instance.DrawLineBetween(pair.obj1, pair.obj2);
                }
            });
        }
    }

    /// <summary>
    /// Runs on ModelThread for the same reason as DrawPipesForNode, drawing one line from o to each
    /// UID in connectTo.connectedToUID.
    /// </summary>
    void DrawLinesForObject(ObjectData o)
    {
        var lineList = new List<Tuple<ObjectData, ObjectData>>();
        foreach (var uid in o.connectTo.connectedToUID)
        {
            lineList.Add(new Tuple<ObjectData, ObjectData>(o, ModelThread.model.GetObjectByUID(uid)));
        }
        RenderThread.Do(() =>
        {
            foreach (var pair in lineList)
            {
                PipeConnectorTool.instance.DrawLineBetween(pair.obj1, pair.obj2);
            }
        });
    }

    public void RemovePipesForNode(SystemNode node)
    {
        RenderThread.Do(() =>
        {
            PipeConnectorTool.instance.RemoveLineAssociatedWith(node.mainObject);
        });
    }

    public void RemovePipesForNode(SystemNodeAir node)
    {
        RenderThread.Do(() =>
        {
            PipeConnectorTool.instance.RemoveLineAssociatedWith(node.mainObject);
        });
    }

    public void RemoveLinesForObject(ObjectData o)
    {
        RenderThread.Do(() =>
        {
            PipeConnectorTool.instance.RemoveLineAssociatedWith(o);
        });
    }

    /// <summary>
    /// Unlike AssignToGameUI, which edits doOnHighlight on the calling thread, this queues the
    /// removal on RenderThread.
    /// </summary>
    internal void UnassignFromGameUI(ObjectData o)
    {
        RenderThread.Do(() =>
        {
            highlightManager.doOnHighlight.Remove(o);
        });
    }

    /// <summary>
    /// Cancelling the hand first makes its already queued ModelThread and RenderThread work return
    /// early, before the lines and the top-right toggles are reset.
    /// </summary>
    internal void ClearUp()
    {
        hand.CancelAllActions();
        PipeConnectorTool.instance.RemoveAllLines();
        topRightBar.ResetToggleValues();
    }

    internal void UpdateOnRankUp()
    {
        buildWindow.UpdateOnRankUp();
    }

    public WindowManager windowManager;

    public GameBar gameBar;

    public ResearchWindow ecologyWindow;
    public ResearchWindow scienceWindow;
    public LevelUpWindow levelUpWindow;
    public PrestigeWindow prestigeWindow;
    public MessageWindow messageWindow;
    public DayAnnouncer dayAnnouncer;
    public BuildWindow buildWindow;
    public ZoneUI zoneUI;

    public TopRightBar topRightBar;
    public ObjectiveToggles objectiveToggles;

    public Tooltip tooltip;
    public StaffTooltip staffTooltip;

    public FloatTextManager floatTextManager;

    public NotificationBox notificationBox;
    public HandWindow hand;
    public NewMessage newMessage;
    public ConfirmationDialog dialog;

    public Dictionary<PointType, ResearchWindow> researchWindowByPointType;
}
/// <summary>
/// A grid of models for the held objects beyond the first, following the mouse each frame while it
/// is active.
/// </summary>
public class HandWindow : GridLayoutWrapper
{
    /// <summary>
    /// Added to Input.mousePosition each frame, placing the window 40 to the right of and 30 below
    /// the cursor.
    /// </summary>
    static Vector2 OffsetVector = new Vector2(40, -30);
    public override void CreateUI()
    {
        base.CreateUI();
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        ColumnsAndWidth(4, 300).Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.TopLeft).Width(300)
        .Add(out modelPool)
        .SetCreateMethod(CreateModel)
        .Finish();
        id = "HandWindow";
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Pool factory: each new model is added under modelPool, with the GameUI style opened and
    /// closed around it.
    /// </summary>
    ModelWrapper CreateModel()
    {
        OpenStyle(StyleSheet.GameUI);
        ModelWrapper model;
        modelPool.Add(out model).Finish().CloseStyle();
        return model;
    }

    ObjectPoolContainer modelPool;

    /// <summary>
    /// With anchor BottomLeft, the anchored position matches the bottom-left origin of
    /// Input.mousePosition, so the top-left pivot lands at the cursor plus OffsetVector.
    /// </summary>
    void Update()
    {
        if (gameObject.activeSelf)
        {
            Vector2 v = Input.mousePosition;
            v += OffsetVector;
            rectTransform.anchoredPosition = v;
        }
    }

    /// <summary>
    /// Set by CancelAllActions and checked on both threads in UpdateValues, so work already queued
    /// returns without touching the model or the pool.
    /// </summary>
    bool cancelGracefully = false;

    /// <summary>
    /// Reads the hand on ModelThread and rebuilds the grid on RenderThread. With one or no held
    /// objects the window is hidden. Otherwise the first object is skipped, so holding three
    /// objects shows two models.
    /// </summary>
    public void UpdateValues()
    {
        ModelThread.Do(id, () =>
        {
            if (cancelGracefully)
            {
                return;
            }
            if (ModelThread.model == null)
            {
                return;
            }
            if (ModelThread.model.playerData.handData.hand.Count <= 1)
            {
                RenderThread.Do(id, () =>
                {
                    gameObject.SetActive(false);
                });
                return;
            }
            var contentsList = new List<ObjectSpec>();
            // Becomes true once the first object has been skipped, so exactly one object is left
            // out.
            bool first = false;
            foreach (var objData in ModelThread.model.playerData.handData.GetObjectsInHand())
            {
                if (!first)
                {
                    first = true;
                    continue;
                }
                contentsList.Add(objData.GetSpec());
            }
            RenderThread.Do(id, () =>
            {
                if (cancelGracefully)
                {
                    return;
                }
                // All models go back to the pool before the new set is taken, so the grid matches
                // the latest hand instead of growing.
                modelPool.ReturnAllToPool();
                foreach (var spec in contentsList)
                {
                    var newModel = modelPool.GetInstance<ModelWrapper>();
                    newModel.Model(spec);
                    newModel.rectTransform.SetParent(rectTransform);
                }
                gameObject.SetActive(true);
                // Called directly so the window jumps to the cursor in the same frame it is shown,
                // rather than appearing at its old position until the next Update.
                Update();
            });
        });
    }

    public void CancelAllActions()
    {
        cancelGracefully = true;
    }
}
