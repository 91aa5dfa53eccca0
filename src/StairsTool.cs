/*
 * Lets the player drag a line of stair pieces whose height steps up or down by one level per tile,
 * shows them as ghosts and then builds them. It follows the platform tool's flow: hover and drag
 * run a model-thread check and then a render-thread draw, a left press sets startCoord, and the
 * left click commits. CalculateHeightAndAngle takes the starting height, direction and facing from
 * neighbouring platforms or raised ground. The preview and CreateStairs both walk the line from
 * that result, so they match. The scroll wheel and rotate keys turn the default facing and flip
 * the direction together.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class StairsTool : MouseTool
{
  public static int CostOfStairing = 5;

  private static StairsTool _instance;
  /// <summary>
  /// Created on first access; the private constructor makes every caller share one instance.
  /// </summary>
  public static StairsTool instance {
    get {
      if (_instance == null) {
        _instance = new StairsTool();
      }

      return _instance;
    }
  }

  private static string STAIRS_TOOL = "STAIRS_TOOL";
  /// <summary>
  /// Largest distance, in tiles along each axis, that a dragged line may reach from its start
  /// point.
  /// </summary>
  private const int maxSize = 25;
  public const float StairsExtensionHeight = 0.7f;

  private Coord startCoord;
  /// <summary>
  /// Default facing in degrees, changed in 90-degree steps; it is kept only when no neighbour sets
  /// the angle.
  /// </summary>
  private int rotation;

  private VOManager normalGhosts = new VOManager(desaturated: false);
  private VOManager desaturatedGhosts = new VOManager(desaturated: true);

  /// <summary>
  /// Default direction: true means each following tile in a line is one level lower.
  /// </summary>
  private bool globalDown = true;

  private StairsTool() { }

  public override void WhileHovering(Vector2 mousePos)
  {
    DoRotation();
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
      AscertainHighlightsAtCoords(new List<Coord>(Coord.BetweenLine(startCoord, GetClampedEndCoord(mousePos))));
    }
    else
    {
      List<Coord> coords = new List<Coord>();
      coords.Add(GetCoordForMousePos(mousePos));
      AscertainHighlightsAtCoords(coords);
    }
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
      // A right click first cancels a pending line; only a right click with no line pending leaves
      // the tool.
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

      var coords = Coord.BetweenLine(startCoord, GetClampedEndCoord(eventData.position));

      CreateStairs(coords);
      startCoord = null;
    }
  }

  void CreateStairs(List<Coord> coords)
  {
    // Validation, the funds check and placement run as one model-thread job; any failure aborts
    // before anything is built.
    ModelThread.Do(delegate {
      var spec = Backbone.instance.store.allObjectSpecs["platform_stairs"];

      foreach (var coord in coords)
      {
        if (!IsBuildable(coord, spec))
        {
          RenderThread.Do(delegate {
            Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("invalidLocation"));
          });

          return;
        }
      }
      
      if (!ModelThread.model.playerData.resources.HasMoney(ModelThread.model.costData.GetCost("platform_stairs") * coords.Count))
      {
        RenderThread.Do(delegate {
          Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
        });

        return;
      }

      // These are the same start values the preview uses, so the built run matches the ghosts.
      var height = -1;
      var angle = rotation;
      var down = globalDown;

      CalculateHeightAndAngle(ref height, ref angle, ref down, coords);

      // Each tile is one level from the previous, and building stops once the next height leaves 0
      // to maxHeight. A start of 2 going down over 4 tiles builds heights 2, 1 and 0 and leaves
      // the last tile empty.
      foreach (var coord in coords)
      {
        ModelThread.model.CreatePlaceableAtCoord(coord, spec, angle: angle);
        ModelThread.model.GetImmobileObjectAtCoord(coord).platform.SetExtensions(height);
        height += down ? -1 : 1;
        if (height < 0) return;
        if (height > PlatformTool.maxHeight) return;
      }
    });
  }

  private Coord GetClampedEndCoord(Vector2 position)
  {
    var endCoord = GetCoordForMousePos(position);
    // Each axis is clamped separately to within maxSize of the start.
    endCoord.m = Mathf.Clamp(endCoord.m, startCoord.m - maxSize, startCoord.m + maxSize);
    endCoord.n = Mathf.Clamp(endCoord.n, startCoord.n - maxSize, startCoord.n + maxSize);
    return endCoord;
  }

  private void AscertainHighlightsAtCoords(List<Coord> coords)
  {
    ModelThread.Do(STAIRS_TOOL, delegate {
      var spec = Backbone.instance.store.allObjectSpecs["platform_stairs"];

      bool valid = true;
      foreach (var coord in coords)
      {
        if (!IsBuildable(coord, spec))
        {
          valid = false;
          break;
        }
      }

      RenderThread.Do(STAIRS_TOOL, delegate {
        DrawHighlightsAtCoords(coords, valid);
      });
    });
  }

  bool IsBuildable(Coord c, ObjectSpec spec)
  {
    return ModelThread.model.IsFloor(c) &&
      ModelThread.model.IsPlaceValid(c, spec).valid;
  }

  private void DrawHighlightsAtCoords(List<Coord> coords, bool valid)
  {
    // Render jobs that arrive after the player has switched tools are dropped.
    if (Backbone.instance.control.currentTool != instance) return;

    var height = -1;
    var angle = rotation;
    var down = globalDown;

    CalculateHeightAndAngle(ref height, ref angle, ref down, coords);

    var platformSpec = Backbone.instance.store.allObjectSpecs["platform_stairs"];
    var extensionSpec = Backbone.instance.store.allObjectSpecs["platform_extension"];

    VOManager handler = valid ? normalGhosts : desaturatedGhosts;

    foreach (var coord in coords)
    {
      // Stair ghosts take the computed angle, and extension ghosts stack beneath them at multiples
      // of StairsExtensionHeight.
      var vo = handler.PlaceVO(platformSpec, coord, angle);
      var mesh = vo.GetMesh();
      mesh.transform.position = mesh.transform.position.WithY(height * StairsExtensionHeight);

      for (var i = 0; i < height; i++)
      {
        var myVo = handler.PlaceVO(extensionSpec, coord);
        myVo.SetPosition(myVo.position.WithY(i * StairsExtensionHeight), true);
      }

      // The stepping and cutoff match CreateStairs, so the preview shows only the pieces that will
      // be built.
      height += down ? -1 : 1;
      if (height < 0) break;
      if (height > PlatformTool.maxHeight) break;
    }

    if (valid)
    {
      Backbone.instance.gameUI.gameBar.Context(SS.Get("makingStairs",
        Utility.GetMoneyString(ModelThread.model.costData.GetCost("platform_stairs")),
        coords.Count,
        Utility.GetMoneyString(ModelThread.model.costData.GetCost("platform_stairs") * coords.Count)));
    }

    normalGhosts.Finish();
    desaturatedGhosts.Finish();
  }

  /// <summary>
  /// Only the first tile's neighbours are read; callers pass height -1 as "not found" with their
  /// current angle and direction.
  /// </summary>
  void CalculateHeightAndAngle(ref int height, ref int angle, ref bool down, List<Coord> coords)
  {
    var c1 = coords[0];

    foreach (var c in c1.NonDiagonalAdjacents())
    {
      var data = ModelThread.model.GetImmobileObjectAtCoord(c);

      if (data != null && data.platform != null && data.platform.CanConnect(c1))
      {
        // A connecting platform gives its extension count, plus one when going up and minus one at
        // its down-stairs side; 2 extensions going up give 3. It ends the search, and a single
        // tile is then turned 90 degrees from that neighbour.
        height = data.platform.nExtensions + (down ? 0 : 1) + (data.platform.IsDownStairs(c1) ? -1 : 0);

        if (coords.Count != 1) break;
        angle = Utility.Mod(c1.AngleByAdjacent(c) + (down ? -90 : 90), 360);
        break;
      }

      // Without a platform, the first raised neighbour gives half its lowest level, minus one
      // going down; level 6 going down gives 2. A connecting platform found later still replaces
      // this.
      if (height == -1 && ModelThread.model.GetLowestHeightLevel(c) > 0)
      {
        height = ModelThread.model.GetLowestHeightLevel(c) / 2 + (down ? -1 : 0);

        if (coords.Count == 1)
        {
          angle = Utility.Mod(c1.AngleByAdjacent(c) + (down ? -90 : 90), 360);
        }
      }
    }

    if (height > PlatformTool.maxHeight)
    {
      height = PlatformTool.maxHeight;
    }

    // With no raised neighbour, the run starts on the ground and is forced upward whatever
    // globalDown says.
    if (height == -1)
    {
      height = 0;
      down = false;
    }

    // A longer line faces along its first-to-last direction, turned 90 degrees with the sign
    // opposite to the single-tile case.
    if (coords.Count > 1)
    {
      var endCoord = coords[coords.Count - 1];
      angle = Utility.Mod(c1.AngleByAdjacent(endCoord) + (down ? 90 : -90), 360);
    }
  }

  Coord GetCoordForMousePos(Vector3 mousePos)
  {
    return new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos, worldYLevel: 0));
  }

  public override void OnScroll(PointerEventData eventData)
  {
    if (eventData == null)
    {
      base.OnScroll(eventData);
      return;
    }

    // Any scroll flips the direction, and its sign turns the default facing by 90 degrees.
    if (eventData.scrollDelta.y != 0)
    {
      globalDown = !globalDown;
    }

    if (eventData.scrollDelta.y < 0)
    {
      rotation = Utility.Mod(rotation - 90, 360);
      PlaceTool.instance.PlayRotateSound();
    }
    else if (eventData.scrollDelta.y > 0)
    {
      rotation = Utility.Mod(rotation + 90, 360);
      PlaceTool.instance.PlayRotateSound();
    }
  }

  /// <summary>
  /// The rotate keys turn the facing and flip the direction together, as scrolling does.
  /// </summary>
  void DoRotation()
  {
    if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_ANTICLOCKWISE))
    {
      rotation = Utility.Mod(rotation - 90, 360);
      PlaceTool.instance.PlayRotateSound();
      globalDown = !globalDown;
    }
    else if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_CLOCKWISE))
    {
      rotation = Utility.Mod(rotation + 90, 360);
      PlaceTool.instance.PlayRotateSound();
      globalDown = !globalDown;
    }
  }

  /// <summary>
  /// Clears the pending line, the ghosts and the cost text, and unchecks the toolbar toggle.
  /// </summary>
  public override void OnDeselectTool()
  {
    startCoord = null;
    normalGhosts.Clear();
    desaturatedGhosts.Clear();

    Backbone.instance.gameUI.gameBar.Context(string.Empty);
    Backbone.instance.worldUI.SetBubblesInteractable(true);
    Backbone.instance.gameUI.buildWindow.stairsTool.isOn = false;
  }

  public override void OnSelectTool()
  {
    Backbone.instance.worldUI.SetBubblesInteractable(false);
  }
}
