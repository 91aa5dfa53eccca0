/*
 * Models a rectangular block of grid cells at one height as a node in a sector graph used for
 * coarse pathfinding. AddAdjacent records each neighbour's direction, connection type and
 * traversal cost. CalculateDistance and EstimateToDestination turn those costs into edge and
 * heuristic values, and IsPathable filters edges by connection type. GetBestCoord, GetClosestCoord
 * and the random pickers map a sector back to concrete cells. TurnCost is static, so one value is
 * shared by every sector.
 */
using System;
using System.Collections.Generic;
using CyneNex;
using UnityEngine;

public class Sector : IHasNeighbours<Sector>
{
  /// <summary>
  /// None has the same value (0) as Blocked, so unset fields such as rightConnection start as
  /// Blocked and the two names compare equal.
  /// </summary>
  public enum ConnectionType
  {
    Blocked,
    None = Blocked, // no connection recorded
    StaffOnly,
    PosOnly,
    NegOnly,
    Open
  }

  /// <summary>
  /// Vertical and Horizontal are masks of both senses and are used for axis tests.
  /// AddInfluenceDirection matches single senses only.
  /// </summary>
  [Flags]
  public enum Direction { None = 0, PosVertical = 1, PosHorizontal = 2, NegVertical = 4, NegHorizontal = 8, Vertical = PosVertical | NegVertical, Horizontal = PosHorizontal | NegHorizontal }

  /// <summary>
  /// Changing this affects both the edge cost and the heuristic for every sector.
  /// </summary>
  public static float TurnCost = 1;

  public string uid = null;

  /// <summary>
  /// Bounds are inclusive cell indices: left and right bound m (columns) and top and bottom bound n
  /// (rows), as the coordinate helpers read them.
  /// </summary>
  public int top = 0;
  public int left = 0;
  public int bottom = 0;
  public int right = 0;
  public int height;
  /// <summary>
  /// The value is this sector's own extent along the direction of travel, set by AddAdjacent.
  /// </summary>
  private Dictionary<Sector, float> distanceByAdjacentSector = new Dictionary<Sector, float>();
  public Dictionary<Sector, Direction> directionByAdjacentSector = new Dictionary<Sector, Direction>();
  public Dictionary<Sector, ConnectionType> connectionBySector = new Dictionary<Sector, ConnectionType>();
  private HashSet<Sector> adjacentSet = new HashSet<Sector>();
  /// <summary>
  /// Each neighbour holds 0 when added and 1 once AddInfluenceDirection matches its direction.
  /// </summary>
  private Dictionary<Sector, int> weightedAdjacents = new Dictionary<Sector, int>();
  public bool nonExplorable = false;
  public ConnectionType rightConnection;
  public int rightDeltaHeight = 0;
  public ConnectionType bottomConnection;
  public int bottomDeltaHeight = 0;
  public bool walkableByGuests { get; private set; }

  public Dictionary<Sector, int> adjacents
  {
    get { return weightedAdjacents; }
  }

  public HashSet<Sector> neighbours
  {
    get { return adjacentSet; }
  }

  /// <summary>
  /// Starts as a single cell with i as column and j as row.
  /// </summary>
  public Sector(int i, int j, int height)
  {
    this.left = i;
    this.right = i;
    this.top = j;
    this.bottom = j;
    this.height = height;
  }

  /// <summary>
  /// Call this once the bounds are final, because uid stays null until then. GetTopLeftBottomRight
  /// parses this exact comma order.
  /// </summary>
  public void Finish()
  {
    uid = top + "," + left + "," + bottom + "," + right + "," + height;
  }

  /// <summary>
  /// Makes at most five draws. If every draw is reserved or lies outside a non-null zone, it
  /// returns a default CoordHeight.
  /// </summary>
  public CoordHeight GetUnreservedRandomCoord(Model model, Zone zone)
  {
    var point = GetRandomCoord(model);
    int tries = 1;
    while (model.pathfinding.IsTargetCoordTaken(point) || (zone != null && !zone.ContainsCoord(point.coord)))
    {
      if (tries == 5)
        return new CoordHeight();
      point = GetRandomCoord(model);
      tries++;
    }

    return point;
  }

  /// <summary>
  /// Keeps the caller's row for horizontal travel, or the caller's column for vertical travel, as
  /// long as that row or column lies inside this sector.
  /// </summary>
  public CoordHeight GetUnreservedRandomCoordInLine(Model model, Zone zone, Coord currentCoord, Sector.Direction direction)
  {
    if (currentCoord == null)
      return new CoordHeight();

    // Stays default when neither axis test passes, for example horizontal travel from a row
    // outside top..bottom.
    var point = new CoordHeight();
    if (direction.ContainsFlag(Sector.Direction.Horizontal) && currentCoord.n <= bottom && currentCoord.n >= top)
    {
      point = GetRandomCoordWithN(model, currentCoord.n);
      int tries = 1;
      while (model.pathfinding.IsTargetCoordTaken(point) || (zone != null && !zone.ContainsCoord(point.coord)))
      {
        if (tries == 5)
          return new CoordHeight();
        point = GetRandomCoordWithN(model, currentCoord.n);
        tries++;
      }
    }
    else if (direction.ContainsFlag(Sector.Direction.Vertical) && currentCoord.m <= right && currentCoord.m >= left)
    {
      point = GetRandomCoordWithM(model, currentCoord.m);
      int tries = 1;
      while (model.pathfinding.IsTargetCoordTaken(point) || (zone != null && !zone.ContainsCoord(point.coord)))
      {
        if (tries == 5)
          return new CoordHeight();
        point = GetRandomCoordWithM(model, currentCoord.m);
        tries++;
      }
    }

    return point;
  }

  /// <summary>
  /// Given a 2D sector, randomly returns a valid m, n
  /// </summary>
  private CoordHeight GetRandomCoord(Model model)
  {
    return new CoordHeight(model.RandomRange(left, right + 1), model.RandomRange(top, bottom + 1), height);
  }

  private CoordHeight GetRandomCoordWithM(Model model, int m)
  {
    return new CoordHeight(m, model.RandomRange(top, bottom + 1), height);
  }

  private CoordHeight GetRandomCoordWithN(Model model, int n)
  {
    return new CoordHeight(model.RandomRange(left, right + 1), n, height);
  }

  public void AddAdjacent(Direction d, Sector s, ConnectionType type)
  {
    float distance = 0;
    //Use the vertical height of the current node if we are moving vertically, otherwise the horizontal width
    if (d.ContainsFlag(Direction.Vertical))
      distance = bottom - top + 1;
    else
      distance = right - left + 1;

    distanceByAdjacentSector[s] = distance;
    directionByAdjacentSector[s] = d;

    adjacentSet.Add(s);

    // Re-adding a neighbour also clears any influence weight it had.
    weightedAdjacents[s] = 0;
    this.connectionBySector[s] = type;
  }

  public static float CalculateDistance(Sector previous, Sector current, Sector next)
  {
    float turnCost = 0;

    // previous is null for the first step of a path. Otherwise current must be a recorded
    // neighbour of previous, or the dictionary lookup throws.
    if (previous != null && previous.directionByAdjacentSector[current] != current.directionByAdjacentSector[next])
      turnCost = TurnCost;

    // Example: if current spans columns 3..7 with a horizontal edge to next and previous entered
    // it vertically, the cost is 5 + TurnCost.
    return current.distanceByAdjacentSector[next] + turnCost;
  }

  public static float EstimateToDestination(Sector current, Sector dest)
  {
    // This is the column gap plus the row gap, each 0 when the spans overlap. Example: current
    // columns 0..4 and dest columns 10..12 give max(max(0, 6), -12) = 6.
    float distance = Mathf.Max(Mathf.Max(0, dest.left - current.right), current.left - dest.right) + Mathf.Max(Mathf.Max(0, dest.top - current.bottom), current.top - dest.bottom);

    //The diag ones need to have a cost added
    if (current.top != dest.top && current.left != dest.left)
        distance += TurnCost;

    return distance;
  }

  public static bool IsPathable(Sector fromSector, Sector destinationSector, PathFinding.Parameters parameters)
  {
    ConnectionType c;
    // A missing entry means the two sectors were never joined by AddAdjacent.
    if (!fromSector.connectionBySector.TryGetValue(destinationSector, out c))
    {
      Debug.LogWarning("No connection type listed for sector");
      return false;
    }

    // With AvoidStaffAreas set, StaffOnly edges are rejected, as are one-way edges used against
    // their sense, where the sense comes from IsPositiveFrom.
    if ((parameters & PathFinding.Parameters.AvoidStaffAreas) != 0)
    {
      var positive = destinationSector.IsPositiveFrom(fromSector);
      return !(fromSector.connectionBySector[destinationSector] == ConnectionType.StaffOnly
              || ((!positive) && fromSector.connectionBySector[destinationSector] == ConnectionType.PosOnly)
              || ((positive) && fromSector.connectionBySector[destinationSector] == ConnectionType.NegOnly));
    }
    else
    {
      // Without the flag, any recorded connection type passes.
      return true;
    }
  }

  internal Coord GetClosestCoord(Coord currentCoord)
  {
    var m = 0;
    var n = 0;

    // This clamps the coordinate into the rectangle. Example: left 5 and right 8 with m = 2 give
    // an offset of 3, so m becomes 5.
    if (this.left > currentCoord.m)
      m = this.left - currentCoord.m;
    else if (this.right < currentCoord.m)
      m = this.right - currentCoord.m;

    if (this.top > currentCoord.n)
      n = this.top - currentCoord.n;
    else if (this.bottom < currentCoord.n)
      n = this.bottom - currentCoord.n;

    return new Coord(m, n) + currentCoord;
  }

  /// <summary>
  /// Picks the waypoint in this sector for travel from currentSector to nextSector. When all three
  /// sectors share a left or top edge, it keeps the incoming column or row and uses the integer
  /// midpoint of the other axis, for example rows 2..5 give 3. Otherwise it picks the corner on the
  /// side the path turns toward.
  /// </summary>
  internal CoordHeight GetBestCoord(CoordHeight currentCoord, Sector currentSector, Sector nextSector)
  {
    if (this.left == currentSector.left && this.left == nextSector.left)
      return new CoordHeight(currentCoord.coord.m, (this.bottom + this.top) / 2, this.height);
    if (this.top == currentSector.top && this.top == nextSector.top)
      return new CoordHeight((this.left + this.right) / 2, currentCoord.coord.n, this.height);
    if (this.left == currentSector.left)
    {
      if (this.top > currentSector.top)
      {
        if (nextSector.left > this.left)
          return new CoordHeight(this.right, this.top, this.height);
        else
          return new CoordHeight(this.left, this.top, this.height);
      }
      else
      {
        if (nextSector.left > this.left)
          return new CoordHeight(this.right, this.bottom, this.height);
        else
          return new CoordHeight(this.left, this.bottom, this.height);
      }
    }
    else if (this.left > currentSector.left)
    {
      if (nextSector.top < this.top)
        return new CoordHeight(this.left, this.top, this.height);
      else
        return new CoordHeight(this.left, this.bottom, this.height);
    }
    else
    {
      if (nextSector.top < this.top)
        return new CoordHeight(this.right, this.top, this.height);
      else
        return new CoordHeight(this.right, this.bottom, this.height);
    }
  }

  /// <summary>
  /// The angle is in degrees: 0 matches PosHorizontal, 90 NegVertical, 180 NegHorizontal and 270
  /// PosVertical. Any other angle changes nothing, and weights already set to 1 are not cleared
  /// here.
  /// </summary>
  internal void AddInfluenceDirection(int angle)
  {
    foreach (Sector s in distanceByAdjacentSector.Keys)
    {
      var distance = distanceByAdjacentSector[s];
      var direction = directionByAdjacentSector[s];
      if (angle == 0)
      {
        if (direction.IsFlag(Sector.Direction.PosHorizontal))
          weightedAdjacents[s] = 1;

      }
      else if (angle == 90)
      {
        if (direction.IsFlag(Sector.Direction.NegVertical))
          weightedAdjacents[s] = 1;
      }
      else if (angle == 180)
      {
        if (direction.IsFlag(Sector.Direction.NegHorizontal))
          weightedAdjacents[s] = 1;
      }
      else if (angle == 270)
      {
        if (direction.IsFlag(Sector.Direction.PosVertical))
          weightedAdjacents[s] = 1;
      }
    }
  }

  public override string ToString()
  {
    return "({0},{1},{2})".Insert(left, top, height);
  }

  /// <summary>
  /// For a uid built by Finish, this yields top, left, bottom, right and height. int.Parse throws
  /// on any non-numeric part.
  /// </summary>
  public static int[] GetTopLeftBottomRight(string uid)
  {
    var coordS = uid.Split(',');
    var ret = new int[coordS.Length];
    for (int i = 0; i < coordS.Length; i++)
    {
      ret[i] = int.Parse(coordS[i]);
    }

    return ret;
  }

  internal Direction GetDirectionByAdjacentSector(Sector targetSector)
  {
    Direction direction;
    if(directionByAdjacentSector.TryGetValue(targetSector, out direction))
      return direction;

    // A sector that is not a recorded neighbour yields None.
    return Direction.None;
  }

  internal bool IsPositiveFrom(Sector currentSector)
  {
    // The sector counts as positive when it reaches further down or further right than
    // currentSector.
    return bottom > currentSector.bottom || right > currentSector.right;
  }
}
