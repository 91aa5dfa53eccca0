/*
 * Singleton mouse tool that previews and builds partition walls along a line of grid coordinates.
 * A left press stores startCoord; hovering and dragging compute Coord.BetweenLine from it to the
 * clamped pointer coordinate, check each wall edge on the model thread, and draw valid, invalid or
 * single-column preview objects on the render thread. A left click repeats the edge check, checks
 * money, places one partition per coordinate after the first, and charges the cost per partition.
 * Preview objects are kept in tileHighlights and recycled before each redraw.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class PartitionTool : MouseTool
{
    private static PartitionTool _instance;

    public static PartitionTool instance
    {
        get
        {
            if (_instance == null) { _instance = new PartitionTool(); }
            return _instance;
        }
    }

    /// <summary>
    /// Not read by any code in this class.
    /// </summary>
    private int currentPlaces;

    /// <summary>
    /// Subtracted from the world position before it becomes a Coord, shifting the picked coordinate
    /// by half a tile in x and z.
    /// </summary>
    private static Vector3 TopOfWallOffset = new Vector3(.5f, 0, .5f);
    private static string PARTITION_TOOL = "PARTITION_TOOL";
    private static int maxSize = 25;

    private PartitionTool()
    {

    }

    /// <summary>
    /// Set on every left press and cleared after a left click, a right click or deselection.
    /// </summary>
    private Coord startCoord;

    private HashSet<VisualObject> tileHighlights = new HashSet<VisualObject>();

    public override void WhileHovering(Vector2 mousePos)
    {
        DoHighlight(mousePos);
    }

    public override void WhileDragging(PointerEventData eventData)
    {
        base.WhileDragging(eventData);
        if (eventData == null) { return; }
        DoHighlight(eventData.position);
    }

    public void DoHighlight(Vector2 mousePos) 
    {
        if (startCoord != null)
        {
            Coord endCoord = GetClampedEndCoord(mousePos);

            ICollection<Coord> coords = Coord.BetweenLine(startCoord, endCoord);
            AscertainWallHighlightsAtCoords(coords);
        }
        else
        {
            // With no start, a single coordinate is previewed, which draws the column marker.
            List<Coord> coords = new List<Coord>(); coords.Add(GetCoordForMousePos(mousePos));
            AscertainWallHighlightsAtCoords(coords);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (Backbone.instance.control.IsToolLocked()) { return; }
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Unlike painting, any left press starts a line, whatever lies under the pointer.
            startCoord = GetCoordForMousePos(eventData.position);
        }
    }

    public override void OnClick(PointerEventData eventData)
    {
        if (Backbone.instance.control.IsToolLocked()) { return; }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if(startCoord != null) //start coord is null if we've already created walls
            {
                //if we're testing whether to place
                startCoord = null;
                DoHighlight(eventData.position);
            }
            else
            {
                // A right click with no pending line leaves the tool entirely.
                MouseTool.leftDrag = false;
                Backbone.instance.gameUI.buildWindow.DeselectAllTools();
                Backbone.instance.PlaySound(SoundData.Create("deselect_tool"));
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (startCoord == null) { return; }
            Coord endCoord = GetClampedEndCoord(eventData.position); 
            ICollection<Coord> coords = Coord.BetweenLine(startCoord, endCoord);
            // A line of one coordinate builds nothing, since the first coordinate is dropped as
            // the line's start.
            if (coords.Count > 1) { CreateWalls(coords); }
            startCoord = null;
        }
    }

    private void CreateWalls(ICollection<Coord> coords)
    {
        ModelThread.Do(delegate
        {
            int angle = 0;
            //figure out direction and shorten the coordinates by one
            ICollection<Coord> buildCoords = GetDirectionAndBuildCoords(coords, out angle);
            foreach (Coord c in buildCoords)
            {
                //validate
                if (IsBlockedEdge(c, angle))
                {
                    RenderThread.Do(delegate
                    {
                        Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("invalidLocation"));
                    });
                    return;
                }
            }

            // Total cost is the partition cost times the number of segments: a cost of 50 and 4
            // segments needs 200.
            if (!ModelThread.model.playerData.resources.HasMoney(ModelThread.model.costData.GetCost("partition") * buildCoords.Count))
            {
                RenderThread.Do(delegate
                {
                    Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
                });
                return;
            }

            ObjectSpec spec = Backbone.instance.store.allObjectSpecs["partition"];
            foreach (Coord c in buildCoords)
            {
                // Every segment is placed with the same angle found for the line.
                ModelThread.model.CreatePlaceableAtCoord(c, spec, angle, true);
            }

            // The money change is reported at the centre of the built segments.
            ModelThread.model.playerData.resources.ChangeMoneyAt(-((buildCoords.Count) * ModelThread.model.costData.GetCost("partition")), Coord.GetCenter(buildCoords).ToVector(), ResourceData.MoneyType.Building);
            RenderThread.Do(delegate
            {
                Backbone.instance.PlaySound(SoundData.Create("wall_place"));
            });
        });

    }

    /// <summary>
    /// Chooses the orientation from the first two coordinates and removes the lowest one along that
    /// axis, so n coordinates give n - 1 segments. For (3,5),(3,6),(3,7) the m values match, so
    /// angle is 90, (3,5) is removed and walls go at (3,6) and (3,7). A single coordinate gives
    /// angle 0 and null.
    /// </summary>
    private ICollection<Coord> GetDirectionAndBuildCoords(ICollection<Coord> allWalls, out int angle)
    {
        if (allWalls.Count == 1) { angle = 0; return null; }
        Coord startCoord;
        List<Coord> wallCoords = allWalls.ToList();
        if (wallCoords[0].m == wallCoords[1].m) //same x
        {
            //north or south
            startCoord = wallCoords.OrderBy(c => c.n).ToList()[0];
            angle = 90;
        }
        else
        {
            //east or west
            startCoord = wallCoords.OrderBy(c => c.m).ToList()[0];
            angle = 0;
        }
        // startCoord here is the element taken from wallCoords itself, so Remove finds it.
        wallCoords.Remove(startCoord);
        return wallCoords;
    }

    private Coord GetClampedEndCoord(Vector2 position)
    {
        Coord endCoord = GetCoordForMousePos(position);
        //clamp endDrag values, so that you can't go waaay out of bounds
        endCoord.m = Mathf.Clamp(endCoord.m, startCoord.m - maxSize, startCoord.m + maxSize);
        endCoord.n = Mathf.Clamp(endCoord.n, startCoord.n - maxSize, startCoord.n + maxSize);
        return endCoord;
    }

    private void ResetHighlight()
    {
        foreach (VisualObject vo in tileHighlights)
        {
            // Preview objects are recycled, not only hidden.
            vo.Recycle();
        }
        tileHighlights.Clear();
        Backbone.instance.gameUI.gameBar.Context(string.Empty);
    }

    private void AscertainWallHighlightsAtCoords(ICollection<Coord> coords)
    {
        ModelThread.Do(PARTITION_TOOL, delegate
        {
            bool valid = true;
            int angle;
            // For a single coordinate buildCoords is null and valid stays true.
            ICollection<Coord> buildCoords = GetDirectionAndBuildCoords(coords, out angle);
            if (buildCoords != null)
            {
                foreach (Coord c in buildCoords)
                {
                    //validate
                    if (IsBlockedEdge(c, angle))
                    {
                        valid = false;
                        break;
                    }
                }
            }
            RenderThread.Do(PARTITION_TOOL, delegate
            {
                DrawWallHighlightsAtCoords(coords, buildCoords, valid, angle);
            });
        });
    }

    private bool IsBlockedEdge(Coord c, int angle)
    {
        // The edge lies between c and link, the neighbour at angle + 270 mod 360: angle 90 gives
        // offset 0 and angle 0 gives offset 270.
        Coord link = c + Coord.offsetByAngle[Utility.Mod(angle + 270, 360)];
        // The edge is blocked if either side is not floor, if something already stands on the
        // edge, if one object covers both tiles, or if either tile holds a wall.
        if (!ModelThread.model.IsFloor(c) || !ModelThread.model.IsFloor(link))
        {
            return true;
        }
        ObjectData okFloorData = ModelThread.model.GetImmobileObjectAtCoord(c);
        ObjectData okLinkData = ModelThread.model.GetImmobileObjectAtCoord(link);
        if (ModelThread.model.GetImmobileObjectAtEdge(new CoordAngle(c, angle)) != null) { return true; }
        if (okFloorData != null && okLinkData == okFloorData) { return true; }
        if (okFloorData != null && okFloorData.wall != null) { return true; }
        if (okLinkData != null && okLinkData.wall != null) { return true; }
        return false;
    }

    private void DrawWallHighlightsAtCoords(ICollection<Coord> allCoords, ICollection<Coord> buildCoords, bool valid, int angle)
    {
        // A preview job that arrives after the tool changed draws nothing.
        if (Backbone.instance.control.currentTool != instance) { return; }
        ResetHighlight();
        ObjectSpec columnSpec = Backbone.instance.store.allObjectSpecs["validPartitionColumn"];
        ObjectSpec highlightValid = Backbone.instance.store.allObjectSpecs["validPartitionHighlight"];
        ObjectSpec highlightInvalid = Backbone.instance.store.allObjectSpecs["invalidPartitionHighlight"];
        int num = 0;
        if (allCoords.Count == 1) //just the column, show a highlight
        {
            foreach (Coord c in allCoords)
            {
                VisualObject column = CreateVOAt(columnSpec, c, 0);
                tileHighlights.Add(column);
            }

        }
        else
        {
            // If any edge is invalid, every segment is drawn with the invalid highlight.
            foreach (Coord c in buildCoords)
            {
                VisualObject highlightColumn;
                if (valid)
                {
                    highlightColumn = CreateVOAt(highlightValid, c, angle);
                    num++;
                }
                else
                {
                    highlightColumn = CreateVOAt(highlightInvalid, c, angle);
                }
                tileHighlights.Add(highlightColumn);
            }
        }
        // num counts only valid segments, so an invalid line leaves the cost text cleared by
        // ResetHighlight.
        if (num > 0)
        {
            Backbone.instance.gameUI.gameBar.Context(SS.Get("partitioning", Utility.GetMoneyString(ModelThread.model.costData.GetCost("partition"), 1), num, Utility.GetMoneyString(ModelThread.model.costData.GetCost("partition") * num, 1)));
        }
    }
    

    private Coord GetCoordForMousePos(Vector3 mousePos)
    {
        return new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos) - TopOfWallOffset);
    }

    public override void OnDeselectTool()
    {
        // Clears the preview and the pending line before the tool switch completes.
        ResetHighlight();
        startCoord = null;
        Backbone.instance.worldUI.SetBubblesInteractable(true);
        Backbone.instance.gameUI.buildWindow.wallTool.isOn = false;
    }

    public override void OnSelectTool()
    {
        Backbone.instance.worldUI.SetBubblesInteractable(false);
    }
}
