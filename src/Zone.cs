/*
 * Represents a named set of map squares. A zone with no squares counts as everywhere, so Contains
 * and ContainsCoord accept any location for it. The add and remove methods apply a cap and report
 * how many squares changed, which ZoneManager uses to keep its running total. The diff methods
 * compare the zone with the squares currently highlighted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;

public class Zone
{
    public int uid;
    public HashSet<Coord> coords = new HashSet<Coord>();
    public string name;
    public bool isEditable;
    public int zoneNumber;
    /// <summary>
    /// Not saved. color is private and rebuilt by CalculateColor, so both start fresh after
    /// loading.
    /// </summary>
    [JsonIgnore]
    public int lastZoneOrder = 2;
    private UnityEngine.Color color;

    public Zone() {}
    // Convenience ctor    
    public Zone(int uid)
    {
        this.uid = uid;
        this.isEditable = true;
    }

    public bool Contains(ObjectData o)
    {
        if (o == null || !o.inGameWorld) return false;
        if (IsEverywhere()) return true;
        // Objects without a footprint map are tested by their single position square.
        if (o.map == null)
        {
            Coord c = o.Get<Coord>(Events.GetPositionCoord);
            return c != null && coords.Contains(c);
        }
        // An object counts as inside if any of its footprint squares marked 'x' or '.' lies in the
        // zone, or any square it can be accessed from does.
        foreach (Coord c in o.map.CycleWorldCoords(new char[] { 'x', '.' }))
        {
            if (coords.Contains(c)) return true;
        }
        HashSet<CoordAccess> accessOK = o.map.GetAccessibleCoords('c', true);
        foreach (CoordAccess c in accessOK)
        {
            if (coords.Contains(c.coord)) return true;
        }
        accessOK.ReturnToHashSetPool();
        return false;
    }

    public bool ContainsCoordStrict(Coord c)
    {
        return coords.Contains(c);
    }

    internal int AddCoords(ICollection<Coord> addCoords, int max)
    {
        // With fewer candidates than the remaining allowance, all are merged and the real gain is
        // returned. Otherwise squares are added one by one until max new ones have gone in. For
        // example, max 3 with five candidates, one already in the zone, adds three, and a max of
        // zero or below adds nothing.
        if (addCoords.Count < max)
        {
            int before = coords.Count;
            coords.UnionWith(addCoords);
            return coords.Count - before;
        }
        else
        {
            int count = 0;
            foreach (Coord c in addCoords)
            {
                if (count >= max) break;
                if (coords.Add(c)) count++;
            }
            return count;
        }
    }

    internal ICollection<Coord> GetCopyOfCoords()
    {
        return new HashSet<Coord>(coords);
    }

    internal int RemoveCoords(ICollection<Coord> removeCoords)
    {
        int difference = coords.Count;
        coords.ExceptWith(removeCoords);
        return difference - coords.Count;
    }

    /// <summary>
    /// Returns squares in the zone that are not yet highlighted, i.e. highlights to add.
    /// GetRemovedCoords below gives the reverse.
    /// </summary>
    internal HashSet<Coord> GetNewCoords(ICollection<Coord> currentZoneHighlightsCoords)
    {
        HashSet<Coord> newCoords = new HashSet<Coord>();
        foreach (Coord c in coords)
        {
            if (!currentZoneHighlightsCoords.Contains(c))
            {
                newCoords.Add(c);
            }
        }
        return newCoords;
    }

    internal HashSet<Coord> GetRemovedCoords(ICollection<Coord> currentZoneHighlightsCoords)
    {
        HashSet<Coord> removedCoords = new HashSet<Coord>();

        foreach (Coord c in currentZoneHighlightsCoords)
        {
            if (!coords.Contains(c))
            {
                removedCoords.Add(c);
            }
        }
        return removedCoords;
    }

    public UnityEngine.Color GetColor()
    {
        return color;
    }

    public void CalculateColor()
    {
        color = Parameters.values.GetZoneColor(zoneNumber);
    }

    internal bool IsEverywhere() { return coords.Count == 0; }
    internal Coord GetWalkableCoord(Model m)
    {
        // Picks a random walkable square. When none is walkable, including in an everywhere zone,
        // the index is out of range and default(Coord) is returned.
        IEnumerable<Coord> walkables = coords.Where(c => m.pathfinding.IsWalkable(c));
        int count = walkables.Count();
        return walkables.ElementAtOrDefault(m.RandomRange(0, count));
    }

    internal bool ContainsCoord(Coord coord)
    {
        return IsEverywhere() || ContainsCoordStrict(coord);
    }
}
