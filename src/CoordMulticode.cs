/*
 * Pairs a grid coordinate with an optional map multi-code and answers per-cell questions about it:
 * which occupancy layers the cell fills, whether it is walkable at height zero, and how a block
 * flag is remapped for high or under walls. Each query treats a null multi-code as adding nothing
 * beyond the coordinate or spec. Equality and hashing cover both the coordinate and the
 * multi-code, so the pair can be used as a set or dictionary key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public struct CoordMulticode
{
    public Coord coord;
    /// <summary>
    /// Equals compares this with ==, so two pairs match on it only as far as MultiCode's own ==
    /// says they do.
    /// </summary>
    private MapSpec.MultiCode multicode;

    public CoordMulticode(Coord c, MapSpec.MultiCode m)
    {
        coord = c;
        multicode = m;
    }

    public override bool Equals(object obj)//==Object.Equalsをオーバーライド
    {
        // Only an exact CoordMulticode can match; a boxed value of any other type returns false.
        if (obj.GetType() != typeof(CoordMulticode)) return false;
        CoordMulticode cmc = (CoordMulticode)obj;
        return this.coord == cmc.coord && this.multicode == cmc.multicode;
    }

    public override int GetHashCode()//ハッシュにも反映させておく
    {
        int hash = 17;
        hash = hash * 23 + this.coord.GetHashCode();
        // A null multi-code is skipped, so its hash is just 17*23 plus the coord hash.
        if (this.multicode != null) hash = hash * 23 + this.multicode.GetHashCode();
        return hash;
    }

    public static bool operator ==(CoordMulticode one, CoordMulticode two)//==演算子もオーバーロードしておけばもっと完璧
    {
        // Both operands are value types, so the boxed casts are never null and this always falls
        // through to Equals.
        if ((object)one == null || (object)two == null) return object.Equals(one, two);
        return one.Equals(two);
    }

    public static bool operator !=(CoordMulticode one, CoordMulticode two)
    {
        return !(one == two);
    }

    /// <summary>
    /// Yields only the multi-code's extra layers, and yields nothing when the code or its layer
    /// list is null.
    /// </summary>
    internal IEnumerable<int> CycleOccupancyLayers()
    {
        if (multicode?.layers != null)
            foreach (int layer in multicode.layers)
                yield return layer;
    }

    /// <summary>
    /// Yields the spec's occupancy layers first, with Model.MainLayer as the default, and then the
    /// multi-code's extra layers. A layer present in both sources is yielded twice.
    /// </summary>
    internal IEnumerable<int> CycleAllOccupancyLayers(ObjectSpec spec)
    {
        foreach (int layer in spec.GetWithDefault(EventsSpec.GetOccupancyLayers, Model.MainLayer))
            yield return layer;

        if (multicode?.layers != null)
            foreach (int layer in multicode.layers)
                yield return layer;
    }

    /// <summary>
    /// Checks the same two sources that CycleAllOccupancyLayers enumerates, so both agree on which
    /// layers a cell fills.
    /// </summary>
    public bool IsOccupiesLayer(ObjectSpec spec, int layer)
    {
        return spec.GetWithDefault(EventsSpec.GetOccupancyLayers, Model.MainLayer).Contains(layer) ||
            multicode != null && multicode.layers != null && multicode.layers.Contains(layer);
    }

    internal bool isWalkableAtHeight0()
    {
        if (multicode != null)
        {
            // An explicit walkHeights list takes priority. Without one, a '.' in chars means the
            // single walkHeight decides; for example, walkHeight 0 returns true and walkHeight 1
            // returns false.
            if (multicode.walkHeights != null) return multicode.walkHeights.Contains(0);

            if (multicode.chars.Contains('.'))
                return multicode.walkHeight == 0;
        }

        return false;
    }

    internal ulong CheckForHighUnderWalls(ulong blockFlag)
    {
        // The flag is replaced only when it passes one of the two outer mask tests and the cell is
        // a high or under wall. Within each branch the first sub-flag is tested before the second,
        // so a flag carrying both takes the first mapping. All other cases return the input
        // unchanged, and a warning is logged when a wall matched but neither sub-flag did.
        if (blockFlag.ContainsFlag(0x6800000UL))
        {
            // High wall is tested before under wall, so a code marked as both uses the high-wall
            // mapping.
            if (IsHighWall())
            {
                if (blockFlag.ContainsFlag(0x2000000UL))
                    return 0x20000000UL;
                else if (blockFlag.ContainsFlag(0x4000000UL))
                    return 0x40000000UL;
                else
                    Debug.LogWarning("Warning: CheckForHighUnderWalls() didn't match.");
            }
            else if (IsUnderWall())
            {
                if (blockFlag.ContainsFlag(0x2000000UL))
                    return 0x200000000UL;
                else if (blockFlag.ContainsFlag(0x4000000UL))
                    return 0x400000000UL;
                else
                    Debug.LogWarning("Warning: CheckForHighUnderWalls() didn't match.");
            }
        }
        else if (blockFlag.ContainsFlag(0x19000000UL))
        {
            if (IsHighWall())
            {
                if (blockFlag.ContainsFlag(0x8000000UL))
                    return 0x80000000UL;
                else if (blockFlag.ContainsFlag(0x10000000UL))
                    return 0x100000000UL;
                else
                    Debug.LogWarning("Warning: CheckForHighUnderWalls() didn't match.");
            }
            else if (IsUnderWall())
            {
                if (blockFlag.ContainsFlag(0x8000000UL))
                    return 0x800000000UL;
                else if (blockFlag.ContainsFlag(0x10000000UL))
                    return 0x1000000000UL;
                else
                    Debug.LogWarning("Warning: CheckForHighUnderWalls() didn't match.");
            }
        }

        return blockFlag;
    }

    private bool IsHighWall()
    {
        return multicode != null && multicode.highWall;
    }

    private bool IsUnderWall()
    {
        return multicode != null && multicode.underWall;
    }
}
