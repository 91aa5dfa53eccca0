/*
 * Lets the player drag out a straight line of raised platforms on floor tiles, shows them as
 * ghosts and then builds them. Hover and drag events feed DoHighlight, which checks buildability
 * on the model thread and draws ghosts on the render thread. A left press records startCoord, and
 * the left click commits the line through CreatePlatforms. The shared height field sets both the
 * ghost elevation and the built extensions. It is guessed from neighbours while a single tile is
 * hovered, and the scroll wheel or rotate keys change it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class PlatformTool : MouseTool
{
  public static int CostOfPlatforming = 5;

  private static PlatformTool _instance;
  /// <summary>
  /// Created on first access; the private constructor makes every caller share this one instance
  /// and its drag state.
  /// </summary>
  public static PlatformTool instance
  {
    get
    {
      if (_instance == null)
      {
        _instance = new PlatformTool();
      }

      return _instance;
    }
  }

  private static string PLATFORM_TOOL = "PLATFORM_TOOL";
  /// <summary>
  /// Largest distance, in tiles along each axis, that a dragged line may reach from its start
  /// point.
  /// </summary>
  private const int maxSize = 25;
  /// <summary>
  /// Upper bound for height; StairsTool also uses it to cut its runs short.
  /// </summary>
  public const int maxHeight = 4;
  /// <summary>
  /// World height of one extension piece; a platform with height h is drawn at h times this.
  /// </summary>
  public const float PlatformExtensionHeight = 0.7f;

  /// <summary>
  /// Set on a left press and cleared on commit or right click; non-null means a line is being
  /// dragged.
  /// </summary>
  private Coord startCoord;
  private int height;
  /// <summary>
  /// Height is recalculated only when the hovered single tile changes, so a manual adjustment lasts
  /// until the cursor moves.
  /// </summary>
  private Coord lastCoord;

  private VOManager normalGhosts = new VOManager(desaturated: false);
  private VOManager desaturatedGhosts = new VOManager(desaturated: true);

  private PlatformTool() { }

  public override void WhileHovering(Vector2 mousePos)
  {
    // Height keys are read before highlighting so a change shows in the same frame.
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
      AscertainHighlightsAtCoords(Coord.BetweenLine(startCoord, GetClampedEndCoord(mousePos)));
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
      // A right click during a drag only cancels the line and redraws the single-tile preview; a
      // right click with no pending line leaves the tool.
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
      // A click with no recorded press, such as after a right-click cancel, builds nothing.
      if (startCoord == null) return;

      var coords = Coord.BetweenLine(startCoord, GetClampedEndCoord(eventData.position));

      CreatePlatforms(coords);
      startCoord = null;
    }
  }

  void CreatePlatforms(ICollection<Coord> coords)
  {
    ModelThread.Do(delegate {
      var spec = Backbone.instance.store.allObjectSpecs["platform"];

      // Validation is all-or-nothing: one unbuildable tile aborts the whole line before the funds
      // check or any placement.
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
      
      // Needed funds are the platform cost times the tile count, e.g. 5 per platform over 4 tiles
      // needs 20.
      if (!ModelThread.model.playerData.resources.HasMoney(ModelThread.model.costData.GetCost("platform") * coords.Count))
      {
        RenderThread.Do(delegate {
          Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
        });

        return;
      }

      foreach (var coord in coords)
      {
        ModelThread.model.CreatePlaceableAtCoord(coord, spec);

        var obj = ModelThread.model.GetImmobileObjectAtCoord(coord);
        if (obj != null && obj.platform != null)
        {
          // Extensions use the height field as it reads when this job runs on the model thread.
          obj.platform.SetExtensions(height);
        }
      }
    });
  }

  private Coord GetClampedEndCoord(Vector2 position)
  {
    var endCoord = GetCoordForMousePos(position);
    // Requires startCoord; each axis is clamped on its own, so a start of (10,10) with the cursor
    // at (50,3) gives (35,3).
    endCoord.m = Mathf.Clamp(endCoord.m, startCoord.m - maxSize, startCoord.m + maxSize);
    endCoord.n = Mathf.Clamp(endCoord.n, startCoord.n - maxSize, startCoord.n + maxSize);
    return endCoord;
  }

  private void AscertainHighlightsAtCoords(List<Coord> coords)
  {
    ModelThread.Do(PLATFORM_TOOL, delegate {
      var spec = Backbone.instance.store.allObjectSpecs["platform"];

      bool valid = true;
      foreach (var coord in coords)
      {
        if (!IsBuildable(coord, spec))
        {
          valid = false;
          break;
        }
      }

      RenderThread.Do(PLATFORM_TOOL, delegate {
        DrawWallHighlightsAtCoords(coords, valid);
      });
    });
  }

  bool IsBuildable(Coord c, ObjectSpec spec)
  {
    return ModelThread.model.IsFloor(c) &&
      ModelThread.model.IsPlaceValid(c, spec).valid;
  }

  private void DrawWallHighlightsAtCoords(List<Coord> allCoords, bool valid)
  {
    if (Backbone.instance.control.currentTool != instance) return;

    // Only a single-tile hover resets height from the surroundings; a dragged line uses the
    // current height for every tile.
    if (allCoords.Count == 1 && allCoords[0] != lastCoord)
    {
      lastCoord = allCoords[0];
      height = CalculateHeight(lastCoord);
    }

    var platformSpec = Backbone.instance.store.allObjectSpecs["platform"];
    var extensionSpec = Backbone.instance.store.allObjectSpecs["platform_extension"];

    VOManager handler = valid ? normalGhosts : desaturatedGhosts;

    foreach (var coord in allCoords)
    {
      // For height 3, the extension ghosts sit at 0, 0.7 and 1.4 and the platform ghost at 2.1.
      var vo = handler.PlaceVO(platformSpec, coord);
      var mesh = vo.GetMesh();
      mesh.transform.position = mesh.transform.position.WithY(height * PlatformExtensionHeight);

      for (var i = 0; i < height; i++)
      {
        var myVo = handler.PlaceVO(extensionSpec, coord);
        myVo.SetPosition(myVo.position.WithY(i * PlatformExtensionHeight), true);
      }
    }

    if (valid)
    {
      Backbone.instance.gameUI.gameBar.Context(SS.Get("platforming",
        Utility.GetMoneyString(ModelThread.model.costData.GetCost("platform")),
        allCoords.Count,
        Utility.GetMoneyString(ModelThread.model.costData.GetCost("platform") * allCoords.Count)));
    }

    // Both managers are finished on every pass, not only the one used.
    normalGhosts.Finish();
    desaturatedGhosts.Finish();
  }

  int CalculateHeight(Coord coord)
  {
    var maxHeight = 0;

    foreach (var c in coord.NonDiagonalAdjacents())
    {
      var data = ModelThread.model.GetImmobileObjectAtCoord(c);
      if (data == null) continue;

      // A neighbour whose map marks this tile with code 'c' raises the result, e.g. access height
      // 6 gives 6/2-1 = 2. The other branches apply only while nothing has been found yet.
      if (data.map != null && data.map.IsCoordAnyOfTheseCodes(coord, 'c'))
      {
        maxHeight = Mathf.Max(maxHeight, data.Get<int>(Events.GetAccessHeight) / 2 - 1);
      }
      else if (maxHeight == 0 && data.platform != null)
      {
        // An adjacent platform gives its extension count, or one less if this tile is its
        // down-stairs side; 3 extensions then give 2.
        if (data.platform.IsDownStairs(coord))
        {
          maxHeight = data.platform.nExtensions - 1;
        }
        else
        {
          maxHeight = data.platform.nExtensions;
        }
      }
      else if (maxHeight == 0 && ModelThread.model.GetLowestHeightLevel(c) > 0)
      {
        // A raised neighbour level is halved and reduced by one, e.g. level 4 gives 1, while level
        // 1 gives -1.
        maxHeight = ModelThread.model.GetLowestHeightLevel(c) / 2 - 1;
      }
    }

    // Negative results become 0.
    return Mathf.Max(0, maxHeight);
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

    // Scroll up raises and scroll down lowers height by one, within 0 to maxHeight.
    if (eventData.scrollDelta.y > 0)
    {
      PlaceTool.instance.PlayRotateSound();
      height = Mathf.Clamp(height + 1, 0, maxHeight);
    }
    else if (eventData.scrollDelta.y < 0)
    {
      PlaceTool.instance.PlayRotateSound();
      height = Mathf.Clamp(height - 1, 0, maxHeight);
    }
  }

  void DoRotation()
  {
    // Anticlockwise raises height and clockwise lowers it.
    if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_ANTICLOCKWISE))
    {
      PlaceTool.instance.PlayRotateSound();
      height = Mathf.Clamp(height + 1, 0, maxHeight);
    }
    else if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_CLOCKWISE))
    {
      PlaceTool.instance.PlayRotateSound();
      height = Mathf.Clamp(height - 1, 0, maxHeight);
    }
  }

  public override void OnDeselectTool()
  {
    // Drops the pending line and all ghosts, clears the cost text and unchecks the toolbar toggle.
    startCoord = null;
    normalGhosts.Clear();
    desaturatedGhosts.Clear();

    Backbone.instance.gameUI.gameBar.Context(string.Empty);
    Backbone.instance.worldUI.SetBubblesInteractable(true);
    Backbone.instance.gameUI.buildWindow.platformTool.isOn = false;
  }

  public override void OnSelectTool()
  {
    Backbone.instance.worldUI.SetBubblesInteractable(false);
  }
}
