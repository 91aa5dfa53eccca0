/*
 * Lets the player drag between two tiles to turn floor into walls, showing highlights and then
 * sending the tile set to the model. Hovering and dragging drop tiles next to edge objects, sort
 * floor from non-floor on the model thread, and draw highlights for the floor tiles on the render
 * thread. A left click sends the tiles to CreateWallsAtCoords at once. If an earlier job still
 * holds the lock, the click queues them in wallSets instead. FinishedPlace drains that queue one
 * set per call and unlocks the tool when it is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class WallTool : MouseTool
{
  public static int CostOfCarving = 5;

  private static string WALL_TOOL = "WALL_TOOL";

  private static WallTool _instance;
  public static WallTool instance {
    get {
      if (_instance == null) {
        _instance = new WallTool();
      }

      return _instance;
    }
  }

  /// <summary>
  /// The cursor is found on the plane one unit up and lowered by this offset before it becomes a
  /// tile.
  /// </summary>
  private static Vector3 TopOfWallOffset = new Vector3(0, 1f, 0);

  private const int maxSize = 25;

  private Coord startCoord;
  /// <summary>
  /// Highlights currently shown; they are recycled and cleared before each redraw.
  /// </summary>
  private HashSet<VisualObject> tileHighlights = new HashSet<VisualObject>();
  /// <summary>
  /// Tile sets waiting to be built, oldest first.
  /// </summary>
  private List<ICollection<Coord>> wallSets = new List<ICollection<Coord>>();

  private WallTool() { }

  public override void WhileHovering(Vector2 mousePos)
  {
    DoHighlight(mousePos);
  }

  public override void WhileDragging(PointerEventData eventData)
  {
    base.WhileDragging(eventData);
    if (eventData == null) return;
    DoHighlight(eventData.position);
  }

  public void DoHighlight(Vector2 mousePos)
  {
    if (startCoord != null)
    {
      AscertainWallHighlightsAtCoords(GetAdjustedCoordsBetween(startCoord, GetClampedEndCoord(mousePos)));
    }
    else
    {
      List<Coord> coords = new List<Coord>();
      coords.Add(GetCoordForMousePos(mousePos));
      AscertainWallHighlightsAtCoords(coords);
    }
  }

  bool NotAdjacentToEdgeObject(Coord c)
  {
    // True when the tile is empty or holds only a "skirt" object, and none of its four edges
    // carries an object. The four are its own edges at 0 and 90 degrees and the matching edges of
    // the tiles one step back on each axis. With no model loaded, every tile passes.
    if (ModelThread.model == null) return true;

    var side1 = ModelThread.model.GetImmobileObjectAtEdgeOnAnyLayer(new CoordAngle(c, 0));
    var side2 = ModelThread.model.GetImmobileObjectAtEdgeOnAnyLayer(new CoordAngle(c, 90));
    var side3 = ModelThread.model.GetImmobileObjectAtEdgeOnAnyLayer(new CoordAngle(c - new Coord(0, 1), 0));
    var side4 = ModelThread.model.GetImmobileObjectAtEdgeOnAnyLayer(new CoordAngle(c - new Coord(1, 0), 90));

    var objOnCoord = ModelThread.model.GetImmobileObjectAtCoordOnAnyLayer(c);

    return (objOnCoord == null || objOnCoord.specId == "skirt") && side1 == null && side2 == null && side3 == null && side4 == null;
  }

  private ICollection<Coord> GetAdjustedCoordsBetween(Coord startCarve, Coord coord)
  {
    // A HashSet drops duplicates, and tiles that fail NotAdjacentToEdgeObject are skipped.
    var newSet = new HashSet<Coord>();

    foreach (var c in Coord.Between(startCarve, coord))
    {
      if (NotAdjacentToEdgeObject(c))
        newSet.Add(c);
    }

    return newSet;
  }

  public override void OnPointerDown(PointerEventData eventData)
  {
    if (Backbone.instance.control.IsToolLocked()) return;

    if (eventData.button == PointerEventData.InputButton.Left)
    {
      startCoord = GetCoordForMousePos(eventData.position);
    }
  }

  public override void OnClick(PointerEventData eventData)
  {
    if (Backbone.instance.control.IsToolLocked()) return;

    if (eventData.button == PointerEventData.InputButton.Right)
    {
      if (startCoord != null)
      {
        startCoord = null;
        DoHighlight(eventData.position);
        return;
      }

      leftDrag = false;
      Backbone.instance.gameUI.buildWindow.DeselectAllTools();

      Backbone.instance.PlaySound(SoundData.Create("deselect_tool"));
    }
    else if (eventData.button == PointerEventData.InputButton.Left)
    {
      if (startCoord == null) return;

      var allWalls = GetAdjustedCoordsBetween(startCoord, GetClampedEndCoord(eventData.position));

      // Only one wall job runs at a time; later lines wait in wallSets until FinishedPlace is
      // called.
      if (!locked)
      {
        locked = true;
        CreateWalls(allWalls);
      }
      else
      {
        wallSets.Add(allWalls);
      }

      startCoord = null;
    }
  }

  void CreateWalls(ICollection<Coord> allWalls)
  {
    ModelThread.Do(delegate {
      ModelThread.model.CreateWallsAtCoords(allWalls, true);
    });
  }

  private Coord GetClampedEndCoord(Vector2 position)
  {
    var endCoord = GetCoordForMousePos(position);
    endCoord.m = Mathf.Clamp(endCoord.m, startCoord.m - maxSize, startCoord.m + maxSize);
    endCoord.n = Mathf.Clamp(endCoord.n, startCoord.n - maxSize, startCoord.n + maxSize);
    return endCoord;
  }

  void ResetHighlight()
  {
    foreach (var vo in tileHighlights)
    {
      vo.Recycle();
    }
    tileHighlights.Clear();

    Backbone.instance.gameUI.gameBar.Context(string.Empty);
  }

  private void AscertainWallHighlightsAtCoords(ICollection<Coord> coords)
  {
    ModelThread.Do(WALL_TOOL, delegate {
      List<Coord> tileCoords = new List<Coord>();
      List<Coord> emptyCoords = new List<Coord>();

      bool valid = true;
      foreach (var coord in coords)
      {
        // Non-floor tiles are collected but never drawn; only floor tiles get highlights.
        if (!ModelThread.model.IsFloor(coord))
        {
          emptyCoords.Add(coord);
        }
        else
        {
          tileCoords.Add(coord);
        }
      }

      RenderThread.Do(WALL_TOOL, delegate {
        DrawWallHighlightsAtCoords(tileCoords, emptyCoords, valid);
      });
    });
  }

  private void DrawWallHighlightsAtCoords(List<Coord> tileCoords, List<Coord> emptyCoords, bool valid)
  {
    if (Backbone.instance.control.currentTool != instance) return;

    // Old highlights are removed first, so each redraw shows only the current selection.
    ResetHighlight();

    var validSpec = Backbone.instance.store.allObjectSpecs["validWallHighlight"];
    var invalidSpec = Backbone.instance.store.allObjectSpecs["invalidWallHighlight"];

    var validWalls = 0;

    foreach (var coord in tileCoords)
    {
      VisualObject vo;

      if (valid)
      {
        vo = CreateVOAt(validSpec, coord);
        validWalls++;
      }
      else
      {
        vo = CreateVOAt(invalidSpec, coord);
      }

      vo.SetPosition(coord.ToVector(), true);
      tileHighlights.Add(vo);
    }

    // The cost text is the wall cost times the number of highlighted tiles, e.g. 5 per wall over 6
    // tiles is 30.
    if (validWalls > 0)
    {
      Backbone.instance.gameUI.gameBar.Context(SS.Get("carving",
        Utility.GetMoneyString(ModelThread.model.costData.GetCost("wall")),
        validWalls,
        Utility.GetMoneyString(ModelThread.model.costData.GetCost("wall") * validWalls)));
    }
  }

  Coord GetCoordForMousePos(Vector3 mousePos)
  {
    // Picks the tile under the cursor at wall-top height rather than at ground level.
    return new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos, worldYLevel: 1f) - TopOfWallOffset);
  }

  public void FinishedPlace()
  {
    // Called once per finished wall job: it starts the oldest queued set, or unlocks the tool when
    // none remain so the next click builds directly.
    if (wallSets.Count > 0)
    {
      CreateWalls(wallSets[0]);
      wallSets.RemoveAt(0);
    }
    else
    {
      locked = false;
    }
  }

  public override void OnDeselectTool()
  {
    ResetHighlight();
    startCoord = null;
    // Also leaves plan camera mode and unchecks the fillInTool toggle.
    Backbone.instance.worldCamera.SetPlanMode(false);
    Backbone.instance.worldUI.SetBubblesInteractable(true);
    Backbone.instance.gameUI.buildWindow.fillInTool.isOn = false;
  }

  public override void OnSelectTool()
  {
    // Plan camera mode stays on for as long as the tool is selected.
    Backbone.instance.worldCamera.SetPlanMode(true);
    Backbone.instance.worldUI.SetBubblesInteractable(false);
  }
}
