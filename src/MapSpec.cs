using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapSpec : AbstractObjectSpec
{
    private static char[] SpecialChars = { '^', '%', '<', '>', '.', 'x', 'c', 'v', 'b', 'r', 's', 'W', 'w', '>', 'M', 'a', 'B', 'A' };

    [JsonIgnore] public static HashSet<char> UsedMulticodeChars = new HashSet<char>();
    [JsonIgnore] public static HashSet<char> UsedSpecialChars = new HashSet<char>();

    public static char[] BlocksSurfaceBreakers = { '.', 'B' };

    public char originChar = 'x';

    public string map;

    [JsonIgnore] public Dictionary<char, MultiCode> multiCodeDic = new Dictionary<char, MultiCode>();
    public MultiCode[] multiCodes;

    /// <summary>
    /// Angle, charcode, coords
    /// </summary>
    [JsonIgnore] public AutoDictionary<int, AutoDictionary<char, HashSet<Coord>>> mapCoords;

    /// <summary>
    /// Angle, charcode, coords
    /// </summary>
    [JsonIgnore] public AutoDictionary<int, AutoDictionary<char, HashSet<CoordAngle>>> mapCoordAngles;

    [JsonIgnore] public AutoPrimitiveDictionary<Coord, float> sceneryHeightMap;

    /// <summary>
    /// Matches the walk heights to each coord.
    /// </summary>
    [JsonIgnore] public Dictionary<Coord, int[]> walkHeightMap;

    /// <summary>
    /// The MultiCode stored at each coord
    /// </summary>
    [JsonIgnore] public AutoDictionary<int, Dictionary<Coord, MultiCode>> multicodeMap;

    [JsonIgnore] int minM, minN, maxM, maxN;
    [JsonIgnore] int cost;

    public override void Load(ObjectSpec spec)
    {
        // Without a map every table stays null, so the query methods cannot be used on this spec.
        if (map == null)
        {
            return;
        }
        if (multiCodes != null)
        {
            for (int i = 0; i < multiCodes.Length; i++)
            {
                multiCodes[i].Clamp();
                // A repeated code replaces the earlier entry.
                multiCodeDic[multiCodes[i].code] = multiCodes[i];
                if (SpecialChars.Contains(multiCodes[i].code))
                {
                    // The code is still registered after this warning.
                    Debug.LogError("Warning: special char '{1}' detected in MapSpec for {0}".Insert(spec.id, multiCodes[i].code));
                }
            }
        }
        mapCoords = new AutoDictionary<int, AutoDictionary<char, HashSet<Coord>>>();
        mapCoordAngles = new AutoDictionary<int, AutoDictionary<char, HashSet<CoordAngle>>>();
        sceneryHeightMap = new AutoPrimitiveDictionary<Coord, float>();
        walkHeightMap = new Dictionary<Coord, int[]>();
        multicodeMap = new AutoDictionary<int, Dictionary<Coord, MultiCode>>();

        float leftOverHeight = spec.container != null ? spec.container.min.y : 0;

        int startX = 0;
        int startY = 0;

        bool foundStart = false;

        for (int y = 0, x = 0, i = 0; i < map.Length; i++)
        {
            char code = map[i];
            if ((code == '\t') || (code == '\n'))
            {
                // Tabs are skipped, linebreaks move to the start of the next row.
                if (code == '\n')
                {
                    x = 0;
                    y--;    // height iteration count is inverted
                }
                continue;
            }
            else if (code == ' ')
            {
                // A space advances the column but creates no tile, so it leaves a gap in the
                // footprint. A tab neither advances nor creates anything.
                x++;
                continue;
            }
            else if (code == 'o')
            {
                // Chars before the first 'o' cannot be placed yet. The scan restarts at index 0
                // with the origin known, and every 'o', including this one, then takes the branch
                // below.
                if (!foundStart)
                {
                    startX = x;
                    startY = y;
                    foundStart = true;
                    // Read the map again from the start now that the origin is known.
                    x = 0;
                    y = 0;
                    i = -1;
                    continue;
                }
                // An 'o' tile is stored under 'o' and, unless it is a multicode, also under
                // originChar.
                Coord localCoord = new Coord((x) - startX, (y) - startY);

                // Every tile is stored four times, once for each of 0, 90, 180 and 270, under its
                // rotated coord. Those four are the only angle keys the queries can find.
                for (int angle = 0; angle < 360; angle += 90)
                {
                    if (multiCodeDic.ContainsKey(code))
                    {
                        multicodeMap[angle][localCoord.Rotate(angle)] = multiCodeDic[code];
                        for (int j = 0; j < multiCodeDic[code].chars.Length; j++)
                        {
                            // A multicode with 'x' but no 'W' is also filed under 'w'.
                            if (multiCodeDic[code].chars[j] == 'x' && !multiCodeDic[code].chars.Contains('W'))
                            {
                                mapCoords[angle]['w'].Add(localCoord.Rotate(angle));
                                // Multicode chars carry their own angle on top of the rotation,
                                // wrapped below 360. Example: 270 + 180 gives 90.
                                mapCoordAngles[angle]['w'].Add(new CoordAngle(localCoord.Rotate(angle), (multiCodeDic[code].angle + angle) % 360));
                            }
                            mapCoords[angle][multiCodeDic[code].chars[j]].Add(localCoord.Rotate(angle));
                            mapCoordAngles[angle][multiCodeDic[code].chars[j]].Add(new CoordAngle(localCoord.Rotate(angle), (multiCodeDic[code].angle + angle) % 360));
                        }
                        // Heights and cost are keyed by the unrotated coord and taken once per
                        // tile, not once per angle.
                        if (angle == 0)
                        {
                            sceneryHeightMap[localCoord] = multiCodeDic[code].sceneryHeight;
                            if (multiCodeDic[code].walkHeights != null || multiCodeDic[code].walkHeight != 0 || multiCodeDic[code].chars.Contains('.'))
                            {
                                // walkHeights are used only when the multi-height DLC is
                                // installed. Otherwise the single walkHeight is used.
                                if (multiCodeDic[code].walkHeights != null && ModInfo.IsMultiHeightDLCInstalled())
                                {
                                    walkHeightMap[localCoord] = multiCodeDic[code].walkHeights;
                                }
                                else
                                {
                                    walkHeightMap[localCoord] = new int[] { multiCodeDic[code].walkHeight };
                                }
                            }
                            if (multiCodeDic[code].cost != 0)
                            {
                                // Cost is summed over every tile that carries the multicode.
                                // Example: three tiles costing 5 add 15.
                                cost += multiCodeDic[code].cost;
                            }
                        }
                    }
                    else
                    {
                        // Default to the origin char
                        mapCoords[angle][originChar].Add(localCoord.Rotate(angle));
                        mapCoordAngles[angle][originChar].Add(new CoordAngle(localCoord.Rotate(angle), angle));
                    }
                    //map at this point tells which areas are which
                    mapCoords[angle][code].Add(localCoord.Rotate(angle));
                    mapCoordAngles[angle][code].Add(new CoordAngle(localCoord.Rotate(angle), angle));
                    // A scenery height of zero, including one set by a multicode, is replaced by
                    // the container's lower bound, or 0 when there is no container.
                    if (angle == 0 && sceneryHeightMap[localCoord] == 0)
                    {
                        sceneryHeightMap[localCoord] = leftOverHeight;
                    }
                }

                x++;
                continue;
            }
            if (foundStart)
            {
                Coord localCoord = new Coord((x) - startX, (y) - startY);

                for (int angle = 0; angle < 360; angle += 90)
                {
                    if (multiCodeDic.ContainsKey(code))
                    {
                        multicodeMap[angle][localCoord.Rotate(angle)] = multiCodeDic[code];
                        for (int j = 0; j < multiCodeDic[code].chars.Length; j++)
                        {
                            if (multiCodeDic[code].chars[j] == 'x' && !multiCodeDic[code].chars.Contains('W'))
                            {
                                mapCoords[angle]['w'].Add(localCoord.Rotate(angle));
                                mapCoordAngles[angle]['w'].Add(new CoordAngle(localCoord.Rotate(angle), (multiCodeDic[code].angle + angle) % 360));
                            }
                            mapCoords[angle][multiCodeDic[code].chars[j]].Add(localCoord.Rotate(angle));
                            mapCoordAngles[angle][multiCodeDic[code].chars[j]].Add(new CoordAngle(localCoord.Rotate(angle), (multiCodeDic[code].angle + angle) % 360));
                        }
                        if (angle == 0)
                        {
                            sceneryHeightMap[localCoord] = multiCodeDic[code].sceneryHeight;
                            if (multiCodeDic[code].walkHeights != null || multiCodeDic[code].walkHeight != 0 || multiCodeDic[code].chars.Contains('.'))
                            {
                                if (multiCodeDic[code].walkHeights != null && ModInfo.IsMultiHeightDLCInstalled())
                                {
                                    walkHeightMap[localCoord] = multiCodeDic[code].walkHeights;
                                }
                                else
                                {
                                    walkHeightMap[localCoord] = new int[] { multiCodeDic[code].walkHeight };
                                }
                            }
                            if (multiCodeDic[code].cost != 0)
                            {
                                cost += multiCodeDic[code].cost;
                            }
                        }
                    }
                    mapCoords[angle][code].Add(localCoord.Rotate(angle));
                    mapCoordAngles[angle][code].Add(new CoordAngle(localCoord.Rotate(angle), angle));
                    if (code == '.')
                    {
                        // A plain '.' makes the tile walkable at height 0. For that coord it
                        // overrides any multicode walk height.
                        walkHeightMap[localCoord] = new int[] { 0 };
                    }
                    if (angle == 0 && sceneryHeightMap[localCoord] == 0)
                    {
                        sceneryHeightMap[localCoord] = leftOverHeight;
                    }
                }
            }
            x++;
        }
        if (!foundStart)
        {
            Debug.LogWarning("Warning: {0}.map does not have an origin.".Insert(spec.id));
        }
        // The bounds start at zero, so the origin always lies inside them. Example: m from 1 to 3
        // still gives width 4.
        foreach (var entry in mapCoords[0].Values)
        {
            foreach (Coord coord in entry)
            {
                minM = Mathf.Min(minM, coord.m);
                minN = Mathf.Min(minN, coord.n);
                maxM = Mathf.Max(maxM, coord.m);
                maxN = Mathf.Max(maxN, coord.n);
            }
        }
    }

    public override void CreateData(ObjectData o)
    {
        if (o.map == null)
        {
            o.map = new MapData();
        }
    }

    public int GetWidth()
    {
        return maxM - minM + 1;
    }

    public int GetHeight()
    {
        return maxN - minN + 1;
    }

    public HashSet<Coord> GetCoords(int angle, char code, Coord offset = null)
    {
        return GetCoords(angle, new char[1] { code }, offset);
    }

    public bool IsCoord(Coord coord, char code)
    {
        // Only the unrotated map is checked, with no offset.
        foreach(var c in CycleCoords(0, code))
        {
            if (c == coord) { return true; }
        }
        return false;
    }

    public bool IsCoordAnyOfTheseCodes(Coord coord, int angle, params char[] codes)
    {
        foreach (var c in CycleCoords(angle, codes))
        {
            if (c == coord) { return true; }
        }
        return false;
    }

    public Coord GetFirstCoord(char code, int angle, Coord offset)
    {
        // HashSet order is not defined, so "first" is any matching tile. Null means the code has
        // no tiles.
        foreach (var c in mapCoords[angle.Mod(360)][code])
        {
            if (offset != null)
            {
                return c + offset;
            }
            else
            {
                return c;
            }
        }
        return null;
    }

    public IEnumerable<Coord> CycleCoords(int angle, char[] codes, Coord offset = null)
    {
        for (int i = 0; i < codes.Length; i++)
        {
            foreach (var c in mapCoords[angle.Mod(360)][codes[i]])
            {
                if (offset != null)
                {
                    yield return c + offset;
                }
                else
                {
                    yield return c;
                }
            }
        }
    }

    public IEnumerable<Coord> CycleCoords(int angle, char code, Coord offset = null)
    {
        foreach (var c in mapCoords[angle.Mod(360)][code])
        {
            if (offset != null)
            {
                yield return c + offset;
            }
            else
            {
                yield return c;
            }
        }
    }

    /// <summary>
    /// Return a list of all coords with a certain charcode
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="codes"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    public HashSet<Coord> GetCoords(int angle, char[] codes, Coord offset = null)
    {
        // The set comes from HashSetPool. Within this class such sets are handed back with
        // ReturnToHashSetPool once used.
        HashSet<Coord> set = HashSetPool<Coord>.GetHashSet();
        if (offset == null)
        {
            for (int i = 0; i < codes.Length; i++)
            {
                set.UnionWithNoAlloc(mapCoords[angle.Mod(360)][codes[i]]);
            }
        }
        else
        {
            for (int i = 0; i < codes.Length; i++)
            {
                foreach (var coord in mapCoords[angle.Mod(360)][codes[i]])
                {
                    set.Add(coord + offset);
                }
            }
        }
        return set;
    }

    internal bool HasAtLeastOne(char code)
    {
        return Count(code) > 0;
    }

    /// <summary>
    /// Return a list of all coords with a certain charcode
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="code"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    public HashSet<CoordAngle> GetCoordsWithAngle(int angle, char code, Coord offset = null)
    {
        return GetCoordsWithAngle(angle, new char[1] { code }, offset);
    }


    /// <summary>
    /// Return a list of all coords with a certain charcode
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="codes"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    public HashSet<CoordAngle> GetCoordsWithAngle(int angle, char[] codes, Coord offset = null)
    {
        HashSet<CoordAngle> set = HashSetPool<CoordAngle>.GetHashSet();
        if (offset == null)
        {
            for (int i = 0; i < codes.Length; i++)
            {
                set.UnionWithNoAlloc(mapCoordAngles[angle.Mod(360)][codes[i]]);
            }
        }
        else
        {
            for (int i = 0; i < codes.Length; i++)
            {
                foreach (var coord in mapCoordAngles[angle.Mod(360)][codes[i]])
                {
                    set.Add(coord.Offset(offset));
                }
            }
        }
        return set;
    }


    public IEnumerable<CoordAngle> CycleCoordsWithAngle(int angle, char[] codes, Coord offset = null)
    {
        if (offset == null)
        {
            for (int i = 0; i < codes.Length; i++)
            {
                foreach (var coord in mapCoordAngles[angle.Mod(360)][codes[i]])
                {
                    yield return coord;
                }
            }
        }
        else
        {
            for (int i = 0; i < codes.Length; i++)
            {
                foreach (var coord in mapCoordAngles[angle.Mod(360)][codes[i]])
                {
                    yield return coord.Offset(offset);
                }
            }
        }
    }

    public IEnumerable<CoordAngle> CycleCoordsWithAngle(int angle, char code, Coord offset = null)
    {
        if (offset == null)
        {
            foreach (var coord in mapCoordAngles[angle.Mod(360)][code])
            {
                yield return coord;
            }
        }
        else
        {
            foreach (var coord in mapCoordAngles[angle.Mod(360)][code])
            {
                yield return coord.Offset(offset);
            }
        }
    }

    /// <summary>
    /// Returns the coords adjacent to the required codes that are not covered by the excluded codes.
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="req"></param>
    /// <param name="exclude"></param>
    /// <param name="offset"></param>
    public HashSet<CoordAngle> GetCoordsAdjacentToExcluding(int angle, char[] req, char[] exclude, Coord offset = null)
    {
        HashSet<Coord> setReq = GetCoords(angle, req);
        // An empty requirement gives null rather than an empty set, so callers must test for null.
        if (setReq.Count == 0) return null;
        HashSet<Coord> setExclude = GetCoords(angle, exclude);
        HashSet<CoordAngle> output = HashSetPool<CoordAngle>.GetHashSet();
        foreach (Coord c in setReq)
        {
            for (int i = 0; i <= 270; i += 90)
            {
                CoordAngle ca = c.AdjacentByAngle(i);
                // A neighbour that is itself a required tile is kept unless it is also excluded.
                // The offset is applied only to the output, after the exclusion test.
                if (!setExclude.Contains(ca.coord))
                {
                    if (offset == null)
                    {
                        output.Add(ca);
                    }
                    else
                    {
                        output.Add(new CoordAngle(ca.coord + offset, ca.angle));
                    }
                }
            }
        }
        setReq.ReturnToHashSetPool();
        setExclude.ReturnToHashSetPool();
        return output;
    }




    /// <summary>
    /// Returns the set of coords that can be accessed.
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="code"></param>
    /// <param name="offset"></param>
    /// <param name="checkHeight">If true, check if the height is open, otherwise it's accessible at 99.</param>
    /// <returns></returns>
    internal HashSet<CoordAccess> GetAccessibleCoords(Model m, char code, int angle, Coord offset, bool checkHeight, int accessHeight, ObjectData thisObject = null)
    {
        HashSet<CoordAngle> set = GetCoordsWithAngle(angle, code, offset);
        HashSet<CoordAccess> output = HashSetPool<CoordAccess>.GetHashSet();

        // Get all the coords for walls and open space
        HashSet<Coord> blocks = GetCoords(angle, new char[] { 'x', '.' }, offset);

        foreach (var w in set)
        {
            if (m.pathfinding.IsWalkable(w) && !IsEdgeObjectBlockingAccess(m, w, code, thisObject, blocks))
            {
                if (checkHeight)
                {
                    // walkHeightMap is keyed by unrotated local coords, so the world coord is
                    // moved back by the offset and rotated back by the angle.
                    int h = CheckAccessHeight(m, w.coord.m, w.coord.n, accessHeight, (w.coord - offset).Rotate(-angle));
                    if (h != -99)
                    {
                        output.Add(new CoordAccess(w, h));
                    }
                }
                else
                {
                    // 99 marks an access tile whose height was not checked.
                    output.Add(new CoordAccess(w, 99));
                }
            }
        }
        set.ReturnToHashSetPool();
        blocks.ReturnToHashSetPool();
        return output;
    }

    public int CheckAccessHeight(Model model, int m, int n, int accessHeight, Coord localCoord)
    {
        int[] w;
        walkHeightMap.TryGetValue(localCoord, out w);
        // A walk height stored for the tile wins outright, and only its first entry is returned.
        // The model is not consulted.
        if (w != null)
        {
            return w[0];
        }
        // Heights from accessHeight up to two above it are tried, never past 10. Example:
        // accessHeight 9 tries 9 and 10. -99 means none is open.
        for (int i = accessHeight; i <= accessHeight + 2 && i <= 10; i++)
        {
            if (model.pathfinding.IsHeightOpen(m, n, i))
            {
                return i;
            }
        }
        return -99;
    }

    /// <summary>
    /// Returns the list of coords that can be accessed, in random order.
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="code"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    internal List<CoordAccess> GetRandomisedAccessibleCoords(Model m, char code, int angle, Coord offset, bool checkHeight, int accessHeight, ObjectData thisObject = null)
    {
        List<CoordAccess> set = new List<CoordAccess>();

        // Get all the coords for walls and open space
        HashSet<Coord> blocks = GetCoords(angle, new char[] { 'x', '.' }, offset);

        foreach (var w in CycleCoordsWithAngle(angle, code, offset))   //This one has offset because it's not for calculation, it's just output.
        {
            //See IsAccessibleCoord
            if (m.pathfinding.IsWalkable(w) && !IsEdgeObjectBlockingAccess(m, w, code, thisObject, blocks))
            {
                if (checkHeight)
                {
                    int h = CheckAccessHeight(m, w.coord.m, w.coord.n, accessHeight, (w.coord - offset).Rotate(-angle));
                    if (h != -99)
                    {
                        set.Add(new CoordAccess(w, h));
                    }
                }
                else
                {
                   set.Add(new CoordAccess(w, 99));
                }
            }
        }
        blocks.ReturnToHashSetPool();

        // The shuffle draws on the model's random source, so the order follows the model's random
        // state.
        set.Shuffle(m.RandomRange);   //Randomise the order we choose the coords to check.
        return set;
    }

    ///<summary>
    ///The mapCoords are the coords that an object can interact with it.
    /// Things like chairs can only be used at certain locations of a desk. 
    /// Air conditioning cannot be installed unless there is an adjacent open space.
    /// This returns true if there is an accessible coord where the object could interact.
    ///</summary>
    ///<param name="checkHeight">If true, the coord must also be reachable from the access height.</param>
    internal bool IsAccessibleCoord(Model m, char code, int angle, Coord offset, bool checkHeight, int accessHeight, ObjectData thisObject = null)
    {
        bool accessible = false;

        // Get all the coords for walls and open space
        HashSet<Coord> blocks = GetCoords(angle, new char[] { 'x', '.' }, offset);

        foreach (var w in CycleCoordsWithAngle(angle, code, offset))   //This one has offset because it's not for calculation, it's just output.
        //For each of the coords on the map that match the required code
        {
            //See if we can walk to that coordinate
            if (m.pathfinding.IsWalkable(w) && 
                //and ensure that there isn't an edge object blocking the view between where you can access and the actual object
                !IsEdgeObjectBlockingAccess(m, w, code, thisObject, blocks))
            {
                //if we need to also check the height
                if (!checkHeight || CheckAccessHeight(m, w.coord.m, w.coord.n, accessHeight, (w.coord - offset).Rotate(-angle)) != -99)
                {
                    accessible = true;
                    break;
                }
            }
        }
        blocks.ReturnToHashSetPool();
        return accessible;
    }

    public bool IsEdgeObjectBlockingAccess(Model m, CoordAngle ca, char code, ObjectData thisObject, HashSet<Coord> footprint)
    {
        return !m.pathfinding.IsViewableBetweenCoords(ca.coord,
            footprint.GetClosestCoordTo(ca.coord), code, thisObject, false);
    }

    /// <summary>
    /// Cycles through the coords with the given codes, along with the multicode at each.
    /// </summary>
    /// <returns></returns>
    internal IEnumerable<CoordMulticode> CycleCoordsWithMultiCode(int angle, char[] codes, Coord offset = null)
    {
        angle = angle.Mod(360);
        for (int i = 0; i < codes.Length; i++)
        {
            MultiCode mc;
            foreach (var w in mapCoords[angle][codes[i]])
            {
                // mc is left null where the tile has no multicode.
                multicodeMap[angle].TryGetValue(w, out mc);
                if (offset != null)
                {
                    yield return new CoordMulticode(w + offset, mc);
                }
                else
                {
                    yield return new CoordMulticode(w, mc);
                }
            }
        }
    }

    ///<summary>
    ///Remove the columns given in "where" from the map.
    ///</summary>
    internal void RemoveColumnsAt(int[] where)
    {
        // Only the map string changes. mapCoords and the other derived tables keep their old
        // contents until Load runs again.
        int startX = 0;
        bool foundStart = false;
        for (int y = 0, x = 0, w = 0, i = 0; i < map.Length; i++)
        {
            char code = map[i];
            if ((code == '\t') || (code == '\n'))
            {
                // Tabs are skipped, linebreaks move to the start of the next row.
                if (code == '\n')
                {
                    x = 0;
                    y--;    // height iteration count is inverted
                    w = 0;
                }
                continue;
            }
            else if (code == 'o')
            {
                if (!foundStart)
                {
                    startX = x;
                    foundStart = true;
                    // Read the map again from the start now that the origin is known.
                    x = 0;
                    y = 0;
                    w = 0;
                    i = -1;
                    continue;
                }

                x++;
                continue;
            }
            if (foundStart)
            {
                // Columns are relative to the origin and restart at w = 0 on every row. They must
                // be ascending, because w only advances on a match. Example: an origin at the
                // fourth char gives startX 3, so the first char is column -3 and where could be {
                // -1, 2 }. Spaces count as columns here, as in Load.
                if (w < where.Length && x - startX == where[w])
                {
                    map = map.Remove(i, 1);
                    // Step back so the char that moved into this index is read next. The x++ below
                    // still advances, because the removed char held column x.
                    i--;
                    w++;
                }
            }
            x++;
        }
    }

    /// <summary>
    /// Remove the given rows from the map.
    /// </summary>
    /// <param name="where"></param>
    internal void RemoveRowsAt(int[] where)
    {
        int startY = 0;
        bool foundStart = false;
        int w = 0;
        for (int y = 0, x = 0, i = 0; i < map.Length; i++)
        {
            char code = map[i];
            if ((code == '\t') || (code == '\n'))
            {
                // Tabs are skipped, linebreaks move to the start of the next row.
                if (code == '\n')
                {
                    // Rows are relative to the origin and count down the string. Example: an
                    // origin on the third line makes the first line row 2. So where must run from
                    // the highest row to the lowest. w advances only at a matching row's
                    // linebreak, so a listed row that is absent stops all later removals.
                    if (foundStart && w < where.Length && y - startY == where[w])
                    {
                        map = map.Remove(i, 1);
                        w++;
                        i--;
                    }
                    x = 0;
                    y--;    // height iteration count is inverted
                }
                continue;
            }
            else if (code == 'o')
            {
                if (!foundStart)
                {
                    startY = y;
                    foundStart = true;
                    // Read the map again from the start now that the origin is known.
                    x = 0;
                    y = 0;
                    i = -1;
                    continue;
                }

                x++;
                continue;
            }
            if (foundStart)
            {
                if (w < where.Length && y - startY == where[w])      //y is inverted
                {
                    map = map.Remove(i, 1);
                    i--;
                }
            }
            x++;
        }
    }

    ///<summary>
    ///Remove the split rows given in "where" from the map.
    ///</summary>
    internal void RemoveSplitRowsAt(MultisizeSpec.SplitRow[] where)
    {
        // Each split row runs against the map as already changed by the earlier ones, so later row
        // numbers refer to the shrunk map.
        for (int w = 0; w < where.Length; w++)
        {
            int startX = 0;     //replicates (x), (y) in the below but for the splitting reference
            int startY = 0;
            int lowerReach = where[w].row1;     //the lower of the two rows
            int upperReach = where[w].row2;     //the higher of the two rows
            if (lowerReach > upperReach)        //we need to know which reach is lower/upper for the below code
            {
                lowerReach = upperReach;
                upperReach = where[w].row1;
            }
            // Equal rows also set upwards, because upperReach then equals row1.
            bool upwards = false;               //changes which side of the split column is replaced
            if (upperReach == where[w].row1)
            {
                upwards = true;
            }
            bool foundStart = false;    //Checks whether we've passed the start of the map yet
            bool placed = false;        //Whether we're replacing chars in the current column range.
            for (int y = 0, x = 0, i = 0; i < map.Length; i++)
            {
                char code = map[i];
                if ((code == '\t') || (code == '\n'))
                {
                    // Tabs are skipped, linebreaks move to the start of the next row.
                    if (code == '\n')
                    {
                        if (foundStart && y - startY == lowerReach)     //the linebreak of the removed row goes too
                        {
                            placed = false;
                            map = map.Remove(i, 1);
                            i--;
                        }
                        x = 0;
                        y--;    // height iteration count is inverted
                    }
                    continue;
                }
                else if (code == 'o')
                {
                    if (!foundStart)
                    {
                        startX = x;
                        startY = y; //our start has been located
                        foundStart = true;
                        // Read the map again from the start now that the origin is known.
                        x = 0;
                        y = 0;
                        i = -1;
                        continue;
                    }

                    x++;
                    continue;
                }
                if (foundStart)
                {
                    if (y - startY == lowerReach)  //the lower row is removed
                    {
                        placed = false;
                        map = map.Remove(i, 1);
                        i--;
                    }
                    else if (x - startX >= where[w].splitColumn ^ upwards)    //we're on the side of the split column being changed
                    {
                        if (y - startY == upperReach)       //replacement begins at the upper row
                        {
                            placed = true;
                        }
                        if (placed)
                        {
                            // Each tile on the changed side, from upperReach down to the row above
                            // lowerReach, takes the tile one row below it. Example: upper 2, lower
                            // 0 makes rows 2 and 1 take the old rows 1 and 0 on that side, while
                            // the other side drops the old row 0. GetCharAt counts from the top of
                            // the string, like x and y here, not from the origin.
                            map = map.ReplaceCharAt(i, GetCharAt(map, x, y - 1));//replace the code with the one currently below it
                        }
                    }
                }
                x++;
            }
        }
    }

    /// <summary>
    /// Gets the char at the given (x, y) position of the map string.
    /// </summary>
    private static char GetCharAt(string map, int x, int y)
    {
        bool foundStart = false;
        for (int y2 = 0, x2 = 0, i = 0; i < map.Length; i++)
        {
            char code = map[i];
            if ((code == '\t') || (code == '\n'))
            {
                // Tabs are skipped, linebreaks move to the start of the next row.
                if (code == '\n')
                {
                    x2 = 0;
                    y2--;    // height iteration count is inverted
                }
                continue;
            }
            else if (code == 'o')
            {
                if (!foundStart)
                {
                    foundStart = true;
                    // Read the map again from the start.
                    x2 = 0;
                    y2 = 0;
                    i = -1;
                    continue;
                }

                x2++;
                continue;
            }
            // x and y count from the top of the string, not from the origin. 'o' positions are
            // never matched.
            if (x2 == x && y2 == y)     //when we find the coordinate we're after then give it back
            {
                return map[i];
            }
            x2++;
        }
        // Throws when no char exists at that position, for example when the row below is shorter.
        Debug.LogWarning("Warning: char at ({0},{1}) not found.".Insert(x, y));
        throw new Exception("Error encountered processing removeRowsSplit.");
    }

    internal bool CanBeInaccessible()
    {
        return Count('c') > 0;
    }

    public int GetCost()
    {
        return cost;
    }

    public int Count(char c)
    {
        // Counts the unrotated map. Every angle holds the same number of tiles for a code.
        return mapCoords[0][c].Count;
    }

    internal int GetMaxWalkHeight()
    {
        // The result is never below 0, even if every walk height is negative.
        int max = 0;
        foreach (var w in walkHeightMap.Values)
        {
            foreach (var i in w)
            {
                if (i >= max) { max = i; }
            }
        }
        return max;
    }

    public class MultiCode
    {
        public char code;
        public char[] chars;
        /// <summary>
        /// When special characters (Map.SpecialChars) are included, the angle tells you the angle after rotation must be added.
        /// </summary>
        public int angle;
        public float sceneryHeight;
        public int walkHeight;
        public int[] walkHeights;
        public int cost;
        public int[] layers;
        public bool highWall;
        public bool underWall;

        
        /// <summary>
        /// Heights are clamped before Load copies them into walkHeightMap.
        /// </summary>
        internal void Clamp()
        {
            if (walkHeights != null)
            {
                for (int i = 0; i < walkHeights.Length; i++)
                {
                    walkHeights[i] = SectorMap.ClampHeight(walkHeights[i]);
                }
            }
            walkHeight = SectorMap.ClampHeight(walkHeight);
        }
    }
}
