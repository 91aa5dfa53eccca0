/*
 * Singleton mouse tool that paints objects with the theme last given to SetTheme. Hovering
 * highlights the single paintable object under the pointer. A left press on a paintable floor
 * stores startDrag; dragging then highlights every paintable floor between startDrag and the
 * clamped pointer tile, and releasing paints them all. A drag that did not start on a floor paints
 * objects one by one as the pointer passes. Model reads and painting run inside ModelThread.Do,
 * and highlight and sound changes are handed back through RenderThread.Do.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class PaintTool : MouseTool
{
    private static PaintTool _instance;

    public static PaintTool instance
    {
        get
        {
            // Created on first access; the private constructor keeps this the only way to obtain
            // an instance.
            if (_instance == null) { _instance = new PaintTool(); }
            return _instance;
        }
    }

    /// <summary>
    /// Key passed with the hover and drag-highlight jobs; single-tile painting uses PAINT_TOOL + 1,
    /// the different string "PAINT_TOOL1".
    /// </summary>
    private static string PAINT_TOOL = "PAINT_TOOL";
    /// <summary>
    /// Half-width of a drag per axis: with startDrag.m = 10 and the pointer at m = 50, the end is
    /// clamped to m = 35.
    /// </summary>
    private const int maxSize = 25;
    /// <summary>
    /// The one object with the hover highlight, or null; kept separate from the drag highlights in
    /// tileHighlights.
    /// </summary>
    public VisualObject currentlyHovering;
    private string currentTheme;

    private PaintTool()
    {

    }

    /// <summary>
    /// Non-null only after a left press on a paintable floor while this tool is current; a right
    /// click or a finished left click sets it back to null.
    /// </summary>
    private Coord startDrag;

    /// <summary>
    /// Drag highlights currently shown, so later redraws can add or remove only the tiles that
    /// changed.
    /// </summary>
    private HashSet<VisualObject> tileHighlights = new HashSet<VisualObject>();

    public override void WhileHovering(Vector2 mousePos)
    {
        HighlightIfOverPaintable(mousePos);
    }

    public override void WhileDragging(PointerEventData eventData)
    {
        base.WhileDragging(eventData);
        if (eventData == null) { return; }
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (startDrag != null)//started dragging inside floor, so connect along floor
            {
                HighlightTiles(eventData.position);
            }
            else
            {
                // doPaint is true here, so each object the pointer crosses during a drag is
                // painted as well as highlighted.
                HighlightIfOverPaintable(eventData.position, true);
            }
        }
    }

    private void HighlightIfOverPaintable(Vector2 mousePos, bool doPaint = false)
    {
        // Drag highlights are cleared first so a drag highlight and the hover highlight are never
        // shown together.
        ResetDragHighlights();
        VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(mousePos);
        if (selectVO != null)
        {
            // The object data is read on the model thread; the current tool is checked again on
            // the render thread because it may have changed while the job was queued.
            ModelThread.Do(PAINT_TOOL, delegate
            {
                ObjectData o = selectVO.GetAssignedObjectData();
                if (doPaint)
                {
                    PaintObject(o);
                }
                RenderThread.Do(PAINT_TOOL, delegate
                {
                    if (o != null && o.paintable != null && Backbone.instance.control.currentTool == this)
                    {
                        HighlightSingle(selectVO);
                    }
                    else
                    {
                        HideSingleHighlight();
                    }
                });
            });
        }
        else
        {
            HideSingleHighlight();
        }
    }

    public void HighlightSingle(VisualObject selectVO)
    {
        // Ignores calls while another tool is active.
        if (Backbone.instance.control.currentTool != instance) { return; }
        // Hovering the same object again leaves its highlight in place instead of removing and
        // re-adding it.
        if (currentlyHovering == selectVO) { return; }
        HideSingleHighlight();
        //if the current member is active (not hidden)
        //assign the currently selected member
        if (selectVO.gameObject.gameObject.activeSelf)
        {
            currentlyHovering = selectVO;
            Backbone.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, false);
        }
    }

    public void HideSingleHighlight()
    {
        if (currentlyHovering != null)
        {
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering, false);
            currentlyHovering = null;
        }
    }

    private void PaintSingleAtPosition(Vector2 position)
    {
        VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(position);
        if (selectVO != null)
        {
            ModelThread.Do(PAINT_TOOL + 1, delegate
            {
                ObjectData o = selectVO.GetAssignedObjectData();
                PaintObject(o);
            });
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // A locked tool ignores presses, so no drag can start.
        if (Backbone.instance.control.IsToolLocked()) { return; }
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(eventData.position);
            if (selectVO != null)
            {
                ObjectData data = selectVO.GetAssignedObjectData();
                if (data != null && data.paintable != null)
                {
                    if (Backbone.instance.control.currentTool == this)
                    {
                        if (data.floor != null)
                        {
                            // Only floors start a tiled drag; other paintable objects are painted
                            // one at a time.
                            startDrag = GetCoordForMousePos(eventData.position);
                        }
                    }
                    else
                    {
                        // A press while another tool is current drops any earlier drag start.
                        startDrag = null;
                    }
                }
            }
        }
    }

    private void HighlightTiles(Vector2 mousePos)
    {
        HideSingleHighlight();
        if (startDrag == null) { return; }
        Coord endDrag = GetCoordForMousePos(mousePos);
        // While the pointer stays on the start tile no area is drawn.
        if (endDrag == startDrag) { return; }
        // The end is recomputed clamped to within maxSize of startDrag on each axis.
        endDrag = GetClampedEndCoord(mousePos);
        DrawCarveHighlightsAtCoords(Coord.Between(startDrag, endDrag));
    }

    public void DrawCarveHighlightsAtCoords(ICollection<Coord> toHighlight)
    {
        // Updates the highlights as a difference: tiles newly in range are added and tiles that
        // left the range are removed, so tiles that stay highlighted are not touched.
        ModelThread.Do(PAINT_TOOL, delegate
        {
            List<VisualObject> set = GetPaintableFloorInCoords(toHighlight).Select(o => o.GetVisualObject()).ToList();
            RenderThread.Do(delegate
            {
                foreach (VisualObject vo in set)
                {
                    if (!tileHighlights.Contains(vo))
                    {
                        if (vo.gameObject.activeSelf)
                        {
                            Backbone.instance.gameUI.highlightManager.AddHighlight(vo, false);
                            tileHighlights.Add(vo);
                        }
                    }
                }
                // The list is copied with ToList because tileHighlights is changed inside the
                // loop.
                foreach (VisualObject obj in tileHighlights.Where(vo => !set.Contains(vo)).ToList())
                {
                    Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj, false);
                    tileHighlights.Remove(obj);
                }
            });
        });
    }

    private HashSet<ObjectData> GetPaintableFloorInCoords(ICollection<Coord> coords)
    {
        HashSet<ObjectData> set = new HashSet<ObjectData>();
        foreach (Coord c in coords)
        {
            ObjectData floor;
            // Both the floor map and the immobile object at layer 0 are checked for each
            // coordinate; the HashSet drops an object found both ways.
            if (ModelThread.model.floorObjectByCoord.TryGetValue(c, out floor))
            {
                AddToSetIfPaintableFloor(set, floor);
            }
            AddToSetIfPaintableFloor(set, ModelThread.model.GetImmobileObjectAtCoord(c, 0));
        }
        return set;
    }

    private void AddToSetIfPaintableFloor(HashSet<ObjectData> set, ObjectData o)
    {
        // An object qualifies only when it has both a paintable part and a floor part.
        if (o != null && o.paintable != null && o.floor != null) { set.Add(o); }
    }

    public void ResetDragHighlights()
    {
        foreach (VisualObject vo in tileHighlights)
        {
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(vo, false);
        }
        tileHighlights.Clear();
    }

    private void PaintBetweenCoords(ICollection<Coord> collection)
    {
        // Painting runs on the model thread, where GetPaintableFloorInCoords reads the model.
        ModelThread.Do(delegate
        {
            HashSet<ObjectData> set = GetPaintableFloorInCoords(collection);
            foreach (ObjectData o in set)
            {
                PaintObject(o);
            }
        });
    }

    public override void OnClick(PointerEventData eventData)
    {
        if (Backbone.instance.control.IsToolLocked()) { return; }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            //deselect on right click
            if(startDrag != null)
            {
                // A first right click cancels a pending drag and goes back to hover highlighting;
                // a right click with no drag switches to NoTool.
                startDrag = null;
                HighlightIfOverPaintable(eventData.position);
            }
            else
            {
                Backbone.instance.control.currentTool = NoTool.instance;
                Backbone.instance.PlaySound(SoundData.Create("deselect_tool"));
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            // A click with no drag start, or released on the start tile, paints just the object
            // under the pointer.
            if (startDrag == null || GetCoordForMousePos(eventData.position) == startDrag) { PaintSingleAtPosition(eventData.position); startDrag = null; return; }
            Coord endDrag = GetClampedEndCoord(eventData.position);
            // Paints every paintable floor between startDrag and the clamped end, then clears the
            // drag and its highlights.
            PaintBetweenCoords(Coord.Between(startDrag, endDrag));
            startDrag = null;
            ResetDragHighlights();
        }
    }

    private void PaintObject(ObjectData o)
    {
        if (o != null && o.paintable != null)
        {
            // Objects already painted with this theme are skipped, so the sound plays only for
            // objects that actually change.
            if (!o.paintable.IsPainted(currentTheme))
            {
                o.paintable.Paint(currentTheme);
                RenderThread.Do(delegate {
                    Backbone.instance.PlaySound(SoundData.Create("paint_object"));
                });
            }
        }
    }

    public override void OnDeselectTool()
    {
        HideSingleHighlight();
        ResetDragHighlights();
        Backbone.instance.worldUI.SetBubblesInteractable(true);
        // Box colliders of objects without the paintable spec are turned off while the tool is
        // active and turned on again when it is deselected.
        SetNonPaintablesClickable(true);
        Backbone.instance.gameUI.gameBar.Context(string.Empty);
    }

    public override void OnSelectTool()
    {
        Backbone.instance.worldUI.SetBubblesInteractable(false);
        SetNonPaintablesClickable(false);
    }

    private void SetNonPaintablesClickable(bool value)
    {
        ModelThread.Do(delegate 
        {
            List<VisualObject> set = new List<VisualObject>();
            VisualObject vo;

            // Visual objects are gathered on the model thread and their colliders changed on the
            // render thread.
            foreach (ObjectData data in ModelThread.model.GetObjectsByNotHasSpec(new string[] { "paintable" }))
            {
                vo = data.GetVisualObject();
                if (vo != null) { set.Add(vo); }
            }

            RenderThread.Do(delegate {
                foreach (VisualObject visObj in set)
                {
                    // Objects whose data reports true for Events.GetDisableCollider keep their
                    // collider as it is.
                    if (visObj.GetAssignedObjectData() != null && !visObj.GetAssignedObjectData().Get<bool>(Events.GetDisableCollider))
                    {
                        visObj.boxCollider.enabled = value;
                    }
                }
            });
        });
    }

    internal void SetTheme(string theme)
    {
        currentTheme = theme;
        string sName;
        // The theme's display name is shown in upper case in the game bar; a null or unknown theme
        // clears that text.
        if (currentTheme != null && Backbone.instance.store.paintNameByTheme.TryGetValue(currentTheme, out sName))
        {
            Backbone.instance.gameUI.gameBar.Context(SS.Get(sName).ToUpperInvariant());
        }
        else
        {
            Backbone.instance.gameUI.gameBar.Context(string.Empty);
        }
    }

    private Coord GetClampedEndCoord(Vector2 position)
    {
        Coord endDrag = GetCoordForMousePos(position);
        // Both axes are clamped separately, so the drag area is at most maxSize tiles from
        // startDrag in each direction.
        endDrag.m = Mathf.Clamp(endDrag.m, startDrag.m - maxSize, startDrag.m + maxSize);
        endDrag.n = Mathf.Clamp(endDrag.n, startDrag.n - maxSize, startDrag.n + maxSize);
        return endDrag;
    }

    private Coord GetCoordForMousePos(Vector3 mousePos)
    {
        return new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos));
    }
}
