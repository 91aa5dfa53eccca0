/*
 * Owns the walkability Grid and turns edits to it into an up-to-date SectorMap, then answers path,
 * line-of-walk, line-of-sight and height queries. Writes go through ResizeIfNecessary so the grid
 * grows to cover any coordinate touched. Some writes set gridHasChanged, and LateUpdate then
 * rebuilds the sector map on a worker thread from a cloned snapshot; the result is applied on the
 * model thread unless UpdateSectorMapImmediately has run in the meantime. GetPathBetween runs the
 * sector-level pathfinder and expands the sectors into coordinate waypoints. The line checks step
 * cell by cell, one axis at a time.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Timers;


public class PathFinding {
	private Model model;
	public Grid grid;
	public SectorMap sectorMap;

	/// <summary>
	/// Sector-level search; it uses the three Sector delegates for step cost, heuristic and
	/// passability, and receives the Parameters value on each FindPath call.
	/// </summary>
	public CyneNex.Pathfinder<Sector, Parameters> pathfinder = new CyneNex.Pathfinder<Sector, Parameters>(
		Sector.CalculateDistance,
		Sector.EstimateToDestination,
	    Sector.IsPathable);

	/// <summary>
	/// Maps each reserved coordinate-and-height to the one object holding it; a new reservation
	/// replaces the old holder.
	/// </summary>
	public Dictionary<CoordHeight, ObjectData> reservedTargetCoords = new Dictionary<CoordHeight, ObjectData>();

	/// <summary>
	/// Power-of-two values so that several options can be combined in one Parameters value.
	/// </summary>
	public enum Parameters {
        None = 0,
        AvoidStaffAreas = 1,
		RespectReservedCoords = 2,
		Interruptable = 4,
		FirstWithinRange = 8,
		moveNoBiomeDamage = 16
	}

	/// <summary>
	/// Set by some grid writes and cleared once a rebuild starts; changes made during a rebuild
	/// leave it true, so LateUpdate starts another rebuild after the current one finishes.
	/// </summary>
	bool gridHasChanged;
	bool sectorMapUpdateInProgress = false;
	/// <summary>
	/// Incremented by UpdateSectorMapImmediately; a background rebuild keeps its result only if
	/// this has not changed since it started.
	/// </summary>
	int sectorMapGeneration = 0;

	public PathFinding(Model model, int min, int max) {	
		// Starts with a small grid covering 0..1 in both axes; ResizeIfNecessary grows it on
		// demand.
		grid = Grid.Create(0, 0, 1, 1);
		this.model = model;
	}

	/// <summary>
	/// Allows at most one background rebuild at a time.
	/// </summary>
	public void LateUpdate () {					
		if (gridHasChanged && !sectorMapUpdateInProgress) {
			UpdateSectorMap();
			gridHasChanged = false;
		}		
	}	


	public bool IsWalkable(Coord coord) {		
		return IsWalkable(coord.m, coord.n);
	}

    /// <summary>
    /// Rounds x and z to the nearest cell; y is ignored.
    /// </summary>
    public bool IsWalkable(Vector3 position) {
        return IsWalkable(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));
	}

	/// <summary>
	/// Angle 0 tests the Z edge and any other angle the X edge. For non-staff, staff-only edges
	/// count as blocked, and ca.negative chooses which one-way flag applies; staff ignore both.
	/// </summary>
	public bool IsWalkableEdge(CoordAngle ca, int height, bool isStaff) {
		if (ca.angle == 0) {
			// Using Z 
			return !grid.IsBlockedEdgeZ(ca.coord.m, ca.coord.n, height, checkStaffOnly: !isStaff, checkSectorEdge: false, checkOneWayPositive: !isStaff && !ca.negative, checkOneWayNegative: !isStaff && ca.negative);
		}
		return !grid.IsBlockedEdgeX(ca.coord.m, ca.coord.n, height, checkStaffOnly: !isStaff, checkSectorEdge: false, checkOneWayPositive: !isStaff && !ca.negative, checkOneWayNegative: !isStaff && ca.negative);
	}

	public bool IsAnyWalkable(IEnumerable<CoordAngle> coords) {
		foreach (CoordAngle ca in coords) {
			if (IsWalkable(ca.coord.m, ca.coord.n)) {
				return true;
			}
		}
		return false;
	}

	public bool IsAnyWalkable(IEnumerable<Coord> coords) {
		foreach (Coord c in coords) {
			if (IsWalkable(c.m, c.n)) {
				return true;
			}
		}
		return false;
	}

	public bool IsWalkable(int m, int n) {
		return grid.IsWalkable(m, n);
	}

	internal Sector GetSectorForCoord(Coord coord, int height) {
		if (sectorMap != null && coord != null) {
			return sectorMap.GetSectorForCoord(coord, height);
		}
		return null;
	}

	/// <summary>
	/// Grows the grid to the union of the current required bounds and c; Grid.Create copies the old
	/// cells into the new array.
	/// </summary>
	private void ResizeIfNecessary(Coord c) {
		if (!grid.IsCoordInGrid(c)) {
			int minm = Mathf.Min(c.m, grid.minM);
			int minn = Mathf.Min(c.n, grid.minN);
			int maxm = Mathf.Max(c.m, grid.maxM);
			int maxn = Mathf.Max(c.n, grid.maxN);
			grid = Grid.Create(minm, minn, maxm, maxn, grid);
		}
	}

	public void SetWalkwable(Coord c, bool walkable) {
		ResizeIfNecessary(c);
		if (walkable) {
			// 0x100 is the same bit SetHeights uses for height 0.
			grid.SetFlag(c, 0x0000000000000100UL);			
		}
		else {
			grid.RemoveFlag(c, 0x0000000000000100UL);
		}
		gridHasChanged = true;
	}



    /// <summary>
    /// Unlike SetWalkwable and SetEdgeWalkwable, this method, RemoveFlag and SetNotExplorable leave
    /// gridHasChanged alone, so the sector map only picks up their changes at the next rebuild
    /// triggered elsewhere.
    /// </summary>
    public void SetFlag(Coord c, ulong flag)
    {
        ResizeIfNecessary(c);
        grid.SetFlag(c, flag);
    }

	public void RemoveFlag(Coord c, ulong flag)
	{
		ResizeIfNecessary(c);
		grid.RemoveFlag(c, flag);
	}

	public void SetNotExplorable(Coord c)
	{
		ResizeIfNecessary(c);
		grid.SetFlag(c, 0x0000000000000002UL);
	}

	/// <summary>
	/// Angle 90 uses the X-edge pair of flags and any other angle the Z-edge pair. After this call
	/// at most one flag of the pair is set: the blocked flag, the staff-only flag, or neither when
	/// the edge is fully open.
	/// </summary>
	public void SetEdgeWalkwable(CoordAngle c, bool walkable, bool staffOnly) {		
		ResizeIfNecessary(c.coord);
		if (!walkable) {
			grid.SetFlag(c.coord, (c.angle == 90) ? 0x0000000000800000UL : 0x0000000001000000UL);
			grid.RemoveFlag(c.coord, (c.angle == 90) ? 0x0000000000080000UL : 0x0000000000100000UL);
		}
		else {
			if (staffOnly) {
				grid.RemoveFlag(c.coord, (c.angle == 90) ? 0x0000000000800000UL : 0x0000000001000000UL);
				grid.SetFlag(c.coord, (c.angle == 90) ? 0x0000000000080000UL : 0x0000000000100000UL);
			}
			else {
				grid.RemoveFlag(c.coord, (c.angle == 90) ? 0x0000000000800000UL : 0x0000000001000000UL);
				grid.RemoveFlag(c.coord, (c.angle == 90) ? 0x0000000000080000UL : 0x0000000000100000UL);
			}
		}
		gridHasChanged = true;
	}

	public void UpdateSectorMapImmediately()
	{
		 // Bumping the generation makes any background rebuild still running throw away its
		 // result, so it cannot overwrite this newer map.
		 sectorMapGeneration++;
		 sectorMap = new SectorMap(grid.Clone());
		 gridHasChanged = false;
	}





	/// <summary>
	/// The heavy SectorMap construction runs on a worker thread; every change to this object's
	/// state is sent back through ModelThread.Do.
	/// </summary>
	private void UpdateSectorMap() {
        Debug.Log("sectorMapUpdateInProgress = true;");
		sectorMapUpdateInProgress = true;
		// The worker builds from a snapshot, so grid writes made while it runs cannot affect the
		// build.
		Grid copy = grid.Clone();
		int generation = sectorMapGeneration;

		Debug.Log("Sector map update started on tick number: " + ModelThread.model.tickNumber);

		SingletonPrefab<Backbone>.instance.workerThreadManager.AddUnmanagedJob(() => {
			SectorMap newSectorMap;
			try {
				newSectorMap = new SectorMap(copy);
			}
			catch (Exception e) {
				Debug.LogError("Sector map update failed. Will retry next time it is updated. Original error: " + e + "\nStack trace: " + e.StackTrace);
								
				// On failure only the in-progress flag is reset and the current sectorMap is kept;
				// gridHasChanged stays false, so the next grid change triggers the retry.
				ModelThread.Do(() => {
                    Debug.Log("sectorMapUpdateInProgress = false;");
                    sectorMapUpdateInProgress = false;
					Debug.Log("Sector map update failed on tick number: " + ModelThread.model.tickNumber + ". Original map still being used");
				});
				return;
			}

			ModelThread.Do(() => {
				// A stale result is dropped, but objects and tasking are still notified below.
				if (generation == sectorMapGeneration) {
					sectorMap = newSectorMap;
				}
				Debug.Log("sectorMapUpdateInProgress = false;");
				sectorMapUpdateInProgress = false;
				Debug.Log("Sector map update finished on tick number: " + ModelThread.model.tickNumber);

				foreach (var o in model.objects) {
					o.Do(Events.SectorMapUpdated);
				}

				model.tasking.UpdateTaskAccessibility();
			});
		});
	}

	public bool IsTargetCoordTaken(CoordHeight c) {
		return reservedTargetCoords.ContainsKey(c);
	}
    public bool IsTargetCoordTakenNotByMe(CoordHeight c, ObjectData o)
    {
        ObjectData owner;
        return reservedTargetCoords.TryGetValue(c, out owner) && owner != o;
    }

    /// <summary>
    /// If the coordinate is already held, the previous holder's currentlyReservedCoord is reset
    /// before o takes over.
    /// </summary>
    public void ReserveTargetCoord(CoordHeight c, ObjectData o) {
		if (reservedTargetCoords.ContainsKey(c)) {
            reservedTargetCoords[c].free.move.currentlyReservedCoord = default(CoordHeight);
			ObjectData blockerAtReservedTarget = model.GetImmobileObjectAtCoord(c.coord, 0);
            if(blockerAtReservedTarget != null) {
                EntranceData blockerAtReservedTargetEntrance = blockerAtReservedTarget.entrance;
            }
		}
		reservedTargetCoords[c] = o;
	}

	/// <summary>
	/// Removes the reservation whatever object holds it; o is not compared.
	/// </summary>
	public void UnreserveTargetCoord(CoordHeight c, ObjectData o) {
		reservedTargetCoords.Remove(c);
	}

	// start.height and dest.height 99 means any height
	public CoordPath GetPathBetween(Coord start, int startHeight, Coord destination, int destHeight, Parameters parameters, int maxDistance) {
		// Returns null when the destination cell is not walkable, either coordinate has no sector,
		// or the sector search finds no path.
		if (!IsWalkable(destination)) {
			return null;
		}

        // Start is resolved first, against the raw destHeight; dest is then resolved against the
        // resolved startHeight. A 99 on both sides therefore gives start the open height closest
        // to 0, and dest the open height closest to start.
        startHeight = CheckSpecialHeightCodes(start.m, start.n, startHeight, destHeight);
        destHeight = CheckSpecialHeightCodes(destination.m, destination.n, destHeight, startHeight);

        Sector destSector = GetSectorForCoord(destination, destHeight);
		Sector startSector = GetSectorForCoord(start, startHeight);
		if (startSector == null || destSector == null) {
			return null;
		}

		var path = pathfinder.FindPath(startSector, destSector, parameters, maxDistance, false);
		if (path == null) {
			return null;
		}
		
		var finalPath = new CoordPath();
		CoordHeight target = new CoordHeight(start, startHeight);
		finalPath.SetStartingCoord(target);
		CoordHeight previousTarget = target;
		// Sectors are popped in order. For A, B, C: currentSector = A, previousSector = B, and the
		// loop with nextSector = C adds B.GetBestCoord(start, A, C). With one or two sectors, only
		// the start and destination are added.
		Sector currentSector = path.Pop();
		if (path.Count > 0) {
			Sector previousSector = path.Pop();
			foreach (Sector nextSector in path) {
				CoordHeight closestStart = previousSector.GetBestCoord(previousTarget, currentSector, nextSector);
				finalPath.Enqueue(closestStart);
				previousTarget = closestStart;
				currentSector = previousSector;
				previousSector = nextSector;
			}
		}
		finalPath.Enqueue(new CoordHeight(destination, destHeight));
		
		return finalPath;
	}

	/// <summary>
	/// Only the value 99 is special: it becomes the open height closest to closeHeight, or closest
	/// to 0 if closeHeight is also 99.
	/// </summary>
	public int CheckSpecialHeightCodes(int m, int n, int inHeight, int closeHeight) {
		if (inHeight == 99) {
            return model.pathfinding.GetClosestHeight(m, n, closeHeight == 99 ? 0 : closeHeight);
		} else {
			return inHeight;
		}
    }

	/// <summary>
	/// Walks the Bresenham line from a to b, moving one axis per step so that a diagonal crosses an
	/// X edge and a Z edge separately. It checks edge flags and follows height changes between
	/// cells, but tests walkability only at the start cell.
	/// </summary>
	public bool IsWalkableBetweenCoords(CoordHeight a, CoordHeight b, bool isStaff, bool debug = false) {
		int dx = Mathf.Abs(b.coord.m - a.coord.m);
		int dy = -Mathf.Abs(b.coord.n - a.coord.n);
        int sx = a.coord.m < b.coord.m ? 1 : -1;
        int sy = a.coord.n < b.coord.n ? 1 : -1;
        // Example a = (0, 0), b = (2, 1): dx = 2, dy = -1, err = 1. Step 1 moves m (3 > 0), step 2
        // moves n (1 is not > 2), step 3 moves m, ending at (2, 1).
        int err = dx + dy;

        int m = a.coord.m;
        int n = a.coord.n;
		int heightLevel = a.height;

        if (!IsWalkable(m, n)) {
			return false;
		}

        while (m != b.coord.m || n != b.coord.n) {
			if (2 * err - dy > dx - 2 * err) {
				err += dy;
				m += sx;
				// Check east edge if pos, west edge if neg
				if (sx > 0 && grid.IsBlockedEdgeX(m - 1, n, heightLevel, checkStaffOnly: !isStaff, checkSectorEdge: false, checkOneWayPositive: false, checkOneWayNegative: !isStaff)
				|| sx < 0 && grid.IsBlockedEdgeX(m, n, heightLevel, checkStaffOnly: !isStaff, checkSectorEdge: false, checkOneWayPositive: !isStaff, checkOneWayNegative: false)) {
					return false;
				}
			} else {
				err += dx;
				n += sy;
				// Check north edge if pos, south edge if neg
				if (sy > 0 && grid.IsBlockedEdgeZ(m, n - 1, heightLevel, checkStaffOnly: !isStaff, checkSectorEdge: false, checkOneWayPositive: false, checkOneWayNegative: !isStaff)
				|| sy < 0 && grid.IsBlockedEdgeZ(m, n, heightLevel, checkStaffOnly: !isStaff, checkSectorEdge: false, checkOneWayPositive: !isStaff, checkOneWayNegative: false)) {
					return false;
				}
			}

			// Follows the height level into the new cell; if IsAdjacentHeight finds no open height
			// within reach, the walk fails.
			int adjHeightDif = GetAdjacentHeightLevelDif(m, n, heightLevel);
			if (adjHeightDif != -99) {
				heightLevel += adjHeightDif;
			}else {
				return false;
			}
	    }

		return true;
	}



	/// <summary>
	/// Same stepping as IsWalkableBetweenCoords, but it blocks on immobile objects instead of grid
	/// flags. thisObject never blocks its own view, edges are judged by the access code, and only
	/// cells strictly between a and b are checked for line-of-sight blockers.
	/// </summary>
	public bool IsViewableBetweenCoords(Coord a, Coord b, char code, ObjectData thisObject, bool debug = false) {
		int dx = Mathf.Abs(b.m - a.m);
		int dy = -Mathf.Abs(b.n - a.n);
		int sx = a.m < b.m ? 1 : -1;
		int sy = a.n < b.n ? 1 : -1;
		int err = dx + dy;

		int m = a.m;
		int n = a.n;

		while (m != b.m || n != b.n) {
			if (2 * err - dy > dx - 2 * err) {
				err += dy;
				m += sx;
				// Check east edge if pos, west edge if neg
				if (sx > 0 && IsEdgeBlocked(new CoordAngle(m - 1, n, 90), thisObject, code)
					|| sx < 0 && IsEdgeBlocked(new CoordAngle(m, n, 90), thisObject, code)) {
					return false;
				}
			}
			else {
				err += dx;
				n += sy;
				// Check north edge if pos, south edge if neg
				if (sy > 0 && IsEdgeBlocked(new CoordAngle(m, n - 1, 0), thisObject, code)
					|| sy < 0 && IsEdgeBlocked(new CoordAngle(m, n, 0), thisObject, code)) {
					return false;
				}
			}

			if (m != b.m || n != b.n) {
				var obj = model.GetImmobileObjectAtCoord(new Coord(m, n), 0);
				if (obj != null && thisObject != obj && obj.immobile.BlocksLOS()) {
					return false;
				}
			}
		}

		return true;
	}

	private bool IsEdgeBlocked(CoordAngle ca, ObjectData thisObject, char code) {
		var obj = model.GetImmobileObjectAtEdge(ca, 0);
		// An edge blocks only if an object sits there, it is not thisObject, and it refuses
		// passage for this code.
		return obj != null && thisObject != obj && !obj.immobile.IsAllowsAccessThroughEdge(code);
	}


	/// <summary>
	/// OpenHeights and CloseHeights neither resize the grid nor set gridHasChanged.
	/// </summary>
	internal void OpenHeights(Coord coord, int[] heights, bool ignoreZero) {
		grid.SetHeights(coord.m, coord.n, heights, open: true, ignoreZero: ignoreZero);
	}

	internal void CloseHeights(Coord coord, int[] heights, bool ignoreZero) {
		grid.SetHeights(coord.m, coord.n, heights, open: false, ignoreZero: ignoreZero);
	}

	internal int GetLowestHeight(int m, int n) {
        return grid.GetLowestHeight(m, n);
	}

	internal int GetNextLowestHeight(int m, int n, int startHeight) {
		return grid.GetNextLowestHeight(m, n, startHeight);
	}

	private int GetClosestHeight(int m, int n, int startHeight) {
        return grid.GetClosestHeight(m, n, startHeight);
	}

	/// <summary>
	/// Falls back to the cell's lowest open height, which is 0 if none is open, when no height is
	/// within reach of heightLevel.
	/// </summary>
	internal int GetNearestHeightLevel(int m, int n, int heightLevel) {
		ulong heightFlag = SectorMap.ConvertHeightToHeightFlag(heightLevel);
		var adjHeightLevel = grid.IsAdjacentHeight(m, n, heightFlag);
		return adjHeightLevel != -99 ? heightLevel + adjHeightLevel : grid.GetLowestHeight(m, n);
	}

	internal int GetAdjacentHeightLevelDif(int m, int n, int heightLevel) {
		ulong heightFlag = SectorMap.ConvertHeightToHeightFlag(heightLevel);
		int adjDifference = grid.IsAdjacentHeight(m, n, heightFlag);
		return adjDifference != -99 ? adjDifference : -99;
	}

	internal bool IsHeightOpen(int m, int n, int heightlevel) {
		return grid.IsHeightOpen(m, n, heightlevel);
	}

	/// <summary>
	/// Converts a world height to a level at 0.35 per level, for example 1.05 gives level 3. An
	/// even level returns level * 0.35 directly.
	/// </summary>
	internal float GetNearestHeight(float x, float z, float currentHeight) {
		int m = Mathf.RoundToInt(x);
		int n = Mathf.RoundToInt(z);
		int currentHeightLevel = Mathf.RoundToInt(currentHeight / 0.35f);
		int heightLevel = GetNearestHeightLevel(m, n, currentHeightLevel);

		// For an odd level, the nearest levels of the four cells around (x, z) are turned into
		// heights and passed with the fractional offsets to Utility.Bilerp.
		if (heightLevel.IsOdd()) {
			int lowX = Mathf.FloorToInt(x);
			int highX = lowX + 1;
			int lowZ = Mathf.FloorToInt(z);
			int highZ = lowZ + 1;

			int lowXlowZ = GetNearestHeightLevel(lowX, lowZ, currentHeightLevel);
			int highXlowZ = GetNearestHeightLevel(highX, lowZ, currentHeightLevel);
			int lowXhighZ = GetNearestHeightLevel(lowX, highZ, currentHeightLevel);
			int highXhighZ = GetNearestHeightLevel(highX, highZ, currentHeightLevel);

			float height_lowXlowZ = lowXlowZ * 0.35f + AddUndergroundStairBoost(lowXlowZ);
			float height_highXlowZ = highXlowZ * 0.35f + AddUndergroundStairBoost(highXlowZ);
			float height_lowXhighZ = lowXhighZ * 0.35f + AddUndergroundStairBoost(lowXhighZ);
			float height_highXhighZ = highXhighZ * 0.35f + AddUndergroundStairBoost(highXhighZ);

			return Utility.Bilerp(
				height_lowXlowZ,
				height_highXlowZ,
				height_lowXhighZ,
				height_highXhighZ,
				x - lowX, z - lowZ);
		}
		else {
			return heightLevel * 0.35f;
		}
	}

	/// <summary>
	/// Adds 0.1 only for negative odd levels: for example -3 gives -1.05 + 0.1 = -0.95 before
	/// interpolation.
	/// </summary>
	float AddUndergroundStairBoost(int heightLevel) {
	    if(heightLevel < 0  && heightLevel.IsOdd()) {
            return 0.1f;            
	    }
	    else {
	        return 0;
	    }	
	}
}
