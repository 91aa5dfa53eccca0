/*
 * Turns the object's map spec into coordinates for its current angle and position, and answers
 * height and accessibility queries. RegisterCallbacks must run first because it caches the spec
 * and registers GetSceneryHeight. Most methods read the angle and position from the object at call
 * time and delegate to MapSpec. The World variants offset results by the object's position, while
 * the others take an optional offset. UpdateHeightMap and ResetHeightMap open and close walk
 * heights in the model over the object's footprint.
 */
using System.Collections.Generic;
using UnityEngine;


public class MapData : ObjectDataChild {

    private MapSpec spec;


    public override void RegisterCallbacks() {
        spec = o.GetSpec().map;
        o.RegisterGet<Coord, float>(this, Events.GetSceneryHeight, GetSceneryHeight);
    }


    public HashSet<Coord> GetWorldCoords(char code) {
        return GetCoords(new char[] { code }, o.Get<Coord>(Events.GetPositionCoord));
    }

    public HashSet<Coord> GetWorldCoords(char[] codes) {
        return GetCoords(codes, o.Get<Coord>(Events.GetPositionCoord));
    }

    public IEnumerable<Coord> CycleWorldCoords(params char[] codes) {
        int angle = o.Get<int>(Events.GetAngle);
        // Snaps an off-grid angle to the nearest quarter turn. For example, 100 gives 100/90 ≈
        // 1.11, which rounds to 1 and then becomes 90. Mathf.RoundToInt rounds halves to even, so
        // 225 gives 2.5, which rounds to 2 and becomes 180.
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt((float)angle / 90) * 90;
        }
        return spec.CycleCoords(angle, codes, o.Get<Coord>(Events.GetPositionCoord));
    }

    public HashSet<CoordAngle> GetWorldCoordsWithAngle(char code) {
        return GetCoordsWithAngle(new char[] { code }, o.Get<Coord>(Events.GetPositionCoord));
    }

    public HashSet<CoordAngle> GetWorldCoordsWithAngle(char[] codes) {
        return GetCoordsWithAngle(codes, o.Get<Coord>(Events.GetPositionCoord));
    }

    internal IEnumerable<CoordMulticode> CycleWorldCoordsWithMultiCode(params char[] codes) {
        int angle = o.Get<int>(Events.GetAngle);
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt((float)angle / 90) * 90;
        }
        return spec.CycleCoordsWithMultiCode(angle, codes, o.Get<Coord>(Events.GetPositionCoord));
    }


    public HashSet<Coord> GetCoords(char code, Coord offset = null) {
        return GetCoords(new char[] { code }, offset);
    }

    public HashSet<Coord> GetCoords(char[] codes, Coord offset = null) {
        int angle = o.Get<int>(Events.GetAngle);
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt((float)angle / 90) * 90;
        }
        return spec.GetCoords(angle, codes, offset );
    }

    /// <summary>
    /// Passes angle 0 and no offset, so these coordinates ignore both the object's rotation and its
    /// position.
    /// </summary>
    public IEnumerable<Coord> CycleCoords(params char[] codes) {
        return spec.CycleCoords(0, codes);
    }

    public HashSet<CoordAngle> GetCoordsWithAngle(char[] codes, Coord offset = null) {
        int angle = o.Get<int>(Events.GetAngle);
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt((float)angle / 90) * 90;
        }
        return spec.GetCoordsWithAngle(angle, codes, offset );
    }

    public HashSet<CoordAngle> GetCoordsAdjacentToExcluding(char[] req, char[] exclude, Coord offset = null) {
        int angle = o.Get<int>(Events.GetAngle);
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt((float)angle / 90) * 90;
        }
        return spec.GetCoordsAdjacentToExcluding(angle, req, exclude, offset);
    }



    internal List<CoordAccess> GetRandomisedAttractionCoords() {
        // The attraction code defaults to 'v'. The negation turns the ignore-height flag into
        // checkHeight, so height is checked unless the object reports it should be ignored.
        return GetRandomisedAccessibleCoords(o.GetWithDefault<char>(Events.GetAttractionChar, 'v'), !o.GetWithDefault<bool>(Events.GetAttractionIgnoreHeight, false));
    }

    internal HashSet<CoordAccess> GetAccessCoords() {
        // 'c' is both the map code searched and the argument to the ignore-height query, and a
        // missing answer means height is checked.
        return GetAccessibleCoords('c', !o.GetWithDefault<char, bool>(Events.GetTaskIgnoreHeight, 'c', false) );
    }

    internal IEnumerable<CoordAccess> CycleAccessCoords() {
        return CycleAccessibleCoords('c', !o.GetWithDefault<char, bool>(Events.GetTaskIgnoreHeight, 'c', false));
    }

    internal bool IsAccessCoord() {
        return IsAccessibleCoord('c', !o.GetWithDefault<char, bool>(Events.GetTaskIgnoreHeight, 'c', false));
    }

    internal HashSet<CoordAccess> GetAccessibleCoords(char code, bool checkHeight) {
        // The raw angle is forwarded here without the quarter-turn snapping used by GetCoords,
        // together with position and access height.
        return spec.GetAccessibleCoords( o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
    }

    internal List<CoordAccess> GetRandomisedAccessibleCoords(char code, bool checkHeight) {
        return spec.GetRandomisedAccessibleCoords( o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
    }

    internal IEnumerable<CoordAccess> CycleAccessibleCoords(char code, bool checkHeight) {
        var accessibleCoords = spec.GetAccessibleCoords(o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
        foreach (CoordAccess coordAccess in accessibleCoords) {
            yield return coordAccess;
        }
        // Returns the pooled set only after the final element has been yielded, so it runs only
        // when the caller enumerates to the end.
        accessibleCoords.ReturnToHashSetPool();
    }

    public bool IsAccessibleCoord(char code, bool checkHeight) {
        return spec.IsAccessibleCoord( o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
    }


    private float GetSceneryHeight(Coord c) {
        // Falls back to the container's minimum y, or 0 without a container, and an entry in
        // sceneryHeightMap overrides that. For example, a container min y of 0.5 with no entry for
        // c gives 0.5.
        float height = o.GetSpec().container != null ? o.GetSpec().container.min.y : 0;
        if (spec.sceneryHeightMap.ContainsKey(c)) {
            height = spec.sceneryHeightMap[c];
        }
        return height;
    }

    internal void UpdateHeightMap() {
        int angle = o.Get<int>(Events.GetAngle);
        Coord worldCoord = o.Get<Coord>(Events.GetPositionCoord);

        foreach (KeyValuePair<Coord, int[]> pair in spec.walkHeightMap) {
            // Each local key is rotated by the object's angle, then shifted by its world position.
            var worldC = worldCoord + pair.Key.Rotate(angle);
            o.model.OpenHeights(worldC, pair.Value, true);
        }
    }

    internal void ResetHeightMap() {
        int angle = o.Get<int>(Events.GetAngle);
        Coord worldCoord = o.Get<Coord>(Events.GetPositionCoord);

        foreach (KeyValuePair<Coord, int[]> pair in spec.walkHeightMap) {
            var worldC = worldCoord + pair.Key.Rotate(angle);
            // Mirrors UpdateHeightMap over the same cells, so it closes what was opened only if
            // the angle and position have not changed since.
            o.model.CloseHeights(worldC, pair.Value, true);
        }
    }

    public bool IsCoordAnyOfTheseCodes(Coord coord, params char[] codes) {
        // Linear scan over the rotated world coordinates; it returns false if nothing matches or
        // codes is empty.
        foreach (Coord worldCoord in CycleWorldCoords(codes)) {
            if (worldCoord == coord) {
                return true;
            }
        }
        return false;
    }

    public int Count(char c) {
        return spec.Count(c);
    }
}
