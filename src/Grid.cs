/*
 * Stores per-cell ulong bit flags for a rectangular, power-of-two-sized area of integer (m, n)
 * coordinates, and answers flag, edge and height queries on it. Create allocates the array,
 * centres the requested range inside it and copies cells from an older grid; Clone makes an
 * independent snapshot. Every read and write subtracts minCoord to turn a world coordinate into an
 * array index. Reads outside the array report "no flag" or height 0 rather than throwing, while
 * SetHeights and GetRawValue do throw. Heights -6 to 10 are kept as single bits, 4UL << (height +
 * 6), and the height helpers scan those bits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Grid
{
    /// <summary>
    /// When true, Create logs the requested range, the padding and the area the new array really
    /// covers.
    /// </summary>
    public static bool DebugResize = false;
    /// <summary>
    /// One ulong per cell, indexed by [m - minCoord.m, n - minCoord.n].
    /// </summary>
    private ulong[,] bitArray;
    /// <summary>
    /// World coordinate that bitArray[0, 0] stands for; it can lie below minM/minN because of the
    /// centring padding.
    /// </summary>
    public Coord minCoord;
    /// <summary>
    /// minM..maxN are the bounds a caller needs covered: the range passed to Create, widened by
    /// UpdateRequiredBounds on writes. They can be smaller than the array's real coverage and are
    /// what PathFinding.ResizeIfNecessary grows from.
    /// </summary>
    public int minM;
    public int minN;
    public int maxM;
    public int maxN;

    private Grid(ulong[,] byteArray) {
        bitArray = byteArray;
    }

	/// <summary>
	/// Array.Clone on a ulong array copies the values, so later writes to this grid do not show up
	/// in the clone.
	/// </summary>
	public Grid Clone() {
		return new Grid(bitArray.Clone() as ulong[,]) {
			minM = minM,
			minN = minN,
			maxM = maxM,
			maxN = maxN,
			minCoord = minCoord
		};
	}

    /// <summary>
    /// Builds a grid that covers minM..maxN and, if gridToCopy is given, carries over every old
    /// cell that still falls inside the new array; cells with no old counterpart start as 0.
    /// </summary>
    public static Grid Create(int minM, int minN, int maxM, int maxN, Grid gridToCopy = null) {
        int xWidth = (maxM + 1) - minM;
        int yWidth = (maxN + 1) - minN;

        int dx = Utility.RoundToNearestPowerOfTwo(xWidth);
        int dy = Utility.RoundToNearestPowerOfTwo(yWidth);

        ulong[,] bitArray = new ulong[dx, dy];
        Grid result = new Grid(bitArray);



        // Centres the requested range in the array: for example a width of 5 placed in 8 columns
        // gives xSpace = (8 - 5) / 2 = 1, so minCoord.m = minM - 1 and one spare column sits below
        // minM.
        int xSpace = (dx - xWidth) / 2;
        int ySpace = (dy - yWidth) / 2;

        result.minCoord = new Coord(minM - xSpace, minN - ySpace);

        if (DebugResize) {
            Debug.Log("New pathfinding grid needs to cover: {0},{1} to {2},{3}".Insert(minM, minN, maxM, maxN));
            Debug.Log("dX = " + dx);
            Debug.Log("dY = " + dy);
            Debug.Log("xSpace = " + xSpace);
            Debug.Log("ySpace = " + ySpace);
            Debug.Log("p.minCoord = " + result.minCoord);

            Debug.Log("New grid covers: {0},{1} to {2},{3}".Insert(result.minCoord.m, result.minCoord.n, result.minCoord.m + dx - 1, result.minCoord.n + dy - 1));
        }
        
        // Cells are matched by world coordinate, not by index: with old minCoord.m = 0 and new
        // minCoord.m = -4, xdiff = 4 and new column i = 4 reads old column 0.
        if(gridToCopy != null) {
            ulong[,] gridToCopyBitArray = gridToCopy.GetBitArray();
            int xdiff = gridToCopy.minCoord.m - result.minCoord.m;
            int ydiff = gridToCopy.minCoord.n - result.minCoord.n;
            for (int i = 0; i < bitArray.GetLength(0); i++) {
                for (int j = 0; j < bitArray.GetLength(1); j++) {
                    int x = i - xdiff;
                    int y = j - ydiff;
                    // Only copies when (x, y) is a valid index in the old array; new cells outside
                    // it keep their default 0.
                    if (x >= 0 && y >= 0 && gridToCopyBitArray.GetLength(0) > x && gridToCopyBitArray.GetLength(1) > y) {
                        try {
                            bitArray[i, j] = gridToCopyBitArray[x, y];   
                        }
                        catch (Exception e) {
                            Debug.Log("Index goes out of bounds with values i = " + i + ", j = " + j);
                            throw e;
                        }
                    } 
                }
            }
         }
        
        // The required bounds stay exactly as requested, not the padded extent.
        result.minM = minM;
        result.minN = minN;
        result.maxM = maxM;
        result.maxN = maxN;

        return result;
    }

    public ulong[,] GetBitArray() {
        return bitArray;
    }

    /// <summary>
    /// The mask spans bits 2 to 18, the same positions SetHeights uses for heights -6 to 10.
    /// </summary>
    public bool IsWalkable(int m, int n) {
        return ContainsFlag(m, n, 0x000000000007FFFCUL);
    }

    /// <summary>
    /// Picks the set of X-edge flags for the given height level and tests it on the cell;
    /// out-of-grid cells report not blocked.
    /// </summary>
    public bool IsBlockedEdgeX(int m, int n, int height, bool checkStaffOnly = false, bool checkSectorEdge = false, bool checkOneWayPositive = false, bool checkOneWayNegative = false) {
        ulong heightFlags;
        // Heights of 6 or more and of -5 or less use their own flag sets, where only
        // checkSectorEdge can add a bit; staff-only and one-way options apply only in the middle
        // band.
        if(height >= 6) {
            heightFlags = 0x0000000060000000UL;
            if(checkSectorEdge) {
                heightFlags = heightFlags | 0x0000000000200000UL;
            }
        }else if(height <= -5) {
            heightFlags = 0x0000000600000000UL;
            if(checkSectorEdge) {
                heightFlags = heightFlags | 0x0000000000200000UL;
            }
        }else {
            // Use all (regular) flags
            heightFlags = 0x0000000006800000UL;
            if(checkStaffOnly) {
                heightFlags = heightFlags | 0x0000000000080000UL;
            }
            if(checkSectorEdge) {
                heightFlags = heightFlags | 0x0000000000200000UL;
            }
            if(checkOneWayPositive) {
                heightFlags = heightFlags | 0x0000002000000000UL;
            }
            if(checkOneWayNegative) {
                heightFlags = heightFlags | 0x0000004000000000UL;
            }
            
        }
        return ContainsFlag(m, n, heightFlags);
    }

    /// <summary>
    /// Z-edge counterpart of IsBlockedEdgeX, with the same three height bands and optional bits.
    /// </summary>
    public bool IsBlockedEdgeZ(int m, int n, int height, bool checkStaffOnly = false, bool checkSectorEdge = false, bool checkOneWayPositive = false, bool checkOneWayNegative = false) {
        ulong heightFlags;
        if(height >= 6) {
            heightFlags = 0x0000000180000000UL;
            if(checkSectorEdge) {
                heightFlags = heightFlags | 0x0000000000400000UL;
            }
        }else if(height <= -5) {
            heightFlags = 0x0000001800000000UL;
            if(checkSectorEdge) {
                heightFlags = heightFlags | 0x0000000000400000UL;
            }
        }else {
            // Use all (regular) flags
            heightFlags = 0x0000000019000000UL;
            if(checkStaffOnly) {
                heightFlags = heightFlags | 0x0000000000100000UL;
            }
            if(checkSectorEdge) {
                heightFlags = heightFlags | 0x0000000000400000UL;
            }
            if(checkOneWayPositive) {
                heightFlags = heightFlags | 0x0000008000000000UL;
            }
            if(checkOneWayNegative) {
                heightFlags = heightFlags | 0x0000010000000000UL;
            }
        }




        return ContainsFlag(m, n, heightFlags);
    }

    /// <summary>
    /// Overloads that take a single height flag, convert it to a level through SectorMap and defer
    /// to the int versions.
    /// </summary>
    public bool IsBlockedEdgeX(int m, int n, ulong heightFlag, bool checkStaffOnly = false, bool checkSectorEdge = false, bool checkOneWayPositive = false, bool checkOneWayNegative = false) {
        return IsBlockedEdgeX(m, n, SectorMap.ConvertHeightFlagToHeight(heightFlag), checkStaffOnly, checkSectorEdge, checkOneWayPositive, checkOneWayNegative);
    }

    public bool IsBlockedEdgeZ(int m, int n, ulong heightFlag, bool checkStaffOnly = false, bool checkSectorEdge = false, bool checkOneWayPositive = false, bool checkOneWayNegative = false) {
        return IsBlockedEdgeZ(m, n, SectorMap.ConvertHeightFlagToHeight(heightFlag), checkStaffOnly, checkSectorEdge, checkOneWayPositive, checkOneWayNegative);
    }

    /// <summary>
    /// Tests against the array's real coverage, minCoord plus array length, not against minM..maxN.
    /// </summary>
    public bool IsCoordInGrid(Coord c) {
        return c.m >= minCoord.m
            && c.n >= minCoord.n
            && bitArray.GetLength(0) > c.m - minCoord.m 
            && bitArray.GetLength(1) > c.n - minCoord.n;
    }

    /// <summary>
    /// Returns the last array index in each dimension, with no minCoord offset added.
    /// </summary>
    public Coord GetMaxCoord() {
        return new Coord(bitArray.GetLength(0) - 1, bitArray.GetLength(1) - 1);
    }

    /// <summary>
    /// Any coordinate outside the array reads as having no flags, because the
    /// IndexOutOfRangeException from GetRawValue is caught here.
    /// </summary>
    public bool ContainsFlag(int m, int n, ulong flag)
    {
        try {
            return GetRawValue(m, n).ContainsFlag(flag);
        } catch (IndexOutOfRangeException) {
            return false;
        }
    }


    public bool SetFlag(Coord c, ulong flag) {
        return SetFlag(c.m, c.n, flag);
    }

    /// <summary>
    /// Returns true only when it wrote a change; it returns false if ContainsFlag already reports
    /// the flag or the cell lies outside the array.
    /// </summary>
    public bool SetFlag(int m, int n, ulong flag) {
        // Runs before the write, so the required bounds grow even when the coordinate turns out to
        // be outside the array and nothing is written.
        UpdateRequiredBounds(m, n);
        try { 
            if (ContainsFlag(m, n, flag)) return false;
            bitArray[m - minCoord.m, n - minCoord.n] |= flag;
            return true;
        } catch (IndexOutOfRangeException) {
            return false;
        }
    }

    public bool RemoveFlag(Coord c, ulong flag) {
        return RemoveFlag(c.m, c.n, flag);
    }

    /// <summary>
    /// Clears the flag by ANDing with flag.Invert(); it returns false and logs a warning for cells
    /// outside the array.
    /// </summary>
    public bool RemoveFlag(int m, int n, ulong flag) {
        try {
            if (ContainsFlag(m, n, flag)) {
                bitArray[m - minCoord.m, n - minCoord.n] &= flag.Invert();
                return true;
            } else {
                return false;
            }
        }
        catch (IndexOutOfRangeException) {
            Debug.LogWarning("Warning: coordinate not in grid!");
            return false;
        }
    }

    internal int GetMLength() {
        return bitArray.GetLength(0);
    }

    internal int GetNLength() {
        return bitArray.GetLength(1);
    }

    /// <summary>
    /// Opens or closes every listed height at one cell in a single write. There is no catch here,
    /// so a cell outside the array throws from GetRawValue.
    /// </summary>
    public void SetHeights(int m, int n, int[] heights, bool open, bool ignoreZero) {
        UpdateRequiredBounds(m, n);
        var raw = GetRawValue(m, n);
        ulong heightFlags = 0;
        foreach(int height in heights) {
            if(ignoreZero && height == 0) continue;
            // Height h maps to bit h + 8: for example -6 gives 4UL << 0 = 0x4, 0 gives 0x100 and
            // 10 gives 4UL << 16.
            heightFlags = heightFlags | 4UL << (height + 6);
        }
        if(open) {
            raw = raw | heightFlags;
        } else {
            raw = raw & heightFlags.Invert();
        }
        bitArray[m - minCoord.m, n - minCoord.n] = raw;
    }

    /// <summary>
    /// Only widens the required bounds; it never shrinks them and never resizes the array.
    /// </summary>
    private void UpdateRequiredBounds(int m, int n) {
        minM = Mathf.Min(m, minM);
        minN = Mathf.Min(n, minN);
        maxM = Mathf.Max(m, maxM);
        maxN = Mathf.Max(n, maxN);
    }

    /// <summary>
    /// Scans from -6 upward and returns the first open height; it returns 0 both for "no open
    /// height" and for cells outside the array.
    /// </summary>
    public int GetLowestHeight(int m, int n) {
        try {
            var raw = GetRawValue(m, n);

            for (int i = -6; i <= 10; i++) {
                if (raw.ContainsFlag(4UL << (i + 6))) {
                    return i;
                }
            }            
        } catch (IndexOutOfRangeException) {
        }
        return 0;
    }

    /// <summary>
    /// Searches 17 levels downward from startHeight, including startHeight itself, and wraps from
    /// -6 back to 10.
    /// </summary>
    public int GetNextLowestHeight(int m, int n, int startHeight) {
        try {
            var raw = GetRawValue(m, n);

            for (int i = 0; i >= -16; i--)
            {
                var height = startHeight + i;
                // Wrap example: with startHeight = -5, i = -2 gives -7, which becomes 10, then 9,
                // 8 and so on.
                if(height < -6) height += 17;
                try
                {
                    if (raw.ContainsFlag(SectorMap.ConvertHeightToHeightFlag(height)))
                    {
                        return height;
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        catch (IndexOutOfRangeException)
        {
        }
        return 0;
    }

    /// <summary>
    /// Returns startHeight if it is open, otherwise the nearest open height in -6..10, preferring
    /// the higher one on ties; it returns 0 when none is found.
    /// </summary>
    public int GetClosestHeight(int m, int n, int startHeight) {
        try {
            var raw = GetRawValue(m, n);
            // See if we can just return directly
            if (raw.ContainsFlag(SectorMap.ConvertHeightToHeightFlag(startHeight))) {
                return startHeight;
            }

            // Traverse outwards
            for (int i = 1; i <= 10; i++) {
                // j = 1 then -1, so with startHeight = 3 the order tried is 4, 2, 5, 1, 6, 0 and
                // so on.
                for (int j = 1; j >= -1; j -= 2) {
                    // Use startHeight + j * i so that we use i first positive then negative
                    int height = startHeight + j * i;
                    if (height >= -6 && height <= 10) {
                        if (raw.ContainsFlag(SectorMap.ConvertHeightToHeightFlag(height))){
                            return height;
                        }
                    }
                }
            }
        } catch (IndexOutOfRangeException) {
        }

        return 0;
    }

    /// <summary>
    /// Appends open heights in ascending order; a cell outside the array appends nothing.
    /// </summary>
    internal void AddOpenHeightsToList(int m, int n, List<int> list) {
        try {
            var raw = GetRawValue(m, n);
            for (int i = -6; i <= 10; i++) {
                if (raw.ContainsFlag(4UL << (i + 6))) {
                    list.Add(i);
                }
            }
        } catch (IndexOutOfRangeException) {
        }
    }

    /// <summary>
    /// Returns the offset to a nearby open height: 0 for the same height, -99 when none is in
    /// reach.
    /// </summary>
    internal int IsAdjacentHeight(int m, int n, ulong heightFlag) {
        if (ContainsFlag(m, n, heightFlag)) return 0; // 0 is the same height
        int heightOfHeightFlag = SectorMap.ConvertHeightFlagToHeight(heightFlag);

        int negativeOffset;
        int positiveOffset;
        // Odd heights look two levels up and down, even heights one
        if (heightOfHeightFlag.IsOdd())  {   
            negativeOffset = -2;
            positiveOffset = 2;
        } else {
            negativeOffset = -1;
            positiveOffset = 1;
        }

        // Lower offsets are tried first: for example at height 3 with only 4 open, it checks 1,
        // then 2, then 4 and returns 1.
        for (int i = negativeOffset; i <= positiveOffset; i++) {
            if (i == 0) continue;
            // Check that the height is within range
            if (heightOfHeightFlag + i >= -6 && heightOfHeightFlag + i <= 10) {
                if (IsHeightOpen(m, n, heightOfHeightFlag + i)) return i;
            }
        }
        return -99;
    }

    internal bool IsHeightOpen(int m, int n, int height) {
        ulong heightFlag = SectorMap.ConvertHeightToHeightFlag(height);
        return ContainsFlag(m, n, heightFlag);        
    }

    /// <summary>
    /// Does no bounds check; negative or too-large offsets throw IndexOutOfRangeException, which
    /// most callers catch.
    /// </summary>
    internal ulong GetRawValue(int m, int n) {
        return bitArray[m - minCoord.m, n - minCoord.n];
    }
}
