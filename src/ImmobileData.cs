/*
 * Keeps the grid position and rotation of a placed, non-moving object and keeps the world model in
 * step with it. When the object enters the game world, or loads while in it, it marks floor tiles
 * or tile edges as occupied. It also blocks the edges named by edge codes in its map and refreshes
 * the height map. On removal it clears the same marks. When hosted, coord and angle are stored
 * relative to the host and turned into global values by rotating by the host's angle and adding
 * the host's position. ImmobileSpec holds the per-type settings, precomputes a wrap angle and
 * creates the ImmobileData for each object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ImmobileData : ObjectDataChild
{
    /// <summary>
    /// Host-relative and unrotated by the host's angle when hosted, otherwise the global grid
    /// coord; SetFloorOccupied skips all marking while it is null.
    /// </summary>
    public Coord coord;
    /// <summary>
    /// Degrees relative to the host when hosted; globalAngle adds the host's angle, and the
    /// angle-keyed tables below only have keys 0, 90, 180 and 270.
    /// </summary>
    public int angle;
    ImmobileSpec spec;
    /// <summary>
    /// Edge map codes in the order of their equivalent angles 0, 90, 180 and 270, as given by
    /// GetEquivalentAngleByEdgeChar; DoEdges walks them in this order.
    /// </summary>
    public static char[] EdgeCodes = new char[] { '^', '>', '%', '<' };
    // When you rotate something 90 degrees you have to offset it to keep the
    // same coords
    public static Dictionary<int, Coord> OffsetByCodeAngle = new Dictionary<int, Coord> {
        {0, new Coord()},
        {90, new Coord()},
        {180, new Coord(0, -1)},
        {270, new Coord(-1, 0)},
        };

    // When you rotate something 90 degrees you have to offset it's next coord to keep the
    // same coords
    public static Dictionary<int, Coord> NextCoordByCodeAngle = new Dictionary<int, Coord> {
        {0, new Coord(0, 1)},
        {90, new Coord(1, 0)},
        {180, new Coord(0, 1)},
        {270, new Coord(1, 0)},
        };

    // When you rotate something 90 degrees you have to offset it's block flag to keep the
    // same coords
    public static Dictionary<int, ulong> BlockFlagByCodeAngle = new Dictionary<int, ulong> {
        {0, 134217728ul},
        {90, 33554432ul},
        {180, 268435456ul},
        {270, 67108864ul},
        };

    /// <summary>
    /// Opposite edges share a value ('^' and '%' give 0, '&gt;' and '&lt;' give 90); the object's
    /// angle is added and the sum is taken mod 180, so '&gt;' at angle 90 gives 0.
    /// </summary>
    public static Dictionary<char, int> XOrZAngleByEdgeChar = new Dictionary<char, int> {
        {'^', 0},
        {'>', 90},
        {'%', 0},
        {'<', 90},
        };

    /// <summary>
    /// Block flags for the one-way edge of a oneDirectionOnly object, keyed by the object's own
    /// angle alone; DoOneWay indexes it directly, so any other angle throws.
    /// </summary>
    static Dictionary<int, ulong> OneWayFlagByAngle = new Dictionary<int, ulong> {
        {0, 549755813888ul},
        {90, 137438953472ul},
        {180, 1099511627776ul},
        {270, 274877906944ul},
        };

    /// <summary>
    /// spec is only cached here, and every handler that reads it depends on this having run first.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.PickUpChecks += PickUpCheck;
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.PostUnassignToGameScene, PostUnassignToGameScene);
        o.RegisterGet<Coord>(this, Events.GetPositionCoord, GetPositionCoord);
        o.RegisterGet<Vector3>(this, Events.GetPosition, GetPosition);
        o.RegisterGet<int>(this, Events.GetAngle, GetAngle);
        o.RegisterDo(this, Events.BeforeBeingDetached, BeforeBeingDetached);
        o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo(this, Events.FeedAtLocation, FeedAtLocation);
        o.RegisterGet<Coord, int, bool>(this, Events.IsAccessibleFrom, IsAccessibleFrom);
        spec = o.GetSpec().immobile;
    }

    /// <summary>
    /// Own angle plus the host's reported angle when hosted; the sum is not wrapped, so 90 on a
    /// host at 270 gives 360.
    /// </summary>
    int globalAngle
    {
        get
        {
            if (IsHosted())
            {
                return angle + o.hosting.hostObject.Get<int>(Events.GetAngle);
            }
            else
            {
                return angle;
            }
        }
    }

    /// <summary>
    /// Refuses pick-up with the SS.Get text while the hand holds anything; null allows it.
    /// </summary>
    string PickUpCheck()
    {
        if (o.model.playerData.handData.hand.Count > 0)
        {
            return SS.Get("alreadyCarryingImmobile");
        }

        return null;
    }

    /// <summary>
    /// Reverses GetPositionCoord: subtracts the host's position, then rotates by minus the host's
    /// angle, so that rotating forward and adding gives back globalCoord. Example: angle 180 on a
    /// host at 90 stores 90.
    /// </summary>
    void PlaceAtCoordWithAngle(Coord globalCoord, int angle)
    {
        if (IsHosted())
        {
            var relativeCoord = globalCoord - o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
            var hostAngle = o.hosting.hostObject.Get<int>(Events.GetAngle);
            coord = relativeCoord.Rotate(-hostAngle);
            this.angle = angle - hostAngle;
        }
        else
        {
            coord = globalCoord;
            this.angle = angle;
        }

        // Only does anything for internal hosting; free-standing objects mark the floor later, in
        // AddedToGameWorld.
        OccupyParent();
    }

    void AddedToGameWorld()
    {
        SetFloorOccupied();
        UpdateHeightMap();
    }

    /// <summary>
    /// Only objects saved as in the game world restore their marks; unlike AddedToGameWorld, this
    /// also re-registers the cells with an internal host.
    /// </summary>
    void Load()
    {
        if (o.inGameWorld)
        {
            SetFloorOccupied();
            OccupyParent();
            UpdateHeightMap();
        }
    }

    /// <summary>
    /// Tells the host which child sits at each 'x' cell of the own map, rotated by the
    /// host-relative angle and offset by coord, so the cells stay in the host's frame.
    /// </summary>
    void OccupyParent()
    {
        if (IsHostedInternally())
        {
            foreach (var c in o.GetSpec().map.CycleCoords(angle, 'x'))
            {
                var coordToCheck = c + coord;
                o.hosting.hostObject.hosting.AssignImmobileChildAtCoord(o, coordToCheck);
            }
        }
    }

    /// <summary>
    /// Mirror of OccupyParent; it must see the same angle and coord that were used to assign, or
    /// the host keeps stale cells.
    /// </summary>
    void BeforeBeingDetached()
    {
        if (IsHostedInternally())
        {
            foreach (var c in o.GetSpec().map.CycleCoords(angle, 'x'))
            {
                var coordToCheck = c + coord;
                o.hosting.hostObject.hosting.UnassignImmobileChildAtCoord(o, coordToCheck);
            }
        }
    }

    /// <summary>
    /// Internally hosted objects are skipped because the host tracks them through OccupyParent;
    /// doesNotOccupy or a null coord also skips the edge codes.
    /// </summary>
    void SetFloorOccupied()
    {
        if (!IsHostedInternally() && !spec.doesNotOccupy && coord != null)
        {
            // Edge-only objects claim the edge at their angle instead of the tile. On 'x' cells
            // the third argument is true for staff-passable or one-way types, and one-way types
            // add their one-way block. On '.' cells the third argument is always true and the
            // fourth false.
            if (spec.occupiesEdgeOnly)
            {
                foreach (var i in o.map.CycleWorldCoordsWithMultiCode('x'))
                {
                    foreach (var layer in i.CycleAllOccupancyLayers(o.GetSpec()))
                    {
                        o.model.SetEdgeOnlyOccupied(
                            CoordAngle.GetEdgeGridCoordAngle(i.coord, angle),
                            o,
                            spec.staffPassable || spec.oneDirectionOnly,
                            spec.staffPassable,
                            layer);
                        // This runs inside the layer loop, so it repeats once for each layer of
                        // the cell.
                        DoOneWay(i.coord, true);
                    }
                }

                foreach (var i in o.map.CycleWorldCoordsWithMultiCode('.'))
                {
                    foreach (var layer in i.CycleAllOccupancyLayers(o.GetSpec()))
                    {
                        o.model.SetEdgeOnlyOccupied(
                            CoordAngle.GetEdgeGridCoordAngle(i.coord, angle),
                            o,
                            true,
                            false,
                            layer);
                    }
                }
            }
            else
            {
                // Whole-tile objects occupy both 'x' and '.' cells on every layer. On layer 0,
                // cells the map does not mark walkable at height 0 are also taken out of
                // pathfinding.
                foreach (var i in o.map.CycleWorldCoordsWithMultiCode('x', '.'))
                {
                    foreach (var layer in i.CycleAllOccupancyLayers(o.GetSpec()))
                    {
                        o.model.SetFloorOccupied(i.coord, o, layer);
                        if (layer == 0 && !i.isWalkableAtHeight0())
                        {
                            o.model.pathfinding.SetWalkwable(i.coord, false);
                        }
                    }
                }
            }

            // Edge codes apply to both kinds of object, after the tile or edge marks.
            DoEdges(true);
        }
    }

    /// <summary>
    /// '^' and any unknown char fall through to 0.
    /// </summary>
    public static int GetEquivalentAngleByEdgeChar(char c)
    {
        switch (c)
        {
            case '>':
                return 90;
            case '%':
                return 180;
            case '<':
                return 270;
        }

        return 0;
    }

    /// <summary>
    /// The code's angle plus the object angle, mod 360, picks the offset, and the code's axis value
    /// plus the angle, mod 180, gives XOrZAngle. Example: '&lt;' at angle 180 gives 450 % 360 = 90
    /// for the offset and (90 + 180) % 180 = 90.
    /// </summary>
    public static void GetOffsetAndXOrZAngleForEdges(
        string id,
        char code,
        int angle,
        out Coord offset,
        out int XOrZAngle)
    {
        if (!OffsetByCodeAngle.TryGetValue((GetEquivalentAngleByEdgeChar(code) + angle) % 360, out offset))
        {
            Debug.LogError("Error trying to work out offset after adjusting for code and angle. code: {2},  angle: {0}, spec: {1}".Insert(angle, id, code));
            offset = null;
            XOrZAngle = 0;
        }

        XOrZAngle = (XOrZAngleByEdgeChar[code] + angle) % 180;
    }

    /// <summary>
    /// Offset, angle and flag depend only on the code and the angle, so every cell with the same
    /// code uses the same ones, shifted by its own coord.
    /// </summary>
    void DoEdges(bool occupyOrUnoccupy)
    {
        foreach (var c in EdgeCodes)
        {
            foreach (var i in o.map.CycleWorldCoordsWithMultiCode(c))
            {
                Coord offset;
                int angleAfterAdjusting;
                GetOffsetAndXOrZAngleForEdges(o.GetModifiedId(), c, angle, out offset, out angleAfterAdjusting);
                ulong flag;
                if (!BlockFlagByCodeAngle.TryGetValue((GetEquivalentAngleByEdgeChar(c) + angle) % 360, out flag))
                {
                    Debug.LogError("Error trying to work out block flag after adjusting for code and angle. code: {2}, angle: {0}, spec: {1}".Insert(angle, o.GetModifiedId(), c));
                    // Returning here leaves all remaining cells and codes unprocessed.
                    return;
                }

                // The cell may swap in a different flag before the edge is changed.
                flag = i.CheckForHighUnderWalls(flag);
                DoEdge(occupyOrUnoccupy, i.coord + offset, angleAfterAdjusting, flag);
            }
        }
    }

    /// <summary>
    /// With manualEdgesOccupy, the edge on layer 0 is claimed by this object, or released with a
    /// null owner and the third argument true. Otherwise only the block flag is set or cleared and
    /// occupancy is left alone.
    /// </summary>
    void DoEdge(bool occupyOrUnoccupy, Coord c, int a, ulong flag)
    {
        if (spec.manualEdgesOccupy)
        {
            o.model.SetEdgeOnlyOccupied(CoordAngle.GetEdgeGridCoordAngle(c, a), (occupyOrUnoccupy ? o : null), !occupyOrUnoccupy, false, 0);
        }
        else if (occupyOrUnoccupy)
        {
            o.model.SetEdgeBlockedButDoNotOccupy(new CoordAngle(c, a), o, flag);
        }
        else
        {
            o.model.SetEdgeUnblockedButDoNotUnoccupy(new CoordAngle(c, a), o, flag);
        }
    }

    /// <summary>
    /// v picks block or unblock; it does nothing unless the spec is oneDirectionOnly.
    /// </summary>
    void DoOneWay(Coord c, bool v)
    {
        if (spec.oneDirectionOnly)
        {
            if (v)
            {
                o.model.SetEdgeBlockedButDoNotOccupy(CoordAngle.GetEdgeGridCoordAngle(c, angle), o, OneWayFlagByAngle[angle]);
            }
            else
            {
                o.model.SetEdgeUnblockedButDoNotUnoccupy(CoordAngle.GetEdgeGridCoordAngle(c, angle), o, OneWayFlagByAngle[angle]);
            }
        }
    }

    /// <summary>
    /// Sends the global position and angle to the view. For internally hosted objects the collider
    /// switch is queued on RenderThread.
    /// </summary>
    void PostAssignToGameScene()
    {
        o.Do(Events.ViewPositionAngleUpdated, GetPosition(), GetAngle());

        if (o.hosting != null && o.hosting.hostObject != null && !o.hosting.IsExternallyHosted())
        {
            RenderThread.Do(() => {
                o.GetVisualObject().boxCollider.enabled = false;
                });
        }
    }

    /// <summary>
    /// Tile hiders hide the floor visual under each 'x' and 's' cell; each hide is queued on
    /// RenderThread with that iteration's coord captured.
    /// </summary>
    void PostAssignToGameScene2()
    {
        if (spec.IsTileHider())
        {
            foreach (var co in o.map.CycleWorldCoords('x', 's'))
            {
                RenderThread.Do(() =>
                    {
                        o.model.floorObjectByCoord[co].GetVisualObject().Hide();
                    });
            }
        }
    }

    /// <summary>
    /// Internal children are tracked by the host's cell assignments instead of the world grid.
    /// </summary>
    bool IsHostedInternally()
    {
        return o.hosting != null && o.hosting.hostObject != null && !o.hosting.IsExternallyHosted();
    }

    bool IsHostedOnTop()
    {
        return o.hosting != null && o.hosting.IsHostedOnTop();
    }

    /// <summary>
    /// Reads the spec, not the current host.
    /// </summary>
    bool IsHostedOnWater()
    {
        return o.GetSpec().hosting != null && o.GetSpec().hosting.hostedOnWater;
    }

    /// <summary>
    /// True for both internal and external hosting.
    /// </summary>
    bool IsHosted()
    {
        return o.hosting != null && o.hosting.hostObject != null;
    }

    /// <summary>
    /// Composes through the host's own GetPositionCoord, so nested hosts add up.
    /// </summary>
    Coord GetPositionCoord()
    {
        if (IsHosted())
        {
            return coord.Rotate(o.hosting.hostObject.Get<int>(Events.GetAngle)) + o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
        }
        else
        {
            return coord; 
        }
    }

    /// <summary>
    /// Only lifts height. On top of a host it uses half the host's access height, using integer
    /// division, plus the water adjustment for water-hosted specs, times 0.7. Example: 7 gives 3 *
    /// 0.7 = 2.1. When internally hosted it uses the host's scenery height at coord.
    /// </summary>
    Vector3 GetOffset()
    {
        Vector3 result = Vector3.zero;
        if (IsHostedInternally() || (IsHostedOnTop() && o.hosting.hostObject != null))
        {
            if (IsHostedOnTop())
            {
                result = new Vector3(0, (((o.hosting.hostObject.Get<int>(Events.GetAccessHeight) / 2) + (IsHostedOnWater() ? o.hosting.hostObject.Get<int>(Events.GetWaterHeightAdjustment) : 0)) * 0.7f), 0);
            }
            else
            {
                result = new Vector3(0, o.hosting.hostObject.Get<Coord, float>(Events.GetSceneryHeight, coord), 0);
            }
        }
        return result;
    }

    /// <summary>
    /// Same composition as GetPositionCoord but in world vectors, with GetOffset added for height.
    /// </summary>
    Vector3 GetPosition()
    {
        if (IsHosted())
        {
            return coord.Rotate(o.hosting.hostObject.Get<int>(Events.GetAngle)).ToVector() + o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + GetOffset();
        }
        else
        {
            return coord.ToVector() + GetOffset();
        }
    }

    int GetAngle()
    {
        return globalAngle;
    }

    /// <summary>
    /// Reverses SetFloorOccupied: resets the height map, releases tiles or edges with a null owner,
    /// restores walkability on layer 0 and unblocks edge codes.
    /// </summary>
    void RemovedFromGameWorld()
    {
        if (o.map != null)
        {
            o.map.ResetHeightMap();
        }

        if (!IsHostedInternally())
        {
            if (spec.occupiesEdgeOnly)
            {
                foreach (var i in o.map.CycleWorldCoordsWithMultiCode('x', '.'))
                {
                    foreach (var layer in i.CycleAllOccupancyLayers(o.GetSpec()))
                    {
                        o.model.SetEdgeOnlyOccupied(
                            CoordAngle.GetEdgeGridCoordAngle(i.coord, angle),
                            null,
                            true,
                            false,
                            layer);
                    }
                    // Runs once per cell here, after all of the cell's layers.
                    DoOneWay(i.coord, false);
                }
            }
            else
            {
                foreach (var i in o.map.CycleWorldCoordsWithMultiCode('x', '.'))
                {
                    foreach (var layer in i.CycleAllOccupancyLayers(o.GetSpec()))
                    {
                        o.model.SetFloorOccupied(i.coord, null, layer);
                        if (layer == 0 && !i.isWalkableAtHeight0())
                        {
                            o.model.pathfinding.SetWalkwable(i.coord, true);
                        }
                    }
                }
            }

            DoEdges(false);
        }
    }

    /// <summary>
    /// True as soon as any access coord of the map can be reached from origin within the staff
    /// pathfind range; false when the map has no access coords.
    /// </summary>
    bool IsAccessibleFrom(Coord origin, int height)
    {
        foreach (var accessCoordData in o.map.CycleAccessCoords())
        {
            if (o.model.pathfinding.GetPathBetween(origin, height, accessCoordData.coord, accessCoordData.height, PathFinding.Parameters.None, Parameters.values.maxStaffPathfindRange) != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Four cycles of "feed", then back to "static", with a random pause of 0 to 1 at the start and
    /// on each cycle.
    /// </summary>
    void FeedAtLocation()
    {
        o.Do(Events.SetAnimation, AnimationData.Create("feed").Cycles(4).ReturnTo("static").RandomPauseAtBeg(0f, 1f).RandomPauseOnCycle(0f, 1f));
    }

    void UpdateHeightMap()
    {
        if (o.map != null)
        {
            o.map.UpdateHeightMap();
        }
    }

    /// <summary>
    /// A null set means no edge allows access.
    /// </summary>
    internal bool IsAllowsAccessThroughEdge(char code)
    {
        return spec.allowsAccessThroughEdge != null && spec.allowsAccessThroughEdge.Contains(code);
    }

    /// <summary>
    /// Undoes PostAssignToGameScene2 for the same cells, calling ShowModelThread directly instead
    /// of queuing on RenderThread.
    /// </summary>
    void PostUnassignToGameScene()
    {
        if (spec.IsTileHider())
        {
            foreach (var co in o.map.CycleWorldCoords('x', 's'))
            {
                o.model.floorObjectByCoord[co].GetVisualObject().ShowModelThread();
            }
        }
    }

    internal bool BlocksLOS()
    {
        return spec.blocksLineOfSight;
    }
}

/// <summary>
/// Per-type immobile settings; Load registers spec queries and computes the wrap angle, and
/// CreateData gives each object its ImmobileData.
/// </summary>
public class ImmobileSpec : AbstractObjectSpec
{
    public bool rotatable;

    /// <summary>
    /// 0 or less means full rotation; Load turns it into cachedWrapAngle.
    /// </summary>
    public int maxAngle;
    public bool isFloor;
    public bool staffPassable;
    public bool oneDirectionOnly;

    public bool doesNotOccupy;
    public bool occupiesEdgeOnly;

    public HashSet<char> allowsAccessThroughEdge;
    /// <summary>
    /// null falls back to Model.MainLayer in GetOccupancyLayers.
    /// </summary>
    public List<int> layers;
    public bool dontOverrideShadowDetailLevel;

    public bool manualEdgesOccupy;

    public bool sunken;

    public bool blocksLineOfSight;

    /// <summary>
    /// Excluded from JSON, so it is always computed in Load.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    int cachedWrapAngle;

    /// <summary>
    /// Set at the end of Load; IsTileHider reads it, so IsTileHider needs Load to have run.
    /// </summary>
    ObjectSpec spec;

    /// <summary>
    /// An unset shadow detail level of 0 becomes 3 unless dontOverrideShadowDetailLevel is set.
    /// </summary>
    public override void PreLoad(ObjectSpec spec)
    {
        if (spec.fbx != null)
        {
            if (spec.fbx.shadowDetailLevel == 0 && !dontOverrideShadowDetailLevel)
            {
                spec.fbx.shadowDetailLevel = 3;
            }
        }
    }

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet<bool>(this, EventsSpec.IsRotatable, IsRotatable);
        spec.RegisterGet<int>(this, EventsSpec.GetWrapAngle, GetWrapAngle);
        spec.RegisterGet<List<int>>(this, EventsSpec.GetOccupancyLayers, GetOccupancyLayers);
        spec.RegisterGet<bool>(this, EventsSpec.IsTileHider, IsTileHider);

        // Rounds up to the next multiple of 90 above maxAngle: 0 or less gives 360, 100 gives 100
        // + 90 - 10 = 180, and 180 gives 270.
        if (maxAngle <= 0)
        {
            cachedWrapAngle = 360;
        }
        else if (maxAngle % 90 != 0)
        {
            cachedWrapAngle = maxAngle + 90 - (maxAngle % 90);
        }
        else
        {
            cachedWrapAngle = maxAngle + 90;
        }

        this.spec = spec;
    }

    /// <summary>
    /// An existing ImmobileData is kept.
    /// </summary>
    public override void CreateData(ObjectData o)
    {
        if (o.immobile == null)
        {
            o.immobile = new ImmobileData();
        }
    }

    bool IsRotatable()
    {
        return rotatable;
    }

    int GetWrapAngle()
    {
        return cachedWrapAngle;
    }

    internal List<int> GetOccupancyLayers()
    {
        if (layers == null)
        {
            return Model.MainLayer;
        }

        return layers;
    }

    /// <summary>
    /// Sunken on this spec or, for tank specs, on the tank.
    /// </summary>
    public bool IsTileHider()
    {
        if (spec.tank != null)
        {
            return spec.tank.sunken || sunken;
        }

        return sunken;
    }
}
