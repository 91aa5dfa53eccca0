/*
 * Keeps registries of objects that want events at a map cell, at a cell and height, or on the
 * border between two cells, and forwards named events to them by calling Do on each. Listeners
 * register and unregister per key. Emitting at a CoordHeight reaches listeners for the plain cell
 * first and then those for that exact height. Edge events come from a move between two cells,
 * which GetEdgeFromCoords turns into one edge key plus a direction flag for the listeners.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class Interaction
{
    /// <summary>
    /// Sets, so registering the same object twice under one key keeps a single entry and a single
    /// delivery.
    /// </summary>
    AutoDictionary<Coord, HashSet<ObjectData>> grid;
    AutoDictionary<CoordHeight, HashSet<ObjectData>> gridWithHeight;
    AutoDictionary<CoordAngle, HashSet<ObjectData>> edge;

    [JsonIgnore]
    public AutoDictionary<string, AutoPrimitiveDictionary<int, int>> link;

    public Interaction() {
        grid = new AutoDictionary<Coord, HashSet<ObjectData>>();
        gridWithHeight = new AutoDictionary<CoordHeight, HashSet<ObjectData>>();
        edge = new AutoDictionary<CoordAngle, HashSet<ObjectData>>();
        link = new AutoDictionary<string, AutoPrimitiveDictionary<int, int>>();
    }

    public void RegisterListenerAtCoord(Coord c, ObjectData o) {
        grid[c].Add(o);
    }
    public void UnregisterListenerAtCoord(Coord c, ObjectData o) {
        grid[c].Remove(o);
    }

    public void RegisterListenerAtCoord(CoordHeight c, ObjectData o) {
        gridWithHeight[c].Add(o);
    }
    public void UnregisterListenerAtCoord(CoordHeight c, ObjectData o) {
        gridWithHeight[c].Remove(o);
    }

    public void RegisterListenerAtEdge(CoordAngle ca, ObjectData o) {
        edge[ca].Add(o);
    }
    public void UnregisterListenerAtEdge(CoordAngle ca, ObjectData o) {
        edge[ca].Remove(o);
    }

    /// <summary>
    /// An object registered both at the cell and at this height receives the event twice.
    /// </summary>
    public void EmitToAllListenersAtCoord(CoordHeight ch, string eventName) {
        foreach (var o in this.grid[ch.coord]) {
            o.Do(eventName);
        }
        foreach (var o in this.gridWithHeight[ch]) {
            o.Do(eventName);
        }
    }

    public void EmitToAllListenersAtCoord<T>(CoordHeight ch, string eventName, T param) {
        foreach (var o in this.grid[ch.coord]) {
            o.Do<T>(eventName, param);
        }
        foreach (var o in this.gridWithHeight[ch]) {
            o.Do<T>(eventName, param);
        }
    }

    public void EmitToAllListenersAtCoord<T, U>(CoordHeight ch, string eventName, T param1, U param2) {
        foreach (var o in this.grid[ch.coord]) {
            o.Do<T, U>(eventName, param1, param2);
        }
        foreach (var o in this.gridWithHeight[ch]) {
            o.Do<T, U>(eventName, param1, param2);
        }
    }

    /// <summary>
    /// A move between cells that are not neighbours yields no edge and notifies nobody; listeners
    /// receive the parameter followed by the direction flag.
    /// </summary>
    internal void EmitToAllListenersAtEdge<T>(Coord oldCoord, Coord currentCoord, string eventName, T param1) {
        bool forward;
        var edgeBetween = GetEdgeFromCoords(oldCoord, currentCoord, out forward);
        if (edgeBetween != null) {
            foreach (var o in this.edge[edgeBetween]) {
                o.Do<T, bool>(eventName, param1, forward);
            }
        }
    }

    /// <summary>
    /// Angles 0 and 180 key on a 90 edge, and the other angles key on a 0 edge. Forward is true
    /// only when the key is built from the starting cell a; angle 90 gives (b, 0) with forward
    /// false.
    /// </summary>
    public static CoordAngle GetEdgeFromCoords(Coord a, Coord b, out bool forward) {
        if ((b-a).magnitude != 1) {
            forward = true;
            return null;
        }
        int angle = a.AngleByAdjacent(b);
        CoordAngle edge;
        if (angle == 0) {
            forward = true;
            edge = new CoordAngle(a, 90);
        } else if (angle == 90) {
            forward = false;
            edge = new CoordAngle(b, 0);
        } else if (angle == 180) {
            forward = false;
            edge = new CoordAngle(b, 90);
        } else {
            forward = true;
            edge = new CoordAngle(a, 0);
        }
        return edge;
    }

}
